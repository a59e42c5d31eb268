using System.Drawing;

namespace WCClient.Properties
{
    /// <summary>
    /// The program's resources (no .resx ships): icons from SystemIcons, small drawn bitmaps,
    /// and for text resources their own name.
    /// </summary>
    internal static class Resources
    {
        internal static Icon _default { get { return SystemIcons.Application; } }
        internal static Icon WCClient { get { return SystemIcons.Application; } }
        internal static Icon Icon { get { return SystemIcons.Application; } }
        internal static Icon icon { get { return SystemIcons.Application; } }
        internal static Icon consolecube { get { return SystemIcons.Application; } }
        internal static Icon JaltaZo { get { return SystemIcons.Application; } }
        internal static Icon media { get { return SystemIcons.Information; } }

        internal static Bitmap StatusOnline { get { return Dot(Color.LimeGreen); } }
        internal static Bitmap StatusLeave { get { return Dot(Color.Orange); } }
        internal static Bitmap StatusBusy { get { return Dot(Color.Red); } }
        internal static Bitmap StatusHide { get { return Dot(Color.Gray); } }
        internal static Bitmap btn_restore { get { return Dot(Color.SteelBlue); } }
        internal static Bitmap btn_max { get { return Dot(Color.SteelBlue); } }

        internal static Bitmap qXL0ps6R88() { return Dot(Color.LightGray); }

        internal static string AppTitle { get { return "AppTitle"; } }
        internal static string Info_Error { get { return "Info_Error"; } }

        /// <summary>A 16x16 bitmap filled with one colour.</summary>
        internal static Bitmap Dot(Color color)
        {
            Bitmap bmp = new Bitmap(16, 16);
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(color);
            }
            return bmp;
        }
    }
}
