/*
 * Loads the server's settings page into an embedded Chromium view when the form is shown. When the
 * main frame finishes loading, it sends the page a JSON snapshot of the signed-in account,
 * operator and host configuration through initBaseData. The public Get*Settings methods post
 * setting queries to /ST/GetSettings and return the raw response text. A resource hook answers
 * locally any request whose URL contains both "test" and "$$$". The process callback builds
 * responseData from the captured text, the header callback reports its length, and the read
 * callback copies it out in slices tracked per handler.
 */
using Chromium;
using Chromium.Event;
using Net.HtmlUI;
using WCClient.Forms.Handlers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Helper;
using WCClient.Code.HttpHelper;
using WCClient.Code.Models;
using WCClient.Code.Web;
using WCClient.Code.WebBrowserExt;
using Core.Helper.DataHelper;
using Core.Security;
using System.Linq.Expressions;

namespace WCClient.Forms
{
    public class frmSetting : WinFormium
    {
        #region
        /// <summary>
        /// Injects a script element into the page body. s is placed between single quotes in a
        /// JavaScript string, so it must already be escaped for that context.
        /// </summary>
        private void AddScript(string s)
        {
            WebView.ExecuteJavascript("var Evt = document.createElement('script');Evt.type ='text/javascript';Evt.innerHTML = '" + s + "';document.body.appendChild(Evt);");
        }

        /// <summary>
        /// Same injection as AddScript but as a style element, with the same quoting rule for s.
        /// </summary>
        private void AddCss(string s)
        {
            WebView.ExecuteJavascript("var Evt = document.createElement('style');Evt.type ='text/css';Evt.innerHTML = '" + s + "';document.body.appendChild(Evt);");
        }

        protected override void WndProc(ref Message m)
        {
            // Both the message id and the WParam flag must match; any other message goes to base
            // handling.
            if (m.Msg == Chromium.WebBrowser.BrowserCore<Chromium.WebBrowser.CfxWebContext>.IDM_DEVTOOLS && m.WParam.ToInt32() == Chromium.WebBrowser.BrowserCore<Chromium.WebBrowser.CfxWebContext>.ExecuteFuncFlag)
            {
                WebView.ShowDevTools();
                // Returning without calling base keeps the message from further processing.
                return;
            }
            base.WndProc(ref m);
        }

        private void frmSetting_Shown(object sender, EventArgs e)
        {
            if (!this.DesignMode)
            {
                try
                {
                    // The tick count makes the URL unique, so the page is fetched again rather
                    // than served from cache.
                    WebView.URL = Config.WebURL + "/Setting/Interface?rnd=" + DateTime.Now.Ticks;
                }
                catch (Exception ex)
                {
                    // A failure is only traced, and the form stays open with no page loaded.
                    Trace.WriteLine("error>>" + ex.ToString());
                }
            }
        }

