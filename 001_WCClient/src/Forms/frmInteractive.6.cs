/*
 * Hosts the interactive pages for the form, with supporting browser and network helpers.
 * LoadModule maps a module name to a local HTML page and exposes one bridge object to the page's
 * script under the name interTurntable. ApplyOpen turns a code or URL into an address carrying the
 * account and operator, then opens it outside the form. A timer and the window procedure switch on
 * the browser's developer tools while AppGlobal allows it. The two request methods get a cached
 * access token and then send JSON data to the platform host or the MP host.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using WCClient.Code;
using com.lormerex.utils;
using com.lormerex.OutSide;
using WCClient.Code.Models;
using WCClient.Code.JSObjects;
using WCClient.Code.Common;
using com.cysabex.bus;
using Net.HtmlUI;

namespace WCClient.Forms
{
    public partial class frmInteractive : WinFormium
    {
        public void LoadModule(string module) 
        {
            try
            {

                #region 互动模块
                // Clearing first leaves only the bridge registered below. An unmatched module name
                // leaves no globals and loads no new page.
                this.Chromium.GlobalObject.Clear();
                // Names are matched case-sensitively. Each branch registers one bridge and passes
                // the saved Language setting as lang, e.g. "Game-Form" loads
                // form.html?lang=<Language>.
                if (string.Compare(module, "使用说明") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterHomeObject(this));
                    this.LoadUrl("file:///Interactive/使用说明.html?lang=" + Properties.Settings.Default.Language);
                }
                else if (string.Compare(module, "Game-MiniRed") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterRedObject(this));
                    this.LoadUrl("file:///Interactive/miniRed.html?lang=" + Properties.Settings.Default.Language);
                }
                else if (string.Compare(module, "Game-Form") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterFormObject(this));
                    this.LoadUrl("file:///Interactive/form.html?lang=" + Properties.Settings.Default.Language);
                }
                else if (string.Compare(module, "Game-Plane") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterPlanObject(this));
                    this.LoadUrl("file:///Interactive/plane.html?lang=" + Properties.Settings.Default.Language);
                }
                else if (string.Compare(module, "Game-Turntable") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("file:///Interactive/turntable.html?lang=" + Properties.Settings.Default.Language);
                }
                else if (string.Compare(module, "Game-56BC8436-3912-4ffa-BAD1-0BA9D1031A2A") == 0)
                {
                    // From here on, every branch reuses the turntable bridge and only the page
                    // changes.
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("file:///Interactive/56BC8436-3912-4ffa-BAD1-0BA9D1031A2A.html?lang=" + Properties.Settings.Default.Language);
                }
                else if (string.Compare(module, "Game-AppliRed") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("file:///Interactive/appliRed.html?lang=" + Properties.Settings.Default.Language);
                }
                else if (string.Compare(module, "404") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("file:///Interactive/404.html?lang=" + Properties.Settings.Default.Language);
                }
                else if (string.Compare(module, "Work-Buy") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("file:///Interactive/商城支付.html?lang=" + Properties.Settings.Default.Language);               
                }
                else if (string.Compare(module, "Work-Vote") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("file:///Interactive/投票.html?lang=" + Properties.Settings.Default.Language);                   
                }
                else if (string.Compare(module, "Game-Other") == 0)
                {
                    this.Chromium.GlobalObject.Add("interTurntable", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("file:///Interactive/other.html?lang=" + Properties.Settings.Default.Language);
                }
                #endregion

            }
            catch (Exception e)
            {
                // Failures are logged and swallowed, so the caller gets no signal.
                LogHelper.Log("加载模块出错" + e.ToString());
            }
        }

        public void ApplyOpen(string data)
        {
            try
            {
  
                #region 互动模块
                // Only the codes "0", "1", "2" and "6" map to fixed base URLs. Any other value is
                // used as the address itself.
                if (string.Compare(data, "0") == 0)
                {
                    data = "https://www.baidu.com/";
                }
                else if (string.Compare(data, "1") == 0)
                {
                    data = "http://service.example/errorlayer/";
                }
                else if (string.Compare(data, "2") == 0)
                {
                    data = "http://service.example/noauth/";
                }
                else if (string.Compare(data, "6") == 0)
                {
                    data = "http://service.example/home/";
                }
                data = data + "?StoreID=" + WCClient.Code.Config.AccountID + "&OperatorID=" + WCClient.Code.Config.OperatorName;
                // The whole built address is URL-encoded and sent as the q value of a fixed
                // request URL.
                string url = "http://fy.iciba.com/ajax.php?a=ftword&l=c2xfencj&q=" + System.Web.HttpUtility.UrlEncode(data);
                // For any Version other than "zh-cn", the URL is replaced by the service URL and
                // the built data is dropped. If that URL is empty, the check below opens nothing.
                if (string.Compare(AppInfo.Version, "zh-cn") != 0)
                {
                    url = AppInfo.GetServiceUrl();
                }
                if (!string.IsNullOrEmpty(url))
                {
                    CheckData.OpenBrowser(url);
                }
               #endregion

            }
            catch (Exception e)
            {
                // Errors are logged and not rethrown, so a bad address or service lookup fails
                // quietly.
                LogHelper.Log("渲染引擎网址浏览出错" + e.ToString());
            }

        }

        //页面加载完成后
        private void ShowGPSetting(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                LogHelper.Log("页面加载事件失败" + ex.ToString());
            }
        }

        /// <summary>
        /// Each tick enables dev tools again while the global flag is on, so the setting takes hold
        /// without a restart.
        /// </summary>
        private void AppTimer_Tick(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                PInvoke.EnableDevTools(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so normal message handling is kept. Windows reports
            // child-window mouse presses to the parent as WM_PARENTNOTIFY, so a right-click over
            // the browser opens its dev tools when they are allowed.
            base.WndProc(ref m);
            if (m.Msg == PInvoke.WM_PARENTNOTIFY)
            {
                if ((int)m.WParam == PInvoke.WM_RBUTTONDOWN && AppGlobal.DevToolsEnabled())
                {
                    this.Chromium.ShowDevTools();
                }
            }
        }

        /// <summary>
        /// 平台通用接口 商户账号
        /// </summary>
        public string Inter_Token_HttpRequest(string api, string act, JObject obj, string file = "")
        {
            string result;
            // The token comes from the settings cache. Without a token, no request is sent and the
            // caller gets an empty string.
            var item = SettingCacheManager.GetIPlatformAccessToken(true);
            if (item == null)
            {
                result = "";
                return result;
            }

            Dictionary<string, string> postData = new Dictionary<string, string>();
            // The body has one "data" field holding the JObject as compact, URL-encoded JSON. A
            // null obj sends a null value.
            postData.Add("data", obj == null ? null : System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            string url = string.Format("http://{0}{1}{2}?AccountID={3}&OperatorID={4}&t={5}&token={6}", Config.IPlatformHost, "/website/", api, Config.AccountID, Config.OperatorID, DateTime.Now.Ticks, item.token);
            // act and file are passed to HttpGet unchanged, and its response string is returned as
            // is.
            string str = RequestCommon.HttpGet(url, act, postData, file);
            result = str;
            return result;
        }

        /// <summary>
        /// 公众号通用接口
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // Follows the platform request above, but with the MP token, the fixed /ewmapi/ path,
            // no OperatorID and HttpGetData.
            var item = SettingCacheManager.GetMPAccessToken(true);
            if (item == null)
            {
                return "";
            }

            Dictionary<string, string> postData = new Dictionary<string, string>();
            postData.Add("data", obj == null ? null : System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            // Only AccountID, the ticks value and the token go in the query. The API choice
            // travels in act instead of the path.
            string url = string.Format("http://{0}{1}?AccountID={2}&t={3}&token={4}", Config.MPHost, "/ewmapi/", Config.AccountID, DateTime.Now.Ticks, item.token);
            string str = RequestCommon.HttpGetData(url, act, postData, file);
            return str;
        }
    }
}
