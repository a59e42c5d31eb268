/*
 * Sends new chat messages and resends existing ones for a session on background tasks, posting
 * each to the server gateway and passing the outcome back to the UI thread. SendMessage first
 * stores the message in the local message cache and then posts it. ResendMessage posts an already
 * stored message again, identified by its clientmsgid. Both count an empty reply, a reply that is
 * exactly "null", or a reply whose error field is true as failure. UI work goes through
 * BeginInvoke, and exceptions on the worker task are logged rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Properties = Chromium.Remote.Properties;
using System.Data.SQLite;
using System.Web;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.Models;
using WCClient.Code;
using WCClient.Code.Databases;
using WCClient.Code.Common;
using WCClient.Code.Enums;
using WCClient.Code.DataHelper;
using NPOI.XWPF.UserModel;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using WCClient.Code.Response;
using Net.HtmlUI;
using ICSharpCode.SharpZipLib.Checksum;
using ICSharpCode.SharpZipLib.Zip;
using WCClient.Code.Task;
using System.Management;
using System.Net.NetworkInformation;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {

        public void ResendMessage(SessionItem session, string visitorid, string clientmsgid)
        {
            // Declared outside the task but only filled in on the failure path, inside the
            // UI-thread callback.
            JObject data = null;
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    Dictionary<string, string> param = new Dictionary<string, string>();
                    param.Add("access_token", session.sessionid.ToString());
                    param.Add("visitorid", visitorid);
                    param.Add("clientmsgid", clientmsgid);
                    param.Add("session_accessway", session.accessway.ToString());
                    // The timestamp query value is the current tick count, so the URL changes with
                    // every call.
                    string strUrl = Config.ServerURL + "/api/gateway/download?id=" + Config.AccountID + "&timestamp=" + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(strUrl, "application/json", param);

                    bool success = false;
                    // A reply that is empty or the literal text "null" leaves success false; any
                    // other reply is parsed as a JSON object.
                    if (!string.IsNullOrEmpty(result) && string.Compare("null", result) != 0)
                    {
                        JObject obj = JsonConvert.DeserializeObject(result) as JObject;
                        // Success only when the error field reads false through Check_Bool.
                        if (!CheckData.Check_Bool(obj["error"]))
                        {
                            success = true;
                        }
                    }

                    // BeginInvoke needs a window handle, so the result is dropped once the form
                    // has no handle or is disposed.
                    if (!this.IsHandleCreated || this.IsDisposed)
                    {
                        return;
                    }
                    this.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            // On success the cached row gets send_status 0. The filter doubles
                            // single quotes, so an id a'b becomes 'a''b', and a null id matches
                            // the empty string.
                            MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "send_status", 0 } }, "clientmsgid = '" + (clientmsgid ?? string.Empty).Replace("'", "''") + "'");
                            return;
                        }
                        // On failure the cache is left unchanged; only the page is told, with
                        // send_status 2.
                        data = new JObject();
                        data.Add("clientmsgid", clientmsgid);
                        data.Add("send_status", 2);
                        string str = Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None);
                        var frame = this.Chromium.Browser.GetFrame("view=message");
                        // JsonConvert.ToString with a single-quote delimiter turns the JSON text
                        // into an escaped JavaScript string literal for setMessageStatus in the
                        // "view=message" frame.
                        frame.ExecuteJavaScript("setMessageStatus(" + JsonConvert.ToString(str, '\'') + ");");
                    }));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("ResendMessage ERROR:" + ex.ToString());
                }
            });
        }

        public void SendMessage(SessionItem session, string content, int contenttype, JObject appdata)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                try
                {
                    MessageItem msg = new MessageItem();
                    msg.content = content;
                    msg.sessionid = session.sessionid;
                    msg.type = 2;
                    msg.senderid = Config.OperatorID.ToString();
                    msg.sendername = Config.OperatorName;
                    msg.contenttype = contenttype;
                    // New messages start at send_status 1; ResendMessage writes 0 on success and
                    // reports 2 on failure.
                    msg.send_status = 1;
                    // createtime comes from the cache's GetMaxTicks over this session's rows
                    // rather than from the clock.
                    msg.createtime = MessageCacheManager.GetMaxTicks<MessageItem>("sessionid = " + session.sessionid);
                    // The message is cached before the request, so it stays stored locally even if
                    // posting fails.
                    MessageCacheManager.AddCacheModel<MessageItem>(msg);

                    Dictionary<string, string> param = new Dictionary<string, string>();
                    // This is the same clientmsgid that ResendMessage later uses to find and
                    // update the cached row.
                    param.Add("clientmsgid", msg.clientmsgid);
                    param.Add("content", CheckData.Check_String(msg.content));
                    param.Add("content_type", msg.contenttype.ToString());
                    param.Add("appdata", CheckData.Check_String(appdata));
                    param.Add("access_token", msg.sessionid.ToString());
                    param.Add("visitorid", session.visitorid.ToString());
                    param.Add("session_accessway", session.accessway.ToString());
                    string strUrl = Config.ServerURL + "/api/gateway/download?id=" + Config.AccountID + "&timestamp=" + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(strUrl, "application/json", param);

                    bool success = false;
                    string message = string.Empty;
                    if (!string.IsNullOrEmpty(result) && string.Compare("null", result) != 0)
                    {
                        JObject obj = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(obj["error"]))
                        {
                            success = true;
                        }
                        else
                        {
                            // On failure the server's messages text is kept; only session_closed
                            // and session_expired trigger a session refresh.
                            message = CheckData.Check_String(obj["messages"]);
                            if (string.Compare("session_closed", message) == 0 || string.Compare("session_expired", message) == 0)
                            {
                                // The session state is updated on this worker thread before the
                                // page is refreshed on the UI thread.
                                this.UpdateSessionState(session.sessionid, message);
                                this.BeginInvoke(new Action(() =>
                                {
                                    // Reassigns the captured session variable with the row
                                    // reloaded by visitorid, so the page's updateSession call
                                    // receives the updated state.
                                    session = SessionCacheManager.GetCacheModel<SessionItem>("visitorid = '" + ("" + session.visitorid).Replace("'", "''") + "'", "");
                                    string str = Newtonsoft.Json.JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None);
                                    var frame = this.Chromium.Browser.GetFrame("view=session");
                                    frame.ExecuteJavaScript("updateSession(" + JsonConvert.ToString(str, '\'') + ");");
                                }));
                            }
                        }
                    }

                    if (!this.IsHandleCreated || this.IsDisposed)
                    {
                        return;
                    }
                    // The success flag and the cached msg are handed to UpdateMessageStatus on the
                    // UI thread.
                    this.BeginInvoke(new Action(() => { this.UpdateMessageStatus(msg, success); }));
                }
                catch (Exception ex)
                {
                    // Failures anywhere on the worker, including request or parse errors, end here
                    // and are only logged.
                    LogHelper.Log("SendMessage ERROR:" + ex.ToString());
                }
            });
        }

    }

}
