/*
 * Drives the main window's closing, showing and hiding, the context menu that sets operator
 * status, and the path for outgoing messages. A close request ends the application, logs out, or
 * hides the window, depending on the shutdown flag and the close-to-exit setting. Status changes
 * and logout push their work onto background delegates, and the menu reads Config.LoginStatus to
 * enable every status item except the current one. Outgoing data goes Send, then SaveMessage, then
 * DispatchMessage: the session is found in the session cache by remote ID, a MessageItem is built
 * and cached, and ProcessTranslation runs asynchronously.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using WCClient.Client.Helper;
using WCClient.Code.WebSocketService;
using WCClient.Code.Models;
using WCClient.Code;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {

        #region 窗体事件
        /// <summary>
        /// 关闭时
        /// </summary>
        void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // When SysShutDown is true the double negation makes the first branch run, so a system
            // shutdown always exits the application instead of being cancelled.
            bool notShutDown = !this.SysShutDown;
            if (!notShutDown)
            {
                Application.Exit();
                return;
            }
            // With close-to-exit off, closing logs out and cancels the close, so the window stays
            // open.
            if (!Config.UserSetting.CloseDotExit)
            {
                this.Logout();
                e.Cancel = true;
                return;
            }
            // With close-to-exit on, a visible window is hidden and the close is cancelled; if the
            // window is already hidden, the close goes ahead.
            if (this.Visible)
            {
                this.Visible = false;
                this.SetActive(false);
                e.Cancel = true;
            }
        }
        void HandleFormClosed(object sender, FormClosedEventArgs e)
        {

        }
        /// <summary>
        /// 鼠标按下时，非右键则显示窗口
        /// </summary>
        void HandleMouseDown(object sender, MouseEventArgs e)
        {
            // Only a right click is ignored, so the context menu can open; any other button shows
            // the window.
            bool RightClickFlag = e.Button == MouseButtons.Right;
            if (RightClickFlag)
                return;
            // Passing false means the window is only shown, never hidden, even if it is already
            // visible.
            this.ToggleVisibility(false);
        }
        #endregion

        public void Logout()
        {
            // Login state is cleared on the calling thread before the server update is queued, so
            // the update runs after the state is already cleared.
            this.ClearLoginState();
            // BeginInvoke runs RequestServerUpdate on a background thread, and no EndInvoke is
            // called.
            new Action(this.RequestServerUpdate).BeginInvoke(null, null);
        }
        public void Exit()
        {
            try
            {
                Application.Exit();
            }
            catch (Exception ex)
            {
                HtmlHelper.AlertDebug(ex.ToString());
            }
        }
        /// <summary>
        /// 更改状态
        /// </summary>
        public void ChangeStatus(EnumOperatorStatus status)
        {
            // Both the config value and the JS call run on a background thread, so
            // Config.LoginStatus, which the context menu reads, can lag briefly behind the click.
            new Action(() =>
            {
                Config.LoginStatus = (int)status;
                HtmlHelper.CallJS_SetLoginStatus((int)status);
            }).BeginInvoke(null, null);
        }
        void HandleFormLoad(object sender, EventArgs e)
        {
            try
            {
                this.ToggleVisibility(false);
                this.Text = "";
            }
            catch (Exception ex)
            {
                HtmlHelper.AlertDebug(ex.ToString());
            }
        }

        /// <summary>
        /// 注销确认
        /// </summary>
        public void ConfirmLogout()
        {
            // While a confirm box is held, a second request brings it to the front instead of
            // opening another.
            if (this.m_fbox != null)
            {
                this.m_fbox.Activate();
                return;
            }
            this.m_fbox = new frmConfirmBox((string)Localization.ConfirmCaption,
                (string)Localization.ConfirmLogout, 200, 560);
            // ShowDialog blocks until the box closes, and m_fbox is reset on both outcomes so the
            // next request builds a fresh box.
            if (this.m_fbox.ShowDialog(this) == DialogResult.OK)
            {
                this.m_fbox = null;
                this.Logout();
            }
            else
            {
                // The held box is cleared once the dialog closes.
                this.m_fbox = null;
            }
        }

        #region 工具栏菜单
        /// <summary>
        /// 上线
        /// </summary>
        void SetOnline(object sender, EventArgs e)
        {
            this.ChangeStatus(EnumOperatorStatus.online);
        }
        /// <summary>
        /// 留言
        /// </summary>
        void SetLeave(object sender, EventArgs e)
        {
            this.ChangeStatus(EnumOperatorStatus.leave);
        }
        /// <summary>
        /// 繁忙
        /// </summary>
        void SetBusy(object sender, EventArgs e)
        {
            this.ChangeStatus(EnumOperatorStatus.busy);
        }
        /// <summary>
        /// 离开
        /// </summary>
        void SetHidden(object sender, EventArgs e)
        {
            this.ChangeStatus(EnumOperatorStatus.hide);
        }
        #endregion
        void ShowMainWindow(object sender, EventArgs e)
        {
            this.ToggleVisibility(true);
        }
        void HandleContextMenuOpening(object sender, CancelEventArgs e)
        {
            // The Open item's caption flips between hide and show to match the window's current
            // visibility.
            this.OptionMenuStripItem_Open.Text = this.Visible ? (string)Localization.HideWindow : (string)Localization.ShowWindow;
            EnumOperatorStatus status = (EnumOperatorStatus)Config.LoginStatus;
            // Each status item is disabled only when it matches the current status; for example,
            // while busy, only the Busy item is greyed out.
            this.OptionMenuStripItem_Online.Enabled = status != EnumOperatorStatus.online;
            this.OptionMenuStripItem_Busy.Enabled = status != EnumOperatorStatus.busy;
            this.OptionMenuStripItem_Leave.Enabled = status != EnumOperatorStatus.leave;
            this.OptionMenuStripItem_Hide.Enabled = status != EnumOperatorStatus.hide;
        }

        /// <summary>
        /// 显示
        /// </summary>
        /// <param name="toggle">为 true 时窗口已显示则隐藏</param>
        void ToggleVisibility(bool toggle = false)
        {
            try
            {
                // When toggling, a visible window is hidden and none of the restore steps below
                // run.
                if (toggle && this.Visible)
                {
                    this.Visible = false;
                    return;
                }
                if (!this.Visible)
                    this.Visible = true;
                // The window state is restored from m_windowState before Show and Activate, so the
                // window comes back in that state.
                this.WindowState = this.m_windowState;
                this.Show();
                this.Activate();
                this.SetActive(true);
                this.BringToFront();
            }
            catch (Exception ex)
            {
                HtmlHelper.AlertDebug(ex.ToString());
            }
        }

        /// <summary>
        /// 更新会话缓存
        /// </summary>
        void UpdateSessionCache(long sessionID, string action)
        {
            Dictionary<string, object> values = null;
            // For an add action, a session found through SynchCommonData is added to the cache. If
            // none is found, the existing cache entry keyed by FlagOfSessionID plus the ID has its
            // unread count set to 0.
            if (string.Compare(SessionActionAdd, action) == 0)
            {
                DummySessionItem session = SynchCommonData.GetSession(sessionID, "");
                if (session == null)
                {
                    values = new Dictionary<string, object>();
                    values.Add(FieldUnread, 0);
                    SessionCacheManager.UpdateCacheModel<SessionItem>(values, FlagOfSessionID + sessionID);
                    return;
                }
                SessionCacheManager.AddCacheModel<DummySessionItem>(session);
                return;
            }
            // Any action other than add or read leaves the cache unchanged.
            if (string.Compare(SessionActionRead, action) != 0)
                return;
            values = new Dictionary<string, object>();
            values.Add(FieldUnread, 0);
            SessionCacheManager.UpdateCacheModel<SessionItem>(values, FlagOfSessionID + sessionID);
        }

        /// <summary>
        /// 发送数据
        /// </summary>
        /// <param name="data"></param>
        public void Send(JObject data)
        {
            try
            {
                // A null payload is dropped without error.
                if (data == null) return;
                string openID = Types.ToString(data["from_user_name"]);//发送方
                string remoteID = Types.ToString(data["to_user_name"]);//发送方2
                // cmd defaults to 2 and msgid to 0 when the payload lacks cmd or nci_id; the cmd
                // value becomes the message Type.
                int cmd = 2;
                if (data["cmd"] != null)
                    cmd = Types.ToInt(data["cmd"]);
                int msgid = data["nci_id"] != null ? Types.ToInt(data["nci_id"]) : 0;
                string content = Types.ToString(data["content"]);
                // The cache key wraps the remote ID between FlagOfOpenID and FlagOfOpenIDEnd.
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>
                    (FlagOfOpenID + remoteID + FlagOfOpenIDEnd, "");
                if (session == null)
                {
                    // With no cached session, a tip naming the remote ID is written into the page
                    // element and nothing is saved.
                    this.Browser.Document.GetElementById(TipElementID).InnerText = TipPrefix + remoteID + TipSuffix;
                    return;
                }
                this.SaveMessage(content, openID, session, cmd, msgid);
            }
            catch (Exception ex)
            {
                HtmlHelper.AlertDebug(ex.ToString());
            }
        }

        /// <summary>
        /// 构建信息并缓存
        /// </summary>
        void SaveMessage(string content, string openID, SessionItem session, int type, int msgid = 0)
        {
            try
            {
                MessageItem item = new MessageItem();
                item.Content = content;
                item.SessionID = session.ID;
                item.Type = type;
                item.MessageId = msgid;
                // The sender fields come from the logged-in operator in Config, while AccountID
                // and OwnerID both take the payload's from_user_name.
                item.From = Config.OperatorID.ToString();
                item.NickName = Config.OperatorName;
                item.IsClient = 1;
                item.AccountID = item.OwnerID = openID;
                item.Sender = session.OpenID;
                // Ticks is set to the value GetMaxTicks returns for this session's cached
                // messages, and it is read before the new item is added.
                item.Ticks = MessageCacheManager.GetMaxTicks<MessageItem>(FlagOfSessionID + session.ID);
                MessageCacheManager.AddCacheModel<MessageItem>(item);
                this.DispatchMessage(session, item, false);
            }
            catch (Exception ex)
            {
                HtmlHelper.AlertDebug(ex.ToString());
            }
        }

        void DispatchMessage(SessionItem session, MessageItem msg, bool flush = false)
        {
            // Translation processing is queued on a background delegate, so SaveMessage returns
            // before it runs.
            new Action(() => this.ProcessTranslation(session, msg)).BeginInvoke(null, null);
        }
    }
}
