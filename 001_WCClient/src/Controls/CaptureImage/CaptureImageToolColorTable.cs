using System.Drawing;

namespace WCClient.Controls.CaptureImage
{
    /// <summary>
    /// Written from its callers (both CaptureImageTool copies): the colours of the capture overlay.
    /// </summary>
    public class CaptureImageToolColorTable
    {
        /// <summary>Translucent fill of the selection while it is dragged.</summary>
        public virtual Color MaskColor { get { return Color.FromArgb(0, 174, 255); } }

        /// <summary>Outline of the selection.</summary>
        public virtual Color CaptureFormBorder { get { return Color.FromArgb(0, 174, 255); } }

        /// <summary>The eight resize handles.</summary>
        public virtual Color DrawFrameColor { get { return Color.FromArgb(0, 174, 255); } }
    }
}
