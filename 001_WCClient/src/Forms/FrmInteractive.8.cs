/*
 * Part of a WinForms window that hosts a Chromium browser. It swaps the page shown along with the
 * script-facing object registered under the global name "CM", and opens portal or download
 * addresses outside the form. It opens developer tools on F12 and sends token-based requests to
 * two backend hosts. Both request helpers fetch an access token first and return an empty string
 * without sending anything when none comes back. Load and open failures are logged rather than
 * rethrown.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using Chromium.Remote.Event;
using WCClient.Code.Common;
using WCClient.Code.JSObjects;
using WCClient.Code.Models;
using WCClient.Code.Protocols;

namespace WCClient.Forms
{
    public partial class frmInteractive : WinFormium
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LoadModule(string module)
        {
            try
            {
                // Clearing first drops the previous module's bridge object, so only the new
                // module's "CM" object is registered when its page loads.
                Chromium.GlobalObject.Clear();
                // A module name matching no case leaves nothing registered and the current page
                // unchanged.
                switch (module)
                {
                    case ModuleName.HOME_PAGE:
                        {
                            Chromium.GlobalObject.Add("CM", new JsInterHomeObject(this));
                            this.LoadUrl("WebPages/hompage.html");
                            break;
                        }

                    case ModuleName.FORM_PAGE:
                        {
                            Chromium.GlobalObject.Add("CM", new JsInterFormObject(this));
                            this.LoadUrl("WebPages/form.html");
                            break;
                        }

                    case ModuleName.RED_PAGE:
                        {
                            Chromium.GlobalObject.Add("CM", new JsInterRedObject(this));
                            this.LoadUrl("WebPages/red.html");
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("加载界面出错:" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ApplyOpen(string data)
        {
            try
            {
                string argurl = "";
                // The comparison is exact and case-sensitive, so "home" is not rewritten and is
                // used as a path as given.
                if (string.Compare(data, "Home") == 0)
                {
                    data = "Home/home";
                }
                else if (string.Compare(data, "Feedback") == 0)
                {
                    data = "Feedback/page";
                }
                // For example, "Home" with AccountID A1 and OperatorName Op becomes
                // "Home/home?wcappid=A1&operator=Op&wcappname=", with wcappname left empty.
                data = data + "?wcappid=" + Config.AccountID + "&operator=" + Config.OperatorName + "&wcappname=";
                // Encoding the whole string keeps its own query parameters inside the single
                // returnUrl value.
                argurl = "https://portal.example/?returnUrl=" + HttpUtility.UrlEncode(data);
                if (string.Compare(Net.HtmlUI.UpdateConfig.UpdateConfigObj.Version, "1.0.0.0") != 0)
                {
                    argurl = Net.HtmlUI.UpdateConfig.UpdateConfigObj.GetDownloadUrl();
                }
                if (!string.IsNullOrEmpty(argurl))
                {
                    CheckData.OpenBrowser(argurl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("打开页面出错:" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void CenterScreen(object sender, EventArgs e)
        {
            Global.CenterFormToParent(this);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Base handling runs first, and only an F12 key-down that reaches this form's WndProc
            // opens the tools.
            if (m.Msg == Global.WM_KEYDOWN && (int)m.WParam == Global.VK_F12)
            {
                this.Chromium.ShowDevTools();
            }
        }

        /// <summary>
        /// Token 方式接口请求
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string Inter_Token_HttpRequest(string api, string act, JObject obj, string file = "")
        {
            TokenItem token = SettingCacheManager.GetIPlatformAccessToken(true);
            string result = "";
            // Without a token no request is sent and the caller gets "".
            if (token != null)
            {
                var dir = new System.Collections.Generic.Dictionary<string, string>();
                // The payload travels as URL-encoded compact JSON under "data", and a null obj
                // sends a null value.
                dir.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
                // The item value takes the current tick count, so each call produces a distinct
                // URL. The token is passed in the query string.
                var url = string.Concat("http://", WCClient.Code.Config.IPlatformHost, "/api/", api, "?AccountID=", WCClient.Code.Config.AccountID, "&OperatorID=", WCClient.Code.Config.OperatorID, "&item=", DateTime.Now.Ticks, "&token=", token.token);
                result = RequestCommon.HttpGet(url, act, dir, file);
            }
            return result;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // Unlike Inter_Token_HttpRequest, this uses the other token, a fixed /api/wechat path,
            // no OperatorID, and RequestCommon.HttpGetData.
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            string result = "";
            if (token != null)
            {
                var dir = new System.Collections.Generic.Dictionary<string, string>();
                dir.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
                var url = string.Concat("http://", WCClient.Code.Config.MPHost, "/api/wechat?AccountID=", WCClient.Code.Config.AccountID, "&item=", DateTime.Now.Ticks, "&token=", token.token);
                result = RequestCommon.HttpGetData(url, act, dir, file);
            }
            return result;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose, never from
            // finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form opens maximized with a minimum size just above its client size, and its Load
        /// event runs CenterScreen, which centers it on its parent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1344, 701);
            this.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.MinimumSize = new System.Drawing.Size(1359, 738);
            this.Name = "frmInteractive";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmInteractive";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.CenterScreen);
            this.ResumeLayout(false);
        }
    }
}
