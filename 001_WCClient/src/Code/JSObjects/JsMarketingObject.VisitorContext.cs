/*
 * Queries the server for a visitor's current session and passes the result back to the marketing
 * form's UI thread. Execute finds the visitor's first listed session in history data, falling back
 * to temporary data. It maps that session's access way to a request code and builds GET parameters
 * from the session item and the incoming data fields. A successful reply is parsed into a
 * CustomItem and saved through CRMData. That item, the session item, column and value travel in a
 * SyncResultState whose Callback is queued with BeginInvoke; any exception is logged instead and
 * no callback is queued.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Web;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsMarketingObject : JSObject
    {
        private sealed partial class VisitorContext
        {
            internal void Execute()
            {
                try
                {
                    SyncResultState state = new SyncResultState();
                    state.Context = this;

                    HistoryData hdata = new HistoryData();
                    List<TmpSessionData> tmp_list = null;
                    // History data is tried first; TmpData is consulted only when that returns
                    // null or an empty list.
                    tmp_list = hdata.GetHistoryData(visitorid, 0, 0);
                    if (tmp_list == null || tmp_list.Count == 0)
                    {
                        TmpData tmp = new TmpData();
                        tmp_list = tmp.GetHistoryData(visitorid, 0, 0);
                    }

                    state.item = null;
                    if (tmp_list != null && tmp_list.Count > 0)
                    {
                        // Only the first returned entry is used, and its session id is re-read as
                        // a full HSessionItem.
                        state.item = hdata.GetHSessionItem(tmp_list[0].session.sessionid);
                    }
                    if (state.item == null)
                    {
                        // Without a session item nothing is sent and no callback is queued, so the
                        // form gets no notification.
                        return;
                    }

                    // clientid is the same value as visitorid, so both parameters carry the
                    // visitor id.
                    string clientid = state.item.visitorid;

                    // Maps the stored access way to the request's code: 3→1, 4→2, 5→3, 6→5, 7→6,
                    // anything else→0. For example, stored 6 becomes 5, while stored 5 becomes 3.
                    int accessway = 0;
                    if (state.item.accessway == 3)
                    {
                        accessway = 1;
                    }
                    else if (state.item.accessway == 4)
                    {
                        accessway = 2;
                    }
                    else if (state.item.accessway == 5)
                    {
                        accessway = 3;
                    }
                    else if (state.item.accessway == 6)
                    {
                        accessway = 5;
                    }
                    else if (state.item.accessway == 7)
                    {
                        accessway = 6;
                    }

                    state.column = CheckData.Check_String(data[LookupString(24682)]);
                    // The value is URL-decoded here and re-encoded at the request parameter, so
                    // state.value keeps the decoded form.
                    state.value = HttpUtility.UrlDecode(CheckData.Check_String(data["value"]));

                    string idtype = string.Empty;
                    long lastsessionid = 0;
                    // lastsessionid is read only when an idtype key is present.
                    if (data["idtype"] != null)
                    {
                        idtype = CheckData.Check_String(data["idtype"]);
                        lastsessionid = CheckData.Check_Long(data["lastsessionid"]);
                    }

                    Dictionary<string, string> p = new Dictionary<string, string>();
                    p.Add("visitorid", state.item.visitorid);
                    p.Add("clientid", clientid);
                    p.Add(LookupString(147464), state.item.visitorname);
                    p.Add(LookupString(24682), state.column);
                    p.Add("value", HttpUtility.UrlEncode(state.value));

                    // App and profile fields are sent only for codes 1, 2, 5 and 6; code 3 (stored
                    // 5) and code 0 omit them.
                    if (accessway == 1 || accessway == 2 || accessway == 5 || accessway == 6)
                    {
                        p.Add("appid", state.item.appid);
                        p.Add("openid", state.item.openid);
                        p.Add(LookupString(41694), state.item.appname);
                        p.Add(LookupString(61086), state.item.province);
                        p.Add(LookupString(61106), state.item.city);
                        p.Add(LookupString(109780), state.item.nickname);
                        p.Add(LookupString(60918), state.item.sex.ToString());
                    }

                    // An idtype key present with an empty value is treated like a missing one, and
                    // neither parameter is added.
                    if (!string.IsNullOrEmpty(idtype))
                    {
                        p.Add("idtype", idtype);
                        p.Add("lastsessionid", lastsessionid.ToString());
                    }
                    p.Add("accessway", accessway.ToString());

                    // The tick count makes each request URL different.
                    string requestURL = Config.ServerURL + "/OpenAPI/Visitor/QueryCurrentSession/?AccountID="
                        + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                    string text = RequestCommon.HttpGetData(requestURL, LookupString(421290), p);

                    state.success = false;
                    JObject jobj = null;
                    state.visitor = null;
                    // A reply equal to this string-table entry skips parsing and leaves success
                    // false and visitor null.
                    if (string.Compare(LookupString(25788), text) != 0)
                    {
                        jobj = JsonConvert.DeserializeObject(text) as JObject;
                        // success becomes true when this flag in the reply is false, even if no
                        // visitor is found afterwards.
                        if (!CheckData.Check_Bool(jobj[LookupString(25814)]))
                        {
                            state.success = true;
                            if (jobj[LookupString(25868)][LookupString(24230)] != null)
                            {
                                string result = jobj[LookupString(25868)][LookupString(24230)].ToString();
                                // This overwrites the data field with the parsed reply, so later
                                // reads of data see the response, not the original request.
                                data = JsonConvert.DeserializeObject<JObject>(result);
                                if (data != null)
                                {
                                    state.visitor = JsonConvert.DeserializeObject<CustomItem>(data["visitor"].ToString());
                                    if (state.visitor != null)
                                    {
                                        CRMData crm = new CRMData();
                                        crm.UpdateCustomItem(state.visitor);
                                    }
                                }
                            }
                        }
                    }

                    // Callback runs on the form's thread; if the handle is missing or the form is
                    // disposed, the result is dropped.
                    if (Owner.marketingForm.IsHandleCreated && !Owner.marketingForm.IsDisposed)
                    {
                        Owner.marketingForm.BeginInvoke(new Action(state.Callback));
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a malformed reply, ends here without queuing the
                    // callback.
                    LogHelper.Log("[Error]QueryCurrentSession错误：" + ex.ToString());
                }
            }

            private static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }

        private sealed partial class SyncResultState
        {
            /// <summary>
            /// SyncResultState carries Execute's results to Callback; success, visitor, column and
            /// value reflect the request and reply.
            /// </summary>
            public bool success;
            public HSessionItem item;
            public CustomItem visitor;
            public string column;
            public string value;
            public VisitorContext Context;
        }
    }
}
