/*
 * Part of the settings form that hosts a Chromium page: it sends values into the page as script,
 * queries and saves settings over HTTP, and serves embedded resources to the browser. After the
 * main frame loads, OnCfxLoadEnd injects a JSON object built from Config and the operator cache.
 * The Get and Update methods each send a GET whose parameters go in headers and return the
 * response text. For a matching resource request, HandleResourceRequest creates a handler and
 * stores a stream for it in imgStreams. The browser then calls that handler's header and read
 * callbacks, and the last read removes the stream.
 */
using Chromium;
using Chromium.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Properties;

namespace WCClient.Forms
{
    /// <summary>
    /// 系统设置
    /// </summary>
    public partial class frmSetting : Net.HtmlUI.WinFormium
    {
        /// <summary>
        /// Puts val, unescaped, between two fixed script fragments and runs the result in the page,
        /// so val must already be valid inside that script.
        /// </summary>
        private void SendPageMessage(string val) => Chromium.ExecuteJavascript(Helpers.CacheKeyBuilder.GetString(41934) + val + Helpers.CacheKeyBuilder.GetString(8204));
        /// <summary>
        /// Built the same way as SendPageMessage, but with a different leading fragment.
        /// </summary>
        private void saveprdomName(string val) => Chromium.ExecuteJavascript(Helpers.CacheKeyBuilder.GetString(41986) + val + Helpers.CacheKeyBuilder.GetString(8204));
        #region 预加载数据
        private void HandleFormLoad(object sender, EventArgs e)
        {
            // Without a connection the settings page is not loaded, and the form stays as it is.
            if (HttpHelper.IsConnectionAvailable())
            {
                LoadSettingPage();
            }
        }
        #endregion

        #region 自定义菜单
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal window messages are processed before the
            // system-command check.
            base.WndProc(ref m);
            if (m.Msg == WindowMessage.Constants.WM_SYSCOMMAND
                && m.WParam.ToInt32() == WindowMessage.Constants.SC_SHOW_DEVTOOLS)
            {
                // Opens developer tools only for the system menu command SC_SHOW_DEVTOOLS; every
                // other message just goes through the base handler.
                Chromium.ShowDevTools(null);
            }
        }
        #endregion

        #region 操作函数

        #region 获取客服常规设置
        /// <summary>
        /// 获取客服常规设置
        /// </summary>
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            // The group id and the parameter list, serialized as compact JSON and not URL-encoded,
            // travel as request headers, not in the URL.
            Dictionary<string, string> heads = new Dictionary<string, string>();
            heads.Add(Helpers.CacheKeyBuilder.GetString(37208), groupid.ToString());
            heads.Add(Helpers.CacheKeyBuilder.GetString(10390), JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            // The URL is the server root plus the account id, with the current tick count at the
            // end, so calls made at different moments produce different URLs.
            string url = Config.ServerURL + Helpers.CacheKeyBuilder.GetString(37226) + Config.AccountID + Helpers.CacheKeyBuilder.GetString(10480) + DateTime.Now.Ticks;
            // The second argument is the only thing that sets this method apart from the other Get
            // methods here, which build the same headers and URL.
            return RequestCommon.HttpGetData(url, Helpers.CacheKeyBuilder.GetString(37298), heads);
        }
        #endregion

        #region 获取客服留言设置
        /// <summary>
        /// 获取客服留言设置
        /// </summary>
        public string GetLMSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> heads = new Dictionary<string, string>();
            heads.Add(Helpers.CacheKeyBuilder.GetString(37208), groupid.ToString());
            heads.Add(Helpers.CacheKeyBuilder.GetString(10390), JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + Helpers.CacheKeyBuilder.GetString(37226) + Config.AccountID + Helpers.CacheKeyBuilder.GetString(10480) + System.DateTime.Now.Ticks;
            // Same request as GetSettings except for the second argument passed to HttpGetData.
            return RequestCommon.HttpGetData(url, Helpers.CacheKeyBuilder.GetString(42486), heads);
        }
        #endregion

        #region 获取客服自动回复设置
        /// <summary>
        /// 获取客服自动回复设置
        /// </summary>
        public string GetAutoReplySettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> heads = new Dictionary<string, string>();
            heads.Add(Helpers.CacheKeyBuilder.GetString(37208), groupid.ToString());
            heads.Add(Helpers.CacheKeyBuilder.GetString(10390), JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + Helpers.CacheKeyBuilder.GetString(37226) + Config.AccountID + Helpers.CacheKeyBuilder.GetString(10480) + System.DateTime.Now.Ticks;
            // Same request as GetSettings except for the second argument passed to HttpGetData.
            return RequestCommon.HttpGetData(url, Helpers.CacheKeyBuilder.GetString(42516), heads);
        }
        #endregion

