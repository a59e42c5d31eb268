/*
 * Hosts an embedded Chromium page for the interactive module and gives it request helpers. The
 * constructor loads the chatList route at once. LoadModule clears the JavaScript globals,
 * registers one bridge object under the name JsInterHome, then navigates to the matching hash
 * route, so the page sees at most one JsInterHome. ApplyOpen builds a URL for an external browser.
 * The two token request methods add a cached access token to an API URL and return the response
 * text, or an empty string when no token is available. A system-menu item added on Load opens the
 * developer tools.
 */
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.JSObjects;
using System.Drawing;
using Chromium.Remote;
using Chromium.Remote.Event;
using System.Web;
using App.SystemMenu;

namespace WCClient.Forms
{
    /// <summary>
    /// 互动模块窗口
    /// </summary>
    public partial class frmInteractive : WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        public frmInteractive()
        {
            InitializeComponent();
            LoadModule("chatList");
        }

        /// <summary>
        /// 加载模块
        /// </summary>
        /// <param name="module"></param>
        public void LoadModule(string module)
        {
            try
            {
                // Clearing first stops a bridge from an earlier module from staying behind. An
                // unknown module name leaves no JsInterHome registered and loads no page.
                Chromium.GlobalObject.Clear();
                switch (module)
                {
                    case "chatList":
                        // Every case uses the same global name but a different object type, so
                        // page script calls JsInterHome whatever the route.
                        Chromium.GlobalObject.Add("JsInterHome", new WCClient.Code.JSObjects.JsInterHomeObject(this));
                        this.LoadUrl("ui/InteractiveModule/index.html#/chatList");
                        break;
                    case "XRSMode":
                        Chromium.GlobalObject.Add("JsInterHome", new WCClient.Code.JSObjects.JsInterRedObject(this));
                        this.LoadUrl("ui/InteractiveModule/index.html#/XRSMode");
                        break;
                    case "customQuickSend":
                        Chromium.GlobalObject.Add("JsInterHome", new WCClient.Code.JSObjects.JsInterFormObject(this));
                        this.LoadUrl("ui/InteractiveModule/index.html#/customQuickSend");
                        break;
                    default:
                        break;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the caller gets no signal that the module did not
                // load.
                LogHelper.Log("LoadModule:" + ex.ToString());
            }
        }


        #region 微信请求


        /// <summary>
        /// 在浏览器中打开模块页面
        /// </summary>
        /// <param name="data"></param>
        public void ApplyOpen(string data)
        {
            try
            {
                // The literal text "null" becomes an empty JSON object before the query pairs are
                // added.
                bool isnull = data == "null";
                if (isnull)
                {
                    data = "{}";
                }
                else if (data == ".json")
                {
                    data = "ui\\Tips_BusinessEditionNotSupported.html";
                }

                // The pairs are joined straight onto data. For example, "{}" becomes
                // "{}&AccountID=…&interactive=true", and this whole string is then URL-encoded as
                // the single filePath value.
                data = data + "&AccountID=" + Config.AccountID + "&OperatorName=" + Config.OperatorName + "&interactive=true";

                string Url = "ui/InteractiveModule/index.html#/customQuickSend?filePath=" + HttpUtility.UrlEncode(data);
                // When Version is not "1", the built route is thrown away and the string from
                // GetLicenseInfo is used instead. If that string is empty, nothing is opened.
                if ((string)AppSettingsHost.IconProvider.Version != "1")
                {
                    Url = (string)AppSettingsHost.IconProvider.GetLicenseInfo();
                }
                if (!string.IsNullOrEmpty(Url))
                {
                    CheckData.OpenBrowser(Url);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("ApplyOpen:" + ex.ToString());
            }
        }




        /// <summary>
        /// IPlatform 请求
        /// </summary>
        /// <param name="api"></param>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public string Inter_Token_HttpRequest(string api, string act, JObject obj, string file = "")
        {
            var item = SettingCacheManager.GetIPlatformAccessToken(true);
            // With no token, no request is sent and an empty string is returned, so callers cannot
            // tell this apart from an empty response.
            if (item != null)
            {
                Dictionary<string, string> post_data = new Dictionary<string, string>();
                // postData holds the compact JSON, URL-encoded. A null obj sends a null value
                // under the same key.
                post_data.Add("postData", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
                // The bare Ticks segment has no key. It only makes each URL differ, as in
                // "…&638…&answer=token".
                string url = Config.IPlatformHost + Config.Path + api + "?id=" + Config.AccountID + "&account=" + Config.OperatorID + "&" + DateTime.Now.Ticks + "&answer=" + item.token;
                return RequestCommon.HttpGet(url, act, post_data, file);
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// WeChat请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            var item = SettingCacheManager.GetMPAccessToken(true);
            if (item != null)
            {
                Dictionary<string, string> post_data = new Dictionary<string, string>();
                post_data.Add("postData", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
                // Unlike the IPlatform variant, no api segment or account parameter is added, and
                // HttpGetData is used instead of HttpGet.
                string url = Config.MPHost + Config.MPPath + "?id=" + Config.AccountID + "&" + DateTime.Now.Ticks + "&answer=" + item.token;
                return RequestCommon.HttpGetData(url, act, post_data, file);
            }
            else
            {
                return "";
            }
        }



        #endregion

        /// <summary>
        /// 窗体加载时添加系统菜单项
        /// </summary>
        private void frmInteractive_Load(object sender, EventArgs e)
        {
            SystemMenuHelper.AddMenuItems(this);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // components is never assigned in InitializeComponent, so here only the base disposal
            // does any work.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 通过系统菜单打开开发者工具
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // Default handling runs first. Dev tools open only for the custom item id that
            // SystemMenuHelper added.
            base.WndProc(ref m);
            if (m.Msg == SystemMenuHelper.WmSysCommand && m.WParam.ToInt32() == SystemMenuHelper.CustomItemId)
            {
                Chromium.ShowDevTools();
            }
        }


        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmInteractive
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1344, 701);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MinimumSize = new System.Drawing.Size(1359, 738);
            this.Name = "frmInteractive";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmInteractive";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmInteractive_Load);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
