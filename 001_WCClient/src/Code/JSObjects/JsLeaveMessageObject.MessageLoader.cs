/*
 * Fetches one page of leave messages from the server and passes the result to the embedded
 * Chromium page. LeaveMessageLoader builds query parameters from the owner's page size, page index
 * and date range, sends a GET request and parses the JSON reply. On success it caches the items on
 * the owner, then queues a script call on the form's UI thread. SaveContext holds a success flag
 * and its owner, and reports that flag to the page as 1 or 0. Script text for both classes comes
 * from a resource table by numeric id.
 */
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsLeaveMessageObject : JSObject
    {
        private sealed partial class LeaveMessageLoader
        {
            internal void LoadLeaveMessages()
            {
                try
                {
                    var success = false;
                    var record = new JObject();
                    var param = new Dictionary<string, string>();
                    param.Add("PageSize", Owner.pageSize.ToString());
                    param.Add("DateStart", Owner.StartTime.ToString("yyyy-MM-dd"));
                    param.Add("DateEnd", Owner.EndTime.ToString("yyyy-MM-dd"));
                    param.Add(nameof(pageindex), pageindex.ToString());
                    param.Add("PageIndex", Owner.pageIndex.ToString());

                    // The OperatorID parameter is sent only when the configured permissions
                    // include k46; otherwise the request has no operator filter.
                    bool withDrawMessagePermission = PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k46);
                    if (withDrawMessagePermission)
                    {
                        param.Add("OperatorID", Config.OperatorID.ToString());
                    }
                    // DateTime.Now.Ticks changes on each call, so every request URL is different.
                    var url = $"{Config.ServerURL}/api/LeaveMessage/GetLeaveMessages?clientid={Config.AccountID}&timestamp={DateTime.Now.Ticks}";
                    var text = RequestCommon.HttpGetData(url, "GET", param);
                    List<LeaveMessageItem> list = null;
                    string state = string.Empty;
                    int Total = 0;
                    // If the reply equals the looked-up text, parsing is skipped: success stays
                    // false, list stays null, Total stays 0, and the failure scripts run.
                    if (string.Compare((string)LookupText(25788), text) != 0)
                    {
                        var json = JsonConvert.DeserializeObject(text) as JObject;
                        // Only a true success field fills list and Total and caches the items on
                        // the owner. Otherwise the Error text goes into state, which is never sent
                        // on.
                        if (CheckData.Check_Bool(json[nameof(success)]))
                        {
                            success = true;
                            list = JsonConvert.DeserializeObject<List<LeaveMessageItem>>(json["List"].ToString());
                            Total = CheckData.Check_Int(json["Total"]);
                            Owner.CacheMessageItems(list);
                        }
                        else
                        {
                            state = CheckData.Check_String(json["Error"]);
                        }
                    }

                    record.Add("PageIndex", Owner.pageIndex);
                    // AllRecords becomes JSON null when no list was parsed.
                    record.Add("AllRecords", list == null ? null : JToken.FromObject(list));
                    record.Add("Total", Total);
                    record.Add(nameof(pageindex), pageindex);

                    // The record is serialized inside the action, so it must be complete before
                    // BeginInvoke queues it.
                    Action action = () =>
                    {
                        if (success)
                        {
                            Owner.frm.Chromium.ExecuteJavascript($"Site.CallFunction(\"{Config.QueryLeaveRecords}\", {JsonConvert.SerializeObject(record, Formatting.None)}, 500);");
                        }
                        else
                        {
                            Owner.frm.Chromium.ExecuteJavascript((string)LookupText(437964));
                            var message = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
                            Owner.frm.Chromium.ExecuteJavascript((string)LookupText(147968) + message + (string)LookupText(7358));
                        }
                    };
                    // BeginInvoke needs a window handle, so when the form has none or is disposed
                    // the result is dropped without any script call.
                    if (Owner.frm.IsHandleCreated && !Owner.frm.IsDisposed)
                    {
                        Owner.frm.BeginInvoke(action);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("leavemsg" + ex.ToString());
                }
            }

            internal static object LookupText(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class SaveContext
        {
            public bool success;
            public JsLeaveMessageObject Owner;

            internal void SendResult()
            {
                // The looked-up prefix is followed by 1 or 0 and then ", 500);", which closes the
                // script call.
                Owner.frm.Chromium.ExecuteJavascript((string)GetStringById(438036) + (success ? 1 : 0) + ", 500);");
                if (!success)
                {
                    Owner.frm.Chromium.ExecuteJavascript((string)GetStringById(147968) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + (string)GetStringById(7358));
                }
            }

            internal static object GetStringById(int id)
            {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
}
