/*
 * Hosts a Chromium page inside a WinFormium form and links it to the server and to local files.
 * Settings are read and written through RequestCommon.HttpGetData, and values are pushed into the
 * page as JSON passed to the page's callFunction. Requests for .htm files are answered from
 * FileCache by a custom resource handler. Each handler's state sits in a shared table and is used
 * by its header and read callbacks in the order ProcessRequest, GetResponseHeaders, then
 * ReadResponse. A registered hotkey opens DevTools.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using Chromium;
using Chromium.Event;
using Newtonsoft.Json;
using System.Threading;
using WCClient.Code;
using WCClient.Code.Models;
using System.Web;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        #region 调用JS脚本
        /// <summary>
        /// 执行01shell函数
        /// </summary>
        /// <param name="a"></param>
        private void SendMessageToWeb(string a)
        {
            // The argument is concatenated unescaped into the script, so it must already be a
            // valid JavaScript expression, such as a serialized JSON object; a plain text value
            // would need its own quotes.
            this.MainWebBrowser.ExecuteJavascript("callFunction(\"SendMessageToFormNav\"," + a + ");");
        }

        /// <summary>
        /// 执行02shell函数
        /// </summary>
        /// <param name="a"></param>
        private void SendMessageFriends(string a)
        {
            // Calls the same page function as SendMessageToWeb, and the argument likewise goes
            // into the script as raw JavaScript.
            this.MainWebBrowser.ExecuteJavascript("callFunction(\"SendMessageToFormNav\"," + a + ");");
        }
        #endregion

        #region 事件函数区域

        /// <summary>
        /// 窗体加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void HomeFormium_Load(object sender, EventArgs e)
        {
            bool isnewv = false;
            bool isnewverror = false;

            // Load runs on the UI thread, so this blocks the form for 50 ms before initialising.
            Thread.Sleep(50);

            // Both flags were just set to false, so this condition holds and Init is called.
            if (isnewv == false && isnewverror == false)
            {
                Init();
            }
        }
        #endregion

        #region 全局热键
        /// <summary>
        /// 热键响应消息
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Base handling runs first for every message; the hotkey check only adds behaviour on
            // top of it.
            base.WndProc(ref m);

            if (m.Msg == Net.HtmlUI.Common.API.WM_HOTKEY)
            {
                // WParam carries the id the hotkey was registered with, so other hotkeys reaching
                // this window are ignored.
                if ((m.WParam.ToInt32() == Net.HtmlUI.Common.Key.DEV_TOOLS_HOT_KEY))
                {
                    this.MainWebBrowser.ShowDevTools();
                }
            }
        }
        #endregion

        #region 应用设置信息 -- 相关函数

        /// <summary>
        /// 获取软件操作设置--应用设置信息
        /// </summary>
        /// <param name="groupid">用户组ID</param>
        /// <returns></returns>

        public string GetSettings(List<WCClient.Code.Models.SettingParam> parms, long groupid = 1)
        {
            // The settings getters build the same form: groupid plus sysvalues as the JSON of
            // parms, for example groupid 1 and an empty list give "1" and "[]". They differ only
            // in the mode string passed to HttpGetData.
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("groupid", groupid.ToString());
            parameters.Add("sysvalues", Newtonsoft.Json.JsonConvert.SerializeObject(parms));
            // The tick count makes every request URL unique, even when two calls come in quick
            // succession.
            string url = Config.ServerURL + "/setting/getbyconfig?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            return RequestCommon.HttpGetData(url, "POST", parameters);
        }
        #endregion

        #region 朗逆设置--应用设置信息
        /// <summary>
        /// 获取朗逆设置信息
        /// </summary>
        /// <returns></returns>
        public string GetLMSettings(List<WCClient.Code.Models.SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("groupid", groupid.ToString());
            parameters.Add("sysvalues", Newtonsoft.Json.JsonConvert.SerializeObject(parms));
            string url = Config.ServerURL + "/setting/getbyconfig?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            // Same URL and body as GetSettings; only the "GETBYLM" mode differs.
            return RequestCommon.HttpGetData(url, "GETBYLM", parameters);
        }
        #endregion

        #region 微信自动回复信息设置--应用设置信息
        /// <summary>
        /// 获取微信自动回复信息
        /// </summary>
        /// <param name="groupid">接入方式</param>
        /// <returns></returns>
        public string GetAutoReplySettings(List<WCClient.Code.Models.SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("groupid", groupid.ToString());
            parameters.Add("sysvalues", Newtonsoft.Json.JsonConvert.SerializeObject(parms));
            string url = Config.ServerURL + "/setting/getbyconfig?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            // Mode "GETBAUTOREPLY" is the only difference from the other getters.
            return RequestCommon.HttpGetData(url, "GETBAUTOREPLY", parameters);
        }
        #endregion

        #region 获取微信公众号和网页接入应用配置--应用设置信息
        /// <summary>
        /// 获取微信公众号和网页接入应用配置
        /// </summary>
        /// <param name="groupid">接入方式</param>
        /// <returns></returns>
        public string GetChannelSettings(List<WCClient.Code.Models.SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("groupid", groupid.ToString());
            parameters.Add("sysvalues", Newtonsoft.Json.JsonConvert.SerializeObject(parms));
            string url = Config.ServerURL + "/setting/getbyconfig?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            // Mode "GETBYCHANNEL" is the only difference from the other getters.
            return RequestCommon.HttpGetData(url, "GETBYCHANNEL", parameters);
        }

        #endregion

        #region 获取机器人应用配置--应用设置信息
        /// <summary>
        /// 获取机器人应用配置
        /// </summary>
        /// <param name="groupid">接入方式</param>
        /// <returns></returns>
        public string GetRobotSettings(List<WCClient.Code.Models.SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("groupid", groupid.ToString());
            parameters.Add("sysvalues", Newtonsoft.Json.JsonConvert.SerializeObject(parms));
            string url = Config.ServerURL + "/setting/getbyconfig?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            // Mode "GETBYROBOT" is the only difference from the other getters.
            return RequestCommon.HttpGetData(url, "GETBYROBOT", parameters);
        }

        #endregion


        #region 获取关键词回复配置--应用设置信息
        /// <summary>
        /// 获取关键词回复配置
        /// </summary>
        /// <param name="accessway">接入方式</param>
        /// <returns></returns>
        public string GetKeywordReplySettings(int accessway = 0)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // Accessway is sent only when positive; the default 0 sends an empty parameter set.
            if (accessway > 0)
            {
                parameters.Add("accessway", accessway.ToString());
            }

            string url = Config.ServerURL + "/setting/getbyconfig?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            return RequestCommon.HttpGetData(url, "GET", parameters);
        }

        #endregion

        #region 软件操作更新参数-改变应用设置信息
        /// <summary>
        /// 软件操作更新参数
        /// </summary>
        /// <param name="groupid">用户组ID</param>
        /// <returns></returns>

        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            Dictionary<string, string> parameters = new Dictionary<string, string>();
            parameters.Add("groupid", groupid.ToString());
            // Unlike the getters, sysvalues is URL-encoded here before it is handed on, so a space
            // in a value becomes "+".
            parameters.Add("sysvalues", System.Web.HttpUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(parms)));
            string url = Config.ServerURL + "/setting/getbyconfig?accountid=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            return RequestCommon.HttpGetData(url, "POST", parameters);
        }
        #endregion

        #region 获取参数设置
        /// <summary>
        /// 获取参数设置
        /// </summary>
        void browser_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // LoadEnd fires for every frame, and this check limits the parameter push to the
                // main page load, not each iframe.
                if (!e.Frame.IsMain) return;

                JObject modalret = new JObject();

                #region 软件基本参数设置
                modalret.Add("ShieldTencent", Config.ShieldTencent); //屏蔽腾讯
                modalret.Add("WebURL", Config.WebURL); //WebURL
                modalret.Add("ServerURL", Config.ServerURL);
                
                modalret.Add("InitMode", Config.InitMode); 
                modalret.Add("LMRegMobileNo", Config.LongmenMobileNo); 
                modalret.Add("LMRegPassward", Config.LongmenPassword); 
                // JToken.FromObject turns the settings object into nested JSON rather than a
                // string.
                modalret.Add("UserSetting", JToken.FromObject(Config.UserSetting));
                
                modalret.Add("StaticHost", Config.StaticHost);
                modalret.Add("APPKFHost", Config.APPKFHost);
                modalret.Add("WeChatHost", Config.WeChatHost);
                // The cast sends the mode as a number instead of an enum name.
                modalret.Add("WeChatMode", (int)Config.WeChatMode);
                modalret.Add("WeiboHost", Config.WeiboHost);
                modalret.Add("MPHost", Config.MPHost);
                modalret.Add("SMSHost", Config.SMSHost);
                modalret.Add("QYHost", Config.QYHost);

                modalret.Add("AccountID", Config.AccountID);
                modalret.Add("AccountCode", Config.AccountCode);
                modalret.Add("UnitID", Config.UnitID);
                modalret.Add("OperatorID", Config.OperatorID);
                modalret.Add("OperatorName", Config.OperatorName);
                modalret.Add("Avatar", Config.Avatar);
                modalret.Add("GroupID", Config.GroupID);
                modalret.Add("AccountPermission", Config.AccountPermission);

                // The cache key is built from the role id, so RoleID 3 gives "RoleID=3". A missing
                // role sends an empty RoleConfig.
                RoleItem item = OperatorCacheManager.GetCacheModel<RoleItem>("RoleID=" + Config.RoleID);
                modalret.Add("RoleConfig", item==null?"":item.RoleConfig);

                List<WCClient.Code.Models.OperatorGroupItem> group_list = OperatorCacheManager.GetCacheList<WCClient.Code.Models.OperatorGroupItem>();
                // A null cache list is sent as JSON null, so the page must handle both null and an
                // array.
                modalret.Add("GroupPermissions", group_list == null ? null : JToken.FromObject(group_list));

                List<WCClient.Code.Models.SimpleOperatorItem> operator_list = OperatorCacheManager.GetOperators();
                modalret.Add("OperatorList", operator_list == null ? null : JToken.FromObject(operator_list));

                #endregion

                // Formatting.None gives single-line JSON, which is inserted as an object literal
                // argument to FormAPP_InitParam.
                this.MainWebBrowser.ExecuteJavascript("callFunction(\"FormAPP_InitParam\"," + modalret.ToString(Newtonsoft.Json.Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown; in that case the page never receives
                // FormAPP_InitParam.
                LogHelper.WriteError("SendMessageToForm -- " + ex.ToString());
            }
        }

        #endregion


        #region CefSharpSchemeHandler 本地静态文件处理

        private void browser_GetResourceHandler(object sender, CfxGetResourceHandlerEventArgs e)
        {
            try
            {
                // Only URLs ending exactly in "htm" match, so "a.htm" is served here, while
                // "a.html" and "a.htm?x=1" are not.
                bool isHtml = (e.Request.Url.EndsWith("htm"));
                if (isHtml)
                {
                    // The handler object is the key for its ResourceState, so each request reads
                    // its own data and offset.
                    CfxResourceHandler handler = new CfxResourceHandler();

                    // Each handler keeps its own copy of the file and read position, so the
                    // headers and body always come from the file this request asked for.
                    resourceStates.Add(handler, new ResourceState { Data = WCClient.Code.FileCache.Instance.GetFile(e.Request.Url) });

                    handler.GetResponseHeaders += new CfxGetResponseHeadersEventHandler(handler_GetResponseHeaders);
                    handler.ReadResponse += new CfxReadResponseEventHandler(handler_ReadResponse);
                    handler.ProcessRequest += new CfxProcessRequestEventHandler(handler_ProcessRequest);
                    // Returning the handler tells the browser to take this response from it
                    // instead of loading it normally.
                    e.SetReturnValue(handler);
                }
                else
                {
                    // Null leaves non-htm requests to the browser's own loading.
                    e.SetReturnValue(null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteError("error:" + ex.ToString());
                // A failure while creating the handler falls back to the same null result as a
                // non-htm URL.
                e.SetReturnValue(null);
            }
        }


        private void handler_ProcessRequest(object sender, CfxProcessRequestEventArgs e)
        {
            // The data is already in memory, so the request continues at once and the headers can
            // be requested right away.
            e.Callback.Continue();
            e.SetReturnValue(true);
        }

        byte[] fileData;

        /// <summary>
        /// Data holds the whole file; Offset is the index of the next byte to send, starting at 0.
        /// </summary>
        private class ResourceState { public byte[] Data; public int Offset; }

        /// <summary>
        /// A ConditionalWeakTable keeps an entry alive only as long as its handler, so no explicit
        /// removal is needed when the request ends.
        /// </summary>
        private readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, ResourceState> resourceStates = new System.Runtime.CompilerServices.ConditionalWeakTable<object, ResourceState>();

        private void handler_ReadResponse(object sender, CfxReadResponseEventArgs e)
        {
            ResourceState state;
            resourceStates.TryGetValue(sender, out state);
            byte[] bytes = state.Data;

            // The cached file is copied in chunks no larger than the browser asks for. BytesRead
            // reports each chunk's length back to the browser.
            int count = Math.Min(e.BytesToRead, bytes.Length - state.Offset);
            // For a 10,000-byte file and 4,096-byte reads, the calls copy 4,096, 4,096 and 1,808
            // bytes. The next call gets 0, returns false and ends the response.
            if (count <= 0)
            {
                e.BytesRead = 0;
                e.SetReturnValue(false);
                return;
            }
            // Copies from the managed array into the browser's unmanaged output buffer, starting
            // at the current offset.
            Marshal.Copy(bytes, state.Offset, e.DataOut, count);
            state.Offset += count;
            e.BytesRead = count;

            e.SetReturnValue(true);
        }



        private void handler_GetResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
        {
            // ResponseLength must equal the byte count ReadResponse writes. Both take it from the
            // same per-handler data.
            ResourceState state;
            resourceStates.TryGetValue(sender, out state);
            e.ResponseLength = state.Data.Length;
            // The type is always text/html because handlers are only created for URLs ending in
            // "htm".
            e.Response.MimeType = "text/html";
            e.Response.Status = 200;
        }

        #endregion

    }
}
