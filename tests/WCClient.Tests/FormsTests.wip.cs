using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>The other windows (issue 6): each real form is created with the stand-in browser and
    /// driven through the functions it registers, one calls-file line at a time, as its page would.</summary>
    [Collection("Config")]
    public class FormsTests
    {
        // Runs one calls-file line on the form; js = the scripts the window handed to its page meanwhile.
        static string Run(Formium form, string line, out string js)
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try { return PagePart.Call(form, form.GetType().Name + " " + line); }
            finally { Console.SetOut(old); js = sw.ToString(); }
        }

        // Pumps the UI until the condition holds (handlers hand work to the pool and back).
        static bool Wait(Func<bool> done, int ms = 5000)
        {
            for (int i = 0; i < ms / 50 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            return done();
        }

        static string Range(string begin, string end) =>
            new JObject { ["datetype"] = 0, ["dtbegin"] = begin, ["dtend"] = end, ["cbf"] = "done()" }.ToString(Newtonsoft.Json.Formatting.None);

        // 12. Reports: a custom range over 90 days is refused on the page
        [Fact]
        public void Report_RangeOverNinetyDays_IsRefused()
        {
            using (var report = new frmReport())
            {
                Run(report, "report.startDownload [" + Range("2024-01-01 00:00:00", "2024-04-02 00:00:00") + "]", out string js);
                Assert.Contains("alertMessage('90')", js);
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

        // 10. Personal settings: a setting the page saves lands in the settings
        [Fact]
        public void PersonalSetting_SaveSetting_IsStored()
        {
            using (var form = new frmPersonalSetting())
            {
                form.Show();   // its functions are registered on Load
                Run(form, "save_setting [" + new JObject { ["paramname"] = "NewChatSound", ["value"] = "0" }.ToString(Newtonsoft.Json.Formatting.None) + "]", out _);
                Assert.True(Wait(() => (int)WCClient.Code.Config.UserSetting.NewChatSound == 0));
            }
        }

        [Fact]
        public void PersonalSetting_ChatListTimeoutOver2880_FallsBackTo720()
        {
            using (var form = new frmPersonalSetting())
            {
                form.Show();
                Run(form, "update_setting [" + new JObject { ["paramname"] = "ChatListTimeout", ["value"] = 3000 }.ToString(Newtonsoft.Json.Formatting.None) + "]", out _);
                Assert.Equal(720, WCClient.Properties.Settings.Default.ChatListTimeout);
            }
        }

        // 4. Transfer alert: the page's names reach the handlers they mean
        [Fact]
        public void TransferAlert_StartForward_HidesTheAlert()
        {
            using (var alert = new frmTransferAlert())
            {
                alert.Show();
                Run(alert, "StartForward", out _);
                Assert.False(alert.Visible);
            }
        }
    }
}
