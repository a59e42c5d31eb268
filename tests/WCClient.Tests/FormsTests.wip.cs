using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>The other windows (issue 6): each real form is created with the stand-in browser and
    /// driven through the functions it registers, as its page would.</summary>
    public class FormsTests
    {
        // Calls a registered page function ("obj.fn" or "fn") with JSON args; returns what the window printed.
        static string Call(JSObject root, string path, params string[] jsonArgs)
        {
            var parts = path.Split('.');
            var get = typeof(JSObject).GetMethod("Get", BindingFlags.Instance | BindingFlags.NonPublic);
            object o = root;
            foreach (var p in parts) o = get.Invoke(o, new object[] { p });
            var fn = (JSFunction)o;
            Assert.NotNull(fn);
            var args = jsonArgs.Select(a => new CfrV8Value(a, false)).ToArray();
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try
            {
                typeof(JSFunction).GetMethod("Raise", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(fn, new object[] { fn, new CfrV8HandlerExecuteEventArgs(parts.Last(), args) });
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        static string Range(string begin, string end) =>
            new JObject { ["datetype"] = 0, ["dtbegin"] = begin, ["dtend"] = end, ["cbf"] = "done()" }.ToString();

        [Fact]
        public void Report_CustomRangeOverNinetyDays_IsRefusedOnThePage()
        {
            using (var report = new frmReport())
            {
                string js = Call(report.Chromium.GlobalObject, "report.startDownload", Range("2024-01-01 00:00:00", "2024-04-02 00:00:00"));
                Assert.Contains("alertMessage(", js);
            }
        }

        [Fact]
        public void Report_ExactlyNinetyDays_Passes()
        {
            using (var report = new frmReport())
            {
                DateTime b = DateTime.MinValue, e = DateTime.MinValue;
                Assert.True(report.VerifyDateTime(JObject.Parse(Range("2024-01-01 00:00:00", "2024-03-31 00:00:00")), ref b, ref e));
                Assert.Equal(new DateTime(2024, 1, 1), b);
                Assert.Equal(new DateTime(2024, 3, 31), e);
            }
        }

        [Fact]
        public void PersonalSetting_SaveSetting_IsStoredInTheSettings()
        {
            using (var form = new frmPersonalSetting())
            {
                form.Show();   // its functions are registered on Load
                Call(form.Chromium.GlobalObject, "save_setting", new JObject { ["paramname"] = "NewChatSound", ["value"] = "0" }.ToString());
                for (int i = 0; i < 50 && (int)WCClient.Code.Config.UserSetting.NewChatSound != 0; i++) { Application.DoEvents(); Thread.Sleep(100); }
                Assert.Equal(0, (int)WCClient.Code.Config.UserSetting.NewChatSound);
            }
        }

        [Fact]
        public void TransferAlert_PageNamesReachTheirHandlers()
        {
            using (var alert = new frmTransferAlert())
            {
                alert.Show();
                Call(alert.Chromium.GlobalObject, "StartForward");   // hides the alert
                Assert.False(alert.Visible);
            }
        }
    }
}
