using System.Drawing;

namespace WCClient.Resources
{
    /// <summary>
    /// Resources served to the page while a file is missing or still downloading,
    /// and the window title formats (answered by their own name).
    /// </summary>
    internal static class Resource
    {
        internal static Image DefaultFile { get { return WCClient.Properties.Resources.Dot(Color.LightGray); } }
        internal static Image DefaultMedia { get { return WCClient.Properties.Resources.Dot(Color.LightGray); } }
        internal static Image DefaultAvatar { get { return WCClient.Properties.Resources.Dot(Color.LightGray); } }
        internal static string TitleFormat { get { return "TitleFormat {0} {1} {2}"; } }
        internal static string TrayTextFormat { get { return "TrayTextFormat {0} {1} {2}"; } }
        internal static string Mess_Error { get { return "Mess_Error"; } }
    }
}
