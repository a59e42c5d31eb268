/*
 * Sends messages to a server and reports the outcome to a Chromium-hosted page. QuoteMessageState
 * and InteropHelpers2 each build a form dictionary from a JObject and post it through
 * settingForm.ClientSmsHttpRequest. Each compares the reply against a resource string, parses any
 * other reply as JSON and checks a flag field in it. The result is then queued onto the form's
 * thread with BeginInvoke, where a context object runs the page scripts. InvokeClosure and
 * InteropHelpers2 also hold small static wrappers for JSON lookup, comparison and AppDataProvider
 * calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using WCClient.Code.Common;
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using WCClient.Code.JSObjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMessageObject : Chromium.WebBrowser.JSObject
    {
        private sealed partial class InvokeClosure
        {
            /// <summary>
            /// Casts json to JObject and indexes by key, so a non-JObject argument throws
            /// InvalidCastException and a missing key yields null.
            /// </summary>
            internal static object GetJsonValue(object json, object key)
            {
                return ((JObject)json)[(string)key];
            }

            /// <summary>
            /// string.Concat on objects treats null arguments as empty strings.
            /// </summary>
            internal static object ConcatThreeValues(object first, object second, object third)
            {
                return string.Concat(first, second, third);
            }

            internal static void ExecuteFrameScript(object frame, object script)
            {
                ((CfxFrame)frame).ExecuteJavaScript((string)script);
            }

            internal static object CheckStringValue(object value)
            {
                return CheckData.Check_String(value);
            }

            internal static object GetAppValueOne()
            {
                return AppSession.AppDataProvider.MEfvWk1I7m();
            }

            /// <summary>
            /// Culture-sensitive comparison that returns 0 only when both strings are equal;
            /// callers test for 0.
            /// </summary>
            internal static int CompareStringPair(object first, object second)
            {
                return string.Compare((string)first, (string)second);
            }

            internal static object GetAppValueTwo()
            {
                return AppSession.AppDataProvider.Q4yveHa1G6();
            }

            internal static object GetAppValueThree()
            {
                return AppSession.AppDataProvider.PimvErJbMx();
            }

            internal static object GetAppValueFour()
            {
                return AppSession.AppDataProvider.Oy2vowKvkk();
            }
        }

        /// <summary>
        /// Carries the payload and its owning object into SendSms, which hands results to a
        /// ScriptResultContext.
        /// </summary>
        private sealed class QuoteMessageState
        {
            public JObject data;
            public JsWeChatMessageObject Owner;

            internal void SendSms()
            {
                // Any exception in the request, parsing or dispatch is only logged, and then no
                // page script runs.
                try
                {
                    ScriptResultContext context = new ScriptResultContext();
                    context.Parent = this;

                    var d = new Dictionary<string, string>();
                    // The whole object is sent as compact JSON and URL-encoded so it survives form
                    // encoding under the single txtMessage key.
                    string strjData = JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
                    d.Add("txtMessage", HttpUtility.UrlEncode(strjData));
                    string result = string.Empty;
                    result = Owner.settingForm.ClientSmsHttpRequest("sys_net_web/SendMess.aspx?action=send_mess", "TmpSendMessageToFan", d, "");
                    // Both fields are reset before the check, so a reply equal to the resource
                    // string leaves success false and jData null, which RunPageScript treats as
                    // failure with a null code.
                    context.success = false;
                    context.jData = null;
                    if (string.Compare(GetStringResource(25788), result) != 0)
                    {
                        context.jData = JsonConvert.DeserializeObject(result) as JObject;
                        // Success is set only when Check_Bool of that reply field returns false,
                        // so a true flag means failure.
                        if (!CheckData.Check_Bool(context.jData[GetStringResource(25814)]))
                            context.success = true;
                    }
                    // BeginInvoke needs a live window handle, so nothing is queued once the form
                    // is disposed or before its handle exists.
                    if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed) return;
                    // Queued asynchronously, so RunPageScript runs later on the form's thread
                    // after SendSms returns.
                    Owner.settingForm.BeginInvoke(new Action(context.RunPageScript));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("SendMessage错误:" + ex.ToString());
                }
            }

            private static string GetStringResource(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// Holds one request's outcome; RunPageScript reaches the browser through
        /// Parent.Owner.settingForm.
        /// </summary>
        private sealed class ScriptResultContext
        {
            public bool success;
            public JObject jData;
            public QuoteMessageState Parent;

            internal void RunPageScript()
            {
                var chromium = Parent.Owner.settingForm.Chromium;
                // On success, one script runs in the main page with the boYvVvoWSy value between
                // two resource strings, and a second script runs in a named frame.
                if (success)
                {
                    chromium.ExecuteJavascript(GetLocalString(135962) + AppSession.AppDataProvider.boYvVvoWSy() + GetLocalString(7358));
                    chromium.Browser.GetFrame(GetLocalString(18260)).ExecuteJavaScript(GetLocalString(423748));
                }
                else
                {
                    // jData is null when the reply matched the resource string, so the code is
                    // checked from null.
                    string code = CheckData.Check_String(jData != null ? jData[GetLocalString(25832)] : null);
                    // Starts from the MEfvWk1I7m value and replaces it for each of three codes.
                    // Because the checks are separate ifs, a later match overrides an earlier one.
                    string message = AppSession.AppDataProvider.MEfvWk1I7m();
                    if (string.Compare(code, GetLocalString(423502)) == 0)
                        message = AppSession.AppDataProvider.Q4yveHa1G6();
                    if (string.Compare(code, GetLocalString(137098)) == 0)
                        message = AppSession.AppDataProvider.PimvErJbMx();
                    if (string.Compare(code, GetLocalString(22664)) == 0)
                        message = AppSession.AppDataProvider.Oy2vowKvkk();
                    chromium.ExecuteJavascript(GetLocalString(40680) + message + GetLocalString(7358));
                }
            }

            private static string GetLocalString(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class InteropHelpers2
        {
            /// <summary>
            /// Fills the same kind of request from six named fields of data instead of sending the
            /// whole object.
            /// </summary>
            public JObject data;
            public SaveFileDialog SaveDialog;
            public JsWeChatMessageObject Owner;

            internal void SaveFileAndSend()
            {
                try
                {
                    ExportContext context = new ExportContext();
                    context.Helpers = this;

                    // Numbers are normalized with Check_Int and then turned back into strings for
                    // the form, so a missing field is sent as Check_Int's result rather than
                    // omitted.
                    int firstNumber = CheckIntValue(GetJsonFieldValue(data, GetStringLiteral(12970)));
                    int secondNumber = CheckIntValue(GetJsonFieldValue(data, GetStringLiteral(12990)));
                    string firstText = (string)CheckString(GetJsonFieldValue(data, GetStringLiteral(172670)));
                    string secondText = (string)CheckString(GetJsonFieldValue(data, GetStringLiteral(10974)));
                    string thirdText = (string)CheckString(GetJsonFieldValue(data, GetStringLiteral(422818)));
                    string fourthText = (string)CheckString(GetJsonFieldValue(data, GetStringLiteral(26562)));

                    // Indexer assignment overwrites a repeated key, whereas Dictionary.Add in
                    // SendSms would throw on one.
                    var d = new Dictionary<string, string>();
                    d[(string)GetStringLiteral(12970)] = (string)CheckString(firstNumber);
                    d[(string)GetStringLiteral(12990)] = (string)CheckString(secondNumber);
                    d[(string)GetStringLiteral(172670)] = firstText;
                    d[(string)GetStringLiteral(10974)] = secondText;
                    d[(string)GetStringLiteral(422818)] = thirdText;
                    d[(string)GetStringLiteral(26562)] = fourthText;

                    // Same endpoint as SendSms, but the action name comes from a resource string.
                    string result = Owner.settingForm.ClientSmsHttpRequest("sys_net_web/SendMess.aspx?action=send_mess", (string)GetStringLiteral(423794), d, "");
                    context.success = false;
                    context.jData = null;
                    // Same outcome rule as SendSms: an equal reply is not parsed, and success
                    // requires the flag to read false.
                    if (CompareWithKey(GetStringLiteral(25788), result) != 0)
                    {
                        context.jData = DeserializeJsonText(result) as JObject;
                        if (!CheckBool(GetJsonFieldValue(context.jData, GetStringLiteral(25814))))
                            context.success = true;
                    }
                    // Skips dispatch when the form cannot accept BeginInvoke.
                    if (!IsControlHandleCreated(Owner.settingForm) || IsControlDisposed(Owner.settingForm)) return;
                    BeginControlInvoke(Owner.settingForm, new Action(context.Execute));
                }
                catch (Exception ex)
                {
                    LogMessage(ConcatStrings(GetStringLiteral(127092), ex.ToString()));
                }
            }

            internal static object GetStringLiteral(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            internal static object GetJsonFieldValue(object json, object key)
            {
                return ((JObject)json)[(string)key];
            }

            internal static int CheckIntValue(object value)
            {
                return CheckData.Check_Int(value);
            }

            internal static int CompareWithKey(object first, object second)
            {
                return string.Compare((string)first, (string)second);
            }

            /// <summary>
            /// Returns the parsed token as object; the caller's as JObject turns a non-object
            /// result into null.
            /// </summary>
            internal static object DeserializeJsonText(object text)
            {
                return JsonConvert.DeserializeObject((string)text);
            }
        }
    }
}
