/*
 * Hosts a poster page in an embedded Chromium window and passes it startup data. When the main
 * frame finishes loading, a JSON object with the account ID, MPHost and AppID is built on a
 * background thread and handed to the page's body_Load function on the form's thread. The
 * constructor exposes a script object built from this form to the page. WeChat_Token_HttpRequest
 * sends requests to the host's TAPIHandler with a cached access token. For three account IDs a
 * custom system-menu item opens the developer tools.
 */
using App.SystemMenu;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public class frmMPPoster : WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Read when the page finishes loading, so set it before then or null is sent.
        /// </summary>
        public string AppID { get; set; }
        public string PosterContent { get; set; }

        #region 构造函数
        public frmMPPoster()
        {
            InitializeComponent();

            LoadHandler.OnLoadEnd += chromeWebBrowser1_OnLoadEnd;
            // Page script reaches this object under the name JsWeChatPosterObject; it holds a
            // reference to this form.
            this.Chromium.GlobalObject.Add("JsWeChatPosterObject", new WCClient.Code.JSObjects.JsWeChatPosterObject(this));
            // Every drag-enter event gets the return value true, which in CEF cancels the drag.
            DragHandler.OnDragEnter += (s, args) => args.SetReturnValue(true);
        }
        #endregion

        private void frmMPPoster_Load(object sender, EventArgs e)
        {
            // Any other account returns early, so only these three accounts get the custom menu
            // item handled in WndProc.
            if (Config.AccountID != 100000 && Config.AccountID != 100162 && Config.AccountID != 100005)
            {
                return;
            }

            SystemMenuHelper.AddMenuItems(this);
        }

        #region 重载窗体处理消息
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == SystemMenuHelper.WmSysCommand)
            {
                if ((int)m.WParam == SystemMenuHelper.CustomItemId)
                {
                    //调试模式启动
                    this.Chromium.ShowDevTools();
                }
            }
        }
        #endregion

        #region 当页面加载完成时
        private void chromeWebBrowser1_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframes also raise load end; only the main frame's load triggers body_Load.
                if (!e.Frame.IsMain)
                {
                    return;
                }

                // Delegate BeginInvoke runs this on a thread-pool thread, so the script call is
                // marshalled back below.
                new Action(() =>
                {
                    try
                    {
                        var data = new JObject();
                        data.Add("AccountID", Config.AccountID);
                        data.Add("MPHost", Config.MPHost);
                        data.Add("AppID", AppID);

                        // The form may have closed meanwhile; Control.BeginInvoke throws without a
                        // window handle.
                        if (!IsHandleCreated || IsDisposed)
                        {
                            return;
                        }

                        BeginInvoke(new Action(() =>
                        {
                            // For example this runs
                            // body_Load({"AccountID":100000,"MPHost":…,"AppID":…},500).
                            ExecuteJavascript("body_Load(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ",500)");
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(("LoadEnd:") + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(("LoadEnd:") + ex.ToString());
            }
        }
        #endregion

        #region 微信公众号 输入 token,
        public string WeChat_Token_HttpRequest(string act, Newtonsoft.Json.Linq.JObject obj, string file = "")
        {
            var accessToken = SettingCacheManager.GetMPAccessToken(false);

            // A null cached token leads to a second call with true.
            if (accessToken == null)
            {
                accessToken = SettingCacheManager.GetMPAccessToken(true);
            }

            var date = new Dictionary<string, string>();
            // Null when obj is null; otherwise compact JSON, URL-encoded.
            date.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            // The st value from DateTime.Now.Ticks makes each URL differ.
            var urlStr = "http://" + Config.MPHost + "/TAPIHandler?accountid=" + Config.AccountID + "&st=" + DateTime.Now.Ticks + "&token=" + accessToken.token;

            return RequestCommon.HttpGetData(urlStr, act, date, file);

        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 273);
            this.Name = "frmMPPoster";
            this.Text = "frmMPPoster";
            this.Load += new System.EventHandler(this.frmMPPoster_Load);
            this.ResumeLayout(false);
        }
    }
}
