using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>A material picker, and the mini-program object of the settings window's WeChat module
    /// (frmSetting module "#38284", page object "#38378" = JsWeChatProgramObject), against the server stand-in.</summary>
    [Collection("Config")]
    public class JsMediaTests
    {
        static readonly string ServerUrl = TestServer.Url;

        static string Drive(params string[] lines)
        {
            string url = Config.ServerURL, mp = Config.MPHost; long acc = Config.AccountID, perm = Config.Permission;
            var o = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                Config.ServerURL = ServerUrl + "/";
                Config.MPHost = ServerUrl.Substring("http://".Length) + "/";
                Config.AccountID = 10001;
                Config.Permission = (long)EnumOperatorPermission.Bit14;
                using (var setting = new frmSetting())
                {
                    setting.Show();
                    setting.LoadModule("#38284");
                    foreach (var l in lines) PagePart.Call(setting, "frmSetting JsSetting/#38378." + l);
                    // the requests are queued on the window's thread: pump until the last one is kept
                    for (int i = 0; i < 200 && !sw.ToString().Contains("/wxbb/xcx?"); i++) { Application.DoEvents(); Thread.Sleep(50); }
                    for (int i = 0; i < 10; i++) { Application.DoEvents(); Thread.Sleep(50); }
                }
            }
            finally { Console.SetOut(o); Config.ServerURL = url; Config.MPHost = mp; Config.AccountID = acc; Config.Permission = perm; }
            return sw.ToString();
        }

        [Fact]
        public void Statistics_FiltersArePostedWithTheMPTokenAndKept()
        {
            string kw = "kw" + Guid.NewGuid().ToString("N");
            string log = Drive("wxapplet_Statistics [{\"idx\":\"3\",\"time\":\"7\",\"keyword\":\"" + kw + "\"}]");
            var m = Regex.Match(log, @"/wxbb/xcx\?uid=10001\S*access_token=(\w+)");
            Assert.True(m.Success);
            Assert.NotNull(Server.Store.Find("tokens", "token", m.Groups[1].Value));
            var kept = Server.Store.All("kept:wxapplet_statistics").Single(r => (string)r["keyword"] == kw);
            Assert.Equal("3", (string)kept["idx"]);
        }

        [Fact]
        public void UserList_WithoutTheOnlineFilter_SendsNothing()
        {
            string log = Drive("wxapplet_userList [{\"idx\":\"1\",\"time\":\"7\",\"keyword\":\"a\",\"sex\":1}]",
                               "wxapplet_Statistics [{\"idx\":\"1\",\"time\":\"7\",\"keyword\":\"b\"}]");
            Assert.Single(Regex.Matches(log, @"POST /wxbb/xcx\?").Cast<Match>());   // only the statistics call
        }

        // The mini-program material picker hands the chosen material (path, title, type) back with OK.
        [Fact]
        public void WeAppMaterialPicker_HandsTheChosenMaterialBack()
        {
            using (var frm = new frmWeAppMaterial())
            {
                frm.Show();
                PagePart.Call(frm, "frmWeAppMaterial JsWeAppMaterialObject.selMaterial [{\"path\":\"pages/a?id=1\",\"title\":\"T1\",\"media_type\":\"3\"}]");
                Assert.Equal(DialogResult.OK, frm.DialogResult);
                Assert.Equal("pages/a?id=1", frm.AppData);
                Assert.Equal("T1", frm.Content);
                Assert.Equal(3, frm.Contenttype);
            }
        }
    }
}
