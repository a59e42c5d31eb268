/*
 * Turns incoming chat events into operator feedback and cached state. The four-list
 * RemindNewIncome turns counts of new sessions, messages, waiting visitors and visitors into one
 * balloon tip, sounds, window activation or flashing, each gated by its own user settings, and the
 * one-list overload does the same for messages alone. Blacklist status, sent-message state and
 * transfer requests are first written into the session or message cache with quote-escaped
 * filters, and the UI is then updated through Invoke. System-message reminders and background work
 * are started as fire-and-forget delegates.
 */
using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Web.UI.WebControls;
using System.Data.OleDb;
using ChromeUI;
using Newtonsoft.Json;
using System.Web;
using ThoughtWorks.QRCode.Codec;
using Newtonsoft.Json.Linq;

using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code;
using System.Runtime.InteropServices.ComTypes;
using WCClient.Code.CrossWebServer;
using WCClient.Code.Helper;
using WCClient.Code.API;
using WCClient.Forms.Wizard;
using NPOI.HSSF.UserModel;
using NPOI.HSSF.Util;
using NPOI.SS.UserModel;
using System.Management;
using Message = WCClient.Code.Message;
using Session = WCClient.Code.Session;
using System.Reflection.Emit;
using WCClient.Code.Module.KeyboardHook;
using WCClient.Code.Properties;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemindNewIncome(List<string> newSessions, List<string> newMsgs, List<string> visitors, List<string> waitings)
        {
            try
            {
                // Returns only when all four lists are empty. A null list throws here, and the
                // catch below logs it.
                if (newSessions.Count == 0 && newMsgs.Count == 0 && waitings.Count == 0 && visitors.Count == 0) return;

                StringBuilder tips = new StringBuilder();
                // A kind adds balloon text only when both its Remind and Tip flags are 1. Each
                // kind appends its own formatted count plus the click hint, so 2 new sessions and
                // 3 new messages give two fragments in a single balloon.
                if (Config.UserSetting.NewChatRemind == 1 && newSessions.Count > 0 && Config.UserSetting.NewChatTip == 1)
                {
                    tips.Append(string.Format(CommonResource.TipNewNewChat, newSessions.Count) + CommonResource.TipClickMsg);
                    NotifyNewIncome(newSessions, newMsgs, waitings, visitors);
                }
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgs.Count > 0 && Config.UserSetting.NewMsgTip == 1)
                {
                    tips.Append(string.Format(CommonResource.TipNewNewMsg, newMsgs.Count) + CommonResource.TipClickMsg);
                    NotifyNewIncome(newMsgs, waitings, visitors, null);
                }
                if (Config.UserSetting.NewWaitRemind == 1 && waitings.Count > 0 && Config.UserSetting.NewWaitTip == 1)
                {
                    tips.Append(string.Format(CommonResource.TipNewWaiting, waitings.Count) + CommonResource.TipClickMsg);
                    NotifyNewIncome(waitings, visitors, null, null);
                }
                if (Config.UserSetting.NewVisitorRemind == 1 && visitors.Count > 0 && Config.UserSetting.NewVisitorTip == 1)
                    tips.Append(string.Format(CommonResource.TipNewVisitor, visitors.Count) + CommonResource.TipClickMsg);
                // At most one balloon is shown per call, whatever mix of kinds contributed text.
                if (tips.Length > 0) TipShow.ShowBalloonTip(1000, CommonResource.AppTitle, tips.ToString(), ToolTipIcon.Info);

                // The four blocks below run independently, so one call can play several sounds in
                // turn and call ActivateWindow more than once. Within a kind, Pop wins over
                // flashing, and flashing happens only when Pop is off and Tip is on.
                var soundPath = string.Empty;
                if (Config.UserSetting.NewChatRemind == 1 && newSessions.Count > 0)
                {
                    if (Config.UserSetting.NewChatSound == 1)
                    {
                        soundPath = Config.GetSoundFile(RemindKind.NewChat);
                        if (File.Exists(soundPath)) SoundPlayer.PlaySoundFile(soundPath);
                    }
                    if (Config.UserSetting.NewChatPop == 1)
                    {
                        ActivateWindow();
                    }
                    else if (Config.UserSetting.NewChatTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgs.Count > 0)
                {
                    if (Config.UserSetting.NewMsgSound == 1)
                    {
                        soundPath = Config.GetSoundFile(RemindKind.NewMsg);
                        if (File.Exists(soundPath)) SoundPlayer.PlaySoundFile(soundPath);
                    }
                    if (Config.UserSetting.NewMsgPop == 1)
                    {
                        ActivateWindow();
                    }
                    else if (Config.UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }
                if (Config.UserSetting.NewWaitRemind == 1 && waitings.Count > 0)
                {
                    if (Config.UserSetting.NewWaitSound == 1)
                    {
                        soundPath = Config.GetSoundFile(RemindKind.NewWait);
                        if (File.Exists(soundPath)) SoundPlayer.PlaySoundFile(soundPath);
                    }
                    if (Config.UserSetting.NewWaitPop == 1)
                    {
                        ActivateWindow();
                    }
                    else if (Config.UserSetting.NewWaitTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }
                if (Config.UserSetting.NewVisitorRemind == 1 && visitors.Count > 0)
                {
                    if (Config.UserSetting.NewVisitorSound == 1)
                    {
                        soundPath = Config.GetSoundFile(RemindKind.NewVisitor);
                        if (File.Exists(soundPath)) SoundPlayer.PlaySoundFile(soundPath);
                    }
                    if (Config.UserSetting.NewVisitorPop == 1)
                    {
                        ActivateWindow();
                    }
                    else if (Config.UserSetting.NewVisitorTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }

                // Visitors are left out of both checks below. TipShow.Tag is set to 1 only when
                // sessions, messages or waitings arrived while the main form is not active.
                if ((newSessions.Count > 0 || newMsgs.Count > 0 || waitings.Count > 0) && !IsMainFormActive())
                {
                    TipShow.Tag = 1;
                }
                // This flash ignores the per-kind settings and depends only on visibility and on
                // non-visitor counts.
                if (Visible && (newSessions.Count > 0 || newMsgs.Count > 0 || waitings.Count > 0))
                {
                    WinAPI.FlashWindow(Handle, true);
                }
            }
            catch (Exception ex)
            {
                // Any exception from settings, sound playback or UI calls is logged and swallowed,
                // so a failed reminder does not reach the caller.
                LogHelper.Log("RemindNewIncome异常->" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemindNewIncome(List<string> newMsgs)
        {
            try
            {
                StringBuilder tips = new StringBuilder();
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgs.Count > 0 && Config.UserSetting.NewMsgTip == 1)
                    tips.Append(string.Format(CommonResource.TipNewNewMsg, newMsgs.Count) + CommonResource.TipClickMsg);
                if (tips.Length > 0) TipShow.ShowBalloonTip(1000, CommonResource.AppTitle, tips.ToString(), ToolTipIcon.Info);

                var soundPath = string.Empty;
                if (Config.UserSetting.NewMsgRemind == 1 && newMsgs.Count > 0)
                {
                    if (Config.UserSetting.NewMsgSound == 1)
                    {
                        soundPath = Config.GetSoundFile(RemindKind.NewMsg);
                        if (File.Exists(soundPath)) SoundPlayer.PlaySoundFile(soundPath);
                    }
                    if (Config.UserSetting.NewMsgPop == 1)
                    {
                        ActivateWindow();
                    }
                    else if (Config.UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                    TipShow.Tag = 1;
                    if (Visible)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("RemindNewIncome异常->" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemindSysMsg()
        {
            try
            {
                // Continues only when UnreadMsgTip is exactly 1. ShowSysMsgRemind then runs on a
                // thread-pool thread, so its exceptions are not caught by this try block.
                var unReadMsgRemind = Config.UserSetting.UnreadMsgTip != 1;
                if (unReadMsgRemind) return;
                new Action(ShowSysMsgRemind).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("异常：frmMain.RemindSysMsg" + ex.ToString());
            }
        }

        /// <summary>
        /// 查找当前激活的窗口
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FindActiveWindow()
        {
            // Finds the first open form named frmChange or FrmWorkOrderNotify and reports true
            // only if that form's handle is the active window. It returns false when neither form
            // is open, and later matches are never checked.
            var activeIndex = -1;
            var index = 0;
            while (index < Application.OpenForms.Count)
            {
                if (Application.OpenForms[index].Name == "frmChange" || Application.OpenForms[index].Name == "FrmWorkOrderNotify")
                {
                    activeIndex = index;
                    break;
                }
                index++;
            }
            if (activeIndex == -1) return false;
            return WinAPI.GetActiveWindow() == Application.OpenForms[activeIndex].Handle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsTopWindow(Form form)
        {
            // True if the form itself is top-level; otherwise the MDI children are searched
            // recursively, stopping at the first one that qualifies.
            if (form.TopLevel == true) return true;
            var ret = false;
            foreach (var form2 in form.MdiChildren)
            {
                ret = IsTopWindow(form2);
                if (ret == true) break;
            }
            return ret;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ActivateWindow()
        {
            SetWindowShown(true);
            // Nothing more is done when the form is already visible, top-level and holds focus.
            if (Visible && IsTopWindow(this) && ContainsFocus) return;
            Visible = true;
            // Re-checked because assigning Visible may not leave the form visible, in which case
            // no activation is attempted.
            if (!Visible) return;
            // Keeps the change or work-order window in front when it is the active one.
            if (FindActiveWindow()) return;
            // Restores the saved state, for example bringing a minimized window back to its last
            // normal or maximized state.
            WindowState = LastWindowState;
            Activate();
            try
            {
                // Looks up the main window by its formatted title, built from the account ID and
                // operator name, and forces it to the foreground when found (non-zero handle).
                // Lookup failures are ignored.
                var pHwd = WinAPI.FindWindow(null, string.Format(CommonResource.MainTitleFormat, CommonResource.OperatorWelcome, Config.AccountID, Config.OperatorName));
                if (pHwd != 0)
                {
                    WinAPI.SetForegroundWindow(pHwd);
                }
            }
            catch
            {
            }
            if (!Focused)
            {
                Focus();
            }
            BringToFront();
            Refresh();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void StartBackgroundWork()
        {
            // Fire-and-forget: the caller does not wait for DoBackgroundWork and gets no result or
            // exception from it.
            new Action(DoBackgroundWork).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenBlockStatus(MessageItem msg, SessionItem session)
        {
            try
            {
                // mcontent is expected to be JSON for BlockStatusMsg. A null result stops
                // processing before the cache is touched.
                var block = JsonConvert.DeserializeObject<BlockStatusMsg>(msg.mcontent);
                if (block == null) return;
                // Only the cached session of this visitor (by sessid) gets the block flags.
                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> {
                    { "goblack", block.gomess },
                    { "blackcome", block.govivisitor }
                }, $"sessid='{EscapeSqlValue(session.sessid)}'");
                // The cache update above still happens even when the form has no handle or is
                // disposed; only the UI push is skipped.
                if (!IsHandleCreated || IsDisposed) return;
                Invoke(new Action(() =>
                {
                    // Two messages go to the first page in formList. Type 0 carries gomess and
                    // type 1 carries govivisitor as newStatus, and both use govivisitor for
                    // allvisitor. Example: gomess=1, govivisitor=0 gives type 0 newStatus true and
                    // type 1 newStatus false, both with allvisitor false.
                    formList[formList.Keys.ElementAt(0)].SendJSMess("updateVisitorBlackListStatus", "{'type':0,'newStatus':" + (block.gomess == 1 ? "true" : "false") + ",'allvisitor':" + (block.govivisitor == 1 ? "true" : "false") + ",'sessid':'" + session.sessid + "'}");
                    formList[formList.Keys.ElementAt(0)].SendJSMess("updateVisitorBlackListStatus", "{'type':1,'newStatus':" + (block.govivisitor == 1 ? "true" : "false") + ",'allvisitor':" + (block.govivisitor == 1 ? "true" : "false") + ",'sessid':'" + session.sessid + "'}");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("异常：" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void UpdateSendMessage(string clientmsgid, int state, SessionItem session)
        {
            try
            {
                int newState;

                // Status 58 maps to cached state 2, and every other status maps to 0. For example,
                // 58 gives 2 and 57 gives 0.
                if (state == 58)
                {
                    newState = 2;
                }
                else
                {
                    newState = 0;
                }
                // The cache is updated before the UI, so the display reflects the stored state.
                MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object> {
                    { "state", newState}
                }, $"msgid='{EscapeSqlValue(clientmsgid)}'");
                // Invoke blocks the calling thread until UpdateMessageState has run on the UI
                // thread.
                Invoke(new Action(() => UpdateMessageState(clientmsgid, newState, session)));
            }
            catch (Exception ex)
            {
                LogHelper.Log("异常：" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OpenTransfer(MessageItem msg)
        {
            try
            {
                // Only transfers sent by the current operator are recorded; others return
                // silently.
                var valid = msg.mfrom == Config.OperatorID;
                if (!valid) return;
                // Without a cached session the transfer is dropped, because aid and operator1 come
                // from it.
                var session = SessionCacheManager.GetCacheModel<SessionItem>($"sessid='{EscapeSqlValue(msg.sessid)}'", "");
                if (session == null) return;
                TransferItem transfer;
                transfer = new TransferItem();
                transfer.sessid = msg.sessid;
                transfer.fromkefu = msg.mfrom;
                // The target user and handling mode come from the message's parsed content, not
                // from the session.
                transfer.touser = msg.contentobj.to;
                transfer.handle = msg.contentobj.way;
                transfer.aid = session.aid;
                transfer.operator1 = session.operator1;
                transfer.msgid = msg.msgid;
                // The transfer is stored in the session cache first, so RefreshTransferList on the
                // UI thread can read it.
                SessionCacheManager.AddCacheModel<TransferItem>(transfer);
                Invoke(new Action(RefreshTransferList));
            }
            catch (Exception ex)
            {
                LogHelper.Log("异常：" + ex.ToString());
            }
        }

        private static string EscapeSqlValue(object value)
        {
            // Doubles each single quote so the value stays inside the quoted filter literal; for
            // example a'b becomes a''b. A null value yields an empty string.
            return (Convert.ToString(value) ?? string.Empty).Replace("'", "''");
        }
    }
}
