/*
 * Sends a visitor message to the server to open a session, optionally translating its text first,
 * then records the outcome in the local message cache and updates the embedded browser frames. The
 * request runs on the calling thread. Cache and page updates are marshalled to the UI thread with
 * BeginInvoke. A recognised server error also shows a tip and reloads that visitor's session row.
 */
namespace WCClient.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Web;
    using System.Windows.Forms;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Code;
    using Code.Common;
    using Code.Models;

    /// <summary>
    /// 客户端主窗体
    /// </summary>
    public partial class frmMain : Net.HtmlUI.Formium
    {
        #region 创建连接对话
        /// <summary>
        /// 创建连接对话
        /// </summary>
        public void CreateSession(MessageItem msg, SessionItem session)
        {
            try
            {
                bool success = false;
                string content = msg.content;
                // Translation applies only to contenttype 0, with the setting at 1 and permission
                // k32. The HTML is reduced to text first, and an empty translation keeps the
                // original content.
                if (msg.contenttype == 0 && Config.UserSetting.TranslateOMsg == 1 && CheckData.SupportTranslate(content)
                    && PermissionHelper.CheckAccountPermission(Config.AccountPermission, EnumAccountPermission.k32))
                {
                    var htmlMsg = CheckData.HtmlToText(content);
                    string translateLng = Config.UserSetting.TranslateOLng;
                    // Translates from "zh-CN" into the user's configured target language.
                    string msgLanguage = Translate.TextTranslate(htmlMsg, "zh-CN", translateLng);
                    if (!string.IsNullOrEmpty(msgLanguage))
                    {
                        content = msgLanguage;
                    }
                }

                var sessionBody = new Dictionary<string, string>();
                sessionBody.Add("clientmsgid", msg.clientmsgid);
                // Content is URL-encoded as a form value, so "a b&c" becomes "a+b%26c".
                sessionBody.Add("content", HttpUtility.UrlEncode(content));
                sessionBody.Add("contenttype", msg.contenttype.ToString());
                sessionBody.Add("sessionid", msg.sessionid.ToString());
                sessionBody.Add("visitorid", session.visitorid);
                sessionBody.Add("accessway", session.accessway.ToString());
                sessionBody.Add("annotatemode", Config.UserSetting.AnnotateMode.ToString());
                // The senddata ticks value makes each request URL differ from the last.
                var serverUrl = Config.ServerURL + "v3/send_sync/CreateSession?senderid=" + Config.AccountID + "&senddata=" + DateTime.Now.Ticks;

                var httpData = RequestCommon.HttpGetData(serverUrl, "CreateSession", sessionBody);
                string errmsg = string.Empty;

                // An empty reply or the helper's "Exception" string skips parsing, so success
                // stays false.
                if (!string.IsNullOrEmpty(httpData) && string.Compare("Exception", httpData) != 0)
                {
                    var resultObj = JsonConvert.DeserializeObject(httpData) as JObject;
                    if (!CheckData.Check_Bool(resultObj["success"]))
                    {
                        success = true;
                    }
                    else
                    {
                        errmsg = CheckData.Check_String(resultObj["err_mag"]);
                        // Only these two error codes show a tip and refresh the session list. Any
                        // other error only marks the message as failed.
                        if (string.Compare("NotFoundWorkgroup", errmsg) == 0 || string.Compare("CreateSessionFail", errmsg) == 0)
                        {
                            ShowSessionTip(session.sessionid, errmsg);
                            BeginInvoke(new Action(() =>
                            {
                                // The session is reloaded from the cache by visitorid, with quotes
                                // escaped before they go into the filter text.
                                session = SessionCacheManager.GetCacheModel<SessionItem>("visitorid='" + EscapeSessionSqlText(session.visitorid) + "'", "");
                                this.Chromium.Browser.GetFrame("frameContainer").ExecuteJavaScript("UpDateSessionList(" + JsonConvert.SerializeObject(session, Formatting.None) + ");");
                            }));
                        }
                    }
                }

                // BeginInvoke needs a live window handle, so a closed form skips the status update
                // entirely.
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(new Action(() =>
                    {
                        // Stores 4 when success is true and 3 otherwise.
                        MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "message_status", success ? 4 : 3 } }, "msgid='" + msg.msgid + "'");
                        if (!success)
                        {
                            var statusObj = new JObject();
                            statusObj.Add("clientmsgid", msg.clientmsgid);
                            statusObj.Add("message_status", 3);
                            // The chat page is told only on failure, matched by clientmsgid.
                            this.Chromium.Browser.GetFrame("frameChat").ExecuteJavaScript("Chat.UpdateMessage(" + JsonConvert.SerializeObject(statusObj, Formatting.None) + ");");
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed, so the caller never sees a failure.
                LogHelper.Log("#CreateSession 异常 " + ex.ToString());
            }
        }

        /// <summary>
        /// Doubles single quotes so the value stays inside a quoted filter literal, for example
        /// O'Neil becomes O''Neil. Null is returned unchanged.
        /// </summary>
        private static string EscapeSessionSqlText(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
        #endregion
    }
}