        #region 获取客服渠道设置
        /// <summary>
        /// 获取客服渠道设置
        /// </summary>
        public string GetChannelSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> heads = new Dictionary<string, string>();
            heads.Add(Helpers.CacheKeyBuilder.GetString(37208), groupid.ToString());
            heads.Add(Helpers.CacheKeyBuilder.GetString(10390), JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + Helpers.CacheKeyBuilder.GetString(37226) + Config.AccountID + Helpers.CacheKeyBuilder.GetString(10480) + System.DateTime.Now.Ticks;
            // Same request as GetSettings except for the second argument passed to HttpGetData.
            return RequestCommon.HttpGetData(url, Helpers.CacheKeyBuilder.GetString(42560), heads);
        }
        #endregion

        #region 获取客服机器人设置
        /// <summary>
        /// 获取客服机器人设置
        /// </summary>
        public string GetRobotSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> heads = new Dictionary<string, string>();
            heads.Add(Helpers.CacheKeyBuilder.GetString(37208), groupid.ToString());
            heads.Add(Helpers.CacheKeyBuilder.GetString(10390), JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + Helpers.CacheKeyBuilder.GetString(37226) + Config.AccountID + Helpers.CacheKeyBuilder.GetString(10480) + System.DateTime.Now.Ticks;
            // Same request as GetSettings except for the second argument passed to HttpGetData.
            return RequestCommon.HttpGetData(url, Helpers.CacheKeyBuilder.GetString(42600), heads);
        }
        #endregion

