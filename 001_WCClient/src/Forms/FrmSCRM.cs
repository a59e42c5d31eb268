/*
 * Hosts a Chromium page that receives the signed-in account's settings once a load ends, and gives
 * that page helpers for reaching the server and the MP host. When a load ends, frmSCRM_LoadEnd
 * gathers Config values, cached role, operator and dictionary data, and permission strings into
 * one JObject. It serializes the object and runs it as script in the page. Popups never open
 * inside the control; their target URL goes to CheckData.OpenBrowser instead. The help button and
 * the registered F12 hotkey both lead to the developer tools.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.WebBrowser;
using WCClient.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using Net.HtmlUI;
using System.Web;
using Chromium.Event;
using WCClient.Properties;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmSCRM : WinFormium
    {
        /// <summary>
        /// Does nothing unless AppGlobal.DevToolsEnabled returns true; only then is the
        /// developer-tools key sent to this form.
        /// </summary>
        private void frmSCRM_HelpButtonClicked(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                WinAPI.SendDevToolsKey(this);
            }
            return;
        }
        protected override void WndProc(ref Message m)
        {
            // Default handling runs first for every message, so the hotkey check below only adds
            // behaviour and never swallows a message.
            base.WndProc(ref m);
            // Only the F12 hotkey frmSCRM registers on load opens the developer tools, as in
            // frmSCRM.Window.cs; close and other system commands pass through untouched.
            if (m.Msg == HotKeyHelper.WM_HOTKEY && ((int)m.WParam) == HotKeyHelper.DevToolsHotKeyId)
            {
                ((BrowserCore)Chromium).ShowDevTools(null);
            }
        }
        private void frmSCRM_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            //告诉 CEF 是否允许弹出新视图。
            //返回值 True (1) 表示应该取消弹出窗口。 
            //返回 False (0) 是正常的，允许弹出窗口出现。
            //true为不弹出新窗口
            try
            {
                //设置返回值
                e.SetReturnValue(true);
                // The cancel result is set before anything else, so the popup stays cancelled even
                // when the URL is empty or OpenBrowser throws.
                bool result;

                result = string.IsNullOrEmpty(e.TargetUrl);

                // A null or empty target URL ends here, so the popup is cancelled and nothing is
                // opened.
                if (result)
                {
                    return;
                }

                CheckData.OpenBrowser(e.TargetUrl);
            }
            catch (Exception exception)
            {
                LogHelper.Log("鼠标右键菜单异常: " + exception.ToString());
            }
            return;
        }
        private void frmSCRM_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            // 现页面传参
            try
            {
                // The property names come from the Language table. JObject.Add throws if a name
                // repeats, and that exception, like any other here, is only logged, so the page
                // then receives no data at all.
                JObject jObject = new JObject();

                jObject.Add(Settings.Default.Language[4586].ToString(), AppInfo.AppTitle);
                jObject.Add(Settings.Default.Language[3850].ToString(), Config.AccountID);
                jObject.Add(Settings.Default.Language[3900].ToString(), Config.OperatorID);
                jObject.Add(Settings.Default.Language[3872].ToString(), Config.OperatorName);
                jObject.Add(Settings.Default.Language[8544].ToString(), Config.GroupID);
                jObject.Add(Settings.Default.Language[8562].ToString(), Config.ServerURL);
                jObject.Add(Settings.Default.Language[8584].ToString(), Config.UploadURL);
                jObject.Add(Settings.Default.Language[8606].ToString(), Config.FaceURL);
                jObject.Add(Settings.Default.Language[8624].ToString(), Config.AvatarURL);
                jObject.Add(Settings.Default.Language[9566].ToString(), Config.MPHost);
                jObject.Add(Settings.Default.Language[11782].ToString(), Config.WeChatHost);
                jObject.Add(Settings.Default.Language[8646].ToString(), Config.Avatar);

                // The role cache key is a Language prefix joined to Config.RoleID. When no role is
                // cached, the operator permission value becomes an empty string rather than null.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(Settings.Default.Language[12604].ToString() + Config.RoleID, "");
                jObject.Add(Settings.Default.Language[11604].ToString(), PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                jObject.Add(Settings.Default.Language[12622].ToString(), role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));

                List<SimpleOperatorItem> operators = OperatorCacheManager.GetCacheList<SimpleOperatorItem>(null, "");
                // A missing or empty operator list is sent as JSON null, not as an empty array.
                jObject.Add(Settings.Default.Language[8716].ToString(), (operators != null && operators.Count != 0) ? JToken.FromObject(operators) : null);
                jObject.Add(Settings.Default.Language[12648].ToString(), Config.CustomerVisibleFields);
                jObject.Add(Settings.Default.Language[38232].ToString(), Settings.Default.HideClueFunctionTip);
                jObject.Add(Settings.Default.Language[11830].ToString(), Config.CustomerFieldsName);

                // The cache key is a Language prefix with the literal 4 appended. A null result
                // becomes JSON null.
                List<DictionaryItem> dictionaries = SettingCacheManager.GetCacheList<DictionaryItem>(Settings.Default.Language[8670].ToString() + 4, "");
                jObject.Add(Settings.Default.Language[12694].ToString(), dictionaries == null ? null : JToken.FromObject(dictionaries));

                // The script is a Language prefix, then the compact single-line JSON, then a
                // Language suffix. It runs again each time this LoadEnd handler fires.
                ExecuteJavascript(Settings.Default.Language[38276].ToString() + JsonConvert.SerializeObject(jObject, Formatting.None) + Settings.Default.Language[702].ToString());
            }
            catch (Exception exception)
            {
                LogHelper.Log(Settings.Default.Language[38306].ToString() + exception.ToString());
            }
            return;
        }
        /// <summary>
        /// 访问微信相关接口-Token&open
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            var strResult = "";
            Dictionary<string, string> dic;
            string httpUrl;
            // If no MP access token comes back, the method returns an empty string and sends no
            // request.
            var mToken = SettingCacheManager.GetMPAccessToken(true);
            bool mTokenIsNull = mToken == null;
            if (!mTokenIsNull)
            {
                dic = new Dictionary<string, string>();
                // The JSON is URL-encoded before it is sent. A null obj leaves a null value under
                // the "obj" key.
                dic.Add("obj", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
                // The URL carries the account id, the current DateTime ticks and the token. The
                // ticks value differs from call to call, so no two calls build the same URL.
                httpUrl = string.Concat(Settings.Default.Language[11384].ToString(), Config.MPHost, "op.aspx?accountid=", Config.AccountID.ToString(), "&t=", DateTime.Now.Ticks, "&at=", mToken.token);
                strResult = RequestCommon.HttpGetData(httpUrl, act, dic, file);
            }
            else
            {
                strResult = "";
            }
            return strResult;
        }
        /// <summary>
        /// 访问相关接口-Web
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            var strResult = "";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("obj", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            // This uses the same "obj" encoding as WeChat_Token_HttpRequest, but it targets
            // ServerURL and needs no token, so it always sends a request.
            var httpUrl = Config.ServerURL + "api/api.aspx?accountid=" + Config.AccountID.ToString() + "&t=" + DateTime.Now.Ticks;
            strResult = RequestCommon.HttpGetData(httpUrl, act, dic, file);
            return strResult;
        }
        /// <summary>
        /// Unlike the other two helpers, this one sends the "obj" JSON without URL-encoding and
        /// uses the fixed action "getsettings". With the default groupid of 1, the "groupid" entry
        /// is "1".
        /// </summary>
        public string GetSettings(List<SettingParam> parms, long groupid = 1L)
        {
            var dic = new Dictionary<string, string>();
            dic["groupid"] = groupid.ToString();
            dic["obj"] = JsonConvert.SerializeObject(parms, Formatting.None);
            var url = string.Concat(Config.ServerURL, "api/siteopj.aspx", "?accountid=", Config.AccountID.ToString(), "&t=", DateTime.Now.Ticks);
            return RequestCommon.HttpGetData(url, "getsettings", dic);
        }
        protected override void Dispose(bool disposing)
        {
            // Designer components are released only on an explicit dispose, never from a finalizer
            // call.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }
        /// <summary>
        /// The form opens maximized, and its minimum size is larger than its client size. Its Name
        /// and its title come from the same Language entry.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(756, 609);
            this.MinimumSize = new System.Drawing.Size(772, 648);
            this.Name = ((Settings)Settings.Default).Language[38486].ToString();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = ((Settings)Settings.Default).Language[38486].ToString();
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);

        }
    }
}
