/*
 * Hosts a Chromium web page in a WinForms window and feeds it configuration. When the main frame
 * finishes loading, SendData collects operator, group, URL and account settings plus AppID on a
 * background thread. It then returns to the UI thread to hand them to the page's SetData script as
 * one JSON object. WeChat_Token_HttpRequest posts an action to MPHost's Manage.aspx, signed with a
 * cached access token, and a load-time hotkey opens dev tools through WndProc.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code;
using Net.HtmlUI;
using Chromium;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.ProtoBuf;
using WCClient.Code.Models;
using System.Web;

namespace WCClient.Forms
{
    public partial class frmMPMaterial : WinFormium
    {
        public string AppID { get; set; }
        public string Content { get; set; }
        public int Contenttype { get; set; }
        public string AppData { get; set; }
        void frmMPMaterial_Load(object sender, EventArgs e)
        {
            // The hotkey is registered only when dev tools are enabled, so otherwise WndProc never
            // receives the matching WM_HOTKEY.
            if (AppGlobal.DevToolsEnabled())
            {
                Code.WindowsAPI.RegisterDevToolsHotKey(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == Code.WindowsAPI.WM_HOTKEY && (int)m.WParam == Code.WindowsAPI.DevToolsHotKeyId)
            {
               ((Chromium.WebBrowser.BrowserCore)this.Chromium).ShowDevTools(null);
            }
        }
        void Chromium_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Child frames raise this event too; returning early keeps SetData to one call per
                // main page load.
                if (e.Frame.IsMain == false) return;
                // Delegate BeginInvoke runs SendData on a thread-pool thread, so the load callback
                // returns at once.
                new Action(SendData).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("插入消息失败" + ex.ToString());
            }
        }

        void SendData()
        {
            try
            {
                var data = new JObject();
                data.Add("operatorid", WCClient.Code.Config.OperatorID);
                data.Add("operatorname", WCClient.Code.Config.OperatorName);
                data.Add("group_id", WCClient.Code.Config.GroupID);
                data.Add("serverurl", WCClient.Code.Config.ServerURL);
                data.Add("uploadurl", WCClient.Code.Config.UploadURL);
                data.Add("faceurl", WCClient.Code.Config.FaceURL);
                data.Add("avataurl", WCClient.Code.Config.AvatarURL);
                data.Add("avatar", WCClient.Code.Config.Avatar);
                data.Add("wxid", WCClient.Code.Config.AccountID);
                data.Add("mphost", WCClient.Code.Config.MPHost);
                // AppID has to be set before the page finishes loading, or a JSON null is sent in
                // its place.
                data.Add("appid", this.AppID);
                // Control.BeginInvoke throws when no window handle exists, so a form closed during
                // loading skips the push.
                if (this.IsHandleCreated && this.IsDisposed == false)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // The compact JSON is placed directly into the script as an object
                        // literal, e.g. SetData({"operatorid":...,"appid":...});
                        this.ExecuteJavascript("SetData(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("插入消息失败" + ex.ToString());
            }
        }

        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // The token is read with false first and read again with true only on null; if both
            // give null, the method returns an empty string and sends nothing.
            var _API_Token = WCClient.Code.SettingCacheManager.GetMPAccessToken(false);
            if (_API_Token == null)
            {
                _API_Token = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            }
            if (_API_Token == null)
            {
                return "";
            }
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("Data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None)));
            // T is the current tick count, so each request URL differs from the previous one; Sign
            // carries the token.
            var str = WCClient.Code.Config.MPHost + "/Manage.aspx?_=" + WCClient.Code.Config.AccountID + "&T=" + DateTime.Now.Ticks + "&Sign=" + _API_Token.token;
            var reString = RequestCommon.HttpGetData(str, act, param,file);
            return reString;
        }
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmMPMaterial
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 721);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "frmMPMaterial";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmMPMaterial";
            this.Load += new System.EventHandler(this.frmMPMaterial_Load);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
