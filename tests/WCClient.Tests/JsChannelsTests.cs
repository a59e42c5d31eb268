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

        // After the server accepted the export (#126116, once the user chose a file in the save dialog), the rows
        // are written to the chosen file. Here that file lies in a folder that does not exist, so the save fails:
        // the page must not get the finishing call with the export's key (#135962 + key).
        [Fact]
        public void Sms_ExportThatCannotBeSaved_IsNotReportedAsFinished()
        {
            var flags = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            long perm = Config.Permission;
            var o = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                Config.Permission = (long)EnumOperatorPermission.Bit38;
                using (var setting = new frmSetting())
                {
                    setting.LoadModule("messagesetting");
                    var frame = setting.Chromium.GlobalObjectForFrame("JsSetting");
                    var owner = frame.GetType().GetMethod("Get", flags).Invoke(frame, new object[] { "WCMessageSettingObject" });
                    var helpers = Activator.CreateInstance(owner.GetType().GetNestedType("InteropHelpers2", flags), true);
                    helpers.GetType().GetField("Owner").SetValue(helpers, owner);
                    helpers.GetType().GetField("SaveDialog").SetValue(helpers, new SaveFileDialog { FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "sms.xls") });
                    var export = Activator.CreateInstance(owner.GetType().GetNestedType("ExportContext", flags), true);
                    export.GetType().GetField("Helpers").SetValue(export, helpers);
                    export.GetType().GetField("success").SetValue(export, true);
                    export.GetType().GetField("jData").SetValue(export, new Newtonsoft.Json.Linq.JObject { ["#25868"] =
                        "[{\"#422818\":\"13800000000\",\"#424118\":\"a\",\"#424138\":\"b\",\"#902\":\"hello\",\"#197590\":\"2024-03-05 10:00:00\",\"#424154\":0,\"#193266\":0,\"#424178\":0}]" });
                    export.GetType().GetMethod("Execute", flags).Invoke(export, null);
                }
            }
            finally { Console.SetOut(o); Config.Permission = perm; }
            Assert.Contains("js> #423878", sw.ToString());          // the export ended
            Assert.DoesNotContain("#GetRandomKey", sw.ToString());  // but not as finished
        }
    }
}
