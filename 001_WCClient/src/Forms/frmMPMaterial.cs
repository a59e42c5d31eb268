/*
 * Hosts a Chromium page for the public-platform material library and feeds it client settings.
 * When the main frame finishes loading, a background call builds a JSON object from Config values
 * and AppID, then marshals to the UI thread to pass it to the page's getClientData function.
 * WeChat_Token_HttpRequest sends token-authenticated requests to the MPHost token action endpoint.
 * For three fixed account IDs, a system menu item is added that opens DevTools.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Web;
using WCClient.Code.Common;
using WCClient.Code.Models;
using App.SystemMenu;

namespace WCClient.Forms
{
    /// <summary>
    /// 公众平台素材库
    /// </summary>
    public class frmMPMaterial : Net.HtmlUI.WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Sent to the page as "AppID" in SetClientData.
        /// </summary>
        public string AppID { get; set; }
        public string Content { get; set; }
        /// <summary>
        /// 素材类型 0：语音 1：图片 2：视频
        /// </summary>
        public int Contenttype { get; set; }
        public string AppData { get; set; }

        /// <summary>
        /// 为指定账号添加系统菜单项
        /// </summary>
        private void frmMPMaterial_Load(object sender, EventArgs e)
        {
            // Only these three account IDs get the extra system menu item, so the DevTools command
            // in WndProc can be reached only by them.
            if (Config.AccountID == 100000 || Config.AccountID == 100005 || Config.AccountID == 100162)
            {
                SystemMenuHelper.AddMenuItems(this);
            }
        }

        /// <summary>
        /// 系统菜单命令打开 DevTools
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, and the DevTools check then runs on the same message.
            base.WndProc(ref m);

            // Reacts only to a system command whose WParam is the helper's custom item ID.
            if (m.Msg == SystemMenuHelper.WmSysCommand && m.WParam.ToInt32() == SystemMenuHelper.CustomItemId)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        /// <summary>
        /// Load完成后触发事件
        /// </summary>
        private void WebBrowser_LoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            // Exceptions are logged and swallowed so a failure never escapes the browser's
            // load-end event.
            try
            {
                //非主窗体调用ExecuteJavascript会造成内存泄露
                if (!e.Frame.IsMain) return;

                //设置数据
                new Action(SetClientData).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmMPMaterial:WebBrowser_LoadEnd——" + ex.ToString());
            }
        }

        /// <summary>
        /// 向页面传递客户端数据
        /// </summary>
        private void SetClientData()
        {
            try
            {
                JObject data = new JObject();
                data["OperatorID"] = Config.OperatorID;
                data["OperatorName"] = Config.OperatorName;
                data["GroupID"] = Config.GroupID;
                data["ServerURL"] = Config.ServerURL;
                data["UploadURL"] = Config.UploadURL;
                data["FaceURL"] = Config.FaceURL;
                data["AvatarURL"] = Config.AvatarURL;
                data["Avatar"] = Config.Avatar;
                data["AccountID"] = Config.AccountID;
                data["MPHost"] = Config.MPHost;
                data["AppID"] = AppID;

                // SetClientData runs on a thread-pool thread, so this guard skips marshaling when
                // the window has no handle yet or is already disposed.
                if (this.IsHandleCreated && this.IsDisposed == false)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // The JSON is compact, so it lands in the script as a single
                        // object-literal argument.
                        this.ExecuteJavascript("getClientData(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ");");
                    }));
                }
            }
            catch (Exception ex)
            {
                // Reuses the WebBrowser_LoadEnd log tag even though the failure happened here.
                LogHelper.Log("frmMPMaterial:WebBrowser_LoadEnd——" + ex.ToString());
            }
        }

        /// <summary>
        /// WeChat_Token_HttpRequest
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // Tries the token with false first and retries with true only on null. If both return
            // null, the method returns an empty string, which callers must treat as failure.
            TokenItem val = SettingCacheManager.GetMPAccessToken(false);
            if (val == null)
            {
                val = SettingCacheManager.GetMPAccessToken(true);
            }
            if (val == null)
            {
                return "";
            }
            // A null obj sends a null "item" value. Otherwise the JSON is URL-encoded before being
            // placed in the parameters.
            Dictionary<string, string> parameters = new Dictionary<string, string> { 
            { 
                "item",
                obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Newtonsoft.Json.Formatting.None))
            } };
            // The ticks value in "t" differs on each call, so no two request URLs are identical.
            string url = string.Concat(new object[] { 
            "http://", 
            Config.MPHost, 
            "/CloudSyncService/shop/action/token_action.aspx?&accountid=", 
            Config.AccountID, 
            "&t=", 
            DateTime.Now.Ticks,
            "&sessionid=",
            val.token
            });
            // The act and file values pass through unchanged to HttpGetData.
            return RequestCommon.HttpGetData(url, act, parameters, file);
        }

        /// <summary>
        /// 清理所有正在使用的资源
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The components container is released only on explicit disposal, not from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the Load handler, which adds the account-gated menu item.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 721);
            this.Location = new System.Drawing.Point(0, 0);
            this.Name = "frmMPMaterial";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "公众平台素材库";
            this.Load += new System.EventHandler(this.frmMPMaterial_Load);
            this.ResumeLayout(false);
        }
    }
}
