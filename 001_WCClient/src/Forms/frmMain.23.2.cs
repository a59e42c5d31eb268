/*
 * Relays data between the server API, the account-center web service and the embedded Chromium
 * page for the main form. Server URLs get a tick-based suffix and go through HttpGetData.
 * SendMessage2Web fetches data for a business type, accepts it only if it is a single JSON value,
 * and then pushes it into the page through JavaScript. For loadSessInfo it also sets
 * visitor_sessionid, visitor_visitorid and curr_session, which later AttachList requests read.
 * Evaluations taken from web commands are written to local history data keyed on the shared
 * session field, and are also posted to the server or written to the session cache.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Data.History;
using WCClient.Code.Models;
using WCClient.Code.WebSocket;
using WCClient.Entities;
using static WCClient.Code.LogHelper;
using static WCClient.Code.RequestCommon;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {

        /// <summary>
        /// Get方式操作
        /// </summary>
        /// <param name="strFunction"></param>
        /// <returns></returns>
        public string HttpGet(string strFunction)
        {
            // strFunction follows "/wcapi" directly and the ticks are joined with "&", so it must
            // already hold a query string such as "/index_windows?c=X&a=Y". The ticks make every
            // URL unique, so a cached response is not reused.
            string url = Config.ServerURL + "/wcapi" + strFunction + "&_=" + DateTime.Now.Ticks;
            return WCClient.Code.RequestCommon.HttpGetData(url, "GET", null);
        }

        /// <summary>
        /// Post方式操作
        /// </summary>
        /// <param name="strFunction"></param>
        /// <param name="dic"></param>
        /// <returns></returns>
        public string HttpPost(string strFunction, Dictionary<string, string> dic)
        {
            // Same URL rule as HttpGet; dic is passed to HttpGetData as the POST fields.
            string url = Config.ServerURL + "/wcapi" + strFunction + "&_=" + DateTime.Now.Ticks;
            return WCClient.Code.RequestCommon.HttpGetData(url, "POST", dic);
        }

        #region 发送消息处理
        /// <summary>
        /// 发送消息至浏览器接口
        /// </summary>
        /// <param name="msg"></param>
        public void SendMessage2Web1(string msg)
        {
            // msg is put into JSON.stringify without quotes, so it must be a JavaScript expression
            // such as an object literal. The script is handed to InvokeOnWebPageLoad rather than
            // run directly.
            InvokeController.InvokeOnWebPageLoad(this.Chromium, () =>
            {
                this.Chromium.MainFrame.ExecuteJavaScript($"rebackEvent(JSON.stringify({msg}));");
            });
        }

        /// <summary>
        /// 发送消息至浏览器接口
        /// </summary>
        /// <param name="msg"></param>
        public void SendMessage2Web(string businessType, string webAction = "")
        {
            if (webAction == "")
            {
                // With no webAction, a request is made only when AutoStart/isopened in the ini
                // file is true; a missing value counts as false.
                if (IniFileHelper.GetBoolean("AutoStart", "isopened", false) == false)
                {
                    return;
                }
            }
            else if (webAction == "SessionItem")
            {
            }
            else if (webAction == "AttachList")
            {
                // AttachList becomes a SessionItem request for the current session; sessionid 42
                // gives "SessionItem&sessionid=42". Without a current session nothing is sent.
                if (curr_session == null)
                {
                    return;
                }
                webAction = "SessionItem&sessionid=" + curr_session.sessionid;
            }
            else if (webAction == "loadSessInfo")
            {
            }

            // The values are joined without URL encoding, so the "&sessionid=" inside webAction
            // becomes its own query parameter.
            string url = Config.AccountCenterURL + "?c=WebSite&a=userWindowService&type=" + Config.AccountID + "&do=" + businessType + "&webAction=" + webAction;
            Log(LogType.WEBSITE, $"url===========》{url}");
            string res = Code.RequestCommon.HttpGetData(url, "GET", null);

            // Only responses containing the exact text "error":0 with no spaces go on. Empty
            // responses or other error codes end the call silently.
            if ((string.IsNullOrWhiteSpace(res)) || (res.Contains("\"error\":0") == false))
            {
                return;
            }
            Log(LogType.WEBSITE, $"url={url}，发送到浏览器的数据=======>{res}" );

            string json;
            try
            {
                // Normalising to compact JSON means only one well-formed value is put into the
                // script. Unparsable text or trailing data returns before the page is touched.
                json = ToJsonLiteral(res);
            }
            catch (JsonReaderException)
            {
                return;
            }

            InvokeController.InvokeOnWebPageLoad(this.Chromium, () =>
            {
                //重刷点态访客数
                if (businessType == "allon" || businessType == "allnew")
                {
                    System.Collections.Generic.Dictionary<string, string> dir = new Dictionary<string, string>
                    {
                        { "accountid",Config.AccountID}
                    };
                    // For allon and allnew, the server is asked to recount visitor totals for the
                    // account before the script runs; the response is not used.
                    string content = WCClient.Code.Http.HttpWebHelper.HttpPostRequest($"{Config.ServerURL}/index.php?c=IndividualStatus&a=reCountIndividualTotal", dir);
                }

                // webAction here is the possibly rewritten value, so an AttachList call never
                // takes this branch.
                if (webAction == "loadSessInfo")
                {
                    //单独处理,点击访客后，发送信息给浏览器的接口
                    var res1=Code.WebSocket.JsonHelper.JsonDecoder(res);
                    if (res1 != null)
                    {
                        // The response is expected to hold result.sessioninfo with numeric
                        // sessionid and visitorid. The session id picks the cached SessionItem
                        // that becomes curr_session.
                        visitor_sessionid = (Int64)(res1.result).sessioninfo.sessionid;
                        curr_session = WCClient.Code.SessionCacheManager.GetCacheModel<SessionItem>(Config.Cacher.sessionPrefix + visitor_sessionid, "");
                        visitor_visitorid = (Int64)(res1.result).sessioninfo.visitorid;
                    }
                    this.Chromium.MainFrame.ExecuteJavaScript($"window.exchangeMessage({json});");
                }
                else
                {
                    // rebackEvent gets the JSON value itself here, whereas SendMessage2Web1 passes
                    // it as a JSON string.
                    this.Chromium.MainFrame.ExecuteJavaScript($"rebackEvent({json});");

                }
            });
        }

        /// <summary>
        /// 将JSON文本解析后重新序列化为JSON字面量
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        private static string ToJsonLiteral(string text)
        {
            // DateParseHandling.None keeps date-like strings as text, and reading floats as
            // decimal avoids rounding through double, so values come out as written.
            using (var reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal })
            {
                JToken token = JToken.ReadFrom(reader);
                // After the first value only comments may follow; any other token throws, and
                // SendMessage2Web catches that.
                while (reader.Read())
                {
                    if (reader.TokenType != JsonToken.Comment)
                    {
                        throw new JsonReaderException("Additional text found in JSON string.");
                    }
                }
                return token.ToString(Formatting.None);
            }
        }


        /// <summary>
        /// 保存评价
        /// </summary>
        /// <param name="param"></param>
        /// <returns></returns>
        public bool UpdateEvaluate(WCClient.Entities.FunctionParams param)
        {
            // A null or empty parameter set returns false with no request; otherwise evaluateid
            // and remark are read from it.
            var wtObj = new WCClient.Entities.WebToClientMessage().ConvertToObj(param.WebCommand);

            var dicParams = wtObj.parameters;
            if (dicParams == null || dicParams.Count == 0) return false;

            string url = Config.ServerURL + "/wcapi/index_windows?c=History&a=evaluateSession";

            var dic = new Dictionary<string, string>();
            dic.Add("sessionid", session.sessionid.ToString());
            dic.Add("evaluateid", dicParams["evaluateid"]);
            dic.Add("remark", dicParams["remark"]);

            // The server response is ignored; the local update below runs anyway and the method
            // returns true.
            WCClient.Code.RequestCommon.HttpGetData(url, "POST", dic);

            //更新评价
            var updateParams = new Dictionary<string, object>() { { "evaluateid", dicParams["evaluateid"] }, { "remark", dicParams["remark"] } };
            // The local history row is matched on the session id of the shared session field.
            new HSessionData().UpdateColumns(new Dictionary<string, object>() { { "sessionid", session.sessionid } }, updateParams);

            return true;
        }

        /// <summary>
        /// 执行客户端操作反馈消息
        /// </summary>
        /// <param name="webCommand"></param>
        /// <returns></returns>
        public WCClient.Entities.WebToClientMessage FeedBackWebAction(string webCommand)
        {
            WCClient.Entities.WebToClientMessage wtObj=null;
            if (String.IsNullOrEmpty(webCommand) == false)
            {
                wtObj = new WCClient.Entities.WebToClientMessage().ConvertToObj(webCommand);
                string unikey = wtObj.parameters["unikey"];
                // remark arrives URL-encoded and is decoded before it is stored.
                string remark = System.Web.HttpUtility.UrlDecode(wtObj.parameters["remark"]);
                string evaluateid = wtObj.parameters["evaluateid"];
                if (session == null)
                {//会话不存在，可能已经结束（缓存也过期了）
                    // The parsed message is still returned to the caller, but nothing is stored.
                    return wtObj;
                }

                var updateParams = new Dictionary<string, object>() { { "evaluateid", evaluateid }, { "remark", remark } };
                // Unlike UpdateEvaluate, the history row is matched on the session's visitor time
                // here. The cache key uses the sessionid from the command, not from session.
                new HSessionData().UpdateColumns(new Dictionary<string, object>() { { GlobalConst.QueryKey.visitTime, session.visitortime } }, updateParams);

                //更新缓存数据
                SessionCacheManager.UpdateCacheModel<WCClient.Code.Models.SessionItem>(new Dictionary<string, Object>()
                { { GlobalConst.QueryKey.evaluateId, evaluateid},{ GlobalConst.QueryKey.remark, remark} }, Config.Cacher.sessionPrefix + wtObj.parameters["sessionid"]);
            }
            // For a null or empty webCommand this returns null.
            return wtObj;
        }
        #endregion
    }
}
