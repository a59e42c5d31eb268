/*
 * Builds a work-order list query from the requested action and order kind, fetches one page of
 * orders, and pushes the result to the embedded Chromium page. Execute picks a filter text from
 * orderkind and a page-name query from act, and stores both on the owning JsWorkOrderLeftObject.
 * It then asks Owner.workOrder for the list, which also updates Owner.itemIndex through a ref
 * parameter. The list goes to the host form and into the shared data JObject, and
 * SendResultToFrame is queued on the form's UI thread to turn that object into a script call. The
 * two suffix helpers add operator conditions only when the operator lacks the Bit32 permission.
 */
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Windows.Forms;
using System.Data;
using WCClient.Code;
using System.Net.Sockets;
using System.Text;
using ICSharpCode.SharpZipLib.Zip;
using ICSharpCode.SharpZipLib.Core;
using WCClient.Code.Common;
using WCClient.Code.Printer;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsWorkOrderLeftObject : JSObject
    {

        private sealed partial class OrderActionContext
        {
            internal void Execute()
            {
                try
                {
                    // True only when the operator lacks Bit32; the last five act branches then
                    // append operator-ID conditions through the suffix helpers.
                    bool appendOperator = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit32);
                    List<WorkOrderItem> items = null;
                    // Reset before matching, so an unmatched act that returns below still leaves
                    // Owner with an empty page name and the filter chosen here.
                    Owner.SearchReviceCurrentPageName = string.Empty;
                    // Default filter, kept for any orderkind outside 0 to 3.
                    Owner.filterText = LookupText(460670);
                    if (orderkind == 0)
                    {
                        Owner.filterText = LookupText(461058);
                    }
                    else if (orderkind == 1)
                    {
                        Owner.filterText = LookupText(461112);
                    }
                    else if (orderkind == 2)
                    {
                        Owner.filterText = LookupText(461158);
                    }
                    else if (orderkind == 3)
                    {
                        Owner.filterText = LookupText(461204);
                    }

                    // act is tested against ten looked-up texts in order, and the first match
                    // picks the page name. The first five branches embed Config.OperatorID, and
                    // one also embeds Config.GroupID, regardless of permission.
                    if (string.Compare(act, LookupText(461240)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461260) + Config.OperatorID + LookupText(346644) + Config.GroupID + LookupText(346672);
                    }
                    else if (string.Compare(act, LookupText(461298)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461314) + Config.OperatorID + LookupText(14870);
                    }
                    else if (string.Compare(act, LookupText(461388)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461410) + Config.OperatorID;
                    }
                    else if (string.Compare(act, LookupText(461430)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461450) + Config.OperatorID + LookupText(14870);
                    }
                    else if (string.Compare(act, LookupText(461482)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461504) + Config.OperatorID;
                    }
                    else if (string.Compare(act, LookupText(461524)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461550) + ShortOperatorSuffix(appendOperator);
                    }
                    else if (string.Compare(act, LookupText(461570)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461596) + OperatorSuffix(appendOperator);
                    }
                    else if (string.Compare(act, LookupText(461616)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461644) + OperatorSuffix(appendOperator);
                    }
                    else if (string.Compare(act, LookupText(461664)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461684) + OperatorSuffix(appendOperator);
                    }
                    else if (string.Compare(act, LookupText(461704)) == 0)
                    {
                        Owner.SearchReviceCurrentPageName = LookupText(461726) + OperatorSuffix(appendOperator);
                    }
                    else
                    {
                        // An unrecognized act makes no list request and sends nothing to the page.
                        return;
                    }

                    data = new JObject();
                    // Requests page 1 with up to Owner.maxItems rows. itemIndex is passed by ref,
                    // so its value after this call is the one reported in data.
                    items = Owner.workOrder.GetWorkOrderList(1, Owner.maxItems, ref Owner.itemIndex, Owner.SearchReviceCurrentPageName, Owner.filterText);
                    // A null list is stored as a null token rather than left out, so the key is
                    // always present.
                    data.Add(LookupText(413994), items == null ? null : JToken.FromObject(items));
                    data.Add(LookupText(122944), Owner.maxItems);
                    data.Add(LookupText(148186), Owner.itemIndex);
                    // Matches the page number 1 requested above.
                    data.Add(LookupText(122924), 1);
                    // Runs on Execute's calling thread, before the handle check, so the form list
                    // updates even when the page is not sent.
                    Owner.hostForm.UpdateToList(items);

                    // BeginInvoke needs a created handle and fails on a disposed form, so the send
                    // is skipped in those cases.
                    if (!Owner.hostForm.IsHandleCreated || Owner.hostForm.IsDisposed)
                    {
                        return;
                    }
                    // Queued without waiting, so Execute returns before the script runs.
                    Owner.hostForm.BeginInvoke(new Action(SendResultToFrame));
                }
                catch (Exception e)
                {
                    // Exceptions are logged and swallowed, so a failure sends nothing to the page.
                    LogHelper.Log("DoWork" + e.ToString());
                }
            }

            /// <summary>
            /// Reads the data field filled by Execute and serializes it as compact JSON, formatting
            /// dates with Consts.DateTimeConverter. It wraps that JSON between two texts and runs
            /// the result in the named frame, on the UI thread where Execute queues it.
            /// </summary>
            internal void SendResultToFrame()
            {
                Owner.hostForm.Chromium.Browser.GetFrame(LookupText(18300)).ExecuteJavaScript(LookupText(414006) + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + LookupText(500));
            }

            /// <summary>
            /// Empty when appendOperator is false. Otherwise it interleaves Config.OperatorID three
            /// times with fixed texts.
            /// </summary>
            private static string OperatorSuffix(bool appendOperator)
            {
                if (!appendOperator)
                {
                    return string.Empty;
                }
                return LookupText(346834) + Config.OperatorID + LookupText(347002) + Config.OperatorID + LookupText(346866) + Config.OperatorID + LookupText(1582);
            }

            /// <summary>
            /// Like OperatorSuffix, but with only two OperatorID occurrences, leaving out the
            /// middle text.
            /// </summary>
            private static string ShortOperatorSuffix(bool appendOperator)
            {
                if (!appendOperator)
                {
                    return string.Empty;
                }
                return LookupText(346834) + Config.OperatorID + LookupText(346866) + Config.OperatorID + LookupText(1582);
            }

            /// <summary>
            /// Every literal text in this class is resolved from a numeric id through
            /// ResourceStrings.ResourceLookup.
            /// </summary>
            private static string LookupText(int id)
            {
                return ResourceStrings.ResourceLookup.GetString(id);
            }
        }

        private sealed partial class OrderContext
        {
            /// <summary>
            /// A plain holder for an order kind, a JSON result and the owning instance, with no
            /// behavior of its own.
            /// </summary>
            public int orderkind;
            public JObject data;
            public JsWorkOrderLeftObject Owner;
        }
    }
}
