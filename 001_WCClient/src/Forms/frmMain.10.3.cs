/*
 * Handles two calls from the browser page: confirming that a message reached the server and
 * sending a seller's web message. Each parses its JSON input on the caller's thread, then posts to
 * the server's "ep" endpoint on a background task and marshals the outcome back with BeginInvoke.
 * Message state is kept in a local cache through the bcache flag: 1 when a sent message is cached,
 * 0 when the server confirms it, and 2 when the page is told that confirmation failed. Shared
 * SQL-style cache filters are built by string concatenation, so quoted values pass through
 * EscapeSqlLiteral.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region JS事件

        /// <summary>
        /// 获取消息
        /// </summary>
        /// <param name="clientmsgid">客户端消息ID</param>
        /// <param name="visitorid">访客ID</param>
        /// <param name="sessioninfo">会话信息</param>
        /// <returns></returns>
        public string GetMsg(string clientmsgid, string visitorid, string sessioninfo)
        {
            try
            {
                // An empty or missing sessioninfo yields a default SessionItem instead of a
                // deserialisation error.
                SessionItem session = CheckData.Check_String(sessioninfo) == "" ? new SessionItem() : JsonConvert.DeserializeObject<SessionItem>(CheckData.Check_String(sessioninfo));
                JObject data = null;

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Dictionary<string, string> postData = new Dictionary<string, string>();
                        postData.Add("sessionid", session.sessionid.ToString());
                        postData.Add("visitorid", visitorid);
                        postData.Add("clientmsgid", clientmsgid);
                        postData.Add("accessway", session.accessway.ToString());

                        // The ts parameter takes the current tick count, so each request URL
                        // differs from the previous one.
                        string Url = Config.ServerURL + "ep?accountid=" + Config.AccountID + "&ts=" + DateTime.Now.Ticks;
                        string result = RequestCommon.HttpGetData(Url, "GetMsg", postData);
                        bool success = false;

                        // A reply counts as success only if it is non-empty, is not the literal
                        // text "null", and its "error" field is false.
                        if (!string.IsNullOrEmpty(result) && string.Compare("null", result) != 0)
                        {
                            JObject jo = JsonConvert.DeserializeObject(result) as JObject;
                            if (!CheckData.Check_Bool(jo["error"]))
                            {
                                success = true;
                            }
                        }

                        // The UI callback is dropped if the form has no window handle or is
                        // already disposed, so a late reply after closing does nothing.
                        if (IsHandleCreated && !IsDisposed)
                        {
                            BeginInvoke(new Action(() =>
                            {
                                if (success)
                                {
                                    // Single quotes in clientmsgid are doubled so they cannot end
                                    // the literal. For example, a'b becomes 'a''b' in the
                                    // quoted filter.
                                    MessageCacheManager.UpdateCacheModel<MessageItem>(
                                        new Dictionary<string, object>() { { "bcache", 0 } },
                                        SqlHelper.Key_Message + "clientmsgid='" + EscapeSqlLiteral(clientmsgid) + "'");
                                }
                                else
                                {
                                    // On failure the page receives {clientmsgid, bcache: 2}
                                    // through EpJs.doTransSessionScriptReq in the "mainFrame"
                                    // frame.
                                    data = new JObject();
                                    data.Add("clientmsgid", clientmsgid);
                                    data.Add("bcache", 2);

                                    Chromium.Browser.GetFrame("mainFrame").ExecuteJavaScript("EpJs.doTransSessionScriptReq(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
                                }
                            }));
                        }
                    }
                    catch (Exception ex) { LogHelper.Log("GetMsg:" + ex.ToString()); }
                });
            }
            catch (Exception ex)
            {
                // This outer catch only covers parsing of sessioninfo. Errors inside the task are
                // logged by the inner catch with the "GetMsg:" prefix.
                LogHelper.Log(ex.ToString());
            }

            {
                // The method always returns an empty string. The server's answer reaches the page
                // or the cache later and asynchronously.
                return "";
            }
        }

        /// <summary>
        /// 发送WEB端商家消息
        /// </summary>
        /// <param name="data">消息数据</param>
        public void SendMsgWeb_Seller(string data)
        {
            try
            {
                // If data is not a JSON object, joData is null and the indexer throws, which the
                // catch at the end of the method logs.
                JObject joData = JsonConvert.DeserializeObject(data) as JObject;
                string appdata = CheckData.Check_String(joData["appdata"]);
                string content = CheckData.Check_String(joData["content"]);
                string sessioninfo = CheckData.Check_String(joData["session"]);
                string contenttype = CheckData.Check_String(joData["contenttype"]);

                SessionItem session = CheckData.Check_String(sessioninfo) == "" ? new SessionItem() : JsonConvert.DeserializeObject<SessionItem>(CheckData.Check_String(sessioninfo));

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // Builds an outgoing seller message (msgtype 2) for the current operator.
                        // It is marked as cached (bcache 1) before the server call.
                        var msg = new MessageItem();
                        msg.content = content;
                        msg.sessionid = session.sessionid;
                        msg.msgtype = 2;
                        msg.sender = Config.OperatorID.ToString();
                        msg.sendername = Config.OperatorName;
                        msg.contenttype = contenttype;
                        msg.bcache = 1;
                        // msgticks comes from the largest tick value already cached for this
                        // session.
                        msg.msgticks = MessageCacheManager.GetMaxTicks<MessageItem>(SqlHelper.Key_Session + session.sessionid);
                        // The message is stored before sending, so it stays in the cache even if
                        // the request fails. Its clientmsgid is read from this cached object when
                        // the post data is built.
                        MessageCacheManager.AddCacheModel<MessageItem>(msg);

                        Dictionary<string, string> postData = new Dictionary<string, string>();
                        postData.Add("clientmsgid", msg.clientmsgid);
                        postData.Add("content", CheckData.Check_String(msg.content));
                        postData.Add("msgticks", msg.msgticks.ToString());
                        postData.Add("appdata", CheckData.Check_String(appdata));
                        postData.Add("sessionid", msg.sessionid.ToString());
                        postData.Add("visitorid", session.visitorid.ToString());
                        postData.Add("accessway", session.accessway.ToString());

                        string Url = Config.ServerURL + "ep?accountid=" + Config.AccountID + "&ts=" + DateTime.Now.Ticks;
                        string result = RequestCommon.HttpGetData(Url, "SendWebMsg", postData);
                        bool success = false;
                        string errcode = string.Empty;

                        if (!string.IsNullOrEmpty(result) && string.Compare("null", result) != 0)
                        {
                            JObject jo = JsonConvert.DeserializeObject(result) as JObject;
                            if (!CheckData.Check_Bool(jo["error"]))
                            {
                                success = true;
                            }
                            else
                            {
                                // Only the error codes SessionClosed and SessionNotFound trigger a
                                // session refresh. Any other error just leaves success false.
                                errcode = CheckData.Check_String(jo["errcode"]);
                                if (string.Compare("SessionClosed", errcode) == 0 || string.Compare("SessionNotFound", errcode) == 0)
                                {
                                    // Session state is updated on the background thread first. The
                                    // cached session is then re-read on the UI thread and pushed
                                    // to "sessionFrame" through EpJs.updateSession.
                                    UpdateSessionState(session.sessionid, errcode);
                                    BeginInvoke(new Action(() =>
                                    {
                                        session = SessionCacheManager.GetCacheModel<SessionItem>(SqlHelper.Key_Session + EscapeSqlLiteral(Convert.ToString(session.visitorid)) + "'", "");
                                        Chromium.Browser.GetFrame("sessionFrame").ExecuteJavaScript("EpJs.updateSession(" + JsonConvert.SerializeObject(session, Formatting.None) + ");");
                                    }));
                                }
                            }
                        }

                        if (IsHandleCreated && !IsDisposed)
                        {
                            // SendMsgWebCompleted receives the cached message and the outcome on
                            // the UI thread, whether or not the send succeeded.
                            BeginInvoke(new Action(() => SendMsgWebCompleted(msg, success)));
                        }
                    }
                    catch (Exception ex) { LogHelper.Log("SendMsgWeb_Seller:" + ex.ToString()); }
                });
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.ToString());
            }
        }

        /// <summary>
        /// 转义SQL字符串字面量中的单引号
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            // A null value stays null. Otherwise each single quote is doubled, for example O'Neil
            // becomes O''Neil. Callers add the surrounding quotes themselves.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion
    }
}
