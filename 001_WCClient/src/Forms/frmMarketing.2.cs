/*
 * Hosts an HTML user interface in a Chromium-based form and connects it to the application's
 * settings and to server request endpoints. When the top-level frame finishes loading, account,
 * operator, host and permission settings are serialized to JSON and assigned to the page's global
 * _JsContext variable. Developer tools are enabled at form load and opened on a child-window left
 * click, but only when AppGlobal.DevToolsEnabled() allows it. The request methods share one
 * pattern: a handler URL carrying the account ID and the current tick count, a URL-encoded JSON
 * "tag" parameter, and a call into RequestCommon. Get and Post are standalone synchronous HTTP
 * helpers.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using Chromium;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data;
using System.Data.SQLite;

namespace WCClient.Forms
{
    public partial class frmMarketing : WinFormium
    {

        /// <summary>
        /// Runs after each frame load but acts only for the main frame, so subframe loads do not
        /// redefine _JsContext. Any exception, for example from a settings read, is logged with the
        /// "OnLoaded:" prefix and not rethrown, which leaves the page without _JsContext.
        /// </summary>
        private void contextMenu(object a, Chromium.Event.CfxOnLoadEndEventArgs b)
        {
            
            try
            {
                if (b.Frame.IsMain)
                {
                    //注册一个托管对象到js环境
                    var obj = new JObject();
                    obj.Add("AppTitle", AppInfo.AppTitle);
                    obj.Add("AccountID", Config.AccountID);
                    obj.Add("OperatorID", Config.OperatorID);
                    obj.Add("OperatorName", Config.OperatorName);
                    obj.Add("GroupID", Config.GroupID);
                    obj.Add("ServerURL", Config.ServerURL);
                    obj.Add("WebURL", Config.WebURL);
                    obj.Add("StaticHost", Config.StaticHost);
                    obj.Add("ServerDomain", Config.ServerDomain);
                    obj.Add("UploadURL", Config.UploadURL);
                    obj.Add("StyleURL", Config.StyleURL);
                    obj.Add("FaceURL", Config.FaceURL);
                    obj.Add("AvatarURL", Config.AvatarURL);
                    obj.Add("Avatar", Config.Avatar);
                    // JToken.FromObject nests the settings as a JSON object rather than a string,
                    // so page script can read their fields directly.
                    obj.Add("UserSetting", JToken.FromObject(Config.UserSetting));
                    obj.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                    obj.Add("MPHost", Config.MPHost);
                    obj.Add("WeChatHost", Config.WeChatHost);
                    obj.Add("WeiboHost", Config.WeiboHost);

                    // The cache key is built as "NavigationType" + 4, which gives
                    // "NavigationType4"; the resulting list is embedded as a JSON array.
                    var list = SettingCacheManager.GetCacheList<DictionaryItem>("NavigationType" + 4, "");
                    obj.Add("NavigationType", JToken.FromObject(list));

                    //执行JS代码,''里面是代码
                    ExecuteJavascript("var _JsContext =" + JsonConvert.SerializeObject(obj, Formatting.None) + ";");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("OnLoaded:" + ex.ToString());
            }
        }

        /// <summary>
        /// When dev tools are disabled, the handler returns without calling EnableDevTools, so the
        /// form behaves as a plain window.
        /// </summary>
        private void frmMarketing_Load(object sender, EventArgs e)
        {
            var DevToolsEnabled = AppGlobal.DevToolsEnabled();

            if (!DevToolsEnabled)
                return;

            NativeMethods.EnableDevTools(this);
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base call runs first so the form handles every message normally before any
            // dev-tools check.
            base.WndProc(ref m);

            // A child window reports a left mouse press to this form through WM_PARENTNOTIFY, and
            // that press opens the developer tools when they are enabled.
            if (m.Msg == NativeMethods.WM_PARENTNOTIFY && (int)m.WParam == NativeMethods.WM_LBUTTONDOWN && AppGlobal.DevToolsEnabled())
            {
                Chromium.ShowDevTools();
            }
        }

        #region 接收微信协程调用的方法

        /// <summary>
        /// The URL is built on MPHost with act=getWxToken in the query. The act argument goes
        /// separately to HttpGetData, and Ticks makes each URL distinct. A null obj sends a null
        /// tag instead of throwing.
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, Newtonsoft.Json.Linq.JObject obj, string file = "")
        {
            Dictionary<string, string> parame = null;
            string url = Config.MPHost + "/User.ashx?act=getWxToken&Digest=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
            parame = new Dictionary<string, string>();
            parame.Add("tag", obj == null ? null : System.Web.HttpUtility.UrlEncode(obj.ToString(Formatting.None)));  //json序列化
            var json = RequestCommon.HttpGetData(url, act, parame, file);
            return json;
        }

        /// <summary>
        /// Same request shape as WeChat_Token_HttpRequest, but addressed to ServerURL with
        /// act=WeChatHttpRequest.
        /// </summary>
        public string WeChatHttpRequest(string act, Newtonsoft.Json.Linq.JObject obj, string file = "")
        {
            Dictionary<string, string> parame = null;
            string url = string.Format("{0}/User.ashx?act=WeChatHttpRequest&Digest={1}&Ticks={2}",
                Config.ServerURL,
                Config.AccountID,
                DateTime.Now.Ticks);
            parame = new Dictionary<string, string>();
            parame.Add("tag", obj == null ? null : System.Web.HttpUtility.UrlEncode(obj.ToString(Formatting.None)));  //json序列化
            var json = RequestCommon.HttpGetData(url, act, parame, file);
            return json;
        }

        /// <summary>
        /// Gets the access token with GetWAccessToken(true) and returns an empty string without any
        /// request when it is null. Otherwise the token and method go into the WeChatHost query,
        /// and RequestCommon.HttpGet is used instead of HttpGetData.
        /// </summary>
        public string WeChatKfHttpRequest(string method, string act, Newtonsoft.Json.Linq.JObject obj, string file = "")
        {
            Dictionary<string, string> parame = null;

            var token = SettingCacheManager.GetWAccessToken(true);
            var retry = token == null;
            var json = "";
            if (retry)
            {
                return json;
            }
            parame = new Dictionary<string, string>();
            parame.Add("tag", obj == null ? null : System.Web.HttpUtility.UrlEncode(obj.ToString(Formatting.None)));  //json序列化
            string url = string.Format("{0}/User.ashx?act=WeChatKfHttpRequest&method={1}&Digest={2}&Ticks={3}&token={4}",
                Config.WeChatHost,
                method,
                Config.AccountID,
                DateTime.Now.Ticks,
                token.token);
            json = RequestCommon.HttpGet(url, act, parame, file);
            return json;
        }

        /// <summary>
        /// Asks for the token first with false and, only if that yields null, again with true. If
        /// both calls return null, the method returns an empty string and sends nothing.
        /// </summary>
        public string WeChatProgramClientHttpRequest(string act, Newtonsoft.Json.Linq.JObject obj, string file = "")
        {
            TokenItem token = SettingCacheManager.GetMPAccessToken(false);
            if (token == null)
            {
                token = SettingCacheManager.GetMPAccessToken(true);
            }
            if (token == null)
            {
                return "";
            }
            Dictionary<string, string> parame = null;
            string url = string.Format("{0}/User.ashx?act=WeChatProgramClientHttpRequest&Digest={1}&Ticks={2}&token={3}",
                Config.MPHost,
                Config.AccountID,
                DateTime.Now.Ticks,
                token.token);
            parame = new Dictionary<string, string>();
            parame.Add("tag", obj == null ? null : System.Web.HttpUtility.UrlEncode(obj.ToString(Formatting.None)));  //json序列化
            var json = RequestCommon.HttpGetData(url, act, parame, file);
            return json;
        }

        /// <summary>
        /// Performs a blocking GET and reads the whole body as a string. GetResponse throws
        /// WebException on failure status codes, and this method does not catch it.
        /// </summary>
        public string Get(string url)
        {
            string html = "";
            System.Net.HttpWebRequest httpRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
            System.Net.HttpWebResponse httpResponse = (System.Net.HttpWebResponse)httpRequest.GetResponse();
            using (var myStream = httpResponse.GetResponseStream())
            {
                using (var sr = new System.IO.StreamReader(myStream))
                {
                    html = sr.ReadToEnd();
                }
            }
            return html;
        }

        /// <summary>
        /// ContentLength must equal the UTF-8 byte count, not the string length. For example, "a=中"
        /// has 3 characters but 5 bytes: 2 for "a=" and 3 for 中.
        /// </summary>
        public string Post(string posturl, string strParam)
        {

            var encoding = System.Text.Encoding.GetEncoding("utf-8");

            byte[] bytes = encoding.GetBytes(strParam);

            var request = System.Net.WebRequest.Create(posturl) as System.Net.HttpWebRequest;

            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;

            System.IO.Stream stream = null;

            try
            {
                // The body must be written and the request stream closed before GetResponse is
                // called, because the request is sent only after its declared length has been
                // supplied.
                stream = request.GetRequestStream();
                stream.Write(bytes, 0, bytes.Length);
                stream.Close();
            }
            catch (Exception)
            {
                throw;
            }
            var response = request.GetResponse() as System.Net.HttpWebResponse;

            // The response is decoded as UTF-8 explicitly, matching the encoding of the request
            // body.
            var reader = new System.IO.StreamReader(response.GetResponseStream(), encoding);

            var result = reader.ReadToEnd();
            reader.Close();
            response.Close();

            return result;
        }

        #endregion

        #region 接口方法的实现

        /// <summary>
        /// The designer components container is released only on explicit disposal; the base class
        /// is always disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
		private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmMarketing
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 561);
            this.MinimumSize = new System.Drawing.Size(1024, 600);
            this.Name = "frmMarketing";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmMarketing";
            this.Load += new System.EventHandler(this.frmMarketing_Load);
            this.ResumeLayout(false);
           
        }

        #endregion

    }
}
