using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ScreenShot.CaptureImage;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>The screenshot tool's region selection and capture, driven through its own mouse handlers (needs a display: Xvfb).</summary>
    public class ScreenShotTests
    {
        private static void Mouse(CaptureImageTool tool, string handler, MouseButtons button, int clicks, int x, int y)
        {
            typeof(Control).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tool, new object[] { new MouseEventArgs(button, clicks, x, y, 0) });
        }

        private static void Select(CaptureImageTool tool)
        {
            Mouse(tool, "OnMouseDown", MouseButtons.Left, 1, 10, 20);
            Mouse(tool, "OnMouseMove", MouseButtons.Left, 0, 40, 40);
            Mouse(tool, "OnMouseUp", MouseButtons.Left, 1, 60, 50);
        }

        [Fact]
        public void SelectedRegionIsCapturedFromTheFrozenScreen()
        {
            using (CaptureImageTool tool = new CaptureImageTool())
            {
                Select(tool);
                typeof(CaptureImageTool).GetMethod("CaptureScreenBitmap", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tool, null);

                Bitmap image = (Bitmap)tool.Image;
                Assert.Equal(new Size(50, 30), image.Size);
                Assert.Equal(((Bitmap)tool.BackgroundImage).GetPixel(12, 22).ToArgb(), image.GetPixel(2, 2).ToArgb());
            }
        }

        [Fact]
        public void DoubleClickWithoutTargetSettingsSavesNothing()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ss-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            ScreenShot.MainForm.ImageDirectory = dir;
            ScreenShot.MainForm.ImageFile = "img";
            ScreenShot.MainForm.Image1WindowTitle = null;
            using (CaptureImageTool tool = new CaptureImageTool())
            {
                Select(tool);
                Mouse(tool, "OnMouseDoubleClick", MouseButtons.Left, 2, 30, 30);
                Assert.NotNull(tool.Image);
            }
            Assert.Empty(Directory.GetFiles(dir));
        }

        [Fact]
        public void DoubleClickWithoutDragIsNoSelection()
        {
            using (CaptureImageTool tool = new CaptureImageTool())
            {
                Mouse(tool, "OnMouseDown", MouseButtons.Left, 1, 30, 30);
                Mouse(tool, "OnMouseUp", MouseButtons.Left, 1, 30, 30);
                Mouse(tool, "OnMouseDoubleClick", MouseButtons.Left, 2, 30, 30);
                Assert.Null(tool.Image);
            }
        }
    }
}
