/*
 * Sends a message object as JSON to an SMS endpoint, reads the reply and hands the result back to
 * the settings form's UI thread, where it runs script in the embedded Chromium browser.
 * ForwardMessageState.SendSmsRequest builds the form data, calls the form's HTTP helper, fills an
 * InvokeClosure with a success flag and the parsed reply, and queues its RunCallback with
 * BeginInvoke. RunCallback and PageLoader.RunPageLoad follow one pattern: on success they run a
 * script on the main page and one on the "iframe_session" frame. On failure they pick a message by
 * comparing the reply's code with table strings and run it. Script text comes from
 * StringTable.ResourceLookup by numeric id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chromium;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using Chromium.WebBrowser;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// JS与消息端通信
    /// </summary>
    public partial class JsWeChatMessageObject : JSObject
    {
        private sealed partial class BridgeHelpers2
        {
            /// <summary>
            /// Casts json to JObject and indexes it by key. A non-JObject or non-string argument
            /// throws InvalidCastException, and a missing key yields null.
            /// </summary>
            internal static object GetJsonValue(object json, object key)
            {
                return ((JObject)json)[(string)key];
            }

            internal static object ValidateString(object value)
            {
                return CheckData.Check_String(value);
            }

            /// <summary>
            /// Culture-sensitive comparison returning negative, zero or positive; a null string
            /// sorts before any non-null one.
            /// </summary>
            internal static int CompareStrings(object first, object second)
            {
                return string.Compare((string)first, (string)second);
            }

            internal static object ParseJson(object text)
            {
                // With no target type this returns a JToken tree, so callers cast the result.
                return JsonConvert.DeserializeObject((string)text);
            }

            internal static bool ValidateBool(object value)
            {
                return CheckData.Check_Bool(value);
            }

            internal static bool IsControlHandleCreated(object control)
            {
                return ((System.Windows.Forms.Control)control).IsHandleCreated;
            }

            internal static bool IsControlDisposed(object control)
            {
                return ((System.Windows.Forms.Control)control).IsDisposed;
            }

            /// <summary>
            /// BeginInvoke queues the delegate on the control's thread and returns at once; it
            /// throws if the handle is not created, so the two checks above are meant to run first.
            /// </summary>
            internal static object InvokeOnControl(object control, object method)
            {
                return ((System.Windows.Forms.Control)control).BeginInvoke((Delegate)method);
            }

            internal static object ConcatStrings(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            internal static void LogMessage(object message)
            {
                LogHelper.Log((string)message);
            }
        }

        /// <summary>
        /// The caller sets success, jData and Helpers before RunPageLoad; both branches read
        /// Helpers.Owner.
        /// </summary>
        private sealed class PageLoader
        {
            public bool success;
            public JObject jData;
            public BridgeHelpers2 Helpers;

            internal void RunPageLoad()
            {
                if (success)
                {
                    // The provider text is placed between two table strings to form the script for
                    // the top page. A second script then runs in the "iframe_session" frame, and
                    // the return skips the failure path.
                    Helpers.Owner.settingForm.Chromium.ExecuteJavascript(
                        LookupString(135962) + AppSession.AppDataProvider.Ab4v9wj6Ci() + LookupString(7358));
                    Helpers.Owner.settingForm.Chromium.Browser.GetFrame("iframe_session")
                           .ExecuteJavaScript(LookupString(423556));
                    return;
                }

                // A null reply leaves code null, so none of the comparisons below match and the
                // default message stays.
                string code = jData == null ? null : CheckData.Check_String(jData[LookupString(25832)]);
                string message = AppSession.AppDataProvider.MEfvWk1I7m();
                // The checks are independent ifs, not else-ifs, so if more than one matched, the
                // last one would win.
                if (string.Compare(code, LookupString(423502)) == 0)
                {
                    message = AppSession.AppDataProvider.Q4yveHa1G6();
                }
                if (string.Compare(code, LookupString(137098)) == 0)
                {
                    message = AppSession.AppDataProvider.PimvErJbMx();
                }
                if (string.Compare(code, LookupString(22664)) == 0)
                {
                    message = AppSession.AppDataProvider.Oy2vowKvkk();
                }
                Helpers.Owner.settingForm.Chromium.ExecuteJavascript(
                    LookupString(40680) + message + LookupString(7358));
            }

            internal static string LookupString(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// data and Parent must be set before SendSmsRequest runs.
        /// </summary>
        private sealed class ForwardMessageState
        {
            public JObject data;
            public JsWeChatMessageObject Parent;

            /// <summary>
            /// 发送Client短信
            /// </summary>
            internal void SendSmsRequest()
            {
                try
                {
                    var callback = new InvokeClosure();
                    callback.Parent = this;
                    var postData = new Dictionary<string, string>();
                    // A feedbackcode of 0 stamps the current time into data; any other value keeps
                    // the time already stored.
                    if (CheckData.Check_Int(data["feedbackcode"]) == 0)
                    {
                        data["time"] = DateTime.Now;
                    }
                    else
                    {
                        data["time"] = data["time"];
                    }
                    // The JSON is compact, then URL-encoded as the value of a single "data" form
                    // field.
                    postData.Add("data",
                                 HttpUtility.UrlEncode(JsonConvert.SerializeObject(data, Formatting.None)));
                    string result = Parent.settingForm.ClientSmsHttpRequest(
                        "POST",
                        "/smsapi/sendsms", postData, "");
                    // The callback starts as a failure with no reply. It stays so when result
                    // equals the table string, or when the reply's flag reads true.
                    callback.success = false;
                    callback.jData = null;
                    if (string.Compare(LookupString(25788), result) != 0)
                    {
                        callback.jData = JsonConvert.DeserializeObject(result) as JObject;
                        // Success is set only when the flag read by Check_Bool is false.
                        if (!CheckData.Check_Bool(callback.jData[LookupString(25814)]))
                        {
                            callback.success = true;
                        }
                    }

                    // Without a live handle the callback is not queued, and nothing is shown in
                    // the browser.
                    if (Parent.settingForm.IsHandleCreated && !Parent.settingForm.IsDisposed)
                    {
                        Parent.settingForm.BeginInvoke(new Action(callback.RunCallback));
                    }
                }
                catch (Exception e)
                {
                    // Any exception, including a parse error or a missing key, is logged here, and
                    // no callback runs.
                    LogHelper.Log("PostSmsToClient异常" + e.ToString());
                }
            }

            internal static string LookupString(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class InvokeClosure
        {
            public bool success;
            public JObject jData;
            public ForwardMessageState Parent;

            internal void RunCallback()
            {
                if (success)
                {
                    Parent.Parent.settingForm.Chromium.ExecuteJavascript(
                        LookupString(135962) + AppSession.AppDataProvider.boYvVvoWSy() + LookupString(7358));
                    // The value from data goes through JavaScriptStringEncode before
                    // concatenation, so quotes or backslashes in it cannot end the script's string
                    // literal.
                    Parent.Parent.settingForm.Chromium.Browser.GetFrame("iframe_session")
                          .ExecuteJavaScript(LookupString(423656)
                                             + HttpUtility.JavaScriptStringEncode(Convert.ToString(Parent.data[LookupString(423712)]))
                                             + LookupString(7358));
                    return;
                }

                // When jData is null the failure branch has no reply to read, so no code is taken
                // and the general text is shown.
                string code = jData == null ? null : CheckData.Check_String(jData[LookupString(25832)]);
                // The selection works as in PageLoader.RunPageLoad, with the texts taken from the
                // GetAppValue methods.
                string message = (string)GetAppValueOne();
                if (string.Compare(code, LookupString(423502)) == 0)
                {
                    message = (string)GetAppValueTwo();
                }
                if (string.Compare(code, LookupString(137098)) == 0)
                {
                    message = (string)GetAppValueThree();
                }
                if (string.Compare(code, LookupString(22664)) == 0)
                {
                    message = (string)GetAppValueFour();
                }
                Parent.Parent.settingForm.Chromium.ExecuteJavascript(
                    LookupString(40680) + message + LookupString(7358));
            }

            internal static string LookupString(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
}
