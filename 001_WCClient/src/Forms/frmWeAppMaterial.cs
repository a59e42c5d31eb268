/*
 * A WinFormium browser form that, when its main frame finishes loading, builds a JSON object from
 * Config values and AppID and runs it into the page as JavaScript. It also sends signed GET
 * requests to the MP host with a cached access token. For three specific account IDs, the Load
 * handler adds system menu items, and WndProc opens the Chromium dev tools when the custom item is
 * chosen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Management;
using System.Timers;
using System.Web;
using System.Windows.Forms;
using ChromeUI.Form;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Models.Message;
using WCClient.Code.Models.MsgHelper;
using WCClient.Code.Objects;
using WCClient.Code.Service;
using WCClient.Code.XmlModel;

namespace WCClient.Forms
{
    public class frmWeAppMaterial : WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Returns the string-table entry for an index; every JSON key, the window name, the title
        /// and the script fragments in this form come from it.
        /// </summary>
        internal static global::System.Object LookupString(global::System.Int32 a)
        {
            return StringTable.ResourceLookup.GDW0hjWIw4Y(a);
        }


        public string AppID { get; set; } // 小程序ID

        public string Content { get; set; }

        public int Contenttype { get; set; }

        public string AppData { get; set; }

        private void LoadHandler_OnLoadEnd(object a1, CfxOnLoadEndEventArgs b2)
        {
            try
            {
                // Subframes also raise load-end, so only the main frame triggers the push, once
                // per page load.
                if (!b2.Frame.IsMain) return;
                // PushClientInfo runs asynchronously through the delegate's BeginInvoke, so the
                // browser callback returns without waiting for it.
                new Action(this.PushClientInfo).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("" + ex);
            }
        }

        private void PushClientInfo()
        {
            try
            {
                var data = new JObject();
                data.Add((string)LookupString(3884), Config.OperatorID);
                data.Add((string)LookupString(3856), Config.OperatorName);
                data.Add((string)LookupString(7816), Config.GroupID);
                data.Add((string)LookupString(7834), Config.ServerURL);
                data.Add((string)LookupString(7856), Config.UploadURL);
                data.Add((string)LookupString(7878), Config.FaceURL);
                data.Add((string)LookupString(7896), Config.AvatarURL);
                data.Add((string)LookupString(7918), Config.Avatar);
                data.Add((string)LookupString(3834), Config.AccountID);
                data.Add((string)LookupString(8824), Config.MPHost);
                data.Add((string)LookupString(28826), AppID);
                // The form may close while this runs; invoking on a disposed or handle-less form
                // would throw, so the push stops here instead.
                if (!this.IsHandleCreated || this.IsDisposed) return;
                // Script execution is marshalled back to the UI thread; the script is the compact
                // serialized object placed between two table strings.
                this.BeginInvoke(new Action(() =>
                {
                    this.ExecuteJavascript((string)LookupString(413838) + JsonConvert.SerializeObject(data, Formatting.None) + (string)LookupString(500));
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("" + ex);
            }
        }


        private void frmWeAppMaterial_Load(object a2, EventArgs b2)
        {
            // Only these three account IDs get the extra system menu; every other account returns
            // early.
            if (WCClient.Code.Config.AccountID != 100162 && WCClient.Code.Config.AccountID != 100005 && WCClient.Code.Config.AccountID != 100000)
                return;
            App.SystemMenu.SystemMenuHelper.AddMenuItems(this);
        }


        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            // Checked after base processing, so the default handling still runs before the dev
            // tools open.
            if (m.Msg == App.SystemMenu.SystemMenuHelper.WmSysCommand &&
                m.WParam.ToInt32() == App.SystemMenu.SystemMenuHelper.CustomItemId)
                this.Chromium.ShowDevTools();
            return;
        }


        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // With no token the method returns an empty string rather than throwing, so callers
            // must treat "" as failure.
            var accessToken = SettingCacheManager.GetMPAccessToken(true);
            if (accessToken == null)
            {
                return "";
            }

            var dict = new Dictionary<string, string>();
            // The JSON is URL-encoded before being stored; a null obj stores a null value under
            // "data".
            dict.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            // The r parameter uses DateTime.Now.Ticks, so each call produces a different URL.
            string uri = String.Format("http://{0}/cgi-bin/?t=ajax-wxapplet&f=json&uin={1}&r={2}&token={3}", Config.MPHost, Config.AccountID, DateTime.Now.Ticks, accessToken.token);
            return RequestCommon.HttpGetData(uri, act, dict, file);
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null) this.components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a 1024×657 client area centred on screen and wires frmWeAppMaterial_Load to the
        /// Load event.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1024, 657);
            this.Name = (string)LookupString(51186);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = (string)LookupString(28816);
            this.Load += new EventHandler(this.frmWeAppMaterial_Load);
            this.ResumeLayout(false);
        }
    }
}
