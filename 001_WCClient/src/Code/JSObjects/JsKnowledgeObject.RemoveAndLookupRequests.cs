/*
 * Sends knowledge-item requests to the server and reports each outcome to the settings form's
 * embedded Chromium browser. ConfirmRemoveRequest and LookupRequest each build a URL from the
 * server address, account ID and current tick count, then send their parameter through
 * RequestCommon.HttpGetData and read a JSON flag from the reply. Each then posts a result object
 * (ScriptResultHandler or LookupCallbackState) to the form's UI thread with BeginInvoke, and that
 * object runs the page scripts. ScriptRunner.RunScript follows the same success and failure script
 * pattern. Every literal string is fetched from a shared table by integer id.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Net.HtmlUI;
using System.Windows.Forms;
using Chromium;

namespace WCClient.Code.JSObjects
{
    public partial class JsKnowledgeObject : JSObject
    {
        private sealed partial class ScriptRunner
        {
            /// <summary>
            /// On success this runs a script in a frame fetched by name, then a main-page script
            /// built from a prefix, the text from RuntimeHelper.WlCGU88Lgn and the shared suffix
            /// 7358, and then syncs knowledge data; otherwise only a failure script built from
            /// Ur7GXqiOax runs.
            /// </summary>
            internal void RunScript()
            {
                if (this.success)
                {
                    this.State.Owner.settingsForm.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(436054));
                    this.State.Owner.settingsForm.Chromium.ExecuteJavascript(LookupString(135962) + AppContextProvider.RuntimeHelper.WlCGU88Lgn() + LookupString(7358));
                    SynchCommonData.SynchKnowledge();
                }
                else
                {
                    this.State.Owner.settingsForm.Chromium.ExecuteJavascript(LookupString(40680) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + LookupString(7358));
                }
            }

            /// <summary>
            /// Each nested class has its own private copy of this helper, so all of them resolve
            /// literals through the same table.
            /// </summary>
            private static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// ids holds a pipe-separated list of question ids, and Owner must be set before
        /// FetchKnowledge is called.
        /// </summary>
        private sealed class ConfirmRemoveRequest
        {
            public string ids;
            public JsKnowledgeObject Owner;

            internal void FetchKnowledge()
            {
                try
                {
                    ScriptResultHandler handler = new ScriptResultHandler();
                    handler.Parent = this;

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add(LookupString(435592), this.ids);

                    // Appending DateTime.Now.Ticks makes the URL differ on each call.
                    string url = Config.ServerURL + LookupString(68232) + Config.AccountID.ToString() + LookupString(9726) + System.DateTime.Now.Ticks;

                    string result = RequestCommon.HttpGetData(url, LookupString(436130), dic);

                    // The handler starts as a failure with an empty error, so any path that misses
                    // the success branch reports failure.
                    handler.success = false;
                    JObject jobj = null;
                    handler.error = string.Empty;

                    // If the reply equals this table string, no JSON is parsed and the handler
                    // stays unsuccessful.
                    if (string.Compare(LookupString(25788), result) != 0)
                    {
                        jobj = JsonConvert.DeserializeObject(result) as JObject;
                        // A true flag means the server refused the request; its error text is kept
                        // so SendResult can choose a message.
                        if (CheckData.Check_Bool(jobj[LookupString(25814)]))
                        {
                            handler.error = CheckData.Check_String(jobj[LookupString(25832)]);
                        }
                        else
                        {
                            handler.success = true;

                            // For example "12|15||" gives "12" and "15", because empty pieces are
                            // dropped; each one is converted with Check_Long and removed from
                            // Owner before the UI hears of it.
                            string[] str_ids = this.ids.Split(new char[] { '|' }, System.StringSplitOptions.RemoveEmptyEntries);

                            foreach (string tmp in str_ids)
                            {
                                this.Owner.RemoveQuestion(CheckData.Check_Long(tmp));
                            }
                        }
                    }

                    // BeginInvoke needs a created handle, so if the form is not shown yet or is
                    // already disposed, the result is dropped without a call.
                    if (this.Owner.settingsForm.IsHandleCreated && this.Owner.settingsForm.IsDisposed == false)
                    {
                        this.Owner.settingsForm.BeginInvoke(new Action(handler.SendResult));
                    }
                }
                catch (Exception e)
                {
                    // A failure in the request, the parsing or the removal is only logged and no
                    // result is posted, so the page runs no script.
                    LogHelper.Log(LookupString(145344) + e.ToString());
                }
            }

            private static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class ScriptResultHandler
        {
            public bool success;
            public string error;
            public ConfirmRemoveRequest Parent;

            /// <summary>
            /// Runs on the UI thread; the fields are filled in before BeginInvoke queues this
            /// method.
            /// </summary>
            internal void SendResult()
            {
                if (this.success)
                {
                    // The raw pipe-separated ids string goes unchanged into the frame script.
                    this.Parent.Owner.settingsForm.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(436166) + this.Parent.ids + LookupString(7358));
                    this.Parent.Owner.settingsForm.Chromium.ExecuteJavascript(LookupString(135962) + AppContextProvider.RuntimeHelper.DfeJKmVs6p() + LookupString(7358));
                    SynchCommonData.SynchKnowledge();
                }
                else
                {
                    // The generic failure text is used unless the server error equals table entry
                    // 432332, which selects eKwJ63YWXG's text instead.
                    string message = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
                    if (string.Compare(this.error, LookupString(432332)) == 0)
                    {
                        message = AppContextProvider.RuntimeHelper.eKwJ63YWXG();
                    }
                    this.Parent.Owner.settingsForm.Chromium.ExecuteJavascript(LookupString(40680) + message + LookupString(7358));
                }
            }

            private static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class LookupRequest
        {
            /// <summary>
            /// Sent to the server as the value of the single request parameter.
            /// </summary>
            public int RequestId;
            public JsKnowledgeObject Owner;

            internal void FetchData()
            {
                try
                {
                    LookupCallbackState callback = new LookupCallbackState();
                    callback.Request = this;

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add(LookupString(30548), this.RequestId.ToString());

                    string url = Config.ServerURL + LookupString(68232) + Config.AccountID.ToString() + LookupString(9726) + System.DateTime.Now.Ticks;

                    string result = RequestCommon.HttpGetData(url, LookupString(436244), dic);

                    // Only the success flag is recorded, and the server's error text is not kept.
                    callback.success = false;
                    JObject jobj = null;

                    if (string.Compare(LookupString(25788), result) != 0)
                    {
                        jobj = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(jobj[LookupString(25814)]))
                        {
                            callback.success = true;
                        }
                    }

                    // Same rule as the removal path: no handle or a disposed form means no
                    // callback.
                    if (this.Owner.settingsForm.IsHandleCreated && this.Owner.settingsForm.IsDisposed == false)
                    {
                        this.Owner.settingsForm.BeginInvoke(new Action(callback.SendResult));
                    }
                }
                catch (Exception e)
                {
                    // A different log prefix id from the removal path keeps the two failures apart
                    // in the log.
                    LogHelper.Log(LookupString(145846) + e.ToString());
                }
            }

            private static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
}
