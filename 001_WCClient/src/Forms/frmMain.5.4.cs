/*
 * Raises alerts for new chat, message, waiting and visitor sessions, and applies pushed
 * block-status and send-status changes to the cache and the UI. ShowRemind and ShowNewMsgRemind
 * read the per-kind switches in Config.UserSetting to decide, kind by kind, whether to add a
 * balloon line, play a sound file, show the main window or flash the window, and both can set
 * notifyIcon1.Tag to 1. ShowNewMsgTip and ResetNewMsgTip hand their core work to an asynchronous
 * delegate call and return at once. The two handlers write the change to the session or message
 * cache first and then refresh the UI on the form's thread, so the refresh runs after the cache
 * holds the new value. Every method except isPlayVideoFormActive and ResetNewMsgTip catches any
 * exception and logs it.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;
using ChromeUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Helper;
using WCClient.Code.Models;
using WCClient.MyControl;
using WCClient.MyForm;
using Net.HtmlUI;
using Newtonsoft.Json;
using WCClient.Code.API;
using WCClient.Code.Models.API;
using WCClient.Resources;
using System.Runtime.CompilerServices;

#endregion

namespace WCClient.Forms
{
    #region UI主窗口
    public partial class frmMain : Net.HtmlUI.Formium
    {
        #region 显示提醒View
        /// <summary>
        /// Alerts for one batch of new sessions, one list per kind. Each kind is gated by its own
        /// Remind switch, and the Tip, Sound and Pop switches then choose the effects. For example,
        /// with NewChatRemind and NewChatTip both 1, two new chats and the other lists empty, the
        /// balloon holds one line formatted with 2, and addOrUpdateSession receives the four lists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowRemind(System.Collections.Generic.List<System.String> newChatSessions, System.Collections.Generic.List<System.String> newMsgSessions, System.Collections.Generic.List<System.String> newVisitorSessions, System.Collections.Generic.List<System.String> newWaitSessions)
        {
            try
            {
                // An all-empty batch ends here, with no balloon, sound, flash or Tag change.
                if (newChatSessions.Count == 0 && newMsgSessions.Count == 0 && newVisitorSessions.Count == 0 && newWaitSessions.Count == 0)
                {
                    return;
                }
                System.Text.StringBuilder strRemind = new System.Text.StringBuilder();
                // A kind adds a balloon line only when both its Remind and its Tip switch are 1.
                // Sound and pop below ignore Tip.
                if (Config.UserSetting.NewChatRemind == 1 && newChatSessions.Count > 0 && Config.UserSetting.NewChatTip == 1)
                {
                    strRemind.Append(string.Format(Pwv8ZaJngsKueinYY2.ncym6EEq9XaQct9THg.tjMZ15QQk7(), newChatSessions.Count) + K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(23842));
                    // The lists are passed in a different order and count in each branch: chat
                    // passes all four, messages pass three plus null, waiting passes two plus two
                    // nulls. Visitors add balloon text but call addOrUpdateSession on their own
                    // nowhere.
                    this.addOrUpdateSession(newChatSessions, newMsgSessions, newWaitSessions, newVisitorSessions);
                }
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgSessions.Count > 0 && Config.UserSetting.NewMsgTip == 1)
                {
                    strRemind.Append(string.Format(Pwv8ZaJngsKueinYY2.ncym6EEq9XaQct9THg.EEbZ2j1ewF(), newMsgSessions.Count) + K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(23842));
                    this.addOrUpdateSession(newMsgSessions, newWaitSessions, newVisitorSessions, null);
                }
                if (Config.UserSetting.NewWaitRemind == 1 && newWaitSessions.Count > 0 && Config.UserSetting.NewWaitTip == 1)
                {
                    strRemind.Append(string.Format(Pwv8ZaJngsKueinYY2.ncym6EEq9XaQct9THg.FW1ZtHOw4l(), newWaitSessions.Count) + K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(23842));
                    this.addOrUpdateSession(newWaitSessions, newVisitorSessions, null, null);
                }
                if (Config.UserSetting.NewVisitorRemind == 1 && newVisitorSessions.Count > 0 && Config.UserSetting.NewVisitorTip == 1)
                {
                    strRemind.Append(string.Format(Pwv8ZaJngsKueinYY2.ncym6EEq9XaQct9THg.wTqZIkiiQq(), newVisitorSessions.Count) + K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(23842));
                }
                // The balloon is shown once, joining the lines of every qualifying kind, and only
                // when at least one line was added.
                if (strRemind.Length > 0)
                {
                    this.notifyIcon1.ShowBalloonTip(1000, AppInfo.AppTitle, strRemind.ToString(), System.Windows.Forms.ToolTipIcon.Info);
                }
                // soundFileName is reused for each kind, so several sound files can be played in a
                // row when several kinds qualify.
                string soundFileName = string.Empty;
                if (Config.UserSetting.NewChatRemind == 1 && newChatSessions.Count > 0)
                {
                    if (Config.UserSetting.NewChatSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(RemindKind.NewChat);
                        // A sound is played only if the configured file exists on disk, so a
                        // missing file silently skips the sound.
                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }
                    // Pop takes priority: when it is set, the window is shown and the Tip-based
                    // flash is skipped.
                    if (Config.UserSetting.NewChatPop == 1)
                    {
                        this.ShowMainWindow();
                    }
                    else if (Config.UserSetting.NewChatTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgSessions.Count > 0)
                {
                    if (Config.UserSetting.NewMsgSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(RemindKind.NewMsg);
                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }
                    if (Config.UserSetting.NewMsgPop == 1)
                    {
                        this.ShowMainWindow();
                    }
                    else if (Config.UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }
                if (Config.UserSetting.NewWaitRemind == 1 && newWaitSessions.Count > 0)
                {
                    if (Config.UserSetting.NewWaitSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(RemindKind.NewWait);
                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }
                    if (Config.UserSetting.NewWaitPop == 1)
                    {
                        this.ShowMainWindow();
                    }
                    else if (Config.UserSetting.NewWaitTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }
                if (Config.UserSetting.NewVisitorRemind == 1 && newVisitorSessions.Count > 0)
                {
                    if (Config.UserSetting.NewVisitorSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(RemindKind.NewVisitor);
                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }
                    if (Config.UserSetting.NewVisitorPop == 1)
                    {
                        this.ShowMainWindow();
                    }
                    else if (Config.UserSetting.NewVisitorTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }
                // Visitors are left out of this check, so a batch of only new visitors never sets
                // the tray Tag. The Tag is set only when the window was not activated recently.
                if ((newChatSessions.Count > 0 || newMsgSessions.Count > 0 || newWaitSessions.Count > 0) && !this.isRecentActivated())
                {
                    this.notifyIcon1.Tag = 1;
                }
                // This flash runs whenever the window is visible, even if a per-kind flash has
                // already run above.
                if (this.Visible && (newChatSessions.Count > 0 || newMsgSessions.Count > 0 || newWaitSessions.Count > 0))
                {
                    WinAPI.FlashWindow(this.Handle, true);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log(K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(23850) + ex.ToString());
            }
        }

        /// <summary>
        /// Single-kind form of ShowRemind for new messages only. It has no early return, but each
        /// branch checks Count &gt; 0, so an empty list does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowNewMsgRemind(System.Collections.Generic.List<System.String> newMsgSessions)
        {
            try
            {
                System.Text.StringBuilder strRemind = new System.Text.StringBuilder();
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgSessions.Count > 0 && Config.UserSetting.NewMsgTip == 1)
                {
                    strRemind.Append(string.Format(Pwv8ZaJngsKueinYY2.ncym6EEq9XaQct9THg.EEbZ2j1ewF(), newMsgSessions.Count) + K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(23842));
                }
                if (strRemind.Length > 0)
                {
                    this.notifyIcon1.ShowBalloonTip(1000, AppInfo.AppTitle, strRemind.ToString(), System.Windows.Forms.ToolTipIcon.Info);
                }
                string soundFileName = string.Empty;
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgSessions.Count > 0)
                {
                    if (Config.UserSetting.NewMsgSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(RemindKind.NewMsg);

                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }
                    if (Config.UserSetting.NewMsgPop == 1)
                    {
                        this.ShowMainWindow();
                    }
                    else if (Config.UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }

                    // Unlike ShowRemind, this sets the tray Tag without checking
                    // isRecentActivated, whenever message reminders are on and the list is not
                    // empty.
                    this.notifyIcon1.Tag = 1;
                    if (this.Visible)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("显示新客消息提示出错~~:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ShowNewMsgTip()
        {
            try
            {
                if (Config.UserSetting.UnreadMsgTip == 1)
                {
                    // showNewMsgTipCore runs through the delegate's BeginInvoke, so this method
                    // returns before the tip work finishes. With UnreadMsgTip other than 1,
                    // nothing is queued.
                    new Action(this.showNewMsgTipCore).BeginInvoke(null, null);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("ShowNewMsgTip出错~~:" + ex.ToString());
            }
        }

        /// <summary>
        /// Reports whether the first open form whose title equals either of two fixed strings is
        /// the active window. When no form matches, it returns false without calling
        /// GetActiveWindow.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool isPlayVideoFormActive()
        {
            int val = -1;
            for (int i = 0; i < Application.OpenForms.Count; i++)
            {
                if (Application.OpenForms[i].Text == K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(15230) || Application.OpenForms[i].Text == K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(23948))
                {
                    val = i;
                    break;
                }
            }
            if (val == -1)
            {
                return false;
            }
            // GetActiveWindow gives the active window attached to the calling thread's message
            // queue, so the comparison is made against that handle.
            IntPtr active = WinAPI.GetActiveWindow();
            bool isactive = active == Application.OpenForms[val].Handle;
            return isactive;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ResetNewMsgTip()
        {
            // Queues resetNewMsgTipCore in the same asynchronous way as ShowNewMsgTip, but without
            // any setting check.
            new Action(this.resetNewMsgTipCore).BeginInvoke(null, null);
        }

        #endregion
        #region 处理监听到的消息
        /// <summary>
        /// Reads a block status from the message content, stores it on the session's cache row,
        /// then refreshes the session display.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSessionBlock(WCClient.Code.Models.MessageItem item, WCClient.Code.Models.SessionItem session)
        {
            try
            {
                WCClient.Code.Models.BlockStatusMsg block = Newtonsoft.Json.JsonConvert.DeserializeObject<WCClient.Code.Models.BlockStatusMsg>(item.content);
                // A null result, for example from JSON content that is the literal null, leaves
                // the cache and the UI untouched. Malformed JSON throws instead and is logged
                // below.
                if (block == null)
                {
                    return;
                }
                // Both is_block and is_block_time are written in one update, and the row is
                // selected by the session's scene_id.
                WCClient.Code.SessionCacheManager.UpdateCacheModel<WCClient.Code.Models.SessionItem>(new System.Collections.Generic.Dictionary<string, object>() { { "is_block", block.is_block }, { "is_block_time", block.is_block_time } }, "scene_id=" + session.scene_id + K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(584));
                // The UI refresh is skipped when the form has no window handle yet or has been
                // disposed, but the cache update above still applies.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    // Invoke marshals refreshSessionBlock onto the form's thread and waits for it
                    // to complete.
                    this.Invoke(new Action(() => this.refreshSessionBlock(session, block)));
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("处理会话黑名单任务出错~~:" + ex.ToString());
            }
        }
        #endregion
        /// <summary>
        /// Maps a pushed state code to a send_status, saves it on the message row matched by
        /// clientmsgid, then refreshes that message on screen.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleMessageSendState(string clientmsgid, int currencyStates, WCClient.Code.Models.SessionItem session)
        {
            try
            {
                // Only code 58 maps to 2. Any other code, for example 57, maps to 0.
                int state = currencyStates == 58 ? 2 : 0;
                WCClient.Code.MessageCacheManager.UpdateCacheModel<WCClient.Code.Models.MessageItem>(new System.Collections.Generic.Dictionary<string, object>() { { "send_status", state } }, "clientmsgid=" + clientmsgid + K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(584));
                // The same state value that was saved to the cache is passed to
                // refreshMessageSendState on the form's thread.
                this.Invoke(new Action(() => this.refreshMessageSendState(clientmsgid, state, session)));
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("处理消息上屏任务出错~~:" + ex.ToString());
            }
        }
    }
    #endregion
}
