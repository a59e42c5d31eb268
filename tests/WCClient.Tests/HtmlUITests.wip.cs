using System;
using System.IO;
using System.Windows.Forms;
using WCClient.Forms;
using WCClient.Properties;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>The page's part (HTMLUI_CALLS) driving a real window once it is shown (needs a display: Xvfb).</summary>
    public class HtmlUITests
    {
        [Fact]
        public void GuidePage_PageCallsDoTestFunc_GuideIsTurnedOffAndWindowCloses()
        {
            var calls = Path.GetTempFileName();
            File.WriteAllText(calls, "frmGuidePage doTestFunc []\n");
            Environment.SetEnvironmentVariable("HTMLUI_CALLS", calls);
            Settings.Default.ShowGuidePage = true;
            var form = new frmGuidePage();
            var guard = new Timer { Interval = 15000 };
            guard.Tick += (s, e) => { guard.Stop(); form.Close(); };
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try { guard.Start(); Application.Run(form); }
            finally { guard.Dispose(); Console.SetOut(old); Environment.SetEnvironmentVariable("HTMLUI_CALLS", null); File.Delete(calls); }
            Assert.Contains("call> frmGuidePage doTestFunc []", sw.ToString());
            Assert.False(Settings.Default.ShowGuidePage);
            Assert.True(form.IsDisposed);
        }
    }
}
