using Chromium.WebBrowser;
using Net.HtmlUI;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // The page objects as frmMain registers them (jobs 6 and 7), driven through the page stand-in.
    public class JsObjectsTests
    {
        [Fact]
        public void TopBarOffersItsFunctionsInTheTopFrame()
        {
            using (var frm = new frmMain())
            {
                // The top frame's name comes from the hidden string table, so it is the placeholder.
                JSObject top = frm.Chromium.GlobalObjectForFrame("#18260");
                var obj = top["backTopObj"] as JSObject;
                Assert.NotNull(obj);
                foreach (var name in new[] { "showHistory", "showWorkOrder", "showReport", "showInteractive", "showCRM", "showSetting", "showLeaveMessage", "showHelp", "showDev", "showCloudTask" })
                    Assert.IsType<JSFunction>(obj[name]);
            }
        }

        [Fact]
        public void VisitorPanelIgnoresACallWithoutArguments()
        {
            using (var frm = new frmMain())
            {
                Assert.Null(PagePart.Call(frm, "frmMain #18404/backRightObj.editBlackList []"));
            }
        }
    }
}
