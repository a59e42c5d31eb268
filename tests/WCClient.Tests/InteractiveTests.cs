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
    // Interactive centre: frmInteractive's red-packet module ("XRSMode") registers JsInterRedObject as
    // "JsInterHome"; the page's calls are driven through the page stand-in on the real window.
    [Collection("Config")]
    public class InteractiveTests
    {
        // Runs the lines on the form and pumps the UI until a script containing waitFor reaches the page.
        static string Run(frmInteractive form, string waitFor, params string[] lines)
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                foreach (var line in lines) PagePart.Call(form, "frmInteractive " + line);
                var end = DateTime.Now.AddSeconds(waitFor == null ? 1 : 10);
                while (DateTime.Now < end && (waitFor == null || !sw.ToString().Contains(waitFor))) { Application.DoEvents(); Thread.Sleep(20); }
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        // The window opens with its Load (the system-menu entry); the home page loads the red-packet module,
        // which opens its single form, members form and statistics with the campaign it posts, and gets the
        // operator's settings
        [Fact]
        public void RedPacket_PageCalls_OpenItsFormsAndGetTheSettings()
        {
            Config.AccountID = 810001;
            Config.OperatorName = "客服一";
            using (var frm = new frmInteractive())
            {
                frm.Show();
                Run(frm, null, "JsInterHome.load_module_callback [\"XRSMode\"]");
                // Each handler hands the page call to the thread pool, so each is waited for on its own.
                var js = Run(frm, "RedFormSingleOpen(", "JsInterHome.jsredpage_FirstRequest [{\"id\":7,\"title\":\"新年红包\"}]");
                Assert.Contains("js> RedFormSingleOpen({\"id\":7,\"title\":\"新年红包\"});", js);
                js = Run(frm, "RedMembersSingleOpen(", "JsInterHome.jsredpage_FourthRequest [{\"id\":7}]");
                Assert.Contains("js> RedMembersSingleOpen({\"id\":7});", js);
                js = Run(frm, "StaticsSingleOpen(", "JsInterHome.jsredpage_FifthRequest [{\"id\":7}]");
                Assert.Contains("js> StaticsSingleOpen({\"id\":7});", js);

                js = Run(frm, "setGroupOperator(", "JsInterHome.jsredpage_PushClientConfig []");
                Assert.Contains("\"accountID\":810001", js);
                Assert.Contains("\"operatorName\":\"客服一\"", js);
            }
        }

        // A null campaign (the page's "null") opens nothing
        [Fact]
        public void RedPacket_NullPayload_OpensNothing()
        {
            using (var frm = new frmInteractive())
            {
                frm.LoadModule("XRSMode");
                var js = Run(frm, null, "JsInterHome.jsredpage_FirstRequest [null]");
                Assert.Contains("call> frmInteractive JsInterHome.jsredpage_FirstRequest [null]", js);
                Assert.DoesNotContain("js> RedFormSingleOpen(", js);
            }
        }
    }
}
