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
    /// <summary>The settings page's BrowserBridge2 object, registered by frmSetting's module and called as the page would.
    /// Names and request keys are hidden strings, so they show as placeholders ("#38666").</summary>
    [Collection("Config")]
    public class BridgeTests
    {
        [Fact]
        public void LoadRequest_WithoutUsableReply_ShowsLoadingThenReportsFailureToThePage()
        {
            long permission = Config.Permission;
            string url = Config.ServerURL; long acc = Config.AccountID;
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try
            {
                Config.Permission = (long)EnumOperatorPermission.Bit14;
                Config.ServerURL = "http://127.0.0.1:1/";                 // nothing answers: no usable reply
                Config.AccountID = 900000 + new Random().Next(99999);      // fresh account: no cached token
                using (var form = new frmSetting())
                {
                    form.Show();
                    form.LoadModule("#38284");
                    PagePart.Call(form, "frmSetting JsSetting/#38666.#140280 [{\"#431288\":\"cb\"}]");
                    // The request runs off the UI thread and answers through BeginInvoke: pump until it has.
                    for (int i = 0; i < 500 && !sw.ToString().Contains("#7358"); i++) { Application.DoEvents(); Thread.Sleep(20); }
                }
            }
            finally { Console.SetOut(old); Config.Permission = permission; Config.ServerURL = url; Config.AccountID = acc; }
            string js = sw.ToString();
            Assert.Contains("js> #431384", js);                       // the page's loading script runs first
            Assert.Contains("js> #40680#Ur7GXqiOax#7358", js);       // no JSON object came back: failure report
            Assert.DoesNotContain("#431514", js);                     // and no settings were pushed
        }
    }
}
