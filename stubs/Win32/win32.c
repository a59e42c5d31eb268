/*
 * Stand-in for the Windows libraries user32.dll, gdi32.dll and winmm.dll under Mono (Linux). Built code
 * imports these entry points through DllImport; Mono's <dllmap> entries in WCClient.exe.config (App.config)
 * and ScreenShot.exe.config send them here. Each answers as Windows would on a desktop that has no such
 * thing: there is no system menu, no other window to find, no screen to copy and no sound device, so
 * handles are given and success is reported, and nothing is ever shown, delivered, copied or played.
 * Only the entry points built code imports (SystemMenuHelper, DPIUtility, Launcher.Program, WinAPI,
 * HotKeyHelper, Win32, the capture dialog's NativeMethods, SoundPlayer, ScreenShot's CaptureImageTool).
 */

typedef void *HANDLE;

/* Handles this desktop hands out; nothing is ever drawn or sent through them. */
#define DESKTOP_WINDOW ((HANDLE)0x10010)
#define SCREEN_DC      ((HANDLE)0x10020)
#define SYSTEM_MENU    ((HANDLE)0x10030)

/* ---- user32 ---- */

/* The window's system menu: a handle; the menu is nowhere shown. */
HANDLE GetSystemMenu(HANDLE hWnd, int bRevert) { (void)hWnd; (void)bRevert; return SYSTEM_MENU; }
int AppendMenu(HANDLE hMenu, int uFlags, int uIDNewItem, const void *lpNewItem)
{ (void)hMenu; (void)uFlags; (void)uIDNewItem; (void)lpNewItem; return 1; }
int InsertMenu(HANDLE hMenu, int uPosition, int uFlags, int uIDNewItem, const void *lpNewItem)
{ (void)hMenu; (void)uPosition; (void)uFlags; (void)uIDNewItem; (void)lpNewItem; return 1; }

int SetProcessDPIAware(void) { return 1; }

/* The screen's device context (GetDC(NULL)) and the desktop window's. */
HANDLE GetDC(HANDLE hWnd) { (void)hWnd; return SCREEN_DC; }
HANDLE GetDesktopWindow(void) { return DESKTOP_WINDOW; }
HANDLE GetWindowDC(HANDLE hWnd) { (void)hWnd; return SCREEN_DC; }
int ReleaseDC(HANDLE hWnd, HANDLE hDC) { (void)hWnd; (void)hDC; return 1; }

/* No window of this thread is the active one. */
HANDLE GetActiveWindow(void) { return 0; }

/* No window has the title asked for. */
int FindWindow(const void *lpClassName, const void *lpWindowName) { (void)lpClassName; (void)lpWindowName; return 0; }
int SetForegroundWindow(int hWnd) { (void)hWnd; return 1; }

/* The hot key is registered; no key press ever reaches it. */
int RegisterHotKey(HANDLE hWnd, int id, unsigned int fsModifiers, unsigned int vk)
{ (void)hWnd; (void)id; (void)fsModifiers; (void)vk; return 1; }

/* No window takes the message. */
int SendMessage(int hWnd, int Msg, int wParam, void *lParam) { (void)hWnd; (void)Msg; (void)wParam; (void)lParam; return 0; }

/* ---- gdi32 ---- */

#define LOGPIXELSX 88
#define LOGPIXELSY 90

/* 96 dots per inch across and down; no other capability is asked for. */
int GetDeviceCaps(HANDLE hdc, int nIndex)
{
    (void)hdc;
    return (nIndex == LOGPIXELSX || nIndex == LOGPIXELSY) ? 96 : 0;
}

/* The copy succeeds and leaves the target as it is (a blank capture). */
int BitBlt(HANDLE hdcDest, int x, int y, int width, int height, HANDLE hdcSrc, int xSrc, int ySrc, unsigned int rop)
{
    (void)hdcDest; (void)x; (void)y; (void)width; (void)height; (void)hdcSrc; (void)xSrc; (void)ySrc; (void)rop;
    return 1;
}

/* ---- winmm ---- */

/* The sound is accepted; there is no device, so nothing plays. */
int PlaySound(const void *pszSound, int hmod, int fdwSound) { (void)pszSound; (void)hmod; (void)fdwSound; return 1; }
