using Chromium.WebBrowser;
using Net.HtmlUI;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // Job 16 (marketing): the marketing window and the JsMarketingObject it registers, driven through the page stand-in.
    // The object's function names come from the hidden string table, so the page reaches them by their placeholders.
    public class JsMarketingTests
    {
        [Fact]
        public void MarketingWindowOffersTheCampaignFunctions()
        {
            using (var frm = new frmMarketing())
            {
                var obj = frm.Chromium.GlobalObject["JsMarketingObject"] as JSObject;
                Assert.NotNull(obj);
                foreach (var id in new[] { 123696, 8248, 123718, 117826, 123736, 117972, 31192, 50236, 50262, 123764, 117850, 123788 })
                    Assert.IsType<JSFunction>(obj["#" + id]);
            }
        }

        [Fact]
        public void CampaignCallsWithoutArgumentsOrWithNullAreDropped()
        {
            using (var frm = new frmMarketing())
            {
                // page load (campaign request), session event and evaluation: no argument and a JSON null end quietly
                foreach (var id in new[] { 123764, 31192, 123736, 117850 })
                {
                    Assert.Null(PagePart.Call(frm, "frmMarketing JsMarketingObject.#" + id + " []"));
                    Assert.Null(PagePart.Call(frm, "frmMarketing JsMarketingObject.#" + id + " [null]"));
                }
            }
        }

        [Fact]
        public void VisitorLookupWithAnEmptyIdQueuesNothing()
        {
            using (var frm = new frmMarketing())
            {
                Assert.Null(PagePart.Call(frm, "frmMarketing JsMarketingObject.#117826 [\"\"]"));
            }
        }
    }
}
