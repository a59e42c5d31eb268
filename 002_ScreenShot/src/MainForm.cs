using System;
using System.Windows.Forms;
using ScreenShot.CaptureImage;

namespace ScreenShot
{
    /// <summary>
    /// Written from its callers (CaptureImageTool.SendCaptureToWindow): the start of the screenshot program
    /// and the three settings it reads. Arguments: image file, title of the window that gets the file name,
    /// folder for the .jpg.
    /// </summary>
    public static class MainForm
    {
        public static string ImageFile;
        public static string Image1WindowTitle;
        public static string ImageDirectory;

        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length >= 3)
            {
                ImageFile = args[0];
                Image1WindowTitle = args[1];
                ImageDirectory = args[2];
            }
            Application.EnableVisualStyles();
            Application.Run(new CaptureImageTool());
        }
    }
}
