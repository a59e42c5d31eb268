using System;
using System.Linq;
using WCClient.Forms;
using System.Windows.Forms;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium;
using Newtonsoft.Json.Converters;

// ReSharper disable once CheckNamespace
namespace BrowserBridge
{
    /// <summary>
    ///     JSObject 对象成员需要和Javascript端约定好,JS端通过此名字调用C#代码
    /// </summary>
    internal partial class BrowserBridge2 : JSObject
    {
        private sealed partial class JsonLoadState
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void PushResultToPage() {
                // The script is built by concatenating fixed text pieces around two values: the
                // last result serialized as compact JSON with the shared date converter, and one
                // field of data escaped for use inside a quoted string. Only the escaped field is
                // escaped here; the serialized result is inserted as raw JSON.
                ExecuteScript(GetFrameByName(GetBrowser(GetChromiumBrowser(Bridge.browserHost)), LookupText(18260)), ConcatParts(new object[]{LookupText(431430), SerializeJson(Bridge.lastResult, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonConverter[]{WCClient.Code.Consts.DateTimeConverter}), LookupText(11664), EscapeScriptText(GetJsonValue(data, LookupText(431288))), LookupText(7358)}));
            }
            /// <summary>
            /// Returns the JSON-escaped form of value.ToString() without its enclosing quotes, or
            /// null when value is null.
            /// </summary>
            private static string EscapeScriptText(object value) {
                // A missing value yields null, and string.Concat treats null as empty, so the
                // script then receives an empty string argument.
                if (value == null)
                    return null;
                string quoted = Newtonsoft.Json.JsonConvert.SerializeObject(value.ToString(), new Newtonsoft.Json.JsonSerializerSettings { StringEscapeHandling = Newtonsoft.Json.StringEscapeHandling.EscapeHtml });
                // SerializeObject on a string returns it wrapped in double quotes, so the first
                // and last characters are cut to leave only the escaped body. The caller supplies
                // the surrounding quotes inside the script text.
                return quoted.Substring(1, quoted.Length - 2);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetChromiumBrowser(object a) => ((Net.HtmlUI.WinFormium)a).Chromium;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetBrowser(object a) => ((BrowserCore)a).Browser;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupText(int a) {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetFrameByName(object a, object b) => ((CfxBrowser)a).GetFrame((string)b);
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void ExecuteScript(object a, object b) => ((CfxFrame)a).ExecuteJavaScript((string)b);
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object SerializeJson(object a, Newtonsoft.Json.Formatting b, object c) {
                return Newtonsoft.Json.JsonConvert.SerializeObject(a, b, (Newtonsoft.Json.JsonConverter[])c);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ConcatParts(object a) {
                return string.Concat((object[])a);
            }
        }

        /// <summary>
        /// Holds the data and the host bridge for one token request, so the request can run as a
        /// delegate away from the UI thread.
        /// </summary>
        private sealed class ImageListState
        {
            public JObject data;
            public BrowserBridge2 Host;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RequestWeChatToken() {
                try {
                    string response = Host.browserHost.WeChat_Token_WbHttpRequest((string)LookupText(140354), data, "");
                    // string.Compare is culture-sensitive and returns 0 when the reply equals the
                    // fixed text. In that case nothing is sent to the page, and the work stops
                    // silently.
                    if (CompareStrings(LookupText(25788), response) == 0)
                        return;
                    // DeserializeObject returns a JArray or JValue for non-object JSON, and "as"
                    // turns those into null, so they take the same branch as an unusable reply.
                    // Malformed JSON throws instead and is only logged.
                    JObject result = DeserializeJson(response) as JObject;
                    if (result == null) {
                        // This path calls BeginInvoke without the handle check used further down.
                        // If the form is gone, BeginInvoke throws and only the log line records
                        // it.
                        BeginInvokeOnControl(Host.browserHost, new System.Action(Host.SyncSessionOne));
                        return;
                    }
                    // The reply counts as rejected whenever the flag field does not pass
                    // Check_Bool, including when the field is absent.
                    bool rejected = !CheckBool(GetJsonValue(result, LookupText(25814)));
                    // The handle and disposal check comes before BeginInvoke, because BeginInvoke
                    // throws when the control has no handle or is disposed. Even so, the control
                    // can still close between this check and the call, and that exception lands in
                    // the catch below.
                    if (!IsControlHandleCreated(Host.browserHost) || IsControlDisposed(Host.browserHost))
                        return;
                    if (rejected)
                        BeginInvokeOnControl(Host.browserHost, new System.Action(Host.SyncDeviceOne));
                    else
                        BeginInvokeOnControl(Host.browserHost, new System.Action(Host.SyncSessionTwo));
                } catch (Exception ex) {
                    LogMessage(ConcatStrings(LookupText(141022), ex.ToString()));
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupText(int a) {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int CompareStrings(object a, object b) {
                return string.Compare((string)a, (string)b);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object DeserializeJson(object a) {
                return Newtonsoft.Json.JsonConvert.DeserializeObject((string)a);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object BeginInvokeOnControl(object a, object b) => ((Control)a).BeginInvoke((Delegate)b);
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool CheckBool(object a) {
                return WCClient.Code.Common.CheckData.Check_Bool(a);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsControlHandleCreated(object a) => ((Control)a).IsHandleCreated;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsControlDisposed(object a) => ((Control)a).IsDisposed;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object a, object b) {
                return string.Concat((string)a, (string)b);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void LogMessage(object a) {
                WCClient.Code.Common.LogHelper.Log((string)a);
            }
        }

        /// <summary>
        /// Holds the data and the host bridge for one token refresh, and is used in the same way as
        /// ImageListState.
        /// </summary>
        private sealed class CacheState
        {
            public JObject data;
            public BrowserBridge2 Host;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal void RefreshWeChatToken() {
                try {
                    string response = Host.browserHost.WeChat_Token_WbHttpRequest((string)LookupText(140322), data, "");
                    if (CompareStrings(LookupText(25788), response) == 0)
                        return;
                    JObject result = DeserializeJson(response) as JObject;
                    if (result == null) {
                        // Like the other flow, this posts without checking the handle first.
                        BeginInvokeOnControl(Host.browserHost, new System.Action(Host.SyncSessionThree));
                        return;
                    }
                    bool rejected = !CheckBool(GetJsonValue(result, LookupText(25814)));
                    // Same reason as in the other flow: BeginInvoke on a control with no handle,
                    // or one that is disposed, throws.
                    if (!IsControlHandleCreated(Host.browserHost) || IsControlDisposed(Host.browserHost))
                        return;
                    if (rejected)
                        BeginInvokeOnControl(Host.browserHost, new System.Action(Host.SyncDeviceTwo));
                    else
                        BeginInvokeOnControl(Host.browserHost, new System.Action(Host.SyncSessionFour));
                } catch (Exception ex) {
                    LogMessage(ConcatStrings(LookupText(141022), ex.ToString()));
                }
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object LookupText(int a) {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static int CompareStrings(object a, object b) {
                return string.Compare((string)a, (string)b);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object DeserializeJson(object a) {
                return Newtonsoft.Json.JsonConvert.DeserializeObject((string)a);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object BeginInvokeOnControl(object a, object b) => ((Control)a).BeginInvoke((Delegate)b);
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool CheckBool(object a) {
                return WCClient.Code.Common.CheckData.Check_Bool(a);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsControlHandleCreated(object a) => ((Control)a).IsHandleCreated;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static bool IsControlDisposed(object a) => ((Control)a).IsDisposed;
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object a, object b) {
                return string.Concat((string)a, (string)b);
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            internal static void LogMessage(object a) {
                WCClient.Code.Common.LogHelper.Log((string)a);
            }
        }

        private sealed partial class LoadCallContext
        {
            public JObject data;
            public BrowserBridge2 Bridge;
        }
    }
}
