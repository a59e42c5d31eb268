/*
 * Hosts a Chromium browser form that loads local HTML modules, each with its own script-bridge
 * object, and reaches outside services in two ways: it opens business pages in the system browser,
 * and it sends token-stamped GET requests to two configured hosts. A dev-tools hotkey is
 * registered on load and handled in WndProc. LoadModule swaps the page and its "winform" bridge
 * together. The two request helpers build a query carrying account data, a timestamp and an access
 * token, then hand off to RequestCommon.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Chromium.Remote.Event;

using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using Newtonsoft.Json;
using WXSocket;
using System.Net.Sockets;
using WCClient.Code;
using WXSocket.Request;
using System.Web;
using System.Diagnostics.Eventing.Reader;
using WXSocket.Event;
using WXSocket.Response;
using WxSocket = WXSocket.WXSocket;
using WCClient.Code.API;
using WCClient.Code.Models;
using WCClient.Code.JSObjects;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmInteractive : WinFormium
    {
        private void Chromium_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                LogHelper.Log("99 frmMain.Chromium_OnLoadEnd Error:" + ex.ToString());
            }

        }

        /// <summary>
        /// Base processing runs first, so the form handles every message normally. Only a hotkey
        /// message whose id matches the dev-tools id opens the tools; any other hotkey id is
        /// ignored.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == HotKeyManager.WM_HOTKEY && m.WParam.ToInt32() == HotKeyManager.DevToolsHotKeyId)
            {
                Chromium.ShowDevTools();
            }
        }

        protected override void Dispose(bool disposing)
        {
            // components stays null unless designer code creates a container, hence the null check
            // before disposing it.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.ClientSize = new System.Drawing.Size(1344, 701);
            this.MinimumSize = new System.Drawing.Size(1359, 738);
            this.Name = "frmInteractive";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmInteractive";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmInteractive_Load);
            this.ResumeLayout(false);
        }

        #endregion

        public void LoadModule(string module)
        {
            try
            {
                // Clearing first leaves only one "winform" binding at a time, the one that fits
                // the page about to load. For an unknown or null module the binding is still
                // removed but no page loads, so the current page stays without a bridge.
                this.Chromium.GlobalObject.Clear();

                // string.Compare is case-sensitive here, so the module name must match exactly. A
                // null module compares unequal to every case and falls through without throwing.
                if (string.Compare(module, "welcome") == 0)
                {
                    this.Chromium.GlobalObject.Add("winform", new JsInterHomeObject(this));
                    LoadUrl("http://res.app.local/welcome.html?lang=" + Settings.Default.Language);
                }
                else if (string.Compare(module, "saveData") == 0)
                {
                    this.Chromium.GlobalObject.Add("winform", new JsInterRedObject(this));
                    LoadUrl("http://res.app.local/saveData.html?lang=" + Settings.Default.Language);
                }
                else if (string.Compare(module, "interactive") == 0)
                {
                    this.Chromium.GlobalObject.Add("winform", new JsInterFormObject(this));
                    LoadUrl("http://res.app.local/interactive.html?lang=" + Settings.Default.Language);
                }
                else if (string.Compare(module, "planList") == 0)
                {
                    // Each page is served under the same local host and gets the saved language as
                    // a lang query value. For example, "planList" binds a JsInterPlanObject and
                    // loads planList.html?lang=<language>. Every module from lineChart down shares
                    // the turntable bridge type.
                    this.Chromium.GlobalObject.Add("winform", new JsInterPlanObject(this));
                    LoadUrl("http://res.app.local/planList.html?lang=" + Settings.Default.Language);
                }
                else if (string.Compare(module, "lineChart") == 0)
                {
                    this.Chromium.GlobalObject.Add("winform", new JsInterTurntableObject(this));
                    LoadUrl("http://res.app.local/lineChart.html?lang=" + Settings.Default.Language);
                }
                else if (string.Compare(module, "formAction") == 0)
                {
                    this.Chromium.GlobalObject.Add("winform", new JsInterTurntableObject(this));
                    LoadUrl("http://res.app.local/formAction.html?lang=" + Settings.Default.Language);
                }
                else if (string.Compare(module, "roContPrizeLast") == 0)
                {
                    this.Chromium.GlobalObject.Add("winform", new JsInterTurntableObject(this));
                    LoadUrl("http://res.app.local/roContPrizeLast.html?lang=" + Settings.Default.Language);
                }
                else if (string.Compare(module, "turntable") == 0)
                {
                    this.Chromium.GlobalObject.Add("winform", new JsInterTurntableObject(this));
                    LoadUrl("http://res.app.local/turntable.html?lang=" + Settings.Default.Language);
                }
                else if (string.Compare(module, "roContPrize") == 0)
                {
                    this.Chromium.GlobalObject.Add("winform", new JsInterTurntableObject(this));
                    LoadUrl("http://res.app.local/roContPrize.html?lang=" + Settings.Default.Language);
                }
                else if (string.Compare(module, "prizeRecord") == 0)
                {
                    this.Chromium.GlobalObject.Add("winform", new JsInterTurntableObject(this));
                    LoadUrl("http://res.app.local/prizeRecord.html?lang=" + Settings.Default.Language);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("99 frmMain.LoadModule Error:" + ex.ToString());
            }
        }

        public void ApplyOpen(string data)
        {
            try
            {
                // Four short keys expand to index paths, and any other value is used as the path
                // unchanged. For example, "order" becomes "/order/index".
                if (string.Compare(data, "apply") == 0)
                    data = "/apply/index";
                else if (string.Compare(data, "order") == 0)
                    data = "/order/index";
                else if (string.Compare(data, "service") == 0)
                    data = "/service/index";
                else if (string.Compare(data, "report") == 0)
                    data = "/report/index";

                // The whole path plus query is URL-encoded once as the data parameter. The account
                // id and operator name are inserted raw and are covered only by that outer
                // encoding.
                data = $@"{data}?accountID={Config.AccountID}&operatorName={Config.OperatorName}&from=pc";
                string url = "http://platform.example/BusinessMan/CommandService/ConversionCommand?type=1&data=" + HttpUtility.UrlEncode(data);

                // Outside the "dev" version, the built URL is replaced entirely by
                // AppInfo.GetApplyUrl(), so the data assembled above is discarded.
                if (string.Compare(AppInfo.Version, "dev") != 0)
                {
                    url = AppInfo.GetApplyUrl();
                }

                // An empty or null URL opens nothing, and the call returns silently.
                if (string.IsNullOrEmpty(url) == false)
                {
                    //打开浏览器
                    CheckData.OpenBrowser(url);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("99 frmMain.ApplyOpen Error:" + ex.ToString());
            }

        }


        private void frmInteractive_Load(object sender, System.EventArgs e)
        {
            // The hotkey is registered only when dev tools are enabled, so WndProc sees the
            // dev-tools id only in that case.
            if (AppGlobal.DevToolsEnabled())
                HotKeyManager.RegisterDevToolsHotKey(this);
        }

        public string Inter_Token_HttpRequest(string api, string act, JObject obj, string file = "")
        {
            // If no token is available, no request is sent and "" is returned. Callers cannot tell
            // that case apart from an empty response.
            TokenItem token = SettingCacheManager.GetIPlatformAccessToken(true);
            if (token != null)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // A null obj stores a null value under orderPostData. Otherwise the object is
                // serialized as compact JSON and URL-encoded.
                dic.Add("orderPostData", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
                string url = $@"https://{Config.IPlatformHost}/api{api}?accountId={Config.AccountID}&operatorId={Config.OperatorID}&timestamp={DateTime.Now.Ticks}&x-waiqintong-token={token.token}";

                return RequestCommon.HttpGet(url, act, dic, file);
            }
            else
            {
                return "";
            }
        }

        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // This follows the same token-or-empty pattern as Inter_Token_HttpRequest, but uses a
            // different token source and host. The path is fixed to saveOrder, there is no
            // operatorId, and the call goes through HttpGetData instead of HttpGet.
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            if (token != null)
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("orderPostData", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
                string url = $@"https://{Config.MPHost}/weixin/api/common/saveOrder?accountId={Config.AccountID}&timestamp={DateTime.Now.Ticks}&x-waiqintong-token={token.token}";
                return RequestCommon.HttpGetData(url, act, dic, file);
            }
            else
            {
                return "";
            }
        }
    }
}
