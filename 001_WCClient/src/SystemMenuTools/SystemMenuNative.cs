using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ResourceStore;

namespace SystemMenuTools
{
	internal static class SystemMenuNative
	{
		public static int SysCommandMessage;

		public static int MenuItemFlags;

		public static int SeparatorFlag;

		public static int MenuItemId;

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern IntPtr GetSystemMenu(IntPtr windowHandle, bool revert);

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool AppendMenu(IntPtr menuHandle, int flags, int itemId, string text);

		[DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
		private static extern bool InsertMenu(IntPtr menuHandle, int position, int flags, int itemId, string text);

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void AddSystemMenuItems(object form)
		{
			IntPtr menuHandle = GetSystemMenu(GetControlHandle(form), false);
			// AppendMenu results are ignored, so a failed append passes silently.
			AppendMenu(menuHandle, SeparatorFlag, 0, string.Empty);
			AppendMenu(menuHandle, MenuItemFlags, MenuItemId, (string)GetLocalizedText(49328));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static SystemMenuNative()
		{
			RunPendingWork();
			SysCommandMessage = 274;
			MenuItemFlags = 0;
			SeparatorFlag = 2048;
			MenuItemId = 1;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static IntPtr GetControlHandle(object control)
		{
			return ((Control)control).Handle;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetLocalizedText(int id)
		{
			return TextResourceReader.l3Jqx4vynAG(id);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void RunPendingWork()
		{
			Diagnostics2.BootstrapInitializer.PbXckI7z7JbAj();
		}
	}
}
