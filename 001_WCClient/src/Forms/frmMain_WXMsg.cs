/*
 * Sends an operator message for a session on a background thread and reports the outcome on the UI
 * thread. The message is first cached locally with state 1, then posted to the server as
 * distributeWxMsg. ShowMessageResult receives the message and a success flag. If the server
 * rejects it because the session closed or timed out, HandleSessionState runs and the list frame
 * is refreshed with the session as re-read from the cache.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Chromium;
using Chromium.WebBrowser;

namespace WCClient.Forms
{
    public partial class frmMain
    {
        private void WXMsgCome(SessionItem session, string content, int contenttype, string appdata)
        {
            new Thread(() =>
            {
                try
                {
                    MessageItem msg = new MessageItem();
                    msg.content = content;
                    msg.sessionid = session.sessionid;
                    // msgtype 2 with the operator as sender marks this as an outgoing message.
                    msg.msgtype = 2;
                    msg.sender = Config.OperatorID.ToString();
                    msg.sendername = Config.OperatorName;
                    msg.contenttype = contenttype;
                    msg.state = 1;
                    // The send order comes from the largest ticks already cached for this
                    // session's rows.
                    msg.sendticks = MessageCacheManager.GetMaxTicks<MessageItem>("sessionid=" + session.sessionid);
                    // The message is cached before the request, so it stays in the local cache
                    // even if the request fails.
                    MessageCacheManager.AddCacheModel<MessageItem>(msg);

                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("clientmsgid", msg.clientmsgid);
                    dic.Add("content", FormatData.F_String(msg.content));
                    dic.Add("contenttype", msg.contenttype.ToString());
                    dic.Add("appdata", FormatData.F_String(appdata));
                    dic.Add("sessionid", msg.sessionid.ToString());
                    dic.Add("visitorid", session.visitorid.ToString());
                    dic.Add("accessway", session.accessway.ToString());
                    string url = WCClient.Code.Config.ServerURL + "jsp/webmanage.jsp?" + "method=" + WCClient.Code.Config.AccountID + "&time=" + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(url, "distributeWxMsg", dic);
                    bool success = false;
                    if (string.Compare("null", result) != 0)
                    {
                        JObject tag = JsonConvert.DeserializeObject(result) as JObject;
                        if (CheckData.Check_Bool(tag["error"]) == false)
                        {
                            success = true;
                        }
                        else
                        {
                            string state = CheckData.Check_String(tag["msg"]);
                            // Only these two error texts change session state; any other error
                            // just leaves success false.
                            if (string.Compare("session_closed", state) == 0 || string.Compare("session_timeout", state) == 0)
                            {
                                HandleSessionState(session.sessionid, state);
                                this.BeginInvoke(new Action(() =>
                                {
                                    // The session variable is replaced by the cached copy found by
                                    // visitorid, so the list frame shows the state written by
                                    // HandleSessionState.
                                    session = SessionCacheManager.GetCacheModel<SessionItem>("visitorid='" + session.visitorid + "'", "");
                                    this.Chromium.Browser.GetFrame("listframe").ExecuteJavaScript("updateSession(" + JsonConvert.SerializeObject(session, Formatting.None) + ")");
                                }));
                            }
                        }
                    }

                    // Skips reporting when the form has no handle or is disposed, since
                    // BeginInvoke would need a live handle.
                    if (!this.IsHandleCreated || this.IsDisposed) return;
                    this.BeginInvoke(new Action(() => ShowMessageResult(msg, success)));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("微官网消息错误：" + ex.ToString());
                }
            }) { IsBackground = true }.Start();
        }
    }
}