        #region 获取关键词回复设置
        /// <summary>
        /// 获取关键词回复
        /// </summary>
        /// <param name="accessway">接入方式</param>
        public string GetKeywordReplySettings(int accessway = 0)
        {
            Dictionary<string, string> heads = new Dictionary<string, string>();
            // Unlike the other getters, this one sends only the access-way value, 0 by default,
            // with no group id or parameter list.
            heads.Add(Helpers.CacheKeyBuilder.GetString(14328), accessway.ToString());
            string url = WCClient.Code.Config.ServerURL + Helpers.CacheKeyBuilder.GetString(37226) + WCClient.Code.Config.AccountID + Helpers.CacheKeyBuilder.GetString(10480) + System.DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, Helpers.CacheKeyBuilder.GetString(42636), heads);
        }
        #endregion
        #region 保存系统设置
        /// <summary>
        /// 保存系统设置
        /// </summary>
        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            Dictionary<string, string> heads = new Dictionary<string, string>();
            heads.Add(Helpers.CacheKeyBuilder.GetString(37208), groupid.ToString());
            // Unlike the getters, the serialized parameters are URL-encoded before going into the
            // header. The list holds plain objects, so any serializable shape is accepted.
            heads.Add(Helpers.CacheKeyBuilder.GetString(10390), HttpUtility.UrlEncode(JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None)));
            string url = Config.ServerURL + Helpers.CacheKeyBuilder.GetString(37226) + Config.AccountID + Helpers.CacheKeyBuilder.GetString(10480) + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, Helpers.CacheKeyBuilder.GetString(42670), heads);
        }
        #endregion
        #endregion

        #region 处理请求相关

        /// <summary>
        /// The handlers below do not read this field; each handler's bytes are kept in imgStreams.
        /// </summary>
        byte[] imgData;
        /// <summary>
        /// The image bytes and read position of each resource handler, keyed by the handler.
        /// </summary>
        private readonly Dictionary<object, MemoryStream> imgStreams = new Dictionary<object, MemoryStream>();
        private void OnCfxLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                bool isMainFrame = e.Frame.IsMain;
                // Loads of sub-frames are ignored, so the data is injected once for each
                // main-frame load.
                if (isMainFrame)
                {
                    JObject jData = new JObject();
                    jData.Add(Helpers.CacheKeyBuilder.GetString(4586), Config.Version);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(4916), Config.Token);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(3850), Config.AccountID);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(3900), Config.OperatorID);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(3872), Config.OperatorName);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(8544), Config.GroupID);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(8562), Config.ServerURL);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(28350), Config.WebURL);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(28366), Config.StaticHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(28390), Config.FileHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(8584), Config.ImageHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(28418), Config.ChatHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(8606), Config.UploadHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(8624), Config.ApiHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(8646), Config.Avatar);
                    // UserSetting goes in as a nested JSON object, while AccountPermission below
                    // is serialized to a string. The page therefore receives that value as text it
                    // must parse.
                    jData.Add(Helpers.CacheKeyBuilder.GetString(20178), JToken.FromObject(Config.UserSetting));
                    jData.Add(Helpers.CacheKeyBuilder.GetString(10914), Config.WeChatMode);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(42244), Config.ShieldTencent);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(10712), JsonConvert.SerializeObject(Config.AccountPermission));
                    jData.Add(Helpers.CacheKeyBuilder.GetString(9566), Config.MPHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(10890), Config.WeChatHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(28438), Config.WeiboHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(42274), Config.SMSHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(35146), Config.QYHost);
                    jData.Add(Helpers.CacheKeyBuilder.GetString(42292), Config.APPKFHost);
                    List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                    // A missing cache list becomes JSON null rather than an empty array.
                    jData.Add(Helpers.CacheKeyBuilder.GetString(36668), groups == null ? null : JToken.FromObject(groups));
                    List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                    jData.Add(Helpers.CacheKeyBuilder.GetString(8716), operators == null ? null : JToken.FromObject(operators));
                    RoleItem rItem = OperatorCacheManager.GetCacheModel<RoleItem>(Helpers.CacheKeyBuilder.GetString(11712) + Config.RoleID, "");
                    // If the role is not in the cache, all three role fields become empty strings.
                    jData.Add(Helpers.CacheKeyBuilder.GetString(11730), rItem == null ? "" : rItem.RoleGuid.ToString());
                    jData.Add(Helpers.CacheKeyBuilder.GetString(42306), rItem == null ? "" : rItem.RoleName.ToString());
                    jData.Add(Helpers.CacheKeyBuilder.GetString(42338), rItem == null ? "" : rItem.RolePermission.ToString());
                    jData.Add(Helpers.CacheKeyBuilder.GetString(22572), Convert.ToString(Config.LoginTime));
                    // The object is serialized without indentation and placed between a fixed
                    // prefix and suffix to form one script.
                    string script = Helpers.CacheKeyBuilder.GetString(42370) + JsonConvert.SerializeObject(jData, Newtonsoft.Json.Formatting.None) + Helpers.CacheKeyBuilder.GetString(702);
                    base.ExecuteScript(script);
                }
            }
            catch (Exception ex)
            {
                // Any failure while building or running the script, including a duplicate property
                // name rejected by JObject.Add, is only logged, and the page gets no data.
                LogHelper.WriteLog(Helpers.CacheKeyBuilder.GetString(42416) + ex.ToString());
            }
        }

        private void HandleResourceRequest(object sender, CfxGetResourceHandlerEventArgs e)
        {
            // Stays null for URLs without the marker string. Returning null leaves such requests
            // to the browser's normal loading.
            CfxResourceHandler handler = null;
            try
            {
                bool hello = e.Request.Url.Contains(Helpers.CacheKeyBuilder.GetString(42030));
                if (hello)
                {
                    // The resource name is the request URL's file name without its extension, so a
                    // URL ending in "/logo.png" looks up the resource "logo". The bytes are kept
                    // per handler for the handlers below.
                    byte[] data = (byte[])Resources.ResourceManager.GetObject(Path.GetFileNameWithoutExtension(e.Request.Url));
                    // If no resource has that name, data is null and this constructor throws. The
                    // catch below then logs the error and returns no handler.
                    MemoryStream stream = new MemoryStream(data);
                    handler = new CfxResourceHandler();
                    // The stream is stored before the callbacks are attached and before the
                    // handler is returned, so the later callbacks find it under their sender.
                    // Every access to imgStreams takes the same lock, so adds, lookups and
                    // removals never overlap.
                    lock (imgStreams) imgStreams[handler] = stream;
                    handler.ProcessRequest += new CfxProcessRequestEventHandler(HandleProcessRequest);
                    handler.GetResponseHeaders += new CfxGetResponseHeadersEventHandler(HandleResponseHeaders);
                    handler.ReadResponse += new CfxReadResponseEventHandler(HandleReadResponse);
                }
                e.SetReturnValue(handler);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(Helpers.CacheKeyBuilder.GetString(42128) + ex.ToString());
                e.SetReturnValue(null);
            }
        }

        void HandleProcessRequest(object sender, CfxProcessRequestEventArgs e)
        {
            // The bytes are already in memory, so the request is continued at once and reported as
            // handled.
            e.Callback.Continue();
            e.SetReturnValue(true);
        }

        void HandleResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
        {
            MemoryStream stream;
            // The sender is the handler created in HandleResourceRequest, which is the key its
            // stream was stored under.
            lock (imgStreams) stream = imgStreams[sender];
            // The full resource length is announced up front; the cast to int limits it to
            // int.MaxValue bytes.
            e.ResponseLength = (int)stream.Length;
            // Every resource served this way gets the same fixed MIME type and status 200,
            // whatever its file extension.
            e.Response.MimeType = Helpers.CacheKeyBuilder.GetString(42222);
            e.Response.Status = 200;
        }

        void HandleReadResponse(object sender, CfxReadResponseEventArgs e)
        {
            MemoryStream stream;
            lock (imgStreams) stream = imgStreams[sender];
            // Each read hands over at most the number of bytes the browser asked for.
            byte[] data = new byte[e.BytesToRead];
            // Read moves the stream position forward, so repeated calls return consecutive chunks.
            // For a 10000-byte resource and 4096-byte requests, the counts are 4096, 4096, 1808,
            // then 0.
            int count = stream.Read(data, 0, data.Length);
            e.BytesRead = count;
            // Only a positive count is copied into the browser's unmanaged buffer at DataOut.
            if (count > 0)
                Marshal.Copy(data, 0, e.DataOut, count);
            else
                lock (imgStreams) imgStreams.Remove(sender);
            // Returning false once nothing is left tells the browser the response is complete. At
            // that point the stream entry has already been removed from imgStreams.
            e.SetReturnValue(count > 0);
        }
        #endregion
    }
}
