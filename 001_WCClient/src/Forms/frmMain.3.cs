/*
 * Helper routines of the main chat form that turn lists of newly arrived session IDs into alerts
 * (tray balloon text, sounds, window activation or taskbar flashing) chosen by per-kind flags in
 * Config.UserSetting, and that apply incoming messages to the local session and message caches.
 * Cache reads and writes pass string filter clauses to SessionCacheManager or MessageCacheManager,
 * with each quoted value passed through EscapeSqlValue. UI work is marshalled onto the form's
 * thread with Invoke, while the unread refresh and the cache sync are started asynchronously with
 * delegate BeginInvoke and never awaited. Most methods catch and log exceptions instead of letting
 * them reach the caller.
 */
using System.Windows.Forms;
using Net.HtmlUI;
using System;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Models;
using System.Collections.Generic;
using System.IO;
using Net.HtmlUI.Controls;
using Localization;

namespace WCClient.Forms
{
    /// <summary>
    /// 主窗体
    /// </summary>
    public partial class frmMain : Net.HtmlUI.Formium
    {
        #region 辅助方法

        /// <summary>
        /// 检查待处理消息
        /// </summary>
        private void ShowNewItemReminders(List<string> newSessionIDList, List<string> newMsgSessionIDList, List<string> newVisitorSessionIDList, List<string> newWtSessionIDList)
        {
            try
            {
                // All four lists must be non-null because Count is read on each; a null list
                // throws, and the exception is logged by the catch below. When all four are empty,
                // nothing is shown, played or flagged.
                if (newSessionIDList.Count == 0 && newMsgSessionIDList.Count == 0 && newVisitorSessionIDList.Count == 0 && newWtSessionIDList.Count == 0)
                {
                    return;
                }

                // Collects one balloon line per kind; a kind adds a line only when its Remind
                // flag, its Tip flag and a non-empty list all hold.
                System.Text.StringBuilder tipcontent = new System.Text.StringBuilder();
                if (Config.UserSetting.NewChatRemind == 1 && newSessionIDList.Count > 0 && Config.UserSetting.NewChatTip == 1)
                {
                    tipcontent.Append(string.Format(StringResources.LocalizedText10(), newSessionIDList.Count) + "\r\n");

                    // The argument order here is chat, message, wait, visitor, which differs from
                    // this method's own parameter order. Each later kind passes only the lists
                    // after it and pads with null, and the visitor kind makes no call at all.
                    updateMenuUnreadCount(newSessionIDList, newMsgSessionIDList, newWtSessionIDList, newVisitorSessionIDList);
                }
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgSessionIDList.Count > 0 && Config.UserSetting.NewMsgTip == 1)
                {
                    tipcontent.Append(string.Format(StringResources.LocalizedText11(), newMsgSessionIDList.Count) + "\r\n");

                    updateMenuUnreadCount(newMsgSessionIDList, newWtSessionIDList, newVisitorSessionIDList, null);
                }
                if (Config.UserSetting.NewWaitRemind == 1 && newWtSessionIDList.Count > 0 && Config.UserSetting.NewWaitTip == 1)
                {
                    tipcontent.Append(string.Format(StringResources.LocalizedText13(), newWtSessionIDList.Count) + "\r\n");

                    updateMenuUnreadCount(newWtSessionIDList, newVisitorSessionIDList, null, null);
                }
                if (Config.UserSetting.NewVisitorRemind == 1 && newVisitorSessionIDList.Count > 0 && Config.UserSetting.NewVisitorTip == 1)
                {
                    tipcontent.Append(string.Format(StringResources.LocalizedText14(), newVisitorSessionIDList.Count) + "\r\n");
                }
                // The balloon appears only if at least one line was added; 1000 is the timeout in
                // milliseconds passed to NotifyIcon.ShowBalloonTip.
                if (tipcontent.Length > 0)
                {
                    trayIcon.ShowBalloonTip(1000, AppSettingsHost.IconProvider.AppTitle, tipcontent.ToString(), ToolTipIcon.Info);
                }

                // Reused by every kind below; each sound block overwrites it before use.
                string soundFileName = string.Empty;

                // This second pass checks only the Remind flag, not Tip, so sound and pop-up can
                // fire for a kind even when its balloon line was suppressed.
                if (Config.UserSetting.NewChatRemind == 1 && newSessionIDList.Count > 0)
                {
                    if (Config.UserSetting.NewChatSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(Code.RemindKind.NewChat);
                        // A missing sound file is skipped silently rather than raising an error.
                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }

                    // Pop-up takes precedence: when Pop is 1 the window is activated and not
                    // flashed; flashing happens only when Pop is off and Tip is on.
                    if (Config.UserSetting.NewChatPop == 1)
                    {
                        ActivateMainWindow();
                    }
                    else if (Config.UserSetting.NewChatTip == 1)
                    {
                        //开启闪烁
                        Code.Common.WinAPI.FlashWindow(this.Handle, true);
                    }
                }
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgSessionIDList.Count > 0)
                {
                    if (Config.UserSetting.NewMsgSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(Code.RemindKind.NewMsg);
                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }

                    if (Config.UserSetting.NewMsgPop == 1)
                    {
                        ActivateMainWindow();
                    }
                    else if (Config.UserSetting.NewMsgTip == 1)
                    {
                        //开启闪烁
                        Code.Common.WinAPI.FlashWindow(this.Handle, true);
                    }
                }
                if (Config.UserSetting.NewWaitRemind == 1 && newWtSessionIDList.Count > 0)
                {
                    if (Config.UserSetting.NewWaitSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(Code.RemindKind.NewWait);
                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }

                    if (Config.UserSetting.NewWaitPop == 1)
                    {
                        ActivateMainWindow();
                    }
                    else if (Config.UserSetting.NewWaitTip == 1)
                    {
                        //开启闪烁
                        Code.Common.WinAPI.FlashWindow(this.Handle, true);
                    }
                }
                if (Config.UserSetting.NewVisitorRemind == 1 && newVisitorSessionIDList.Count > 0)
                {
                    if (Config.UserSetting.NewVisitorSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(Code.RemindKind.NewVisitor);
                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }

                    if (Config.UserSetting.NewVisitorPop == 1)
                    {
                        ActivateMainWindow();
                    }
                    else if (Config.UserSetting.NewVisitorTip == 1)
                    {
                        //开启闪烁
                        Code.Common.WinAPI.FlashWindow(this.Handle, true);
                    }
                }

