/*
 * Turns JavaScript requests about mini-programs into HTTP requests sent through the settings form,
 * then pushes the replies back into an embedded Chromium frame. Each state class holds the
 * incoming JObject and its owner. It copies selected fields into a new request object and calls
 * WeChatProgramClientHttpRequest on the current thread. The reply string is stored on a paired
 * callback object, which is queued onto the form's UI thread with BeginInvoke, but only if the
 * form has a handle and is not disposed. The callback parses the reply, stops unless its success
 * flag is true, and otherwise runs a built script in a frame chosen by name.
 */
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatProgramObject : JSObject
    {
        private sealed partial class ProgramStartState
        {
            /// <summary>
            /// Returns the resource-table entry for an integer key. Every class here uses the same
            /// table, so a key such as 8346 names the same JSON property whether it is read from
            /// the input or written to a request.
            /// </summary>
            internal static object LookupConstant(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }
            /// <summary>
            /// The JObject indexer returns null for a missing property rather than throwing, so the
            /// CheckData helpers receive null in that case.
            /// </summary>
            internal static object GetJsonValue(object a, object b)
            {
                return ((JObject)a)[(string)b];
            }
            internal static object CheckString(object a)
            {
                return CheckData.Check_String(a);
            }
            internal static object ToJsonToken(object a)
            {
                // Relies on JToken's implicit string conversion, which wraps the value as a string
                // JValue.
                return (JToken)(string)a;
            }
            /// <summary>
            /// JObject.Add throws if the name already exists, so each key can be added only once
            /// per request object.
            /// </summary>
            internal static void AddJsonProperty(object a, object b, object c)
            {
                ((JObject)a).Add((string)b, (JToken)c);
            }
            internal static bool IsControlHandleCreated(object a)
            {
                return ((Control)a).IsHandleCreated;
            }
            internal static bool IsControlDisposed(object a)
            {
                return ((Control)a).IsDisposed;
            }
            /// <summary>
            /// BeginInvoke queues the delegate on the control's UI thread and returns without
            /// waiting. It needs a created handle, which is why callers test IsHandleCreated and
            /// IsDisposed first.
            /// </summary>
            internal static object InvokeOnControl(object a, object b)
            {
                return ((Control)a).BeginInvoke((Delegate)b);
            }
        }

        /// <summary>
        /// Pairs a reply string with the helper state whose Program supplies the parser and the
        /// settings form. RunScript follows the same steps as FrameScriptCallback.ApplyResult but
        /// reaches its owner through Helpers.
        /// </summary>
        private sealed class CallbackState2
        {
            public string Result;
            public ProgramStartState Helpers;

            internal void RunScript()
            {
                JObject message = Helpers.Program.ParseWeAppMessage(Result);
                // Only a reply whose success field converts to true leads to a script; any other
                // value ends the call without output.
                bool success = CheckBool(GetJsonValue(message, LookupConstant(7436)));
                if (!success)
                {
                    return;
                }
                // Builds the script as prefix, reply field and suffix with string.Concat, which
                // treats a null field as empty. It then runs the script in the frame found by name
                // on the browser hosted by the settings form.
                ExecuteScript(GetFrame76(GetBrowser(GetChromium(Helpers.Program.settingForm)), LookupConstant(18260)), ConcatStrings(LookupConstant(455728), GetJsonValue(message, LookupConstant(25868)), LookupConstant(500)));
            }

            internal static object LookupConstant(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetJsonValue(object a, object b)
            {
                return ((JObject)a)[(string)b];
            }

            internal static bool CheckBool(object a)
            {
                return CheckData.Check_Bool(a);
            }

            internal static object GetChromium(object a)
            {
                return ((Net.HtmlUI.WinFormium)a).Chromium;
            }

            internal static object GetBrowser(object a)
            {
                return ((BrowserCore)a).Browser;
            }

            internal static object GetFrame76(object a, object b)
            {
                return ((CfxBrowser)a).GetFrame((string)b);
            }

            internal static object ConcatStrings(object a, object b, object c)
            {
                return string.Concat(a, b, c);
            }

            internal static void ExecuteScript(object a, object b)
            {
                ((CfxFrame)a).ExecuteJavaScript((string)b);
            }
        }

        /// <summary>
        /// Holds the input data and owning JS object for one request. RunRequest makes the HTTP
        /// call wherever it is invoked and passes the reply to a FrameScriptCallback that runs on
        /// the UI thread.
        /// </summary>
        private sealed class ProgramOpenState
        {
            public JObject data;
            public JsWeChatProgramObject Owner;

            internal void RunRequest()
            {
                // The callback keeps a reference back to this state so that, when it runs later,
                // it can reach the owner's parser and settings form.
                FrameScriptCallback callback = new FrameScriptCallback();
                callback.Owner = this;
                string firstValue = (string)CheckString(GetJsonValue(data, LookupConstant(8346)));
                string secondValue = (string)CheckString(GetJsonValue(data, LookupConstant(172670)));
                // A new object is built instead of forwarding data, so only these two properties
                // are sent, under the same keys they were read from.
                JObject request = new JObject();
                AddJsonProperty(request, LookupConstant(8346), ToJsonToken(firstValue));
                AddJsonProperty(request, LookupConstant(172670), ToJsonToken(secondValue));
                // The third argument is an empty string. The reply is stored on the callback
                // before the callback is scheduled.
                callback.Result = Owner.settingForm.WeChatProgramClientHttpRequest((string)LookupConstant(455808), request, "");
                // If the form has no handle yet or is already disposed, the reply is dropped and
                // no script runs.
                if (IsControlHandleCreated(Owner.settingForm) && !IsControlDisposed(Owner.settingForm))
                {
                    InvokeOnControl(Owner.settingForm, new Action(callback.ApplyResult));
                }
            }

            internal static object LookupConstant(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetJsonValue(object a, object b)
            {
                return ((JObject)a)[(string)b];
            }

            internal static object CheckString(object a)
            {
                return CheckData.Check_String(a);
            }

            internal static object ToJsonToken(object a)
            {
                return (JToken)(string)a;
            }

            internal static void AddJsonProperty(object a, object b, object c)
            {
                ((JObject)a).Add((string)b, (JToken)c);
            }

            internal static bool IsControlHandleCreated(object a)
            {
                return ((Control)a).IsHandleCreated;
            }

            internal static bool IsControlDisposed(object a)
            {
                return ((Control)a).IsDisposed;
            }

            internal static object InvokeOnControl(object a, object b)
            {
                return ((Control)a).BeginInvoke((Delegate)b);
            }
        }

        /// <summary>
        /// Runs on the UI thread after ProgramOpenState.RunRequest; Owner.Owner is the
        /// JsWeChatProgramObject that issued the request.
        /// </summary>
        private sealed class FrameScriptCallback
        {
            public string Result;
            public ProgramOpenState Owner;

            internal void ApplyResult()
            {
                JObject message = Owner.Owner.ParseWeAppMessage(Result);
                bool success = CheckBool(GetJsonValue(message, LookupConstant(7436)));
                if (!success)
                {
                    return;
                }
                // Uses the same table keys as CallbackState2.RunScript for the frame name, prefix,
                // reply field and suffix, so both paths inject into the same frame in the same
                // form.
                ExecuteScript(GetFrame77(GetBrowser(GetChromium(Owner.Owner.settingForm)), LookupConstant(18260)), ConcatStrings(LookupConstant(455728), GetJsonValue(message, LookupConstant(25868)), LookupConstant(500)));
            }

            internal static object LookupConstant(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetJsonValue(object a, object b)
            {
                return ((JObject)a)[(string)b];
            }

            internal static bool CheckBool(object a)
            {
                return CheckData.Check_Bool(a);
            }

            internal static object GetChromium(object a)
            {
                return ((Net.HtmlUI.WinFormium)a).Chromium;
            }

            internal static object GetBrowser(object a)
            {
                return ((BrowserCore)a).Browser;
            }

            internal static object GetFrame77(object a, object b)
            {
                return ((CfxBrowser)a).GetFrame((string)b);
            }

            internal static object ConcatStrings(object a, object b, object c)
            {
                return string.Concat(a, b, c);
            }

            internal static void ExecuteScript(object a, object b)
            {
                ((CfxFrame)a).ExecuteJavaScript((string)b);
            }
        }

        /// <summary>
        /// Collects paging values and five strings from data for one request, then hands the reply
        /// to a WeChatRequestCallback on the UI thread.
        /// </summary>
        private sealed class ProgramPauseState
        {
            public JObject data;
            public JsWeChatProgramObject Owner;

            internal void RunWorker()
            {
                WeChatRequestCallback callback = new WeChatRequestCallback();
                callback.Owner = this;
                string firstValue = (string)CheckString(GetJsonValue(data, LookupConstant(8346)));
                string secondValue = (string)CheckString(GetJsonValue(data, LookupConstant(444128)));
                string thirdValue = (string)CheckString(GetJsonValue(data, LookupConstant(443504)));
                // The count is read under key 415738 but sent under key 122944. The index, by
                // contrast, is sent under the same key it was read from.
                int count = CheckInt(GetJsonValue(data, LookupConstant(415738)));
                string fourthValue = (string)CheckString(GetJsonValue(data, LookupConstant(15278)));
                // A count of 0 becomes 15, so an input giving 0 sends 15, while 20 is sent
                // unchanged.
                count = (count == 0) ? 15 : count;
                int index = CheckInt(GetJsonValue(data, LookupConstant(415760)));
                string fifthValue = (string)CheckString(GetJsonValue(data, LookupConstant(172670)));
                // The request properties appear in the order of the Add calls: index, count, then
                // the five strings.
                JObject request = new JObject();
                AddJsonProperty(request, LookupConstant(415760), IntToJsonToken(index));
                AddJsonProperty(request, LookupConstant(122944), IntToJsonToken(count));
                AddJsonProperty(request, LookupConstant(8346), ToJsonToken(firstValue));
                AddJsonProperty(request, LookupConstant(444128), ToJsonToken(secondValue));
                AddJsonProperty(request, LookupConstant(443504), ToJsonToken(thirdValue));
                AddJsonProperty(request, LookupConstant(15278), ToJsonToken(fourthValue));
                AddJsonProperty(request, LookupConstant(172670), ToJsonToken(fifthValue));
                // Uses a different path key from ProgramOpenState (187118 against 455808) with the
                // same empty third argument.
                callback.Result = Owner.settingForm.WeChatProgramClientHttpRequest((string)LookupConstant(187118), request, "");
                if (IsControlHandleCreated(Owner.settingForm) && !IsControlDisposed(Owner.settingForm))
                {
                    // Schedules the callback's fbb method on the form's UI thread; fbb then reads
                    // the stored reply.
                    InvokeOnControl(Owner.settingForm, new Action(callback.fbb));
                }
            }

            internal static object LookupConstant(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetJsonValue(object a, object b)
            {
                return ((JObject)a)[(string)b];
            }

            internal static object CheckString(object a)
            {
                return CheckData.Check_String(a);
            }

            internal static int CheckInt(object a)
            {
                return CheckData.Check_Int(a);
            }

            /// <summary>
            /// Relies on JToken's implicit int conversion, which produces an integer JValue.
            /// </summary>
            internal static object IntToJsonToken(int a)
            {
                return (JToken)a;
            }

            internal static void AddJsonProperty(object a, object b, object c)
            {
                ((JObject)a).Add((string)b, (JToken)c);
            }

            internal static object ToJsonToken(object a)
            {
                return (JToken)(string)a;
            }

            internal static bool IsControlHandleCreated(object a)
            {
                return ((Control)a).IsHandleCreated;
            }

            internal static bool IsControlDisposed(object a)
            {
                return ((Control)a).IsDisposed;
            }

            internal static object InvokeOnControl(object a, object b)
            {
                return ((Control)a).BeginInvoke((Delegate)b);
            }
        }

        private sealed partial class WeChatRequestCallback
        {
            /// <summary>
            /// Reply text set by ProgramPauseState.RunWorker before the callback is queued.
            /// </summary>
            public string Result;
            /// <summary>
            /// Back-reference used to reach the owning object when the callback runs.
            /// </summary>
            public ProgramPauseState Owner;
        }
    }
}
