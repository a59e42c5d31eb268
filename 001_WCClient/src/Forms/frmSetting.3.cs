/*
 * Serves script resources embedded in the application to the Chromium browser, and sends a JSON
 * snapshot of Config values and cached operator and role data to the page when the main frame
 * finishes loading. It also opens developer tools, and wraps settings requests to the server. For
 * each matching script URL, getResourceHandler builds a handler whose header and read callbacks
 * share the data field. The header callback reports the field's length, and readResponse then
 * copies chunks out and trims it. The settings methods post form arguments to the same GetSettings
 * endpoint and return the response text.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows.Forms;

using Chromium;
using Chromium.Event;
using Net.HtmlUI;
using WCClient.Resources;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using Newtonsoft.Json;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        /// <summary>
        /// Holds the bytes of the script resource whose callback is running. getResponseHeaders and
        /// readResponse both serve from it.
        /// </summary>
        private byte[] data;

        #region UI方法

        private void showAlert(string msg)
        {
            // The message is JavaScript-string encoded, so quotes or line breaks in msg cannot end
            // the single-quoted literal and break the script.
            this.ExecuteJs("showAlert('" + System.Web.HttpUtility.JavaScriptStringEncode(msg) + "');");
        }

        private void showConfirm(string msg)
        {
            // Encoded the same way as showAlert before it is placed inside the quoted argument.
            this.ExecuteJs("showConfirm('" + System.Web.HttpUtility.JavaScriptStringEncode(msg) + "');");
        }

        private void domReady(object sender, EventArgs e)
        {
            // Developer tools open on DOM ready only for a positive OperatorID; zero or negative
            // IDs skip them.
            if (WCClient.Code.Config.OperatorID > 0)
            {
                ShowDevTools();//显示调试窗口
            }
        }

        #endregion

        #region CEF打开调试模式模式

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal message processing is unchanged. Only a
            // WM_SYSKEYUP whose wParam is F12 opens the tools; plain WM_KEYUP messages are not
            // checked here.
            base.WndProc(ref m);

            //判断消息是否为热键消息
            if (m.Msg == User32.WM_SYSKEYUP
                && m.WParam.ToInt32() == User32.VK_F12)
            {
                this.ShowDevTools();
            }
        }

        #endregion

        #region CEF处理接口请求


        private void processRequest(object sender, CfxProcessRequestEventArgs e)
        {
            // The bytes are already in memory, so the request continues at once, and returning
            // true marks it as handled.
            e.Callback.Continue();
            e.SetReturnValue(true);
        }

        private void getResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
        {
            // Status and MIME type are fixed for every served resource. ResponseLength comes from
            // data, so the field must hold this resource's bytes first, which the handler's lambda
            // ensures.
            e.Response.Status = 200;
            e.Response.MimeType = "application/json";
            e.ResponseLength = data.Length;
        }

        private void getResourceHandler(object sender, CfxGetResourceHandlerEventArgs e)
        {
            try
            {

                // Only URLs containing "js/class" are looked at. Any other URL, or one with no
                // matching resource, ends at SetReturnValue(null) below.
                if (e.Request.Url.Contains("js/class"))
                {
                    // The resource name is whatever remains of the URL after "/js/class/list?_v="
                    // is removed. Each handler keeps its own bytes and sets the field before the
                    // header and read callbacks read it.
                    byte[] bytes = (byte[])Resources._Default.ResourceManager.GetObject(e.Request.Url.Replace("/js/class/list?_v=", ""));

                    // A null lookup means no embedded resource has that name, so no handler is
                    // created.
                    if (bytes != null)
                    {
                        CfxResourceHandler handler = new CfxResourceHandler();
                        e.SetReturnValue(handler);

                        // Both lambdas copy the captured bytes into the shared field before
                        // delegating. After a read, the trimmed remainder is written back to the
                        // captured variable, so this handler's next read resumes where the last
                        // one stopped, even if another handler changed data in between.
                        handler.GetResponseHeaders += (s, args) => { data = bytes; getResponseHeaders(s, args); };
                        handler.ReadResponse += (s, args) => { data = bytes; readResponse(s, args); bytes = data; };
                        handler.ProcessRequest += processRequest;
                        // Returning here skips the null return value set after the try block.
                        return;
                    }
                }
            }
            catch (Exception ex)
            {
                // A lookup or cast failure is only logged; the request then gets no custom
                // handler.
                Debug("获取js出错：" + ex.ToString());
            }

            e.SetReturnValue(null);
        }

        /// <summary>
        /// Copies the next chunk of data into CEF's output buffer and leaves only the unread tail
        /// in the field.
        /// </summary>
        private void readResponse(object sender, CfxReadResponseEventArgs e)
        {
            byte[] buffer = this.data;
            // The resource is handed over in pieces no larger than the offered buffer.
            int count = Math.Min(e.BytesToRead, buffer.Length);
            e.BytesRead = count;
            System.Runtime.InteropServices.Marshal.Copy(buffer, 0, e.DataOut, count);
            // Example: a 10000-byte resource with BytesToRead of 4096 reads 4096, 4096, then 1808,
            // leaving an empty array; the next call copies 0.
            this.data = buffer.Skip(count).ToArray();
            // Returning false once count is 0 tells CEF the response has ended.
            e.SetReturnValue(count > 0);
        }

        #endregion

        #region CEF加载完成

        private void InitSettingData(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframe loads are ignored, so initData runs once per main-frame load and not
                // once for each frame.
                if (e.Frame.IsMain)
                {
                Newtonsoft.Json.Linq.JObject jObject;

                jObject = new Newtonsoft.Json.Linq.JObject();

                // Keys are flat dotted strings, not nested objects. Numeric and enum values below
                // are sent as strings through ToString.
                jObject.Add("Config.APPName", Config.APPName);
                jObject.Add("Config.AccountName", Config.AccountName);
                jObject.Add("Config.AccountID", Config.AccountID.ToString());
                jObject.Add("Config.OperatorID", Config.OperatorID.ToString());
                jObject.Add("Config.OperatorName", Config.OperatorName);
                jObject.Add("Config.GroupID", Config.GroupID.ToString());
                jObject.Add("Config.ServerURL", Config.ServerURL);
                jObject.Add("Config.WebURL", Config.WebURL);
                jObject.Add("Config.StaticHost", Config.StaticHost);
                jObject.Add("Config.FileHost", Config.FileHost);
                jObject.Add("Config.AccountSetting", Config.AccountSetting);
                jObject.Add("Config.ImageHost", Config.ImageHost);
                jObject.Add("Config.Token", Config.Token);
                jObject.Add("Config.NickName", Config.NickName);
                jObject.Add("Config.Avatar", Config.Avatar);

                // UserSetting is sent as nested JSON, not as a string.
                jObject.Add("Config.UserSetting", JToken.FromObject(Config.UserSetting));

                jObject.Add("Config.WeChatMode", Config.WeChatMode.ToString());

                jObject.Add("Config.ShieldTencent", Config.ShieldTencent.ToString());

                jObject.Add("Config.AccountPermission", Config.AccountPermission.ToString());

                jObject.Add("Config.MPHost", Config.MPHost);
                jObject.Add("Config.WeChatHost", Config.WeChatHost);
                jObject.Add("Config.WeiboHost", Config.WeiboHost);
                jObject.Add("Config.SMSHost", Config.SMSHost);
                jObject.Add("Config.QYHost", Config.QYHost);

                jObject.Add("Config.WXKFHost", Config.WXKFHost);
                jObject.Add("Config.APPKFHost", Config.APPKFHost);

                List<OperatorGroupItem> oppList = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null);
                // A null cache list becomes a JSON null, not an empty array.
                jObject.Add("OperatorList", oppList != null ? JToken.FromObject(oppList) : null);

                List<SimpleOperatorItem> operatorList = OperatorCacheManager.GetOperators();
                jObject.Add("OperatorLogin", operatorList != null ? JToken.FromObject(operatorList) : null);

                // The role is looked up under "RoleID:" plus Config.RoleID. If it is missing, all
                // three role entries are empty strings. The "RoleItem" key itself holds the
                // permission value.
                RoleItem roleItem = OperatorCacheManager.GetCacheModel<RoleItem>("RoleID:" + Config.RoleID, "");
                jObject.Add("RoleItem.id", roleItem != null ? roleItem.id.ToString() : "");
                jObject.Add("RoleItem.type", roleItem != null ? roleItem.type.ToString() : "");
                jObject.Add("RoleItem", roleItem != null ? roleItem.permission.ToString() : "");

                jObject.Add("Config.Version", Config.Version.ToString());

                // The compact JSON is placed directly as a JavaScript object literal argument to
                // initData.
                this.ExecuteJs("initData(" + jObject.ToString(Newtonsoft.Json.Formatting.None) + ");");
                }

            }
            catch (Exception ex)
            {
                // On any exception, initData is not called and the page keeps its current data.
                Debug("页面数据更新出错：" + ex.ToString());
            }
        }
        #endregion

        /**
         * 获取 系统配置
         * */
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Sends groupid plus the settings parameters, serialized as one compact JSON string
            // under "parms".
            Dictionary<String, String> args = new Dictionary<string, string>();
            args.Add("groupid", groupid.ToString());
            args.Add("parms", Newtonsoft.Json.JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));

            // The _t value changes with each call, so no two request URLs are the same.
            String url = Config.ServerURL + "Settings/GetSettings?AccountID=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            // Returns the raw response text; the caller parses it.
            return RequestCommon.HttpGetData(url, "POST", args);

        }

        /**
         * 获取 系统配置
         * */
        public string GetLMSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Builds the same request as GetSettings: same arguments, endpoint and method.
            Dictionary<String, String> args = new Dictionary<string, string>();
            args.Add("groupid", groupid.ToString());
            args.Add("parms", Newtonsoft.Json.JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));

            String url = Config.ServerURL + "Settings/GetSettings?AccountID=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            return RequestCommon.HttpGetData(url, "POST", args);

        }


        /**
         * 获取 自动回复配置
         * */
        public string GetAutoReplySettings(List<SettingParam> parms, long groupid = 1)
        {
            // Same request as GetSettings; only the method name differs.
            Dictionary<String, String> args = new Dictionary<string, string>();
            args.Add("groupid", groupid.ToString());
            args.Add("parms", Newtonsoft.Json.JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));

            String url = Config.ServerURL + "Settings/GetSettings?AccountID=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            return RequestCommon.HttpGetData(url, "POST", args);

        }

        /**
        * 获取 渠道配置
        * */
        public string GetChannelSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Same request as GetSettings, including the default groupid of 1.
            Dictionary<String, String> args = new Dictionary<string, string>();
            args.Add("groupid", groupid.ToString());
            args.Add("parms", Newtonsoft.Json.JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));

            String url = Config.ServerURL + "Settings/GetSettings?AccountID=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            return RequestCommon.HttpGetData(url, "POST", args);

        }

        /**
        * 获取 机器人配置
        * */
        public string GetRobotSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Same request as GetSettings; parms decides which settings come back.
            Dictionary<String, String> args = new Dictionary<string, string>();
            args.Add("groupid", groupid.ToString());
            args.Add("parms", Newtonsoft.Json.JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));

            String url = Config.ServerURL + "Settings/GetSettings?AccountID=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;

            return RequestCommon.HttpGetData(url, "POST", args);

        }

        /**
         * 获取 关键词配置
         * */
        public string GetKeywordReplySettings(int accessway = 0)
        {
            // Sends only accessway, with no groupid or parms, to the same GetSettings endpoint.
            Dictionary<string, string> dictionary = new Dictionary<string, string>();
            dictionary.Add("accessway", accessway.ToString());
            string requestUriString = Config.ServerURL + "Settings/GetSettings?AccountID=" + Config.AccountID + "&_t=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(requestUriString, "POST", dictionary);
        }




    }
}
