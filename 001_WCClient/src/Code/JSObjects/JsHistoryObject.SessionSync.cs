/*
 * Sends a history session's visitor details to the server and applies the reply to the local
 * record and the history window's embedded browser. BuildHistoryRequest loads the session item by
 * sessionid, fills a SessionSyncState, sends the HTTP GET and parses the JSON reply. It then
 * queues SyncRemarkNames onto the history form's UI thread through BeginInvoke. The state object
 * carries success, the session item, the returned visitor and the column/value pair across that
 * thread hop, so it must be fully filled before it is queued.
 */
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsHistoryObject : JSObject
    {
        private sealed partial class HistoryFetchState
        {
            internal void BuildHistoryRequest()
            {
                try
                {
                    // The state object is read later on the UI thread, so every field it needs is
                    // set before BeginInvoke.
                    SessionSyncState syncState = new SessionSyncState();
                    syncState.fetchState = this;
                    WCClient.Code.Data.HistoryData historyData = new WCClient.Code.Data.HistoryData();
                    syncState.item = historyData.GetHSessionItem(sessionid);
                    // With no stored item for this session there is nothing to send and no script
                    // runs in the browser.
                    if (syncState.item == null)
                    {
                        return;
                    }
                    string text = syncState.item.visitorid;
                    int num;
                    // Access way is mapped to the code sent with the request: 3→1, 4→2, 5→3, 6→5,
                    // 7→6, anything else→0. For example, accessway 6 sends 5.
                    if (syncState.item.accessway == 3)
                    {
                        num = 1;
                    }
                    else if (syncState.item.accessway == 4)
                    {
                        num = 2;
                    }
                    else if (syncState.item.accessway == 5)
                    {
                        num = 3;
                    }
                    else if (syncState.item.accessway == 6)
                    {
                        num = 5;
                    }
                    else if (syncState.item.accessway == 7)
                    {
                        num = 6;
                    }
                    else
                    {
                        num = 0;
                    }
                    syncState.column = Common.CheckData.Check_String(data[LookupString(24682)]);
                    // The value is URL-decoded when read and re-encoded when added to the request,
                    // so the state holds the plain text.
                    syncState.value = HttpUtility.UrlDecode(Common.CheckData.Check_String(data[LookupString(24698)]));
                    string text4 = string.Empty;
                    long num2 = 0L;
                    // The optional pair is read only when its first key is present, and it is
                    // added to the request only when that string is non-empty.
                    if (data[LookupString(24712)] != null)
                    {
                        text4 = Common.CheckData.Check_String(data[LookupString(24712)]);
                        num2 = Common.CheckData.Check_Long(data[LookupString(24728)]);
                    }
                    Dictionary<string, string> dictionary = new Dictionary<string, string>();
                    dictionary.Add(LookupString(7552), syncState.item.visitorid);
                    dictionary.Add(LookupString(24662), text);
                    dictionary.Add(LookupString(147464), syncState.item.visitorname);
                    dictionary.Add(LookupString(24682), syncState.column);
                    dictionary.Add(LookupString(24698), HttpUtility.UrlEncode(syncState.value));
                    // Codes 1, 2, 5 and 6 come from access ways 3, 4, 6 and 7, the same set
                    // SyncRemarkNames tests; only these carry the extra profile fields.
                    if (num == 1 || num == 2 || num == 5 || num == 6)
                    {
                        dictionary.Add(LookupString(8346), syncState.item.appid);
                        dictionary.Add(LookupString(69512), syncState.item.openid);
                        dictionary.Add(LookupString(41694), syncState.item.appname);
                        dictionary.Add(LookupString(61086), syncState.item.province);
                        dictionary.Add(LookupString(61106), syncState.item.city);
                        dictionary.Add(LookupString(109780), syncState.item.nickname);
                        dictionary.Add(LookupString(60918), syncState.item.sex.ToString());
                    }
                    if (!string.IsNullOrEmpty(text4))
                    {
                        dictionary.Add(LookupString(24712), text4);
                        dictionary.Add(LookupString(24728), num2.ToString());
                    }
                    dictionary.Add(LookupString(7574), num.ToString());
                    // Appending the current tick count makes each request URL distinct.
                    string url = string.Concat(new object[]
                    {
                        Config.ServerURL,
                        LookupString(68532),
                        Config.AccountID,
                        LookupString(9726),
                        DateTime.Now.Ticks
                    });
                    string response = RequestCommon.HttpGetData(url, LookupString(421290), dictionary);
                    syncState.success = false;
                    syncState.visitor = null;
                    // A response equal to the looked-up string is treated as having no body, so
                    // success stays false.
                    if (string.Compare(LookupString(25788), response) != 0)
                    {
                        JObject jobject = JsonConvert.DeserializeObject(response) as JObject;
                        // The call counts as successful when the flag read from the reply is
                        // false, even if no visitor payload follows.
                        if (!Common.CheckData.Check_Bool(jobject[LookupString(25814)]))
                        {
                            syncState.success = true;
                            if (jobject[LookupString(25868)][LookupString(24230)] != null)
                            {
                                string payload = jobject[LookupString(25868)][LookupString(24230)].ToString();
                                // The data field is replaced by the parsed payload, so later reads
                                // of data see the server's reply instead of the original request
                                // arguments.
                                data = JsonConvert.DeserializeObject<JObject>(payload);
                                if (data != null)
                                {
                                    syncState.visitor = JsonConvert.DeserializeObject<CustomItem>(data[LookupString(23564)].ToString());
                                    if (syncState.visitor != null)
                                    {
                                        // The returned visitor is written to the local CRM store
                                        // before the UI is updated.
                                        CRMData crmdata = new CRMData();
                                        crmdata.UpdateCustomItem(syncState.visitor);
                                    }
                                }
                            }
                        }
                    }
                    // BeginInvoke needs a live window handle, so the UI step is skipped when the
                    // form has no handle yet or is disposed.
                    if (!owner.historyForm.IsHandleCreated || owner.historyForm.IsDisposed)
                    {
                        return;
                    }
                    owner.historyForm.BeginInvoke(new Action(syncState.SyncRemarkNames));
                }
                catch (Exception ex)
                {
                    // Any failure from the lookup, request, parsing or the BeginInvoke call is
                    // logged, and no browser script runs.
                    Common.LogHelper.Log(LookupString(144228) + ex.ToString());
                }
            }

            /// <summary>
            /// The "as string" cast yields null when the lookup result is not a string.
            /// </summary>
            internal static string LookupString(int id)
            {
                return StringTable.ResourceLookup.GetString(id) as string;
            }
        }

        private sealed partial class SessionSyncState
        {
            public bool success;
            public HSessionItem item;
            public CustomItem visitor;
            public string column;
            public string value;
            public HistoryFetchState fetchState;

            /// <summary>
            /// Runs on the history form's UI thread and reads only values set before it was queued.
            /// </summary>
            internal void SyncRemarkNames()
            {
                object browser = ((WinFormium)fetchState.owner.historyForm).Chromium;
                // On failure one script runs and the method returns, skipping remark-name sync and
                // the success script.
                if (!success)
                {
                    RunScript(browser, ConcatScript(HistoryFetchState.LookupString(15704), AppContextProvider.RuntimeHelper.Ur7GXqiOax(), HistoryFetchState.LookupString(7358)));
                    return;
                }
                int accessway = GetAccessWay(item);
                if (accessway == 3 || accessway == 4 || accessway == 6 || accessway == 7)
                {
                    // A returned visitor supplies name, id and open id. Without one, sync still
                    // happens when the edited column matches the looked-up name, using the
                    // submitted value and null ids.
                    if (visitor != null)
                    {
                        SynchCommonData.SynchVisitorRemarkName(accessway, (string)GetVisitorName(item), (string)GetRemarkName(item), (string)GetCustomName(visitor), GetCustomId(visitor).ToString(), (string)GetCustomOpenId(visitor));
                    }
                    else if (CompareStrings(column, HistoryFetchState.LookupString(158)) == 0)
                    {
                        SynchCommonData.SynchVisitorRemarkName(accessway, (string)GetVisitorName(item), (string)GetRemarkName(item), value, null, null);
                    }
                }
                // This runs for any successful reply with a visitor, whatever the access way.
                if (visitor != null)
                {
                    HandleVisitor(visitor);
                }
                // The closing script runs on every successful path, whether or not a visitor came
                // back.
                RunScript(browser, ConcatScript(HistoryFetchState.LookupString(434076), GetSuccessArgument(), HistoryFetchState.LookupString(7358)));
            }
        }
    }
}
