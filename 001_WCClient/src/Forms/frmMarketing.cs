/*
 * Hosts the marketing page in an embedded Chromium browser and also acts as the desktop-side
 * helper for that page. The constructor registers the load and drag handlers and the
 * `JsMarketingObject` global, then loads a local HTML page. When the main frame finishes loading,
 * the form pushes a JSON bundle of account, host and setting values into the page's
 * `window.MarketingObject.loadEnd`. The request helpers build WeChat forwarding URLs from `Config`
 * values, a tick timestamp and, for some of them, a cached access token, and hand them to
 * `RequestCommon`. For three specific accounts, a custom system-menu item opens the browser dev
 * tools through `WndProc`.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Remote.Event;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Drawing;
using System.Net;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using ICSharpCode.SharpZipLib.Zip;
using ThoughtWorks.QRCode.Codec;
using System.Data.SQLite;
using System.Media;
using App.SystemMenu;


namespace WCClient.Forms
{
    /// <summary>
    /// 营销主窗体
    /// </summary>
    public partial class frmMarketing : WinFormium
    {
        /// <summary>
        /// Holds designer components, which `Dispose` releases only when this field is non-null.
        /// </summary>
        private IContainer components = null;

        public frmMarketing()
        {
            // This must run first because it hooks `Load` to `frmMarketing_Load` and sets the
            // window size before the browser starts loading.
            InitializeComponent();
            // The handlers and the script global are registered before `LoadUrl`, so they are in
            // place when the page loads.
            this.LoadHandler.OnLoadEnd += frmMarketing_OnLoadEnd;
            this.DragHandler.OnDragEnter += frmMarketing_OnDragEnter;
            // The script-visible object is given a reference to this form.
            this.Chromium.GlobalObject.Add("JsMarketingObject", new WCClient.Code.JSObjects.JsMarketingObject(this));
            this.LoadUrl("ui/Marketing/index.html");
        }

        /// <summary>
        /// 主框架加载完后
        /// </summary>
        /// <param name="e"></param>
        void frmMarketing_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // `OnLoadEnd` fires for each frame, so only the main frame gets the data and
                // `loadEnd` is not called again for subframes.
                if (e.Frame.IsMain)
                {
                    //传全局数据到主页面
                    var obj = new JObject();

                    obj.Add("apptitle", AppSettingsHost.IconProvider.AppTitle);
                    obj.Add("accountid", Config.AccountID);
                    obj.Add("operatorid", Config.OperatorID);
                    obj.Add("operatorname", Config.OperatorName);
                    obj.Add("groupid", Config.GroupID);
                    obj.Add("webdomain", Config.ServerURL);
                    obj.Add("weburl", Config.WebURL);
                    obj.Add("staticdomain", Config.StaticHost);
                    obj.Add("serverdomain", Config.ServerDomain);
                    //上传路径
                    obj.Add("uploadurl", Config.UploadURL);
                    //表情资源
                    obj.Add("styleurl", Config.StyleURL);
                    //头像、微信头像地址
                    obj.Add("faceurl", Config.FaceURL);
                    obj.Add("avatarurl", Config.AvatarURL);
                    obj.Add("useravatar", Config.Avatar);
                    // `JToken.FromObject` embeds the settings as a nested JSON object rather than
                    // a string.
                    obj.Add("usersetting", JToken.FromObject(Config.UserSetting));
                    obj.Add("userpermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                    obj.Add("mphost", Config.MPHost);
                    obj.Add("wechathost", Config.WeChatHost);
                    obj.Add("weibohost", Config.WeiboHost);
                    
                    //字典类型列表
                    var diclist = SettingCacheManager.GetCacheList<DictionaryItem>(SettingCacheManager.cache_suffix_data+"4", "");
                    obj.Add("dictionary", JToken.FromObject(diclist));

                    // This builds a script call such as
                    // `window.MarketingObject.loadEnd({"apptitle":...},500);`. The JSON is written
                    // without indentation, so it becomes the first argument as an object literal.
                    ExecuteJavascript("window.MarketingObject.loadEnd(" +
                        JsonConvert.SerializeObject(obj, Formatting.None) + ",500);");
                }
            }
            catch (Exception ex)
            {
                //记录错误
                LogHelper.Log("AT-20210719-1143" + ex.ToString());
            }

        }

        void frmMarketing_Load(object sender, EventArgs e)
        {

            // Only these three account IDs get the custom system-menu item; every other account
            // returns before the menu is changed.
            bool sysSetting = Config.AccountID == 100000
                || Config.AccountID == 100005
                || Config.AccountID == 100162;

            if (!(sysSetting))
            {
                return;
            }

            SystemMenuHelper.AddMenuItems(this);
        }
        
        void frmMarketing_OnDragEnter(object sender, CfxOnDragEnterEventArgs args)
        {
            // This sets the handler's return value to true for every drag that enters the browser,
            // whatever data it carries.
            args.SetReturnValue(true);
        }
        
        /// <summary>
        /// 消息处理函数
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so standard system commands still work before the
            // custom menu ID is checked.
            base.WndProc(ref m);
            if (m.Msg == SystemMenuHelper.WmSysCommand
                && (int)m.WParam == SystemMenuHelper.CustomItemId)
            {
                // This opens the Chromium dev tools; the menu item that sends this ID is added
                // only in `frmMarketing_Load`.
                Chromium.ShowDevTools();
            }
        }

        /// <summary>
        /// 获取公众平台Token请求，所有导购处理的Token请求都是这个
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dict = null;
            dict = new Dictionary<string, string>();
            // The single "data" entry holds the compact JSON, URL-encoded, or null when `obj` is
            // null.
            dict.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            var url = "http://" + Config.MPHost + "account/" + Config.AccountID + "/weixinforward"
                + "?t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dict, file);
        } 


        /// <summary>
        /// 发起微信Http请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dict = null;
            dict = new Dictionary<string, string>();
            dict.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            // Unlike the method above, this path starts from `Config.ServerURL`, which carries its
            // own scheme. It also sends the same "data" entry through `HttpGetData`.
            var url = Config.ServerURL
                + "account/" + Config.AccountID + "/weixinforward"
                + "?t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dict, file);
        }

        /// <summary>
        /// 发起微信客服Http请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            // When no token comes back, the method returns an empty string and sends no request.
            var token = SettingCacheManager.GetWAccessToken(true);
            if (token == null)
            {
                return "";
            }
            Dictionary<string, string> dict = null;
            dict = new Dictionary<string, string>();
            dict.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            var url = "http://" + Config.WeChatHost
                + "?method=" + method
                + "&acountid=" + Config.AccountID
                + "&t=" + DateTime.Now.Ticks
                + "&accesstoken=" + token.token;
            // This uses `HttpGet` rather than `HttpGetData`, and the method, account, tick and
            // token are passed in the query string.
            return RequestCommon.HttpGet(url, act, dict, file);
        } 

        /// <summary>
        /// 微信顾客端Http请求
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        public string WeChatProgramClientHttpRequest(string act, JObject obj, string file = "")
        {
            // The method first asks for the token with false and asks again with true only when
            // that returns null. If both return null, it returns "", so callers cannot tell this
            // apart from an empty response.
            var token = SettingCacheManager.GetMPAccessToken(false);
            if (token == null)
            {
                token = SettingCacheManager.GetMPAccessToken(true);
            }
            if (token == null)
            {
                return "";
            }

            Dictionary<string, string> dict = null;
            dict = new Dictionary<string, string>();
            dict.Add("data", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            var url = "http://" + Config.MPHost
                + "?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks
                + "&accesstoken=" + token.token;
            return RequestCommon.HttpGetData(url, act, dict, file);
        }

        /// <summary>
        /// Gets the HTTP URL string.
        /// </summary>
        /// <returns>The URL string.</returns>
        /// <param name="url">URL.</param>
        public string Get(string url)
        {
            string retString = "";
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
            // Errors from `GetResponse`, such as a `WebException` on a failed status, reach the
            // caller.
            HttpWebResponse webResponse = (HttpWebResponse)httpWebRequest.GetResponse();
            Stream stream = webResponse.GetResponseStream();
            try
            {
                // `StreamReader` is built without an explicit encoding here, so it decodes with
                // its default, unlike `Post`, which passes UTF-8.
                using (StreamReader streamReader = new StreamReader(stream))
                {
                    retString = streamReader.ReadToEnd();
                }
            }
            finally
            {
                // This closes the response stream even if reading throws.
                stream.Close();
            }
            return retString;
        }
        
        /// <summary>
        /// Post http请求获取HTML返回值
        /// </summary>
        /// <param name="posturl">URL</param>
        /// <param name="strParam">参数</param>
        /// <returns></returns>
        public string Post(string posturl, string strParam)
        {
            var encoding = Encoding.GetEncoding("UTF-8");
            Stream stream = null;

            WebRequest request = WebRequest.Create(posturl);
            request.Method = "POST";
            // `ContentLength` comes from the UTF-8 byte count, not the string length. For example,
            // "a=中" is 3 characters but 5 bytes.
            byte[] bytes = encoding.GetBytes(strParam);
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = bytes.Length;
            try
            {
                // The request stream is written and closed before `GetResponse`, so the whole body
                // is sent first.
                using (stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream(), encoding))
                {
                    return streamReader.ReadToEnd();
                }
            }
            catch (Exception ex)
            {
                // This rethrows unchanged, keeping the original stack trace for the caller.
                throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base form releases its own resources after the components have been disposed.
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets a 1024×600 minimum size, centres the window on the screen and wires the `Load`
        /// event that `frmMarketing_Load` depends on.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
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
    }
}
