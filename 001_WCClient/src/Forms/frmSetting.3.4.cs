using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Web;
using System.Windows.Forms;
using WCClient.Code.Models;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using WCClient.Properties;

namespace WCClient.Forms
{
    /// <summary>
    /// 管理设置窗口
    /// </summary>
    public partial class frmSetting : Net.HtmlUI.WinFormium
    {
        /// <summary>
        /// 当前请求的资源数据
        /// </summary>
        private byte[] data;

        /// <summary>
        /// 每个资源处理器各自的资源数据
        /// </summary>
        private readonly Dictionary<object, MemoryStream> resourceStreams = new Dictionary<object, MemoryStream>();

        /// <summary>
        /// Returns null when the handler has no entry, since TryGetValue leaves the out value at
        /// its default. It takes the same lock as the add in OnProcessRequest and the remove in
        /// ReadResourceResponse, so every access to the dictionary goes through one lock.
        /// </summary>
        private MemoryStream GetResourceStream(object handler)
        {
            lock (resourceStreams)
            {
                MemoryStream stream;
                resourceStreams.TryGetValue(handler, out stream);
                return stream;
            }
        }

        /// <summary>
        /// 增加一行日志
        /// </summary>
        /// <param name="msg"></param>
        private void AppendLog(string msg)
        {
            // No space is put between the time and the message, e.g. "[14:05:09]Error:...".
            storagebrowser.SetData("log", ("[" + DateTime.Now.ToString("HH:mm:ss") + "]" + msg));
        }

        /// <summary>
        /// 在日志尾部追加一行
        /// </summary>
        /// <param name="msg"></param>
        private void ShowMsg(string msg)
        {
            // The trailing "<br/>" is added here, so callers pass the message without it.
            BrowserCore.CallJSFunction("$.chatShowMsg", (msg + "<br/>"));
        }

        /// <summary>
        /// 当页面初始化完毕后
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnContentLoaded(object sender, EventArgs e)
        {
            // The window is brought to the front only when logged in; otherwise the call does
            // nothing.
            bool isLogin = Config.IsLogin;
            if (isLogin)
            {
                this.Activate();
            }
        }

        /// <summary>
        /// 自定义请求处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnProcessRequest(object sender, CfxGetResourceHandlerEventArgs e)
        {
            try
            {
                bool isresource = e.Request.Url.StartsWith("file://");   // 判断是否本地资源
                if ((!isresource))
                {
                    e.SetReturnValue(null);
                    // 通过返回null让框架内部自动向服务器发起请求
                    return;
                }
                
                // A new handler is made per request, and the handler object itself is the
                // dictionary key, so each request reads from its own stream position.
                CfxResourceHandler handler = new CfxResourceHandler();
                handler.OnProcessRequest += new CfxProcessRequestEventHandler(ProcessResourceRequest);
                // 从资源中读取字节集
                byte[] resdata = (byte[])Resources.ResourceManager.GetObject(Path.GetFileNameWithoutExtension(e.Request.Url));
                if (resdata == null)
                {
                    e.SetReturnValue(null);
                    return;
                }
                data = resdata;
                lock (resourceStreams)
                {
                    // The stream must be stored before the handler is returned, because the header
                    // and read callbacks look it up by handler.
                    resourceStreams[handler] = new MemoryStream(resdata, false);
                }
                // 设置响应信息
                handler.OnGetResponseHeaders += new CfxGetResponseHeadersEventHandler(GetResourceResponseHeaders);
                handler.OnReadResponse += new CfxReadResponseEventHandler(ReadResourceResponse);
                // 设置返回
                e.SetReturnValue(handler);
            }
            catch (Exception ex)
            {
                // Any failure is logged and null is returned, giving the same fallback as a
                // non-local request.
                AppendLog(("Error:" + ex.ToString()));
                e.SetReturnValue(null);
            }
        }

        /// <summary>
        /// 初始化请求
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessResourceRequest(object sender, CfxProcessRequestEventArgs e)
        {
            // The data is already in memory, so the request is continued at once, and true reports
            // that this handler takes the request.
            e.Callback.Continue();
            e.SetReturnValue(true);
        }

