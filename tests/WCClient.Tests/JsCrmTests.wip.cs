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
    /// <summary>Settings-centre modules (job 9) as frmSetting.LoadModule registers them, driven through
    /// the stand-in's page part as the settings page would.</summary>
    [Collection("Config")]
    public class JsCrmTests
    {
        static string Run(Formium form, string line, out string js)
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try { return PagePart.Call(form, form.GetType().Name + " " + line); }
            finally { Console.SetOut(old); js = sw.ToString(); }
        }

        static string Pump(string want, int ms = 5000)
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try { for (int i = 0; i < ms / 50 && !sw.ToString().Contains(want); i++) { Application.DoEvents(); Thread.Sleep(50); } }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        // 9. Settings: the keyword module's rule list without a Weibo token ends in the page's error call
        [Fact]
        public void Setting_KeywordModule_NoToken_ReportsError()
        {
            using (var setting = new frmSetting())
            {
                setting.CreateControl();
                setting.LoadModule("keyword");
                Run(setting, "JsSetting/JsAutoKeywordObject.GetAutoReplyList [{\"currPage\":1,\"pageSize\":10}]", out string js);
                Assert.DoesNotContain("not registered", js);
                string later = Pump("autoreplyfunerror");
                Assert.Contains("\"code\":\"-100\"", later);
            }
        }

        // A module behind a permission bit the operator lacks is not registered; the page gets the alert
        [Fact]
        public void Setting_ModuleWithoutPermission_IsNotRegistered()
        {
            long old = Config.Permission;
            Config.Permission = 0;
            try
            {
                using (var setting = new frmSetting())
                {
                    var sw = new StringWriter(); var o = Console.Out; Console.SetOut(sw);
                    try { setting.LoadModule("customer"); } finally { Console.SetOut(o); }
                    Assert.Contains("Pub.alert(", sw.ToString());
                    Run(setting, "JsSetting/CustomerInformationObject.x []", out string js);
                    Assert.Contains("not registered", js);
                }
            }
            finally { Config.Permission = old; }
        }
    }
}
