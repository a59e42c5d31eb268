/*
 * These are nested helpers of frmMain that each make one HTTP request and then hand the result
 * back to the form's thread through BeginInvoke. LoginStatusWorker sends the chosen login status
 * to the server. On success it stores the status in Config and in the saved settings, then queues
 * LoginResultHandler to refresh the status menu. ForwardCalls sends one outgoing message,
 * translating text first when settings allow it. If the session is closed or missing, it updates
 * the session cache and pushes fresh session data into the browser's "main" frame before queuing
 * MessageNotifier with the outcome.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using System.Security;
using NetDimension.WinForm;
using System.Web;
using WCClient;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Configs;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.Database;
using WCClient.Code.EventArgs;
using WCClient.Code.EXT;




namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 账号登录/退出
        /// <summary>
        /// Callers must set form and status before calling CheckLoginStatus, since both are read
        /// without null checks.
        /// </summary>
        private sealed class LoginStatusWorker
        {
            public frmMain form;
            public EnumWxLoginStatus status;

            internal void CheckLoginStatus()
            {
                try
                {
                    LoginResultHandler handler = new LoginResultHandler();
                    handler.worker = this;
                    Dictionary<string, string> request_param = new Dictionary<string, string>();
                    // The status enum is sent as its integer value, for example a member whose
                    // value is 2 is sent as opt=2.
                    request_param.Add("opt", ((int)status).ToString());
                    // Appending the current ticks makes each request URL differ from the last.
                    string url = string.Concat(WCClient.Code.Config.ServerURL, "API/GetOnLineStatus.ashx?accountid=", WCClient.Code.Config.AccountID, "&time=", DateTime.Now.Ticks);
                    string response = RequestCommon.HttpGetData(url, "SetLoginStatus", request_param);
                    handler.success = false;
                    // A reply of exactly "OK" skips parsing and leaves success false. Any other
                    // reply is parsed, and one that is not a JSON object throws a null reference
                    // on json["error"] and ends in the catch block.
                    bool parse = string.Compare("OK", response) != 0;
                    if (parse)
                    {
                        JObject json = JsonConvert.DeserializeObject(response) as JObject;
                        bool error = CheckData.Check_Bool(json["error"]);
                        if (!error)
                        {
                            // Config and the saved settings change only when the server reports no
                            // error, so a failed request keeps the previous status.
                            WCClient.Code.Config.LoginStatus = (int)status;
                            handler.success = true;
                            Dictionary<string, object> param = new Dictionary<string, object>();
                            param.Add("type", WCClient.Code.Config.LoginStatus);
                            WCClient.Code.Config.SettingManage.UpdateSettings(param);
                        }
                        else
                        {
                            LogHelper.Log(string.Concat("获取微信状态失败 ", CheckData.Check_String(json["msg"])));
                        }
                    }
                    // The handler is queued whether or not the call succeeded. The check avoids
                    // calling BeginInvoke on a form with no window handle or one that is already
                    // disposed.
                    if (form.IsHandleCreated && !form.IsDisposed)
                    {
                        form.BeginInvoke(new Action(handler.HandleResult));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("微信状态线程错误 " + ex.ToString());
                }
            }
        }

        private sealed class LoginResultHandler
        {
            public LoginStatusWorker worker;
            public bool success;

            /// <summary>
            /// This runs on the form's thread; a failed status change leaves the menu untouched.
            /// </summary>
            internal void HandleResult()
            {
                if (success)
                {
                    worker.form.UpdateOperatorStatusMenu();
                }
            }
        }
        #endregion

        #region 发送消息
        private sealed class ForwardCalls
        {
            public frmMain form;
            public SessionItem session;
            public MessageItem msg;

            /// <summary>
            /// Callers must set form, session and msg before this runs.
            /// </summary>
            internal void ProcessTranslation()
            {
                try
                {
                    MessageNotifier notifier = new MessageNotifier();
                    notifier.owner = this;
                    string content = msg.content;
                    // Only text messages (contenttype 0) are translated, and only when outgoing
                    // translation is switched on, the content is supported and the account holds
                    // the TRANSLATE permission.
                    if (msg.contenttype == 0
                        && WCClient.Code.Config.UserSetting.TranslateOMsg == 1
                        && CheckData.SupportTranslate(content)
                        && PermissionHelper.CheckAccountPermission(WCClient.Code.Config.AccountPermission, EnumAccountPermission.TRANSLATE))
                    {
                        string text = CheckData.HtmlToText(content);
                        string sourceLng = "auto";
                        string targetLng = WCClient.Code.Config.UserSetting.TranslateOLng;
                        string translateMsg = Translate.TextTranslate(text, sourceLng, targetLng);
                        // An empty translation result falls back to the original content, so the
                        // message still goes out untranslated.
                        if (!string.IsNullOrEmpty(translateMsg))
                        {
                            content = translateMsg;
                        }
                    }
                    Dictionary<string, string> request_data = new Dictionary<string, string>();
                    request_data.Add("clientmsgid", msg.clientmsgid);
                    request_data.Add("message", System.Web.HttpUtility.UrlEncode(content));
                    request_data.Add("type", msg.contenttype.ToString());
                    request_data.Add("sessionid", msg.sessionid.ToString());
                    request_data.Add("visitorid", session.visitorid);
                    request_data.Add("accessway", session.accessway.ToString());
                    request_data.Add("annotatemode", WCClient.Code.Config.UserSetting.AnnotateMode.ToString());
                    string url = string.Concat(WCClient.Code.Config.ServerURL, "API/SendMessage.ashx?accountid=", WCClient.Code.Config.AccountID, "&time=", DateTime.Now.Ticks);
                    string response = RequestCommon.HttpGetData(url, "SendMessage", request_data);
                    notifier.success = false;
                    string error = string.Empty;
                    // An empty reply or a bare "OK" leaves success false without parsing, unlike
                    // the status check above, which parses an empty reply.
                    if (!string.IsNullOrEmpty(response) && string.Compare("OK", response) != 0)
                    {
                        JObject json = JsonConvert.DeserializeObject(response) as JObject;
                        if (!CheckData.Check_Bool(json["error"]))
                        {
                            notifier.success = true;
                        }
                        else
                        {
                            error = CheckData.Check_String(json["msg"]);
                            // Only these two error codes mark the session in the cache and trigger
                            // a page refresh; any other error just reports failure.
                            if (string.Compare("SESSION_CLOSED", error) == 0 || string.Compare("SESSION_NOT_EXIST", error) == 0)
                            {
                                form.UpdateSessionCache(session.sessionid, error);
                                // Both calls post to the same form queue, so the session refresh
                                // runs before the status notification queued below.
                                form.BeginInvoke(new Action(RefreshSessionData));
                            }
                        }
                    }
                    if (form.IsHandleCreated && !form.IsDisposed)
                    {
                        form.BeginInvoke(new Action(notifier.NotifyMessageStatus));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("发送消息异常：" + ex.ToString());
                }
            }

            /// <summary>
            /// Replaces the session field with the cached copy stored under
            /// "session_&lt;visitorid&gt;_info" and passes it as JSON to YswkUpdateSession in the
            /// "main" frame. Any later read of session on this instance sees the cached copy.
            /// </summary>
            internal void RefreshSessionData()
            {
                session = SessionCacheManager.GetCacheModel<SessionItem>(string.Concat("session_", session.visitorid, "_info"), "");
                form.Chromium.Browser.GetFrame("main").ExecuteJavascript(string.Concat("YswkUpdateSession(", JsonConvert.SerializeObject(session, Formatting.None), ")"));
            }
        }
        #endregion
    }
}
