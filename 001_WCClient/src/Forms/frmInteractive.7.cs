/*
 * Hosts a Chromium-based window that switches pages by module name, giving each page a matching
 * JavaScript bridge object under the global name JSInter. LoadModule picks the bridge and the
 * relative page path. ApplyOpen builds a query string with account details and opens the result in
 * a browser through CheckData. Two request helpers fetch a cached access token, turn a JObject
 * into a URL-encoded data parameter and pass the call to RequestCommon. The Load handler attached
 * in InitializeComponent and WndProc together open DevTools from a context menu when AppGlobal
 * allows it.
 */
using System;
using Newtonsoft.Json;
using System.Windows.Forms;
using System.Drawing;
using System.Net.NetworkInformation;
using Net.HtmlUI;
using Chromium.Event;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Properties;
using Newtonsoft.Json.Linq;
using System.Web;
using System.Management;

namespace WCClient.Forms
{
    public partial class frmInteractive : WinFormium
    {
        /// <summary>
        /// Designer container released by Dispose, which skips it while it is null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 加载模块
        /// <summary>
        /// 加载模块
        /// </summary>
        /// <param name="module"></param>
        public void LoadModule(string module)
        {
            try
            {
                // Clearing first leaves the page with only the one JSInter added below. It also
                // runs for a module name that matches no branch, which leaves no bridge and loads
                // no new page.
                this.Chromium.GlobalObject.Clear();

                // string.Compare here is case-sensitive and culture-aware, so "Home" matches no
                // branch.
                if (string.Compare(module, "home") == 0)
                {
                    //主页
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterHomeObject(this));
                    // The language setting is appended to the path exactly as stored, and no
                    // separator is added here.
                    this.LoadUrl("interactive/home/index.html" + Settings.Default.Language);
                }
                else if (string.Compare(module, "new") == 0)
                {
                    //红包
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterRedObject(this));
                    this.LoadUrl("interactive/new/index.html" + Settings.Default.Language);
                }
                else if (string.Compare(module, "application") == 0)
                {
                    //应用
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterFormObject(this));
                    this.LoadUrl("application/index.htm" + Settings.Default.Language);
                }
                else if (string.Compare(module, "plan") == 0)
                {
                    //任务列表
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterPlanObject(this));
                    this.LoadUrl("interactive/plan/index.html" + Settings.Default.Language);
                }
                else if (string.Compare(module, "activity") == 0)
                {
                    //大转盘
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("activity/home.html" + Settings.Default.Language);
                }
                else if (string.Compare(module, "activityv2") == 0)
                {
                    // This branch and the five after it all reuse the turntable bridge, so those
                    // pages differ only by their path.
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("activity_v2/home.html" + Settings.Default.Language);
                }
                else if (string.Compare(module, "activitymanger") == 0)
                {
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("activitymanger/index.html" + Settings.Default.Language);
                }
                else if (string.Compare(module, "plandetail") == 0)
                {
                    //任务详情
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("interactive/plan/planview.html" + Settings.Default.Language);
                }
                else if (string.Compare(module, "rule") == 0)
                {
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("interactive/plan/rule.html" + Settings.Default.Language);
                }
                else if (string.Compare(module, "resetpwd") == 0)
                {
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("interactive/resetpwd/index.html" + Settings.Default.Language);
                }
                else if (string.Compare(module, "accountexcep") == 0)
                {
                    //账户异常
                    this.Chromium.GlobalObject.Add("JSInter", new WCClient.Code.JSObjects.JsInterTurntableObject(this));
                    this.LoadUrl("interactive/accountexcep/index.html" + Settings.Default.Language);
                }
            }
            catch (Exception ex)
            {
                // Failures from creating the bridge or from LoadUrl are logged and swallowed, so
                // the caller sees no error.
                LogHelper.Log("frmInteractive LoadModule:" + ex.ToString());
            }
        }
        #endregion

        #region 打开模块页面（路由）
        /// <summary>
        /// 打开模块页面（路由）
        /// </summary>
        /// <param name="data">跳转携带的数据</param>
        public void ApplyOpen(string data)
        {
            try
            {
                // Four shortcut names map to page file names, and any other value passes through
                // unchanged as the page name.
                if (string.Compare(data, "home") == 0)
                    data = "index.html";
                else if (string.Compare(data, "detail") == 0)
                    data = "detail.html";
                else if (string.Compare(data, "image") == 0)
                    data = "clipImage.html";
                else if (string.Compare(data, "module") == 0)
                    data = "moduleFrame.html";

                // For example, "home" becomes
                // "index.html&AccountID=<id>&OperatorName=<name>&Language=translate". The next
                // line URL-encodes the whole string, so it travels as the single value of the url
                // parameter.
                data = string.Concat(data, "&AccountID=", Config.AccountID, "&OperatorName=", Config.OperatorName, "&Language=translate");

                string url = string.Concat("https://app.example/open?url=", HttpUtility.UrlEncode(data));

                string version = "2.2.6.5200";
                // When AppInfo.Version differs from this literal, the url built above is replaced
                // by AppInfo.GetBrowserUrl(), and the page and account data are dropped.
                if (string.Compare(AppInfo.Version, version) != 0)
                {
                    url = AppInfo.GetBrowserUrl();
                }

                // An empty or null url skips opening the browser.
                if (!string.IsNullOrEmpty(url))
                {
                    CheckData.OpenBrowser(url);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmInteractive ApplyOpen:" + ex.ToString());
            }
        }
        #endregion

        #region 自由加载页面

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {

            }
            catch (Exception ex)
            {
                LogHelper.Log("frmInteractive OnLoadEnd:" + ex.ToString());
            }

        }
        #endregion

        #region Form初始化

        /// <summary>
        /// Registering the handler pairs with WndProc, which shows DevTools when the menu command
        /// arrives.
        /// </summary>
        void frmInteractive_Load(object sender, EventArgs e)
        {
            //DevTools初始化
            if (AppGlobal.DevToolsEnabled())
                CfxDevTools.RegisterContextMenuHandler(this);
        }
        #endregion

        protected override void WndProc(ref Message m)
        {
            // Base processing runs first. DevTools opens only for WM_CONTEXTMENU messages whose
            // WParam equals the show-DevTools menu id.
            base.WndProc(ref m);

            // Listen for operating system messages.
            if (m.Msg == CfxDevTools.WM_CONTEXTMENU)
            {
                if ((int)m.WParam == CfxDevTools.MENU_SHOW_DEVTOOLS)
                {
                    Chromium.ShowDevTools();
                }
            }
        }

        #region 接口请求
        /// <summary>
        /// Sends a call to the platform host at path api, passing act and file to
        /// RequestCommon.HttpGet, and returns its response text.
        /// </summary>
        public string Inter_Token_HttpRequest(string api, string act, JObject obj, string file = "")
        {
            string result = "";
            // If no token is available, no request is sent and the method returns the empty
            // string.
            TokenItem token = SettingCacheManager.GetIPlatformAccessToken(true);
            if (token != null)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                // A null obj still adds the "data" key with a null value. Otherwise the object is
                // serialized as compact JSON and then URL-encoded.
                param.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
                // The timestamp is DateTime.Now.Ticks, local time in 100-nanosecond units, so it
                // changes with every call. The token goes in the query string of a plain http URL.
                string url = string.Concat("http://", Config.IPlatformHost, "/", api, "?accountid=", Config.AccountID, "&operatorid=", Config.OperatorID, "&timestamp=", DateTime.Now.Ticks, "&token=", token.token);
                result = RequestCommon.HttpGet(url, act, param, file);
            }
            return result;
        }

        /// <summary>
        /// Works like Inter_Token_HttpRequest, but it uses the MP token, the MP host with a fixed
        /// /api path, no operatorid, and RequestCommon.HttpGetData.
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            string result = "";
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            if (token != null)
            {
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
                string url = string.Concat("http://", Config.MPHost, "/api?accountid=", Config.AccountID, "&timestamp=", DateTime.Now.Ticks, "&token=", token.token);
                result = RequestCommon.HttpGetData(url, act, param, file);
            }
            return result;
        }
        #endregion

        /// <summary>
        /// Disposes the container only on an explicit dispose with a non-null container. The base
        /// call always runs afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 设计窗口
        /// <summary>
        /// Sets the window to open maximized and centered with a minimum size, and attaches
        /// frmInteractive_Load. Layout is suspended while these properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1344, 701);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MinimumSize = new System.Drawing.Size(1359, 738);
            this.Name = "Form1";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Form1";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmInteractive_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
