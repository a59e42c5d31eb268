/*
 * Appends a separator and one extra text item to a Windows Forms window's system menu through
 * user32 calls. The static constructor first runs the startup initializer and then sets the
 * message value, menu flags and item id that AddMenuItems passes to AppendMenu.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace App.SystemMenu
{
    internal static class SystemMenuHelper
    {
		public static int WmSysCommand;

		/// <summary>
		/// Set to 0, the Win32 MF_STRING flag, so the item shows its text.
		/// </summary>
		public static int MenuItemFlags;

		/// <summary>
		/// Set to 2048, the Win32 MF_SEPARATOR flag.
		/// </summary>
		public static int SeparatorFlag;

		public static int CustomItemId;

		[DllImport("user32.dll", EntryPoint = "GetSystemMenu", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr GetSystemMenu(IntPtr windowHandle, bool revert);

		[DllImport("user32.dll", EntryPoint = "AppendMenu", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool AppendMenu(IntPtr menuHandle, int flags, int itemId, string text);

		[DllImport("user32.dll", EntryPoint = "InsertMenu", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool InsertMenu(IntPtr menuHandle, int position, int flags, int itemId, string text);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AddMenuItems(object form)
		{
			// Passing false returns the window's current system menu so it can be edited, not
			// reset to the default.
			IntPtr menu = GetSystemMenu(GetControlHandle(form), false);
			AppendMenu(menu, SeparatorFlag, 0, string.Empty);
			AppendMenu(menu, MenuItemFlags, CustomItemId, (string)GetLocalizedText(59574));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static SystemMenuHelper()
		{
			// The initializer runs before the fields below are assigned.
			InvokeDeferredInit();
			WmSysCommand = 274;
			MenuItemFlags = 0;
			SeparatorFlag = 2048;
			CustomItemId = 1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static IntPtr GetControlHandle(object control)
		{
			// Throws InvalidCastException unless the argument is a Control.
			return ((Control)control).Handle;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetLocalizedText(int id)
		{
			return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InvokeDeferredInit()
		{
			Bootstrap.StartupInitializer.Initialize();
		}
	}
}
