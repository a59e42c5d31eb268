/*
 * Sends a request for a set of pipe-separated knowledge ids to the server and reports the outcome
 * to the embedded Chromium page. DeleteRequest.FetchKnowledge posts the ids to the extdownload
 * action and parses the JSON reply. On success it calls the owner's RemoveStudy for each id, then
 * records the outcome in a CallbackState whose Complete runs on the settings form's thread.
 * Complete and FetchResult.Run both branch on a success flag and run scripts in the browser;
 * FetchResult.Run also calls SynchCommonData.SynchKnowledge after success.
 */
using System;
using System.Net;
using System.Web;// 提供对 Cookie、 Intrinsics.HttpUtility等的访问功能
using System.Windows.Forms;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Windows;
using Net.HtmlUI;
using Chromium;
namespace WCClient.Code.JSObjects
{
    public partial class JsKnowledgeObject : JSObject
    {
        private sealed partial class FetchResult
        {
            /// <summary>
            /// On success it passes Data.KnowledgeIds through JavaScriptStringEncode before placing
            /// it inside the quoted script argument; on failure the page gets downloadEnd('ERROR',
            /// ...) with the vXSGGJoHLZ text.
            /// </summary>
            internal void Run()
            {
                var chromium = this.Data.Owner.settingsForm.Chromium;
                if (success)
                {
                    chromium.Browser.GetFrame(global::StringTable.ResourceLookup.GDW0hjWIw4Y(18260)).ExecuteJavaScript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(435716) + HttpUtility.JavaScriptStringEncode(this.Data.KnowledgeIds) + "')");
                    chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(135962) + AppContextProvider.RuntimeHelper.B5XGtfXTMQ() + "')");
                    // Runs only after both scripts have been issued, and only on the success path.
                    SynchCommonData.SynchKnowledge();
                }
                else
                {
                    string error = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
                    chromium.ExecuteJavascript("downloadEnd('ERROR','" + error + "')");
                }
            }
        }

        /// <summary>
        /// Holds the pipe-separated ids and the owning JsKnowledgeObject, whose settingsForm and
        /// RemoveStudy the request uses.
        /// </summary>
        private sealed class DeleteRequest
        {
            public string ids;
            public JsKnowledgeObject Owner;

            /// <summary>
            /// 下载知识
            /// </summary>
            internal void FetchKnowledge()
            {
                try
                {
                    CallbackState state = new CallbackState();
                    state.Owner = this;
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("json", ids);
                    string url;
                    string responseText;
                    JObject jsonResult = null;
                    bool resultStatus;
                    // The token is the current tick count, so the query string differs from call
                    // to call.
                    url = Config.ServerURL + "weixin/mobilephone/newweixin.aspx?action=extdownload&accid=" + Config.AccountID + "&token=" + DateTime.Now.Ticks;
                    // The ids travel as the "json" field of the dictionary passed to
                    // RequestCommon.HttpGetData.
                    responseText = RequestCommon.HttpGetData(url, "json", dic);
                    state.success = false;
                    state.error = string.Empty;
                    // Any reply other than the exact text "error" goes on to JSON parsing.
                    resultStatus = string.Compare("error", responseText) != 0;
                    if (resultStatus)
                    {
                        jsonResult = JsonConvert.DeserializeObject(responseText) as JObject;
                        // resultStatus now means failure: it is true when the "sucess" field is
                        // false.
                        resultStatus = !CheckData.Check_Bool(jsonResult["sucess"]);
                        if (resultStatus)
                        {
                            state.error = CheckData.Check_String(jsonResult["error"]);
                        }
                        else
                        {
                            state.success = true;
                            // Empty pieces are dropped, so "12|34||" yields only 12 and 34.
                            string[] idsArray = ids.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                            foreach (string strID in idsArray)
                            {
                                long downTime = CheckData.Check_Long(strID);
                                this.Owner.RemoveStudy(downTime);
                            }
                        }
                    }

                    // BeginInvoke needs a live window handle, so without one the result is dropped
                    // and the page gets no callback.
                    if (!this.Owner.settingsForm.IsHandleCreated || this.Owner.settingsForm.IsDisposed)
                    {
                        return;
                    }

                    // Complete runs asynchronously on the thread that owns the form's handle.
                    this.Owner.settingsForm.BeginInvoke(new Action(state.Complete));
                }
                catch (Exception ex)
                {
                    // The exception is only logged; no callback is posted, so the page receives no
                    // downloadEnd.
                    LogHelper.Log("下载知识附件：" + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Carries the outcome from FetchKnowledge to Complete; success starts false and error
        /// empty until the reply is read.
        /// </summary>
        private sealed class CallbackState
        {
            public bool success;
            public string error;
            public DeleteRequest Owner;

            internal void Complete()
            {
                var chromium = this.Owner.Owner.settingsForm.Chromium;
                if (success)
                {
                    chromium.Browser.GetFrame(global::StringTable.ResourceLookup.GDW0hjWIw4Y(18260)).ExecuteJavaScript("downloadEnd('OK','" + HttpUtility.JavaScriptStringEncode(this.Owner.ids) + "')");
                    chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GDW0hjWIw4Y(135962) + AppContextProvider.RuntimeHelper.DfeJKmVs6p() + "')");
                }
                else
                {
                    string message = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
                    // A server error equal to this table entry swaps the generic message for the
                    // eKwJ63YWXG text.
                    if (string.Compare(error, global::StringTable.ResourceLookup.GDW0hjWIw4Y(432332)) == 0)
                    {
                        message = AppContextProvider.RuntimeHelper.eKwJ63YWXG();
                    }
                    chromium.ExecuteJavascript("downloadEnd('ERROR','" + message + "')");
                }
            }
        }

        private sealed partial class SaveFileRequest
        {
            public string filename;
            public JsKnowledgeObject Owner;
        }
    }
}
