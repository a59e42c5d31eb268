/*
 * Hosts a Chromium chat page in a WinForms window and links it to backend HTTP services. When the
 * main frame finishes loading, SetChatConfig turns account, operator and URL settings from Config
 * into JSON and passes it to the page's SetChatConfig function. Each request method builds a URL
 * from a Config host, AccountID and a tick count, then calls RequestCommon.HttpGetData. The two
 * WeChat methods first get an access token from SettingCacheManager and return an empty string
 * when none is found.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using ThoughtWorks.QRCode.Codec;
using ThoughtWorks.QRCode.Codec.Data;
using System.Data.SQLite;
using System.Web;
using System.Xml;
using System.Management;
using Microsoft.DirectX.DirectSound;
using System.IO.Compression;
using WCClient.Code;
using WCClient.Code.Common;
using Net.HtmlUI;
using ChromeUI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.WXEmotion;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public class frmRecentChat : WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// For the three listed AccountID values this calls Win32.AppCancel with the form; for any
        /// other account the load handler does nothing.
        /// </summary>
        private void frmRecentChat_Load(object sender, EventArgs e)
        {
            if (Config.AccountID == 100000 || Config.AccountID == 100005 || Config.AccountID == 100162)
            {
                Win32.AppCancel(this);
            }
        }
        
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 729);
            this.Name = "多客服平台";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "多客服平台";
            this.Load += new System.EventHandler(this.frmRecentChat_Load);
            this.ResumeLayout(false);
        }

        private void LoadHandler_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the main frame triggers SetChatConfig, so subframes that finish loading do
                // not send the config again.
                var isMain = e.Frame.IsMain;
                if (isMain)
                {
                    this.SetChatConfig();
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here rather than thrown out of the browser callback.
                LogHelper.Log("LoadHandler_OnLoadEnd:" + ex.ToString());
            }
        }

        /// <summary>
        /// 获取微信公众平台JS访问后台
        /// </summary>
        public string RecentChatHttpRequest(string act, Dictionary<string, string> dicdata)
        {
            // Ticks makes each URL different, so two identical calls made a moment apart still
            // carry different t values.
            string httpurl = Config.ServerURL + "?accountid=" + Config.AccountID + "&t=" + System.DateTime.Now.Ticks;
            string recvstr = RequestCommon.HttpGetData(httpurl, act, dicdata);
            return recvstr;
        }

        /// <summary>
        /// 微信公众平台接口请求
        /// </summary>
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // The call with false is tried first. Only if it returns null is the call repeated
            // with true, and a second null skips the request and returns "".
            TokenItem mpt = WCClient.Code.SettingCacheManager.GetMPAccessToken(false);
            if (mpt == null)
            {
                mpt = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            }
            if (mpt == null)
            {
                return "";
            }
            
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // A null obj is sent as a null data value; otherwise it is serialized to JSON and
            // URL-encoded.
            dic.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            string httpurl = Config.MPHost + "?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks + "&access_token=" + mpt.token;
            string recvstr = RequestCommon.HttpGetData(httpurl, act, dic, file);
            return recvstr;
        }

        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            // GetWAccessToken is called once, with true, and its token is only checked for null.
            // It is never added to the URL, and the URL and data are built before that check.
            TokenItem mpt = WCClient.Code.SettingCacheManager.GetWAccessToken(true);
            // method is placed in the act query parameter, while act is passed to HttpGetData
            // separately.
            string httpurl = Config.WeChatHost + "?act=" + method + "&accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj)));
            string recvstr = "";
            if (mpt == null)
            {
                return recvstr;
            }
            recvstr = RequestCommon.HttpGetData(httpurl, act, dic, file);
            return recvstr;
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // base.WndProc runs first so normal painting still happens; dev tools open only for a
            // WM_PAINT whose wParam equals Win32.WM_PAINT_WPARAM.
            if (m.Msg == Win32.WM_PAINT && m.WParam.ToInt32() == Win32.WM_PAINT_WPARAM)
            {
                this.Chromium.ShowDevTools();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {

                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void SetChatConfig()
        {
            JObject chatconfig = new JObject();
            chatconfig.Add("title", AppInfo.AppTitle);
            chatconfig.Add("accountid", Config.AccountID);
            chatconfig.Add("account", Config.OperatorName);
            chatconfig.Add("groupid", Config.GroupID);
            chatconfig.Add("permission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
            chatconfig.Add("operatorid", Config.OperatorID);
            List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
            // A null operator list becomes JSON null rather than an empty array.
            chatconfig.Add("operators", operators == null ? null : JToken.FromObject(operators));
            chatconfig.Add("mp_url", Config.MPHost);
            chatconfig.Add("serverurl", Config.ServerURL);
            chatconfig.Add("fieldsname", Config.CustomerFieldsName);
            chatconfig.Add("hosturl", Config.WeChatHost);
            chatconfig.Add("uploadurl", Config.UploadURL);
            chatconfig.Add("faceurl", Config.FaceURL);
            chatconfig.Add("avatarurl", Config.AvatarURL);
            chatconfig.Add("avatar", Config.Avatar);
            // JsonConvert.ToString escapes the compact JSON and wraps it in single quotes, so the
            // page gets one string literal, as in SetChatConfig('{"title":...}'), and must parse
            // it itself.
            this.ExecuteJavascript("SetChatConfig(" + JsonConvert.ToString(chatconfig.ToString(Newtonsoft.Json.Formatting.None), '\'') + ");");
        }
    }
}
