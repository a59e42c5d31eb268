using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WCClient.Forms
{
    /// <summary>
    /// Window-message helpers the windows use to open the developer tools (F12 / hotkey).
    /// Written from its callers (frmReport, frmCRM); the user32 calls are Windows-only.
    /// </summary>
    internal static partial class Win32
    {
        public const int WM_HOTKEY = 0x0312;
        public const int HOTKEY_ID = 0x7B;

        public enum WM { WM_KEYDOWN = 0x0100 }
        public enum VK { VK_F12 = 0x7B }

        [DllImport("user32.dll", EntryPoint = "RegisterHotKey")]
        private static extern bool NativeRegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        public static void RegisterHotKey(Form form)
        {
            NativeRegisterHotKey(form.Handle, HOTKEY_ID, 0, (uint)VK.VK_F12);
        }

        public static void HookKeyboard(Form form)
        {
            form.KeyPreview = true;
        }
    }
}
