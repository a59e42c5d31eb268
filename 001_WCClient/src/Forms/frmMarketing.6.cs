/*
 * Supplies the window setup, a one-time page initialisation and HTTP helpers for a Chromium-hosted
 * marketing form. When the main frame finishes loading, it gathers account, operator, server
 * address and cached menu settings from Config and SettingCacheManager into one JSON object and
 * hands it to the page's JavaScript. A dev-tools hotkey is registered on load only when enabled,
 * and WndProc opens the dev tools when that hotkey message arrives. The request helpers build
 * account-scoped URLs with a tick timestamp and pass URL-encoded JSON through RequestCommon; Get
 * and Post are raw HttpWebRequest calls.
 */
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Microsoft.Win32;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using ThoughtWorks.QRCode.Codec;
using ThoughtWorks.QRCode.Codec.Data;
using ThoughtWorks.QRCode.Codec.Util;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.DataBase;
using Newtonsoft.Json;
using System.Net;
using WCClient.Code.Common;
using WCClient.Code.WxJsSdk;
using System.Web;
using WCClient.Code.Scripts;
using ChromeUI;
using WCClient.Code.CustomMenus;

namespace WCClient.Forms
{
    public partial class frmMarketing : WinFormium
    {
        /*========================================================
         * control
        =======================================================*/
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1008, 561);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "frmMarketing";
            Load += new EventHandler(frmMarketing_Load);
            Name = "frmMarketing";
            MinimumSize = new System.Drawing.Size(1024, 600);
            ResumeLayout(false);
        }

        /*========================================================
        * Page Init
        =======================================================*/
        private void Chromium_LoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframes also raise load-end; without this check InitPage would run again for
                // every iframe that loads.
                if (e.Frame.IsMain)
                {
                    JObject user = new JObject();
                    // The whole UserSetting object is serialized as a nested JSON token rather
                    // than a single string value.
                    user.Add("locale", JToken.FromObject(WCClient.Code.Config.UserSetting));

                    user.Add("permission", WCClient.Code.PermissionHelper.GetAccountPermissionString(WCClient.Code.Config.AccountPermission));

                    user.Add("id", WCClient.Code.Config.AccountID);
                    user.Add("gid", WCClient.Code.Config.GroupID);
                    user.Add("acname", AppInfo.AppTitle);
                    user.Add("name", WCClient.Code.Config.OperatorName);
                    user.Add("oid", WCClient.Code.Config.OperatorID);
                    user.Add("farea", WCClient.Code.Config.ServerDomain);
                    user.Add("area", WCClient.Code.Config.ServerURL);
                    user.Add("web", WCClient.Code.Config.WebURL);
                    user.Add("upload", WCClient.Code.Config.UploadURL);
                    user.Add("host", WCClient.Code.Config.StaticHost);//本地数据接口地址
                    user.Add("weibo", WCClient.Code.Config.WeiboHost);
                    user.Add("style", WCClient.Code.Config.StyleURL);//本地样式文件地址
                    user.Add("weixin", WCClient.Code.Config.WeChatHost);
                    user.Add("local", WCClient.Code.Config.MPHost);
                    user.Add("face", WCClient.Code.Config.FaceURL);

                    user.Add("head", WCClient.Code.Config.AvatarURL);
                    user.Add("avatar", WCClient.Code.Config.Avatar);

                    // The key is built as "mnu_CMD" plus the integer 4, giving "mnu_CMD4"; the
                    // result is added as a JSON array.
                    List<DictionaryItem> menu_weixin_location = SettingCacheManager.GetCacheList<DictionaryItem>("mnu_CMD" + 4, "");
                    user.Add("gps", JToken.FromObject(menu_weixin_location));//gps配置

                    // The user object is written as compact single-line JSON and spliced in as a
                    // literal argument, e.g. InitPage({"locale":{...},"id":...}); the page script
                    // must already define MMWin.MarketingPage.Main.Header at this point.
                    ExecuteJavascript("MMWin.MarketingPage.Main.Header.InitPage(" + JsonConvert.SerializeObject(user, Formatting.None) + ");");
                }
            }
            catch (Exception ex)
            {
                // A failure is only logged, so the page is left without its InitPage data and no
                // error reaches the user.
                LogHelper.Log("InitPage error: " + ex.ToString());
            }
        }

        /*========================================================
         * control event
        =======================================================*/

        private void frmMarketing_Load(object sender, EventArgs e)
        {
            // The hotkey is registered only in this case, so the check in WndProc can match only
            // when dev tools are enabled.
            if (AppGlobal.DevToolsEnabled())
            {
                MMProperties.RegisterDevToolsHotKey(this);
            }
        }


        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // Normal message handling runs first; the hotkey check then needs both the hotkey
            // message id and the dev-tools hotkey id in WParam.
            base.WndProc(ref m);
            if (m.Msg == MMProperties.SYS_WM_HOTKEY && ((Int32)m.WParam == MMProperties.SYS_WM_HOTKEY_DEVTOOLS))
            {
                this.Chromium.ShowDevTools();
            }
        }

        /*========================================================
        * UI HTTP Request
        =======================================================*/

        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> param = null;
            String url;
            param = new Dictionary<string, string>();
            // The payload is compact JSON, URL-encoded, under the key "data"; a null obj sends a
            // null value for that key.
            param.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            // The tick count changes on every call, so repeated identical requests still produce
            // distinct URLs.
            url = WCClient.Code.Config.MPHost + "home/token?ac=token&do=cloud&ct=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return WCClient.Code.RequestCommon.HttpGetData(url, act, param, file);
        }

        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            String url;
            param.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            url = WCClient.Code.Config.ServerURL + "?ac=weixin&ct=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;
            return WCClient.Code.RequestCommon.HttpGetData(url, act, param, file);
        }

        public string WeChatKfHttpRequest(String method, String act, JObject obj, string file = "")
        {
            // With no token this returns "" rather than throwing, so callers must treat an empty
            // string as failure.
            TokenItem token = WCClient.Code.SettingCacheManager.GetWAccessToken(true);
            if (token == null)
            {
                return "";
            }
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));

            String url = WCClient.Code.Config.WeChatHost + "mmessage/cloud?method=" + method + "&ct=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks + "&token=" + token.token;
            // Unlike the other helpers, this one sends through HttpGet rather than HttpGetData.
            return WCClient.Code.RequestCommon.HttpGet(url, act, data, file);
        }

        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> param = null;
            // The token is first requested with false and then, only if that yields null, with
            // true; if both are null, "" is returned.
            TokenItem token = WCClient.Code.SettingCacheManager.GetMPAccessToken(false);
            if (token == null)
            {
                token = WCClient.Code.SettingCacheManager.GetMPAccessToken(true);
            }
            if (token == null)
            {
                return "";
            }
            param = new Dictionary<string, string>();
            param.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            String url = WCClient.Code.Config.MPHost + "wxappapi/cloud?ct=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks + "&token=" + token.token;
            return WCClient.Code.RequestCommon.HttpGetData(url, act, param, file);
        }

        /// <summary>
        /// Any exception from GetResponse, including a WebException for an error status, reaches
        /// the caller; the body is read whole as text.
        /// </summary>
        public string Get(string url)
        {
            string _result = "";
            //声明请求
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            //声明响应
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
            //获取流
            Stream stream = response.GetResponseStream();

            try
            {
                using (StreamReader reader = new StreamReader(stream))
                {
                    _result = reader.ReadToEnd();
                }
            }
            finally
            {
                // The stream is closed even if reading throws.
                stream.Close();
            }
            return _result;
        }

        public string Post(string posturl, string strParam)
        {
            // The same UTF-8 encoding is used to encode the request body and to decode the
            // response.
            Encoding encoding = System.Text.Encoding.GetEncoding("utf-8");
            //声明混合域数据请求
            WebRequest req = WebRequest.Create(posturl);
            req.Method = "POST";

            req.ContentType = "application/json";

            byte[] bs = encoding.GetBytes(strParam);
            // ContentLength is the byte count, not the character count; for example, a body
            // holding one CJK character is 3 bytes.
            req.ContentLength = bs.Length;

            Stream writer = null;
            //把数据写进stream 完成
            try
            {
                // The request stream must be written and closed before GetResponse is called,
                // which is why the using block ends first.
                using (writer = req.GetRequestStream())
                    writer.Write(bs, 0, bs.Length);
                //得到请求响应
                using (HttpWebResponse httpResp = (HttpWebResponse)req.GetResponse())
                //把响应进Stream中
                using (StreamReader strm = new StreamReader(httpResp.GetResponseStream(), encoding))
                {
                    string strContent = strm.ReadToEnd();

                    return strContent;
                }
            }
            catch (Exception)
            {
                // The rethrow keeps the original stack trace, so network and HTTP errors surface
                // to the caller unchanged.
                throw;
            }
        }


        protected override void Dispose(bool disposing)
        {
            // GWOBUZ1LhB is disposed only on an explicit dispose, not during finalization, and
            // always before the base form releases its own resources.
            if (disposing && (GWOBUZ1LhB != null))
            {
                GWOBUZ1LhB.Dispose();
            }

            base.Dispose(disposing);
        }


    }
}
