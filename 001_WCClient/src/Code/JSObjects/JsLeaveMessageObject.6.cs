/*
 * Sends leave-message save and delete requests to the server's leavemessage API and reports each
 * outcome back to the page in the owner's Chromium browser control. Each operation keeps its
 * inputs in a context object. That object's method sends the HTTP request, parses the JSON reply
 * into a callback state object, and queues that object's handler onto the control's thread with
 * BeginInvoke. The handler runs JavaScript in the page: on success it passes the reply's data
 * member to a page function, otherwise it runs an error script.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using Chromium.Remote;
using Chromium.WebBrowser;
using Net.HtmlUI;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;

namespace WCClient.Code.JSObjects
{
    #region 留言数据连接对象
    public partial class JsLeaveMessageObject : JSObject
    {
        /// <summary>
        /// Holds the inputs for one save request, plus the owner whose browser control receives the
        /// result.
        /// </summary>
        private sealed class SaveMessageContext
        {
            public long id;
            public string notes;
            /// <summary>
            /// Only the value 1 adds the extra parameter; any other value sends just id and notes.
            /// </summary>
            public int send;
            public JsLeaveMessageObject owner;

            internal void SubmitLeaveMessage()
            {
                try
                {
                    var callback = new SubmitCallbackState();
                    callback.submitState = this;
                    var para = new Dictionary<string, string>();
                    para.Add("id", id.ToString());
                    // The note text is URL-encoded before it goes into the parameter set, so with
                    // HttpUtility.UrlEncode "a b" is sent as "a+b".
                    para.Add("notes", HttpUtility.UrlEncode(notes));
                    bool isTest = send == 1;
                    if (isTest)
                    {
                        para.Add(GetResourceString(193354), GetResourceString(2790));
                    }
                    // The v query value is the current DateTime tick count, so two requests for
                    // the same id still use different URLs.
                    string url = Config.ServerURL + "/leavemessage.api.php?customerid=" + Config.AccountID + "&v=" + DateTime.Now.Ticks;
                    var resp = RequestCommon.HttpGetData(url, "", para);
                    // Defaults are set before parsing, so a reply equal to the sentinel string
                    // leaves success false and jData null.
                    callback.success = false;
                    callback.jData = null;
                    // A reply equal to this resource string skips JSON parsing and leads to the
                    // failure script.
                    if (string.Compare(GetResourceString(25788), resp) != 0)
                    {
                        callback.jData = JsonConvert.DeserializeObject(resp) as JObject;
                        // Success is set only when this member of the reply reads as false through
                        // Check_Bool.
                        if (!CheckData.Check_Bool(callback.jData[GetResourceString(25814)]))
                        {
                            callback.success = true;
                        }
                    }

                    // BeginInvoke needs a live window handle, so the result is dropped quietly if
                    // the control has no handle or is disposed.
                    if (owner.plQ08hPVR5o.IsHandleCreated == false || owner.plQ08hPVR5o.IsDisposed)
                    {
                        return;
                    }
                    // Queues the handler on the control's UI thread and returns without waiting
                    // for it.
                    owner.plQ08hPVR5o.BeginInvoke(new System.Action(callback.HandleJsResult));
                }
                catch (Exception ex)
                {
                    // Any exception from the request, the parsing or the invoke is logged here,
                    // and no page script runs.
                    LogHelper.Log("【留言模块】对JS调用的回调处理出错。 error:" + ex.ToString());
                }
            }

            private static string GetResourceString(int index)
            {
                return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(index);
            }
        }

        /// <summary>
        /// Carries the parsed outcome across the hop to the UI thread, with a link back to the save
        /// context to reach the owner.
        /// </summary>
        private sealed class SubmitCallbackState
        {
            public bool success;
            public JObject jData;
            public SaveMessageContext submitState;

            internal void HandleJsResult()
            {
                if (success)
                {
                    // The data member is serialized without formatting, so the whole object
                    // becomes the argument of noMessage.
                    submitState.owner.plQ08hPVR5o.Chromium.ExecuteJavascript("noMessage(" + JsonConvert.SerializeObject(jData["data"], Newtonsoft.Json.Formatting.None) + ")");
                    submitState.owner.plQ08hPVR5o.Chromium.ExecuteJavascript(GetResourceText(437310) + Session.SessionProvider.EAM736GnSa() + GetResourceText(7358));
                }
                else
                {
                    // The failure script is built from resource text placed around the value
                    // returned by vXSGGJoHLZ.
                    submitState.owner.plQ08hPVR5o.Chromium.ExecuteJavascript(GetResourceText(147968) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + GetResourceText(7358));
                }
            }

            private static string GetResourceText(int index)
            {
                return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(index);
            }
        }

        /// <summary>
        /// Works like the save context but sends a fixed second parameter and passes a resource
        /// string as the second argument of HttpGetData.
        /// </summary>
        private sealed class DeleteMessageContext
        {
            public long id;
            public JsLeaveMessageObject owner;

            internal void DeleteLeaveMessage()
            {
                try
                {
                    var callback = new DeleteCallbackState();
                    callback.deleteState = this;
                    var para = new Dictionary<string, string>();
                    para.Add("id", id.ToString());
                    para.Add(GetResourceString(10974), GetResourceString(2790));
                    string url = Config.ServerURL + "/leavemessage.api.php?customerid=" + Config.AccountID + "&v=" + DateTime.Now.Ticks;
                    var resp = RequestCommon.HttpGetData(url, GetResourceString(437686), para);
                    callback.success = false;
                    callback.jData = null;
                    if (string.Compare(GetResourceString(25788), resp) != 0)
                    {
                        callback.jData = JsonConvert.DeserializeObject(resp) as JObject;
                        if (!CheckData.Check_Bool(callback.jData[GetResourceString(25814)]))
                        {
                            callback.success = true;
                            // On success, GHc08WWuCNn is called with the id and 1 on this thread,
                            // before the UI callback is queued.
                            owner.GHc08WWuCNn(id, 1);
                        }
                    }

                    if (owner.plQ08hPVR5o.IsHandleCreated == false || owner.plQ08hPVR5o.IsDisposed)
                    {
                        return;
                    }
                    owner.plQ08hPVR5o.BeginInvoke(new System.Action(callback.DeleteCallback));
                }
                catch (Exception ex)
                {
                    // The log message prefix comes from the resource table rather than a literal.
                    LogHelper.Log(GetResourceString(147676) + ex.ToString());
                }
            }

            private static string GetResourceString(int index)
            {
                return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(index);
            }
        }

        private sealed partial class DeleteCallbackState
        {
            public bool success;
            public JObject jData;
            public DeleteMessageContext deleteState;

            /// <summary>
            /// Follows the same pattern as HandleJsResult, but the success script's prefix comes
            /// from the resource table and is closed with ")".
            /// </summary>
            internal void DeleteCallback()
            {
                if (success)
                {
                    deleteState.owner.plQ08hPVR5o.Chromium.ExecuteJavascript(string.Concat(GetResourceString(437708), JsonConvert.SerializeObject(jData["data"], Newtonsoft.Json.Formatting.None), ")"));
                    deleteState.owner.plQ08hPVR5o.Chromium.ExecuteJavascript(string.Concat(GetResourceString(437310), GetSessionInfo(), GetResourceString(7358)));
                }
                else
                {
                    deleteState.owner.plQ08hPVR5o.Chromium.ExecuteJavascript(string.Concat(GetResourceString(147968), GetNullObject(), GetResourceString(7358)));
                }
            }
        }
    }
    #endregion
}
