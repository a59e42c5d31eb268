/*
 * Supplies the settings form with helpers that call the backend server over HTTP, one per service
 * area. Each builds a query URL from Config.ServerURL, an optional per-service host prefix, an
 * endpoint page, the account id and the current DateTime ticks. Most first ask SettingCacheManager
 * for a cached access token of the matching kind, and when none comes back they return an empty
 * string or null without sending anything. Otherwise the token goes into the query string, or into
 * headers for Http_Qy_Post. JSON payloads are flattened to a compact string under a single "data"
 * form key, and the send goes through RequestCommon.HttpGetData, RequestCommon.HttpGet or
 * AdvHttpHelper; none of these helpers calls another.
 */
using ChromeUI;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Channels;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.RecordServer;
using WCClient.Code.Models.ClientPush;
using WCClient.Code.ThreadManager;
using WCClient.Code.ThirdHttp;
using static System.Net.Mime.MediaTypeNames;

namespace WCClient.Forms
{
    /// <summary>
    /// Request helpers of the settings window; they return the raw response text, or an HttpResult,
    /// and leave all parsing to the caller.
    /// </summary>
    public class frmSetting : WinFormium
    {
        /// <summary>
        /// NoInlining stops the JIT from folding these helpers into their callers, so each keeps
        /// its own stack frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "")
        {
            // No token is fetched here, unlike WeChatProgramClientHttpRequest, which targets the
            // same text.ashx?action=weapp page under Config.MPHost and does add one. The Ticks
            // value changes between calls, so consecutive URLs differ in practice.
            string str = $"{Config.ServerURL}text.ashx?action=weapp&accountid={Config.AccountID}&time={DateTime.Now.Ticks}";
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            // A null obj still adds the "data" key, only with a null value; otherwise the JSON is
            // written compactly, e.g. {"a":1} with no spaces or line breaks.
            dictionary.Add("data", ((obj != null) ? obj.ToString(Formatting.None) : null));
            return RequestCommon.HttpGetData(str, act, dictionary, file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem token;
            Dictionary<string, string> dictionary;
            string str;
            string result;
            // A null token means the server is never contacted and the caller gets an empty
            // string, which it must tell apart from a real reply.
            token = SettingCacheManager.GetMPAccessToken(true);
            if (token == null)
            {
                result = "";
            }
            else
            {
                dictionary = new Dictionary<string, string>();
                dictionary.Add("data", ((obj != null) ? obj.ToString(Formatting.None) : null));
                // The token passes through ToolUtil.CheckTokenValid before it enters the query,
                // whereas the SMS, DY, mini, BCP and WXKF helpers put the raw token field in
                // directly.
                str = $"{Config.ServerURL}{Config.MPHost}text.ashx?action=weapp&accountid={Config.AccountID}&time={DateTime.Now.Ticks}&token={ToolUtil.CheckTokenValid(token)}";
                result = RequestCommon.HttpGetData(str, act, dictionary, file);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            TokenItem token;
            Dictionary<string, string> dictionary;
            string str;
            string result;
            // This helper depends on the token returned by GetWAccessToken rather than the one
            // used by the weapp helpers.
            token = SettingCacheManager.GetWAccessToken(true);
            if (token == null)
            {
                result = "";
            }
            else
            {
                dictionary = new Dictionary<string, string>();
                dictionary.Add("data", ((obj != null) ? obj.ToString(Formatting.None) : null));
                // The method argument becomes the action on corp.ashx, while act is handed to
                // RequestCommon separately; this helper sends through HttpGet rather than
                // HttpGetData.
                str = $"{Config.ServerURL}{Config.WeChatHost}corp.ashx?action={method}&accountid={Config.AccountID}&time={DateTime.Now.Ticks}&token={ToolUtil.CheckTokenValid(token)}";
                result = RequestCommon.HttpGet(str, act, dictionary, file);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatWbHttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem weiboAccessToken;
            Dictionary<string, string> dictionary;
            string str;
            string result;
            // Same token source as WeChat_Token_WbHttpRequest, but the URL has no extra host
            // prefix and no operator id.
            weiboAccessToken = SettingCacheManager.GetWeiboAccessToken(true);
            if (weiboAccessToken == null)
            {
                result = "";
            }
            else
            {
                dictionary = new Dictionary<string, string>
            {
                { "data", (obj != null) ? obj.ToString(Formatting.None) : null }
            };
                str = $"{Config.ServerURL}text.ashx?action=weibo&accountid={Config.AccountID}&time={DateTime.Now.Ticks}&token={ToolUtil.CheckTokenValid(weiboAccessToken)}";
                result = RequestCommon.HttpGetData(str, act, dictionary, file);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChat_Token_WbHttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem weiboAccessToken;
            Dictionary<string, string> dictionary;
            string str;
            string result;
            weiboAccessToken = SettingCacheManager.GetWeiboAccessToken(true);
            if (weiboAccessToken == null)
            {
                result = "";
            }
            else
            {
                dictionary = new Dictionary<string, string>
            {
                { "data", (obj != null) ? obj.ToString(Formatting.None) : null }
            };
                // Adds Config.WeiboHost and operatorid to the action=weibo URL and sends through
                // HttpGet instead of HttpGetData.
                str = $"{Config.ServerURL}{Config.WeiboHost}text.ashx?action=weibo&accountid={Config.AccountID}&operatorid={Config.OperatorID}&time={DateTime.Now.Ticks}&token={ToolUtil.CheckTokenValid(weiboAccessToken)}";
                result = RequestCommon.HttpGet(str, act, dictionary, file);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ClientSmsHttpRequest(string api, string act, Dictionary<string, string> dicdata, string uploadfile = "")
        {
            // Here the caller supplies the form fields directly as dicdata; no "data" wrapping
            // takes place.
            TokenItem sMSAccessToken = SettingCacheManager.GetSMSAccessToken(true);
            string result;
            if (sMSAccessToken == null)
            {
                result = "";
            }
            else
            {
                // api names the page after Config.SMSHost, so api "x.ashx" gives ServerURL +
                // SMSHost + "x.ashx?accountid=...&time=...&token=...".
                string url = $"{Config.ServerURL}{Config.SMSHost}{api}?accountid={Config.AccountID}&time={DateTime.Now.Ticks}&token={sMSAccessToken.token}";
                result = RequestCommon.HttpGet(url, act, dicdata, uploadfile);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ClientHttpRequest(string api, string act, Dictionary<string, string> dicdata)
        {
            // Concat turns AccountID and the tick count into text; for api "x" and account 5 the
            // URL ends in client.ashx?action=x&accountid=5&time=T. No token is involved.
            string url = string.Concat(new object[]
            {
            Config.ServerURL,
            "client.ashx?action=",
            api,
            "&accountid=",
            Config.AccountID,
            "&time=",
            DateTime.Now.Ticks
            });
            return RequestCommon.HttpGetData(url, act, dicdata, "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpResult Http_Qy_Post(string cmd, JObject data = null)
        {
            HttpResult result;
            // Unlike the string helpers, a missing token yields null here, so callers must
            // null-check the HttpResult.
            TokenItem qAccessToken = SettingCacheManager.GetQYAccessToken(true);
            if (qAccessToken == null)
            {
                result = null;
            }
            else
            {
                AdvHttpHelper advHttpHelper = new AdvHttpHelper();
                // cmd travels as the ndk query value, while the account, token and operator travel
                // as headers rather than in the URL. KeepAlive false asks for the connection to be
                // closed after the reply.
                HttpItem httpItem = new HttpItem
                {
                    URL = $"{Config.ServerURL}{Config.QYHost}client.ashx?action=qy_clientext&ndk={cmd}",
                    Method = "post",
                    PostDataType = PostDataType.String,
                    ContentType = "text/html; charset=utf-8",
                    ResultType = ResultType.String,
                    KeepAlive = false
                };
                // Header names accountid, token and opid are what the receiving page reads; the
                // token is passed through CheckTokenValid first.
                WebHeaderCollection webHeaderCollection = new WebHeaderCollection();
                webHeaderCollection.Add("accountid", Config.AccountID.ToString());
                webHeaderCollection.Add("token", ToolUtil.CheckTokenValid(qAccessToken));
                webHeaderCollection.Add("opid", Config.OperatorID.ToString());
                httpItem.Header = webHeaderCollection;
                HttpItem item = httpItem;
                // Without data no PostDataString is assigned, and the post goes out with whatever
                // body the HttpItem holds by default.
                bool flag = data != null;
                if (flag)
                {
                    item.PostDataString = data.ToString(Formatting.None);
                }
                result = advHttpHelper.GetHtml(item);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string QyHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dictionary;
            dictionary = new Dictionary<string, string>();
            dictionary.Add("data", ((obj != null) ? obj.ToString(Formatting.None) : null));
            // DnsDispatcher.aspx under Config.QYHost is called with no token and sent through
            // HttpGet.
            string text = $"{Config.ServerURL}{Config.QYHost}DnsDispatcher.aspx?accountid={Config.AccountID}&time={DateTime.Now.Ticks}";
            return RequestCommon.HttpGet(text, act, dictionary, file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string NetVerify(string host)
        {
            // host is the whole path appended to ServerURL, and act is fixed to "act=netverify"
            // with no form data.
            string url = $"{Config.ServerURL}{host}?accountid={Config.AccountID}&time={DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, "act=netverify", null, "");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DoYinHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "")
        {
            // A null token returns an empty string; dicdata and file are forwarded unchanged, so a
            // null dicdata reaches HttpGetData as null.
            TokenItem dYAccessToken = SettingCacheManager.GetDYAccessToken(true);
            string result;
            if (dYAccessToken == null)
            {
                result = "";
            }
            else
            {
                string url = $"{Config.ServerURL}{Config.DYHost}text.ashx?accountid={Config.AccountID}&time={DateTime.Now.Ticks}&token={dYAccessToken.token}";
                result = RequestCommon.HttpGetData(url, act, dicdata, file);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetOAuthUrl()
        {
            TokenItem dYAccessToken;
            string text;
            string result;
            dYAccessToken = SettingCacheManager.GetDYAccessToken(true);
            if (dYAccessToken == null)
            {
                result = null;
            }
            else
            {
                // Only builds the URL and never sends it. It has no time parameter, so the same
                // config and token always give the same string. The path starts with
                // "/openapi.ashx" directly after DYHost. A missing token gives null rather than an
                // empty string.
                text = $"{Config.ServerURL}{Config.DYHost}/openapi.ashx?action=callback&accountid={Config.AccountID}&token={ToolUtil.CheckTokenValid(dYAccessToken)}&operatorid={Config.OperatorID}";
                result = text;
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiniHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "", string ashx = "")
        {
            TokenItem aPPKFAccessToken = SettingCacheManager.GetAPPKFAccessToken(true);
            string result;
            if (aPPKFAccessToken == null)
            {
                result = "";
            }
            else
            {
                // A null or empty ashx falls back to "zizhucaidan.aspx"; ashx "a.aspx" is used as
                // given, producing ServerURL + APPKFHost + "a.aspx?accountid=...".
                ashx = (string.IsNullOrEmpty(ashx) ? "zizhucaidan.aspx" : ashx);
                string url = $"{Config.ServerURL}{Config.APPKFHost}{ashx}?accountid={Config.AccountID}&time={DateTime.Now.Ticks}&token={aPPKFAccessToken.token}";
                result = RequestCommon.HttpGetData(url, act, dicdata, file);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiniDownLoadSDK(string appid)
        {
            TokenItem aPPKFAccessToken;
            string str;
            aPPKFAccessToken = SettingCacheManager.GetAPPKFAccessToken(true);
            string result;
            if (aPPKFAccessToken == null)
            {
                result = "";
            }
            else
            {
                // appid is appended exactly as passed, and the request goes out with an empty act
                // and no form data.
                str = $"{Config.ServerURL}{Config.APPKFHost}Downloadsdk.aspx?accountid={Config.AccountID}&time={DateTime.Now.Ticks}&token={ToolUtil.CheckTokenValid(aPPKFAccessToken)}&appid={appid}";
                result = RequestCommon.HttpGetData(str, "", null, "");
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string BCPHttpRequest(string act, Dictionary<string, string> dicdata = null)
        {
            TokenItem bCPAccessToken = SettingCacheManager.GetBCPAccessToken(true);
            string result;
            if (bCPAccessToken == null)
            {
                result = "";
            }
            else
            {
                // Same layout as DoYinHttpRequest but under Config.BCPHost, with the raw token
                // field and no upload file.
                string url = string.Concat(new object[]
                {
                Config.ServerURL,
                Config.BCPHost,
                "text.ashx?accountid=",
                Config.AccountID,
                "&time=",
                DateTime.Now.Ticks,
                "&token=",
                bCPAccessToken.token
                });
                result = RequestCommon.HttpGetData(url, act, dicdata, "");
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WXKFHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "")
        {
            TokenItem wXKFAccessToken = SettingCacheManager.GetWXKFAccessToken(true);
            string result;
            if (wXKFAccessToken == null)
            {
                result = "";
            }
            else
            {
                // Under Config.WXKFHost with the raw token field; dicdata and file are forwarded
                // unchanged.
                string url = $"{Config.ServerURL}{Config.WXKFHost}text.ashx?accountid={Config.AccountID}&time={DateTime.Now.Ticks}&token={wXKFAccessToken.token}";
                result = RequestCommon.HttpGetData(url, act, dicdata, file);
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowDev()
        {
            // Opens the Chromium developer tools for the form's Browser; the null argument is
            // forwarded to ShowDevTools.
            Browser.ShowDevTools(null);
        }
    }
}
