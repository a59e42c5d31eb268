using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>Channels: the SMS message object of the settings window (frmSetting module
    /// "messagesetting", page object WCMessageSettingObject = JsWeChatMessageObject), against the server stand-in.</summary>
    [Collection("Config")]
    public class JsChannelsTests
    {
        static readonly string ServerUrl = TestServer.Url;

        // The quote-message function (its page name is hidden: #126198) fetches the SMS token and sends the
        // message to sys_net_web/SendMess.aspx on the SMS host. The stand-in has no route for that two-part
        // path yet (it answers 404), so the test reads the request from the stand-in's request log.
        [Fact]
        public void Sms_QuoteMessage_IsSentWithTheSmsToken()
        {
            string url = Config.ServerURL, sms = Config.SMSHost; long acc = Config.AccountID, perm = Config.Permission;
            var o = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            const string path = " /wxbb/weibo/skd/sys_net_web/SendMess.aspx?";
            try
            {
                Config.ServerURL = ServerUrl + "/";
                Config.SMSHost = ServerUrl.Substring("http://".Length);
                Config.AccountID = 10001;
                Config.Permission = (long)EnumOperatorPermission.Bit38;
                using (var setting = new frmSetting())
                {
                    setting.LoadModule("messagesetting");
                    PagePart.Call(setting, "frmSetting JsSetting/WCMessageSettingObject.#126198 [{\"phone\":\"13800000000\",\"content\":\"hello\"}]");
                    for (int i = 0; i < 200 && !sw.ToString().Contains(path); i++) { Application.DoEvents(); Thread.Sleep(50); }
                }
            }
            finally { Console.SetOut(o); Config.ServerURL = url; Config.SMSHost = sms; Config.AccountID = acc; Config.Permission = perm; }
            var m = Regex.Match(sw.ToString(), Regex.Escape(path) + @"\S*access_token=(\w+)");
            Assert.True(m.Success);
            Assert.NotNull(Server.Store.Find("tokens", "token", m.Groups[1].Value));   // a token the server handed out
        }
    }
}
