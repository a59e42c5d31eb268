/*
 * Turns lists of newly arrived chats, messages, waits and visitors into alerts on the main form,
 * and applies status updates pushed for sessions and messages. NotifyNewItems and
 * NotifyNewMessages read per-kind UserSetting switches (Remind, Tip, Sound, Pop). From them they
 * build one balloon text, play sound files, and either call PopupMainWindow or flash the window.
 * PopupMainWindow uses HasModalForm and IsWatchedFormActive so it does not pull the main form over
 * an open dialog or watched form. HandleBlockStatusMessage and UpdateMessageState write the cache
 * first and then run the matching UI update through InvokeOnForm.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Web;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Net.HtmlUI;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using UserSetting = WCClient.Code.Config.UserSetting;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Alerts the user to new items of four kinds. For each kind, Remind is the master switch,
        /// Tip adds a balloon line and allows flashing, Sound plays a file, and Pop brings the
        /// window forward.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyNewItems(List<string> newChats, List<string> newMessages, List<string> newVisitors, List<string> newWaits)
        {
            try
            {
                // Returns early when nothing is new, so no balloon, sound, popup or flash happens.
                if (newChats.Count == 0 && newMessages.Count == 0 && newVisitors.Count == 0 && newWaits.Count == 0)
                {
                    return;
                }
                StringBuilder stringBuilder = new StringBuilder();
                // Each FilterItemLists call runs before the later kinds' counts are tested, and it
                // receives those later lists. Whatever it does to them shapes the rest of the
                // balloon and the sound and popup section below.
                if (UserSetting.NewChatRemind == 1 && newChats.Count > 0 && UserSetting.NewChatTip == 1)
                {
                    stringBuilder.Append(string.Format(Resource_zh_CN.MyMessagesNewChatMessage, newChats.Count) + Environment.NewLine);
                    FilterItemLists(newChats, newMessages, newWaits, newVisitors);
                }
                if (UserSetting.NewMsgRemind == 1 && newMessages.Count > 0 && UserSetting.NewMsgTip == 1)
                {
                    stringBuilder.Append(string.Format(Resource_zh_CN.MyMessagesNewMessage, newMessages.Count) + Environment.NewLine);
                    FilterItemLists(newMessages, newWaits, newVisitors, null);
                }
                if (UserSetting.NewWaitRemind == 1 && newWaits.Count > 0 && UserSetting.NewWaitTip == 1)
                {
                    stringBuilder.Append(string.Format(Resource_zh_CN.MyMessagesNewWaitMessage, newWaits.Count) + Environment.NewLine);
                    FilterItemLists(newWaits, newVisitors, null, null);
                }
                if (UserSetting.NewVisitorRemind == 1 && newVisitors.Count > 0 && UserSetting.NewVisitorTip == 1)
                {
                    stringBuilder.Append(string.Format(Resource_zh_CN.MyMessagesNewVisitorMessage, newVisitors.Count) + Environment.NewLine);
                }
                // Shows one balloon holding all enabled lines. Example: with 2 chats and 3
                // messages and every switch at 1, it has two lines. If no Tip switch applies, no
                // balloon is shown.
                if (stringBuilder.Length > 0)
                {
                    notifyIcon.ShowBalloonTip(1000, AppInfo.AppTitle, stringBuilder.ToString(), ToolTipIcon.Info);
                }
                // This section does not depend on the balloon. Several kinds can each play a sound
                // and call PopupMainWindow in the same call, in the order chat, message, wait,
                // visitor.
                string text = string.Empty;
                if (UserSetting.NewChatRemind == 1 && newChats.Count > 0)
                {
                    if (UserSetting.NewChatSound == 1)
                    {
                        text = Config.GetSoundFile(RemindKind.NewChat);
                        if (File.Exists(text))
                        {
                            SoundPlayer.PlaySoundFile(text);
                        }
                    }
                    // Pop wins over flashing. The window only flashes when Pop is off and Tip is
                    // on.
                    if (UserSetting.NewChatPop == 1)
                    {
                        PopupMainWindow();
                    }
                    else if (UserSetting.NewChatTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }
                if (UserSetting.NewMsgRemind == 1 && newMessages.Count > 0)
                {
                    if (UserSetting.NewMsgSound == 1)
                    {
                        text = Config.GetSoundFile(RemindKind.NewMsg);
                        if (File.Exists(text))
                        {
                            SoundPlayer.PlaySoundFile(text);
                        }
                    }
                    if (UserSetting.NewMsgPop == 1)
                    {
                        PopupMainWindow();
                    }
                    else if (UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }
                if (UserSetting.NewWaitRemind == 1 && newWaits.Count > 0)
                {
                    if (UserSetting.NewWaitSound == 1)
                    {
                        text = Config.GetSoundFile(RemindKind.NewWait);
                        if (File.Exists(text))
                        {
                            SoundPlayer.PlaySoundFile(text);
                        }
                    }
                    if (UserSetting.NewWaitPop == 1)
                    {
                        PopupMainWindow();
                    }
                    else if (UserSetting.NewWaitTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }
                if (UserSetting.NewVisitorRemind == 1 && newVisitors.Count > 0)
                {
                    if (UserSetting.NewVisitorSound == 1)
                    {
                        text = Config.GetSoundFile(RemindKind.NewVisitor);
                        if (File.Exists(text))
                        {
                            SoundPlayer.PlaySoundFile(text);
                        }
                    }
                    if (UserSetting.NewVisitorPop == 1)
                    {
                        PopupMainWindow();
                    }
                    else if (UserSetting.NewVisitorTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }
                // Visitors alone never set the tray icon's Tag. Only chats, messages or waits do,
                // and only while the main form is not active.
                if ((newChats.Count > 0 || newMessages.Count > 0 || newWaits.Count > 0) && !IsMainFormActive())
                {
                    notifyIcon.Tag = 1;
                }
                // Whenever the form is visible and chats, messages or waits are pending, it
                // flashes again, whatever the per-kind Pop and Tip switches say.
                if (Visible && (newChats.Count > 0 || newMessages.Count > 0 || newWaits.Count > 0))
                {
                    WinAPI.FlashWindow(Handle, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception is logged, so a failing sound, popup or balloon never reaches the
                // caller.
                LogHelper.Log("chatPopup_OnChatChange: " + ex.ToString());
            }
        }

        /// <summary>
        /// Message-only form of NotifyNewItems. It makes no FilterItemLists call and sets the tray
        /// Tag without checking whether the main form is active. With an empty list it does nothing
        /// visible.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NotifyNewMessages(List<string> newMessages)
        {
            try
            {
                StringBuilder stringBuilder = new StringBuilder();
                if (UserSetting.NewMsgRemind == 1 && newMessages.Count > 0 && UserSetting.NewMsgTip == 1)
                {
                    stringBuilder.Append(string.Format(Resource_zh_CN.MyMessagesNewMessage, newMessages.Count) + Environment.NewLine);
                }
                if (stringBuilder.Length > 0)
                {
                    notifyIcon.ShowBalloonTip(1000, AppInfo.AppTitle, stringBuilder.ToString(), ToolTipIcon.Info);
                }
                string text = string.Empty;
                if (UserSetting.NewMsgRemind == 1 && newMessages.Count > 0)
                {
                    if (UserSetting.NewMsgSound == 1)
                    {
                        text = Config.GetSoundFile(RemindKind.NewMsg);
                        if (File.Exists(text))
                        {
                            SoundPlayer.PlaySoundFile(text);
                        }
                    }
                    if (UserSetting.NewMsgPop == 1)
                    {
                        PopupMainWindow();
                    }
                    else if (UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                    // Tag is set whenever the message remind branch runs, even if the window was
                    // just popped up.
                    notifyIcon.Tag = 1;
                    if (Visible)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("chatPopup_OnChatChange: " + ex.ToString());
            }
        }

        /// <summary>
        /// Queues ShowUnreadMessages through BeginInvokeAction only when UnreadMsgTip is exactly 1.
        /// Any other value does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckUnreadMessages()
        {
            try
            {
                bool flag = UserSetting.UnreadMsgTip != 1;
                if (!flag)
                {
                    BeginInvokeAction(new Action(ShowUnreadMessages), null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(JoinText(GetText(23888), ex.ToString()));
            }
        }

        /// <summary>
        /// Looks for the first open form whose name matches either of two looked-up texts. It
        /// returns true only when that form's handle is the currently active window, and false when
        /// no such form is open.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsWatchedFormActive()
        {
            int index = -1;
            // GetOpenForms is fetched again on every pass and once more at the return. The index
            // refers to whatever the collection holds at that moment.
            for (int i = 0; i < GetFormCount(GetOpenForms()); i++)
            {
                string name = GetFormName(GetFormAt(GetOpenForms(), i));
                if (TextEquals(name, GetText(15230)) || TextEquals(name, GetText(23948)))
                {
                    index = i;
                    break;
                }
            }
            if (index == -1)
            {
                return false;
            }
            return HandlesEqual(WinAPI.GetActiveWindow(), GetFormHandle(GetFormAt(GetOpenForms(), index)));
        }

        /// <summary>
        /// Searches depth-first through the form and every form it owns, down any number of levels.
        /// It returns true as soon as one is modal, and false for a non-modal form that owns none.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool HasModalForm(Form form)
        {
            if (IsModalForm(form))
            {
                return true;
            }
            bool found = false;
            Form[] ownedForms = GetOwnedForms(form);
            if (ownedForms.Length != 0)
            {
                for (int i = 0; i < ownedForms.Length; i++)
                {
                    found = HasModalForm(ownedForms[i]);
                    if (found)
                    {
                        break;
                    }
                }
            }
            return found;
        }

        /// <summary>
        /// SetPopupActive(true) is set before any early return, so it holds even when the window is
        /// left as it is.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopupMainWindow()
        {
            SetPopupActive(true);
            // A form that is already visible, in front and showing a modal child is left alone, so
            // the open dialog keeps focus.
            if (IsFormVisible(this) && HasModalForm(this) && IsFormForeground(this))
            {
                return;
            }
            SetFormVisible(this, true);
            // Stops if making the form visible did not take effect.
            if (!IsFormVisible(this))
            {
                return;
            }
            // Does not bring the main form over a watched form that is already active.
            if (IsWatchedFormActive())
            {
                return;
            }
            // Restores the last recorded window state before showing, so a minimized form comes
            // back at its earlier size.
            SetFormWindowState(this, lastWindowState);
            ShowForm(this);
            try
            {
                // Finds the top-level window by its formatted title and brings it forward; 0 means
                // none was found. Errors here are swallowed so that raising, activating and
                // focusing still run.
                int num = WinAPI.FindWindow(null, FormatWindowTitle(GetWindowTitleFormat(), GetWindowTitleName(), Config.AccountID, Config.OperatorName));
                if (num != 0)
                {
                    WinAPI.SetForegroundWindow(num);
                }
            }
            catch
            {
            }
            // Raises the form only when it is not top-most; activation and focus follow in every
            // case.
            if (!IsFormTopMost(this))
            {
                RaiseForm(this);
            }
            ActivateForm(this);
            FocusForm(this);
        }

        /// <summary>
        /// Hands DoBackgroundWork to BeginInvokeAction, the same helper CheckUnreadMessages uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartBackgroundWork()
        {
            BeginInvokeAction(new Action(DoBackgroundWork), null, null);
        }

        /// <summary>
        /// Reads a block status from the message's JSON content and stores its two values on the
        /// cached session, keyed by the session key. It then updates the form. Malformed JSON
        /// throws inside the try and is only logged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleBlockStatusMessage(MessageItem message, SessionItem session)
        {
            try
            {
                BlockStatusMsg block = JsonConvert.DeserializeObject<BlockStatusMsg>(GetMessageContent(message));
                if (block == null)
                {
                    // A body that deserializes to null, such as the JSON literal null, changes
                    // nothing.
                    return;
                }
                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
                {
                    { GetText(23970), GetBlockFirstValue(block) },
                    { GetText(23984), GetBlockSecondValue(block) }
                }, JoinText(GetText(8320), GetSessionKey(session), GetText(584)));
                // The cache is already updated at this point. Only the UI step is skipped when the
                // form has no handle yet or is disposed, because invoking on such a form cannot
                // run.
                if (!IsFormHandleCreated(this) || IsFormDisposed(this))
                {
                    return;
                }
                // The lambda captures session and block, so the UI thread uses the same objects
                // that were written to the cache.
                InvokeOnForm(this, new Action(() => ApplyBlockStatus(session, block)));
            }
            catch (Exception ex)
            {
                WriteLog(JoinText(GetText(24008), ex.ToString()));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateMessageState(string clientMsgId, int status, SessionItem session)
        {
            try
            {
                // Status 58 maps to state 2 and every other status maps to 0. For example, 58
                // gives 2 and 57 gives 0.
                int state = ((status != 58) ? 0 : 2);
                // Writes the state to the cached message found by its client message id, then asks
                // the form to show the same state.
                MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>
                {
                    { GetText(24068), state }
                }, JoinText(GetText(24082), clientMsgId, GetText(584)));
                InvokeOnForm(this, new Action(() => ApplyMessageState(clientMsgId, state, session)));
            }
            catch (Exception ex)
            {
                WriteLog(JoinText(GetText(24112), ex.ToString()));
            }
        }
    }
}
