/*
 * Gives the partial turntable object three helpers that take untyped object arguments and cast
 * each to its real type at the call: JSON serialization with converters, joining three strings,
 * and running script in a Chromium browser.
 */
using System.Windows.Forms;
using WCClient.Code;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient;
using System.Runtime.CompilerServices;


namespace WCClient.Code.JSObjects
{
    public partial class JsInterTurntableObject : JSObject
    {
        private sealed partial class Helpers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object SerializeWithConverters(object value, Formatting formatting, object converters)
            {
                // A converters value that is not a JsonConverter[] makes this cast throw, while
                // null passes the cast.
                return JsonConvert.SerializeObject(value, formatting, (JsonConverter[])converters);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object first, object second, object third)
            {
                // string.Concat treats null parts as empty, so ("a", null, "b") yields "ab".
                return string.Concat((string)first, (string)second, (string)third);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ExecuteScript(object browser, object script)
            {
                // Passes back the bool that ExecuteJavascript returns, unchanged.
                return ((BrowserCore)browser).ExecuteJavascript((string)script);
            }
        }
    }
}
