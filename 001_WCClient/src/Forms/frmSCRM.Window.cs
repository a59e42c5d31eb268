/*
 * Hosts the form's embedded Chromium page and connects it to the desktop side. The constructor
 * wires load, popup, context-menu and drag handlers and exposes a JsSCrmObject to page script.
 * When a page finishes loading, OnLoadEnd gathers account, permission, URL and cached operator and
 * dictionary data into one JSON object and passes it to the page's parseSetting function. Three
 * request helpers build time-stamped URLs from Config and send JSON parameters through
 * RequestCommon.HttpGetData. Popups are cancelled and their target URL is handed to
 * CheckData.OpenBrowser, and a dev-tools hotkey is registered at load only when
 * AppGlobal.DevToolsEnabled allows it.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using Chromium;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Chromium.Event;
using System.Drawing;

namespace WCClient.Forms
{
    public partial class frmSCRM : WinFormium
    {
        /// <summary>
        /// Designer container; Dispose releases it only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public frmSCRM()
        {
            // Runs first so the title set on the next line replaces the designer's placeholder
            // Text.
            InitializeComponent();
            this.Text = Properties.Settings.Default.Language.AppTitle();
            this.Icon = Properties.Resources.Icon;
            this.LoadHandler.OnLoadEnd += new CfxOnLoadEndEventHandler(OnLoadEnd);
            // Page script reaches this form through the global name JsSCrmObject, which is built
            // with this form instance.
            this.Chromium.GlobalObject.Add("JsSCrmObject", new WCClient.Code.JSObjects.JsSCrmObject(this));
            this.Load += new EventHandler(frmSCRM_Load);
            this.Chromium.LifeSpanHandler.OnBeforePopup += new Chromium.Event.CfxOnBeforePopupEventHandler(OnBeforePopup);
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += new Chromium.Event.CfxOnBeforeContextMenuEventHandler(OnBeforeContextMenu);
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += new Chromium.Event.CfxOnContextMenuCommandEventHandler(OnContextMenuCommand);
            // Returning true from drag-enter cancels the drag, so items dropped on the page are
            // not opened in it.
            this.DragHandler.OnDragEnter += new Chromium.Event.CfxOnDragEnterEventHandler((o, args) => { args.SetReturnValue(true); }); //禁止拖拽打开
        }

        private void frmSCRM_Load(object sender, EventArgs e)
        {
            // The hotkey is registered only when dev tools are enabled at load time.
            if (AppGlobal.DevToolsEnabled())
            {
                HotKeyHelper.RegisterDevToolsHotKey(this);
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Base handling runs first; the hotkey check afterwards only inspects the message.
            base.WndProc(ref m);

            if (m.Msg == HotKeyHelper.WM_HOTKEY)
            {

                // WParam holds the id of the hotkey that fired, which separates the dev-tools key
                // from any other registered hotkey.
                bool key_f12 = m.WParam.ToInt32() == HotKeyHelper.DevToolsHotKeyId;
                if (key_f12)
                {
                    Chromium.ShowDevTools();
                }
            }
        }

        /// <summary>
        /// 页面加载后
        /// </summary>
        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject obj = new JObject();
                obj.Add("AppTitle", Language.AppTitle);
                obj.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                obj.Add("WeChatHost", Config.WeChatHost);
                obj.Add("ServerUrl", Config.ServerURL);
                obj.Add("hideClueTip", Properties.Settings.Default.HideClueFunctionTip);//显示线索编辑后提示
                obj.Add("GroupID", Config.GroupID);
                // The role is looked up by RoleID as a string key; a missing entry sends an empty
                // string.
                var role = OperatorCacheManager.GetCacheModel<RoleItem>(Config.RoleID.ToString());
                obj.Add("RoleItem", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                obj.Add("Avatar", Config.Avatar);
                obj.Add("AccountId", Config.AccountID);
                obj.Add("AccountName", Config.OperatorName);
                obj.Add("OperatorID", Config.OperatorID);
                var simples = OperatorCacheManager.GetCacheList<SimpleOperatorItem>();
                // A missing or empty operator list is sent as JSON null, not as an empty array.
                obj.Add("OperatorNames", simples == null || simples.Count == 0 ? null : JToken.FromObject(simples));
                obj.Add("CustomerFieldsName", Config.CustomerFieldsName);
                obj.Add("CustomerVisibleFields", Config.CustomerVisibleFields);//字段显示属性列
                List<DictionaryItem> ProfessionItems = SettingCacheManager.GetCacheList<DictionaryItem>(DictionaryType.Profession + "");
                obj.Add("TYPE_OF_POST", JToken.FromObject(ProfessionItems));//职位选项
                obj.Add("UploadUrl", Config.UploadURL);
                obj.Add("FaceUrl", Config.FaceURL);
                obj.Add("AvatarUrl", Config.AvatarURL);
                obj.Add("MPHost", Config.MPHost);//公众号平台的地转
                // Serialized compactly, then wrapped by ToString as a single-quoted, escaped
                // literal, so parseSetting receives a string; a value such as x'y is written as
                // x\'y and cannot end the literal early.
                string json = JsonConvert.SerializeObject(obj, Formatting.None);
                string jsonLiteral = JsonConvert.ToString(json, '\'');
                ExecuteJavascript($"parseSetting({jsonLiteral})");
            }
            catch (Exception ex)
            {
                // On any failure the error is logged and parseSetting is not called.
                LogHelper.Log("Language Exception:" + ex.ToString());
            }
        }

        /// <summary>
        /// 调用微信公众平台API接口。这里将自动检查Token是否失效，是否要自动重新获取。
        /// 方法调用成功时返回它输出的数据，否则返回空字符串。
        /// </summary>
        /// <param name="act">接口方法名称</param>
        /// <param name="obj">接口使用的参数，为JObject类型</param>
        /// <param name="file">上传文件时用到的文件路径</param>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            string retval = "";
            // Without a token no request is sent and the empty string is returned.
            if (token == null) return retval;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // A null obj sends jsonstr with a null value; otherwise the compact JSON is
            // URL-encoded.
            dic.Add("jsonstr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            //请求Url = Cloud域名 + Act + AccountID + TimeTicks + Token
            string url = $"{Config.MPHost}/cgi-bin/token/{Config.AccountID}/{DateTime.Now.Ticks}/{token.token}";
            retval = WCClient.Code.RequestCommon.HttpGetData(url, act, dic, file);
            return retval;
        }

        /// <summary>
        /// 发起一个标准的客户端Api接口请求。
        /// </summary>
        /// <param name="act">接口名称</param>
        /// <param name="obj">接口参数</param>
        /// <param name="file">上传文件时对应的本地路径</param>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            var dic = new Dictionary<string, string>();
            dic.Add("jsonstr", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            //请求Url = Cloud域名 + Act + AccountID + TimeTicks
            string url = $"{Config.ServerURL}/{Config.AccountID}/{DateTime.Now.Ticks}";
            return WCClient.Code.RequestCommon.HttpGetData(url, act, dic, file);
        }

        /// <summary>
        /// Unlike the two helpers above, jsonstr here is sent without URL encoding, act is empty,
        /// and groupid defaults to 1.
        /// </summary>
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("groupid", groupid.ToString());
            dic.Add("jsonstr", Newtonsoft.Json.JsonConvert.SerializeObject(parms, Formatting.None));
            string url = $"{Config.ServerURL}/settings/{Config.AccountID}/{System.DateTime.Now.Ticks}";
            return RequestCommon.HttpGetData(url, "", dic);
        }

        private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true cancels the popup, so no new Chromium window opens; a non-empty
                // target URL goes to OpenBrowser instead.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    WCClient.Code.Common.CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmSCRM--OnBeforePopup:" + ex.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form starts maximized; when restored it is centered and cannot shrink below
        /// MinimumSize.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(756, 609);
            this.MinimumSize = new System.Drawing.Size(772, 648);
            this.Name = "frmSCRM";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmSCRM";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);
        }
    }
}
