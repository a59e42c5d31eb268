using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // Mass send by labels: frmMassLabel as its constructor registers MassLabelJsBridge, driven through the page stand-in.
    // The bridge's function and key names come from the hidden string table, so they are the placeholders ("#124802").
    public class MassLabelTests
    {
        [Fact]
        public void LabelPage_HandsTheChosenLabelsBackAndCloses()
        {
            using (var frm = new frmMassLabel { SelectedLabels = "1,2" })
            {
                var h = frm.Handle;
                PagePart.Call(frm, "frmMassLabel MassLabelJsBridge.#124802 [{\"#124830\":\"2,5\"}]");
                Assert.Equal("2,5", frm.TagList);
                Assert.Equal(DialogResult.OK, frm.DialogResult);
            }
        }
    }
}
