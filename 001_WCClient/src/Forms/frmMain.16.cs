/*
 * Sends an agent's chat message in the background. It first caches the message locally with state
 * 1, then posts it to the server's AddMessage handler, and finally marks the cached copy 3 on
 * success or 2 on failure, on the UI thread. If the server answers that the session has ended or
 * does not exist, the session is closed and the re-read session is passed to addMsg in the page's
 * "test" frame. Cache lookups use quoted filter strings, so string values go through EscapeSql
 * first.
 */
using System;
using System.IO.Compression;
using System.Management;
using System.Windows.Forms;
 
using System.Threading.Tasks;
 

using Chromium.Event;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using ThoughtWorks.QRCode.Codec;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;


namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 发送消息
        /// </summary>
        public void SendMessage(string content, int contenttype, SessionItem session, string appdata)
        {
            // The work runs on a task so the caller returns at once; every cache update and
            // browser call after the request is marshalled back through BeginInvoke.
            Task.Factory.StartNew(() =>
            {
                // Declared outside the try so the catch block can still mark the message failed
                // once it has been created.
                MessageItem msg = null;
                try
                {
                    msg = new MessageItem();
                    msg.content = content;
                    msg.sessionid = session.sessionid;
                    msg.msgtype = 2;
                    msg.sender = Config.OperatorID.ToString();
                    msg.sendername = Config.OperatorName;
                    msg.contenttype = contenttype;
                    msg.state = 1;
                    // The ticks value is read from this session's cached messages before the new
                    // message is added to the cache.
                    msg.ticks = MessageCacheManager.GetMaxTicks<MessageItem>("sessionid=" + session.sessionid);
                    MessageCacheManager.AddCacheModel<MessageItem>(msg);

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("clientmsgid", msg.clientmsgid);
                    // Only contents and appdata are URL-encoded; the ids and numbers are sent as
                    // plain strings.
                    dic.Add("contents", HttpUtility.UrlEncode(msg.content));
                    dic.Add("contenttype", msg.contenttype.ToString());
                    dic.Add("appdata", HttpUtility.UrlEncode(appdata));
                    dic.Add("sessionid", msg.sessionid.ToString());
                    dic.Add("visitorid", session.visitorid.ToString());
                    dic.Add("accessway", session.accessway.ToString());

                    // sdate carries the current ticks, so each request URL differs from the last.
                    string url = WCClient.Code.Config.ServerURL + "Chat/Calls.ashx?Action=AddMessage&MsgId=" + Config.AccountID + "&sdate=" + DateTime.Now.Ticks;

                    var res = RequestCommon.HttpGetData(url, "utf-8", dic);
                    bool success = false;
                    JObject result = null;
                    string errmsg = string.Empty;

                    // An empty response leaves success false, so the message ends in state 2. A
                    // body that is not a JSON object fails on the indexer below and is handled by
                    // the catch.
                    if (string.Compare("", res) != 0)
                    {
                        result = JsonConvert.DeserializeObject(res) as JObject;
                        if (!CheckData.Check_Bool(result["error"]))
                        {
                            success = true;
                        }
                        else
                        {
                            errmsg = CheckData.Check_String(result["msg"]);
                            // Only these two exact server messages close the session; any other
                            // error only marks the message failed.
                            if (string.Compare("会话已结束", errmsg) == 0 || string.Compare("会话不存在", errmsg) == 0)
                            {
                                CloseSession(session.sessionid, errmsg);
                                this.BeginInvoke(new Action(() =>
                                {
                                    // The captured session variable is reassigned here, inside the
                                    // UI-thread callback, by looking it up again by visitor id.
                                    session = SessionCacheManager.GetCacheModel<SessionItem>("visitorid='" + EscapeSql(session.visitorid) + "'", "");
                                    this.Chromium.Browser
                                    .GetFrame("test")
                                    .ExecuteJavaScript("addMsg(" + JsonConvert.SerializeObject(session, Formatting.None) + ",\"\");");
                                }));
                            }
                        }
                    }

                    // If the form is gone, the method returns here and the cached message stays in
                    // state 1.
                    if (!this.IsHandleCreated || this.IsDisposed)
                        return;

                    this.BeginInvoke(new Action(() =>
                    {
                        Dictionary<string, object> values = new Dictionary<string, object>();
                        // Example: a response of {"error":false} gives sent true, so state 3; an
                        // empty response gives state 2.
                        bool sent = success;
                        if (!sent)
                        {
                            values.Add("state", 2);
                        }
                        else
                        {
                            values.Add("state", 3);
                        }
                        MessageCacheManager.UpdateCacheModel<MessageItem>(values, "msgid='" + EscapeSql(msg.msgid) + "'");
                    }));
                }
                catch (Exception ex)
                {
                    // Errors are logged and nothing is shown to the agent; the cached message, if
                    // any, is marked failed (state 2).
                    Code.Common.LogHelper.Log("send error:" + ex.ToString());
                    // The failure update is also skipped when the message was never created or the
                    // form has closed.
                    if (msg != null && this.IsHandleCreated && !this.IsDisposed)
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            Dictionary<string, object> values = new Dictionary<string, object>();
                            values.Add("state", 2);
                            MessageCacheManager.UpdateCacheModel<MessageItem>(values, "msgid='" + EscapeSql(msg.msgid) + "'");
                        }));
                    }
                }
            });
        }

        private static string EscapeSql(string value)
        {
            // Doubles each single quote, for example a'b becomes a''b, so the value stays inside
            // the quoted filter; null passes through unchanged.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
