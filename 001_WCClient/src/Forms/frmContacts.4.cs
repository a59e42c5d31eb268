/*
 * Runs a Chromium-hosted contacts window. On load it raises the minimum size and, when dev tools
 * are enabled, registers a hotkey that WndProc later turns into opening the dev tools. Each time
 * the main frame finishes loading, the account, operator and server settings are packed into one
 * JSON object and handed to the page's initUserInfo function. WeChatKfHttpRequest gets a cached
 * access token and sends its JSON argument, URL-encoded in a "data" header, to the WeChat host.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Web;
using Chromium.Remote;
using Chromium.Remote.Event;

namespace WCClient.Forms
{
    public partial class frmContacts : WinFormium
    {
        //窗口加载完成
        private void frmContacts_Load(object sender, EventArgs e)
        {
            // Load runs after InitializeComponent, so this replaces the smaller 1024x622 minimum
            // set there.
            this.MinimumSize = new Size(1237, 768);

            if (AppGlobal.DevToolsEnabled())
            {
                DevToolsHotKey.Register(this);
            }
        }

        //向页面传递用户信息
        private void InitUserInfo()
        {
            var obj = new JObject();
            obj.Add("app_title", HostApp.AppTitle);
            obj.Add("account_id", Config.AccountID);
            obj.Add("operator_id", Config.OperatorID);
            obj.Add("operator_name", Config.OperatorName);
            obj.Add("group_id", Config.GroupID);
            obj.Add("server_url", Config.ServerURL);
            obj.Add("upload_url", Config.UploadURL);
            obj.Add("face_url", Config.FaceURL);
            obj.Add("avatar_url", Config.AvatarURL);
            obj.Add("avatar", Config.Avatar);
            obj.Add("mp_host", Config.MPHost);
            obj.Add("weChat_host", Config.WeChatHost);
            obj.Add("wechat_mode", (int)Config.WeChatMode);
            obj.Add("customer_fields_name", Config.CustomerFieldsName);
            obj.Add("account_permission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
            List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
            // A null operator cache is sent to the page as JSON null rather than an empty array.
            obj.Add("operators", operators == null ? null : JToken.FromObject(operators));
            // The JSON is inlined as a JavaScript object literal; the second argument is always an
            // empty string.
            this.ExecuteJavascript(string.Format("initUserInfo({0},\"{1}\")", JsonConvert.SerializeObject(obj, Formatting.None), ""));
        }

        //javascript调用C#静态和实例方法
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            TokenItem item = SettingCacheManager.GetWAccessToken(true);
            // Without a token no request is made and the caller gets an empty string.
            if (item == null)
            {
                return "";
            }

            var headers = new Dictionary<string, string>();
            // A null obj leaves the header value null.
            headers.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));


            // The tick count makes every URL distinct between calls; the token travels in the
            // query string.
            var url = $"{Config.WeChatHost}/{method}/{Config.AccountID}?t={DateTime.Now.Ticks}&token={item.token}";
            string res = RequestCommon.HttpGet(url, act, headers, file);
            return res;
        }


        //完成加载
        private void Chromium_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {            
            try
            {
                // Sub-frame loads are skipped, so the page is initialised once per main-frame
                // load.
                if (!e.Frame.IsMain) return;

                InitUserInfo();
            }
            catch(Exception ex)
            {
                LogHelper.Log("frmContacts_Load:" + ex.ToString());
            }
        }


        //快捷键打开开发者工具
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Only the registered hotkey id opens the dev tools; other hotkey messages fall
            // through.
            if (m.Msg == DevToolsHotKey.WM_HOTKEY && (int)m.WParam == DevToolsHotKey.HotKeyId)
            {
                this.Chromium.ShowDevTools();
            }
        }


        //释放图片
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

      

        //窗口初始化
        private void InitializeComponent()
        {
            this.SuspendLayout();

            this.Margin = new Padding(2);
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new Size(1008, 630);
            this.MinimumSize = new Size(1024, 622);
            this.Name = "frmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmMain";

            this.Load += new EventHandler(frmContacts_Load);

            this.ResumeLayout(false);
        }
    }
}
