/*
 * These methods are the settings form's calls to the server. Nearly every method builds a
 * Distribution.aspx URL from Config.ServerURL, Config.AccountID and the current tick count, then
 * passes it to RequestCommon.HttpGetData with an action name and optional named fields, returning
 * the raw response text for the caller to parse. JSON arguments travel compact under the field
 * "q". GetParam is the exception: it parses a settings response and picks out one parameter. The
 * two ParamsToJObject variants flatten parameter lists into name-to-value objects. The last three
 * methods target the WeChat and mini-program API pages instead, one of them on Config.MPHost with
 * an access token.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.DataBase;
using WCClient.Code.DataBase.User;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using Microsoft.CSharp.RuntimeBinder;
using System.Runtime.CompilerServices;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        //获取允许使用的操作工列表
        public string GetAllotOperatorList()
        {
            // The tick count in "t" changes on every call, so no two request URLs are the same.
            // The action name is passed separately to HttpGetData, so one URL serves many actions.
            string url = string.Format("{0}/WebSite/ZHCJ/Distribution.aspx?accountid={1}&t={2}", new object[]
	{
		Config.ServerURL,
		Config.AccountID,
		DateTime.Now.Ticks
	});
            // Passing null items sends only the action, with no extra fields.
            return RequestCommon.HttpGetData(url, "action_getAllotOperatorList", null);
        }

        //微聊设置参数
        //获取参数
        public SettingParam GetParam(SettingParam param)
        {
            // GetSettings takes a list, so the single requested parameter is wrapped in a
            // one-element list.
            var paramList = new List<SettingParam>();
            paramList.Add(param);
            string params1 = GetSettings(paramList, 1);
            // A reply containing this marker text is treated as "not found" and returns null
            // before any JSON parsing is attempted.
            if (params1.IndexOf("没有参数") != -1)
            {
                return null;
            }
            var obj = JsonConvert.DeserializeObject(params1) as JObject;
            // A missing "succ" key and a false "succ" both give null, so callers cannot tell a
            // failed call from an absent parameter.
            if (obj["succ"] == null)
            {
                return null;
            }
            // A JSON boolean prints as "True" or "False", which bool.Parse accepts; a succ value
            // that is not a boolean text would throw here instead of returning null.
            if (bool.Parse(obj["succ"].ToString()) == false)
            {
                return null;
            }
            var data = JsonConvert.DeserializeObject<List<SettingParam>>(obj["data"].ToString());
            if (data == null)
            {
                return null;
            }    
            // Find returns the first entry whose name matches the request, or null when the reply
            // holds none, so duplicates after the first are ignored.
            return data.Find(delegate (SettingParam p)
            {
                return p.paramname == param.paramname;
            });
        }
        // 微聊设置参数
        // 参数名称
        public JObject ParamsToJObject(List<SettingParam> pnames, List<SettingParam> pvalues)
        {
            var obj = new JObject();

            // pvalue is assigned in both branches on every pass, so a match from an earlier name
            // never carries over to a later one.
            SettingParam pvalue = null;
            foreach (var item in pnames)
            {
                if (pvalues == null)
                {
                    pvalue = null;
                }
                else
                {
                    pvalue = pvalues.Find(delegate (SettingParam p)
                    {
                        return p.paramname == item.paramname;
                    });
                }
                // Names with no matching value still get a key holding an empty string. For
                // example, pnames a and b with pvalues holding only a=1 give {"a":"1","b":""}. A
                // name repeated in pnames writes the same key twice.
                obj[item.paramname] = pvalue != null ? pvalue.paramvalue : "";
            }
            return obj;

        }

        //抖音设置参数
        // 参数名称
        public JObject DouYinParamsToJObject(List<DouYinParamItem> pnames, List<DouYinParamItem> pvalues)
        {
            var obj = new JObject();
            DouYinParamItem pvalue = null;

            foreach (var item in pnames)
            {
                if (pvalues == null)
                {
                    pvalue = null;
                }
                else
                {
                    pvalue = pvalues.Find(delegate (DouYinParamItem p)
                    {
                        return p.paramname == item.paramname;
                    });
                }
                // Same mapping as ParamsToJObject, applied to the Douyin item type; a null pvalues
                // list gives every name an empty string.
                obj[item.paramname] = pvalue != null ? pvalue.paramvalue : "";
            }
            return obj;

        }


        //密云短信
        //密云短信账号绑定
        public string BindMiYun(JObject obj)
        {
            Dictionary<string,string> items = new Dictionary<string, string>();
            // Formatting.None serialises the whole object as one compact JSON string, carried in
            // the single field "q".
            items.Add("q",obj.ToString(Newtonsoft.Json.Formatting.None));
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";

            return RequestCommon.HttpGetData(url, "action_bindMiYunAccount", items);
        }

        //密云绑定账号解绑
        public string CancelBindMiYun(JObject obj)
        {
            Dictionary<string, string> items = new Dictionary<string, string>();
            items.Add("q", obj.ToString(Newtonsoft.Json.Formatting.None));
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";

            // Same URL and field layout as the bind call; only the action name differs.
            return RequestCommon.HttpGetData(url, "action_cancelBind", items);
        }

        //加载密云绑定
        public string LoadMiYunBind()
        {
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            // No fields are needed; the server identifies the account from accountid in the URL.
            return RequestCommon.HttpGetData(url, "action_getMYBindList", null);
        }

        //密云短信绑定
        public string MiYunBindAdd(JObject obj)
        {
            Dictionary<string,string> items;
                items = new Dictionary<string, string>();
                // The field dictionary is created fresh per call, so nothing from an earlier
                // request is resent.
                items.Add("q",obj.ToString(Newtonsoft.Json.Formatting.None));
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, "action_addMYBind", items);
        }

        //密云短信解绑
        public string MiYunBindCancel(JObject obj)
        {
            Dictionary<string, string> items;
                items = new Dictionary<string, string>();
                items.Add("q", obj.ToString(Newtonsoft.Json.Formatting.None));
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, "action_deleteMYBind", items);
        }

        //加载混合助手短信短信平台-应用列表
        public string LoadAppList()
        {
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, "action_getAppList", null);
        }

        //删除混合助手短信短信平台-应用
        public string DelApp(string appkey)
        {
            Dictionary<string,string> items;
                items = new Dictionary<string, string>();
                // Deletion sends only the key; AddApp sends name and url, and EditApp sends all
                // three.
                items.Add("appkey", appkey);

            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";

            return RequestCommon.HttpGetData(url, "action_deleteApp", items);
        }

        //添加
        public string AddApp(string appname, string appurl)
        {
            Dictionary<string,string> items;
                items = new Dictionary<string, string>();
                items.Add("appname", appname);

                items.Add("appurl", appurl);

            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            // No key is sent when adding, unlike EditApp.
            return RequestCommon.HttpGetData(url, "action_addApp", items);
        }

        //编辑
        public string EditApp(string appkey, string appname, string appurl)
        {
            Dictionary<string,string> items;
                items = new Dictionary<string, string>();
                items.Add("appkey", appkey);


                items.Add("appname", appname);

                items.Add("appurl", appurl);

            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, "action_editApp", items);
        }

        //加载小程序号绑定列表
        public string LoadMPBind()
        {
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            // LoadMPBind and LoadMPs hit the same URL and differ only in action name.
            return RequestCommon.HttpGetData(url, "action_loadMPBind", null);
        }

        //拉取小程序号列表
        public string LoadMPs()
        {
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, "action_loadMPs", null);
        }

        //批量绑定的获取公众号列表
        public string  LoadAllBind()
        {
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            // Despite the batch-binding comment above, this sends the action for the WeChat bind
            // list.
            return RequestCommon.HttpGetData(url, "action_getWXBindList", null);
        }
        //微博绑定
        public string LoadWBBind()
        {
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, "action_getWBBindList", null);

        }
        //微信黑名单

        public string LoadBlackList()
        {
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/Distribution.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, "action_loadBlackList", null);
        }




        //微信接口

        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> items;

            // A null obj still yields an empty dictionary rather than null, so HttpGetData always
            // receives a field collection from this method.
            if(obj==null)
                items = new Dictionary<string, string>();

            else
            {
                items = new Dictionary<string, string>();
                items.Add("q",obj.ToString(Newtonsoft.Json.Formatting.None));
            }
            // This goes to API_Weixin.aspx on the main server rather than Distribution.aspx; act
            // is supplied by the caller, not fixed.
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/API_Weixin.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            // file is passed through unchanged, defaulting to an empty string.
            return RequestCommon.HttpGetData(url, act, items, file);
        }

        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            var result = string.Empty;
            // When no token item comes back, the method returns an empty string without sending
            // any request, so callers see "" for that case.
            TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(true);
            if (tokenItem == null)
                return result;
            Dictionary<string, string> items;
            string mpHost = string.Empty;
            if(obj==null)
                items = new Dictionary<string, string>();
            else
            {
                items = new Dictionary<string, string>();
          items.Add("q",obj.ToString(Newtonsoft.Json.Formatting.None));
            }
 
            mpHost = $"{"http://"}{Config.MPHost}/WebSite/ZHCJ/API_Weixin.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}&access_token={ tokenItem.access_token}";

            // result stays empty only on the no-token path; otherwise it holds whatever
            // HttpGetData returns.
            result = RequestCommon.HttpGetData(mpHost, act, items, file);

            return result;

        }

        //小程序api接口
        public string WeChatProgramHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> items;

            if(obj==null)
                items = new Dictionary<string, string>();

            else

            {
                items = new Dictionary<string, string>();
           items.Add("q",obj.ToString(Newtonsoft.Json.Formatting.None));
            }

            // Same request shape as WeChatHttpRequest, but sent to the mini-program page
            // MPAPIWXProgram.aspx on the main server.
            string url = $"{Config.ServerURL}/WebSite/ZHCJ/MPAPIWXProgram.aspx?accountid={ Config.AccountID }&t={ DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, act, items, file);
        }
    }
}
