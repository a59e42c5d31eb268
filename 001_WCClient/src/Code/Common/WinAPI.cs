using System;
using System.Runtime.InteropServices;

namespace WCClient.Code.Common
{
    /// <summary>Windows calls the main window makes (user32).</summary>
    public static class WinAPI
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern int FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(int hWnd);
    }
}
