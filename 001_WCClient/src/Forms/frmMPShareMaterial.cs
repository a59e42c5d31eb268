/*
 * A WinFormium window that shows a Chromium page for sharing MP material. When the main frame
 * finishes loading, a background delegate builds a JSON object from operator, account and host
 * settings plus the form's AppID and media properties. It then switches back to the UI thread and
 * passes that object to the page's appReceiveMediaData function. WeChat_Token_HttpRequest calls
 * the MP host with a cached access token and forces one refresh if no token is cached. For a few
 * accounts, a system-menu item opens the browser dev tools, and WndProc handles that item.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using App.SystemMenu;

using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;

using Net.HtmlUI;

using Newtonsoft.Json.Linq;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

#endregion Using Directives

namespace WCClient.Forms {
    public partial class frmMPShareMaterial : WinFormium
    {
        /// <summary>
        /// The load-end handler reads AppID, Media_type and Replytype, so set them before the page
        /// finishes loading.
        /// </summary>
        public string AppID { get; set; }
        public int Media_type { get; set; }
        public int Replytype { get; set; }
        public string MediaContent { get; set; }

        #region Method

        private void frmMPShareMaterial_Load(object sender, EventArgs e)
        {
            // Only these three account IDs get the extra system-menu entry that opens dev tools.
            if (WCClient.Code.Config.AccountID == 100000
                || WCClient.Code.Config.AccountID == 100005
                || WCClient.Code.Config.AccountID == 100162)
            {
                SystemMenuHelper.AddMenuItems(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base window procedure runs first, so normal system commands still work before
            // the custom item is checked.
            base.WndProc(ref m);

            if (m.Msg == SystemMenuHelper.WmSysCommand && (int)m.WParam == SystemMenuHelper.CustomItemId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        private void frmMPShareMaterial_LoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframes also raise LoadEnd. Returning here stops the payload being sent once
                // per iframe.
                if (e.Frame.IsMain == false)
                {
                    return;
                }

                ((Action)(() => {

                    // This runs on a thread-pool thread through delegate BeginInvoke with no
                    // EndInvoke, so exceptions must be caught and logged in here.
                    try
                    {
                        var data = new JObject();

                        // The payload keys are what the page receives, not the Config names. For
                        // example, Config.ServerURL goes out as createDate and Replytype as
                        // img_token.
                        data.Add("userId", Config.OperatorID);
                        data.Add("opName", Config.OperatorName);
                        data.Add("companyId", Config.GroupID);
                        data.Add("createDate", Config.ServerURL);
                        data.Add("createTime", Config.UploadURL);
                        data.Add("vipExpireDate", Config.FaceURL);
                        data.Add("companyIcon", Config.AvatarURL);
                        data.Add("headImg", Config.Avatar);
                        data.Add("mediaId", Config.AccountID);
                        data.Add("mpApiHost", Config.MPHost);
                        data.Add("appid", AppID);
                        data.Add("mediaType", Media_type);
                        data.Add("img_token", Replytype);

                        // The form may have closed while the worker ran. Control.BeginInvoke needs
                        // a live window handle.
                        if (this.IsHandleCreated && this.IsDisposed == false)
                        {
                            this.BeginInvoke((Action)(() =>
                            {
                                // The object is passed as compact JSON literal text, followed by a
                                // second argument of 500.
                                this.ExecuteJavascript("appReceiveMediaData(" + Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ", 500)");
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        WCClient.Code.Common.LogHelper.Log("frmShareMini => frmShareMini_LoadEnd => Exception: " + ex.ToString());
                    }
                })).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmShareMini => frmShareMini_LoadEnd => Exception: " + ex.ToString());
            }
        }

        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // The first call reads the cached token and the second forces a fetch. If both give
            // null, the method returns an empty string, so callers must treat "" as failure.
            WCClient.Code.Models.TokenItem token = WCClient.Code.SettingCacheManager.GetMPAccessToken(false);
            Dictionary<string, string> data = null;

            if (token == null)
            {
                token = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            }
            if (token == null)
            {
                return "";
            }

            data = new Dictionary<string, string>();

            // The object is serialized to compact JSON and then URL-encoded. A null obj sends a
            // null "data" value.
            data.Add("data", obj == null ? null : System.Web.HttpUtility.UrlEncode(Newtonsoft.Json.JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));

            // The path is host/weChat/accountId/ticks/token. The tick count makes each URL
            // different between calls.
            string url = Config.MPHost + "/weChat/" + Config.AccountID + "/" + DateTime.Now.Ticks + "/" + token.token;

            string res = WCClient.Code.RequestCommon.HttpGetData(url, act, data, file);
            
            return res;
        }

        #endregion Method

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// This is the designer-built layout. It wires only the Load handler and leaves the window
        /// title empty.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 721);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.Load += new System.EventHandler(this.frmMPShareMaterial_Load);
            this.ResumeLayout(false);
        }
    }
}
