/*
 * Sends quick-reply changes to the server and reports each outcome to the settings page in the
 * embedded Chromium browser. Each request object holds the reply data and its owning
 * JsFastReplyObject. Its Run method sends an account-scoped HTTP GET and parses the JSON answer.
 * If the server accepts the change, it updates the owner's local list and fills a callback-state
 * object. That state is then queued onto the settings form's thread with BeginInvoke, where it
 * runs JavaScript in the browser.
 */
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 快捷回复
    /// </summary>
    public partial class JsFastReplyObject : JSObject
    {
        private sealed partial class ReplyDataContext
        {
            /// <summary>
            /// Reads the id and name from data, sends them to the server, and on acceptance renames
            /// the entry locally. Any exception, such as a missing name key or a reply that is not
            /// a JSON object, is logged and swallowed, so no callback reaches the page.
            /// </summary>
            internal void RunFastReply()
            {
                try
                {
                    ReplyCallbackState state = new ReplyCallbackState();
                    state.Request = this;

                    Dictionary<string, string> pamars = new Dictionary<string, string>();
                    int type = CheckData.Check_Int(data[LookupString(12740)]);
                    long id = CheckData.Check_Long(data[LookupString(30548)]);
                    string name = data[LookupString(158)].ToString();
                    // UrlEncode turns, for example, a space into '+' and non-ASCII characters into
                    // %XX escapes of their UTF-8 bytes; the id is passed as its decimal string.
                    pamars.Add(LookupString(158), System.Web.HttpUtility.UrlEncode(name));
                    pamars.Add(LookupString(30548), id.ToString());

                    // Appending DateTime.Now.Ticks makes successive request URLs differ from one
                    // another.
                    string url = Config.ServerURL + LookupString(67928) + Config.AccountID + LookupString(9726) + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(url, LookupString(433546), pamars);

                    state.success = false;
                    JObject jo = null;
                    string error = String.Empty;

                    // A result equal to this resource string skips parsing entirely, leaving
                    // success false.
                    if (string.Compare(LookupString(25788), result) != 0)
                    {
                        jo = JsonConvert.DeserializeObject(result) as JObject;
                        // A false value in this flag field means the server accepted the change,
                        // and only then is the local list updated.
                        if (!CheckData.Check_Bool(jo[LookupString(25814)]))
                        {
                            state.success = true;
                            Owner.RenameReplyType(id, name);
                        }
                        else
                        {
                            error = CheckData.Check_String(jo[LookupString(25832)]);
                        }
                    }

                    // Skips the callback when the form has no window handle or is disposed,
                    // because BeginInvoke needs a created handle; the local rename above still
                    // stands.
                    if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                    {
                        return;
                    }

                    // BeginInvoke queues SendResultToPage on the form's thread and returns at
                    // once, so the outcome travels in the state object.
                    Owner.settingForm.BeginInvoke(new System.Action(state.SendResultToPage));
                }
                catch (Exception ex)
                {
                    LogHelper.Log(LookupString(143224) + ex.ToString());
                }
            }

            /// <summary>
            /// Resolves a numeric id to a string from the shared resource table; each nested class
            /// carries the same helper.
            /// </summary>
            private static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class ReplyCallbackState
        {
            public bool success;
            public ReplyDataContext Request;

            /// <summary>
            /// On success, sends the request's data as compact JSON to a named frame, then runs a
            /// second script on the main browser; otherwise runs a failure script built from a
            /// runtime value.
            /// </summary>
            internal void SendResultToPage()
            {
                if (success)
                {
                    Request.Owner.settingForm.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(433580) + JsonConvert.SerializeObject(Request.data, Newtonsoft.Json.Formatting.None) + LookupString(500));
                    Request.Owner.settingForm.Chromium.ExecuteJavascript(LookupString(135962) + global::AppContextProvider.RuntimeHelper.WE68tYN8QQ() + LookupString(7358));
                }
                else
                {
                    string text = global::AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + string.Empty;
                    Request.Owner.settingForm.Chromium.ExecuteJavascript(LookupString(40680) + text + LookupString(7358));
                }
            }

            private static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// Request object for removing a reply type by ReplyId; data is kept to echo back to the
        /// page afterwards.
        /// </summary>
        private sealed class ReplyArrayContext
        {
            public int ReplyId;
            public JObject data;
            public JsFastReplyObject Owner;

            /// <summary>
            /// Follows the same flow as RunFastReply, but sends only the id and, on acceptance,
            /// removes the entry from the owner. Unlike RunFastReply, it keeps the server's error
            /// text in the state so SendAckResult can choose its message.
            /// </summary>
            internal void RunAckRequest()
            {
                try
                {
                    AckCallbackState state = new AckCallbackState();
                    state.Request = this;

                    Dictionary<string, string> pamars = new Dictionary<string, string>();
                    pamars.Add(LookupString(30548), ReplyId.ToString());

                    string url = Config.ServerURL + LookupString(67928) + Config.AccountID + LookupString(9726) + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(url, LookupString(433638), pamars);

                    state.success = false;
                    JObject jo = null;
                    state.error = String.Empty;

                    if (string.Compare(LookupString(25788), result) != 0)
                    {
                        jo = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(jo[LookupString(25814)]))
                        {
                            state.success = true;
                            Owner.RemoveReplyType(ReplyId);
                        }
                        else
                        {
                            state.error = CheckData.Check_String(jo[LookupString(25832)]);
                        }
                    }

                    if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                    {
                        return;
                    }

                    Owner.settingForm.BeginInvoke(new System.Action(state.SendAckResult));
                }
                catch (Exception ex)
                {
                    LogHelper.Log(LookupString(143282) + ex.ToString());
                }
            }

            private static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class AckCallbackState
        {
            public bool success;
            public string error;
            public ReplyArrayContext Request;

            /// <summary>
            /// The success path matches SendResultToPage's but also calls RequestSyncReply after
            /// both scripts.
            /// </summary>
            internal void SendAckResult()
            {
                if (success)
                {
                    ExecuteFrameScript(GetFrame(GetBrowser(Request.Owner.settingForm.Chromium), GetResourceText(18260)), ConcatStrings(GetResourceText(433666), SerializeJson(Request.data, Newtonsoft.Json.Formatting.None), GetResourceText(500)));
                    ExecuteBrowserScript(Request.Owner.settingForm.Chromium, ConcatStrings(GetResourceText(135962), GetDataSnapshot(), GetResourceText(7358)));
                    RequestSyncReply();
                }
                else
                {
                    string message = (string)GetCommonDataRecord();
                    // An error matching one specific resource string swaps the default failure
                    // message for another value. Any other error, including the empty string left
                    // when no JSON was parsed, keeps the default.
                    if (CompareStrings(error, GetResourceText(432332)) == 0)
                    {
                        message = (string)GetCommonDataValue();
                    }
                    ExecuteBrowserScript(Request.Owner.settingForm.Chromium, ConcatStrings(GetResourceText(40680), message, GetResourceText(7358)));
                }
            }
        }
    }
}
