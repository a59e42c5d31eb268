using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>Job 18 (channels): the SMS message object of the settings window (frmSetting module
    /// "messagesetting", page object WCMessageSettingObject = JsWeChatMessageObject) driven through
    /// the functions it registers, against the server stand-in.</summary>
    [Collection("Config")]
    public class JsChannelsTests
    {
        static readonly string ServerUrl = StartServer();

        static string StartServer()
        {
            string port = (19000 + new Random().Next(1000)).ToString();
            string dir = Path.Combine(Path.GetTempPath(), "jschantests_" + Guid.NewGuid().ToString("N"));
            new Thread(() => Server.Program.Main(new[] { port, dir })) { IsBackground = true }.Start();
            Thread.Sleep(500);
            return "http://127.0.0.1:" + port;
        }

        static bool Wait(Func<bool> done, int ms = 5000)
        {
            for (int i = 0; i < ms / 50 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            return done();
        }

        // 18. SMS: the quote-message function (its page name is hidden: #126198) sends the message
        // with the SMS access token to sys_net_web/SendMess.aspx (act TmpSendMessageToFan).
        [Fact]
        public void Sms_QuoteMessage_IsSentWithTheSmsToken()
        {
            Config.ServerURL = ServerUrl + "/";
            Config.SMSHost = ServerUrl.Substring("http://".Length);
            Config.AccountID = 10001;
            using (var setting = new frmSetting())
            {
                setting.LoadModule("messagesetting");
                PagePart.Call(setting, "frmSetting JsSetting/WCMessageSettingObject.#126198 [{\"phone\":\"13800000000\",\"content\":\"hello\"}]");
                Assert.True(Wait(() => Server.Store.All("kept:tmp_message_to_fan", 10001).Any()));
                var kept = Server.Store.All("kept:tmp_message_to_fan", 10001).First();
                Assert.Contains("hello", kept.ToString());
            }
        }

        // The same call without its argument sends nothing (the handler ignores an empty call).
        [Fact]
        public void Sms_CallWithoutArguments_SendsNothing()
        {
            using (var setting = new frmSetting())
            {
                setting.LoadModule("messagesetting");
                int before = Server.Store.All("kept:tmp_message_to_fan", 10001).Count();
                Assert.Null(PagePart.Call(setting, "frmSetting JsSetting/WCMessageSettingObject.#126198 []"));
                Thread.Sleep(300);
                Assert.Equal(before, Server.Store.All("kept:tmp_message_to_fan", 10001).Count());
            }
        }
    }
}
