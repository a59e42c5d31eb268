using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>Settings-centre modules as frmSetting.LoadModule registers them, driven through
    /// the stand-in's page part as the settings page would.</summary>
    [Collection("Config")]
    public class JsCrmTests
    {
        // Settings: the keyword module's rule list, when no Weibo token can be had, ends in the page's error call
        [Fact]
        public void Setting_KeywordModule_NoToken_ReportsError()
        {
            string url = Config.ServerURL; long acc = Config.AccountID;
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                Config.ServerURL = "http://127.0.0.1:1/";                 // nothing answers: no token
                Config.AccountID = 900000 + new Random().Next(99999);      // fresh account: no cached token
                using (var setting = new frmSetting())
                {
                    setting.Show();
                    setting.LoadModule("keyword");
                    PagePart.Call(setting, "frmSetting JsSetting/JsAutoKeywordObject.GetAutoReplyList [{\"currPage\":1,\"pageSize\":10}]");
                    for (int i = 0; i < 200 && !sw.ToString().Contains("autoreplyfunerror"); i++) { Application.DoEvents(); Thread.Sleep(50); }
                }
            }
            finally { Console.SetOut(old); Config.ServerURL = url; Config.AccountID = acc; }
            string js = sw.ToString();
            Assert.DoesNotContain("not registered", js);
            Assert.Contains("autoreplyfunerror([{\"code\":\"-100\"", js);
        }

        // A module behind a permission bit the operator lacks is not registered; the page gets the alert
        [Fact]
        public void Setting_ModuleWithoutPermission_IsNotRegistered()
        {
            long perm = Config.Permission;
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            bool registered;
            try
            {
                Config.Permission = 0;
                using (var setting = new frmSetting())
                {
                    setting.LoadModule("customer");
                    registered = setting.Chromium.GlobalObjectForFrame("JsSetting").ContainsKey("CustomerInformationObject");
                }
            }
            finally { Console.SetOut(old); Config.Permission = perm; }
            Assert.Contains("Pub.alert(", sw.ToString());
            Assert.False(registered);
        }
    }
}
