/*
 * Builds admin API request URLs for the configured server and passes each to
 * RequestCommon.HttpGetData, returning its reply string unparsed, as one part of the frmSetting
 * form class. Every URL carries the access-token name with the account ID, the nonce string and
 * the current tick count as time. Most methods differ only in the route, the action name given to
 * HttpGetData and an optional dictionary of form fields, often a single "data" entry holding
 * compact JSON. GetParam is the only method that parses a reply itself. The two *ParamsToJObject
 * helpers merge a list of names with a list of values into a flat JObject.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeChatProxyClient;
using WCClient.WeChatProxy.Config;

namespace WCClient.Forms {
    public partial class frmSetting : WinFormium {
        #region 分配运营
        /// <summary>
        /// Fetches the operator list used for allocation and returns the reply string as is, with
        /// no form fields.
        /// </summary>
        public string GetAllotOperatorList() {
            // DateTime.Now.Ticks is read on each call, so two calls made a moment apart put
            // different time values into the URL.
            var url = string.Format("{0}/index.php?s=/adminapi/accessuser/user&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "GetAllotOperatorList");
        }
        #endregion

        #region 参数设置
        /// <summary>
        /// 根据服务端的配置，返回参数，不存在返回null
        /// </summary>
        public SettingParam GetParam(SettingParam param) {
            // GetSettings takes a list, so the single requested param is wrapped in a one-element
            // list. The 1L argument is passed through unchanged.
            var settings = new List<SettingParam>();
            settings.Add(param);
            var rest_json = GetSettings(settings, 1L);
            JObject obj = null;
            List<SettingParam> sps = null;
            SettingParam r = null;
            // The do/while(false) block runs once. Each failed check breaks out to the shared
            // return and leaves r null.
            do {
                obj = JToken.Parse(rest_json) as JObject;
                // The explicit bool cast needs the reply to be a JSON object whose success key
                // holds a boolean. A missing key, or a reply that is not an object, throws instead
                // of returning null.
                var is_success = (bool)obj[Constant.Success];
                if (!is_success) {
                    break;
                }
                // The Datas token is turned back into text and deserialized as a SettingParam
                // list. A JSON null there gives a null list, which the next check handles.
                sps = JsonConvert.DeserializeObject<List<SettingParam>>(obj[Constant.Datas].ToString());
                if (sps == null) {
                    break;
                }
                // Matching is by paramname only, and Find returns the first entry with that name.
                // Later duplicates are ignored, and when nothing matches r stays null.
                r = sps.Find((m) => {
                    return m.paramname == param.paramname;
                });
            } while (false);
            return r;
        }
        /// <summary>
        /// Produces one property per pnames entry, keyed by paramname, whose value comes from the
        /// first pvalues entry with the same name. Example: names a and b with values [b = "1"]
        /// give {"a": "", "b": "1"}.
        /// </summary>
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues) {
            var obj = new JObject();
            SettingParam sp = null;
            foreach (var item in pnames) {
                // A null pvalues skips the lookup, so every property becomes an empty string.
                sp = pvalues == null ? null : pvalues.Find((m) => {
                    return item.paramname == m.paramname;
                });
                // Assigning through the indexer overwrites, so a name repeated in pnames yields
                // one property rather than an exception.
                obj[item.paramname] = sp != null ? sp.paramvalue : "";
            }
            return obj;
        }
        /// <summary>
        /// Applies the same merge as ParamsToJObject to DouYinParamItem lists. Names with no
        /// matching value, or a null pvalues, map to an empty string.
        /// </summary>
        public JObject DouYinParamsToJObject(List<DouYinParamItem> pnames, List<DouYinParamItem> pvalues) {
            var obj = new JObject();
            DouYinParamItem sp = null;
            foreach (var item in pnames) {
                sp = pvalues == null ? null : pvalues.Find((m) => {
                    return item.paramname == m.paramname;
                });
                obj[item.paramname] = sp != null ? sp.paramvalue : "";
            }
            return obj;
        }
        #endregion

        #region --米云绑定--
        /// <summary>
        /// Posts to the same add endpoint as TelsaRenBindAdd. Only the action name passed to
        /// HttpGetData differs.
        /// </summary>
        public string BindTelsaRen(JObject obj) {
            var parmas = new Dictionary<string, string>();
            // The JObject is serialized without indentation (Formatting.None) and sent as the
            // single "data" field.
            parmas.Add("data", obj.ToString(Newtonsoft.Json.Formatting.None));
            var url = string.Format("{0}/index.php?s=/adminapi/telsaren_bind/add&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "BindTelsaRen", parmas);
        }
        /// <summary>
        /// Posts to the same delete endpoint as TelsaRenBindCancel. Only the action name differs.
        /// </summary>
        public string CancelBindTelsaRen(JObject obj) {
            var parmas = new Dictionary<string, string>();
            var url = string.Format("{0}/index.php?s=/adminapi/telsaren_bind/delete&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            // The "data" field is added after the URL is built. The URL and the fields only meet
            // in the HttpGetData call, so this order has no effect.
            parmas.Add("data", obj.ToString(Newtonsoft.Json.Formatting.None));
            return RequestCommon.HttpGetData(url, "CancelBindTelsaRen", parmas);
        }
        /// <summary>
        /// Returns the raw get_all reply. Callers parse it themselves.
        /// </summary>
        public string LoadTelsaRenBind() {
            var url = string.Format("{0}/index.php?s=/adminapi/telsaren_bind/get_all&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "LoadTelsaRenBind");
        }
        /// <summary>
        /// Sends the same URL and "data" field as BindTelsaRen, under the action name
        /// TelsaRenBindAdd.
        /// </summary>
        public string TelsaRenBindAdd(JObject obj) {
            var parmas = new Dictionary<string, string>();
            parmas.Add("data", obj.ToString(Newtonsoft.Json.Formatting.None));
            var url = string.Format("{0}/index.php?s=/adminapi/telsaren_bind/add&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "TelsaRenBindAdd", parmas);
        }
        /// <summary>
        /// Sends the same URL and "data" field as CancelBindTelsaRen, under the action name
        /// TelsaRenBindCancel.
        /// </summary>
        public string TelsaRenBindCancel(JObject obj) {
            var parmas = new Dictionary<string, string>();
            var url = string.Format("{0}/index.php?s=/adminapi/telsaren_bind/delete&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            parmas.Add("data", obj.ToString(Newtonsoft.Json.Formatting.None));
            return RequestCommon.HttpGetData(url, "TelsaRenBindCancel", parmas);
        }
        #endregion

        #region --应用管理--
        /// <summary>
        /// Returns the raw app list reply with no form fields.
        /// </summary>
        public string LoadAppList() {
            var url = string.Format("{0}/index.php?s=/adminapi/app_list/get_all&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "LoadAppList");
        }
        /// <summary>
        /// The appkey is sent as its own form field, not wrapped in a "data" JSON string.
        /// </summary>
        public string DelApp(string appkey) {
            var parmas = new Dictionary<string, string>();
            parmas.Add("appkey", appkey);
            var url = string.Format("{0}/index.php?s=/adminapi/app_list/delete&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "DelApp", parmas);
        }
        /// <summary>
        /// Sends app_name and app_url as plain fields. There is no appkey here, unlike EditApp and
        /// DelApp.
        /// </summary>
        public string AddApp(string appname, string appurl) {
            var parmas = new Dictionary<string, string>();
            parmas.Add("app_name", appname);
            parmas.Add("app_url", appurl);
            var url = string.Format("{0}/index.php?s=/adminapi/app_list/add&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "AddApp", parmas);
        }
        /// <summary>
        /// Identifies the entry by appkey and always sends all three fields, even when only one of
        /// them changes.
        /// </summary>
        public string EditApp(string appkey, string appname, string appurl) {
            var parmas = new Dictionary<string, string>();
            parmas.Add("appkey", appkey);
            parmas.Add("app_name", appname);
            parmas.Add("app_url", appurl);
            var url = string.Format("{0}/index.php?s=/adminapi/app_list/edit&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "EditApp", parmas);
        }
        #endregion

        #region --公司运营管理--
        public string LoadMPBind() {
            var url = string.Format("{0}/index.php?s=/adminapi/mp_bind/get_all&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "LoadMPBind");
        }
        #endregion

        #region 公司管理
        public string LoadMPs() {
            var url = string.Format("{0}/index.php?s=/adminapi/mp_config/get_all&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            // The action name passed is load_mp_config rather than the method's own name.
            return RequestCommon.HttpGetData(url, "load_mp_config");
        }
        #endregion

        #region 运营管理
        public string LoadAllBind() {
            var url = string.Format("{0}/index.php?s=/adminapi/user_bind/get_all&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            // The action name passed is load_all_bind, not the method's name.
            return RequestCommon.HttpGetData(url, "load_all_bind");
        }

        #endregion

        #region 微巡管理
        public string LoadWBBind() {
            var url = string.Format("{0}/index.php?s=/adminapi/user_bind_two/get_all&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            // The action name passed is load_wb_bind, not the method's name.
            return RequestCommon.HttpGetData(url, "load_wb_bind");
        }
        #endregion

        #region 黑名单记录
        public string LoadBlackList() {
            var url = string.Format("{0}/index.php?s=/adminapi/black_order/get_all&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            // The action name passed is black_order_list, not the method's name.
            return RequestCommon.HttpGetData(url, "black_order_list");
        }
        #endregion

        #region 抖音
        /// <summary>
        /// General entry point for the common route. act is passed as the action name, obj (which
        /// may be null) becomes "data", and file is handed unchanged to HttpGetData.
        /// </summary>
        public string WeChatHttpRequest(string act, JObject obj, string file = "") {
            var parmas = new Dictionary<string, string>();
            // A null obj still adds the "data" key, with a null value.
            parmas.Add("data", obj != null ? obj.ToString(Newtonsoft.Json.Formatting.None) : null);
            var url = string.Format("{0}/index.php?s=/adminapi/common/&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            var jsonRequest = RequestCommon.HttpGetData(url, act, parmas, file);
            return jsonRequest;
        }
        #endregion

        #region 微信公众号
        /// <summary>
        /// Works like WeChatHttpRequest, but the URL starts from Constant_WeChat.HTTP_HEADER and
        /// Config.MPHost instead of Config.ServerURL, and it carries an MP access token.
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "") {
            TokenItem mp_access_token = SettingCacheManager.GetMPAccessToken(true);
            // When no token is returned, no request is sent and the method returns an empty
            // string. Callers must therefore accept "" as well as JSON text.
            if (mp_access_token == null) {
                return "";
            }
            var parmas = new Dictionary<string, string>();
            parmas.Add("data", obj != null ? obj.ToString(Newtonsoft.Json.Formatting.None) : null);
            // The token value is placed after the time value, under the name held in
            // Constant.BACK_ACCESS_TOKEN.
            var url = string.Format("{0}{1}index.php?s=/adminapi/common/&{2}={3}&noncestr={4}&time={5}{6}={7}", Constant_WeChat.HTTP_HEADER, Config.MPHost, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks, Constant.BACK_ACCESS_TOKEN, mp_access_token.access_token);
            var jsonRequest = RequestCommon.HttpGetData(url, act, parmas, file);
            return jsonRequest;
        }
        #endregion

        #region 微信程序
        /// <summary>
        /// Same request shape as WeChatHttpRequest, sent to the weixin_miniprogram route instead of
        /// common.
        /// </summary>
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "") {
            var parmas = new Dictionary<string, string>();
            parmas.Add("data", obj != null ? obj.ToString(Newtonsoft.Json.Formatting.None) : null);
            var url = string.Format("{0}/index.php?s=/adminapi/weixin_miniprogram/&{1}={2}&noncestr={3}&time={4}", Config.ServerURL, Constant.AccessToken, Config.AccountID, Constant.Noncestr, DateTime.Now.Ticks);
            var jsonRequest = RequestCommon.HttpGetData(url, act, parmas, file);
            return jsonRequest;
        }
        #endregion
    }
}
