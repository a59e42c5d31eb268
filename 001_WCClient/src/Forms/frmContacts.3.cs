/*
 * Hosts a Chromium page and feeds it settings from the client's configuration. When a load-end
 * event reports the main frame, the form builds a JSON object of account, URL and operator
 * settings and passes it to the page's InitParams script function. It also offers a helper that
 * calls the WeChat host's dev endpoints with a cached access token. When dev tools are enabled, a
 * system-menu entry is added, and WndProc opens the Chromium dev tools when that entry is chosen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Web;
using Chromium.WebBrowser;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Controls;
using WCClient.Code.Models;
using WCClient.Code.Cef;
using WCClient.Properties;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace WCClient.Forms
{
    public partial class frmContacts : WinFormium
    {
        private void frmContacts_Load(object sender, EventArgs e)
        {
            // This runs at load, so it replaces the 1024x622 minimum set in the designer code.
            this.MinimumSize = new Size(1237, 768);
            if (AppGlobal.DevToolsEnabled())
            {
                SystemMenuHelper.AddDevToolsMenu(this);
            }

        }

        /// <summary>
        /// 初始化Contacts参数
        /// </summary>
        private void InitParams()
        {
            JObject obj = new JObject();
            obj.Add("_helpid", AppInfo.AppTitle);
            obj.Add("account_id", Config.AccountID);
            obj.Add("operator_id", Config.OperatorID);
            obj.Add("operator_name", Config.OperatorName);
            obj.Add("group_id", Config.GroupID);
            obj.Add("server_url", Config.ServerURL);
            obj.Add("upload_url", Config.UploadURL);
            obj.Add("face_url", Config.FaceURL);
            obj.Add("avatar_url", Config.AvatarURL);
            obj.Add("avatar", Config.Avatar);
            obj.Add("merchant_request_host", Config.MPHost);
            obj.Add("wx_access_host", Config.WeChatHost);
            obj.Add("wechat_mode", Config.WeChatMode);
            obj.Add("customer_fields_name", Config.CustomerFieldsName);
            // The permission value is converted to a string before it goes to the page.
            obj.Add("account_permission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));

            var operators = OperatorCacheManager.GetOperators();
            // If there is no operator list, the key is still sent, with a JSON null value.
            obj.Add("operators", operators == null ? null : JToken.FromObject(operators));
            // A compact JSON object is also a valid JavaScript literal, so it can be placed
            // directly as the call's argument.
            ExecuteJavascript("InitParams(" + JsonConvert.SerializeObject(obj, Formatting.None) + ")");
        }

        /// <summary>
        /// 调用微客服HTTP请求
        /// </summary>
        /// <param name="method"></param>
        /// <param name="act"></param>
        /// <returns></returns>
        public string WeChatKfHttpRequest(string method, string act, JObject obj, string file = "")
        {
            var access_token = SettingCacheManager.GetWAccessToken(true);
            // Without a token the method returns "", which looks the same to callers as an empty
            // response.
            if (access_token == null) return "";
            var dict = new Dictionary<string, string>();
            // The JSON is URL-encoded. A null obj leaves a null "data" entry rather than removing
            // the key.
            dict["data"] = obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None));
            // The nonce is the current tick count, so it changes with every call.
            string url = Config.WeChatHost + "/dev/" + method + "/" + Config.AccountID + "?nonce=" + DateTime.Now.Ticks + "&token=" + access_token.token;
            return RequestCommon.HttpGet(url, act, dict, file);
        }

        /// <summary>
        /// 浏览加载事件完成操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmContacts_cfxOnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Loads in child frames are skipped, so the parameters are sent only once per page
                // load.
                if (e.Frame.IsMain)
                {
                    InitParams();
                }
            }
            catch (Exception ex)
            {
                // The error is logged and not rethrown, so a script failure does not stop the
                // form.
                LogHelper.Log("加载执行JS出现异常：" + ex.ToString());
                
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handler runs first, so normal system commands are still processed before
            // the dev tools entry is checked.
            base.WndProc(ref m);
            if (m.Msg == SystemMenuHelper.WM_SYSCOMMAND && (int)m.WParam == SystemMenuHelper.DevToolsMenuId)
            {
                this.Chromium.ShowDevTools();
            }
        }
    }
}
