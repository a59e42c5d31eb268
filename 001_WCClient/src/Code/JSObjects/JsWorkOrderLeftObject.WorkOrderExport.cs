/*
 * Exports work orders to a file. ProcessWorkOrders builds a filter clause on the owner from an
 * optional date range and, when the operator lacks a permission bit, from operator fragments. It
 * then fetches up to 1000 matching orders and sends their ids to the server in groups of 30,
 * gathering source and message items until the ids run out, a request fails or the owner's cancel
 * flag is set. If nothing failed or cancelled, the owner's export routine writes the file. The
 * outcome is posted to the parent form's UI thread, where OperationResult writes it into a browser
 * frame as JSON.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderLeftObject : JSObject
    {
        private sealed partial class ExportState
        {
            /// <summary>
            /// Any exception is logged and swallowed, and then no result is posted to the page.
            /// </summary>
            internal void ProcessWorkOrders()
            {
                try
                {
                    var result = new OperationResult();
                    result.Worker = this;
                    List<WorkOrderItem> batchinfos = null;
                    // The owner's filter is reset because every later step appends to it, so a
                    // leftover clause from an earlier call would be combined with this one.
                    Owner.m_WhereSQL = string.Empty;
                    DateTime startDt = DateTime.Now;
                    DateTime endDt = DateTime.Now;
                    Owner.filterText = LookupString(460670);
                    var limitOperator = false;
                    if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit32))
                    {
                        limitOperator = true;
                    }
                    if (data != null)
                    {
                        // Both bounds start as the current time and are changed by
                        // ComputeDateRange only when request data exists; without data no time
                        // condition is added.
                        Owner.ComputeDateRange(data, ref startDt, ref endDt);
                        Owner.m_WhereSQL = Owner.m_WhereSQL + " and wh.StartTime>='" + startDt.ToString(LookupString(3122))
                            + "' and wh.StartTime<='" + endDt.ToString(LookupString(3122)) + "'";
                    }
                    if (limitOperator)
                    {
                        Owner.m_WhereSQL += LookupString(460820) + Config.OperatorID + LookupString(347002) + Config.OperatorID
                            + LookupString(346866) + Config.OperatorID + LookupString(12684);
                    }
                    // When the clause ends with the looked-up suffix, its last three characters
                    // are cut off.
                    if (Owner.m_WhereSQL.EndsWith(LookupString(12730)))
                    {
                        Owner.m_WhereSQL = Owner.m_WhereSQL.Substring(0, Owner.m_WhereSQL.Length - 3);
                    }

                    var allCount = 0;
                    // Only page 1 of size 1000 is read, so at most 1000 orders are exported;
                    // allCount is filled by reference.
                    batchinfos = Owner.workOrder.GetWorkOrderList(1, 1000, ref allCount, Owner.m_WhereSQL, Owner.filterText);
                    // Success is set before any request, so an empty order list reports success
                    // without calling the export.
                    result.success = true;
                    result.error = string.Empty;

                    if (batchinfos.Count > 0)
                    {
                        var ih = 0;
                        var pageSize = 30;
                        var normalList = new List<WorkOrderSourceItem>();
                        var messageList = new List<WorkOrderMessageItem>();
                        Owner.isCancelled = false;
                        while (!Owner.isCancelled)
                        {
                            // Page ih covers positions ih*30 to ih*30+29. With 65 orders the pages
                            // hold 30, 30 and 5, and the short third page ends the loop; with
                            // exactly 60 a third, empty page is built and ends it.
                            var orders = batchinfos.Skip(ih * pageSize).Take(pageSize).ToList()
                                .Select(a => a.id.ToString()).ToArray();
                            var hasData = orders.Length > 0;
                            if (hasData)
                            {
                                // 拼装URL请求中心重新取工单数据
                                var url = $"{Config.ServerURL}api/v2/SignWork/optworkorder?optMemberId={Config.AccountID}&token=" + DateTime.Now.Ticks;
                                var retStr = RequestCommon.HttpGetData(url, LookupString(460844),
                                    new Dictionary<string, string>()
                                    {
                                        {
                                            "workInstanceIds",
                                            String.Join(",", orders)
                                        }
                                    });
                                // An empty reply, or one equal to the looked-up string, counts as
                                // failure and stops all further pages.
                                if (string.IsNullOrEmpty(retStr) || string.Compare(LookupString(25788), retStr) == 0)
                                {
                                    result.success = false;
                                    break;
                                }

                                var jobj = JsonConvert.DeserializeObject(retStr) as JObject;
                                // When this field of the reply is true, the batch counts as
                                // failed.
                                if (CheckData.Check_Bool(jobj[LookupString(25814)]))
                                {
                                    result.success = false;
                                    break;
                                }

                                if (jobj["data"] != null)
                                {
                                    BatchWorkOrderDetails batchWorkOrderDetails =
                                        JsonConvert.DeserializeObject<BatchWorkOrderDetails>(
                                            jobj["data"].ToString());

                                    // Items from every page are merged in request order into one
                                    // pair of lists for the export.
                                    normalList.AddRange(batchWorkOrderDetails.SourceList);
                                    messageList.AddRange(batchWorkOrderDetails.MsgList);
                                }
                            }

                            if (!hasData || orders.Length < pageSize)
                                break;

                            ih++;
                        }

                        // After a cancel, success stays true and the export is skipped, yet a
                        // result is still posted.
                        if (result.success && !Owner.isCancelled)
                        {
                            result.success = Owner.ExportWorkOrders(filename, batchinfos, normalList, messageList, ref result.error);
                        }
                    }

                    // BeginInvoke needs a created window handle, so the result is dropped when the
                    // form has none or is disposed.
                    var form = (Control)Owner.parentForm;
                    if (form.IsHandleCreated && !form.IsDisposed)
                    {
                        form.BeginInvoke(new Action(result.WriteResult));
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log("[getWorkOrderList]" + e);
                }
            }

            internal static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class OperationResult
        {
            public bool success;
            public string error;
            public ExportState Worker;

            internal void WriteResult()
            {
                // The worker's data is replaced, so the request data read earlier for the date
                // range is gone after this.
                Worker.data = new JObject();
                Worker.data.Add("success", success ? 1 : 0);
                // On success this key takes a value from the runtime helper; on failure it carries
                // the error text from the export.
                Worker.data.Add(LookupText(31354), success ? global::AppContextProvider.RuntimeHelper.dQwJjg0pmQ() : error);

                var form = (WinFormium)Worker.Owner.parentForm;
                // The script is the looked-up prefix, the compact JSON serialized with the shared
                // date converter, and the looked-up suffix, run in the named frame.
                form.Chromium.Browser.GetFrame(LookupText(18300))
                    .ExecuteJavaScript(LookupText(460914)
                        + JsonConvert.SerializeObject(Worker.data, Formatting.None, Consts.DateTimeConverter)
                        + LookupText(500));
            }

            internal static string LookupText(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class OrderIdState
        {
            /// <summary>
            /// Holds one order id together with the owning object.
            /// </summary>
            public long Id;
            public JsWorkOrderLeftObject Owner;
        }
    }
}
