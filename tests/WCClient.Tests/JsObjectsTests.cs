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
        public void SharePickerHandsTheChosenTextBackToItsCaller()
        {
            // Job 17: the share picker's page closes it with the chosen text.
            using (var frm = new frmMPShareMaterial())
            {
                PagePart.Call(frm, "frmMPShareMaterial JsMPShareMaterialObject.JS_ShareClose [{\"txt_content\":\"hello\"}]");
                Assert.Equal("hello", frm.MediaContent);
                Assert.Equal(DialogResult.OK, frm.DialogResult);
            }
        }

        [Fact]
        public void PosterPickerHandsThePosterBackToItsCaller()
        {
            // Job 16: the poster page hands the chosen poster back and closes.
            using (var frm = new frmMPPoster())
            {
                PagePart.Call(frm, "frmMPPoster JsWeChatPosterObject.GetWXPosterData [{\"content\":\"<p>poster</p>\"}]");
                Assert.Equal("<p>poster</p>", frm.PosterContent);
                Assert.Equal(DialogResult.OK, frm.DialogResult);
            }
        }

        [Fact]
        public void SharePickerAsksNothingWithoutAnAccount()
        {
            // The media list is only fetched for a chosen account (AppID); without one the call ends at once.
            using (var frm = new frmMPShareMaterial())
            {
                Assert.Null(PagePart.Call(frm, "frmMPShareMaterial JsMPShareMaterialObject.MPGetMediaList [{}]"));
                Assert.Equal(DialogResult.None, frm.DialogResult);
            }
        }
    }
}
