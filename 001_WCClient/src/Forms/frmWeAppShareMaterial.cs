/*
 * A WinFormium browser form that hands configuration and session values to its loaded page and can
 * send requests to the MP host. GoWebJs, a load-end handler, starts PushPageData off the UI
 * thread. PushPageData builds a JSON object from Config and from the form's AppID, Media_type and
 * Replytype, then marshals back to the UI thread to call the page's onFrameContentLoaded. On Load,
 * a system-menu item is added for three listed account IDs, and WndProc opens the Chromium dev
 * tools when that item is chosen.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using Newtonsoft.Json;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using Chromium.Event;
using System.Web;
using WCClient.Code.Models;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Forms;
using System.Collections.Generic;
using App.SystemMenu;


namespace WCClient.Forms
{
    public partial class frmWeAppShareMaterial : WinFormium
    {
        private IContainer _Components = null;

		public string AppID { get; set; }

		public int Media_type { get; set; }

		public int Replytype { get; set; }

		public string MediaContent { get; set; }

      


        private void GoWebJs(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the main frame pushes data, so frames nested inside the page don't trigger
                // repeated pushes.
                if (e.Frame.IsMain)
                {
                    // The delegate's BeginInvoke runs PushPageData on a thread-pool thread, so the
                    // load-end callback returns without waiting.
                    new Action(PushPageData).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("enter 出现异常: " + ex);
            }
        }

        private void PushPageData()
        {
            try
            {
                var data = new Newtonsoft.Json.Linq.JObject();
                data["operatorId"] = WCClient.Code.Config.OperatorID;
                data["operatorName"] = WCClient.Code.Config.OperatorName;
                data["groupId"] = WCClient.Code.Config.GroupID;
                data["serverUrl"] = WCClient.Code.Config.ServerURL;
                data["uploadUrl"] = WCClient.Code.Config.UploadURL;
                data["faceUrl"] = WCClient.Code.Config.FaceURL;
                data["avatarUrl"] = WCClient.Code.Config.AvatarURL;
                data["avatar"] = WCClient.Code.Config.Avatar;
                data["accountId"] = WCClient.Code.Config.AccountID;
                data["mpHost"] = WCClient.Code.Config.MPHost;
                // The pushed values are read at this point, so these properties must be set before
                // the page finishes loading.
                data["appId"] = AppID;
                data["type"] = Media_type;
                data["replytype"] = this.Replytype;

                // The form may have closed while this ran on the worker thread, and
                // Control.BeginInvoke needs a live handle.
                if (!this.IsHandleCreated || this.IsDisposed)
                    return;

                this.BeginInvoke(new Action(() =>
                {
                    // The data is serialized as compact JSON and placed directly as the argument
                    // of the page function call.
                    this.ExecuteJavascript("onFrameContentLoaded(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("enter 出现异常: " + ex);
            }
        }

        private void frmWeAppScaleUpLoad_Load(object sender, EventArgs e)
        {
            if (WCClient.Code.Config.AccountID == 100000 || WCClient.Code.Config.AccountID == 100005 || WCClient.Code.Config.AccountID == 100162)
            {
                SystemMenuHelper.AddMenuItems(this);
            }
        }

        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            string html = "";

            // If no token is returned, no request is sent and the method returns an empty string.
            TokenItem item = SettingCacheManager.GetMPAccessToken(true);
            if (item == null)
            {

            }
            else
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // A null obj sends a null value under the "data" key; otherwise the compact JSON
                // is URL-encoded.
                dic.Add("data", obj == null ? null : System.Web.HttpUtility.UrlEncode( JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));

                string url = WCClient.Code.Config.MPHost + "?id=" + WCClient.Code.Config.AccountID + "&timestamp=" + DateTime.Now.Ticks + "&token=" + item.token;
                html = WCClient.Code.RequestCommon.HttpGetData(url, act, dic, file);
            }
            return html;
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base handler runs first, so normal system commands still work; only the custom
            // item's ID opens the dev tools.
            if (m.Msg == SystemMenuHelper.WmSysCommand && m.WParam.ToInt32() == SystemMenuHelper.CustomItemId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_Components != null))
            {
                _Components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(768, 526);
            this.Name = "frmWeAppShareMaterial";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "分享素材";
            this.Load += new EventHandler(this.frmWeAppScaleUpLoad_Load);
            this.ResumeLayout(false);
        }
    }
}
