/*
 * Fetches one page of message records from a local HTTP endpoint and hands the result to the
 * embedded Chromium page. Each handler builds GET query parameters from the incoming JSON. A call
 * counts as successful only when the reply parses to a JSON object whose "success" flag is true.
 * The browser update is queued onto the zTt0ild7731 control's UI thread through BeginInvoke, and
 * only when that control has a handle and is not disposed. On success a paging object goes to a
 * page-side callback in "mainFrame"; otherwise window.OnRequestFailed runs.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.WebBrowser;
using Chromium;
using Chromium.Remote;

using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMessageObject : JSObject
    {
        /// <summary>
        /// Pages through recent messages and reports to window.RetriveRecentMsgList. Unlike
        /// GetWXmsgHttp, it has no exception handler of its own.
        /// </summary>
        protected void GetRecentMsgList(JObject data)
        {
            var success = false; JObject jData = null;
            var currPage = CheckData.Check_Int(data["page"]);
            var pageSize = CheckData.Check_Int(data["page_size"]);
            var _url = "http://127.0.0.1:8080/deal_recent_msg_list";    //请求数据的接口

            var params0 = new Dictionary<string, string>();
            // Page numbers are turned back into strings because the request parameters are a
            // string dictionary.
            params0["page"] = CheckData.Check_String(currPage);
            params0["page_size"] = CheckData.Check_String(pageSize);

            // Sign is only sent when the request carries one.
            if (Check.Check_Str(data["Sign"]))
            {
                params0["Sign"] = Check.Check_String(data["Sign"]);
            }

            var ret = HttpHelper.ClientHttpRequest(_url, "GET", params0);
            if (!string.IsNullOrEmpty(ret))
            {
                jData = JsonConvert.DeserializeObject(ret) as JObject;
                if (CheckData.Check_Bool(jData["success"]))
                {
                    success = true;
                }
            }

            // BeginInvoke on a control without a window handle throws. When this check fails,
            // nothing is sent to the page, not even the failure callback.
            if (this.zTt0ild7731.IsHandleCreated &&
                !this.zTt0ild7731.IsDisposed)
            {
                this.zTt0ild7731.BeginInvoke(new Action(delegate()
                {
                    if (success)
                    {
                        var ret1 = new JObject();
                        // A missing "data" field becomes JSON null rather than an exception.
                        ret1["recent_msg_data"] = jData["data"] == null ? null : JToken.FromObject(jData["data"]);
                        ret1["page"] = currPage;
                        ret1["page_size"] = pageSize;
                        // The section is the page count, rounded up. For example, total_count 45
                        // with page_size 10 gives 4.5, which becomes 5.
                        ret1["section"] = (int)Math.Ceiling(CheckData.Check_Double(jData["total_count"]) / pageSize);
                        ret1["total"] = CheckData.Check_Int(jData["total_count"]);
                        // The paging object is serialised without indentation, with dates
                        // formatted by Consts.DateTimeConverter. It is spliced in as the literal
                        // argument of the JavaScript call.
                        string executeCode = "window.RetriveRecentMsgList(" + JsonConvert.SerializeObject(ret1, Newtonsoft.Json.Formatting.None, Consts.DateTimeConverter) + ")";
                        this.zTt0ild7731.Chromium.Browser.GetFrame("mainFrame").ExecuteJavaScript(executeCode);
                    }
                    else
                    {
                        // The failure text from MEfvWk1I7m is placed inside single quotes in the
                        // script string.
                        this.zTt0ild7731.Chromium.ExecuteJavascript("window.OnRequestFailed('" + AppSession.AppDataProvider.MEfvWk1I7m() + "')");
                    }
                }));
            }
        }

        /// <summary>
        /// Follows the same flow as GetRecentMsgList, but sends the request through the control and
        /// reports to window.RetriveWXmsgList. The try block covers only the work done here.
        /// Exceptions raised later inside the BeginInvoke delegate occur on the UI thread and are
        /// not caught by it.
        /// </summary>
        public void GetWXmsgHttp(JObject data)
        {
            try
            {
                var currPage = CheckData.Check_Int(data["page"]);
                var pageSize = CheckData.Check_Int(data["page_size"]);
                var sign = CheckData.Check_String(data["Sign"]);
                var searchKey = CheckData.Check_String(data["search_key"]);

                var _url = "http://127.0.0.1:8080/deal_wx_msg_http";    //请求数据的接口
                var _method = "GET";    //请求方式

                var params0 = new Dictionary<string, string>();
                {
                    params0["page"] = CheckData.Check_String(currPage);
                    params0["page_size"] = CheckData.Check_String(pageSize);
                    // Sign and search_key are always added, whereas GetRecentMsgList adds Sign
                    // only when one is present.
                    params0["Sign"] = sign;
                    params0["search_key"] = searchKey;
                }

                var ret = zTt0ild7731.ClientHttpRequest(_url, _method, params0);
                var success = false;
                JObject jData = null;
                if (!string.IsNullOrEmpty(ret))
                {
                    jData = JsonConvert.DeserializeObject(ret) as JObject;
                    if (CheckData.Check_Bool(jData["success"]))
                    {
                        success = true;
                    }
                }

                if (zTt0ild7731.IsHandleCreated &&
                    !zTt0ild7731.IsDisposed)
                {
                    zTt0ild7731.BeginInvoke(new Action(delegate()
                    {
                        if (success)
                        {
                            var ret1 = new JObject();
                            // The key stays "recent_msg_data" even though the result goes to a
                            // different callback, so the page reads both lists under the same
                            // name.
                            ret1["recent_msg_data"] = jData["data"] == null ? null : JToken.FromObject(jData["data"]);
                            ret1["page"] = currPage;
                            ret1["page_size"] = pageSize;
                            ret1["section"] = (int)Math.Ceiling(CheckData.Check_Double(jData["total_count"]) / pageSize);
                            ret1["total"] = CheckData.Check_Int(jData["total_count"]);
                            string executeCode = "window.RetriveWXmsgList(" + JsonConvert.SerializeObject(ret1, Newtonsoft.Json.Formatting.None, Consts.DateTimeConverter) + ")";
                            zTt0ild7731.Chromium.Browser.GetFrame("mainFrame").ExecuteJavaScript(executeCode);
                        }
                        else
                        {
                            zTt0ild7731.Chromium.ExecuteJavascript("window.OnRequestFailed('" + AppSession.AppDataProvider.MEfvWk1I7m() + "')");
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                // The method name is prefixed so the log entry shows which handler failed.
                LogHelper.Log("GetWXmsgHttp" + e);
            }
        }
    }
}
