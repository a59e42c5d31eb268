/*
 * Builds request URLs for several remote services and sends them through RequestCommon, with one
 * method per service on this form. Most methods first take an access token from
 * SettingCacheManager, then join pieces from CacheKeyBuilder.Build, a host from Config, the
 * account id, the current tick count and the token into one URL, and pass it with an action name,
 * a form dictionary and an optional file to HttpGetData or HttpGet. ClientHttpRequest,
 * QyHttpRequest and NetVerify look up no token. Http_Qy_Post is the exception: it posts JSON
 * through AdvHttpHelper and carries the account, token and operator in headers. Dispose releases
 * the designer components before the base form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Media;
using System.Net;
using System.Runtime.Remoting;
using System.Net.NetworkInformation;
using System.IO.Compression;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Remote.Event;

using Net.HtmlUI;
using Newtonsoft.Json.Linq;

using System.Management;
using Object = System.Object;
using System.Linq.Expressions;

using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Models;
using System.Runtime.CompilerServices;
using WCClient.Code.Common;
using Helpers;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {

        #region WECHAT 请求访问

        /// <summary>
        /// 公众平台访问
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem token = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            // With no token nothing is sent and the empty string is returned, so callers must
            // treat an empty result as a request that was never made.
            if (token == null)
            {
                return "";
            }
            var dicdata = new Dictionary<string, string>()
            {
            };
            // The JSON object goes in as one compact string under key 10390; a null obj stores a
            // null value under that key instead of leaving the key out.
            dicdata.Add(CacheKeyBuilder.Build(10390), (obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)));
            // The URL is built in a fixed order: key 10492, MPHost, key 10588, AccountID, key
            // 10480, current ticks, key 10666, token. Because of the tick count the URL differs
            // between calls unless two calls fall in the same tick.
            string apiurl = CacheKeyBuilder.Build(10492) +
                            WCClient.Code.Config.MPHost +
                            CacheKeyBuilder.Build(10588) +
                            WCClient.Code.Config.AccountID +
                            CacheKeyBuilder.Build(10480) +
                            DateTime.Now.Ticks +
                            CacheKeyBuilder.Build(10666) +
                            token.token;
            return WCClient.Code.RequestCommon.HttpGetData(apiurl, act, dicdata, file);
        }

        /// <summary>
        /// 微信客服接口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            // Uses the W token, not the MP token used above, so the two methods can fail
            // independently.
            TokenItem token = WCClient.Code.SettingCacheManager.GetWAccessToken(true);
            if (token == null)
            {
                return "";
            }
            var dicdata = new Dictionary<string, string>()
            {
            };
            dicdata.Add(CacheKeyBuilder.Build(10390), (obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)));
            // The caller's method is placed between keys 11016 and 11044; for method "send" the
            // URL reads key 10492 + WeChatHost + key 11016 + "send" + key 11044 + AccountID + key
            // 10480 + ticks + key 10666 + token.
            var apiurl = CacheKeyBuilder.Build(10492) +
                         WCClient.Code.Config.WeChatHost +
                         CacheKeyBuilder.Build(11016) +
                         method +
                         CacheKeyBuilder.Build(11044) +
                         WCClient.Code.Config.AccountID +
                         CacheKeyBuilder.Build(10480) +
                         DateTime.Now.Ticks +
                         CacheKeyBuilder.Build(10666) +
                         token.token;
            // Unlike WeChatProgramClientHttpRequest, this one sends through HttpGet rather than
            // HttpGetData.
            return WCClient.Code.RequestCommon.HttpGet(apiurl, act, dicdata, file);
        }


        #endregion

        #region 微博访问

        /// <summary>
        /// 微博接口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatWbHttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem token = WCClient.Code.SettingCacheManager.GetWeiboAccessToken(true);
            if (token == null)
            {
                return "";
            }
            var dicdata = new Dictionary<string, string>()
            {
            };
            dicdata.Add(CacheKeyBuilder.Build(10390), (obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)));
            // Starts from Config.ServerURL as given, with no key 10492 prefix and no separate
            // host, then adds key 43198 and the usual account, tick and token segments.
            var apiurl = WCClient.Code.Config.ServerURL +
                         CacheKeyBuilder.Build(43198) +
                         WCClient.Code.Config.AccountID +
                         CacheKeyBuilder.Build(10480) +
                         DateTime.Now.Ticks +
                         CacheKeyBuilder.Build(10666) +
                         token.token;
            return WCClient.Code.RequestCommon.HttpGetData(apiurl, act, dicdata, file);
        }

        /// <summary>
        /// 获取微博授权令牌的接口请求字符串
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChat_Token_WbHttpRequest(string act, JObject obj, string file = "")
        {
            // Uses the same Weibo token as WeChatWbHttpRequest but sends to WeiboHost instead of
            // ServerURL.
            TokenItem token = WCClient.Code.SettingCacheManager.GetWeiboAccessToken(true);
            if (token == null)
            {
                return "";
            }
            var dicdata = new Dictionary<string, string>()
            {
            };
            dicdata.Add(CacheKeyBuilder.Build(10390), (obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)));
            // Adds OperatorID after key 17544, between the account id and the tick count; the
            // other token requests here put no operator in the URL.
            var apiurl = CacheKeyBuilder.Build(10492) +
                         WCClient.Code.Config.WeiboHost +
                         CacheKeyBuilder.Build(35574) +
                         WCClient.Code.Config.AccountID +
                         CacheKeyBuilder.Build(17544) +
                         WCClient.Code.Config.OperatorID +
                         CacheKeyBuilder.Build(10480) +
                         DateTime.Now.Ticks +
                         CacheKeyBuilder.Build(10666) +
                         token.token;
            return WCClient.Code.RequestCommon.HttpGet(apiurl, act, dicdata, file);
        }

        /// <summary>
        /// 客户端短信接口
        /// </summary>
        /// <param name="act"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ClientSmsHttpRequest(string api, string act, Dictionary<string, string> dicdata, string uploadfile="")
        {
            // The SMS token is held in a var, and only its token field is used below.
            var token = WCClient.Code.SettingCacheManager.GetSMSAccessToken(true);
            if (token == null)
            {
                return "";
            }
            
            // The api segment sits between keys 11016 and 11044, the same layout as
            // WeChatKfHttpRequest but on SMSHost.
            var apiurl = CacheKeyBuilder.Build(10492) +
                         WCClient.Code.Config.SMSHost +
                         CacheKeyBuilder.Build(11016) +
                         api +
                         CacheKeyBuilder.Build(11044) +
                         WCClient.Code.Config.AccountID +
                         CacheKeyBuilder.Build(10480) +
                         DateTime.Now.Ticks +
                         CacheKeyBuilder.Build(10666) +
                         token.token;
            // dicdata is passed through unchanged; no key 10390 JSON entry is added here, so the
            // caller supplies every form field.
            return WCClient.Code.RequestCommon.HttpGet(apiurl, act, dicdata, uploadfile);
        }
        /// <summary>
        /// 客户端接口
        /// </summary>
        /// <param name="act"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ClientHttpRequest(string api, string act, Dictionary<string, string> dicdata)
        {            
            // No token is looked up and no key 10666 token segment is appended, so this request
            // depends only on ServerURL, the api name, the account id and the ticks.
            var apiurl = WCClient.Code.Config.ServerURL +
                         CacheKeyBuilder.Build(43272) +
                         api +
                         CacheKeyBuilder.Build(11044) +
                         WCClient.Code.Config.AccountID +
                         CacheKeyBuilder.Build(10480) +
                         DateTime.Now.Ticks;
            return WCClient.Code.RequestCommon.HttpGetData(apiurl, act, dicdata);
        }

        #endregion

        #region QY1.0 方法规范
        /// <summary>
        /// WECHAT QY1.0 HTTP请求
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HttpResult Http_Qy_Post(string cmd, JObject data = null)
        {
            // Returns null rather than an empty string when there is no token, so callers must
            // null-check the HttpResult.
            TokenItem token = WCClient.Code.SettingCacheManager.GetQYAccessToken(true);
            if (token == null)
            {
                return null;
            }
            AdvHttpHelper client = new AdvHttpHelper();
            // The URL is only key 10492, QYHost, key 34958 and cmd; account, token and operator
            // travel in headers instead of the query.
            HttpItem item = new HttpItem { URL = CacheKeyBuilder.Build(10492) +
                                                 WCClient.Code.Config.QYHost +
                                                 CacheKeyBuilder.Build(34958) +
                                                 cmd };
            // Content type, accept and method all come from CacheKeyBuilder keys, and the response
            // is kept as a string with its case unchanged.
            item.ContentType = CacheKeyBuilder.Build(34972);
            item.PostDataType = PostDataType.String;
            item.Accept = CacheKeyBuilder.Build(34984);
            item.Method = CacheKeyBuilder.Build(28752);
            item.ResultType = ResultType.String;
            item.IsToLower = false;
            item.Postdata = "";
            item.HtmlEncoding = "";
            //请求头参数
            item.Header = new System.Net.WebHeaderCollection()
                    {
                        {  CacheKeyBuilder.Build(34994) , WCClient.Code.Config.AccountID.ToString() },
                        {  CacheKeyBuilder.Build(26510) , token.token},
                        {  CacheKeyBuilder.Build(35016) , WCClient.Code.Config.OperatorID.ToString() }
                    };
            // With no data the body stays the empty string set above; otherwise it is the compact
            // JSON of data.
            if (data != null)
            {
                item.Postdata = JsonConvert.SerializeObject(data, Formatting.None);
            }
            // The HttpResult from GetHtml is returned as is, with no status check here.
            HttpResult result = client.GetHtml(item);
            return result;
        }

        #endregion

        #region 企业2.0 方法

        /// <summary>
        /// 企业号2.0接口
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string QyHttpRequest(string act, JObject obj, string file="")
        {
            // No token is looked up, and the URL ends at the tick count with no token segment.
            Dictionary<string, string> dicdata = null;
            var apiurl = "";
            if (dicdata == null)
            {
                dicdata = new Dictionary<string, string>();
            }
            // As in the other JObject methods, a null obj becomes a null value under key 10390.
            dicdata.Add(CacheKeyBuilder.Build(10390), (obj == null ? null : JsonConvert.SerializeObject(obj, Formatting.None)));
            // Layout is key 10492, QYHost, key 35040, AccountID, key 10480, ticks.
            apiurl = CacheKeyBuilder.Build(10492) +
                     WCClient.Code.Config.QYHost +
                     CacheKeyBuilder.Build(35040) +
                     WCClient.Code.Config.AccountID +
                     CacheKeyBuilder.Build(10480) +
                     DateTime.Now.Ticks;
            return WCClient.Code.RequestCommon.HttpGet(apiurl, act, dicdata, file);
        }


        /// <summary>
        /// 检查服务器网路得通讯性
        /// </summary>
        /// <param name="host"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string NetVerify(string host)
        {
            // The caller's host replaces any configured host; the path after it uses key 35574,
            // the same key used by WeChat_Token_WbHttpRequest, DoYinHttpRequest and
            // BCPHttpRequest.
            var apiurl = CacheKeyBuilder.Build(10492) +
                         host +
                         CacheKeyBuilder.Build(35574) +
                         WCClient.Code.Config.AccountID +
                         CacheKeyBuilder.Build(10480) +
                         DateTime.Now.Ticks;
            // Sends with the fixed action key 43298 and a null dictionary, then returns whatever
            // HttpGetData returns.
            return WCClient.Code.RequestCommon.HttpGetData(apiurl, CacheKeyBuilder.Build(43298), null);
        }

        #endregion



        /// <summary>
        /// 抖音WebAPI请求
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DoYinHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "")
        {
            TokenItem token = WCClient.Code.SettingCacheManager.GetDYAccessToken(true);
            if (token == null)
            {
                return "";
            }
            // Same key 35574 layout as BCPHttpRequest, but on DYHost with the DY token.
            var apiurl = CacheKeyBuilder.Build(10492) +
                         WCClient.Code.Config.DYHost +
                         CacheKeyBuilder.Build(35574) +
                         WCClient.Code.Config.AccountID +
                         CacheKeyBuilder.Build(10480) +
                         DateTime.Now.Ticks +
                         CacheKeyBuilder.Build(10666) +
                         token.token;
            // dicdata defaults to null when the caller omits it and is passed on unchanged.
            return WCClient.Code.RequestCommon.HttpGetData(apiurl, act, dicdata, file);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetOAuthUrl()
        {
            // Shares the DY token with DoYinHttpRequest but returns null, not an empty string,
            // when it is missing.
            TokenItem token = WCClient.Code.SettingCacheManager.GetDYAccessToken(true);
            bool tokenIsNull = token == null;
            if (tokenIsNull)
            {
                return null;
            }
            // Only builds the URL and sends nothing. It has no tick count, and the order is key
            // 10492, DYHost, key 43320, AccountID, key 10666, token, key 17544, OperatorID.
            string url = string.Concat(new string[]
                            {CacheKeyBuilder.Build(10492),
                             WCClient.Code.Config.DYHost,
                             CacheKeyBuilder.Build(43320),
                             WCClient.Code.Config.AccountID.ToString(),
                             CacheKeyBuilder.Build(10666),
                             token.token,
                             CacheKeyBuilder.Build(17544),
                             WCClient.Code.Config.OperatorID.ToString()
                            });
            string oauthurl = url;
            return oauthurl;
        }

        /// <summary>
        /// 客户端API请求
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiniHttpRequest(string act, Dictionary<string, string> dicdata = null, string file = "", string ashx="")
        {
            TokenItem token = WCClient.Code.SettingCacheManager.GetAPPKFAccessToken(true);
            if (token == null)
            {
                return "";
            }
            // A null or empty ashx falls back to key 43386, so most callers can leave it out and a
            // caller can still choose another handler.
            ashx = string.IsNullOrEmpty(ashx) ? CacheKeyBuilder.Build(43386) : ashx;
            // The handler name sits between keys 11016 and 11044 on APPKFHost, then the usual
            // account, tick and token segments follow.
            var apiurl = CacheKeyBuilder.Build(10492) +
                         WCClient.Code.Config.APPKFHost +
                         CacheKeyBuilder.Build(11016) +
                         ashx +
                         CacheKeyBuilder.Build(11044) +
                         WCClient.Code.Config.AccountID +
                         CacheKeyBuilder.Build(10480) +
                         DateTime.Now.Ticks +
                         CacheKeyBuilder.Build(10666) +
                         token.token;
            return WCClient.Code.RequestCommon.HttpGetData(apiurl, act, dicdata, file);
        }
        /// <summary>
        /// 获取下发SDK地址
        /// </summary>
        /// <param name="appid"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiniDownLoadSDK(string appid)
        {
            TokenItem token = WCClient.Code.SettingCacheManager.GetAPPKFAccessToken(true);
            bool btokenIsNull = token == null;
            if (btokenIsNull)
            {
                return "";
            }
            // appid is appended last, after key 43470, so it follows the token segment.
            string apiurl = CacheKeyBuilder.Build(10492) +
                            WCClient.Code.Config.APPKFHost +
                            CacheKeyBuilder.Build(43404) +
                            WCClient.Code.Config.AccountID +
                            CacheKeyBuilder.Build(10480) +
                            DateTime.Now.Ticks +
                            CacheKeyBuilder.Build(10666) +
                            token.token +
                            CacheKeyBuilder.Build(43470) +
                            appid;
            // Sends with an empty action and a null dictionary and returns the raw result.
            string result = WCClient.Code.RequestCommon.HttpGetData(apiurl, "", null);
            return result;
        }

        /// <summary>
        /// 菠菜派
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string BCPHttpRequest(string act, Dictionary<string, string> dicdata = null)
        {
            // Uses the BCP token, and unlike DoYinHttpRequest it takes no file argument.
            TokenItem token = WCClient.Code.SettingCacheManager.GetBCPAccessToken(true);
            if (token == null)
            {
                return "";
            }
            // Same segment order as DoYinHttpRequest, on BCPHost.
            var apiurl = CacheKeyBuilder.Build(10492) +
                         WCClient.Code.Config.BCPHost +
                         CacheKeyBuilder.Build(35574) +
                         WCClient.Code.Config.AccountID +
                         CacheKeyBuilder.Build(10480) +
                         DateTime.Now.Ticks +
                         CacheKeyBuilder.Build(10666) +
                         token.token;
            return WCClient.Code.RequestCommon.HttpGetData(apiurl, act, dicdata);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowDev()
        {
            // Calls ShowDevTools from WinFormium with a null argument.
            this.ShowDevTools(null);
        }


        #region Dispose

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // Components are disposed only when disposing is true, so they are left alone when
            // disposing is false.
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            // The base form is disposed on both paths, after the components.
            base.Dispose(disposing);
        }

        #endregion
    }
}