        /// <summary>
        /// 读取资源文件数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ReadResourceResponse(object sender, CfxReadResponseEventArgs e)
        {
            // Each read hands over at most BytesToRead bytes of this handler's own resource,
            // and the reads together match the ResponseLength set in the headers.
            MemoryStream stream = GetResourceStream(sender);
            // The buffer is sized to what the browser asks for, and Read may return less near the
            // end. For example, a 10000-byte resource read with BytesToRead 4096 gives 4096, 4096,
            // 1808 and then 0.
            byte[] buffer = new byte[e.BytesToRead];
            int count = stream.Read(buffer, 0, buffer.Length);
            e.BytesRead = count;
            // 读取字节数
            if (count == 0)
            {
                // On the zero-byte read the entry is dropped so the dictionary does not keep
                // finished streams, and returning false ends the response.
                lock (resourceStreams)
                {
                    resourceStreams.Remove(sender);
                }
                e.SetReturnValue(false);
                return;
            }
            // Only count bytes are copied into the native output pointer, not the whole buffer.
            Marshal.Copy(buffer, 0, e.DataOut, count);
            // 拷贝到缓冲区
            e.SetReturnValue(true);
            // 返回成功
        }

        private void GetResourceResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
        {
            // The length is the full resource size, the same total the read callbacks hand over.
            e.ResponseLength = GetResourceStream(sender).Length;
            // 设置响应长度
            // 设置最常见的响应状态码200
            e.Response.Status = 200;
            // Every served resource gets status 200 OK; no other status or content type is set
            // here.
            e.Response.StatusText = "OK";
        }
        
