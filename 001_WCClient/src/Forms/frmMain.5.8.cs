/*
 * Turns lists of new chats, messages, waiting items and visitors into alerts for the user: a tray
 * balloon summary, a sound for each kind, popping or flashing the window, and marking the tray
 * icon. The window helpers check whether this form, its MDI children or one of two named companion
 * forms already has focus before forcing the form to the front. Two handlers write server status
 * messages into the session and message caches, then use Control.BeginInvoke to run the follow-up
 * UI work on the form's thread. Unread refresh and full data sync are started with delegate
 * BeginInvoke, so they run on thread-pool threads and the caller does not wait.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Balloon text is built in a fixed order: chat, message, wait, visitor. After each kind is
        /// added, RemoveItemsFromLists is called with that list and the lists after it. Every later
        /// count, including the sound, pop and flash checks, is read after those calls, so any
        /// change they make to the lists affects those steps.
        /// </summary>
        private void ShowRemindNotifications(List<string> chatList, List<string> msgList, List<string> visitorList, List<string> waitList)
        {
            try
            {
                // When all four lists are empty nothing happens. A null list throws here, and the
                // catch below logs it.
                bool flag = chatList.Count == 0 && msgList.Count == 0 && visitorList.Count == 0 && waitList.Count == 0;
                if (!flag)
                {
                    StringBuilder sb = new StringBuilder();
                    // A balloon entry needs both the Remind and the Tip setting to equal 1. Any
                    // other stored value counts as off.
                    bool flag2 = Config.UserSetting.NewChatRemind == 1 && chatList.Count > 0 && Config.UserSetting.NewChatTip == 1;
                    if (flag2)
                    {
                        // The count is put into the label's format string and the not-read label
                        // is appended. With three chats, {0} becomes 3. Entries for later kinds
                        // are joined straight on, with no separator.
                        sb.Append(String.Format(AccountService.LabelProvider.ChatTips(), chatList.Count) + HtmlResources.LAB_NOT_READ);
                        this.RemoveItemsFromLists(chatList, msgList, waitList, visitorList);
                    }
                    bool flag3 = Config.UserSetting.NewMsgRemind == 1 && msgList.Count > 0 && Config.UserSetting.NewMsgTip == 1;
                    if (flag3)
                    {
                        sb.Append(String.Format(AccountService.LabelProvider.MessageTips(), msgList.Count) + HtmlResources.LAB_NOT_READ);
                        this.RemoveItemsFromLists(msgList, waitList, visitorList, null);
                    }
                    bool flag4 = Config.UserSetting.NewWaitRemind == 1 && waitList.Count > 0 && Config.UserSetting.NewWaitTip == 1;
                    if (flag4)
                    {
                        sb.Append(String.Format(AccountService.LabelProvider.WaitTips(), waitList.Count) + HtmlResources.LAB_NOT_READ);
                        this.RemoveItemsFromLists(waitList, visitorList, null, null);
                    }
                    bool flag5 = Config.UserSetting.NewVisitorRemind == 1 && visitorList.Count > 0 && Config.UserSetting.NewVisitorTip == 1;
                    if (flag5)
                    {
                        sb.Append(String.Format(AccountService.LabelProvider.VisitorTips(), visitorList.Count) + HtmlResources.LAB_NOT_READ);
                    }
                    bool flag6 = sb.Length > 0;
                    if (flag6)
                    {
                        // The balloon is shown only if at least one kind added text, and the call
                        // is given a 1000 ms timeout.
                        this.notifyIcon1.ShowBalloonTip(1000, PublicA.AppTitle, sb.ToString(), ToolTipIcon.Info);
                    }
                    string file = String.Empty;
                    // Sound, pop and flash for each kind depend on Remind alone, so a kind whose
                    // Tip is off can still play a sound. Pop takes precedence over flash, and
                    // flash happens only when Tip is on.
                    bool flag7 = Config.UserSetting.NewChatRemind == 1 && chatList.Count > 0;
                    if (flag7)
                    {
                        bool flag8 = Config.UserSetting.NewChatSound == 1;
                        if (flag8)
                        {
                            file = Config.GetSoundFile(RemindKind.NewChat);
                            // If the configured sound file does not exist, that kind plays nothing
                            // and no error is raised.
                            bool flag9 = File.Exists(file);
                            if (flag9)
                            {
                                SoundPlayer.PlaySoundFile(file);
                            }
                        }
                        bool flag10 = Config.UserSetting.NewChatPop == 1;
                        if (flag10)
                        {
                            // When several kinds have pop enabled, ActivateExistingWindow can run
                            // more than once in one call. Later calls return early once the form
                            // is visible, focused and TopMost.
                            this.ActivateExistingWindow();
                        }
                        else
                        {
                            bool flag11 = Config.UserSetting.NewChatTip == 1;
                            if (flag11)
                            {
                                WinAPI.FlashWindow(base.Handle, true);
                            }
                        }
                    }
                    bool flag12 = Config.UserSetting.NewMsgRemind == 1 && msgList.Count > 0;
                    if (flag12)
                    {
                        bool flag13 = Config.UserSetting.NewMsgSound == 1;
                        if (flag13)
                        {
                            file = Config.GetSoundFile(RemindKind.NewMsg);
                            bool flag14 = File.Exists(file);
                            if (flag14)
                            {
                                SoundPlayer.PlaySoundFile(file);
                            }
                        }
                        bool flag15 = Config.UserSetting.NewMsgPop == 1;
                        if (flag15)
                        {
                            this.ActivateExistingWindow();
                        }
                        else
                        {
                            bool flag16 = Config.UserSetting.NewMsgTip == 1;
                            if (flag16)
                            {
                                WinAPI.FlashWindow(base.Handle, true);
                            }
                        }
                    }
                    bool flag17 = Config.UserSetting.NewWaitRemind == 1 && waitList.Count > 0;
                    if (flag17)
                    {
                        bool flag18 = Config.UserSetting.NewWaitSound == 1;
                        if (flag18)
                        {
                            file = Config.GetSoundFile(RemindKind.NewWait);
                            bool flag19 = File.Exists(file);
                            if (flag19)
                            {
                                SoundPlayer.PlaySoundFile(file);
                            }
                        }
                        bool flag20 = Config.UserSetting.NewWaitPop == 1;
                        if (flag20)
                        {
                            this.ActivateExistingWindow();
                        }
                        else
                        {
                            bool flag21 = Config.UserSetting.NewWaitTip == 1;
                            if (flag21)
                            {
                                WinAPI.FlashWindow(base.Handle, true);
                            }
                        }
                    }
                    bool flag22 = Config.UserSetting.NewVisitorRemind == 1 && visitorList.Count > 0;
                    if (flag22)
                    {
                        bool flag23 = Config.UserSetting.NewVisitorSound == 1;
                        if (flag23)
                        {
                            file = Config.GetSoundFile(RemindKind.NewVisitor);
                            bool flag24 = File.Exists(file);
                            if (flag24)
                            {
                                SoundPlayer.PlaySoundFile(file);
                            }
                        }
                        bool flag25 = Config.UserSetting.NewVisitorPop == 1;
                        if (flag25)
                        {
                            this.ActivateExistingWindow();
                        }
                        else
                        {
                            bool flag26 = Config.UserSetting.NewVisitorTip == 1;
                            if (flag26)
                            {
                                WinAPI.FlashWindow(base.Handle, true);
                            }
                        }
                    }
                    // Visitors alone never mark the tray icon and never cause the final flash. The
                    // tray Tag is set to 1 only while IsActive reports the form as inactive.
                    bool flag27 = (chatList.Count > 0 || msgList.Count > 0 || waitList.Count > 0) && !this.IsActive();
                    if (flag27)
                    {
                        this.notifyIcon1.Tag = 1;
                    }
                    // The final flash ignores the Tip settings and depends only on the form being
                    // visible.
                    bool flag28 = base.Visible && (chatList.Count > 0 || msgList.Count > 0 || waitList.Count > 0);
                    if (flag28)
                    {
                        WinAPI.FlashWindow(base.Handle, true);
                    }
                }
            }
            catch (Exception exception)
            {
                // Any exception is logged and swallowed, so the steps after the failing one are
                // skipped for this batch.
                LogHelper.Log(HtmlResources.LAB_NOTIFY_ERROR + exception.ToString());
            }
        }
        /// <summary>
        /// Handles messages only and follows the same rules as the message branch above. It differs
        /// in one way: the tray Tag is set to 1 whenever NewMsgRemind is on and the list is not
        /// empty, with no IsActive check.
        /// </summary>
        private void NotifyNewMessages(List<string> msgList)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                bool flag = Config.UserSetting.NewMsgRemind == 1 && msgList.Count > 0 && Config.UserSetting.NewMsgTip == 1;
                if (flag)
                {
                    sb.Append(String.Format(AccountService.LabelProvider.MessageTips(), msgList.Count) + HtmlResources.LAB_NOT_READ);
                }
                bool flag2 = sb.Length > 0;
                if (flag2)
                {
                    this.notifyIcon1.ShowBalloonTip(1000, PublicA.AppTitle, sb.ToString(), ToolTipIcon.Info);
                }
                string file = String.Empty;
                bool flag3 = Config.UserSetting.NewMsgRemind == 1 && msgList.Count > 0;
                if (flag3)
                {
                    bool flag4 = Config.UserSetting.NewMsgSound == 1;
                    if (flag4)
                    {
                        file = Config.GetSoundFile(RemindKind.NewMsg);
                        bool flag5 = File.Exists(file);
                        if (flag5)
                        {
                            SoundPlayer.PlaySoundFile(file);
                        }
                    }
                    bool flag6 = Config.UserSetting.NewMsgPop == 1;
                    if (flag6)
                    {
                        this.ActivateExistingWindow();
                    }
                    else
                    {
                        bool flag7 = Config.UserSetting.NewMsgTip == 1;
                        if (flag7)
                        {
                            WinAPI.FlashWindow(base.Handle, true);
                        }
                    }
                    // Once this point is reached, the window flashes again below if it is visible,
                    // whatever the Tip setting.
                    this.notifyIcon1.Tag = 1;
                    bool visible = base.Visible;
                    if (visible)
                    {
                        WinAPI.FlashWindow(base.Handle, true);
                    }
                }
            }
            catch (Exception exception)
            {
                LogHelper.Log(HtmlResources.LAB_NOTIFY_ERROR + exception.ToString());
            }
        }
        /// <summary>
        /// RefreshUnreadNotices runs on a thread-pool thread and this method returns at once. The
        /// try block covers only the setting check and starting the call, so errors inside
        /// RefreshUnreadNotices are not caught here.
        /// </summary>
        private void UpdateUnreadTip()
        {
            try
            {
                bool flag = Config.UserSetting.UnreadMsgTip == 1;
                if (flag)
                {
                    new Action(this.RefreshUnreadNotices).BeginInvoke(null, null);
                }
            }
            catch (Exception exception)
            {
                LogHelper.Log(HtmlResources.LAB_NOTIFY_ERROR + exception.ToString());
            }
        }
        /// <summary>
        /// Finds the first open form whose Name matches either companion form name. Returns true
        /// only if that form's handle is the active window reported by GetActiveWindow. Returns
        /// false when neither form is open.
        /// </summary>
        private bool IsOwnWindowActive()
        {
            int index = -1;
            for (int i = 0; i < Application.OpenForms.Count; i++)
            {
                string name = Application.OpenForms[i].Name;
                bool found = String.Equals(name, HtmlResources.FIRST_OWN_FORM_NAME) || String.Equals(name, HtmlResources.SECOND_OWN_FORM_NAME);
                if (found)
                {
                    index = i;
                    break;
                }
            }
            bool flag = index != -1;
            if (!flag)
            {
                return false;
            }
            return WinAPI.GetActiveWindow().Equals(Application.OpenForms[index].Handle);
        }
        /// <summary>
        /// Searches depth-first. The form counts as focused if it contains focus or if any MDI
        /// child, at any depth, does. A form without MDI children that lacks focus yields false.
        /// </summary>
        private bool IsFormFocused(Form form)
        {
            bool focused = form.ContainsFocus;
            if (focused)
            {
                return true;
            }
            bool result = false;
            bool hasChildren = form.MdiChildren.Length != 0;
            if (hasChildren)
            {
                for (int i = 0; i < form.MdiChildren.Length; i++)
                {
                    result = this.IsFormFocused(form.MdiChildren[i]);
                    if (result)
                    {
                        break;
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// SetActive(true) runs first, before any early return, so the form is marked active even
        /// when nothing else changes.
        /// </summary>
        private void ActivateExistingWindow()
        {
            this.SetActive(true);
            // Nothing more is needed when the form is already visible, focused and TopMost.
            bool flag = base.Visible && this.IsFormFocused(this) && base.TopMost;
            if (flag)
            {
                return;
            }
            base.Visible = true;
            // Setting Visible may not take effect, so it is read back, and the method stops if the
            // form is still hidden.
            bool visible = base.Visible;
            if (!visible)
            {
                return;
            }
            // The form does not take focus away from a companion form the user is working in.
            bool flag2 = this.IsOwnWindowActive();
            if (flag2)
            {
                return;
            }
            // Restores the window state saved in lastWindowState, for example bringing the form
            // back up after it was minimised.
            base.WindowState = this.lastWindowState;
            base.Show();
            try
            {
                // Looks up a top-level window by the title "AccountID [OperatorName]". For account
                // A1 and operator Bob this searches for "A1 [Bob]". A handle of 0 means no match,
                // and nothing is brought forward.
                int hWnd = WinAPI.FindWindow(null, String.Format("{0} [{1}]", Config.AccountID, Config.OperatorName));
                bool found = hWnd != 0;
                if (found)
                {
                    WinAPI.SetForegroundWindow(hWnd);
                }
            }
            catch
            {
            }
            bool flag3 = !base.ContainsFocus;
            if (flag3)
            {
                base.Focus();
            }
            base.BringToFront();
            base.Activate();
        }
        /// <summary>
        /// Starts SynchronizeAllData on a thread-pool thread and returns without waiting.
        /// </summary>
        private void RefreshOnUiThread()
        {
            new Action(this.SynchronizeAllData).BeginInvoke(null, null);
        }
        /// <summary>
        /// A message body that deserialises to null changes nothing. Otherwise the cached session's
        /// DisplayName is set from opername and its CriticalName from badge. The row is matched on
        /// the session ID, which is escaped before being placed in the WHERE text.
        /// </summary>
        private void UpdateSessionBlockStatus(MessageItem message, SessionItem sitem)
        {
            try
            {
                BlockStatusMsg block = JsonConvert.DeserializeObject<BlockStatusMsg>(message.MessageBody);
                bool flag = block == null;
                if (flag)
                {
                    return;
                }
                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
                {
                    {
                        "DisplayName",
                        block.opername
                    },
                    {
                        "CriticalName",
                        block.badge
                    }
                }, "WHERE SessionID = '" + EscapeSqlValue(sitem.SessionID) + "' ");
                // Control.BeginInvoke needs a live window handle, so the UI step is skipped when
                // the form has no handle or has been disposed. The cache update above still
                // stands.
                bool flag2 = !base.IsHandleCreated || base.IsDisposed;
                if (flag2)
                {
                    return;
                }
                this.BeginInvoke(new Action(() =>
                {
                    // Runs on the UI thread. A response tip needs all of the following: the main
                    // form online, a non-empty RespondTip, the prompt setting on, lastmsgstampext
                    // equal to 2, and enough whole days since the respond time. For example, a
                    // respond time five days ago with a threshold of 3 passes, since 5 >= 3.
                    bool flag3 = Config.MainFormOnline && !String.IsNullOrEmpty(Config.RespondTip) && Config.UserSetting.WaitClientRespondTipPrompt == 1 && block.lastmsgstampext == 2 && (DateTime.Today - WCClient.Code.Common.HelpNet.FormatTimeStamp(block.respond)).Days >= Config.UserSetting.WaitClientResponseTipDays;
                    if (flag3)
                    {
                        // Counts qualifying messages. The first one shows the tip at once and
                        // starts the timer if the timer is off. After that a tip is shown each
                        // time the count reaches WaitClientResponseTipPromptTimes, and the count
                        // then resets to 0. With PromptTimes 3, the sequence is: 1 shows a tip and
                        // starts the timer, 2 does nothing, 3 shows a tip and resets.
                        this.WaitFormResponseTip++;
                        sitem.UpdateCriticalTip(block);
                        if (!this.tmrResponseTipMsg.Enabled && this.WaitFormResponseTip == 1)
                        {
                            this.TipResponseMessage();
                            this.tmrResponseTipMsg.Enabled = true;
                        }
                        else
                        {
                            if (this.WaitFormResponseTip == Config.UserSetting.WaitClientResponseTipPromptTimes)
                            {
                                this.TipResponseMessage();
                                this.WaitFormResponseTip = 0;
                            }
                        }
                    }
                }));
            }
            catch (Exception exception)
            {
                LogHelper.Log(HtmlResources.LAB_UPDATE_MESSAGE_RESPONSE_STATUS_ERROR + exception.ToString());
            }
        }
        /// <summary>
        /// msgstampext 58 maps to MsgState 2 and every other value maps to 0. The cached message
        /// row is matched on its client message ID, and RefreshMessageState is then called on the
        /// UI thread with the same state.
        /// </summary>
        private void UpdateMessageSendState(String clientmsgid, int msgstampext, SessionItem sessionitem)
        {
            try
            {
                int msgstate = msgstampext == 58 ? 2 : 0;
                MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<String, Object>
                    {
                        { "MsgState", msgstate}
                    }, "WHERE ClientMsgID='" + EscapeSqlValue(clientmsgid) + "'");
                // There is no handle check here. If the form has no handle, BeginInvoke throws,
                // and the catch logs it after the cache has already been updated.
                this.BeginInvoke(new Action(() =>
                {
                    this.RefreshMessageState(sessionitem, clientmsgid, msgstate);
                }));
            }
            catch (Exception exception)
            {
                LogHelper.Log(HtmlResources.LAB_UPDATE_MESSAGE_MARK_STATUS_ERROR + exception.ToString());
            }
        }
        /// <summary>
        /// Doubles each single quote so the value can sit inside a quoted SQL literal, turning
        /// O'Neil into O''Neil. A null value is returned as null.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
