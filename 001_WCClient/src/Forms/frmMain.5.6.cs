/*
 * Reacts to server messages and reminder settings in the main window. New-message reminders can
 * show a tray balloon, play a sound, pop the window or flash it. Before popping the window
 * forward, the code checks for modal dialogs and active chat windows. Reply, transfer,
 * customer-info and interrupt messages update the session, CRM or message caches through
 * where-clauses escaped by SqlText, then run the UI refresh on the form's thread with Invoke.
 * Handlers log and swallow their exceptions.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Resources;
using Net.HtmlUI;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 消息 提示
        /// </summary>
        /// <param name="neednotify"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopNewMessage(List<string> neednotify)
        {
            try
            {
                StringBuilder tip = new StringBuilder();
                // The balloon needs three things: the reminder switch on, at least one message,
                // and the tip setting on. For example, three pending items put 3 into the
                // LNG_NEWMESSAGE format.
                if (Config.UserSetting.NewMsgRemind == 1 && neednotify.Count > 0 && Config.UserSetting.NewMsgTip == 1)
                {
                    tip.Append(String.Format(LNG.GetText("LNG_NEWMESSAGE"), neednotify.Count) + LNG.GetText("LNG_PLEASEACCEPT"));
                }
                // The builder is still empty when any condition above failed, so no balloon is
                // shown then.
                if (tip.Length > 0)
                {
                    this.notifyIcon.ShowBalloonTip(1000, Config.AppTitle, tip.ToString(), ToolTipIcon.Info);
                }

                //音频和弹窗 通知闪动
                string soundFile = string.Empty;
                // Sound, pop-up and flashing all use the same master switch and the non-empty
                // check as the balloon.
                if (Config.UserSetting.NewMsgRemind == 1 && neednotify.Count > 0)
                {
                    if (Config.UserSetting.NewMsgSound == 1)
                    {
                        soundFile = Config.GetSoundFile(RemindKind.NewMsg);

                        // A configured sound file that is missing on disk is skipped silently.
                        if (File.Exists(soundFile))
                        {
                            WCClient.Code.Common.SoundPlayer.PlaySoundFile(soundFile);
                        }
                    }
                    // Popping the window takes priority, so the tip setting only causes a flash
                    // here when pop is off.
                    if (Config.UserSetting.NewMsgPop == 1)
                    {
                        popNewMessage();
                    }
                    else if (Config.UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }

                    notifyIcon.Tag = 1;//是否有消息从闪烁
                    // A visible window is flashed whatever the pop and tip settings are, so it can
                    // be flashed twice in one call.
                    if (this.Visible)
                    {
                        WinAPI.FlashWindow(this.Handle, true);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, so a broken reminder never reaches the caller.
                WCClient.Code.Common.LogHelper.Log("PopNewMessage---------------" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void loadUnreadCount()
        {
            try
            {
                // ispop is false exactly when UnreadMsgTip equals 1, and only that case starts the
                // popup.
                bool ispop = Config.UserSetting.UnreadMsgTip != 1;

                if (!ispop)
                {
                    // Delegate BeginInvoke runs popNotifyMessage on a thread-pool thread, and this
                    // method returns without waiting.
                    new Action(popNotifyMessage).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("LNG_LOADUNREADCOUNT" + ex.ToString());
            }
        }

        /// <summary>
        /// 判断子页面有没有弹窗
        /// </summary>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool hasChildWindow()
        {
            // -1 means no chat or session form was found.
            int topWindow = -1;
            // Scans the application's open forms in order and keeps the first one named frmSession
            // or frmChat.
            for (int i = 0; i < NorrizaApp.MainThread.AppContext.Forms.Count; i++)
            {
                string name = NorrizaApp.MainThread.AppContext.Forms[i].Name;
                if (name == "frmSession" || name == "frmChat")
                {
                    topWindow = i;
                    break;
                }
            }
            if (topWindow == -1)
            {
                return false;
            }
            //子窗口是否为当前活动窗口
            return WinAPI.GetActiveWindow() == NorrizaApp.MainThread.AppContext.Forms[topWindow].Handle.ToInt32();
        }

        /// <summary>
        /// 判断子窗口 有没有 谈框 或者提示性 窗口
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool CheckChildForm(Form form)
        {
            // A modal form counts as an open dialog. Because popNewMessage passes the main form
            // itself, its own Modal flag is checked first.
            if (form.Modal)
            {
                return true;
            }
            bool result = false;
            // Searches owned forms depth-first and stops at the first modal one. A non-modal form
            // with no owned forms gives false.
            for (int i = 0; i < form.OwnedForms.Length; i++)
            {
                result = CheckChildForm(form.OwnedForms[i]);
                if (result)
                {
                    break;
                }
            }
            return result;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void popNewMessage()
        {
            //还原系统栏图标
            restoreNotifyIcon(true);

            // Leaves focus alone when the window is visible, has a modal dialog in its owned tree,
            // and already holds focus.
            if (Visible && CheckChildForm(this) && ContainsFocus)
            {
                return;
            }

            // Setting Visible is checked again right after, and the method returns if the form did
            // not become visible.
            Visible = true;
            if (!Visible)
            {
                return;
            }

            //判断子页面有没有弹窗
            if (hasChildWindow())
            {
                // An active session or chat window keeps focus, so the main window is not brought
                // forward.
                return;
            }

            // Restores the window state stored in lastWindowState, which undoes minimizing before
            // Show.
            WindowState = lastWindowState;
            Show();

            try
            {
                // Finds the top-level window by its full title. The title is built from
                // MainTitleFormat with the app title, account ID and operator name. 0 means no
                // match, and any exception here is ignored.
                int hwnd = WinAPI.FindWindow(null, string.Format(Config.MainTitleFormat, Config.AppTitle, WCClient.Code.Config.AccountID, WCClient.Code.Config.OperatorName));

                if (hwnd != 0)
                {
                    WinAPI.SetForegroundWindow(hwnd);
                }
            }
            catch { }

            if (!Focused)
            {
                Focus();
            }

            // Focus, Activate and BringToFront run in sequence after SetForegroundWindow to raise
            // and activate the form.
            Activate();

            BringToFront();
        }

        /// <summary>
        /// 请求消息数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void loadRecentMessageData()
        {
            //监听服务器 返回消息
            new Action(requestRecentMessages).BeginInvoke(null, null);
        }

        /// <summary>
        /// 客服回复已提交
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MessageReply(MessageItem msg, SessionItem session)
        {
            try
            {
                // msg.data holds the JSON for the block status, and a null result ends processing
                // before the cache is touched.
                BlockStatusMsg item = Newtonsoft.Json.JsonConvert.DeserializeObject<BlockStatusMsg>(msg.data);
                if (item == null) return;

                //状态 更新
                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "BlockMember", item.BlockMember }, { "BlockName", item.BlockName } },
                "where sessionid='{0}'".FormatWith(SqlText(session.SessionId)));


                //更新
                if (IsHandleCreated && !IsDisposed)
                {
                    // Invoke needs a live window handle, so the UI refresh is skipped while the
                    // form has no handle or is disposed. The cache update above still takes
                    // effect.
                    Invoke(new Action(() =>
                    {
                        Scene.UI.HandleBlockSession(session);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("MessageReply---------------" + ex.ToString());
            }
        }

        /// <summary>
        /// 解析 转接 转接回复 转接确认
        /// </summary>
        #region tansfer
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MessageTransfer(MessageItem msg)
        {
            try
            {
                // Only transfer messages whose FromAccount equals the current operator ID are
                // recorded.
                bool fromme = (msg.FromAccount == Config.OperatorID);
                if (!fromme)
                {
                    return;
                }

                // The session is looked up by TargetID. If it is not cached, no transfer record is
                // created.
                SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("where sessionid='{0}'".FormatWith(SqlText(msg.TargetID)), "");
                if (session == null)
                {
                    return;
                }

                // The transfer record combines fields from the message with the cached session's
                // id and divid.
                TransferItem item = new TransferItem();
                item.Sessionid = msg.TargetID;
                item.srcOp = msg.SrcOp;
                item.msgType = msg.MsgType;
                item.Subtatus = msg.Subtatus;
                item.clnumber = session.SessionId;
                item.Sessiondiv = session.divid;
                item.Clientmsg_id = msg.ClientMsgID;

                // The record is stored first so that refreshTransfer, run on the UI thread, can
                // see it.
                SessionCacheManager.AddCacheModel(item);
                //更新
                Invoke(new Action(refreshTransfer));

            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("解析转接---------" + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// 更新 转接提示数量
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void UpdateTransferCount()
        {
            // A null filter counts every cached TransferItem, so 3 rows give the label text
            // 转接中(3). The label is set directly, so this must run on the UI thread.
            int count = SessionCacheManager.GetCacheCount<WCClient.Code.Models.TransferItem>(null);

            lblTransferCount.Text = "转接中(" + count + ")";
        }

        /// <summary>
        /// 接收 更新咨询人 姓名 来自哪里
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MessageCustomInfo(MessageItem msg)
        {
            try
            {
                // msg.data is parsed as a loose JSON object so that only the fields it contains
                // get updated.
                var custInfoItem = JsonConvert.DeserializeObject<JObject>(msg.data);
                if (custInfoItem == null)
                {
                    return;
                }

                // The JSON fields are turned into a dictionary for SessionItem. An empty result
                // means there is nothing to update.
                var upSession = CheckData.JObjectToDic<SessionItem>(custInfoItem);
                if (upSession == null || upSession.Count == 0)
                {
                    return;
                }

                // This session is keyed by the sender's account (FromAccount), not by TargetID as
                // in transfers.
                string where = "where sessionid='{0}'".FormatWith(SqlText(msg.FromAccount));
                // If the update reports failure, the method stops before any UI refresh.
                if (!SessionCacheManager.UpdateCacheModel<SessionItem>(upSession, where))
                {
                    return;
                }

                var session = SessionCacheManager.GetCacheModel<SessionItem>(where, "");
                if (session == null)
                {
                    return;
                }

                // Only a non-empty displayname is copied into the CRM record's name.
                if (upSession.ContainsKey("displayname") && !string.IsNullOrEmpty(upSession["displayname"].ToString()))
                {
                    CRMCacheManager.UpdateCacheModel<CustomItem>(new Dictionary<string, object>() { { "name", upSession["displayname"].ToString() } },
                        "where sessionid='{0}'".FormatWith(SqlText(session.SessionId)));

                    //当前选中的会话 同步客户信息
                    if (!string.IsNullOrEmpty(AppGlobal.CurrentSelected) && string.Compare(AppGlobal.CurrentSelected, session.SessionId) == 0)
                    {
                        CustomItem custom = (CustomItem)session.custom;

                        Invoke(new Action(() =>
                        {
                            Scene.UI.ShowCustomInfo(custom);
                        }));
                    }
                }

                // Every successful update reselects the session so the list shows the new fields.
                Invoke(new Action(() =>
                {
                    Scene.UI.SelectSession(session);
                }));
            }
            catch (Exception e)
            {
                LogHelper.Log("MessageCustomInfo------------" + e.ToString());
            }
        }

        /// <summary>
        /// 会话中断后 回复
        /// </summary>
        #region interrupt and reply
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MessageInterrupt(string clientmsgid, int action, SessionItem session)
        {
            try
            {
                // Action 58 marks the message as missed (state 2). Every other action sets 0,
                // meaning sent normally.
                int state = action == 58 ? 2 : 0;//漏发必送 58 修改状态为漏发 0为正常发送

                //更新发送状态
                MessageCacheManager.UpdateCacheModel<WCClient.Code.Models.MessageItem>(new Dictionary<string, object>() { { "isSendState", state } },
                    "where clientmsgid='{0}'".FormatWith(SqlText(clientmsgid)));

                //更新
                Invoke(new Action(() =>
                {
                    // Both the conversation panel and the session list are refreshed after the
                    // send state changes.
                    Scene.UI.AddMessage(); //控制会话面板
                    Scene.UI.AddMessageMySelf(); //控制会话列表面板 

                    //振动提醒KF选中会话有漏消息了
                    if (!wb.Focused)
                    {
                        // These alerts fire only while wb does not have focus, each under its own
                        // setting.
                        if (Config.UserSetting.LeakMsgUi == 1)
                        {
                            WCClient.Code.Common.WinAPI.FlashWindow(this.Handle, true);
                        }
                        if (Config.UserSetting.LeakMsgSound == 1)
                        {
                            string soundFile = Config.GetSoundFile(RemindKind.LeakMsg);
                            if (File.Exists(soundFile))
                            {
                                WCClient.Code.Common.SoundPlayer.PlaySoundFile(soundFile);
                            }
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("MessageInterrupt出现异常:" + ex.ToString());
            }
        }
        #endregion

        private static string SqlText(object value)
        {
            // Doubles single quotes so the value can sit inside the quoted SQL literals above. For
            // example, a'b becomes a''b, and null becomes an empty string.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }
    }
}
