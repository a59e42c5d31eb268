using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using WCClient.Controls.CaptureImage;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>
    /// Job 22, the client's copy: the capture dialog returns the selected region as its Image (needs a display: Xvfb).
    /// Blocked under Mono: the constructor grabs the desktop through user32 GetDesktopWindow/GetWindowDC and gdi32 BitBlt.
    /// </summary>
    public class CaptureTests
    {
        private static void Mouse(CaptureImageTool tool, string handler, MouseButtons button, int clicks, int x, int y)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tool, new object[] { new MouseEventArgs(button, clicks, x, y, 0) });
        }

        [Fact]
        public void DoubleClickOnSelectionReturnsItsImage()
        {
            using (CaptureImageTool tool = new CaptureImageTool())
            {
                Mouse(tool, "OnMouseDown", MouseButtons.Left, 1, 10, 20);
                Mouse(tool, "OnMouseMove", MouseButtons.Left, 0, 40, 40);
                Mouse(tool, "OnMouseUp", MouseButtons.Left, 1, 60, 50);
                Mouse(tool, "OnMouseDoubleClick", MouseButtons.Left, 2, 30, 30);

                Assert.Equal(DialogResult.OK, tool.DialogResult);
                Assert.Equal(new Size(50, 30), tool.Image.Size);
            }
        }
    }
}
