/*
 * Static helpers that each do one typed operation on object-typed arguments, casting them first.
 * GetBrowser's result fits GetFrame89, whose frame fits ExecuteScript.
 */
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainRightObject : JSObject
    {

		private sealed partial class BrowserCallHelpers
		{
			/// <summary>
			/// NoInlining keeps each helper a separate call instead of merging it into its caller.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetBrowser(object browserCore)
			{
				// Throws InvalidCastException if the argument is not a BrowserCore.
				return ((BrowserCore)browserCore).Browser;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ResolveObject(int index)
			{
				return StringTable.ResourceLookup.GetString(index);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetFrame89(object browser, object frameName)
			{
				return ((CfxBrowser)browser).GetFrame((string)frameName);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object SerializeToJson(object value, Formatting formatting, object converters)
			{
				// converters must be a JsonConverter array, or the cast throws.
				return JsonConvert.SerializeObject(value, formatting, (JsonConverter[])converters);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatStrings(object first, object second, object third)
			{
				// string.Concat treats null parts as empty strings.
				return string.Concat((string)first, (string)second, (string)third);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ExecuteScript(object frame, object script)
			{
				((CfxFrame)frame).ExecuteJavaScript((string)script);
			}
		}

		
	}
}
