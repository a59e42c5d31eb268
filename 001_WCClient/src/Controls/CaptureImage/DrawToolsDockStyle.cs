
/*
 * Enumerates the four dock positions for drawing tools, with None as default 0.
 */
namespace WCClient.Controls.CaptureImage
{
    public enum DrawToolsDockStyle
    {
        None,
        Top,
        BottomUp,
        Bottom
    }
}
