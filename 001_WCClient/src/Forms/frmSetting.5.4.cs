/*
 * Builds authenticated request URLs for several remote service hosts and hands them to
 * RequestCommon or AdvHttpHelper for sending. Most methods follow the same order: fetch a cached
 * access token from SettingCacheManager, stop early if none is available, and serialize the
 * payload into a "data" entry. They then join the host, AccountID, a tick-based "now" value and
 * the token into a query string before calling HttpGetData or HttpGet. The enterprise POST method
 * instead sends JSON in the body and puts its credentials in headers, and the remaining members
 * open developer tools and release form components.
 */
using System;
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmSetting : Net.HtmlUI.WinFormium
    {
        #region 微信小程序专用

        /// <summary>
        /// WeChat程序接口json接口post提交
        /// </summary>
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // The token is fetched before any other work, so a missing token costs no
            // serialization and no network call; callers get an empty string rather than an
            // exception.
            var token = SettingCacheManager.GetMPAccessToken(true);
            if (token == null)
                return "";

            var dicdata = new Dictionary<string, string>();
            string url;
            // The whole JObject is flattened into one string under the single "data" key, e.g.
            // {"a":1} becomes data={"a":1}; with a null obj the entry still exists but holds null.
            dicdata.Add("data", obj != null ? JsonConvert.SerializeObject(obj) : null);

            // No "?" is added here, so Config.MPHost has to end with the query separator itself.
            // The "now" ticks (100-nanosecond units) make each URL differ from the previous
            // call's.
            url = Config.MPHost + "AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks + "&ACCESS_TOKEN=" + token?.token;

            return RequestCommon.HttpGetData(url, act, dicdata, file);
        }

        #endregion

        #region 微信公众平台客服专用

        /// <summary>
        /// 微信客服接口提交数据处理，将复制给post方法处理
        /// </summary>
        /// <param name="act">接口方法名称</param>
        /// <param name="obj">参数</param>
        /// <param name="file">上传文件路径</param>
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            var token = SettingCacheManager.GetWAccessToken(true);
            if (token == null)
                return "";

            var dicdata = new Dictionary<string, string>();

            string url;
            dicdata.Add("data", obj != null ? JsonConvert.SerializeObject(obj) : null);
            // The method name becomes a path segment before the query, e.g. method "custom/send"
            // gives WeChatHost + "custom/send?AccountID=...&ACCESS_TOKEN=...".
            url = Config.WeChatHost + method + "?AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks + "&ACCESS_TOKEN=" + token?.token;

            return RequestCommon.HttpGet(url, act, dicdata, file);
        }

        #endregion

        #region 微博

        /// <summary>
        /// 微博接口提交数据处理，将复制给post方法处理
        /// </summary>
        /// <param name="act">接口方法名称</param>
        /// <param name="obj">参数</param>
        /// <param name="file">上传文件路径</param>
        public string WeChatWbHttpRequest(string act, JObject obj, string file = "")
        {
            var token = SettingCacheManager.GetWeiboAccessToken(true);
            if (token == null)
                return "";

            var dicdata = new Dictionary<string, string>();

            string url;
            dicdata.Add("data", obj != null ? JsonConvert.SerializeObject(obj) : null);
            // This Weibo route goes through ServerURL and HttpGetData, while
            // WeChat_Token_WbHttpRequest below uses the same token with WeiboHost and HttpGet.
            url = Config.ServerURL + "Ashx/SinaAccRequest.ashx?AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks + "&ACCESS_TOKEN=" + token?.token;

            return RequestCommon.HttpGetData(url, act, dicdata, file);
        }

        /// <summary>
        /// 微博接口提交数据处理，将复制给post方法处理
        /// </summary>
        /// <param name="act">接口方法名称</param>
        /// <param name="obj">参数</param>
        /// <param name="file">上传文件路径</param>
        public string WeChat_Token_WbHttpRequest(string act, JObject obj, string file = "")
        {
            var token = SettingCacheManager.GetWeiboAccessToken(true);
            if (token == null)
                return "";

            var dicdata = new Dictionary<string, string>();

            string url;
            dicdata.Add("data", obj != null ? JsonConvert.SerializeObject(obj) : null);

            // Unlike the other Weibo call, this URL also carries OperatorID.
            url = Config.WeiboHost + "Load/Sina/Sina_Request.ashx?AccountID=" + Config.AccountID + "&OperatorID=" + Config.OperatorID + "&now=" + DateTime.Now.Ticks + "&ACCESS_TOKEN=" + token?.token;

            return RequestCommon.HttpGet(url, act, dicdata, file);
        }

        #endregion

        #region 获取短信操作接口
        /// <summary>
        /// The caller's dictionary is passed through unchanged, not wrapped under a "data" key, so
        /// its keys must already match what the SMS endpoint expects.
        /// </summary>
        public string ClientSmsHttpRequest(string api, string act, Dictionary<string, string> dicdata, string uploadfile = "")
        {
            var token = SettingCacheManager.GetSMSAccessToken(true);
            if (token == null)
                return "";

            var url = Config.SMSHost + "Sms_Request/" + api + "?AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks + "&ACCESS_TOKEN=" + token?.token;
            return RequestCommon.HttpGet(url, act, dicdata, uploadfile);
        }
        #endregion
        /// <summary>
        /// 获取接口地址
        /// </summary>
        public string ClientHttpRequest(string api, string act, Dictionary<string, string> dicdata)
        {
            // No token is fetched here; the URL carries only AccountID and the tick value.
            var url = Config.ServerURL + "Ashx/Request/" + api + "?AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dicdata);
        }

        #region 微信企业号
        /// <summary>
        /// Returns null, not an empty string, when no enterprise token is cached, so callers must
        /// null-check the HttpResult before reading it.
        /// </summary>
        public HttpResult Http_Qy_Post(string cmd, JObject data = null)
        {
            HttpResult result = null;

            var token = SettingCacheManager.GetQYAccessToken(true);

            if (token == null)
            {
                return result;
            }

            AdvHttpHelper aReq = new AdvHttpHelper();
            HttpItem item = new HttpItem()
            {
                URL = Config.QYHost + "?action=" + cmd,
                Method = "post",
                PostDataType = PostDataType.String,
                PostdataString = data != null ? JsonConvert.SerializeObject(data) : "",
                ContentType = "application/json",
                ResultType = ResultType.String,
                KeepAlive = false,
            };

            // Credentials travel as HTTP headers here instead of query parameters, so the URL
            // holds only the action name.
            WebHeaderCollection myWebHeader = new WebHeaderCollection();
            myWebHeader.Add("AccountID", Config.AccountID.ToString());
            myWebHeader.Add("ACCESS_TOKEN", token?.token);
            myWebHeader.Add("OperatorID", Config.OperatorID.ToString());
            item.Header = myWebHeader;

            // Whatever GetHtml returns is handed back unchanged, with no status check in this
            // method.
            result = aReq.GetHtml(item);

            return result;
        }
        #endregion

        #region 企业号接口
        /// <summary>
        /// 企业号接口提交数据处理，将复制给post方法处理
        /// </summary>
        /// <param name="act">接口方法名称</param>
        /// <param name="obj">参数</param>
        /// <param name="file">上传文件路径</param>
        public string QyHttpRequest(string act, JObject obj, string file = "")
        {
            // This variant skips the token lookup entirely, so the request carries only AccountID
            // and "now".
            var dicdata = new Dictionary<string, string>();
            string url;
            dicdata.Add("data", obj != null ? JsonConvert.SerializeObject(obj) : null);
            url = Config.QYHost + "AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGet(url, act, dicdata, file);
        }

        #endregion

        /// <summary>
        /// 验证网络连接
        /// </summary>
        public string NetVerify(string host)
        {
            // The host is expected to be a bare address, since "?" is appended; an empty act and
            // null data are sent, so only reachability and the response text matter.
            var url = host + "?AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "", null);
        }

        #region 抖音
        /// <summary>
        /// 抖音接口提交数据处理，将复制给post方法处理
        /// </summary>
        /// <param name="act">接口方法名称</param>
        /// <param name="file">上传文件路径</param>
        public string DoYinHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "")
        {
            // The dictionary defaults to null and is forwarded as is, so a call with only act
            // sends no extra fields.
            var token = SettingCacheManager.GetDYAccessToken(true);
            if (token == null)
                return "";

            var url = Config.DYHost + "request/?AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks + "&ACCESS_TOKEN=" + token?.token;

            return RequestCommon.HttpGetData(url, act, dicdata, file);
        }
        #endregion

        /// <summary>
        /// Builds, but does not request, the Douyin authorization address; it returns null (not "")
        /// when no token exists, and it has no "now" value, so repeated calls with the same token
        /// give the same URL.
        /// </summary>
        public string GetOAuthUrl()
        {
            string url;
            var token = SettingCacheManager.GetDYAccessToken(true);
            if (token == null)
            {
                return null;
            }

            url = Config.DYHost + "oauth/?AccountID=" + Config.AccountID.ToString() + "&ACCESS_TOKEN=" + token.token + "&OperatorID=" + Config.OperatorID.ToString();

            return url;
        }

        #region 小程序开放平台、应用程序开放平台
        /// <summary>
        /// 接口提交数据处理，将复制给post方法处理
        /// </summary>
        /// <param name="act">接口方法名称</param>
        /// <param name="file">上传文件路径</param>
        public string MiniHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "", string ashx = "")
        {
            var token = SettingCacheManager.GetAPPKFAccessToken(true);
            if (token == null)
                return "";

            // The handler name is chosen per call: an empty or null ashx becomes "request.ashx",
            // while a value such as "pay.ashx" is kept.
            ashx = string.IsNullOrEmpty(ashx) ? "request.ashx" : ashx;

            var url = Config.APPKFHost + ashx + "?AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks + "&ACCESS_TOKEN=" + token?.token;

            return RequestCommon.HttpGetData(url, act, dicdata, file);
        }

        /// <summary>
        /// 接口提交数据处理，将复制给post方法处理
        /// </summary>
        public string MiniDownLoadSDK(string appid)
        {
            string url, html;
            var token = SettingCacheManager.GetAPPKFAccessToken(true);
            if (token == null)
            {
                return "";
            }
            // The action is fixed to LOAD_INFO in the query, and the appid is appended as given,
            // so no act or data is posted.
            url = Config.APPKFHost + "api/sdk_info/?AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks + "&ACCESS_TOKEN=" + token?.token + "&Act=LOAD_INFO&appid=" + appid;

            html = RequestCommon.HttpGetData(url, "", null);

            return html;
        }
        #endregion

        #region 金山办公平台
        /// <summary>
        /// 接口提交数据处理，将复制给post方法处理
        /// </summary>
        /// <param name="act">接口方法名称</param>
        public string BCPHttpRequest(string act, Dictionary<string, string> dicdata = null)
        {
            // BCP requests take no file argument, so HttpGetData is called with just url, act and
            // the dictionary.
            var token = SettingCacheManager.GetBCPAccessToken(true);
            if (token == null)
                return "";

            var url = Config.BCPHost + "request/?AccountID=" + Config.AccountID + "&now=" + DateTime.Now.Ticks + "&ACCESS_TOKEN=" + token?.token;

            return RequestCommon.HttpGetData(url, act, dicdata);
        }

        #endregion

        /// <summary>
        /// 显示调试窗口
        /// </summary>
        public void ShowDev()
        {
            // Opens the embedded browser's developer tools for inspecting the form's HTML UI.
            browser.ShowDevTools();
        }

        /// <summary>
        /// Standard dispose pattern: managed components are released only on an explicit dispose,
        /// while base cleanup runs in both cases.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }
    }

}