        private void WebView_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframes also raise load-end, so only the main frame pushes data, and iframes
                // don't call initBaseData again.
                if (e.Frame.IsMain)
                {
                    // Ids are stored as strings and lists as JSON text, so the page has to parse
                    // those fields a second time.
                    JObject a = new JObject();
                    a["SoftVersion"] = Application.ProductVersion;
                    // If the role lookup returns null, RoleName and RoleID both fall back to empty
                    // strings.
                    var role = OperatorCacheManager.GetCacheModel<RoleItem>(Config.RoleID.ToString(), "");
                    a["RoleName"] = role == null ? "" : role.RoleName;
                    a["Phone"] = Config.Phone;
                    a["Avatar"] = Config.Avatar;
                    a["AccountID"] = Config.AccountID.ToString();
                    List<OperatorGroupItem> list_GroupInfo = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                    // A null cache result becomes JSON null, not an empty array.
                    a["AccountGroup"] = list_GroupInfo == null ? null : JsonConvert.SerializeObject(list_GroupInfo);
                    a["OperatorID"] = Config.OperatorID.ToString();
                    a["OperatorName"] = Config.OperatorName;
                    a["OperatorPhone"] = Config.OperatorInfo== null? "" : Config.OperatorInfo.MobilePhone;
                    List<SimpleOperatorItem> list = OperatorCacheManager.GetOperators();
                    a["AllOperator"] = list == null ? null : JsonConvert.SerializeObject(list);
                    a["GroupID"] = Config.GroupID.ToString();
                    a["RoleID"] = role == null ? "" : role.RoleID.ToString();
                    a["WeChatMode"] = Config.WeChatMode.ToString();
                    a["AccountPermission"] = Config.AccountPermission.ToString();
                    a["WeChatHost"] = Config.WeChatHost;
                    a["WXKFHost"] = Config.WXKFHost;
                    a["APPKFHost"] = Config.APPKFHost;
                    a["QYHost"] = Config.QYHost;
                    a["MPHost"] = Config.MPHost;
                    a["WeiboHost"] = Config.WeiboHost;
                    a["SMSHost"] = Config.SMSHost;
                    a["ServerURL"] = Config.ServerURL;
                    a["WebURL"] = Config.WebURL;
                    a["StaticHost"] = Config.StaticHost;
                    a["AppKey"] = Config.AppKey();
                    a["UserSetting"] = Config.UserSetting.ToString();
                    a["ShieldTencent"] = JsonConvert.SerializeObject(Config.ShieldTencent);
                    a["MACAddress"] = DeviceInfoHelper.MACAddress();
                    // The object is serialized once more and passed to the page function
                    // initBaseData. The 5 goes to MakeJSFunction unchanged.
                    ExecuteJavaScript(MakeJSFunction("initBaseData", JsonConvert.SerializeObject(a), 5));
                }
            }
            catch (Exception ex)
            {
                // Any lookup or script error stops the push, and the page is left without base
                // data.
                Trace.WriteLine("<WebView_OnLoadEnd>" + ex.ToString());
            }
        }
       
        #endregion

        /// <summary>
        /// 获取常规设置参数
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            // Posts groupid and the compact JSON list of requested settings. With the default, the
            // form carries groupid=1.
            Dictionary<string, string> parm = new Dictionary<string, string>();
            parm.Add("groupid", groupid.ToString());
            parm.Add("sets", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + "/ST/GetSettings/?accountid=" + Config.AccountID + "&rnd=" + DateTime.Now.Ticks; ;
            // Returns the response body as-is. The HTTP-method argument is the only difference
            // from the sibling getters, so which settings come back depends on how RequestCommon
            // handles it.
            string ss = RequestCommon.HttpGetData(url, "POST", parm);
            return ss;
        }

        /// <summary>
        /// 获取留言常规设置参数
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string GetLMSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parm = new Dictionary<string, string>();
            parm.Add("groupid", groupid.ToString());
            parm.Add("sets", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + "/ST/GetSettings/?accountid=" + Config.AccountID + "&rnd=" + DateTime.Now.Ticks; ;
            // Same request as GetSettings except for the POST_LM_SETTING argument.
            string ss = RequestCommon.HttpGetData(url, "POST_LM_SETTING", parm);
            return ss;
        }
        /// <summary>
        /// 获取自动回复常规设置参数
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string GetAutoReplySettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parm = new Dictionary<string, string>();
            parm.Add("groupid", groupid.ToString());
            parm.Add("sets", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + "/ST/GetSettings/?accountid=" + Config.AccountID + "&rnd=" + DateTime.Now.Ticks; ;
            // Same request as GetSettings except for the POST_AR_SETTING argument.
            string ss = RequestCommon.HttpGetData(url, "POST_AR_SETTING", parm);
            return ss;
        }

        /// <summary>
        /// 获取渠道码常规设置参数
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string GetChannelSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parm = new Dictionary<string, string>();
            parm.Add("groupid", groupid.ToString());
            parm.Add("sets", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + "/ST/GetSettings/?accountid=" + Config.AccountID + "&rnd=" + DateTime.Now.Ticks; ;
            // Same request as GetSettings except for the POST_CH_SETTING argument.
            string ss = RequestCommon.HttpGetData(url, "POST_CH_SETTING", parm);
            return ss;
        }

        /// <summary>
        /// 获取机器人常规设置参数
        /// </summary>
        /// <param name="parms"></param>
        /// <returns></returns>
        public string GetRobotSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> parm = new Dictionary<string, string>();
            parm.Add("groupid", groupid.ToString());
            parm.Add("sets", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            string url = Config.ServerURL + "/ST/GetSettings/?accountid=" + Config.AccountID + "&rnd=" + DateTime.Now.Ticks; ;
            // Same request as GetSettings except for the POST_RT_SETTING argument.
            string ss = RequestCommon.HttpGetData(url, "POST_RT_SETTING", parm);
            return ss;
        }

        /// <summary>
        /// 获取关键词回复常规设置参数
        /// </summary>
        /// <param name="accessway"></param>
        /// <returns></returns>
        public string GetKeywordReplySettings(int accessway = 0)
        {
            Dictionary<string, string> parm = new Dictionary<string, string>();
            string url = $"{Config.ServerURL}/ST/GetSettings/?accountid={Config.AccountID}&rnd={DateTime.Now.Ticks}";
            // Unlike the other getters, only accessway is posted; no groupid or sets list is sent.
            parm.Add("accessway", accessway.ToString());
            string ss = RequestCommon.HttpGetData(url, "GetKeywordReplySetting", parm);
            return ss;
        }

        #region 2019/7/1 测试请求处理

        /// <summary>
        /// Holds the payload captured from the last matching URL. One field serves every
        /// intercepted request, so each new match replaces it before its handler reads it.
        /// </summary>
        string jsresult = "";
        private void WebView_OnGetResourceHandler(object sender, CfxGetResourceHandlerEventArgs e)
        {
            CfxResourceHandler handler = null;

            try
            {
                // Both substrings are required. For example, .../test?$$$hello matches, while a
                // URL containing only "test" does not.
                bool flag = e.Request.Url.Contains("test") && e.Request.Url.Contains("$$$");
                if (flag == false)
                {
                    // A null handler leaves the request to normal loading.
                    e.ResourceHandler = null;
                    return;
                }

                // Keeps everything after the first "$$$". The +3 skips the marker, so
                // .../test?$$$hello gives "hello".
                jsresult = e.Request.Url.Substring(e.Request.Url.IndexOf("$$$") + 3);
                handler = new CfxResourceHandler();
                handler.OnProcessRequest += _H_OnProcessRequest;  //ProcessRequest（即处理请求）是后面进行的第一步操作，将判断资源的合法性，而ReadResponse（即读取响应）是第二步操作，用来获取资源
                handler.OnReadResponse += _H_OnReadResponse;
                handler.OnGetResponseHeaders += _H_OnGetResponseHeaders;
                // Each intercepted request gets a new handler, and that object becomes its key in
                // responseOffsets.
                e.ResourceHandler = handler;



            }
            catch (Exception err)
            {
                Trace.WriteLine("WebView_OnGetResourceHandler error>>" + err.ToString());
                e.ResourceHandler = null;
            }

        }

        /// <summary>
        /// Response body written by _H_OnProcessRequest and read by the header and read callbacks.
        /// </summary>
        private byte[] responseData;
        /// <summary>
        /// Counts the bytes already delivered for each handler (the event sender). There is no
        /// entry before the first read, and the entry is removed after the last one.
        /// </summary>
        private readonly Dictionary<object, int> responseOffsets = new Dictionary<object, int>();
        private void _H_OnProcessRequest(object sender, CfxProcessRequestEventArgs e)
        {
            responseData = Encoding.UTF8.GetBytes("<html>" + jsresult + "</html>"); ;
            // Continue tells Chromium the headers can be requested now, and true says this handler
            // serves the request.
            e.Callback.Continue();
            e.SetReturnValue(true);
        }

        private void _H_OnReadResponse(object sender, CfxReadResponseEventArgs e)
        {
            byte[] tdata;
            tdata = responseData;
            int responseOffset;
            // TryGetValue leaves the offset at 0 when no entry exists, so the first read starts at
            // the beginning. The lock guards the shared dictionary.
            lock (responseOffsets) { responseOffsets.TryGetValue(sender, out responseOffset); }
            // For example, a 100-byte body read in 64-byte chunks gives 64, then 36 from offset
            // 64, then 0 at offset 100.
            int count = Math.Min(tdata.Length - responseOffset, e.BytesToRead);
            e.DataRead = count;
            // When nothing is left, the handler's entry is dropped and false ends the response.
            if (count <= 0)
            {
                lock (responseOffsets) { responseOffsets.Remove(sender); }
                e.SetReturnValue(false);
                return;
            }

            // Without an output buffer nothing is copied and the offset stays where it was.
            if (0 == e.DataOut.ToInt32())
            {
                return;
            }

            //告诉浏览器已读取数据，并将dataRead设置为数据大小数据
            Marshal.Copy(tdata, responseOffset, e.DataOut, count);
            // Moving the offset forward by count lets the next call resume where this one stopped.
            lock (responseOffsets) { responseOffsets[sender] = responseOffset + count; }

            //设置返回;
            e.SetReturnValue(true);
        }

        /// <summary>
        /// 获取响应数据
        /// </summary>
        /// <param name="e">获取响应头事件相关参数</param>
        protected void _H_OnGetResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
        {
            if (responseData != null)
            {
                // The length is the UTF-8 byte count rather than the character count, which
                // matches what the read callback copies.
                e.ResponseLength = responseData.Length;
            }

            //设置类型
            e.Response.MimeType = "text/html";
            // Every intercepted request reports HTML with status 200.
            e.Response.Status = 200;
        }
        #endregion



    }
}
