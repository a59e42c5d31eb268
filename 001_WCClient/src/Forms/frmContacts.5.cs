/*
 * Hosts a Chromium page for contacts inside a WinFormium window and feeds it startup data. When
 * the main frame finishes loading, account, operator and server settings from Config are packed
 * into one JSON object and passed to the page's frmContacts.renderModels script function.
 * WeChatKfHttpRequest builds a GET request to the WeChat host, carrying the account id and access
 * token. When dev tools are enabled, a system menu item is added on load, and WndProc opens the
 * dev tools when that item is chosen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Management;
using Net.HtmlUI;
using Chromium;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Forms;
using WCClient.Properties;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Chromium.WebBrowser;
using Chromium.Event;
using System.Web;
using System.Linq.Expressions;
using Chromium.Remote;
using Chromium.Remote.Event;
using File = System.IO.File;

namespace WCClient.Forms
{
    public partial class frmContacts : WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        private void frmContacts_Load(object sender, EventArgs e)
        {
            // Runs after InitializeComponent, so this larger minimum replaces the 1024x622 set
            // there.
            this.MinimumSize = new Size(1237, 768);
            if (AppGlobal.DevToolsEnabled())
                App.SystemMenu.SystemMenuHelper.AddMenuItems(this);
        }

        private void RenderModels()
        {
            JObject data = new JObject();
            data.Add("appTitle", AppSettingsHost.IconProvider.AppTitle);
            data.Add("accountId", Config.AccountID);
            data.Add("operatorId", Config.OperatorID);
            data.Add("operatorName", Config.OperatorName);
            data.Add("groupId", Config.GroupID);
            data.Add("serverurl", Config.ServerURL);
            data.Add("uploadUrl", Config.UploadURL);
            data.Add("faceurl", Config.FaceURL);
            data.Add("avatarurl", Config.AvatarURL);
            data.Add("avatar", Config.Avatar);
            data.Add("mpHost", Config.MPHost);
            data.Add("weChatHost", Config.WeChatHost);
            data.Add("weChatMode", Config.WeChatMode);
            data.Add("customerFieldsName", Config.CustomerFieldsName);
            // The permission value is turned into a string by the helper before it goes to the
            // page.
            data.Add("accountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
            var operators = OperatorCacheManager.GetOperators();
            // A null operator cache is sent as JSON null; otherwise the whole collection is
            // serialized.
            data.Add("operators", operators == null ? null : JToken.FromObject(operators));
            // Formatting.None keeps the JSON on one line, and it is pasted directly into the
            // script as an object literal argument.
            ExecuteJavascript("frmContacts.renderModels(" + data.ToString(Formatting.None) + ")");
        }

        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            // Without a token, no request is made and the caller gets an empty string.
            TokenItem token = SettingCacheManager.GetWAccessToken(true);
            if (token == null)
                return "";

            Dictionary<string, string> parameters = new Dictionary<string, string>();
            // The data entry is null when obj is null; otherwise it is the compact JSON,
            // URL-encoded.
            parameters.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            // The tick value differs on each call, so no two request URLs are the same.
            string url = string.Concat(new object[]
            {
                "", Config.WeChatHost, "/api/", method,
                "?accountId=", Config.AccountID,
                "&t=", DateTime.Now.Ticks,
                "&access_token=", token.token
            });
            return RequestCommon.HttpGet(url, act, parameters, file);
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // OnLoadEnd also fires for subframes, and only the main frame's load should render
                // the models.
                if (!e.Frame.IsMain)
                    return;
                RenderModels();
            }
            catch (Exception ex)
            {
                // Exceptions are logged here rather than left to escape the browser event.
                LogHelper.Log("frmContacts OnLoadEnd: " + ex.ToString());
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Normal message handling runs first; the dev tools check only adds to it.
            base.WndProc(ref m);
            if (m.Msg == App.SystemMenu.SystemMenuHelper.WmSysCommand && (int)m.WParam == App.SystemMenu.SystemMenuHelper.CustomItemId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        //界面类(构造函数)
        public frmContacts()
        {
            InitializeComponent();
            this.LoadHandler.OnLoadEnd += LoadHandler_OnLoadEnd;
            // Every drag entering the browser gets a true return value, which in CEF cancels the
            // default drag handling.
            this.DragHandler.OnDragEnter += (s, args) => args.SetReturnValue(true);
        }

        //销毁窗体, 让资源更快地释放.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        { 
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 630);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MinimumSize = new Size(1024, 622);
            this.Name = "frmContacts";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmContacts";
            this.Load += new System.EventHandler(this.frmContacts_Load);
            this.ResumeLayout(false);
        }
    }
}
