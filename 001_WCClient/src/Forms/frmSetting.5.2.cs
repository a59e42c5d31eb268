/*
 * Sends requests from the client to several backend handlers (WeChat, mini program, Weibo, SMS,
 * enterprise, Douyin, authorization and WeChat customer service) and returns what comes back. Most
 * methods first ask SettingCacheManager for the access token of their service. They then build a
 * URL from a configured host, a handler path, Config.AccountID, a ctime tick value and that token.
 * They pass it to RequestCommon.HttpGetData or RequestCommon.HttpGet together with an action name
 * and a form-data dictionary. A JObject payload is serialized as compact JSON into a single "data"
 * entry. When no token is available, a method skips the request and returns an empty string, or
 * null in two cases.
 */
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Microsoft.DirectX.DirectSound;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO.Compression;
using System.Text;
using System.Web;
using System.Windows.Forms;
using ThoughtWorks.QRCode.Codec;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.SqlHelper;
using WCClient.Resources;
using System.Runtime.CompilerServices;
using System.Management;
using System.Xml;

namespace WCClient.Forms
{
    /// <summary>
    /// The form derives from WinFormium. The members shown here share no fields; they read only the
    /// static Config values and the token cache.
    /// </summary>
    public class frmSetting : WinFormium
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> data;
            data = new Dictionary<string, string>();
            // A null obj leaves the "data" entry with a null value rather than omitting it, so the
            // request still carries the key.
            data.Add("data", obj?.ToString(Newtonsoft.Json.Formatting.None));
            // The handler path is appended to ServerURL with no separator, so ServerURL needs a
            // trailing slash here. ctime is DateTime.Now.Ticks, so two calls made moments apart
            // produce different query strings. This request carries no token.
            string url = Config.ServerURL + "WeChat/WeChatProgram.ashx?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks;
            string result = RequestCommon.HttpGetData(url, act, data, file);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> data;
            string result = "";
            // If the mini program token cannot be obtained, the method sends nothing and returns
            // "", so callers cannot tell this apart from an empty server reply.
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            if (token != null)
            {
                data = new Dictionary<string, string>();
                data.Add("data", obj?.ToString(Newtonsoft.Json.Formatting.None));
                // Unlike WeChatProgramHttpRequest, this variant targets MPHost and puts the token
                // in the query string.
                string url = Config.MPHost + "/WeChat/WeChatProgram.ashx?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token;
                result = RequestCommon.HttpGetData(url, act, data, file);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            Dictionary<string, string> data;
            string result = "";
            TokenItem token = SettingCacheManager.GetWAccessToken(true);
            if (token != null)
            {
                data = new Dictionary<string, string>();
                data.Add("data", obj?.ToString(Newtonsoft.Json.Formatting.None));
                // The method argument becomes the acttype query parameter, while act is passed
                // separately to RequestCommon.HttpGet.
                string url = Config.WeChatHost + "/WeChat/WeChatKf.ashx" + "?acttype=" + method + "&accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token;
                result = RequestCommon.HttpGet(url, act, data, file);
            }
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatWbHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> data;
            string result = "";
            // This uses the Weibo token and posts to the Weibo handler under ServerURL.
            TokenItem token = SettingCacheManager.GetWeiboAccessToken(true);
            if (token != null)
            {
                data = new Dictionary<string, string>();
                data.Add("data", obj?.ToString(Newtonsoft.Json.Formatting.None));
                string url = Config.ServerURL + "/weibo/WeiboHandler.ashx" + "?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token;
                result = RequestCommon.HttpGetData(url, act, data, file);
            }
            return result;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChat_Token_WbHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> data;
            string result = "";
            // This also uses the Weibo token, but the request goes to the WeChat handler on
            // WeiboHost and additionally carries Config.OperatorID.
            TokenItem token = SettingCacheManager.GetWeiboAccessToken(true);
            if (token != null)
            {
                data = new Dictionary<string, string>();
                data.Add("data", obj?.ToString(Newtonsoft.Json.Formatting.None));
                string url = Config.WeiboHost + "/WeChat/WeChatHandler.ashx" + "?accid=" + Config.AccountID + "&operatorid=" + Config.OperatorID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token;
                result = RequestCommon.HttpGet(url, act, data, file);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ClientSmsHttpRequest(string api, string act, Dictionary<string, string> dicdata, string uploadfile = "")
        {
            TokenItem token = SettingCacheManager.GetSMSAccessToken(true);
            // With no SMS token, the method returns "" before any URL is built.
            if (token == null) return "";
            // api names the handler file under the SMS/ path; for example, api "X.ashx" yields
            // SMSHost + "SMS/X.ashx?accid=...".
            string url = Config.SMSHost + "SMS/" + api + "?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token;
            return RequestCommon.HttpGet(url, act, dicdata, uploadfile);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ClientHttpRequest(string api, string act, Dictionary<string, string> dicdata)
        {
            // No token is involved; dicdata goes to HttpGetData unchanged, so callers build the
            // form fields themselves.
            string url = Config.ServerURL + "AppHandlers/" + api + "?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dicdata);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpResult Http_Qy_Post(string cmd, JObject data = null)
        {
            TokenItem token;
            // The do/while(false) runs exactly once; it only gives the token check a block. A
            // missing token returns null, so callers must test for null and not for an empty
            // string.
            do
            {
                token = SettingCacheManager.GetQYAccessToken(true);
                if (token == null)
                    return null;
            } while (false);
            AdvHttpHelper http = new AdvHttpHelper();
            // Account, token and operator travel as headers instead of query parameters, and cmd
            // is sent as the op query value. Cookies are disabled and redirects do not carry
            // cookies.
            HttpItem item = new HttpItem()
            {
                URL = Config.QYHost + "/QiYe/QyHandler.ashx?op=" + cmd,
                ContentType = "application/json;charset=UTF-8",
                Method = "POST",
                PostDataType = PostDataType.String,
                PostdataByte = Encoding.UTF8.GetBytes(""),
                ResultType = ResultType.String,
                AutoRedirectCookie = false,
                UseCookie = false,
                Header = new System.Net.WebHeaderCollection()
                {
                    {"Accid", Config.AccountID.ToString()},
                    {"Token", token.token},
                    {"operatorid", Config.OperatorID.ToString()}
                }
            };
            // Postdata is set only when data is given; otherwise the item keeps the empty UTF-8
            // byte array assigned above.
            if (data != null)
            {
                item.Postdata = data.ToString(Newtonsoft.Json.Formatting.None);
            }
            // The raw HttpResult is returned, so status and body checks are left to the caller.
            HttpResult result = http.GetHtml(item);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string QyHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> data;
            data = new Dictionary<string, string>();
            data.Add("data", obj?.ToString(Newtonsoft.Json.Formatting.None));
            // This goes to the same enterprise handler as Http_Qy_Post, but sends no token and
            // uses the form-data path through HttpGet.
            string url = Config.QYHost + "/QiYe/QyHandler.ashx?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks;
            string result = RequestCommon.HttpGet(url, act, data, file);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string NetVerify(string host)
        {
            // host is used as the complete base URL. The call sends the fixed action "verifyurl"
            // with no form data, which makes it a reachability check for any handler address.
            string url = host + "?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "verifyurl", null);
        }
        #region 抖音
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DoYinHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "")
        {
            TokenItem token = SettingCacheManager.GetDYAccessToken(true);
            // A missing Douyin token returns "" and no request is made.
            if (token == null) return "";
            string url = Config.DYHost + "/douyin/DouYinHandler.ashx?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token;
            return RequestCommon.HttpGetData(url, act, dicdata, file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetOAuthUrl()
        {
            TokenItem token;
            string url;
            do
            {
                token = SettingCacheManager.GetDYAccessToken(true);
                if (token == null)
                    return null;
            } while (false);
            // Only a URL string is built and returned; nothing is requested here. Unlike the other
            // URLs, it has no ctime value but does include operatorid.
            url = Config.DYHost + "/TiktokMP/TiktokMPHandler.ashx?op=GetOAuthUrl&accid=" + Config.AccountID.ToString()
                    + "&token=" + token.token + "&operatorid=" + Config.OperatorID.ToString();
            return url;
        }

        /// <summary>
        /// 小程序 客户端 请求URL
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiniHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "", string ashx = "")
        {
            TokenItem token = SettingCacheManager.GetAPPKFAccessToken(true);
            if (token == null) return "";
            // An empty or null ashx falls back to the default mini program handler, so callers
            // only pass ashx to reach a different handler on APPKFHost.
            ashx = string.IsNullOrEmpty(ashx) ? "/MiniProgram/MiniProgramHandler.ashx" : ashx;
            string url = Config.APPKFHost + ashx + "?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token;
            return RequestCommon.HttpGetData(url, act, dicdata, file);
        }

        /// <summary>
        /// 小程序 下载 SDK 包
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiniDownLoadSDK(string appid)
        {
            TokenItem token;
            string result = "";
            string url;
            do
            {
                token = SettingCacheManager.GetAPPKFAccessToken(true);
                if (token == null)
                    break;
                // APPID is appended as an extra query parameter, and the request below sends an
                // empty action with no form data.
                url = Config.APPKFHost + "/MiniProgram/GameMPHandler.ashx?" + "accid="+ Config.AccountID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token + "&APPID="+ appid;
                result = RequestCommon.HttpGetData(url, "", null);
            } while (false);
            return result;
        }
        #endregion
        #region 授权
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string BCPHttpRequest(string act, Dictionary<string, string> dicdata = null)
        {
            TokenItem token = SettingCacheManager.GetBCPAccessToken(true);
            // The authorization handler receives dicdata as given. As in the other token-based
            // calls, a missing token yields "".
            if (token == null) return "";
            string url = Config.BCPHost + "/AuthoT/AuthorizeHandler.ashx?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token;
            return RequestCommon.HttpGetData(url, act, dicdata);
        }
        #endregion
        #region 微信客服
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WXKFHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "")
        {
            TokenItem token = SettingCacheManager.GetWXKFAccessToken(true);
            // The WeChat customer service call follows the same token, URL and form-data pattern
            // as DoYinHttpRequest, only against WXKFHost.
            if (token == null) return "";
            string url = Config.WXKFHost + "/weixinkf/WeiXinKfHandler.ashx?accid=" + Config.AccountID + "&ctime=" + DateTime.Now.Ticks + "&token=" + token.token;
            return RequestCommon.HttpGetData(url, act, dicdata, file);
        }
        #endregion
        #region Developer Functions
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowDev()
        {
            // This calls ShowDevTools on the form's Browser. It makes no request and uses no
            // token.
            Browser.ShowDevTools();
        }
        #endregion
    }
}
