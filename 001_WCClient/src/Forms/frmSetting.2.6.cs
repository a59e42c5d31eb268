/*
 * Hosts the settings page in an embedded Chromium browser and serves its data from the desktop
 * side. Once the main frame finishes loading, a JSON snapshot of account, host, role, operator and
 * user-setting values is pushed into the page. Requests whose path starts with "/api/" are
 * answered from byte arrays in the global resource table rather than the network. Public methods
 * fetch settings from the server's GetSettings endpoint, and private helpers call page functions
 * with one string argument. The developer tools open through a system-menu command or, in engineer
 * mode only, a button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using WCClient.Code;

using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Net.HtmlUI.Method;
using Microsoft.Win32;
using Chromium.Event;

namespace WCClient.Forms
{
    /// <summary>
    /// A WinFormium form, so the page's script runs in this form's Chromium instance, which every
    /// ExecuteJavascript call here targets.
    /// </summary>
    public class frmSetting : WinFormium
    {
        /// <summary>
        /// Calls the page's StringKey function; JsonConvert.ToString with a single-quote delimiter
        /// turns the text into an escaped, single-quoted JavaScript literal, so quotes or line
        /// breaks in it cannot break the generated script.
        /// </summary>
        private void frmSetting_StringKey(string a)
        {
            this.Chromium.ExecuteJavascript("StringKey(" + JsonConvert.ToString(a, '\'') + ");");
        }

        /// <summary>
        /// Same pattern as the StringKey helper, passing the text to the page's ResetReply
        /// function.
        /// </summary>
        private void frmSetting_ResetReply(string a)
        {
            this.Chromium.ExecuteJavascript("ResetReply(" + JsonConvert.ToString(a, '\'') + ");");
        }

        /// <summary>
        /// Does nothing unless CommonHelper reports engineer mode, so the button opens the
        /// developer tools only in that mode.
        /// </summary>
        private void btnEngineerMode_Click(object sender, EventArgs e)
        {
            bool state = CommonHelper.IsEngineerMode();
            if (state)
            {
                this.ShowDevTools();
            }
        }


        /// <summary>
        /// 资源请求拦截处理
        /// </summary>
        private void browser1_ResourceHandlerRequested(object sender, CfxGetResourceHandlerEventArgs e)
        {
            try
            {
                // If the URL cannot be parsed as absolute, the raw string is tested as the path
                // instead.
                String url = e.Request.Url;
                Uri uri;
                String path = Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.AbsolutePath : url;

                // The prefix test is case-sensitive, so "/API/x" is not intercepted and goes to
                // the normal request.
                if (path.StartsWith("/api/"))
                {
                    var handler = new CfxResourceHandler();
                    handler.ProcessRequest += new CfxProcessRequestEventHandler(handler_ProcessRequest);

                    // The resource name is the URL path minus its leading slash with every "/" turned
                    // into "_", so "/api/user/list" looks up "api_user_list". The headers and read
                    // handlers then serve whatever this lookup stored.
                    byte[] data = (byte[])Config.Global_Resource.ResourceManager.GetObject(path.Substring(1).Replace("/", "_"));
                    // A name missing from the resource table yields null, and returning a null
                    // handler leaves the request to Chromium's default handling.
                    if (data == null)
                    {
                        e.SetReturnValue(null);
                        return;
                    }
                    // Offset lives in the closure shared by the read handler and advances across
                    // calls, so one handler instance serves exactly one pass over the data.
                    int offset = 0;
                    handler.GetResponseHeaders += (s, a) =>
                    {
                        a.Response.Status = 200;
                        a.ResponseLength = data.Length;
                        a.Response.MimeType = "json";
                    };
                    // Reads arrive in chunks of at most BytesToRead. With 10000 bytes and
                    // 4096-byte reads, the calls copy 4096, 4096 and 1808 bytes, and a fourth call
                    // sees count 0 and returns false to end the response.
                    handler.ReadResponse += (s, a) =>
                    {
                        int count = Math.Min(a.BytesToRead, data.Length - offset);
                        if (count <= 0)
                        {
                            a.BytesRead = 0;
                            a.SetReturnValue(false);
                            return;
                        }
                        // Copies from the managed array into the unmanaged buffer supplied by the
                        // browser.
                        System.Runtime.InteropServices.Marshal.Copy(data, offset, a.DataOut, count);
                        offset += count;
                        a.BytesRead = count;
                        a.SetReturnValue(true);
                    };
                    e.SetReturnValue(handler);
                }
                else
                {
                    e.SetReturnValue(null);
                }
            }
            catch (Exception ex)
            {

                // Any failure while building the handler is logged and falls back to no handler,
                // so the request takes the default path.
                LogHelper.WriteDebug("错误信息：" + ex.ToString());
                e.SetReturnValue(null);
            }
        }
        /// <summary>
        /// Continues at once and reports the request as handled, since the data is already in
        /// memory before the handler is returned.
        /// </summary>
        private void handler_ProcessRequest(object sender, CfxProcessRequestEventArgs e)
        {


            e.Callback.Continue();
            e.SetReturnValue(true);
        }
        private void frmSetting_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframes also fire load-end, so only the main frame triggers initialisation and
                // init_loaddata runs once per page load.
                if (!e.Frame.IsMain)
                {
                    return;
                }
                JObject jresult = new JObject();
                jresult.Add("AccountID", Config.AccountID);
                jresult.Add("OperatorID", Config.OperatorID);
                // The permission value is Base64-encoded before it is sent, so the page must
                // decode it.
                jresult.Add("AccountPermission", StringHelper.Base64_Encode(Config.AccountPermission));
                jresult.Add("OperatorName", Config.OperatorName);
                jresult.Add("ShieldTencent", Config.ShieldTencent);
                jresult.Add("GroupID", Config.GroupID);
                jresult.Add("Avatar", Config.Avatar);
                jresult.Add("WebURL", Config.WebURL);
                jresult.Add("MPHost", Config.MPHost);
                jresult.Add("SMSHost", Config.SMSHost);
                jresult.Add("ServerURL", Config.ServerURL);
                jresult.Add("StaticHost", Config.StaticHost);
                jresult.Add("StaticDir", CommonHelper.GetStaticDir());
                jresult.Add("QYHost", Config.QYHost);
                jresult.Add("WeChatMode", Config.WeChatMode);
                jresult.Add("WeChatHost", Config.WeChatHost);
                jresult.Add("WeiboHost", Config.WeiboHost);
                jresult.Add("QQHost", CommonHelper.GetQQHost());
                jresult.Add("APPKFHost", Config.APPKFHost);
                jresult.Add("WorkPhone", CommonHelper.GetWorkPhone());
                jresult.Add("GetExePath", CommonHelper.GetExePath());
                var roleinfo = OperatorCacheManager.GetCacheModel<RoleItem>("RoleID:" + Config.RoleID);
                // When the role is not cached, both role fields are empty strings, not null.
                jresult.Add("RoleID", roleinfo == null ? "" : roleinfo.RoleID.ToString());
                jresult.Add("RoleInfo", roleinfo == null ? "" : roleinfo.GetJsonData().ToString());
                var ops = OperatorCacheManager.GetOperators();
                // Missing operator or group lists go to the page as JSON null.
                jresult.Add("OperatorList", ops == null ? null : JToken.FromObject(ops));
                var groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>();
                jresult.Add("OperatorGroupList", groups == null ? null : JToken.FromObject(groups));

                jresult.Add("UserSetting", JToken.FromObject(Config.UserSetting));
                // The object is serialised compactly and passed as a quoted string literal, so
                // init_loaddata receives text it must parse, not an object. If anything above
                // throws, the catch below only logs and the page is never initialised.
                this.ExecuteJavascript("init_loaddata(" + JsonConvert.ToString(jresult.ToString(Formatting.None), '\'') + ");");

            }
            catch (Exception ex)
            {

                LogHelper.WriteDebug("frmSetting_LoadEnd:" + ex.ToString());
            }

        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, and only then is the system command checked for the
            // developer-tools menu id.
            base.WndProc(ref m);
            if (m.Msg == Win32Constants.WM_SYSCOMMAND && m.WParam.ToInt32() == Win32Constants.IDM_SHOWDEVTOOLS)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        /// <summary>
        /// Sends GroupID and the serialised parameter list to GetSettings.ashx; the Ticks value
        /// makes each URL differ from the previous call. The following Get…Settings methods build
        /// the same URL and body and differ only in the second string passed to HttpGetData, here
        /// "GET".
        /// </summary>
        public string GetSettings(List<SettingParam> parms,long groupid = 1)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("GroupID", groupid.ToString());
            dict.Add("Param", JsonConvert.SerializeObject(parms, Formatting.None));
            string url = Config.ServerURL + "/Api/WeChatServer/GetSettings.ashx?AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "GET", dict);
        }

        public string GetLMSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("GroupID", groupid.ToString());
            dict.Add("Param", JsonConvert.SerializeObject(parms, Formatting.None));
            string url = Config.ServerURL + "/Api/WeChatServer/GetSettings.ashx?AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "GetLMSettings", dict);
        }
        public string GetAutoReplySettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("GroupID", groupid.ToString());
            dict.Add("Param", JsonConvert.SerializeObject(parms, Formatting.None));
            string url = Config.ServerURL + "/Api/WeChatServer/GetSettings.ashx?AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "GetAutoReplySettings", dict);
        }
        public string GetChannelSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("GroupID", groupid.ToString());
            dict.Add("Param", JsonConvert.SerializeObject(parms, Formatting.None));
            string url = Config.ServerURL + "/Api/WeChatServer/GetSettings.ashx?AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "GetChannelSettings", dict);
        }

        public string GetRobotSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("GroupID", groupid.ToString());
            dict.Add("Param", JsonConvert.SerializeObject(parms, Formatting.None));
            string url = Config.ServerURL + "/Api/WeChatServer/GetSettings.ashx?AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, "GetRobotSettings", dict);
        }
        /// <summary>
        /// Unlike the methods above, this one sends only accessway, with no GroupID or parameter
        /// list, to the same endpoint.
        /// </summary>
        public string GetKeywordReplySettings(int accessway = 0)
        {
            Dictionary<string, string> dict;
            string url;
            dict = new Dictionary<string, string>();
            dict.Add("accessway", accessway.ToString());
            url = Config.ServerURL + "/Api/WeChatServer/GetSettings.ashx?AccountID=" + Config.AccountID + "&Ticks=" + DateTime.Now.Ticks;
            
            return RequestCommon.HttpGetData(url, "GetKeywordReplySettings", dict);
        }
    }
}
