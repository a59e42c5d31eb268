/*
 * Handles the main window's close and tray behaviour, operator status changes, and outgoing chat
 * messages for a browser-hosted UI. How the window closes depends on a shutdown flag and a user
 * setting: it logs out, hides, or lets the close proceed. Tray menu items restore or toggle the
 * window through ShowIm. Messages arrive from the page as JSON and are matched to a cached session
 * by visitor id. They are stored in the message cache and then handed to SendToServer on a
 * background delegate; when no session matches, the page is told by running a script whose
 * argument ToScriptArgument encodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using DS2;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Globalization;
using WCClient.Code.Apiss;
using WCClient.Controls;
using System.Web;
using Microsoft.Win32;
using WCClient.ALVILIA;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 窗体出现关闭事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Outside a system shutdown there are three outcomes. With CloseDotExit off, the close
            // is cancelled and the operator is logged out. With it on and the window visible, the
            // window is hidden and the close is cancelled. With it on and the window already
            // hidden, the close goes ahead.
            if (!SysShutDown)
            {
                if (!WCClient.Code.Config.UserSetting.CloseDotExit)
                {
                    Logout();
                    e.Cancel = true;
                }
                else if (Visible)
                {
                    Visible = false;
                    // Records that the window is now hidden, the counterpart of
                    // UpdateWindowState(true) in ShowIm.
                    UpdateWindowState(false);
                    e.Cancel = true;
                }
            }
            else
            {
                // During a system shutdown the close is not cancelled, and Application.Exit ends
                // the message loop for all forms.
                Application.Exit();
            }
        }

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
        }

        private void frmMain_MouseUp(object sender, MouseEventArgs e)
        {
            // Right clicks are ignored here; any other button brings the window back.
            if (e.Button != MouseButtons.Right)
            {
                ShowIm(false);
            }
        }



        /// <summary>
        /// 显示界面
        /// </summary>
        /// <param name="needRestore"></param>
        private void ShowIm(bool needRestore = false)
        {
            try
            {
                // With needRestore set, this acts as a toggle: a visible window is hidden and the
                // method returns. The tray hide/show item passes true, so one click hides and the
                // next shows.
                if (needRestore && Visible)
                {
                    Visible = false;
                    return;
                }
                if (!Visible)
                    Visible = true;
                // Reapplies the state saved in lastWindowState instead of forcing Normal.
                WindowState = lastWindowState;
                Show();
                BringToFront();
                UpdateWindowState(true);
                Activate();
            }
            catch (Exception ex)
            {
                Log.AddLog("ShowIm:" + ex.ToString());
            }
        }




        public void Logout()
        {
            // ClearCache runs on the caller's thread and finishes before the background DoLogout
            // starts.
            ClearCache();
            // BeginInvoke queues DoLogout on a thread-pool thread with no EndInvoke, so the caller
            // neither waits for it nor sees its exceptions.
            new Action(DoLogout).BeginInvoke(null, null);
        }


        /// <summary>
        /// 退出
        /// </summary>
        public void Exit()
        {
            try
            {
                Application.Exit();
            }
            catch (Exception ex)
            {
                Log.AddLog("Exit:" + ex.ToString());
            }
        }

        /// <summary>
        /// 改变状态
        /// </summary>
        /// <param name="status"></param>
        public void ChangeStatus(EnumOperatorStatus status)
        {
            // Runs UpdateStatus off the calling thread in the same fire-and-forget way, so
            // ChangeStatus returns at once.
            new Action(() =>
            {
                UpdateStatus(status);
            }).BeginInvoke(null, null);
        }




        /// <summary>
        /// 关于
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void 关于ToolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                ShowIm(false);
                ExecuteJavascript("ABOUT_SCRIPT");
            }
            catch (Exception ex)
            {
                Log.AddLog("关于:" + ex.ToString());
            }
        }



        /// <summary>
        /// 在线状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblOnlineStatus_Click(object sender, EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.online);
        }

        /// <summary>
        /// 离开状态
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblLeaveStatus_Click(object sender, EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.leave);
        }

        /// <summary>
        /// 忙碌
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblBusyStatus_Click(object sender, EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.busy);
        }

        /// <summary>
        /// 隐身
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lblHideStatus_Click(object sender, EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.hide);
        }


        private void 关闭所关闭所有ToolStripButton_Click(object sender, EventArgs e)
        {
            ShowIm(true);
        }

        private void cmsTray_Opening(object sender, CancelEventArgs e)
        {
            // The caption follows the toggle in ShowIm(true): a visible window offers Hide and a
            // hidden one offers Show.
            关闭所关闭所有ToolStripButton.Text = Visible ? Properties.Resources.HideWindow : Properties.Resources.ShowWindow;
            // The status that is currently active is disabled; for example, while busy, only
            // online, leave and hide can be clicked.
            EnumOperatorStatus status = (EnumOperatorStatus)WCClient.Code.Config.LoginStatus;
            lblOnlineStatus.Enabled = status != EnumOperatorStatus.online;
            lblBusyStatus.Enabled = status != EnumOperatorStatus.busy;
            lblLeaveStatus.Enabled = status != EnumOperatorStatus.leave;
            lblHideStatus.Enabled = status != EnumOperatorStatus.hide;
        }

        private void UpdateSessionState(long sessionId, string action)
        {
            Dictionary<string, object> fields = null;
            // For ACTION_1 the session is fetched again: if it is missing, the cached row's state
            // field is zeroed, otherwise the fetched session is added to the cache. ACTION_2
            // always zeroes the state, and any other action changes nothing.
            if (string.Compare("ACTION_1", action) == 0)
            {
                DummySessionItem session = SynchCommonData.GetSession(sessionId, "");
                if (session == null)
                {
                    fields = new Dictionary<string, object>();
                    fields.Add("STATE_FIELD", 0);
                    SessionCacheManager.UpdateCacheModel<SessionItem>(fields, string.Format("SESSION_FILTER:{0}", sessionId) ?? "");
                }
                else
                {
                    SessionCacheManager.AddCacheModel<DummySessionItem>(session);
                }
            }
            else if (string.Compare("ACTION_2", action) == 0)
            {
                fields = new Dictionary<string, object>();
                fields.Add("STATE_FIELD", 0);
                SessionCacheManager.UpdateCacheModel<SessionItem>(fields, string.Format("SESSION_FILTER:{0}", sessionId) ?? "");
            }
        }

        public void Send(JObject data)
        {
            try
            {
                if (data == null)
                    return;
                // A missing key casts to a null string rather than throwing.
                string clientmsgid = (string)data["CLIENT_MSG_ID_KEY"];
                string visitorid = (string)data["VISITOR_ID_KEY"];
                // msgtype defaults to 2 and contenttype to 0 when their keys are absent.
                int msgtype = 2;
                if (data["MSG_TYPE_KEY"] != null)
                    msgtype = (int)data["MSG_TYPE_KEY"];
                int contenttype = data["CONTENT_TYPE_KEY"] == null ? 0 : (int)data["CONTENT_TYPE_KEY"];
                // The content is URL-decoded first and HTML-decoded second, so "%26lt%3Bb%26gt%3B"
                // becomes "&lt;b&gt;" and then "<b>".
                string content = HttpUtility.HtmlDecode(HttpUtility.UrlDecode((string)data["CONTENT_KEY"]));
                // The session is looked up with a filter built as prefix + visitorid + "_END".
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("VISITOR_FILTER:" + visitorid + "_END", "");
                if (session == null)
                {
                    // When no session is cached, the page is notified and the message is neither
                    // cached nor sent.
                    Chromium.Browser.GetFrame("FRAME_NAME").ExecuteJavascript("SESSION_MISSING_SCRIPT(" + ToScriptArgument(visitorid) + ")");
                    return;
                }
                SendMessage(content, clientmsgid, session, msgtype, contenttype);
            }
            catch (Exception ex)
            {
                Log.AddLog("Send:" + ex.ToString());
            }
        }

        /// <summary>
        /// A null value gives an empty string, so the script is called with no argument. A string
        /// of digits only (NumberStyles.None allows no sign or spaces) that fits in a long is
        /// passed unquoted, so "12345" becomes 12345. Anything else is JSON-quoted and escaped, for
        /// example abc becomes "abc", and a 20-digit id overflows long and is quoted as well.
        /// </summary>
        private static string ToScriptArgument(string value)
        {
            if (value == null)
                return string.Empty;
            long number;
            if (long.TryParse(value, NumberStyles.None, CultureInfo.InvariantCulture, out number))
                return value;
            return JsonConvert.SerializeObject(value);
        }

        private void SendMessage(string content, string clientmsgid, SessionItem session, int msgtype, int contenttype = 0)
        {
            try
            {
                // msgid starts out equal to clientmsgid.
                MessageItem msg = new MessageItem();
                msg.content = content;
                msg.sessionid = session.sessionid;
                msg.msgtype = msgtype;
                msg.contenttype = contenttype;
                msg.senderid = WCClient.Code.Config.OperatorID.ToString();
                msg.sendername = WCClient.Code.Config.OperatorName;
                // New messages start with status 1; RePushMsg acts only on statuses 2 and 3.
                msg.status = 1;
                msg.clientmsgid = clientmsgid;
                msg.msgid = clientmsgid;
                msg.visitorid = session.visitorid;
                // ticks is taken from the largest ticks value already cached for this session's
                // messages.
                msg.ticks = MessageCacheManager.GetMaxTicks<MessageItem>(string.Format("SESSION_FILTER:{0}", session.sessionid));
                MessageCacheManager.AddCacheModel<MessageItem>(msg);
                // The message is cached before the push, so even if the server send fails,
                // RePushMsg can still find it by clientmsgid.
                PushMessage(session, msg, false);
            }
            catch (Exception ex)
            {
                Log.AddLog("SendMessage:" + ex.ToString());
            }
        }

        private void PushMessage(SessionItem session, MessageItem msg, bool isRepush = false)
        {
            new Action(() =>
            {
                SendToServer(session, msg);
            }).BeginInvoke(null, null);
        }

        public void RePushMsg(JObject data)
        {
            if (data == null)
                return;
            string visitorid = (string)data["VISITOR_ID_KEY"];
            string clientmsgid = (string)data["CLIENT_MSG_ID_KEY"];
            // A retry is possible only if the message is still in the cache; otherwise nothing
            // happens.
            MessageItem msg = MessageCacheManager.GetCacheModel<MessageItem>("MESSAGE_FILTER:" + clientmsgid + "_END", "");
            if (msg == null)
                return;
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("VISITOR_FILTER:" + visitorid + "_END", "");
            if (session == null)
            {
                Chromium.Browser.GetFrame("FRAME_NAME").ExecuteJavascript("REPUSH_SESSION_MISSING_SCRIPT(" + ToScriptArgument(visitorid) + ")");
                return;
            }
            // Status 2 resends on a background thread using the original JSON. Status 3 pushes the
            // cached item again. Any other status, including 1, is left alone.
            if (msg.status == 2)
            {
                new Action(() =>
                {
                    ResendMessage(data, visitorid, clientmsgid, session);
                }).BeginInvoke(null, null);
                return;
            }
            if (msg.status == 3)
            {
                PushMessage(session, msg, true);
            }
        }
    }
}
