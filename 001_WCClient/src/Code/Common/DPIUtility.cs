/*
 * Reads the screen's logical pixels per inch by taking a device context for the whole screen and
 * querying it through GDI, with one property per axis. On Windows major version 6 or later, each
 * read first marks the process DPI aware so that the system does not scale the values it reports.
 */
using System;
using System.Runtime.InteropServices;

namespace WCClient.Code.Common
{
    public class DPIUtility
    {
        #region Import

        [DllImport("user32.dll")]
        static extern bool SetProcessDPIAware();
        [DllImport("user32.dll")]
        static extern IntPtr GetDC(HandleRef hWnd);
        [DllImport("Gdi32.dll")]
        static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// These are the GDI index values that make GetDeviceCaps return logical pixels per inch
        /// horizontally and vertically.
        /// </summary>
        private const int LOGPIXELSX = 88;
        private const int LOGPIXELSY = 90;

        #endregion

        #region  Public Properties

        public static int DpiX
        {
            get
            {
                IntPtr hdc;
                // SetProcessDPIAware first appears in user32 with major version 6, so calling it
                // on older systems would fail to find the entry point.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    SetProcessDPIAware();
                    // Passing a null window handle makes GetDC return the device context of the
                    // entire screen.
                    hdc = GetDC(new HandleRef(null, IntPtr.Zero));
                }
                else
                {
                    hdc = GetDC(new HandleRef(null, IntPtr.Zero));
                }
                return GetDeviceCaps(hdc, LOGPIXELSX);
            }
        }

        public static int DpiY
        {
            get
            {
                IntPtr hdc;
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    SetProcessDPIAware();
                    hdc = GetDC(new HandleRef(null, IntPtr.Zero));
                }
                else
                {
                    hdc = GetDC(new HandleRef(null, IntPtr.Zero));
                }
                return GetDeviceCaps(hdc, LOGPIXELSY);
            }
        }

        #endregion

    }
}
