/*
 * Reports per-message sync status between a local message cache, a server endpoint and the "layim"
 * frame of the main form's embedded Chromium browser. MessageNotifier writes a cache status from
 * its success flag and, on failure, also pushes status 3 to the page. RePushScope sends a GET
 * request carrying session, visitor and client message ids, derives a success flag from the
 * response, and queues a MessageAcknowledger on the form's UI thread. The acknowledger then either
 * resets the cached status to 0 or pushes status 2 to the page. State moves through public fields
 * that callers must fill before calling the methods.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Text;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Net.HtmlUI;
using WCClient.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Resources;

namespace WCClient.Forms
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Doubles each single quote so the value can sit inside the quoted SQL literals of the
        /// where clauses below; for example it's becomes it''s, giving msgid='it''s'. A null value
        /// returns null.
        /// </summary>
        static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Carries the message and the form that MessageNotifier reads through its parent field.
        /// </summary>
        private sealed class ForwardCalls
        {
            public MessageItem msg;
            public frmMain form;
        }

        private sealed class MessageNotifier
        {
            public ForwardCalls parent;
            public bool success;

            internal void NotifyMessageStatus()
            {
                // Success writes syn_status 4 to cached rows matching msgid, and failure writes 3.
                MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "syn_status", success ? 4 : 3 } }, "msgid='" + EscapeSqlValue(parent.msg.msgid) + "'");

                if (!success)
                {
                    JObject updateObj = new JObject();
                    updateObj.Add("clientmsgid", parent.msg.clientmsgid);
                    updateObj.Add("syn_status", 3);
                    string expandstatusJS = "layim_receiveoffmsg(" + JsonConvert.SerializeObject(updateObj, Formatting.None) + ");";
                    parent.form.Chromium.Browser.GetFrame("layim").ExecuteJavaScript(expandstatusJS);
                }
            }
        }

        private sealed class RePushScope
        {
            public SessionItem session;
            public string clientmsgid;
            public string visitorid;
            public frmMain form;
            public JObject data;

            internal void RequestSessionData()
            {
                try
                {
                    MessageAcknowledger acknowledger = new MessageAcknowledger();
                    acknowledger.scope = this;

                    Dictionary<string, string> paramDic = new Dictionary<string, string>();
                    paramDic.Add("sessionid", session.sessionid.ToString());
                    paramDic.Add("visitorid", visitorid);
                    paramDic.Add("clientmsgid", clientmsgid);
                    paramDic.Add("accessway", session.accessway.ToString());

                    // The current tick count is appended as the last path segment, so each call
                    // builds a distinct URL.
                    string commandUrl = WCClient.Code.Config.ServerURL + "account" + WCClient.Code.Config.AccountID + "/report/" + DateTime.Now.Ticks;
                    var resultStr = WCClient.Code.RequestCommon.HttpGetData(commandUrl, WCClient.Code.Config.Encoding, paramDic);
                    // Stays false unless the response is non-empty, is not the literal
                    // "unreadable", parses, and CheckData.Check_Bool of its success field returns
                    // false.
                    acknowledger.success = false;

                    string send_msg = "";
                    if (!string.IsNullOrEmpty(resultStr) && string.Compare("unreadable", resultStr) != 0)
                    {
                        var resultObj = JsonConvert.DeserializeObject(resultStr) as JObject;
                        if (!CheckData.Check_Bool(resultObj["success"]))
                        {
                            acknowledger.success = true;
                        }
                        else
                        {
                            send_msg = CheckData.Check_String(resultObj["msg"]);
                        }
                    }

                    // BeginInvoke needs a live window handle, so the acknowledgement is dropped
                    // when the form has no handle yet or is disposed.
                    if (!form.IsHandleCreated || form.IsDisposed) return;
                    form.BeginInvoke(new Action(acknowledger.AcknowledgeMessage));
                }
                catch (Exception exc)
                {
                    LogHelper.Log("上报消息状态发送失败：" + exc.ToString());
                }
            }
        }

        private sealed class MessageAcknowledger
        {
            public RePushScope scope;
            public bool success;

            internal void AcknowledgeMessage()
            {
                // Cached rows with this clientmsgid get syn_status 0, and the page is left
                // untouched.
                if (success)
                {
                    MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "syn_status", 0 } }, "clientmsgid='" + EscapeSqlValue(scope.clientmsgid) + "'");
                    return;
                }

                // The new status object replaces any earlier scope.data and is passed to
                // layim_receiveoffmsg with syn_status 2.
                scope.data = new JObject();
                scope.data.Add("clientmsgid", scope.clientmsgid);
                scope.data.Add("syn_status", 2);
                string expandstatusJS = "layim_receiveoffmsg(" + JsonConvert.SerializeObject(scope.data, Formatting.None) + ");";
                scope.form.Chromium.Browser.GetFrame("layim").ExecuteJavaScript(expandstatusJS);
            }
        }
    }
}
