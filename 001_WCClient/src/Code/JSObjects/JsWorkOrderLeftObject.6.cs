/*
 * Builds a filter clause for a work-order list from the JSON payload in OrderContext.data, fetches
 * the first page of matching orders and pushes them to a frame of the host form's embedded
 * browser. LoadWorkOrderList writes whereClause and filterText onto the owning object and passes
 * them to the work-order query. It then replaces data with a response object. SendDataToFrame is
 * queued onto the host form's UI thread and serializes that same field. The data field is
 * therefore shared state: it is the request before the fetch and the response after it. Every
 * literal comes from LookupString.
 */
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Page;
using Newtonsoft.Json;
using WCClient.Forms;
using WCClient.UserControls;
using WCClient.Dal;
using WCClient.Dialog;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderLeftObject : JSObject
    {
        private sealed partial class OrderContext
        {
            internal void LoadWorkOrderList()
            {
                try
                {
                    List<WorkOrderItem> orders = null;
                    // The clause is cleared first because every filter below appends to it with
                    // +=, and text from an earlier call would otherwise stay in front.
                    Owner.whereClause = string.Empty;
                    // Both values are passed by ref to ComputeDateRange for all three date
                    // filters, so each filter appends whatever that call leaves in these two
                    // variables.
                    DateTime startTime = DateTime.Now;
                    DateTime endTime = DateTime.Now;

                    // This is the default text, and it stays in effect for any orderkind other
                    // than 0 to 3.
                    Owner.filterText = LookupString(460670);
                    if (orderkind == 0)
                    {
                        Owner.filterText = LookupString(461058);
                    }
                    else if (orderkind == 1)
                    {
                        Owner.filterText = LookupString(461112);
                    }
                    else if (orderkind == 2)
                    {
                        Owner.filterText = LookupString(461158);
                    }
                    else if (orderkind == 3)
                    {
                        Owner.filterText = LookupString(461204);
                    }

                    // The restriction applies when the configured permissions lack Bit32. It later
                    // adds a clause that uses the operator's ID three times.
                    bool restricted = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit32);

                    if (data[LookupString(197590)] != null)
                    {
                        Owner.ComputeDateRange(data[LookupString(197590)] as JObject, ref startTime, ref endTime);
                        Owner.whereClause += LookupString(460726) + startTime.ToString(LookupString(3122)) + LookupString(460760) + endTime.ToString(LookupString(3122)) + LookupString(460802);
                    }

                    if (data[LookupString(191156)] != null)
                    {
                        int firstValue = CheckData.Check_Int(data[LookupString(191156)]);
                        // Only positive values filter: zero or a negative result from Check_Int
                        // adds nothing.
                        if (firstValue > 0)
                        {
                            Owner.whereClause += LookupString(461746) + firstValue + LookupString(12638);
                        }
                    }

                    if (restricted)
                    {
                        Owner.whereClause += LookupString(460820) + Config.OperatorID + LookupString(347002) + Config.OperatorID + LookupString(346866) + Config.OperatorID + LookupString(12684);
                    }

                    if (data[LookupString(143344)] != null)
                    {
                        int secondValue = CheckData.Check_Int(data[LookupString(143344)]);
                        if (secondValue > 0)
                        {
                            Owner.whereClause += LookupString(461786) + secondValue + LookupString(12638);
                        }
                    }

                    string key = string.Empty;
                    if (data[LookupString(461808)] != null)
                    {
                        // A null or empty string from BuildFilterString adds nothing, and the same
                        // key variable is reused by the filters below.
                        key = Owner.BuildFilterString(data[LookupString(461808)].ToString(), LookupString(23328));
                        if (!string.IsNullOrEmpty(key))
                        {
                            Owner.whereClause += key + LookupString(461824);
                        }
                    }

                    if (data[LookupString(461836)] != null)
                    {
                        key = Owner.BuildFilterString(data[LookupString(461836)].ToString(), LookupString(7574));
                        if (!string.IsNullOrEmpty(key))
                        {
                            Owner.whereClause += key + LookupString(461824);
                        }
                    }

                    if (data[LookupString(192374)] != null)
                    {
                        Owner.ComputeDateRange(data[LookupString(192374)] as JObject, ref startTime, ref endTime);
                        Owner.whereClause += LookupString(461856) + startTime.ToString(LookupString(3122)) + LookupString(461886) + endTime.ToString(LookupString(3122)) + LookupString(460802);
                    }

                    if (data[LookupString(192406)] != null)
                    {
                        Owner.ComputeDateRange(data[LookupString(192406)] as JObject, ref startTime, ref endTime);
                        Owner.whereClause += LookupString(461924) + startTime.ToString(LookupString(3122)) + LookupString(461958) + endTime.ToString(LookupString(3122)) + LookupString(460802);
                    }

                    if (data[LookupString(30548)] != null)
                    {
                        int thirdValue = CheckData.Check_Int(data[LookupString(30548)]);
                        if (thirdValue > 0)
                        {
                            Owner.whereClause += LookupString(462000) + thirdValue + LookupString(12638);
                        }
                    }

                    if (data[LookupString(462014)] != null)
                    {
                        key = Owner.BuildFilterString(data[LookupString(462014)].ToString(), LookupString(191366));
                        if (!string.IsNullOrEmpty(key))
                        {
                            Owner.whereClause += key + LookupString(461824);
                        }
                    }

                    if (data[LookupString(24230)] != null)
                    {
                        // Each single quote is doubled before the value is placed inside the
                        // quoted text of the clause. An empty value is skipped.
                        key = data[LookupString(24230)].ToString().Replace("'", "''");
                        if (!string.IsNullOrEmpty(key))
                        {
                            Owner.whereClause += LookupString(462030) + key + LookupString(12684);
                        }
                    }

                    // When the clause ends with the looked-up trailing marker, its last three
                    // characters are cut off.
                    if (Owner.whereClause.EndsWith(LookupString(12730)))
                    {
                        Owner.whereClause = Owner.whereClause.Substring(0, Owner.whereClause.Length - 3);
                    }

                    // The request payload is discarded here, after all reads of it are done. From
                    // here on, data holds the response that SendDataToFrame serializes.
                    data = new JObject();
                    // The query always asks for page 1. itemIndex goes by ref, so the owner's
                    // value is updated by the call before it is copied into the response.
                    orders = Owner.workOrder.GetWorkOrderList(1, Owner.maxItems, ref Owner.itemIndex, Owner.whereClause, Owner.filterText);
                    // A null result is sent as a JSON null rather than an empty list.
                    data.Add(LookupString(413994), orders == null ? null : JToken.FromObject(orders));
                    data.Add(LookupString(122944), Owner.maxItems);
                    data.Add(LookupString(148186), Owner.itemIndex);
                    data.Add(LookupString(122924), 1);

                    // The host form receives the list before the handle check, so it is updated
                    // even when the frame push below is skipped.
                    Owner.hostForm.UpdateToList(orders);
                    // BeginInvoke needs a created, undisposed window handle, so without one the
                    // browser frame is simply not updated.
                    if (!Owner.hostForm.IsHandleCreated || Owner.hostForm.IsDisposed)
                    {
                        return;
                    }
                    // The call is asynchronous: SendDataToFrame reads data when it runs, so
                    // replacing data before then would send the newer object.
                    Owner.hostForm.BeginInvoke(new Action(SendDataToFrame));
                }
                catch (Exception ex)
                {
                    // Any failure is only logged and not rethrown, and the frame is not updated.
                    LogHelper.Log(LookupString(193770) + ex.ToString());
                }
            }

            internal void SendDataToFrame()
            {
                // The response is serialized without indentation, with Consts.DateTimeConverter
                // for dates. It is wrapped between two looked-up strings and run as script in the
                // named frame.
                Owner.hostForm.Chromium.Browser.GetFrame(LookupString(18300)).ExecuteJavaScript(LookupString(414006) + Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonConverter[] { Consts.DateTimeConverter }) + LookupString(500));
            }

            internal static string LookupString(int id)
            {
                // The resource lookup returns an object that is cast to string. A non-string
                // result would throw InvalidCastException here.
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class PageIndexContext
        {
            public JObject data;
            public int pageindex;
            public JsWorkOrderLeftObject Owner;
        }
    }
}
