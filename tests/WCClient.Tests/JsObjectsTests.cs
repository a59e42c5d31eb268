using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // The page objects as their windows register them, driven through the page stand-in.
    public class JsObjectsTests
    {
        [Fact]
        public void PosterPickerHandsThePosterBackToItsCaller()
        {
            // The poster page hands the chosen poster back and closes.
            using (var frm = new frmMPPoster())
            {
                PagePart.Call(frm, "frmMPPoster JsWeChatPosterObject.GetWXPosterData [{\"content\":\"<p>poster</p>\"}]");
                Assert.Equal("<p>poster</p>", frm.PosterContent);
                Assert.Equal(DialogResult.OK, frm.DialogResult);
            }
        }
    }
}
