/*
 * Hosts the contacts page in an embedded Chromium browser and links it to the service. When the
 * main frame finishes loading, the account, operator and URL settings are packed into one JSON
 * object and passed to the page's throwKfParams function. WeChatKfHttpRequest builds an API URL
 * carrying a cached access token and returns the response text. On form load, the minimum size is
 * set and, if dev tools are enabled, a hot key is registered; WndProc turns that hot key into
 * opening the dev tools.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Web;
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
using WCClient.Resources;

namespace WCClient.Forms
{
    public partial class frmContacts : WinFormium
    {
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            TokenItem tokenItem = SettingCacheManager.GetWAccessToken(true);
            bool flag = tokenItem == null;
            string text;
            // With no cached token, no request is sent and the caller gets an empty string.
            if (flag)
            {
                text = "";
            }
            else
            {
                Dictionary<string, string> dictionary = new Dictionary<string, string>();
                // The body is compact JSON, URL-encoded, under post_data; a null obj sends a null
                // value.
                dictionary.Add("post_data", (obj == null) ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
                // The current tick count in "_" makes each request URL differ from the one before.
                string text2 = string.Concat(new object[]
                {
                    Config.WeChatHost,
                    "api/",
                    method,
                    "?service_id=",
                    Config.AccountID,
                    "&_=",
                    DateTime.Now.Ticks,
                    "&access_token=",
                    tokenItem.token
                });
                text = RequestCommon.HttpGet(text2, act, dictionary, file);
            }
            return text;
        }

        private void OnBrowserLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the main frame triggers the handoff, so loading subframes does not resend
                // the parameters.
                bool flag = e.Frame.IsMain;
                if (flag)
                {
                    SendKfParams();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so they do not escape the browser's load
                // callback.
                LogHelper.Log("异常：" + ex.ToString());
            }
        }

        private void SendKfParams()
        {
            JObject jObject = new JObject();
            jObject.Add("kfmpmodel", (JToken)AppResources.AppTitle);
            jObject.Add("kfapi", (JToken)Config.AccountID);
            jObject.Add("kfoperid", (JToken)Config.OperatorID);
            jObject.Add("kfopername", (JToken)Config.OperatorName);
            jObject.Add("kfgroupid", (JToken)Config.GroupID);
            jObject.Add("kfserverapi", (JToken)Config.ServerURL);
            jObject.Add("kfuploadapi", (JToken)Config.UploadURL);
            jObject.Add("kface", (JToken)Config.FaceURL);
            jObject.Add("kfavatar", (JToken)Config.AvatarURL);
            jObject.Add("kfmid", (JToken)Config.Avatar);
            jObject.Add("kfmpapi", (JToken)Config.MPHost);
            jObject.Add("kfpath", (JToken)Config.WeChatHost);
            jObject.Add("kfcsrole", Config.WeChatMode);
            jObject.Add("kfcustomfields", (JToken)Config.CustomerFieldsName);
            jObject.Add("kfpermission", (JToken)PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
            List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
            // With no cached operators, kfsvactions becomes a JSON null.
            jObject.Add("kfsvactions", (operators == null) ? null : JToken.FromObject(operators));
            // The page must define throwKfParams; the serialized object is placed in the script as
            // a literal argument.
            base.ExecuteJavascript("throwKfParams(" + JsonConvert.SerializeObject(jObject, Formatting.None) + ")");
        }

        private void OnFormLoad(object sender, EventArgs e)
        {
            // This runs on Load, after InitializeComponent, so it replaces the 1024x622 minimum
            // set there.
            base.MinimumSize = new Size(1237, 768);
            bool devToolsEnabled = AppGlobal.DevToolsEnabled();
            if (devToolsEnabled)
            {
                HotKeyHelper.RegisterHotKey(this);
            }
        }

        #region 初始化界面
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base handler runs first; dev tools open only for the dev-tools hot key id.
            bool flag = m.Msg == HotKeyHelper.WM_HOTKEY && (int)m.WParam == HotKeyHelper.DevToolsHotKeyId;
            if (flag)
            {
                base.Chromium.ShowDevTools(null);
            }
        }

        protected override void Dispose(bool disposing)
        {
            bool flag = disposing && this.components != null;
            if (flag)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The browser context menu is cleared and its commands are marked handled. Returning true
        /// from OnDragEnter cancels drags into the page.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6f, 12f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1008, 630);
            this.Margin = new Padding(2, 2, 2, 2);
            this.MinimumSize = new Size(1024, 622);
            this.Name = "frmContacts";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmContacts";
            base.LoadHandler.OnLoadEnd += new CfxOnLoadEndEventHandler(this.OnBrowserLoadEnd);
            base.Chromium.ContextMenuHandler.OnBeforeContextMenu += delegate (object sender, CfxOnBeforeContextMenuEventArgs e)
            {
                e.Model.Clear();
            };
            base.Chromium.ContextMenuHandler.OnContextMenuCommand += delegate (object sender, CfxOnContextMenuCommandEventArgs e)
            {
                e.SetReturnValue(true);
            };
            base.DragHandler.OnDragEnter += delegate (object sender, CfxOnDragEnterEventArgs e)
            {
                e.SetReturnValue(true);
            };
            this.Load += new EventHandler(this.OnFormLoad);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
