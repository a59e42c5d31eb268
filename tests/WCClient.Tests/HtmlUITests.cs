using System.Reflection;
using Net.HtmlUI;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>The guide: the guide window's page turns the guide off and closes it.</summary>
    public class HtmlUITests
    {
        [Fact]
        public void GuidePage_DoTestFunc_TurnsTheGuideOffAndCloses()
        {
            // Settings is internal to the client; its ShowGuidePage is reached by name.
            var settings = typeof(frmGuidePage).Assembly.GetType("WCClient.Properties.Settings")
                .GetProperty("Default", BindingFlags.Public | BindingFlags.Static).GetValue(null);
            var show = settings.GetType().GetProperty("ShowGuidePage");
            show.SetValue(settings, true);
            var form = new frmGuidePage();
            form.Show();
            PagePart.Call(form, "frmGuidePage doTestFunc []");
            Assert.False((bool)show.GetValue(settings));
            Assert.True(form.IsDisposed);
        }
    }
}
