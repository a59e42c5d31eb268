/*
 * A browser-hosted form that, once its main page finishes loading, hands operator, account and
 * media settings to the page's script through window.setData. The load-end handler starts
 * EditMaterial on a thread-pool thread. EditMaterial builds the settings object and marshals the
 * script call back onto the UI thread with BeginInvoke. WeChat_Token_HttpRequest is a separate
 * token-authenticated GET helper against the MP host. When dev tools are enabled, they open on
 * load and on a title-bar double-click.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;

using System.Web;
using Newtonsoft.Json;
using WCClient.Code.DB_esqlite3;

using Net.HtmlUI;

using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using WCClient.Code;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using System.Dynamic;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public class frmMPShareMaterial : WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        public String AppID { get; set; }
        public int Media_type { get; set; }
        public int Replytype { get; set; }
        public String MediaContent { get; set; }
        
        private void frmMain_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                ShowDevTools();
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal caption double-click behaviour such as
            // maximize still happens before dev tools are opened.
            base.WndProc(ref m);

            const int WM_NCLBUTTONDBLCLK = 0xA3;

            // A WParam of HTCAPTION means the double-click landed on the title bar rather than
            // another non-client area.
            if (m.Msg == WM_NCLBUTTONDBLCLK && (int)m.WParam == (int)HitTest.HTCAPTION && AppGlobal.DevToolsEnabled())
            {
                this.Chromium.ShowDevTools();
            }
        }

        private void Browser_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the main frame is handled, so sub-frames finishing their loads don't push
                // the data again.
                if (e.Frame.IsMain)
                {
                    // Running EditMaterial asynchronously lets the load-end callback return at
                    // once, and EditMaterial marshals its own script call back to the UI thread.
                    new Action(this.EditMaterial).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.ToString());
            }
        }

        /// <summary>
        /// 获取http数据
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // The first call passes false and is retried with true only when it returns null. If
            // both return null, the method returns an empty string instead of sending an
            // unauthenticated request.
            var token = SettingCacheManager.GetMPAccessToken(false);
            if (token == null)
            {
                token = SettingCacheManager.GetMPAccessToken(true);
            }
            if (token == null)
            {
                return "";
            }

            Dictionary<string, string> param = new Dictionary<string, string>();
            // The payload is compact JSON that is then URL-encoded; a null obj gives the "data"
            // key a null value.
            param.Add("data", obj != null ? HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)) : null);

            // Appending DateTime.Now.Ticks as "r" makes every request URL differ.
            string url = "https://" + Config.MPHost + "/api/?t=" + Config.AccountID + "&r=" + DateTime.Now.Ticks + "&yunsouToken=" + token.token;

            var s = RequestCommon.HttpGetData(url, act, param, file);

            return s;
        }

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
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(1006, 721);
            this.Load += new EventHandler(frmMain_Load);
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "图片视频";
            this.Text = "图片视频";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 编辑已有的素材
        /// </summary>
        private void EditMaterial()
        {
            try
            {
                JObject data = new JObject();
                data.Add("operatorid", JToken.FromObject(Config.OperatorID));
                data.Add("operator_name", Config.OperatorName);
                data.Add("groupid", JToken.FromObject(Config.GroupID));
                data.Add("server_url", Config.ServerURL);
                data.Add("upload_url", Config.UploadURL);
                data.Add("face_url", Config.FaceURL);
                data.Add("avatar_url", Config.AvatarURL);
                data.Add("avatar", Config.Avatar);
                data.Add("account_id", JToken.FromObject(Config.AccountID));
                data.Add("app_name", Config.MPHost);
                data.Add("yunsouToken", AppID);
                data.Add("media_type", JToken.FromObject(Media_type));
                data.Add("replytype", JToken.FromObject(Replytype));
                // BeginInvoke throws without a window handle, so the call is skipped if the form
                // closed or never got one.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(delegate
                    {
                        // The serialized JObject is a valid JavaScript object literal, so it is
                        // passed straight as the argument.
                        this.ExecuteJavascript("window.setData(" + Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ");");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.ToString());
            }
        }
    }
}
