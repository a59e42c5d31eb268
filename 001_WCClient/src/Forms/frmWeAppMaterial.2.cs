/*
 * Hosts a local HTML page in an embedded Chromium browser and exposes a script object bound to
 * this form. The constructor wires the browser handlers and then loads the page. When the main
 * frame finishes loading, SendPageData runs on a background thread. It collects configuration
 * values and AppID into JSON and passes them back on the UI thread to the page's
 * buildMaterialIframe function. WeChatProgramClientHttpRequest sends an action with a JSON payload
 * to the configured MP host, using a cached access token.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using Chromium.Event;
using Chromium.Remote;
using Chromium;
using WCClient.Code;
using Net.HtmlUI;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    public partial class frmWeAppMaterial : WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        public frmWeAppMaterial()
        {
            InitializeComponent();
            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            this.DragHandler.OnDragEnter += DragHandler_OnDragEnter;
            // Registered before LoadUrl, so the object is already in place when the page starts
            // loading.
            this.Chromium.GlobalObject.Add("JsWeAppMaterialObject", new WCClient.Code.JSObjects.JsWeAppMaterialObject(this));
            this.LoadUrl("ui/WeAppMaterial/index.html");
        }

        /// <summary>
        /// Read by SendPageData when the main frame finishes loading, so it must be set before that
        /// point.
        /// </summary>
        public string AppID { get; set; }
        public string Content { get; set; }
        public int Contenttype { get; set; }
        public string AppData { get; set; }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs args) //网页载完成；这里我们只需要主框架网
        {
            try
            {
                // OnLoadEnd also fires for sub-frames, but only the main frame's load sends the
                // page data, so it is sent once per page load.
                if (args.Frame.IsMain)
                {
                    // The delegate's BeginInvoke runs SendPageData on a thread-pool thread, which
                    // keeps the browser callback from blocking. Its exceptions are caught and
                    // logged inside SendPageData.
                    new Action(SendPageData).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("LoadHandler_OnLoadEnd Exception:" + ex.ToString());
            }
        }

        private void SendPageData()
        {
            try
            {
                var data = new JObject();
                data.Add("operatorID", WCClient.Code.Config.OperatorID);
                data.Add("operatorName", WCClient.Code.Config.OperatorName);
                data.Add("groupID", WCClient.Code.Config.GroupID);
                data.Add("serverUrl", WCClient.Code.Config.ServerURL);
                data.Add("apiURL", WCClient.Code.Config.UploadURL);
                data.Add("faceURL", WCClient.Code.Config.FaceURL);
                data.Add("avatarURL", WCClient.Code.Config.AvatarURL);
                data.Add("avatar", WCClient.Code.Config.Avatar);
                data.Add("accountID", WCClient.Code.Config.AccountID);
                data.Add("mpHost", WCClient.Code.Config.MPHost);
                data.Add("appID", AppID);

                // The form may be closed before this background work runs, and Control.BeginInvoke
                // needs a live window handle.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    // Formatting.None yields a single-line JSON literal that is placed directly as
                    // the script call's argument.
                    this.BeginInvoke(new Action(() => this.ExecuteJavascript("buildMaterialIframe(" + JsonConvert.SerializeObject(data, Formatting.None) + ");")));
                }
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("LoadHandler_OnLoadEnd Exception:" + ex.ToString());
            }
        }

        private void FrmTest_Load(object sender, EventArgs e)
        {
            if (WCClient.Code.AppGlobal.DevToolsEnabled())
            {
                // Dev tools are attached only when the global setting allows it.
                DevToolsHelper.Attach(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == DevToolsHelper.WM_XBUTTONDBLCLK)
            {
                // Only a double-click of the back extra mouse button opens dev tools; any other
                // button is ignored.
                bool isBack = ((int)m.WParam == DevToolsHelper.XB_BUTTONDBLBACK);
                if (!isBack)
                {
                    return;
                }

                this.Chromium.ShowDevTools();
            }
        }
        /// <summary>
        /// 公众号请求
        /// </summary>
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            var ret = "";

            // If no token is available, the method returns an empty string and sends no request.
            var tokenItem = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            if (tokenItem == null)
            {
                return ret;
            }

            Dictionary<string, string> dics = new Dictionary<string, string>();
            // A null obj sends the "data" key with a null value instead of omitting it.
            dics.Add("data", null != obj ? HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)) : null);
            // DateTime.Now.Ticks gives each call a distinct t value, so repeated calls never
            // produce the same URL.
            string url = $"http://{WCClient.Code.Config.MPHost}/uri?aid={WCClient.Code.Config.AccountID}&t={DateTime.Now.Ticks}&token={tokenItem.token}";


            ret = WCClient.Code.RequestCommon.HttpGetData(url, act, dics, file);

            return ret;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            this.SuspendLayout();
            this.Text = "新的应用";
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1024, 657);
            this.Name = "frmWeAppMaterial";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.FrmTest_Load);
            this.ResumeLayout(false);
        }

        private void DragHandler_OnDragEnter(object sender, CfxOnDragEnterEventArgs args)
        {
            // In CEF, returning true from OnDragEnter cancels the drag, so nothing can be dropped
            // onto the page.
            args.SetReturnValue(true);
        }
    }
}
