/*
 * Wraps server calls for the settings form. Most methods build a request URL from
 * Config.ServerURL, an endpoint constant, Config.AccountID, Config.API_Param_NDC and the current
 * DateTime.Now.Ticks, then pass it to RequestCommon.HttpGetData and return the raw response string
 * unparsed. GetParam sends one parameter through GetSettings and picks the matching entry out of
 * the JSON reply. ParamsToJObject and DouYinParamsToJObject turn parameter lists into a flat
 * JObject keyed by paramname. WeChat_Token_HttpRequest first needs a cached access token and sends
 * its request to Config.MPHost instead of ServerURL.
 */
using ChromeUI;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Net.HtmlUI;
using System.Dynamic;
using Newtonsoft.Json;
using WCClient.Code;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using System.Web;

namespace WCClient.Forms
{
    public partial class frmSetting: WinFormium
    {
        /// <summary>
        /// 上传系统设置
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            // The parms list is serialized as compact JSON and then URL-encoded with HttpUtility,
            // while the other senders here encode with Code.Common.EncodeParams; groupid defaults
            // to 1 and is sent as its decimal text.
            Dictionary<string, string> postParameters = new Dictionary<string, string>();
            postParameters.Add("groupid", groupid.ToString());
            postParameters.Add("parms", HttpUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None)));

            ////发送http请求
            string refreshURL = Code.Config.ServerURL + Code.Config.API_Setting_UpdateSettings + Code.Config.AccountID +
                Code.Config.API_Param_NDC+ DateTime.Now.Ticks;
            // The endpoint constant appears twice: once inside the URL and once as the action
            // argument to HttpGetData. Appending Ticks makes the URL differ from one call to the
            // next.
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_Setting_UpdateSettings,postParameters);
            return returnstr;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetAllotOperatorList()
        {
            // No parameters are sent, so null is passed as the dictionary.
            string refreshURL = Code.Config.ServerURL + Code.Config.API_Setting_GetAllotOperatorList + Code.Config.AccountID +
                Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_Setting_GetAllotOperatorList, null);
            return returnstr;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public SettingParam GetParam(SettingParam param) 
        {
            // An entry matches only when both catalog and paramname equal those of the requested
            // param.
            Predicate<SettingParam> cls = x =>
            {
                return x.catalog == param.catalog && x.paramname == param.paramname;
            };


            var list = new List<SettingParam>();
            list.Add(param);
            // Requests just this one parameter. The reply is read as a JSON object holding a
            // "result" flag and a "vlist" array of SettingParam.
            var msg = GetSettings(list);
            // The cast gives null if the reply is not a JSON object, and the "result" lookup on
            // the next line needs an object.
            JObject obj = JsonConvert.DeserializeObject(msg) as JObject;
            // Only a result whose text is exactly "true" counts as found. Any other value skips
            // parsing and returns null.
            bool isFind = obj["result"].ToString() == "true";
            if (isFind)
            {
                // If vlist holds JSON null, pvalues is null and the method returns null instead of
                // searching.
                var pvalues = JsonConvert.DeserializeObject<List<SettingParam>>(obj["vlist"].ToString());
                bool isHasParam = pvalues != null;

                SettingParam item = null;
                if (isFind && isHasParam)
                {
                    // Find returns the first element that matches, so a duplicate catalog and
                    // paramname pair yields the earlier one.
                    item = pvalues.Find(cls);
                }

                // Still null when vlist has no entry that matches both keys.
                return item;
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues)
        {
            // Every name in pnames becomes a key. The value is taken from the first pvalues entry
            // with the same paramname and catalog ParamType_PrivileSet, and is "" otherwise. For
            // example, pnames [a, b] with pvalues holding a = "1" in that catalog gives
            // {"a":"1","b":""}. The catalog of the pnames entries is not checked.
            JObject obj = new JObject();
            SettingParam pvalue = null;
            foreach (var item in pnames)
            {
                // A null pvalues list is allowed and turns every key into "".
                pvalue = pvalues == null ? null : pvalues.Find(x => x.paramname == item.paramname && x.catalog == Code.Config.ParamType_PrivileSet);
                // A repeated paramname in pnames writes the same key again, so the object keeps
                // one entry per name.
                obj[item.paramname] = pvalue != null ? pvalue.paramvalue : "";
            }
            return obj;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public JObject DouYinParamsToJObject(List<DouYinParamItem> pnames, List<DouYinParamItem> pvalues)
        {
            // Same mapping as ParamsToJObject but for DouYinParamItem. It also matches values only
            // in catalog ParamType_PrivileSet and uses "" for missing ones.
            JObject obj = new JObject();
            DouYinParamItem pvalue = null;
            foreach (var item in pnames)
            {
                pvalue = pvalues == null ? null : pvalues.Find(x => x.paramname == item.paramname && x.catalog == Code.Config.ParamType_PrivileSet);
                obj[item.paramname] = pvalue != null ? pvalue.paramvalue : "";
            }
            return obj;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string BindMiYun(JObject obj)
        {
            Dictionary<string, string> dictionary = null;
            dictionary = new Dictionary<string, string>();
            // The object is sent as compact JSON through EncodeParams under the single key
            // "parms".
            dictionary.Add("parms", Code.Common.EncodeParams(obj.ToString(Newtonsoft.Json.Formatting.None)));
            string refreshURL = Code.Config.ServerURL + Code.Config.API_BIND_MiYun + Code.Config.AccountID + Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_BIND_MiYun, dictionary);
            return returnstr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CancelBindMiYun(JObject obj)
        {
            Dictionary<string, string> dictionary = null;
            dictionary = new Dictionary<string, string>();
            // Same request shape as BindMiYun, sent to the unbind endpoint.
            dictionary.Add("parms", Code.Common.EncodeParams(obj.ToString(Newtonsoft.Json.Formatting.None)));
            string refreshURL = Code.Config.ServerURL + Code.Config.API_UNBIND_MiYun + Code.Config.AccountID + Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_UNBIND_MiYun, dictionary);
            return returnstr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string LoadMiYunBind()
        {
            // Read-only query with no parameters.
            string refreshURL = Code.Config.ServerURL + Code.Config.API_BIND_MiYunInfo + Code.Config.AccountID +
                Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_BIND_MiYunInfo, null);
            return returnstr;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiYunBindAdd(JObject obj)
        {
            Dictionary<string, string> dictionary = null;
            dictionary = new Dictionary<string, string>();
            // Same "parms" encoding as BindMiYun, sent to the add endpoint.
            dictionary.Add("parms", Code.Common.EncodeParams(obj.ToString(Newtonsoft.Json.Formatting.None)));
            string refreshURL = Code.Config.ServerURL + Code.Config.API_BIND_MiYunAdd + Code.Config.AccountID + Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_BIND_MiYunAdd, dictionary);
            return returnstr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MiYunBindCancel(JObject obj)
        {
            Dictionary<string, string> dictionary = null;
            dictionary = new Dictionary<string, string>();
            // Same "parms" encoding, sent to the cancel endpoint.
            dictionary.Add("parms", Code.Common.EncodeParams(obj.ToString(Newtonsoft.Json.Formatting.None)));
            string refreshURL = Code.Config.ServerURL + Code.Config.API_BIND_MiYunCancel + Code.Config.AccountID + Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_BIND_MiYunCancel, dictionary);
            return returnstr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string LoadAppList()
        {
            // Fetches the app list with no parameters.
            string refreshURL = Code.Config.ServerURL + Code.Config.API_COM_AppList + Code.Config.AccountID +
                Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_COM_AppList, null);
            return returnstr;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string DelApp(string appkey)
        {
            Dictionary<string, string> dictionary = null;
            dictionary = new Dictionary<string, string>();
            // appkey is sent as given, with no encoding step, unlike the JSON payloads above.
            dictionary.Add("appkey", appkey);
            string refreshURL = Code.Config.ServerURL + Code.Config.API_COM_App_Del + Code.Config.AccountID + Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_COM_App_Del, dictionary);
            return returnstr;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string AddApp(string appname, string appurl)
        {
            Dictionary<string, string> dictionary = null;
            dictionary = new Dictionary<string, string>();
            // appname and appurl are sent as separate raw fields.
            dictionary.Add("appname", appname);
            dictionary.Add("appurl", appurl);
            string refreshURL = Code.Config.ServerURL + Code.Config.API_COM_App_Add + Code.Config.AccountID + Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_COM_App_Add, dictionary);
            return returnstr;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string EditApp(string appkey, string appname, string appurl)
        {
            Dictionary<string, string> dictionary = null;
            dictionary = new Dictionary<string, string>();
            // Carries the same fields as AddApp plus appkey. It goes to a separate edit endpoint.
            dictionary.Add("appname", appname);
            dictionary.Add("appurl", appurl);
            dictionary.Add("appkey", appkey);
            string refreshURL = Code.Config.ServerURL + Code.Config.API_COM_App_Edit + Code.Config.AccountID + Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_COM_App_Edit, dictionary);
            return returnstr;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public string LoadMPBind()
        {
            // Parameterless query. It differs from the following load methods only in its endpoint
            // constant.
            string refreshURL = Code.Config.ServerURL + Code.Config.API_MP_BIND + Code.Config.AccountID +
                Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_MP_BIND, null);
            return returnstr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string LoadMPs()
        {
            // Parameterless query for the MP list endpoint.
            string refreshURL = Code.Config.ServerURL + Code.Config.API_MP_LIST + Code.Config.AccountID +
                Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_MP_LIST, null);
            return returnstr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string LoadAllBind()
        {
            // Parameterless query for the combined bind endpoint.
            string refreshURL = Code.Config.ServerURL + Code.Config.API_BIND_ALL + Code.Config.AccountID +
                Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_BIND_ALL, null);
            return returnstr;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string LoadWBBind()
        {
            // Parameterless query for the WB bind endpoint.
            string refreshURL = Code.Config.ServerURL + Code.Config.API_BIND_WB + Code.Config.AccountID +
                Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_BIND_WB, null);
            return returnstr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string LoadBlackList()
        {
            // Parameterless query for the blacklist endpoint.
            string refreshURL = Code.Config.ServerURL + Code.Config.API_COM_BlackList + Code.Config.AccountID +
                Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            string returnstr = RequestCommon.HttpGetData(refreshURL, Code.Config.API_COM_BlackList, null);
            return returnstr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dictionary = null;
            dictionary = new Dictionary<string, string>();
            // A null obj still adds the "parms" key, with a null value.
            dictionary.Add("parms", obj == null ? null : Code.Common.EncodeParams(obj.ToString(Newtonsoft.Json.Formatting.None)));
            // The URL always targets Code_WeChat_Enterprise. The caller-supplied act is passed
            // only as the action argument, so one URL serves many actions.
            string refreshURL = Code.Config.ServerURL + Code.Config.Code_WeChat_Enterprise + Code.Config.AccountID + Code.Config.API_Param_NDC + DateTime.Now.Ticks;
            // file is passed as the fourth argument to HttpGetData and defaults to an empty
            // string.
            string returnstr = RequestCommon.HttpGetData(refreshURL, act, dictionary, file);
            return returnstr;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // The method needs a token from the cache. When none comes back, it returns "" without
            // sending anything, so callers must handle an empty reply apart from a server
            // response.
            var item = SettingCacheManager.GetMPAccessToken(true);
            bool isNullItem = item == null;
            if (isNullItem)
            {
                return "";
            }

            Dictionary<string, string> dictionary = null;
            dictionary = new Dictionary<string, string>();
            // Builds the "parms" entry the same way as WeChatHttpRequest, including a null value
            // when obj is null.
            dictionary.Add("parms", obj == null ? null : Code.Common.EncodeParams(obj.ToString(Newtonsoft.Json.Formatting.None)));
            // The URL uses Config.MPHost and Code_WeChat_MP instead of ServerURL. After the tick
            // count it appends API_Param_toke and the token text that Code.Common.GetAccessToken
            // derives from the cached item.
            string refreshURL = Code.Config.MPHost + Code.Config.Code_WeChat_MP + Code.Config.AccountID +
                       Code.Config.API_Param_NDC + DateTime.Now.Ticks + Code.Config.API_Param_toke + Code.Common.GetAccessToken(item);
            // act and file are forwarded unchanged, as in WeChatHttpRequest.
            string returnstr = RequestCommon.HttpGetData(refreshURL, act, dictionary, file);
            return returnstr;
        }

    }
}
