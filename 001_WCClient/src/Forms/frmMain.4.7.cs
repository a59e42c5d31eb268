/*
 * Handles the main window's show, hide, logout and exit actions, the operator status display, and
 * the local caching and sending of chat messages. Send reads a JSON payload, finds the cached
 * session by visitor id, and hands off to SaveMessageToCacheModule, which stores an outgoing
 * MessageItem and updates the session's last message. RePushMsg finds a cached message by client
 * message id and then resends it or refreshes the session, depending on its content type.
 * SendMaterialMsg builds a dispatch record on a background delegate and pushes it to the server,
 * falling back to a worker pool. UI changes from other threads go through Invoke.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using ChromeUI;
using WCClient.Resources;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 窗体事件

        /// <summary>
        /// With toggle set and the window visible, the window is only hidden. Otherwise it is made
        /// visible, given the state held in lastWindowState and brought to the front. Errors are
        /// logged, not rethrown.
        /// </summary>
        private void ShowMainWindow(bool toggle = false)
        {
            try
            {
                // The head image click passes true, so each click flips the window between hidden
                // and shown.
                if (toggle && Visible)
                {
                    Visible = false;
                    return;
                }
                if (!Visible)
                {
                    Visible = true;
                }
                WindowState = lastWindowState;
                Show();
                Activate();
                ActivateWindow(true);
                BringToFront();
            }
            catch (Exception ex)
            {
                CommonLog.ErrorLog("ShowMainWindow", ex.ToString());
            }
        }

        public void Logout()
        {
            // Stop runs first on the calling thread, and Close is then marshalled to the UI
            // thread, so Logout can be called from a worker thread.
            this.Stop();
            this.Invoke(new Action(this.Close));
        }

        public void Exit()
        {
            try
            {
                Application.Exit();
            }
            catch (Exception ex)
            {
                CommonLog.ErrorLog("Exit", ex.ToString());
            }
        }

        public void ChangeStatus(EnumOperatorStatus status)
        {
            // The outer Invoke moves the label update to the form's thread, and the inner one does
            // the same for recolor. The color name is "ColorLogin" plus the enum name, so busy
            // looks up "ColorLoginbusy". A name Color.FromName does not know yields a color whose
            // ARGB values are all zero.
            this.Invoke((MethodInvoker)delegate
            {
                recolor.Invoke((MethodInvoker)delegate
                {
                    recolor.DotsColor = pictureboxCircle.BackColor = picturebox.BackColor = Color.FromName("ColorLogin" + status.ToString());
                    recolor.Invalidate();
                });
                txtLoginStatus.Text = status.ToString();

            });
        }
        private void ptbCloseForm_Paint(object sender, EventArgs e)
        {
            try
            {
            }
            catch (Exception ex)
            {
                CommonLog.ErrorLog("ptbCloseForm_Paint", ex.ToString());
            }
        }
        public void ConfirmLogout()
        {
            // frmConfirm works as a guard: while a dialog exists, a second call only activates it
            // instead of opening another one.
            if (frmConfirm != null)
            {
                frmConfirm.Activate();
                return;
            }
            frmConfirm = new frmConfirmBox(Resource.alert_quit_noticeTitle, Resource.alert_quit_content, 200, 560);
            DialogResult result = frmConfirm.ShowDialog(this);
            // After OK the form logs out and returns with frmConfirm still set. Any other result
            // clears frmConfirm, so a later call builds a new dialog.
            if (result == DialogResult.OK)
            {
                Logout();
                return;
            }
            frmConfirm = null;
        }

        private void item_l_online_Click(object sender, EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.online);
        }

        private void item_l_leave_Click(object sender, EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.leave);
        }

        private void item_l_busy_Click(object sender, EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.busy);
        }

        private void item_l_hide_Click(object sender, EventArgs e)
        {
            ChangeStatus(EnumOperatorStatus.hide);
        }

        private void pictureBoxHeadImg_Click(object sender, EventArgs e)
        {
            ShowMainWindow(true);
        }

        private void frmMain_FormClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Sets the display item's text from the current visibility, and hides the status item
            // that matches Config.LoginStatus. For example, when the status is busy only
            // item_l_busy is hidden, so the menu offers the other statuses.
            item_l_display.Text = Visible ? Resource.txtHideWindow : Resource.txtShowWindow;
            EnumOperatorStatus status = (EnumOperatorStatus)Config.LoginStatus;
            item_l_online.Visible = !(status == EnumOperatorStatus.online);
            item_l_leave.Visible = !(status == EnumOperatorStatus.leave);
            item_l_busy.Visible = !(status == EnumOperatorStatus.busy);
            item_l_hide.Visible = !(status == EnumOperatorStatus.hide);
        }
        #endregion

        /// <summary>
        /// A username of "0" first looks for a session through SynchCommonData. If it finds one, it
        /// caches it as a DummySessionItem and stops; otherwise it resets ver to 0 on the cached
        /// SessionItem for that vid. A username of "1" only resets ver, and any other value does
        /// nothing.
        /// </summary>
        private void SendDummyMsg(long session, string username)
        {
            Dictionary<string, object> objV = null;
            if (String.Compare("0", username) == 0)
            {
                var dummy = SynchCommonData.GetSession(session);
                if (dummy != null)
                {
                    SessionCacheManager.AddCacheModel<DummySessionItem>(dummy);
                    return;
                }
                objV = new Dictionary<string, object>();
                objV.Add("ver", 0);
                SessionCacheManager.UpdateCacheModel<SessionItem>(objV, "vid=" + SqliteParameter.ParameterString(session));
            }
            else if (String.Compare("1", username) == 0)
            {
                objV = new Dictionary<string, object>();
                objV.Add("ver", 0);
                SessionCacheManager.UpdateCacheModel<SessionItem>(objV, "vid=" + SqliteParameter.ParameterString(session));
            }
        }

        public void Send(JObject data)
        {
            try
            {
                if (data == null)
                {
                    return;
                }

                string username=(string)data["username"];
                string vid = (string)data["visitorid"];
                string newMsgID = (string)data["newmsgid"];
                // A missing type defaults to 2 and a missing option to 0. So {"type":3} gives type
                // 3, and a payload without it gives 2.
                int type = data["type"] != null ? (int)data["type"] : 2;
                int option = data["option"] != null ? (int)data["option"] : 0;
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("vid="+SqliteParameter.ParameterString(vid));
                // A visitor with no cached session is dropped silently, and no message is stored.
                if (session == null)
                {
                    return;
                }
                // The argument order matters: type becomes the message CONTENTTYPE and option
                // becomes SOURCE.
                SaveMessageToCacheModule(newMsgID, username, session, type, option);
            }
            catch (Exception ex)
            {
                CommonLog.ErrorLog("send", ex.ToString());
            }
        }


        /// <summary>
        /// 本地缓存消息，包括客服发送的消息和客户发送的消息
        /// </summary>
        private void SaveMessageToCacheModule(string newMsgID, string username, SessionItem session, int sourccombo, int source = 0)
        {
            try
            {
                MessageItem msg = new MessageItem();
                msg.SESSION_ID = session.SESSION_ID;
                msg.VID = session.VID;
                // The tick value comes from GetMaxTicks, limited to rows with this session's
                // visitor id.
                msg.MSGTICKS = MessageCacheManager.GetMaxTicks<MessageItem>("vid=" + SqliteParameter.ParameterString(session.VID));
                // Direction 1 marks the record as written from this side, with the operator's id
                // and name filled in from Config.
                msg.DIRECTION = 1;
                msg.OP_NAME = Config.OperatorName;
                msg.WC_NAME = username;
                msg.OP_ID = Config.OperatorID.ToString();
                msg.MSGID = newMsgID;
                msg.SOURCE = source;
                msg.CONTENTTYPE = sourccombo;//mmsgcontenttype
                MessageCacheManager.AddCacheModel<MessageItem>(msg);
                // Passes false where RePushMsg passes true, after the record has been added to the
                // message cache.
                UpdateSessionLastMsg(session, msg, false);
            }
            catch (Exception ex)
            {
                CommonLog.ErrorLog("SaveMessageToCacheModule", ex.ToString());
            }
        }
        public void RePushMsg(JObject data)
        {
            if (data == null)
                return;
            var visitorid = (string)data["visitorid"];
            var clientmsgid = (string)data["clientmsgid"];
            // Both lookups must succeed, or the call returns without doing anything.
            var msg = MessageCacheManager.GetCacheModel<MessageItem>("msgid="+SqliteParameter.ParameterString(clientmsgid));
            if (msg == null)
                return;
            SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("vid="+SqliteParameter.ParameterString(visitorid));
            if (session == null)
                return;
            // Content type 2 is resent through SendToWebClient on an asynchronous delegate, so the
            // caller does not wait for it. Type 3 only refreshes the session's last message, and
            // every other type is ignored.
            if (msg.CONTENTTYPE == 2)
            {
                new Action(delegate
                {
                    SendToWebClient(session, msg);
                }).BeginInvoke(null, null);
                return;
            }
            if (msg.CONTENTTYPE != 3)
                return;
            UpdateSessionLastMsg(session, msg, true);
        }
        public void SendMaterialMsg(string content,int contenttype, SessionItem session, string appdata)
        {
            // All the work runs on an asynchronous delegate, so the method returns at once.
            // Exceptions are logged inside the delegate, because nothing observes its completion.
            new Action(delegate
            {
                try
                {
                    MessageItem msg = new MessageItem();
                    msg.SESSION_ID = session.SESSION_ID;
                    // Unlike SaveMessageToCacheModule, the tick value here is filtered by
                    // CACHE_SOURCE_FROM_CLIENT and not by visitor. The message id comes from
                    // ImageHelper.GenerateFileName.
                    msg.MSGTICKS = MessageCacheManager.GetMaxTicks<MessageItem>(CommonConst.CACHE_SOURCE_FROM_CLIENT);
                    msg.MSGID = ImageHelper.GenerateFileName();
                    msg.OP_ID = Config.OperatorID.ToString();
                    msg.WC_NAME = Config.OperatorName;
                    msg.SOURCE = CommonConst.MSG_SOURCE_0;
                    msg.CONTENTTYPE = contenttype;
                    msg.MATERIALCONTENT = content;
                    msg.APPDATA = appdata;
                    //入队列
                    DispatchMsgRecord dispatchMsg = new DispatchMsgRecord();
                    // The record starts with lastpubtime 0 and status 0. It carries a JSON copy of
                    // the message marked MSG_STATUS_WAIT_SEND.
                    dispatchMsg.lastpubtime = 0;
                    dispatchMsg.operatorid = Config.OperatorID;
                    dispatchMsg.status = 0;
                    JObject jOb = new JObject();
                    jOb.Add("msgid", msg.MSGID);
                    jOb.Add("operatorid", Config.OperatorID.ToString());
                    jOb.Add("ticks", msg.MSGTICKS);
                    jOb.Add("source", msg.SOURCE);
                    jOb.Add("contenttype", msg.CONTENTTYPE);
                    jOb.Add("materialcontent", msg.MATERIALCONTENT);
                    jOb.Add("appdata", msg.APPDATA);
                    jOb.Add("sessionid", msg.SESSION_ID);
                    jOb.Add("msgstatus", CommonConst.MSG_STATUS_WAIT_SEND);
                    dispatchMsg.msgobj = jOb;
                    var rsp = RestServiceApi.PushMessageToServer(dispatchMsg);
                    // Only a null response is acted on, by queuing the same record with
                    // DispatcherWorkerPool. A non-null response is not inspected, and msg itself
                    // is never added to the message cache here.
                    if (rsp == null)
                    {
                        DispatcherWorkerPool.PushMessage2WTK(dispatchMsg);
                    }
                }
                catch (Exception ex)
                {
                    CommonLog.ErrorLog("SendMaterialMsg", ex.ToString());
                }
            }).BeginInvoke(null, null);
        }
    }
}
