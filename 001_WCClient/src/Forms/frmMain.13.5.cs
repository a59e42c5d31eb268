/*
 * Sends operator messages from the main form to the server's push endpoint, then reflects the
 * outcome in the local message cache and the embedded browser frames. SendMessage first caches a
 * new MessageItem with state 1 and posts its fields. Back on the form's thread, it sets the state
 * to 0 or 2, refreshes the message view and stamps the session's last-message tick.
 * SendCustomMessage posts caller-supplied fields for an existing client message id. It then either
 * updates the cached state or calls updateMessageState in the message frame. Both do their request
 * work inside async and pass UI work back through BeginInvoke, skipping it once the form's handle
 * is gone or disposed.
 */
using System;
using System.Windows.Forms;
using System.Drawing.Imaging;
using System.Media;
using System.Data.SQLite;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using WCClient.Resources;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms.ConfigForms;
using JaltaZo.Forms.CannedReplies;
using JaltaZo.Forms.ScheduleForm;
using JaltaZo.Forms.Addressbook;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        public void SendCustomMessage(SessionItem session, string visitorid, JObject data, string clientmsgid)
        {
            try
            {
                async(() =>
                {
                    Dictionary<string, string> dic = null;
                    string url = null, result = null;
                    JObject data1 = null;
                    string resdata = null;

                    try
                    {
                        bool success;
                        dic = new Dictionary<string, string>();
                        dic.Add("sessionid", session.sessionid + "");
                        dic.Add("visitorid", visitorid);
                        dic.Add("clientmsgid", clientmsgid);
                        dic.Add("accessway", session.accessway + "");
                        // The four fixed fields go in first, and any property of data with the
                        // same name overwrites them, so a data key "sessionid" replaces the
                        // session's own id; every value is turned into a string by Check_String.
                        foreach (JProperty item in data.Properties())
                            dic[item.Name] = item.Value.Check_String();
                        // Config values are read at call time, and appending DateTime.Now.Ticks
                        // gives each request URL its own _ value.
                        url = Config.ServerURL + "/push/sendmessage?accountid=" + Config.AccountID + "&&_=" + DateTime.Now.Ticks;
                        result = RequestCommon.HttpGetData(url, Config.ServerToken, dic);
                        success = false;
                        data1 = null;
                        resdata = string.Empty;

                        // An empty reply or the literal text "null" skips parsing, leaving data1
                        // null and success false.
                        if (!string.IsNullOrEmpty(result) && string.Compare("null", result) != 0)
                        {
                            data1 = JsonConvert.DeserializeObject(result) as JObject;
                            if (!data1["success"].Check_Bool())
                                success = true;
                            else
                                resdata = data1["data"].Check_String();
                        }

                        // BeginInvoke needs a created window handle, so a closed form returns here
                        // instead of throwing into the catch below.
                        if (!this.IsHandleCreated || this.IsDisposed)
                            return;
                        this.BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                // Single quotes are doubled so the id stays one SQL literal: a'b
                                // becomes clientmsgid='a''b'. A null id becomes an empty literal.
                                MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "state", 0 } }, "clientmsgid='" + (clientmsgid ?? "").Replace("'", "''") + "'");
                            }
                            else
                            {
                                // This reassigns the captured data parameter with a new object
                                // holding only the id and state 2. That object is serialized and
                                // passed to updateMessageState in the frame named messageframe.
                                data = new JObject();
                                data.Add("clientmsgid", clientmsgid);
                                data.Add("state", 2);
                                this.Chromium.Browser.GetFrame("messageframe").ExecuteJavaScript("updateMessageState(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("executeJavaScript： 获取web端自定义消息 " + ex.ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                // This outer catch only sees failures raised before or while handing the work to
                // async.
                LogHelper.Log("executeJavaScript： 获取web端自定义消息 " + ex.ToString());
            }
        }

        public void SendMessage(SessionItem session, JObject messagedata)
        {
            try
            {
                // These fields are read on the calling thread, so a malformed messagedata fails
                // here and reaches the outer catch, which shows and logs it.
                var content = messagedata["content"].Check_String();
                var contenttype = messagedata["contenttype"].Check_Int();
                var appdata = messagedata["appdata"].Check_String();

                async(() =>
                {
                    Dictionary<string, string> dic = null;
                    string url = null, result = null;
                    JObject data = null;
                    string resdata = null;

                    try
                    {
                        bool success;
                        // The message is cached with state 1 before the request, so it exists
                        // locally while the send is pending. msg.clientmsgid is not assigned here;
                        // whatever value the model holds after AddCacheModel is sent and later
                        // used as the key for the state update.
                        MessageItem msg = new MessageItem();
                        msg.content = content;
                        msg.sessionid = session.sessionid;
                        msg.msgtype = 2;
                        msg.sender = Config.OperatorID.ToString();
                        msg.sendername = Config.OperatorName;
                        msg.contenttype = contenttype;
                        msg.state = 1;
                        // messagetick takes whatever GetMaxTicks returns for this session's cached
                        // messages.
                        msg.messagetick = MessageCacheManager.GetMaxTicks<MessageItem>("sessionid=" + session.sessionid);
                        MessageCacheManager.AddCacheModel<MessageItem>(msg);

                        dic = new Dictionary<string, string>();
                        dic.Add("clientmsgid", msg.clientmsgid);
                        dic.Add("content", msg.content);
                        dic.Add("contenttype", msg.contenttype + "");
                        dic.Add("appdata", appdata);
                        dic.Add("sessionid", msg.sessionid + "");
                        dic.Add("visitorid", session.visitorid + "");
                        dic.Add("accessway", session.accessway + "");
                        url = Config.ServerURL + "/push/sendmessage?accountid=" + Config.AccountID + "&&_=" + DateTime.Now.Ticks;
                        result = RequestCommon.HttpGetData(url, Config.ServerToken, dic);
                        success = false;
                        data = null;
                        resdata = string.Empty;

                        if (!string.IsNullOrEmpty(result) && string.Compare("null", result) != 0)
                        {
                            data = JsonConvert.DeserializeObject(result) as JObject;
                            if (!data["success"].Check_Bool())
                            {
                                success = true;
                            }
                            else
                            {
                                resdata = data["data"].Check_String();
                                // Only the exact texts "session closed" and "session not found"
                                // trigger HandleSessionError and the session refresh.
                                if (string.Compare("session closed", resdata) == 0 || string.Compare("session not found", resdata) == 0)
                                {
                                    this.HandleSessionError(session.sessionid, resdata);
                                    // The session is re-read by its escaped visitorid; if nothing
                                    // is found, the old item is kept. Both BeginInvoke calls queue
                                    // on the form's thread in order, so this refresh runs before
                                    // the state block below. That block then stamps the refreshed
                                    // session.
                                    this.BeginInvoke(new Action(() =>
                                    {
                                        var refreshed = SessionCacheManager.GetCacheModel<SessionItem>("visitorid='" + (session.visitorid + "").Replace("'", "''") + "'", "");
                                        if (refreshed != null)
                                            session = refreshed;
                                        this.Chromium.Browser.GetFrame("sessionframe").ExecuteJavaScript("updateSessionItem(" + JsonConvert.SerializeObject(session, Formatting.None) + ")");
                                    }));
                                }
                            }
                        }

                        if (!this.IsHandleCreated || this.IsDisposed)
                            return;
                        this.BeginInvoke(new Action(() =>
                        {
                            // The state ends as 0 when success was set, otherwise 2. It is written
                            // to the cache by clientmsgid and pushed to the page through
                            // UpdateMessageItem.
                            msg.state = success ? 0 : 2;
                            MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "state", msg.state } }, "clientmsgid='" + (msg.clientmsgid ?? "").Replace("'", "''") + "'");
                            jsHelper.UpdateMessageItem(msg);
                            // One DateTime.Now tick goes both to the in-memory session and to
                            // cached SessionItem rows whose trackid matches and whose channel
                            // column is 'default'. The column names come from SQLiteColunmConst.
                            DateTime dateTime = DateTime.Now;
                            session.lastmessagetick = dateTime.Ticks;
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { SQLiteColunmConst.lastmessagetick, dateTime.Ticks } }, string.Format("{0}='{1}' and {2}='default'", SQLiteColunmConst.trackid, (session.trackid + "").Replace("'", "''"), SQLiteColunmConst.channel));
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("executeJavaScript： 发送消息异常" + ex.ToString());
                    }
                });
            }
            catch (Exception ex)
            {
                // Only this outer catch shows the error to the user through ShowTock; failures
                // inside the async body are just logged.
                jsHelper.ShowTock(ex.ToString());
                LogHelper.Log("executeJavaScript： 发送消息异常" + ex.ToString());
            }
        }
    }
}
