/*
 * Refreshes one work order from the server and pushes the result into the work order form's
 * embedded Chromium page. WorkOrderSyncTask.LoadOrderData sends an HTTP request, parses the JSON
 * reply, updates the local work order store and the form's list, and records the outcome in a
 * WorkOrderPushState. It then posts WorkOrderPushState.PushUpdates to the form's UI thread, where
 * the outcome is injected as JavaScript. VoiceJobResult.RunScript follows the same
 * script-injection pattern for its own context data.
 */
using Chromium;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderDialogueObject : JSObject
    {
        private sealed partial class VoiceJobResult
        {
            /// <summary>
            /// With success set, a named frame receives Context.data serialized as compact JSON
            /// between two looked-up script fragments. Otherwise the top-level page runs a script
            /// wrapped around a localized text.
            /// </summary>
            internal void RunScript()
            {
                if (success)
                {
                    Context.Dialogue.workOrderForm.Chromium.Browser.GetFrame(LookupResourceString(18344)).ExecuteJavaScript(
                        LookupResourceString(459454) + JsonConvert.SerializeObject(Context.data, Formatting.None) + LookupResourceString(413792));
                }
                else
                {
                    Context.Dialogue.workOrderForm.Chromium.ExecuteJavascript(
                        LookupResourceString(459524) + Localization.StringResources.LocalizedText26() + LookupResourceString(7358));
                }
            }

            /// <summary>
            /// Maps a numeric id to text through the shared resource table. The two other nested
            /// classes below keep an identical helper of their own.
            /// </summary>
            internal static string LookupResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// Per-request state for one work order refresh. orderid, cc and Owner must be set before
        /// LoadOrderData runs, because it reads all three.
        /// </summary>
        private sealed class WorkOrderSyncTask
        {
            public long orderid;
            public string cc;
            public JsWorkOrderDialogueObject Owner;

            //更新工单
            internal void LoadOrderData()
            {
                // Any exception is logged and swallowed, and then no push is posted, so the page
                // shows nothing for that request. This covers a failed request, unparsable JSON or
                // a missing key.
                try
                {
                    WorkOrderPushState state = new WorkOrderPushState();
                    state.Parent = this;
                    // The current tick count makes every request URL distinct. For example, two
                    // calls a millisecond apart differ by about 10,000 in d.
                    string url = Config.ServerURL + "ashx/Call/Tel/WorkOrderAPI.ashx?n=" + Config.AccountID + "&d=" + DateTime.Now.Ticks;
                    string resultData = RequestCommon.HttpGetData(url, "FunctionName=WorkFlow.WorkOrder.UpdateWorkOrder", 
                        new Dictionary<string, string>() { { "OrderID", orderid.ToString() }, { "CC", cc } });
                    // These defaults mean that any path which does not reach the parsing branch
                    // below still pushes the failure script.
                    state.success = false;
                    JObject json = null;
                    string msg = string.Empty;
                    WorkOrderCount count = null;
                    state.updatemsg = null;
                    state.update = null;

                    // A reply of exactly "ok" (ordinal, case-sensitive) skips parsing and leaves
                    // success false.
                    if (string.Compare("ok", resultData) != 0)
                    {
                        json = JsonConvert.DeserializeObject(resultData) as JObject;
                        // The updatemsg branch runs when the success field does not read as true.
                        // The token is turned back into JSON text and then deserialized. A null
                        // result keeps success false.
                        if (!WCClient.Code.Common.CheckData.Check_Bool(json["success"]))
                        {
                            state.updatemsg = JsonConvert.DeserializeObject<WorkOrderUpdateMsg>(json["updatemsg"].ToString());
                            state.success = state.updatemsg != null;
                            if (state.success)
                            {
                                // The new item is added to the store before the count is taken, so
                                // the count includes it.
                                Owner.workOrderData.AddWorkOrderItem(state.updatemsg.update);
                                count = Owner.workOrderData.GetWorkOrderCount(Config.OperatorID, Config.GroupID, false);
                                Owner.workOrderForm.UpdateToList(state.updatemsg.update);
                                state.update = new JObject();
                                // Both keys come from the resource table. A null count or a null
                                // update is stored as a JSON null rather than omitted.
                                state.update.Add(LookupSyncString(153772), count == null ? null : JToken.FromObject(count));
                                state.update.Add(LookupSyncString(439224), state.updatemsg.update == null ? null : JToken.FromObject(state.updatemsg.update));
                            }
                        }
                        else
                        {
                            msg = WCClient.Code.Common.CheckData.Check_String(json["msg"]);
                        }
                    }

                    // BeginInvoke needs a live window handle, so the push is skipped if the form
                    // was never shown or is disposed. The call is asynchronous and does not wait
                    // for PushUpdates.
                    if (Owner.workOrderForm.IsHandleCreated && !Owner.workOrderForm.IsDisposed)
                    {
                        Owner.workOrderForm.BeginInvoke(new Action(state.PushUpdates));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("UpdateWorkOrder:" + ex.ToString());
                }
            }

            internal static string LookupSyncString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// Carries the outcome of one LoadOrderData call to the UI thread. It reaches the form
        /// through Parent.Owner.
        /// </summary>
        private sealed class WorkOrderPushState
        {
            public bool success;
            public JObject update;
            public WorkOrderUpdateMsg updatemsg;
            public WorkOrderSyncTask Parent;

            /// <summary>
            /// Runs on the form's UI thread. On success it sends three scripts in order: the count
            /// and update to one frame, the full update message to another, and an operator string
            /// to the top-level page. Dates are written with Consts.DateTimeConverter.
            /// </summary>
            internal void PushUpdates()
            {
                if (success)
                {
                    //成功
                    Parent.Owner.workOrderForm.Chromium.Browser.GetFrame(LookupPushString(18300)).ExecuteJavaScript(
                        LookupPushString(459610) + JsonConvert.SerializeObject(update, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + LookupPushString(500));
                    Parent.Owner.workOrderForm.Chromium.Browser.GetFrame(LookupPushString(18344)).ExecuteJavaScript(
                        LookupPushString(459668) + JsonConvert.SerializeObject(updatemsg, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + LookupPushString(500));
                    Parent.Owner.workOrderForm.Chromium.ExecuteJavascript(
                        LookupPushString(459524) + Session2.OperatorInfoProvider.o4bvCPPKs5() + LookupPushString(7358));
                }
                else
                {
                    //失败
                    Parent.Owner.workOrderForm.Chromium.ExecuteJavascript(
                        LookupPushString(193554) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupPushString(7358));
                }
            }

            internal static string LookupPushString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class WorkOrderLoader
        {
            public long orderid;
            public int groupid;
            public int allotoperatorid;
            public JsWorkOrderDialogueObject Owner;
        }
    }
}
