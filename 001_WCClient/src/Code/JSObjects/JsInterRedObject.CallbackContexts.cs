using Chromium.Remote;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using System;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Chromium;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterRedObject : JSObject
    {
        private sealed partial class CallbackState
        {
            /// <summary>
            /// Sends the request, parses the reply and queues the result for the UI thread. Any
            /// exception, including a reply that is not valid JSON, is caught and logged, and the
            /// page is left unchanged.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    string ret = Owner.interactiveForm.Inter_Token_HttpRequest((string)GetResourceString(120698), (string)GetResourceString(119004), data, "");
                    // A reply equal to resource string 25788 ends this callback with no page
                    // update and no log entry.
                    if (CompareStrings(GetResourceString(25788), ret) == 0)
                    {
                        return;
                    }
                    TokenResponseHandler handler = new TokenResponseHandler();
                    handler.Context = this;
                    // "as JObject" gives null when the reply parses to an array or a bare value
                    // rather than an object.
                    handler.JsonData = ParseJson(ret) as JObject;
                    // BeginInvoke throws when the form has no window handle, so a form not yet
                    // shown or already disposed is skipped.
                    if (!IsControlHandleCreated(Owner.interactiveForm) || IsControlDisposed(Owner.interactiveForm))
                    {
                        return;
                    }
                    // In this flow an unusable reply is dropped silently; the session flow pushes
                    // device info instead.
                    if (handler.JsonData == null)
                    {
                        return;
                    }
                    // The handler carries the parsed reply because BeginInvoke returns at once and
                    // the handler runs later on the UI thread.
                    InvokeOnControl(Owner.interactiveForm, new Action(handler.ApplyTokenResult));
                }
                catch (Exception ex)
                {
                    // Each flow logs with its own prefix (119712, 119790, 119856), so a log line
                    // shows which request failed.
                    LogError(ConcatStrings(GetResourceString(119712), ex.ToString()));
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetResourceString(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int CompareStrings(object a, object b)
            {
                return string.Compare((string)a, (string)b);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ParseJson(object a)
            {
                return JsonConvert.DeserializeObject((string)a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlHandleCreated(object a) => ((Control)a).IsHandleCreated;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlDisposed(object a) => ((Control)a).IsDisposed;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object InvokeOnControl(object a, object b) => ((Control)a).BeginInvoke((Delegate)b);
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object a, object b)
            {
                return (string)a + (string)b;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void LogError(object a)
            {
                LogHelper.Log((string)a);
            }
        }
        /// <summary>
        /// Runs on the UI thread. It touches the page only when the reply's success flag is false.
        /// </summary>
        private sealed class TokenResponseHandler
        {
            public JObject JsonData;
            public JsInterRedObject.CallbackState Context;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyTokenResult()
            {
                // The flag under key 25814 is read through CheckData.Check_Bool, and a true value
                // leaves the page as it is.
                bool success = CheckBool(GetJsonValue(JsonData, GetResourceString(25814)));
                if (!success)
                {
                    // The server message from key 25832 is escaped before being spliced between
                    // two script fragments.
                    ExecuteScript(GetChromiumBrowser(Context.Owner.interactiveForm), ConcatThreeStrings(GetResourceString(419252), EscapeJsString((string)CheckString(GetJsonValue(JsonData, GetResourceString(25832)))), GetResourceString(7358)));
                }
            }
            private static string EscapeJsString(string s)
            {
                if (s == null)
                {
                    // A null message comes back as null. String concatenation then treats it as
                    // empty, so the script gets an empty middle part.
                    return s;
                }
                StringBuilder sb = new StringBuilder(s.Length);
                foreach (char ch in s)
                {
                    // U+2028 and U+2029 count as line terminators in JavaScript, so they are
                    // escaped along with the control characters below a space.
                    if (ch < ' ' || ch == '\\' || ch == '\'' || ch == '"' || ch == '`' || ch == '$' || ch == '<' || ch == '>' || ch == '&' || ch == '\u2028' || ch == '\u2029')
                    {
                        sb.Append("\\u").Append(((int)ch).ToString("x4"));
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                }
                return sb.ToString();
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetResourceString(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool CheckBool(object a)
            {
                return CheckData.Check_Bool(a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetChromiumBrowser(object a) => ((WinFormium)a).Chromium;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object CheckString(object a)
            {
                return CheckData.Check_String(a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatThreeStrings(object a, object b, object c)
            {
                return (string)a + (string)b + (string)c;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ExecuteScript(object a, object b) => ((BrowserCore)a).ExecuteJavascript((string)b);
        }
        /// <summary>
        /// Runs the session request. Unlike the token flow, an unreadable reply triggers
        /// PushDeviceInfo.
        /// </summary>
        private sealed class FirstCallbackContext
        {
            public JObject data;
            public JsInterRedObject Owner;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void Run()
            {
                try
                {
                    // All three flows send to the same first argument, 120698. Only the second
                    // argument (119004, 118974 or 118950) differs.
                    string ret = Owner.interactiveForm.Inter_Token_HttpRequest((string)GetResourceString(120698), (string)GetResourceString(118974), data, "");
                    if (CompareStrings(GetResourceString(25788), ret) == 0)
                    {
                        return;
                    }
                    SessionResponseHandler handler = new SessionResponseHandler();
                    handler.Context = this;
                    handler.JsonData = ParseJson(ret) as JObject;
                    if (!IsControlHandleCreated(Owner.interactiveForm) || IsControlDisposed(Owner.interactiveForm))
                    {
                        return;
                    }
                    if (handler.JsonData == null)
                    {
                        InvokeOnControl(Owner.interactiveForm, new Action(Owner.PushDeviceInfo));
                        // The return keeps ApplySessionResult from running with null data.
                        return;
                    }
                    InvokeOnControl(Owner.interactiveForm, new Action(handler.ApplySessionResult));
                }
                catch (Exception ex)
                {
                    LogError(ConcatStrings(GetResourceString(119790), ex.ToString()));
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetResourceString(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int CompareStrings(object a, object b)
            {
                return string.Compare((string)a, (string)b);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ParseJson(object a)
            {
                return JsonConvert.DeserializeObject((string)a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlHandleCreated(object a) => ((Control)a).IsHandleCreated;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlDisposed(object a) => ((Control)a).IsDisposed;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object InvokeOnControl(object a, object b) => ((Control)a).BeginInvoke((Delegate)b);
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object a, object b)
            {
                return (string)a + (string)b;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void LogError(object a)
            {
                LogHelper.Log((string)a);
            }
        }
        /// <summary>
        /// Runs on the UI thread. Success and failure each write stored values into the page.
        /// </summary>
        private sealed class SessionResponseHandler
        {
            public JObject JsonData;
            public JsInterRedObject.FirstCallbackContext Context;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplySessionResult()
            {
                bool success = CheckBool(GetJsonValue(JsonData, GetResourceString(25814)));
                if (success)
                {
                    ExecuteScript(GetChromiumBrowser(Context.Owner.interactiveForm), ConcatThreeStrings(GetResourceString(120644), GetStoredValue(), GetResourceString(7358)));
                }
                else
                {
                    // On failure, two scripts run in order: the one carrying the stored setting
                    // first, then the fixed script 419312.
                    ExecuteScript(GetChromiumBrowser(Context.Owner.interactiveForm), ConcatThreeStrings(GetResourceString(120586), GetStoredSetting(), GetResourceString(19228)));
                    ExecuteScript(GetChromiumBrowser(Context.Owner.interactiveForm), GetResourceString(419312));
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetResourceString(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool CheckBool(object a)
            {
                return CheckData.Check_Bool(a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetChromiumBrowser(object a) => ((WinFormium)a).Chromium;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetStoredValue()
            {
                return ModuleRegistry.ModuleLocator.HFZi64sC61();
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetStoredSetting()
            {
                return ModuleRegistry.ModuleLocator.MxyiT3bO6y();
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatThreeStrings(object a, object b, object c)
            {
                return (string)a + (string)b + (string)c;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ExecuteScript(object a, object b) => ((BrowserCore)a).ExecuteJavascript((string)b);
        }
        /// <summary>
        /// Runs the profile request after stamping the operator id into the request body.
        /// </summary>
        private sealed class SecondCallbackContext
        {
            public JObject data;
            public JsInterRedObject Owner;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ApplyProfileResult()
            {
                try
                {
                    // This writes into the caller's JObject and replaces any value already under
                    // key 419384. The long id becomes a JSON integer.
                    SetJsonValue(data, GetResourceString(419384), ToJToken(Config.OperatorID));
                    string ret = Owner.interactiveForm.Inter_Token_HttpRequest((string)GetResourceString(120698), (string)GetResourceString(118950), data, "");
                    if (CompareStrings(GetResourceString(25788), ret) == 0)
                    {
                        return;
                    }
                    ProfileResponseHandler handler = new ProfileResponseHandler();
                    handler.Context = this;
                    handler.JsonData = ParseJson(ret) as JObject;
                    if (!IsControlHandleCreated(Owner.interactiveForm) || IsControlDisposed(Owner.interactiveForm))
                    {
                        return;
                    }
                    if (handler.JsonData == null)
                    {
                        InvokeOnControl(Owner.interactiveForm, new Action(Owner.PushDeviceInfoAlt));
                    }
                    InvokeOnControl(Owner.interactiveForm, new Action(handler.Execute));
                }
                catch (Exception ex)
                {
                    LogError(ConcatStrings(GetResourceString(119856), ex.ToString()));
                }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetResourceString(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ToJToken(long a)
            {
                // This uses JToken's implicit conversion from long, which yields an integer
                // JValue.
                return (JToken)a;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void SetJsonValue(object a, object b, object c) => ((JObject)a)[(string)b] = (JToken)c;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int CompareStrings(object a, object b)
            {
                return string.Compare((string)a, (string)b);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ParseJson(object a)
            {
                return JsonConvert.DeserializeObject((string)a);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlHandleCreated(object a) => ((Control)a).IsHandleCreated;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlDisposed(object a) => ((Control)a).IsDisposed;
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object InvokeOnControl(object a, object b) => ((Control)a).BeginInvoke((Delegate)b);
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object a, object b)
            {
                return (string)a + (string)b;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void LogError(object a)
            {
                LogHelper.Log((string)a);
            }
        }
        private sealed partial class ProfileResponseHandler
        {
            public JObject JsonData;
            public JsInterRedObject.SecondCallbackContext Context;
        }
    }
}
