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

        /// <summary>
        /// The tray's status icons (frmMain's UpdateUserStatusDate): placeholder art, a square in the
        /// colour of the tray menu's image for that status.
        /// </summary>
        internal static class Resources
        {
            internal static Icon StatusOnline { get { return Icon.FromHandle(global::WCClient.Properties.Resources.StatusOnline.GetHicon()); } }
            internal static Icon StatusLeave { get { return Icon.FromHandle(global::WCClient.Properties.Resources.StatusLeave.GetHicon()); } }
            internal static Icon StatusBusy { get { return Icon.FromHandle(global::WCClient.Properties.Resources.StatusBusy.GetHicon()); } }
            internal static Icon StatusHide { get { return Icon.FromHandle(global::WCClient.Properties.Resources.StatusHide.GetHicon()); } }
            internal static Icon StatusOffline { get { return Icon.FromHandle(global::WCClient.Properties.Resources.Dot(Color.DarkGray).GetHicon()); } }
        }
    }
}
