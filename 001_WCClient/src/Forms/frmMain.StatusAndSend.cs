/*
 * Handles the main window's load, logout confirmation and operator status menu, plus the chat
 * actions raised from the embedded web page. Send, RePushMsg, AcceptChat and TransferChat each
 * look up the visitor's cached session by a key built around the visitor id. When no session is
 * found, they run a script in a named frame of the Chromium page, passing the id through
 * EscapeScriptString. Otherwise they hand the work to a state object whose Run is started with
 * BeginInvoke, so the caller returns at once. Send stores each message in the message cache before
 * dispatching it, so RePushMsg can later find it by client message id and choose from its msgstate
 * how to retry.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// Resets the status menu to closed and shows a startup notice; an exception here is logged
        /// rather than escaping the load event.
        /// </summary>
        private void OnFormLoad(object sender, System.EventArgs e)
        {
            try
            {
                SetStatusMenuOpen(false);
                ShowNotice(LookupStringById(24002));
            }
            catch (Exception ex)
            {
                WriteLog(string.Format(LookupStringById(24052), ex.ToString()));
            }
        }

        /// <summary>
        /// At most one confirmation dialog is open at a time: while confirmBox is set, a second
        /// call only brings that window forward.
        /// </summary>
        public void ConfirmLogout()
        {
            if (this.confirmBox != null)
            {
                ActivateWindow(this.confirmBox);
                return;
            }

            /*确认注销*/this.confirmBox = new frmConfirmBox(WCClient.Code.R.L_CONFIRM_LOGOUT, WCClient.Code.R.L_CONFIRM_LOGOUT_TITLE, 200, 560);

            // ShowDialog blocks until the user answers. On cancel the field is cleared so the next
            // call builds a fresh dialog; on OK, Logout runs.
            bool confirm = this.confirmBox.ShowDialog(this) == System.Windows.Forms.DialogResult.OK;
            if (!confirm)
            {
                this.confirmBox = null;
                return;
            }

            Logout();
        }

        /*设置状态-在线*/
        private void SetStatusOnline(object sender, System.EventArgs e)
        {
            // Each of these four handlers only forwards a fixed status value to ChangeStatus.
            ChangeStatus(WCClient.Code.EnumOperatorStatus.online);
        }

        /*设置状态-离开*/
        private void SetStatusLeave(object sender, System.EventArgs e)
        {
            ChangeStatus(WCClient.Code.EnumOperatorStatus.leave);
        }

        /*设置状态-忙碌*/
        private void SetStatusBusy(object sender, System.EventArgs e)
        {
            ChangeStatus(WCClient.Code.EnumOperatorStatus.busy);
        }

        /*设置状态-隐身*/
        private void SetStatusHide(object sender, System.EventArgs e)
        {
            ChangeStatus(WCClient.Code.EnumOperatorStatus.hide);
        }

        private void OnStatusMenuOpened(object sender, System.EventArgs e)
        {
            // Runs after the menu is shown, whereas OnStatusMenuOpening runs before it, so the
            // captions and enabled states are already set when this flag flips.
            SetStatusMenuOpen(true);
        }

        /*菜单打开事件*/
        private void OnStatusMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The reload caption follows the account's online state. Config.LoginStatus is cast to
            // the status enum, and each item is disabled only when it matches the current status:
            // with status busy, busyMenuItem is disabled and the other three stay enabled.
            this.reloadItem.Text = IsAccountOnline() ? GetOnlineMenuTitle() : GetOfflineMenuTitle();
            WCClient.Code.EnumOperatorStatus status = (WCClient.Code.EnumOperatorStatus)WCClient.Code.Config.LoginStatus;
            this.aboutMenuItem.Enabled = status != WCClient.Code.EnumOperatorStatus.online;
            this.busyMenuItem.Enabled = status != WCClient.Code.EnumOperatorStatus.busy;
            this.aboutItem.Enabled = status != WCClient.Code.EnumOperatorStatus.leave;
            this.debugItem.Enabled = status != WCClient.Code.EnumOperatorStatus.hide;
        }

        private void CacheSessionItem(long sessionId, string type)
        {
            // A session whose type matches string 24106 is cached as a dummy item when
            // CreateDummySession yields one. In every other case, the cached SessionItem keyed by
            // the formatted session id gets the value under key 10974 set to 0.
            Dictionary<string, object> values = null;

            if (string.Compare(LookupStringById(24106), type) == 0)
            {
                // A null result passes through the cast and falls back to the update below; a
                // non-null object of another type makes the cast throw.
                WCClient.Code.Models.DummySessionItem item = (WCClient.Code.Models.DummySessionItem)CreateDummySession(sessionId);
                if (item != null)
                {
                    WCClient.Code.SessionCacheManager.AddSessionCacheModel<WCClient.Code.Models.DummySessionItem>(item);
                    return;
                }

                values = new Dictionary<string, object>();
                values.Add(LookupStringById(10974), 0);
                WCClient.Code.SessionCacheManager.UpdateCacheModel<WCClient.Code.Models.SessionItem>(values, string.Format(LookupStringById(23434), sessionId) ?? "");
                return;
            }

            values = new Dictionary<string, object>();
            values.Add(LookupStringById(10974), 0);
            WCClient.Code.SessionCacheManager.UpdateCacheModel<WCClient.Code.Models.SessionItem>(values, string.Format(LookupStringById(23434), sessionId) ?? "");
        }

        /*发送消息*/
        public void Send(Newtonsoft.Json.Linq.JObject data)
        {
            // Content type defaults to 2 and app data to 0 when their keys are absent from the
            // JSON.
            string clientmsgid = null;
            string visitorid = null;
            int contenttype = 0, appdata = 0;
            string content;
            WCClient.Code.Models.SessionItem session;

            try
            {
                // A null payload is ignored without logging.
                if (data == null)
                {
                    return;
                }

                clientmsgid = (string)data[LookupStringById(24134)];
                visitorid = (string)data[LookupStringById(7552)];
                // Casting a missing key to int throws, so a payload without this field ends in the
                // log at the catch below and nothing is stored.
                int sourceType = (int)data[LookupStringById(24160)];
                contenttype = 2;
                if (data[LookupStringById(24186)] != null)
                {
                    contenttype = (int)data[LookupStringById(24186)];
                }
                appdata = data[LookupStringById(24204)] == null ? 0 : (int)data[LookupStringById(24204)];
                // The content is decoded and then re-encoded before it is stored, so the cache
                // holds the re-encoded form.
                content = EncodeContent(DecodeContent((string)data[LookupStringById(24230)]));

                // The key is prefix, visitor id and suffix concatenated. With no session, the page
                // frame is notified and the message is neither cached nor pushed.
                session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(string.Concat(LookupStringById(7592), visitorid, LookupStringById(382)), "");
                if (session == null)
                {
                    RunScript(FindFrame(GetMainFrame(GetChromiumBrowser(this)), LookupStringById(18300)), string.Concat(LookupStringById(24248), EscapeScriptString(visitorid), LookupStringById(500)));
                    return;
                }

                this.StoreMessage(content, clientmsgid, session, contenttype, appdata);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format(LookupStringById(24306), ex.ToString()));
            }
        }

        private static string EscapeScriptString(string value)
        {
            // A null value returns null, which string.Concat treats as empty.
            if (value == null)
            {
                return null;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder(value.Length);
            foreach (char c in value)
            {
                if (char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.')
                {
                    builder.Append(c);
                }
                else
                {
                    builder.AppendFormat("\\u{0:x4}", (int)c);
                }
            }
            return builder.ToString();
        }

        /*保存聊天记录*/
        private void StoreMessage(string content, string clientmsgid, WCClient.Code.Models.SessionItem session, int contenttype, int appdata = 0)
        {
            // Builds the outgoing MessageItem with msgstate 1 and msgid equal to clientmsgid,
            // caches it, then dispatches it. A null session throws at session.sessionid and is
            // only logged.
            try
            {
                WCClient.Code.Models.MessageItem message = new WCClient.Code.Models.MessageItem();
                message.content = content;
                message.sessionid = session.sessionid;
                message.contenttype = contenttype;
                message.appdata = appdata.ToString();
                message.operatorid = WCClient.Code.Config.OperatorID.ToString();
                message.operatorname = WCClient.Code.Config.OperatorName;
                message.msgstate = 1;
                message.clientmsgid = clientmsgid;
                message.msgid = clientmsgid;
                // Ticks come from GetMaxTicks for this session's formatted key, so the new item is
                // stamped relative to what the cache already holds for that session.
                message.ticks = WCClient.Code.MessageCacheManager.GetMaxTicks<WCClient.Code.Models.MessageItem>(string.Format(LookupStringById(23434), session.sessionid));

                // Adding to the cache before dispatching lets RePushMsg find the message by
                // clientmsgid even if the push fails.
                WCClient.Code.MessageCacheManager.AddCacheModel<WCClient.Code.Models.MessageItem>(message);
                DispatchMessage(session, message, false);
            }
            catch (Exception ex)
            {
                WriteLog(string.Format(LookupStringById(24336), ex.ToString()));
            }
        }

        private void DispatchMessage(WCClient.Code.Models.SessionItem session, WCClient.Code.Models.MessageItem message, bool resend = false)
        {
            // Copies owner, message and session into a PushContext2 and runs its Run through the
            // delegate's BeginInvoke, so the push leaves the calling thread; EndInvoke is never
            // called.
            frmMain.PushContext2 context = new frmMain.PushContext2();
            context.owner = this;
            context.msg = message;
            context.session = session;
            new System.Action(context.Run).BeginInvoke(null, null);
        }

        /*重推消息*/
        public void RePushMsg(Newtonsoft.Json.Linq.JObject data)
        {
            // Requires both the cached message, keyed by clientmsgid, and the visitor's session. A
            // missing message returns silently, while a missing session notifies the page frame.
            frmMain.RepushState state = new frmMain.RepushState();
            state.owner = this;
            state.data = data;
            if (state.data == null)
            {
                return;
            }

            state.visitorid = (string)state.data[LookupStringById(7552)];
            state.clientmsgid = (string)state.data[LookupStringById(24134)];

            WCClient.Code.Models.MessageItem message = WCClient.Code.MessageCacheManager.GetCacheModel<WCClient.Code.Models.MessageItem>(string.Concat(LookupStringById(23342), state.clientmsgid, LookupStringById(382)), "");
            if (message == null)
            {
                return;
            }

            state.session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(string.Concat(LookupStringById(7592), state.visitorid, LookupStringById(382)), "");
            if (state.session == null)
            {
                RunScript(FindFrame(GetMainFrame(GetChromiumBrowser(this)), LookupStringById(18300)), string.Concat(LookupStringById(21260), EscapeScriptString(state.visitorid), LookupStringById(7358)));
                return;
            }

            // msgstate 2 retries through RepushState.Run in the background, and msgstate 3 goes
            // back through DispatchMessage. Any other state, such as the 1 set by StoreMessage,
            // does nothing.
            if (message.msgstate == 2)
            {
                new System.Action(state.Run).BeginInvoke(null, null);
                return;
            }

            if (message.msgstate == 3)
            {
                DispatchMessage(state.session, message, true);
            }
        }

        public void SendMaterialMsg(string content, int contenttype, WCClient.Code.Models.SessionItem session, string appdata)
        {
            // No session lookup happens here: the caller passes the session, and a null one
            // reaches MaterialMsgState.Run unchanged.
            frmMain.MaterialMsgState state = new frmMain.MaterialMsgState();
            state.owner = this;
            state.content = content;
            state.session = session;
            state.contenttype = contenttype;
            state.appdata = appdata;
            new System.Action(state.Run).BeginInvoke(null, null);
        }

        public void AcceptChat(string visitorid)
        {
            frmMain.AcceptChatState state = new frmMain.AcceptChatState();
            state.owner = this;
            state.visitorid = visitorid;
            // Same session lookup and frame notification as Send, but with the script pieces 21260
            // and 7358.
            state.session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(string.Concat(LookupStringById(7592), state.visitorid, LookupStringById(382)), "");
            if (state.session == null)
            {
                RunScript(FindFrame(GetMainFrame(GetChromiumBrowser(this)), LookupStringById(18300)), string.Concat(LookupStringById(21260), EscapeScriptString(state.visitorid), LookupStringById(7358)));
                return;
            }

            new System.Action(state.Run).BeginInvoke(null, null);
        }

        /*转接会话*/
        public void TransferChat(string visitorid, long targetoperatorid, string remark)
        {
            frmMain.TransferChatState state = new frmMain.TransferChatState();
            state.owner = this;
            state.targetoperatorid = targetoperatorid;
            state.remark = remark;
            // The session check comes before the target check, so an unknown visitor notifies the
            // page even when targetoperatorid is 0.
            state.session = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(string.Concat(LookupStringById(7592), visitorid, LookupStringById(382)), "");
            if (state.session == null)
            {
                RunScript(FindFrame(GetMainFrame(GetChromiumBrowser(this)), LookupStringById(18300)), string.Concat(LookupStringById(21260), EscapeScriptString(visitorid), LookupStringById(7358)));
                return;
            }

            // A zero target ends the call with no transfer and no notice to the page.
            if (state.targetoperatorid == 0)
            {
                return;
            }

            new System.Action(state.Run).BeginInvoke(null, null);
        }
    }
}
