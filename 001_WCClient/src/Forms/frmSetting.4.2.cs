/*
 * Wraps the server calls behind the settings form. Most methods build a URL from Config.ServerURL,
 * a fixed path segment, Config.AccountID and the current tick count, sometimes fill a string
 * dictionary of form fields, and pass these with an action name to RequestCommon.HttpGetData,
 * returning the raw response text. ParamsToJObject and DouYinParamsToJObject flatten name/value
 * lists into one JObject, and GetParam uses GetSettings to read back a single parameter. No state
 * is kept between calls: each request reads Config again, and WeChat_Token_HttpRequest first needs
 * an access token from SettingCacheManager. Path segments, field keys and action names all come
 * from LocalLang.GetString lookups.
 */
using ChromeUI.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmSetting : Net.HtmlUI.WinFormium
    {
        /// <summary>
        /// Sends the parameter list for one settings group. The list is serialized to JSON and then
        /// URL-encoded before it goes into the field dictionary, whereas the JObject-based methods
        /// below pass their JSON without encoding.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            Dictionary<string, string> d1 = new Dictionary<string, string>();
            // groupid is sent as its decimal text, so the default sends "1".
            d1.Add(LocalLang.GetString(37526), groupid.ToString());
            d1.Add(LocalLang.GetString(10390), System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(parms)));
            // DateTime.Now.Ticks comes last, so URLs built at different instants differ even when
            // every other part is the same. Every method here repeats this pattern.
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43028), d1);
        }

        /// <summary>
        /// 获取管理员列表
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string GetAllotOperatorList()
        {
            // Uses the same URL shape as UpdateSettings but no field dictionary, so only the
            // action name selects what the server returns.
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43060));
        }

        /// <summary>
        /// 参数项
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public SettingParam GetParam(SettingParam param)
        {
            // Asks GetSettings for just this one parameter in group 1, then picks it back out of
            // the returned list.
            var jsonstr = GetSettings(new List<SettingParam>() { param }, 1L);
            // A response equal to this lookup string skips parsing and falls through to return
            // null.
            if (jsonstr != LocalLang.GetString(26892))
            {
                JObject jo = JsonConvert.DeserializeObject(jsonstr) as JObject;
                // If the checked field of the response is null or empty, the method returns null
                // before it reads the parameter list.
                if (JTokenExtensions.IsNullOrEmpty(jo[LocalLang.GetString(26918)]))
                {
                    return null;
                }
                // The parameter list is read from a separate field of the same response object and
                // deserialized into SettingParam items.
                var plist = JsonConvert.DeserializeObject<List<SettingParam>>(jo[LocalLang.GetString(26972)].ToString());
                if (plist != null)
                {
                    // Matches on paramname only. The first match wins, and null is returned when
                    // nothing matches.
                    return plist.Find(n=>n.paramname==param.paramname);
                }
            }
            return null;
        }

        /// <summary>
        /// Builds a flat object with one key per name in pnames, taking each value from the first
        /// pvalues entry that has the same paramname. For example, pnames [a, b] and pvalues
        /// holding only a give { a: a's paramvalue, b: "" }. A null pvalues gives every key an
        /// empty string, and a repeated name in pnames just sets the same key again.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues)
        {
            JObject obj = new JObject();
            SettingParam sv = null;
            foreach (var item in pnames)
            {
                sv = pvalues == null ? null : pvalues.Find(n => n.paramname == item.paramname);
                // Missing entries become "" instead of being left out, so the object always has
                // one key for each distinct name in pnames.
                obj[item.paramname] = sv != null ? sv.paramvalue : "";
            }
            return obj;
        }

        /// <summary>
        /// 获取抖音参数项
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public JObject DouYinParamsToJObject(List<DouYinParamItem> pnames, List<DouYinParamItem> pvalues)
        {
            // Applies the same flattening as ParamsToJObject to DouYinParamItem lists: one key per
            // distinct name, the value from the first matching pvalues entry, and "" when there is
            // no match or pvalues is null.
            JObject obj = new JObject();
            DouYinParamItem sv = null ;
            foreach (var item in pnames)
            {
                sv = pvalues == null ? null : pvalues.Find(n => n.paramname == item.paramname);
                obj[item.paramname] = sv != null ? sv.paramvalue : "";
            }
            return obj;
        }

        /// <summary>
        /// 米云绑定
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string BindMiYun(JObject obj)
        {
            Dictionary<string, string> d1 = new Dictionary<string, string>();
            // The object is serialized compactly with Formatting.None and stored under the same
            // field key UpdateSettings uses, without URL-encoding.
            d1.Add(LocalLang.GetString(10390), obj.ToString(Formatting.None));
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43098), d1);
        }

        /// <summary>
        /// 取消米云绑定
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string CancelBindMiYun(JObject obj)
        {
            // Has the same request shape as BindMiYun; only the action name differs.
            Dictionary<string, string> d1 = new Dictionary<string, string>();
            d1.Add(LocalLang.GetString(10390), obj.ToString(Formatting.None));
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43120), d1);
        }

        /// <summary>
        /// Reads the current binding and sends no payload.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadMiYunBind()
        {
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43154));
        }

        /// <summary>
        /// 米云配置添加
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string MiYunBindAdd(JObject obj)
        {
            // Has the same body as BindMiYun and CancelBindMiYun, with its own action name.
            Dictionary<string, string> d1 = new Dictionary<string, string>();
            d1.Add(LocalLang.GetString(10390), obj.ToString(Formatting.None));
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43184), d1);
        }

        /// <summary>
        /// 米云绑定取消
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string MiYunBindCancel(JObject obj)
        {
            // Follows the same pattern; only the action lookup separates it from CancelBindMiYun.
            Dictionary<string, string> d1 = new Dictionary<string, string>();
            d1.Add(LocalLang.GetString(10390), obj.ToString(Formatting.None));
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43212), d1);
        }

        /// <summary>
        /// 加载应用
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadAppList()
        {
            // Lists apps with no payload and returns the raw response text.
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43246));
        }

        /// <summary>
        /// Sends only the app key. AddApp and EditApp reuse the same field keys for key, name and
        /// URL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string DelApp(string appkey)
        {
            Dictionary<string, string> d1 = new Dictionary<string, string>();
            d1.Add(LocalLang.GetString(43264), appkey);
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43280), d1);
        }

        /// <summary>
        /// Sends no app key when adding. EditApp is the variant that sends the key along with the
        /// name and URL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string AddApp(string appname,string appurl)
        {
            Dictionary<string, string> d1 = new Dictionary<string, string>();
            d1.Add(LocalLang.GetString(43296), appname);
            d1.Add(LocalLang.GetString(43314), appurl);
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43330), d1);
        }

        /// <summary>
        /// Sends all three fields, so the request names the app by key together with its new name
        /// and URL.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string EditApp(string appkey, string appname, string appurl)
        {
            Dictionary<string, string> d1 = new Dictionary<string, string>();
            d1.Add(LocalLang.GetString(43264), appkey);
            d1.Add(LocalLang.GetString(43296), appname);
            d1.Add(LocalLang.GetString(43314), appurl);
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43346), d1);
        }

        /// <summary>
        /// This method and the four load methods below differ only in the action name, and none of
        /// them sends a payload.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadMPBind()
        {
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43368));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadMPs()
        {
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43392));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadAllBind()
        {
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43408));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadWBBind()
        {
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43428));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string LoadBlackList()
        {
            var url = $"{Config.ServerURL}{LocalLang.GetString(37544)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, LocalLang.GetString(43452));
        }

        /// <summary>
        /// Unlike the methods above, uses a different path segment after ServerURL, takes the
        /// action name straight from the caller, and passes an optional file argument through to
        /// HttpGetData.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string WeChatHttpRequest(string act,JObject obj,string file="")
        {
            Dictionary<string, string> d1 = new Dictionary<string, string>();
            // A null obj still adds the field, with a null value, instead of leaving it out.
            d1.Add(LocalLang.GetString(10390), obj == null ? null : obj.ToString(Formatting.None));
            var url = $"{Config.ServerURL}{LocalLang.GetString(10404)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, act, d1, file);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // Fetches the MP access token from SettingCacheManager before building anything,
            // because the URL needs it.
            var at = SettingCacheManager.GetMPAccessToken(true);
            string str = "";
            bool isatnull = at == null;
            Dictionary<string, string> d1 = null;
            // Without a token, no request is made and the empty string is returned.
            if (!isatnull)
            {
                d1 = new Dictionary<string, string>();
                d1.Add(LocalLang.GetString(10390), obj == null ? null : obj.ToString(Formatting.None));
                // This URL starts from a fixed prefix and Config.MPHost instead of
                // Config.ServerURL, and it appends the token's access_token after the tick count.
                var url = $"{LocalLang.GetString(10492)}{Config.MPHost}{LocalLang.GetString(10510)}{Config.AccountID}{LocalLang.GetString(10480)}{DateTime.Now.Ticks}{LocalLang.GetString(10666)}{at.access_token}";
                str = RequestCommon.HttpGetData(url, act, d1, file);
            }
            // Callers get "" when no token was available, and the raw response otherwise.
            return str;
        }

    }
}
