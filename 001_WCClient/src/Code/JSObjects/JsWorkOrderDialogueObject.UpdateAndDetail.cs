/*
 * Helpers nested in the work-order dialogue's script object carry work-order data into the form's
 * embedded Chromium page. ItemContext.LoadDetail fetches an order's detail over HTTP and parses it
 * into a JObject payload. It then hands a WorkOrderDataSender to the form's BeginInvoke, and
 * SendToPage pushes the escaped JSON into a page frame or raises an error call.
 * WorkOrderUpdateContext.SendUpdate follows the same success-or-error pattern for an update and
 * its message. ActionContext adds thin casting wrappers for BeginInvoke, concatenation and
 * logging.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderDialogueObject : JSObject
    {
        private sealed partial class ActionContext
        {
            /// <summary>
            /// Queues the delegate on the control's thread without waiting; arguments that are not
            /// a Control and a Delegate throw InvalidCastException.
            /// </summary>
            internal static object BeginInvokeOnControl(object control, object method)
            {
                return ((Control)control).BeginInvoke((Delegate)method);
            }

            /// <summary>
            /// string.Concat treats a null string as empty, so a null argument yields just the
            /// other string.
            /// </summary>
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
        /// SendUpdate reads these fields, so they must be filled before it runs.
        /// </summary>
        private sealed class WorkOrderUpdateContext
        {
            public bool success;
            public JObject update;
            public WorkOrderUpdateMsg updatemsg;
            public ActionContext Helpers;

            /// <summary>
            /// On success it runs three scripts in order: the update into one frame, the message
            /// into another, then a call with the operator value on the main page. On failure it
            /// runs only the error call.
            /// </summary>
            internal void SendUpdate()
            {
                var form = Helpers.Owner.workOrderForm;

                if (success)
                {
                    // JavaScriptStringEncode escapes quotes and backslashes, so the JSON cannot
                    // end the single-quoted literal that the trailing "', 1000);" closes.
                    form.Chromium.Browser.GetFrame(ResolveString(18300)).ExecuteJavaScript(ResolveString(459610) +
                        HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(update, Formatting.None,
                            Consts.DateTimeConverter)) + "', 1000);");

                    form.Chromium.Browser.GetFrame(ResolveString(18344)).ExecuteJavaScript(ResolveString(460074) +
                        HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(updatemsg, Formatting.None,
                            Consts.DateTimeConverter)) + "', 1000);");

                    form.Chromium.ExecuteJavascript(ResolveString(459524) +
                                                    Session2.OperatorInfoProvider.o4bvCPPKs5() + "');");
                }
                else
                {
                    form.Chromium.ExecuteJavascript("JaltaZo.flowchart.error('" +
                                                    AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + "');");
                }
            }

            /// <summary>
            /// Each nested class keeps its own private copy of this same lookup.
            /// </summary>
            private static string ResolveString(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class ItemContext
        {
            public long id;
            public WorkOrderItem item;
            public JsWorkOrderDialogueObject Dialogue;

            /// <summary>
            /// Any exception is logged with a "---" prefix and swallowed; if it happens before
            /// BeginInvoke, the page receives nothing.
            /// </summary>
            internal void LoadDetail()
            {
                try
                {
                    var sender = new WorkOrderDataSender();
                    // The sender keeps this back-reference so SendToPage can reach
                    // Dialogue.workOrderForm.
                    sender.Loader = this;

                    // Appending the current tick count makes each request URL differ from the
                    // last.
                    var url = Config.ServerURL + "/api/sv3/order/" + Config.AccountID + "?ticks=" + DateTime.Now.Ticks;

                    var result = RequestCommon.HttpGetData(url, ResolveString(460160), new Dictionary<string, string>
                    {
                        {"OrderID", id.ToString()}
                    });

                    JObject obj = null;
                    WorkOrderDetail detail = null;
                    // The sender starts as a failure and becomes a success only once a detail
                    // object has been parsed.
                    sender.data = null;
                    sender.success = false;

                    // A response equal to the resolved string skips parsing entirely, so success
                    // stays false.
                    if (string.Compare(ResolveString(25788), result) != 0)
                    {
                        obj = JsonConvert.DeserializeObject(result) as JObject;

                        // The detail is deserialized only when Check_Bool reports false for the
                        // flag under this key.
                        if (!CheckData.Check_Bool(obj[ResolveString(25814)]))
                        {
                            detail = JsonConvert.DeserializeObject<WorkOrderDetail>(obj["Data"].ToString());
                        }

                        if (detail != null)
                        {
                            sender.success = true;
                        }
                    }

                    // Success implies detail is non-null, so detail.Source is safe to read here.
                    if (sender.success)
                    {
                        //加载订单来源
                        Dialogue.workOrderForm.UpdateSourceToList(detail.Source);

                        sender.data = new JObject();
                        sender.data.Add("item", JToken.FromObject(item));
                        sender.data.Add(ResolveString(1842), JToken.FromObject(detail.Source));
                        // A null MsgList is stored as a null value rather than being omitted.
                        sender.data.Add(ResolveString(27368),
                            detail.MsgList == null ? null : JToken.FromObject(detail.MsgList));
                    }

                    // BeginInvoke needs a live handle, so a form without a handle, or one that is
                    // disposed, gets no callback and no error.
                    if (Dialogue.workOrderForm.IsHandleCreated && !Dialogue.workOrderForm.IsDisposed)
                    {
                        Dialogue.workOrderForm.BeginInvoke(new Action(sender.SendToPage));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("---" + ex.ToString());
                }
            }

            private static string ResolveString(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class WorkOrderDataSender
        {
            public bool success;
            public JObject data;
            public ItemContext Loader;

            /// <summary>
            /// Runs on the form's thread through BeginInvoke and sends either the payload or the
            /// error text from Ur7GXqiOax.
            /// </summary>
            internal void SendToPage()
            {
                var form = Loader.Dialogue.workOrderForm;

                if (success)
                {
                    form.Chromium.Browser.GetFrame(ResolveString(18344)).ExecuteJavaScript(
                        "JaltaZo.workorder.dialog.setdata('" +
                        HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(data, Formatting.None,
                            Consts.DateTimeConverter)) + "', 1000);");
                }
                else
                {
                    form.Chromium.ExecuteJavascript("JaltaZo.flowchart.error('" +
                                                    AppContextProvider.RuntimeHelper.Ur7GXqiOax() + "');");
                }
            }

            private static string ResolveString(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
}
