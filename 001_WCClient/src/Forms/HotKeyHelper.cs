using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WCClient.Forms
{
    /// <summary>
    /// Registers F12 as a window hotkey that opens the developer tools; the window's WndProc
    /// checks WM_HOTKEY with DevToolsHotKeyId. Written from its callers; user32 is Windows-only.
    /// </summary>
    internal static class HotKeyHelper
    {
        public const int WM_HOTKEY = 0x0312;
        public const int DevToolsHotKeyId = 0x7B;

        [DllImport("user32.dll")]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        public static void RegisterDevToolsHotKey(Form form)
        {
            RegisterHotKey(form.Handle, DevToolsHotKeyId, 0, (uint)Keys.F12);
        }
    }
}
