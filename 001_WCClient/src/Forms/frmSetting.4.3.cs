/*
 * Client-side settings and binding calls for the settings window, each one sending a request to
 * the configured server and mostly returning the raw response text. Nearly every request URL is
 * built the same way: server base address, endpoint path, current account id, and a "_" value from
 * the current clock ticks, so two calls never produce identical URLs. Parameters go through
 * RequestCommon.HttpGetData as a name/value dictionary, together with an action label that names
 * the operation. GetParam and the two ParamsToJObject helpers sit on top of these calls, turning
 * server or cached setting lists into per-name lookups. LoadBlackList also writes the data from a
 * successful response into SettingCacheManager.
 */
#pragma warning disable 0162, 0219
namespace WCClient.Forms
{
    using ChromeUI;
    using Net.HtmlUI;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    using System.Security.Cryptography;
    using System.Security.Cryptography.X509Certificates;
    using System.Web;
    using System.Windows.Forms;
    using WCClient;
    using WCClient.Code;
    using WCClient.Code.Models;

    public partial class frmSetting : WinFormium
    {
        /// <summary>
        /// 更新配置
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            #region 参数设置
            // The whole parameter list is serialized to one compact JSON string and URL-encoded,
            // so the server receives it as a single "params" field next to "groupid"; the other
            // senders here pass JSON through Utils.FixStr instead of URL-encoding it.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("groupid", groupid.ToString());
            dic.Add("params", HttpUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None)));


            // The "_" query value comes from DateTime.Now.Ticks, so each call yields a distinct
            // URL.
            string url = Config.ServerURL + UrlService.ApiSettingUpdate + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            // "setting.updatesettings" is the action label passed with the request; the response
            // text is returned unparsed, so the caller decides whether the update succeeded.
            string ret = RequestCommon.HttpGetData(url, "setting.updatesettings", dic);
            return ret;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetAllotOperatorList()
        {
            #region 参数设置
            // Takes no parameters and sends a null dictionary; the response is returned as-is.
            string url = Config.ServerURL + UrlService.ApiGetAllOption + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            string ret = RequestCommon.HttpGetData(url, "setting.getalloperatorlist", null);
            return ret;
            #endregion
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SettingParam GetParam(SettingParam param)
        {
            #region 参数设置
            // The single requested parameter is wrapped in a list so it can go through
            // GetSettings, which is called with group 1.
            List<SettingParam> plist = new List<SettingParam>();
            plist.Add(param);

            string parames = GetSettings(plist, 1);

            JObject jobj = null;

            // The JSON is parsed only when the response differs from the string returned by
            // Utils.Callphp("ObjectHelper::GetEmptyList"); an equal response falls straight
            // through to the null return.
            bool t = string.Compare(Utils.Callphp("ObjectHelper::GetEmptyList"), parames) != 0;

            if (t)
            {
                jobj = Newtonsoft.Json.JsonConvert.DeserializeObject(parames) as JObject;

                // The lookup continues only when "result" converts to false; a true value skips to
                // the null return.
                bool failed = Convert.ToBoolean(jobj["result"]);
                if (!failed)
                {
                    // The "param" token is re-serialized and read back as a typed list; if it
                    // deserializes to null, the method also returns null.
                    List<SettingParam> list = Newtonsoft.Json.JsonConvert.DeserializeObject<List<SettingParam>>(jobj["param"].ToString());
                    if (list != null)
                    {
                        #region 最后取出
                        // Find returns the first entry whose paramname matches, or null when none
                        // does, so a response without the requested name also produces null.
                        var item2 = list.Find((d) =>
                        {
                            return d.paramname == param.paramname;
                        });

                        return item2;
                        #endregion
                    }
                }
            }

            //配置获取失败
            return null;

            #endregion
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues)
        {
            #region 参数设置
            // Builds a flat JSON object keyed by each name in pnames, with the value taken from
            // the first matching entry in pvalues. Example: pnames [a, b] with pvalues [a = 1]
            // gives {"a": 1, "b": ""}.
            JObject obj = new JObject();
            SettingParam partm = null;
            foreach (var item in pnames)
            {
                // A null pvalues list is allowed and gives an empty string for every name; a null
                // pnames list makes the foreach throw.
                partm = pvalues == null ? null : pvalues.Find((d) =>
                {
                    return d.paramname == item.paramname;
                });
                // If a name appears twice in pnames, the same key is simply written again with the
                // same lookup result.
                obj[item.paramname] = partm != null ? partm.paramvalue : "";
            }
            return obj;
            #endregion
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public JObject DouYinParamsToJObject(List<DouYinParamItem> pnames, List<DouYinParamItem> pvalues)
        {
            #region 参数设置
            // Same mapping as ParamsToJObject but for DouYinParamItem lists; names missing from
            // pvalues, or a null pvalues, produce "".
            JObject obj = new JObject();
            DouYinParamItem partm = null;
            foreach (var item in pnames)
            {
                partm = pvalues == null ? null : pvalues.Find((d) =>
                {
                    return d.paramname == item.paramname;
                });
                obj[item.paramname] = partm != null ? partm.paramvalue : "";
            }
            return obj;
            #endregion
        }

        /// <summary>
        /// 秘云养号运营绑定自动化号
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string BindMiYun(JObject obj)
        {
            #region MyRegion
            // The nested braces only limit scope; the dictionary and URL are always built before
            // the request.
            Dictionary<string, string> dic = null;
            string url2 = "";
            {
                url2 = Config.ServerURL + UrlService.ApiBindMiYun + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                {
                    {
                        dic = new Dictionary<string, string>();
                        // The JSON object is serialized compactly and passed through Utils.FixStr,
                        // then sent as the single "info" field.
                        dic.Add("info", Utils.FixStr(obj.ToString(Formatting.None)));
                    }
                }
            }

            // The raw response is returned; no success check is done here.
            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.bindmiyun", dic);
            return mpstr2;
            #endregion
        }

        /// <summary>
        /// 秘云养号运营取消绑定自动化号
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string CancelBindMiYun(JObject obj)
        {
            #region MyRegion
            Dictionary<string, string> dic = null;
            string url2 = "";
            {
                // Same request shape as BindMiYun, but sent to the cancel endpoint under a
                // different action label.
                url2 = Config.ServerURL + UrlService.ApiCancelBindMiYun + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                {
                    {
                        dic = new Dictionary<string, string>();
                        dic.Add("info", Utils.FixStr(obj.ToString(Formatting.None)));
                    }
                }
            }

            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.cancelbindmiyun", dic);
            return mpstr2;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadMiYunBind()
        {
            #region MyRegion

            // Sends no parameters; the caller parses the returned text.
            string url2 = Config.ServerURL + UrlService.ApiLoadMiYunBind + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.loadmiyunbind", null);
            return mpstr2;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string MiYunBindAdd(JObject obj)
        {
            #region 参数设置
            Dictionary<string, string> dic = null;
            string url2 = "";
            {
                // Sends the object as "info" to the add endpoint, in the same way as the bind and
                // cancel calls above.
                url2 = Config.ServerURL + UrlService.ApiBindMiYunAdd + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                {

                    {
                        dic = new Dictionary<string, string>();

                        dic.Add("info", Utils.FixStr(obj.ToString(Formatting.None)));
                    }
                }
            }

            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.miyunbindadd", dic);
            return mpstr2;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string MiYunBindCancel(JObject obj)
        {
            #region 参数设置

            Dictionary<string, string> dic = null;
            string url2 = "";
            {
                // Mirror of MiYunBindAdd for the cancel endpoint.
                url2 = Config.ServerURL + UrlService.ApiBindMiYunCancel + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                {

                    {
                        dic = new Dictionary<string, string>();
                        dic.Add("info", Utils.FixStr(obj.ToString(Formatting.None)));
                    }
                }
            }

            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.miyunbindcancel", dic);
            return mpstr2;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadAppList()
        {
            #region 参数设置
            // Returns the raw app list response.
            string url = Config.ServerURL + UrlService.ApiLoadApp + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            string ret = RequestCommon.HttpGetData(url, "setting.loadapplist", null);
            return ret;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string DelApp(string appkey)
        {
            #region 参数设置
            Dictionary<string, string> dic = null;
            string url = Config.ServerURL + UrlService.ApiDelApp + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            {
                dic = new Dictionary<string, string>();

                // Only the key identifying the app is sent.
                dic.Add("appkey", appkey);
            }

            string ret = RequestCommon.HttpGetData(url, "setting.delapp", dic);
            return ret;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string AddApp(string appname, string appurl)
        {
            #region 参数设置
            Dictionary<string, string> dic = null;
            string url = Config.ServerURL + UrlService.ApiAddApp + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            {
                dic = new Dictionary<string, string>();

                // appname and appurl are added without a null check; the Dictionary accepts null
                // values, and how they are sent depends on RequestCommon.
                dic.Add("appname", appname);
                dic.Add("appurl", appurl);
            }

            string ret = RequestCommon.HttpGetData(url, "setting.addapp", dic);
            return ret;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string EditApp(string appkey, string appname, string appurl)
        {
            #region 参数设置
            Dictionary<string, string> dic = null;
            string url = Config.ServerURL + UrlService.ApiEditApp + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            {
                // Same fields as AddApp plus appkey, which picks the app to edit.
                dic = new Dictionary<string, string>();

                dic.Add("appname", appname);
                dic.Add("appurl", appurl);
                dic.Add("appkey", appkey);
            }

            string ret = RequestCommon.HttpGetData(url, "setting.editapp", dic);
            return ret;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadMPBind()
        {
            #region MyRegion
            // Each of these load methods sends no parameters and differs only in endpoint and
            // action label.
            string url2 = Config.ServerURL + UrlService.ApiLoadMP + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.loadmpbind", null);
            return mpstr2;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadMPs()
        {
            #region MyRegion
            // Returns the raw list response from the MP list endpoint.
            string url2 = Config.ServerURL + UrlService.ApiLoadMPList + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.loadmps", null);
            return mpstr2;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadAllBind()
        {
            #region MyRegion
            // Returns the raw response from the all-bindings endpoint.
            string url2 = Config.ServerURL + UrlService.ApiLoadAllBind + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.loadallbind", null);
            return mpstr2;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadWBBind()
        {
            #region MyRegion
            // Returns the raw response from the WB binding endpoint.
            string url2 = Config.ServerURL + UrlService.ApiLoadWB + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.loadwbbind", null);
            return mpstr2;
            #endregion
        }
        /// <summary>
        /// 加载黑名单配置
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadBlackList()
        {
            #region MyRegion

            // Besides returning the response, this method also updates the local setting cache
            // when the server reports success.
            string url2 = Config.ServerURL + UrlService.ApiLoadBlackList + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            string mpstr2 = RequestCommon.HttpGetData(url2, "setting.loadblacklist", null);
            {
                // A response that is not valid JSON throws JsonException, which is caught so the
                // raw text is still returned; a JSON array or other non-object makes the "as" cast
                // give null and skips caching.
                try
                {
                    JObject objy = JsonConvert.DeserializeObject(mpstr2) as JObject;
                    if (objy != null && Convert.ToBoolean(objy["success"]))
                    {
                        // Only the "data" part is cached, under the key "blacklist_config",
                        // through the method that does not update the settings file.
                        SettingCacheManager.SaveSettingValueNotUPDateFile("blacklist_config", objy["data"].ToString());
                    }
                }
                catch (JsonException)
                {
                }
            }
            // The caller gets the unmodified response whether or not caching happened.
            return mpstr2;
            #endregion
        }

        /// <summary>
        /// Unlike the fixed-action methods, the caller supplies the action label, and an optional
        /// file argument is passed through to HttpGetData.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            #region MyRegion
            Dictionary<string, string> dic = null;
            string url2 = "";

            // A null obj means no "info" field: the dictionary stays null and the request carries
            // only the URL query.
            if (obj != null)
            {
                dic = new Dictionary<string, string>();
                dic.Add("info", Utils.FixStr(obj.ToString(Formatting.None)));
            }

            {
                url2 = Config.ServerURL + UrlService.ApiWeChatRequest + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
            }
            // act, the optional dictionary and file are forwarded unchanged; the response string
            // is returned as-is.
            string mpstr2 = RequestCommon.HttpGetData(url2, act, dic, file);
            return mpstr2;
            #endregion
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            #region MyRegion
            Dictionary<string, string> dic = null;
            string url2 = "";
            // An access token is fetched first, with true passed as the argument; without a token
            // the method makes no request at all.
            TokenItem ti = SettingCacheManager.GetMPAccessToken(true);
            if (ti != null)
            {
                if (obj != null)
                {
                    dic = new Dictionary<string, string>();
                    dic.Add("info", Utils.FixStr(obj.ToString(Formatting.None)));
                }



                {
                    url2 = "http://" + Config.MPHost + UrlService.VPNApiWeChatRequest + "?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks + "&pros=" + Utils.GetProsJsonString(ti);
                }
            }
            else
            {
                // An empty string signals to callers that no token was available and nothing was
                // sent.
                return "";
            }
            // Reached only with a token, so url2 is always set here; dic is still null if obj was
            // null.
            string mpstr2 = RequestCommon.HttpGetData(url2, act, dic, file);
            return mpstr2;
            #endregion
        }
    }
}