                // Visitor arrivals are left out of this check, so new visitors alone never set the
                // tray flag. The flag is set only while GetRunning() returns false.
                if ((newSessionIDList.Count > 0 || newMsgSessionIDList.Count > 0 || newWtSessionIDList.Count > 0) && !GetRunning())
                {
                    trayIcon.Tag = 1;
                }

                // This flash ignores the Pop and Tip settings entirely; it depends only on the
                // form being visible and on a non-visitor list being non-empty.
                if (this.Visible && (newSessionIDList.Count > 0 || newMsgSessionIDList.Count > 0 || newWtSessionIDList.Count > 0))
                {
                    Code.Common.WinAPI.FlashWindow(this.Handle, true);
                }

            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("检查待处理项出错" + ex.ToString());
            }
        }

        /// <summary>
        /// 检查待处理未读消息
        /// </summary>
        private void ShowNewMessageReminder(List<string> newMsgSessionIDList)
        {
            // A message-only version of ShowNewItemReminders: it does not call
            // updateMenuUnreadCount, and it sets the tray flag without checking GetRunning().
            try
            {
                System.Text.StringBuilder tipcontent = new System.Text.StringBuilder();
                // Both NewMsgRemind and NewMsgTip must be 1 for the balloon line to be added.
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgSessionIDList.Count > 0 && Config.UserSetting.NewMsgTip == 1)
                {
                    tipcontent.Append(string.Format(StringResources.LocalizedText11(), newMsgSessionIDList.Count) + "\r\n");
                }

                if (tipcontent.Length > 0)
                {
                    trayIcon.ShowBalloonTip(1000, AppSettingsHost.IconProvider.AppTitle, tipcontent.ToString(), ToolTipIcon.Info);
                }

                string soundFileName = string.Empty;

                // An empty list skips every step below, including the tray flag and the flash.
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgSessionIDList.Count > 0)
                {
                    if (Config.UserSetting.NewMsgSound == 1)
                    {
                        soundFileName = Config.GetSoundFile(Code.RemindKind.NewMsg);
                        if (System.IO.File.Exists(soundFileName))
                        {
                            Code.Common.SoundPlayer.PlaySoundFile(soundFileName);
                        }
                    }

                    if (Config.UserSetting.NewMsgPop == 1)
                    {
                        ActivateMainWindow();
                    }
                    else if (Config.UserSetting.NewMsgTip == 1)
                    {
                        //开启闪烁
                        Code.Common.WinAPI.FlashWindow(this.Handle, true);
                    }

                    // Inside this branch the tray flag is set whenever reminders are on and the
                    // list is non-empty, whatever the sound, pop-up and tip settings are.
                    trayIcon.Tag = 1;

                    // Flashes even if the Pop branch above just activated the window.
                    if (this.Visible)
                    {
                        Code.Common.WinAPI.FlashWindow(this.Handle, true);
                    }

                }

            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("检查待处理项出错" + ex.ToString());
            }
        }

        /// <summary>
        /// 刷新未读提示
        /// </summary>
        private void UpdateUnreadTip()
        {
            try
            {
                // When UnreadMsgTip is anything other than 1, the unread notices are not refreshed
                // here at all.
                if (Config.UserSetting.UnreadMsgTip == 1)
                {
                    // Runs without waiting and never calls EndInvoke, so this try only covers
                    // starting the work; exceptions inside RefreshUnreadNotices do not reach the
                    // catch below.
                    new Action(RefreshUnreadNotices).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("UpdateUnreadTip:" + ex.ToString());
            }
        }

        /// <summary>
        /// 异步同步本地缓存
        /// </summary>
        private void InvokeRefresh()
        {
            // Starts the sync without waiting for it and has no try of its own.
            new Action(SyncLocalCache).BeginInvoke(null, null);
        }

        /// <summary>
        /// 更新会话屏蔽状态
        /// </summary>
        /// <param name="item"></param>
        /// <param name="session"></param>
        private void ApplyBlockStatus(MessageItem item, SessionItem session)
        {
            try
            {
                // The body is turned back into JSON text with ToString() and parsed; a body that
                // parses to null (such as the text null) leaves the cache and the UI unchanged.
                BlockStatusMsg curBlockMsg = JsonConvert.DeserializeObject<BlockStatusMsg>(item.Body.ToString());

                if (curBlockMsg == null)
                {
                    return;
                }

                // Writes both block fields to visitor-type session rows whose id matches this
                // session.
                Code.SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
                {
                    {"blocked",curBlockMsg.blocked },
                    {"blockstatus", curBlockMsg.blockstatus }
                },
                string.Format("type = '{0}' and id = '{1}'", SessionItem.ST_VISITOR, EscapeSqlValue(session.id)));

                // Invoke needs a live window handle, so the check skips only the display step; the
                // cache update above still stands. Invoke blocks until DisplayBlockStatus returns
                // on the UI thread.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.Invoke(new Action(() =>
                    {
                        DisplayBlockStatus(session, curBlockMsg);
                    }));
                }
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("ProcessBlock:" + ex.ToString());
            }
        }

        /// <summary>
        /// 更新发送文件状态
        /// </summary>
        /// <param name="clientmsgid"></param>
        /// <param name="statusCode"></param>
        /// <param name="session"></param>
        private void UpdateMessageState(string clientmsgid, int statusCode, SessionItem session)
        {
            try
            {
                // The state is written to every cached message row whose clientmsgid matches.
                int state = 0;

                // Only code 58 maps to 2; any other code, such as 57, stores 0.
                if (statusCode == 58)//传输结束
                {
                    state = 2;
                }
                else
                {
                    state = 0;
                }

                //传输完成，更新状态
                Code.MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>
                {
                    {"state", state },

                }, string.Format("clientmsgid = '{0}'", EscapeSqlValue(clientmsgid)));

                // Unlike ApplyBlockStatus, there is no handle check; if the form has no handle,
                // Invoke throws after the cache has already been updated, and the catch logs it.
                this.Invoke(new Action(() =>
                {
                    // The file message is redrawn only when the affected session is the one
                    // currently open, compared by MatchStr.
                    if (chatControl1.CurrentSession.MatchStr == session.MatchStr)
                    {
                        chatControl1.DisplayFileMessage(clientmsgid, session, state);
                    }
                }));

            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("UpdateMessageStatus:" + ex.ToString());
            }
        }

        /// <summary>
        /// 处理文件传输
        /// </summary>
        /// <param name="item"></param>
        private void ProcessIncomingMessage(MessageItem item)
        {
            SessionItem session = null;
            TransferItem transfer;

            try
            {
                // Only messages whose SendID equals the current operator's ID are handled; all
                // others are ignored.
                bool isSend = item.SendID == Config.OperatorID;
                if (isSend)
                {
                    // The transfer is tied to a visitor-type session found by the session ID taken
                    // from the message.
                    session = Code.SessionCacheManager.GetCacheModel<SessionItem>(string.Format("type = '{0}' and id = '{1}'", SessionItem.ST_VISITOR, EscapeSqlValue(GetTransferSessionId(item))), "");

                    bool noFlag = session == null;
                    if (noFlag)
                    {
                        // Without a cached session there is no url or trans_key to copy, so no
                        // transfer is recorded.
                        return;
                    }

                    // Combines file details from the message with the session's url and trans_key
                    // (stored as netno).
                    transfer = new TransferItem();
                    transfer.sid = GetTransferSessionId(item);
                    transfer.fileUUID = GetTransferFileUuid(item);
                    transfer.fileKey = GetTransferFileKey(item);
                    transfer.isGroup = IsGroupTransfer(item);
                    transfer.url = session.url;
                    transfer.netno = session.trans_key;
                    transfer.fileName = GetTransferFileName(item);

                    // The transfer is kept in the session cache so that UploadTransferList can
                    // pick it up.
                    Code.SessionCacheManager.AddCacheModel<TransferItem>(transfer);

                    // Runs synchronously on the UI thread, after the cache insert, so the new item
                    // is already stored when the list is processed.
                    this.Invoke(new Action(UploadTransferList));
                }
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log("ProcessTransfer:" + ex.ToString());
            }
        }

        /// <summary>
        /// 转义查询条件中的值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(object value)
        {
            // Returns an empty string for null, otherwise doubles each single quote so the value
            // stays inside the '…' literal it is placed in. For example, a'b becomes a''b, and the
            // filter reads id = 'a''b'.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        #endregion

    }
}
