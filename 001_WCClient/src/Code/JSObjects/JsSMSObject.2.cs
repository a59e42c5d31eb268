/*
 * Wraps Chromium browser calls behind static helpers that take and return plain object values and
 * do the casts inside. GetChromium's result can feed ExecuteJavascript or GetBrowser, GetBrowser's
 * result feeds GetFrame, and ExecuteFrameJavaScript runs a script in that frame.
 */
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using System.Runtime.CompilerServices;

namespace WCClient.Code.JSObjects
{
	public partial class JsSMSObject : JSObject
	{
		private sealed partial class BrowserHelpers
		{
			/// <summary>
			/// NoInlining keeps each helper a separate call on the stack.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetChromium(object form)
			{
				// A form that is not a WinFormium throws InvalidCastException here.
				return ((WinFormium)form).Chromium;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetRuntimeInstance()
			{
				return HhfSsONxjPd21najXT.VWbebHTvp54m42ZHA5.r578lrUO6A();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatStrings(object first, object second, object third)
			{
				// Each argument is cast to string, so other types throw, while null strings add
				// nothing.
				return (string)first + (string)second + (string)third;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ExecuteJavascript(object browserCore, object script)
			{
				return ((BrowserCore)browserCore).ExecuteJavascript((string)script);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetBrowser(object browserCore)
			{
				return ((BrowserCore)browserCore).Browser;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetFrame(object browser, object frameName)
			{
				return ((CfxBrowser)browser).GetFrame((string)frameName);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatObjects(object first, object second, object third)
			{
				// Unlike ConcatStrings, any object types are accepted and formatted with ToString,
				// and nulls become empty.
				return string.Concat(first, second, third);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ExecuteFrameJavaScript(object frame, object script)
			{
				((CfxFrame)frame).ExecuteJavaScript((string)script);
			}
		}
	}
}
