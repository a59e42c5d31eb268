/*
 * Public helpers on the settings form that send requests to the program's back-end services: the
 * mini-program, official WeChat, Weibo, SMS, local server, enterprise WeChat, Douyin, app
 * customer-service, skin and WeChat customer-service hosts. Most helpers follow one path. They
 * fetch a cached access token from SettingCacheManager, passing true so an expired token is
 * fetched again, and return an empty string when none is available. They then build a URL from a
 * Config host, AccountID, a DateTime.Now.Ticks cache-buster and the token, and hand the action
 * name and form fields to RequestCommon. JObject payloads travel as one compact JSON string in the
 * "p" field. The methods keep no instance state and read only static Config values.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ICSharpCode.SharpZipLib.Zip;
using WCClient.Net;
using System.Threading;
using WCClient.Code.Models;
using Chromium;
using WCClient.Code;
using WCClient.Code.Payment;
using WCClient.Code.SystemDesktop;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Principal;
using Net.HtmlUI;
using WCClient.Code.Common;
using WCClient.Host.Protocol.Packet;

namespace WCClient.Forms
{
    /// <summary>
    /// The form derives from WinFormium, and ShowDev at the end relies on that base class for
    /// ShowDevTools.
    /// </summary>
    public class frmSetting : WinFormium
    {
        #region 微信小程序
        /// <summary>
        /// Needs no token. The server action is fixed in the query as wechatprogramhandler, while
        /// act is passed to HttpGetData separately. Ticks changes on every call, so no two URLs are
        /// identical and cached responses are not reused.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "")
        {
            string url = Config.ServerURL + "/posthandler?action=wechatprogramhandler&accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            Dictionary<string, string> dicdata = new Dictionary<string, string>();
            // When obj is null the "p" key is still added with a null value rather than left out.
            // Otherwise the server receives JSON text, not individual form fields.
            dicdata.Add("p", obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)); //注意，传字符串
            var result = RequestCommon.HttpGetData(url, act, dicdata, file);
            return result;
        }

        /// <summary>
        /// 小程序请求
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // A null token ends the call with "". Callers must treat an empty string as possibly
            // meaning "no token", not only an empty reply.
            var accesstoken = SettingCacheManager.GetMPAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            Dictionary<string, string> dicdata = new Dictionary<string, string>();
            dicdata.Add("p", obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)); //注意，传字符串
            // Same shape as WeChatProgramHttpRequest, but it targets MPHost with the
            // wechatclienthandler action and carries the mini-program token in the query string.
            var weburl = Config.MPHost + "/posthandler?action=wechatclienthandler&accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token;
            var result = RequestCommon.HttpGetData(weburl, act, dicdata, file);
            return result;
        }
        #endregion

        #region 微信官方服务
        /// <summary>
        /// The method argument becomes the path segment. For example, method "kf/send" yields
        /// WeChatHost + "/kf/send?accountid=...&amp;token=...". It sends through
        /// RequestCommon.HttpGet, not HttpGetData.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            var accesstoken = SettingCacheManager.GetWAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            Dictionary<string, string> dicdata = new Dictionary<string, string>();
            dicdata.Add("p", obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)); //注意，传字符串
            var weburl = Config.WeChatHost + "/" + method + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token;
            var result = RequestCommon.HttpGet(weburl, act, dicdata, file);
            return result;
        }
        #endregion

        #region 微信微博代理请求
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatWbHttpRequest(string act, JObject obj, string file = "")
        {
            var accesstoken = SettingCacheManager.GetWeiboAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            Dictionary<string, string> dicdata = new Dictionary<string, string>();
            dicdata.Add("p", obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)); //注意，传字符串
            // Uses the Weibo token but goes to the local ServerURL with the wechatwbhandler
            // action. WeChat_Token_WbHttpRequest below calls WeiboHost directly with the same
            // token.
            var url = Config.ServerURL + "/posthandler?action=wechatwbhandler&accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token;
            var result = RequestCommon.HttpGetData(url, act, dicdata, file);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChat_Token_WbHttpRequest(string act, JObject obj, string file = "")
        {
            var accesstoken = SettingCacheManager.GetWeiboAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            Dictionary<string, string> dicdata = new Dictionary<string, string>();
            dicdata.Add("p", obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)); //注意，传字符串
            // Unlike the other token helpers, this URL also carries Config.OperatorID. It is sent
            // with HttpGet.
            var weburl = Config.WeiboHost + "/posthandler?accountid=" + Config.AccountID + "&operatorid=" + Config.OperatorID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token;
            var result = RequestCommon.HttpGet(weburl, act, dicdata, file);
            return result;
        }
        #endregion

        #region 短信代理请求
        /// <summary>
        /// The caller supplies the form fields directly, so nothing is wrapped in "p". The api
        /// argument selects the path under SMSHost.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ClientSmsHttpRequest(string api, string act, Dictionary<string, string> dicdata, string uploadfile = "")
        {
            var accesstoken = SettingCacheManager.GetSMSAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            string url = Config.SMSHost + "/" + api + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token;
            return RequestCommon.HttpGet(url, act, dicdata, uploadfile);
        }
        #endregion

        #region 本地Api请求
        /// <summary>
        /// Needs no token and takes no upload file. The api argument is the path segment under
        /// ServerURL.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ClientHttpRequest(string api, string act, Dictionary<string, string> dicdata)
        {
            string url = Config.ServerURL + "/" + api + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dicdata);
        }
        #endregion

        #region 企业微信服务器请求
        /// <summary>
        /// Returns null when no enterprise token is available, otherwise the AdvHttpHelper result.
        /// The token travels in an Authorization header rather than the query, alongside Tenant and
        /// Operator headers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpResult Http_Qy_Post(string cmd, JObject data = null)
        {
            var accesstoken = WCClient.Code.SettingCacheManager.GetQYAccessToken(true);
            HttpResult result = null;

            if (accesstoken != null)
            {
                // The body defaults to the string "1", so a POST without data still sends a
                // non-empty body. Both timeouts are 10000 ms, which is 10 seconds.
                HttpItem item = new HttpItem()
                {
                    URL = Config.QYHost + $"/xywebapi.ashx?action={cmd}",
                    Method = "Post",
                    PostDataType = PostDataType.String,
                    ContentType = "*/*",
                    Postdata = "1",
                    UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; SV1; .NET CLR 1.1.4322)",
                    ResultType = ResultType.String,
                    KeepAlive = false,
                    Timeout = 10000,
                    ReadWriteTimeout = 10000
                };
                System.Net.WebHeaderCollection whc = new System.Net.WebHeaderCollection();
                whc.Add("Tenant", Config.AccountID.ToString());
                whc.Add("Authorization", accesstoken.token);
                whc.Add("Operator", Config.OperatorID.ToString());
                item.Header = whc;
                if (data != null)
                {
                    // When data is given, its compact JSON replaces the "1" placeholder body.
                    item.Postdata = JsonConvert.SerializeObject(data, Formatting.None);
                }
                AdvHttpHelper http = new AdvHttpHelper();
                result = http.HttpRequest(item);
            }
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string QyHttpRequest(string act, JObject obj, string file = "")
        {
            // Needs no token and uses a fixed handler path under QYHost. The JObject is wrapped in
            // "p" as in the other helpers.
            var url = Config.QYHost + "/ZentanorWebAPI.ashx?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            Dictionary<string, string> dicdata = new Dictionary<string, string>();
            dicdata.Add("p", obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)); //注意，传字符串
            var result = RequestCommon.HttpGet(url, act, dicdata, file);
            return result;
        }

        /// <summary>
        /// 网络连接检测
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string NetVerify(string host)
        {
            // The caller chooses the host, so any service base can be probed. It sends the
            // networkverify action with no fields and returns the raw response text.
            var url = host + "/posthandler?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "networkverify", null);
        }
        #endregion

        #region 抖音公众号
        /// <summary>
        /// 抖音请求
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DoYinHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "")
        {
            // dicdata may be null and is passed to HttpGetData unchanged.
            var accesstoken = SettingCacheManager.GetDYAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            var weburl = Config.DYHost + "/posthandler?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token;
            var result = RequestCommon.HttpGetData(weburl, act, dicdata, file);
            return result;
        }

        /// <summary>
        /// Builds a URL only and makes no request. It returns null, not "", when no Douyin token is
        /// available.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetOAuthUrl()
        {
            var doynaccesstoken = SettingCacheManager.GetDYAccessToken(true); //检查token是否已过期，如已过期则重新取一次。

            string url = null;
            if (doynaccesstoken != null)
            {
                // The token and operator id are embedded in the returned URL, so whoever opens it
                // is authenticated by the query string.
                url = Config.DYHost + "/oauth.ashx?accountid=" + Config.AccountID + "&token=" + doynaccesstoken.token + "&operatorid=" + Config.OperatorID;
            }
            return url;
        }
        #endregion

        #region 小程序
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiniHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "", string ashx = "")
        {
            var accesstoken = SettingCacheManager.GetAPPKFAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            // An empty or null ashx falls back to "posthandler". For example, ashx "upload" yields
            // APPKFHost + "/upload?accountid=...".
            ashx = string.IsNullOrEmpty(ashx) ? "posthandler" : ashx;
            var weburl = Config.APPKFHost + "/" + ashx + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token;
            var result = RequestCommon.HttpGetData(weburl, act, dicdata, file);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiniDownLoadSDK(string appid)
        {
            var accesstoken = SettingCacheManager.GetAPPKFAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            // Every parameter, including the handler type and appid, is carried in the query
            // string. act is empty and no form fields are sent.
            var weburl = Config.APPKFHost + "/posthandler?action=miniwebhandler&accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token + "&miniwebtype=minidownload&appid=" + appid;
            var result = RequestCommon.HttpGetData(weburl, "", null);
            return result;
        }

        #endregion

        #region 百川皮肤
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string BCPHttpRequest(string act, Dictionary<string, string> dicdata = null)
        {
            // Takes no upload file, so HttpGetData is called with only URL, action and fields.
            var accesstoken = SettingCacheManager.GetBCPAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            var weburl = Config.BCPHost + "/posthandler?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token;
            var result = RequestCommon.HttpGetData(weburl, act, dicdata);
            return result;
        }
        #endregion

        #region 微商相册
        /// <summary>
        /// 微信客服序请求
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WXKFHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "")
        {
            // Same token-then-posthandler path as the other helpers, using the WXKF token and
            // host.
            var accesstoken = SettingCacheManager.GetWXKFAccessToken(true); //检查token是否已过期，如已过期则重新取一次。
            if (accesstoken == null)
            {
                return "";
            }
            var weburl = Config.WXKFHost + "/posthandler?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&token=" + accesstoken.token;
            var result = RequestCommon.HttpGetData(weburl, act, dicdata, file);
            return result;
        }
        #endregion

        /// <summary>
        /// Exposes the WinFormium base method ShowDevTools through a public call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowDev()
        {
            ShowDevTools();
        }
    }
}