        /// <summary>
        /// 网页加载结束
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframe loads are skipped, so uploadInfo runs once per main-page load.
                if (e.Frame.IsMain)
                {
                    JObject objparam = new JObject();
                    objparam.Add("Primary", Program.primary);
                    objparam.Add("Token", Config.Token);
                    objparam.Add("ServerURL", Config.ServerURL);
                    objparam.Add("StaticHost", Config.StaticHost);
                    objparam.Add("AccountID", Config.AccountID);
                    objparam.Add("AccountPermission", Config.AccountPermission.ToString());
                    objparam.Add("GroupID", Config.GroupID);
                    List<OperatorGroupItem> objogiList = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                    // A missing cache list is sent as JSON null rather than an empty array.
                    objparam.Add("OperatorGroups", (objogiList == null) ? null : JToken.FromObject(objogiList));
                    objparam.Add("OperatorID", Config.OperatorID);
                    objparam.Add("OperatorName", Config.OperatorName);
                    objparam.Add("Avatar", Config.Avatar);
                    objparam.Add("APPKFHost", Config.APPKFHost);
                    objparam.Add("APPMetaHost", Config.APPMetaHost);
                    objparam.Add("FileHost", Config.FileHost);
                    objparam.Add("ChatHost", Config.ChatHost);
                    objparam.Add("Version", Config.Version);
                    objparam.Add("StartupPath", Application.StartupPath);
                    objparam.Add("MPHost", Config.MPHost);
                    objparam.Add("WeChatHost", Config.WeChatHost);
                    objparam.Add("WeChatMode", Config.WeChatMode);
                    objparam.Add("WebURL", Config.WebURL);
                    objparam.Add("SMSHost", Config.SMSHost);
                    objparam.Add("QYHost", Config.QYHost);
                    objparam.Add("WeiboHost", Config.WeiboHost);
                    objparam.Add("ShieldTencent", Config.ShieldTencent);
                    List<SimpleOperatorItem> ops = OperatorCacheManager.GetOperators();
                    // The role is looked up by the string form of Config.RoleID.
                    RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(string.Concat(Config.RoleID), "");
                    objparam.Add("Operators", (ops == null) ? null : JToken.FromObject(ops));
                    objparam.Add("RoleID", (role == null) ? "" : role.role_id.ToString());
                    // If no role is found, RoleID, RoleName and RoleInfo are all empty strings.
                    // Otherwise the name is URL-encoded and the whole role, serialized to JSON, is
                    // passed through StringHelper.Encrypt.
                    objparam.Add("RoleName", (role == null) ? "" : HttpUtility.UrlEncode(role.role_name));
                    objparam.Add("RoleInfo", (role == null) ? "" : StringHelper.Encrypt(JsonConvert.SerializeObject(role)));
                    objparam.Add("UserSetting", JToken.FromObject(Config.UserSetting));
                    // The object is serialized without indentation and passed as the single
                    // argument, e.g. uploadInfo({"Primary":...}). If any earlier step throws, this
                    // call is not made and the error is only logged.
                    ExecuteJavascript(("uploadInfo(" + (JsonConvert.SerializeObject(objparam, Newtonsoft.Json.Formatting.None) + ")")));
                }

            }
            catch (Exception ex)
            {
                AppendLog(("Error:" + ex.ToString()));
            }

        }
        
        /// <summary>
        /// 捕获窗口事件
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // Normal message handling runs first. Developer tools open only when both the message
            // id and WParam match the constants.
            base.WndProc(ref m);

            if (m.Msg == NativeMethods.Constants.DevToolsMessage && m.WParam.ToInt32() == NativeMethods.Constants.DevToolsParam)
            {
                // 打开调试工具
                BrowserCore.ShowDevTools();
            }
        }

        /// <summary>
        /// 获取设置信息
        /// </summary>
        public string GetSettings(List<SettingParam> parms, long groupid = 1)
        {
            // GroupID defaults to 1, and parms go as compact JSON without URL encoding. The Ticks
            // value in t differs on each call, so no two requests share a URL.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("GroupID", groupid.ToString());
            dic.Add("Data", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            // URL
            string url = (Config.ServerURL + ("/data/account/" + (Config.AccountID + ("/group/setting?t=" + DateTime.Now.Ticks))));
            return RequestCommon.HttpGetData(url, "GET", dic);
        }

        /// <summary>
        /// 获取LM设置信息
        /// </summary>
        public string GetLMSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("GroupID", groupid.ToString());
            dic.Add("Data", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            // URL
            string url = (Config.ServerURL + ("/data/account/" + (Config.AccountID + ("/group/setting?t=" + DateTime.Now.Ticks))));
            // Same request as GetSettings; only the action string differs.
            return RequestCommon.HttpGetData(url, "GETLM", dic);
        }

        /// <summary>
        /// 获取自动回复设置信息
        /// </summary>
        public string GetAutoReplySettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("GroupID", groupid.ToString());
            dic.Add("Data", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            // URL
            string url = (Config.ServerURL + ("/data/account/" + (Config.AccountID + ("/group/setting?t=" + DateTime.Now.Ticks))));
            // Same request as GetSettings, with a different action string.
            return RequestCommon.HttpGetData(url, "GETAUTOREPLY", dic);
        }

        /// <summary>
        /// 获取渠道设置信息
        /// </summary>
        public string GetChannelSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("GroupID", groupid.ToString());
            dic.Add("Data", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            // URL
            string url = (Config.ServerURL + ("/data/account/" + (Config.AccountID + ("/group/setting?t=" + DateTime.Now.Ticks))));
            // Same request as GetSettings, with a different action string.
            return RequestCommon.HttpGetData(url, "GETCHANNEL", dic);
        }

        /// <summary>
        /// 获取机器人设置信息
        /// </summary>
        public string GetRobotSettings(List<SettingParam> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("GroupID", groupid.ToString());
            dic.Add("Data", JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None));
            // URL
            string url = (Config.ServerURL + ("/data/account/" + (Config.AccountID + ("/group/setting?t=" + DateTime.Now.Ticks))));
            // Same request as GetSettings, with a different action string.
            return RequestCommon.HttpGetData(url, "GETROBOT", dic);
        }

        /// <summary>
        /// 获取人工关键词回复规则
        /// </summary>
        /// <param name="accessway">
        /// 接入方式
        /// </param>
        /// <returns></returns>
        public string GetKeywordReplySettings(int accessway = 0)
        {
            Dictionary<string, string> dic = default(Dictionary<string, string>);
            string url = ((string)(("" + (WCClient.Code.Config.ServerURL + ("/data/account/" + (WCClient.Code.Config.AccountID + ("/group/setting?t=" + DateTime.Now.Ticks))))) 
                        ));
            // Unlike the other getters, this request sends no GroupID or Data, only AccessWay,
            // which defaults to 0.
            dic = new Dictionary<string, string>();
            dic.Add("AccessWay", accessway.ToString());
            return RequestCommon.HttpGetData(url, "GETKWAUTOREPLY", dic);
        }

        /// <summary>
        /// 修改设置信息
        /// </summary>
        public string UpdateSettings(List<object> parms, long groupid = 1)
        {
            Dictionary<string, string> dic = new Dictionary<string, string>();
            // Unlike the getters, Data here is URL-encoded after JSON serialization, so characters
            // such as & or = in the values cannot break the field.
            dic.Add("GroupID", groupid.ToString());
            // 对Data进行UrlEncode编码
            dic.Add("Data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(parms, Newtonsoft.Json.Formatting.None)));
            // URL
            string url = (WCClient.Code.Config.ServerURL + ("/data/account/" + (WCClient.Code.Config.AccountID + ("/group/setting?t=" + DateTime.Now.Ticks))));
            return RequestCommon.HttpGetData(url, "UPDATE", dic);
        }
    }
}
