/*
 * Answers two chat-history calls from the page by doing the work on a background task and
 * returning the result to the page as a JavaScript callback. GetHistoryRecord reads stored
 * sessions and their messages for one visitor, and Request sends a filter to the server's
 * chat-record endpoint and adds paging figures to the reply. Both check the owner form's handle
 * before passing the script to its UI thread.
 */
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Handlers;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsSCrmObject : JSObject
    {
        public void GetHistoryRecord(string visitorid)
        {
            Task.Factory.StartNew(() =>
            {
                try
                {
                    JObject item = null;
                    Dictionary<TmpSessionItem, List<TmpMessageItem>> record = Data.HistoryData.GetHistoryRecord(visitorid, 0, 0);
                    JArray jarray = null;
                    // When no record is found, jarray stays null, so the callback gets a
                    // serialized null instead of an empty array.
                    if (record != null && record.Count > 0)
                    {
                        jarray = new JArray();
                        foreach (KeyValuePair<TmpSessionItem, List<TmpMessageItem>> kv in record)
                        {
                            item = new JObject();
                            item.Add("session", JToken.FromObject(kv.Key));
                            item.Add("messages", JToken.FromObject(kv.Value));
                            jarray.Add(item);
                        }
                    }
                    // The background task can finish after the form closes, so the callback is
                    // skipped when there is no window handle or the form is disposed.
                    if (!owner.IsHandleCreated || owner.IsDisposed) return;
                    this.owner.BeginInvoke(new Action(() =>
                    {
                        (this.owner.Chromium as Chromium.WebBrowser.BrowserCore).ExecuteJavascript(Consts.JSCBGetHistoryRecord + JsonConvert.SerializeObject(jarray, Newtonsoft.Json.Formatting.None, Consts.DateTimeConverter) + ")");
                    }));
                }
                catch (Exception ex)
                {
                    // On failure the error is only logged, and the page gets no callback.
                    LogHelper.Log(Consts.JSGetHistoryRecord + ex.ToString());
                }
            });
        }

        public void Request(string filter)
        {
            Task.Factory.StartNew(() =>
            {
                JObject jdata = new JObject();
                try
                {
                    // The filter must be a JSON object of string values; if the SearchType or
                    // Session key is missing, a KeyNotFoundException is thrown and logged, and the
                    // default jdata is still sent.
                    Dictionary<string, string> dic = JsonConvert.DeserializeObject<Dictionary<string, string>>(filter);
                    jdata[Consts.Type] = (JToken)dic[Consts.SearchType];
                    jdata[Consts.Session] = (JToken)dic[Consts.Session];
                    jdata[Consts.Data] = (JToken)0;
                    jdata[Consts.Count] = (JToken)0;
                    jdata[Consts.Result] = null;
                    // The tick count makes each URL unique.
                    string url = string.Concat(Config.ServerURL, CClientAPI.URLV4, "/", CClientAPI.V4GetChatRecord, "?AccountID=", Config.AccountID, "&_=", DateTime.Now.Ticks);
                    // Without the k8 permission, the query is limited to this operator's sessions
                    // by adding the operator ID to the parameters.
                    if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
                    {
                        dic[Consts.f_Sessions_OperatorID] = Config.OperatorID.ToString();
                    }
                    string strResult = RequestCommon.HttpGetData(url, CClientAPI.AccessTokenKey, dic);
                    if (strResult != Consts.False)
                    {
                        JObject respon = JsonConvert.DeserializeObject<JObject>(strResult);
                        if (!CheckData.Check_Bool(respon[Consts.Error]))
                        {
                            jdata[Consts.Result] = respon[Consts.List];
                            jdata[Consts.Count] = respon[Consts.Total];
                            jdata[Consts.Data] = (JToken)GetPageCount(CheckData.Check_Int(respon[Consts.Total]), CheckData.Check_Int(dic[Consts.Session]));
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log(Consts.JSRequest + ex.ToString());
                }
                // This check sits outside the try, so the callback still fires after a failed
                // request, carrying zeros and a null result.
                if (!owner.IsHandleCreated || owner.IsDisposed) return;
                this.owner.BeginInvoke(new Action(() =>
                {
                    (this.owner.Chromium as Chromium.WebBrowser.BrowserCore).ExecuteJavascript(Consts.JSCBRequest + JsonConvert.SerializeObject(jdata) + ")");
                }));
            });
        }
    }
}
