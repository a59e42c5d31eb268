/*
 * Builds HTTP requests from the settings form to server pages and returns each response as a raw
 * string, or for GetParam a parsed SettingParam. Most methods build a URL from Config.ServerURL
 * and Config.AccountID, with the current tick count as rnd, then pass an action name and optional
 * form fields to RequestCommon.HttpGetData. JSON payloads are sent as compact text under the
 * single field "JsonarrydData". GetParam parses the "message" array returned by GetSettings, and
 * the two ParamsToJObject variants flatten parameter lists into one JSON object.
 * WeChat_Token_HttpRequest instead targets Config.MPHost with a cached access token.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Resources;
using System.Web;
using System.Management;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {

        /// <summary>
        /// 获取调配运营人员信息
        /// </summary>
        public string GetAllotOperatorList()
        {
            // The rnd value changes on every call, so two identical requests never share a query
            // string.
            string url = string.Format("{0}/accountsizesetting.html?action=GetAllotOperatorList&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            // No action name is passed here, unlike the bind methods below, so the server
            // operation is chosen only by the query string.
            return RequestCommon.HttpGetData(url);
        }

        /// <summary>
        /// 获取单个配置参数
        /// </summary>
        public SettingParam GetParam(SettingParam param)
        {
            // GetSettings takes a list, so the single parameter is wrapped in a one-element list.
            List<SettingParam> param_list = new List<SettingParam>();
            param_list.Add(param);
            string res = GetSettings(param_list, 1L);
            SettingParam model = null;
            // An empty response and the literal text "false" are both treated as failure and leave
            // model null.
            if (!string.IsNullOrEmpty(res) && res != "false")
            {
                JObject jobject = JObject.Parse(res) as JObject;
                // "message" carries the settings as JSON array text, which is deserialized a
                // second time below.
                if (!string.IsNullOrEmpty(jobject["message"].ToString()))
                {
                    var msg_list = JsonConvert.DeserializeObject<List<SettingParam>>(jobject["message"].ToString());
                    if (msg_list != null)
                    {
                        // Matches on paramname only. If the server returns duplicates, the first
                        // match wins; with no match, model stays null.
                        model = msg_list.Find(t => t.paramname == param.paramname);
                    }
                }
            }
            // Returns null for a failed response, an empty message, or no matching name, so
            // callers must check before reading paramvalue.
            return model;
        }

        /// <summary>
        /// 配置参数列表转换为json对象
        /// </summary>
        /// <param name="pnames"></param>
        /// <param name="pvalues"></param>
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues)
        {
            // Keys come only from pnames, and missing values become "". For example, pnames [a, b]
            // with pvalues [{a,"1"}, {c,"2"}] gives {"a":"1","b":""}, and c is dropped.
            JObject j_object = new JObject();
            SettingParam param = null;
            foreach (SettingParam item in pnames)
            {
                // With a null pvalues list, every key maps to an empty string.
                param = pvalues == null ? null : pvalues.Find(t => t.paramname == item.paramname);
                // A repeated name in pnames overwrites the same key, so only one entry per name
                // survives.
                j_object[item.paramname] = param == null ? "" : param.paramvalue;
            }
            return j_object;
        }

        /// <summary>
        /// Same flattening as ParamsToJObject, applied to DouYinParamItem lists with the same
        /// empty-string default.
        /// </summary>
        public JObject DouYinParamsToJObject(List<DouYinParamItem> pnames, List<DouYinParamItem> pvalues)
        {
            JObject j_object = new JObject();
            DouYinParamItem param = null;
            foreach (DouYinParamItem item in pnames)
            {
                param = pvalues == null ? null : pvalues.Find(t => t.paramname == item.paramname);
                j_object[item.paramname] = param == null ? "" : param.paramvalue;
            }
            return j_object;
        }

        /// <summary>
        /// 绑定米云
        /// </summary>
        public string BindMiYun(JObject obj)
        {
            Dictionary<string, string> pData;
            // A null obj sends the request with no form data at all, rather than an empty
            // JsonarrydData field.
            if (obj == null)
            {
                pData = null;
            }
            else
            {
                pData = new Dictionary<string, string>();
                // Formatting.None serializes the object as one line with no indentation.
                pData.Add("JsonarrydData", obj.ToString(Formatting.None));
            }
            // Every MiYun, MP, WB and black-list method posts to this same action=bind URL. The
            // operation is selected only by the second argument to HttpGetData.
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            string json = RequestCommon.HttpGetData(url, "MiYun", pData);
            return json;
        }

        /// <summary>
        /// 取消绑定米云
        /// </summary>
        public string CancelBindMiYun(JObject obj)
        {
            Dictionary<string, string> pData;
            if (obj == null)
            {
                pData = null;
            }
            else
            {
                pData = new Dictionary<string, string>();
                pData.Add("JsonarrydData", obj.ToString(Formatting.None));
            }
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            // Sends "MiYun_Cancel". MiYunBindCancel has the same summary but sends
            // "MiYun_Auth_del", so the two are not interchangeable.
            string json = RequestCommon.HttpGetData(url, "MiYun_Cancel", pData);
            return json;
        }

        /// <summary>
        /// 获取米云绑定列表
        /// </summary>
        public string LoadMiYunBind()
        {
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            string json = RequestCommon.HttpGetData(url, "MiYun_List");
            return json;
        }

        /// <summary>
        /// 添加绑定米云
        /// </summary>
        public string MiYunBindAdd(JObject obj)
        {
            Dictionary<string, string> pData;
            if (obj == null)
            {
                pData = null;
            }
            else
            {
                pData = new Dictionary<string, string>();
                pData.Add("JsonarrydData", obj.ToString(Formatting.None));
            }
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            // "MiYun_Auth_Add" pairs with "MiYun_Auth_del" in MiYunBindCancel.
            string json = RequestCommon.HttpGetData(url, "MiYun_Auth_Add", pData);
            return json;
        }

        /// <summary>
        /// 取消绑定米云
        /// </summary>
        public string MiYunBindCancel(JObject obj)
        {
            Dictionary<string, string> pData;
            if (obj == null)
            {
                pData = null;
            }
            else
            {
                pData = new Dictionary<string, string>();
                pData.Add("JsonarrydData", obj.ToString(Formatting.None));
            }
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            // The removal counterpart of MiYunBindAdd, taking the same JsonarrydData payload
            // shape.
            string json = RequestCommon.HttpGetData(url, "MiYun_Auth_del", pData);
            return json;
        }

        /// <summary>
        /// 获取应用列表
        /// </summary>
        public string LoadAppList()
        {
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            // Takes no payload and returns the server's application list text unchanged.
            string json = RequestCommon.HttpGetData(url, "MiYun_ThirdApp");
            return json;
        }

        /// <summary>
        /// 删除应用
        /// </summary>
        /// <param name="appkey"></param>
        public string DelApp(string appkey)
        {
            // Unlike the JSON methods, the form dictionary is always created, and appkey is added
            // as given, even when it is null.
            Dictionary<string, string> pData = new Dictionary<string, string>();
            pData.Add("appkey", appkey);
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            string json = RequestCommon.HttpGetData(url, "MiYun_AppDel", pData);
            return json;
        }

        /// <summary>
        /// 添加应用
        /// </summary>
        /// <param name="appname"></param>
        /// <param name="appurl"></param>
        public string AddApp(string appname, string appurl)
        {
            Dictionary<string, string> pData = new Dictionary<string, string>();
            // Name and URL travel as separate form fields, not as one JSON payload.
            pData.Add("appname", appname);
            pData.Add("appurl", appurl);
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            string json = RequestCommon.HttpGetData(url, "MiYun_AppAdd", pData);
            return json;
        }

        /// <summary>
        /// 修改应用
        /// </summary>
        /// <param name="appkey"></param>
        /// <param name="appname"></param>
        /// <param name="appurl"></param>
        public string EditApp(string appkey, string appname, string appurl)
        {
            Dictionary<string, string> pData = new Dictionary<string, string>();
            // appkey selects the application, and appname and appurl are its new values. All three
            // are sent on every edit.
            pData.Add("appkey", appkey);
            pData.Add("appname", appname);
            pData.Add("appurl", appurl);
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            string json = RequestCommon.HttpGetData(url, "MiYun_AppEdit", pData);
            return json;
        }

        /// <summary>
        /// 获取人工绑定列表
        /// </summary>
        public string LoadMPBind()
        {
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            // The four list loaders below send no form data and differ only in the action name.
            string json = RequestCommon.HttpGetData(url, "MP_List");
            return json;
        }

        /// <summary>
        /// 人工获取不能自动调配到人工的粉丝列表
        /// </summary>
        public string LoadMPs()
        {
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            string json = RequestCommon.HttpGetData(url, "MP_Friend_List");
            return json;
        }

        /// <summary>
        /// 获取人工微信绑定列表
        /// </summary>
        public string LoadAllBind()
        {
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            // "MP_ALL_LIST" is upper case, unlike "MP_List". The action names are passed exactly
            // as written.
            string json = RequestCommon.HttpGetData(url, "MP_ALL_LIST");
            return json;
        }
        /// <summary>
        /// 获取外部链接绑定列表
        /// </summary>
        public string LoadWBBind()
        {
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            string json = RequestCommon.HttpGetData(url, "WB_List");
            return json;
        }

        /// <summary>
        /// 获取黑名单列表
        /// </summary>
        public string LoadBlackList()
        {
            string url = string.Format("{0}/accountsizesetting.html?action=bind&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            // Returns the raw response text; parsing is left to the caller.
            string json = RequestCommon.HttpGetData(url, "Black_List");
            return json;
        }

        /// <summary>
        /// Generic pass-through: act names the server operation, and file is forwarded to
        /// HttpGetData as its fourth argument, defaulting to "".
        /// </summary>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> pData;
            if (obj == null)
            {
                pData = null;
            }
            else
            {
                pData = new Dictionary<string, string>();
                pData.Add("JsonarrydData", obj == null ? null : obj.ToString(Formatting.None));
            }
            // Targets accountwechat.html with action=request rather than the accountsizesetting
            // page.
            string url = string.Format("{0}/accountwechat.html?action=request&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            string json = RequestCommon.HttpGetData(url, act, pData, file);
            return json;
        }
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // When no token is available, no request is made and the method returns "", which the
            // caller cannot tell apart from an empty server reply.
            var tempToken = SettingCacheManager.GetMPAccessToken(true);
            Dictionary<string, string> pData;
            string res;
            if (tempToken == null)
            {
                res = "";
            }
            else
            {
                pData = new Dictionary<string, string>();
                // The dictionary is always created here, so a null obj still sends JsonarrydData
                // with a null value.
                pData.Add("JsonarrydData", obj == null ? null : obj.ToString(Formatting.None));
                // The host is Config.MPHost, the page name is inserted as "accountwechat", there
                // is no action parameter, and the token's access_token is appended to the query.
                string url = string.Format("{0}/{1}.html?accountid={2}&rnd={3}&access_token={4}", Config.MPHost, "accountwechat", Config.AccountID, DateTime.Now.Ticks, tempToken.access_token);

                res = RequestCommon.HttpGetData(url, act, pData, file);
            }
            return res;
        }

        /// <summary>
        /// Same shape as WeChatHttpRequest, but it posts to wechatprogram.html.
        /// </summary>
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> pData;
            if (obj == null)
            {
                pData = null;
            }
            else
            {
                pData = new Dictionary<string, string>();
                pData.Add("JsonarrydData", obj == null ? null : obj.ToString(Formatting.None));
            }
            // Uses Config.ServerURL, not MPHost, and sends no access token.
            string url = string.Format("{0}/wechatprogram.html?action=request&accountid={1}&rnd={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
            string json = RequestCommon.HttpGetData(url, act, pData, file);
            return json;
        }
    }
}
