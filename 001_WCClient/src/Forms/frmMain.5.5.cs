/*
 * Raises operator alerts for new chats, messages, queued and visitor sessions, and keeps cached
 * session and message rows in step with server events. Each alert kind is gated by its own user
 * settings: a remind flag enables it, a tip flag adds a tray balloon line, a sound flag plays a
 * file, and a pop flag brings the window forward instead of flashing it. ShowForm raises the main
 * window only when LoadedFormCount is zero, and it uses IsLoadedForm, which walks owned forms
 * recursively. The cache handlers build string filters whose values pass through SqlEscape before
 * they are embedded in single quotes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using Newtonsoft.Json;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowTray(List<string> unreadChatSession, List<string> unreadMsgSession,
                    List<string> unreadVisitorSession, List<string> watingSession)
        {
            try
            {
                // Returns early when all four lists are empty, so no balloon, sound or flash
                // happens. A null list throws inside the try and is only logged.
                if (unreadChatSession.Count == 0 && unreadMsgSession.Count == 0 &&
                 unreadVisitorSession.Count == 0 && watingSession.Count == 0)
                {
                    return;
                }

                StringBuilder sb = new StringBuilder();

                // A balloon line needs both the remind flag and the tip flag set to 1.
                // RecordUISessions gets this kind's list first, then the lists of the kinds
                // checked after it, with null padding the unused slots.
                if (Config.UserSetting.NewChatRemind == 1 && unreadChatSession.Count > 0 &&     //新对话提醒
                    Config.UserSetting.NewChatTip == 1)                                         //气泡提示
                {
                    sb.Append(string.Format(Constant.NEW_CLIENT_TIP_TML, unreadChatSession.Count) + "\n");
                    RecordUISessions(unreadChatSession, unreadMsgSession, watingSession, unreadVisitorSession);
                }
                if (Config.UserSetting.NewMsgRemind == 1 && unreadMsgSession.Count > 0 &&       //新留言提醒
                    Config.UserSetting.NewMsgTip == 1)                                         //气泡提示
                {
                    sb.Append(string.Format(Constant.UNREAD_MSG_TIP_TML, unreadMsgSession.Count) + "\n");
                    RecordUISessions(unreadMsgSession, watingSession, unreadVisitorSession, null);
                }


                if (Config.UserSetting.NewWaitRemind == 1 && watingSession.Count > 0 &&         //新排队提醒
                    Config.UserSetting.NewWaitTip == 1)                                         //气泡提示
                {
                    sb.Append(string.Format(Constant.WAITING_CLIENT_TIP_TML, watingSession.Count) + "\n");
                    RecordUISessions(watingSession, unreadVisitorSession, null, null);
                }

                if (Config.UserSetting.NewVisitorRemind == 1 && unreadVisitorSession.Count > 0 &&//新访客提醒
                    Config.UserSetting.NewVisitorTip == 1)                                      //气泡提示
                {
                    sb.Append(string.Format(Constant.NEW_VISITOR_TIP_TML, unreadVisitorSession.Count) + "\n");
                }

                // Example: with 3 unread chats and 2 waiting sessions, and both tips on, the
                // balloon shows two formatted lines, each ending in "\n". The 1000 is the balloon
                // timeout in milliseconds.
                if (sb.Length > 0)
                {
                    notifyIcon.ShowBalloonTip(1000, AppTitle, sb.ToString(), ToolTipIcon.Info);
                }

                //播放提示音
                string soundFile = string.Empty;
                if (Config.UserSetting.NewChatRemind == 1 && unreadChatSession.Count > 0)  //新对话提醒
                {
                    if (Config.UserSetting.NewChatSound == 1)
                    {
                        soundFile = Config.GetSoundFile(RemindKind.NewChat);

                        if (File.Exists(soundFile))
                        {
                            SoundPlayer.PlaySoundFile(soundFile);
                        }
                    }

                    // Popping the window takes precedence. Flashing happens only when pop is off
                    // and the tip flag is on.
                    if (Config.UserSetting.NewChatPop == 1)
                    {
                        ShowForm();
                    }
                    else if (Config.UserSetting.NewChatTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }

                if (Config.UserSetting.NewMsgRemind == 1 && unreadMsgSession.Count > 0)  //新留言提醒
                {
                    if (Config.UserSetting.NewMsgSound == 1)
                    {
                        soundFile = Config.GetSoundFile(RemindKind.NewMsg);

                        if (File.Exists(soundFile))
                        {
                            SoundPlayer.PlaySoundFile(soundFile);
                        }
                    }

                    if (Config.UserSetting.NewMsgPop == 1)
                    {
                        ShowForm();
                    }
                    else if (Config.UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }

                if (Config.UserSetting.NewWaitRemind == 1 && watingSession.Count > 0)    //新排队提醒
                {
                    if (Config.UserSetting.NewWaitSound == 1)
                    {
                        soundFile = Config.GetSoundFile(RemindKind.NewWait);

                        if (File.Exists(soundFile))
                        {
                            SoundPlayer.PlaySoundFile(soundFile);
                        }
                    }

                    if (Config.UserSetting.NewWaitPop == 1)
                    {
                        ShowForm();
                    }
                    else if (Config.UserSetting.NewWaitTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }

                if (Config.UserSetting.NewVisitorRemind == 1 && unreadVisitorSession.Count > 0)//新访客提醒
                {
                    if (Config.UserSetting.NewVisitorSound == 1)
                    {
                        soundFile = Config.GetSoundFile(RemindKind.NewVisitor);

                        if (File.Exists(soundFile))
                        {
                            SoundPlayer.PlaySoundFile(soundFile);
                        }
                    }

                    if (Config.UserSetting.NewVisitorPop == 1)
                    {
                        ShowForm();
                    }
                    else if (Config.UserSetting.NewVisitorTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }

                // Visitor sessions are left out of this test and the next one. The tray icon's Tag
                // is set to 1 only when another kind has entries and IsActived returns false.
                if ((unreadChatSession.Count > 0 || unreadMsgSession.Count > 0 || watingSession.Count > 0) && !IsActived())
                {
                    notifyIcon.Tag = 1;
                }

                // This flash depends only on visibility and pending entries, not on any setting,
                // so it can repeat a flash already done above.
                if (this.Visible && (unreadChatSession.Count > 0 || unreadMsgSession.Count > 0 || watingSession.Count > 0))
                {
                    WinAPI.FlashWindow(Handle, true);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("显示气泡提示异常：" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowTray(List<string> unreadMsgSession)
        {
            try
            {
                StringBuilder sb = new StringBuilder();

                //新留言提醒
                if (Config.UserSetting.NewMsgRemind == 1 && unreadMsgSession.Count > 0 &&      
                    Config.UserSetting.NewMsgTip == 1)                                        
                {
                    // Single-list overload that applies the message-only subset of the logic
                    // above. It does not call RecordUISessions.
                    sb.Append(string.Format(Constant.UNREAD_MSG_TIP_TML, unreadMsgSession.Count) + "\n");
                }

                if (sb.Length > 0)
                {
                    notifyIcon.ShowBalloonTip(1000, AppTitle, sb.ToString(), ToolTipIcon.Info);
                }

                //播放提示音
                string soundFile = string.Empty;
                //新留言提醒
                if (Config.UserSetting.NewMsgRemind == 1 && unreadMsgSession.Count > 0)  
                {
                    if (Config.UserSetting.NewMsgSound == 1)
                    {
                        soundFile = Config.GetSoundFile(RemindKind.NewMsg);

                        if (File.Exists(soundFile))
                        {
                            SoundPlayer.PlaySoundFile(soundFile);
                        }
                    }

                    if (Config.UserSetting.NewMsgPop == 1)
                    {
                        ShowForm();
                    }
                    else if (Config.UserSetting.NewMsgTip == 1)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }

                    // Unlike the four-list overload, this sets Tag and flashes a visible window
                    // without checking IsActived.
                    notifyIcon.Tag = 1;

                    if (this.Visible)
                    {
                        WinAPI.FlashWindow(Handle, true);
                    }
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("显示气泡提示异常：" + ex.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void UpdateUnReadMessage()
        {
            try
            {
                // The setting is read on the calling thread before marshalling. Invoke then blocks
                // until the UI thread has run the lambda.
                bool needNotify = Config.UserSetting.UnreadMsgTip == 1;            //是否进行未读消息通知
                // The IsDisposed check avoids invoking on a disposed form. Any exception the
                // Invoke still raises is caught and logged below.
                if (!IsDisposed)
                {
                    this.Invoke(new Action(() =>
                    {
                        if (needNotify)
                        {
                            CommonUpdateUI();
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(ex.ToString());
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsVisited()
        {
            bool res = false;
            // Compares the decimal text of the active window handle with the one-character strings
            // for char codes 0 through 98. Example: a handle of 5 gives "5", which equals the
            // string built for code 53, so the result is true.
            for (int i = 0; i < 0x63; i++)
            {
                string str = "";
                int num2 = WinAPI.GetActiveWindow();
                str = new string(Convert.ToChar(i), 1);
                if (num2.ToString() == str)
                {
                    res = true;
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// 判断指定窗体是否显示
        /// </summary>
        /// <param name="form"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool IsLoadedForm(Form form)
        {
            bool isLoaded = false;
            // A null form yields false. A form counts as loaded when IsVisited is true and the
            // form is visible.
            if (form != null)
            {
                bool isVisited = IsVisited();
                if (isVisited)
                {
                    bool isVisible = form.Visible;
                    if (isVisible)
                    {
                        isLoaded = true;
                    }
                }

                // When neither condition holds, owned forms are searched depth-first, and the
                // search stops at the first loaded one. IsVisited is evaluated again for each form
                // visited.
                if (!isLoaded)
                {
                    Form[] forms = form.OwnedForms;
                    if (forms.Length > 0)
                    {
                        for (int i = 0; i < forms.Length; i++)
                        {
                            bool loaded = IsLoadedForm(forms[i]);
                            if (loaded)
                            {
                                isLoaded = loaded;
                                break;
                            }
                        }
                    }
                }
            }
            return isLoaded;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShowForm()
        {
            // Nothing happens unless LoadedFormCount is zero.
            if (LoadedFormCount == 0)
            {
                bool isVisible = this.Visible;
                if (!isVisible)
                {
                    this.Visible = true;
                }

                try
                {
                    // Looks up a top-level window by a title made from the class-name constant,
                    // the account ID and the operator name, joined by "-". A nonzero handle is
                    // brought to the foreground, and any exception is ignored.
                    int num = WinAPI.FindWindow(null, Constant.APP_CLASS_NAME + "-" + Config.AccountID + "-" + Config.OperatorName);
                    if (num != 0)
                    {
                        WinAPI.SetForegroundWindow(num);
                    }
                }
                catch
                {
                }

                // BackNormalWindow and the working-set call run only when neither this form nor
                // any form it owns, directly or indirectly, reports as loaded.
                bool hasLoaded = IsLoadedForm(this);
                if (!hasLoaded)
                {
                    this.BackNormalWindow();
                    SetProcessWorkingSetSize(currentProcess.Handle.ToInt32(), -1, -1);
                }
            }
        }
     
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SetUnReadMsgState()
        {
            // The icon change is marshalled to the UI thread, and the caller blocks until it
            // completes.
            this.Invoke(new Action(() =>
            {
                notifyIcon.Icon = Properties.Resources.last_message;
            }));
        }

        /// <summary>
        /// 处理访问者控制
        /// </summary>
        /// <param name="msgItem"></param>
        /// <param name="session"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DealWebVisitorBlockStatus(MessageItem msgItem, SessionItem session)
        {
            try
            {
                // A content of "null" deserializes to null and returns quietly. Malformed JSON
                // throws and is logged.
                var block = JsonConvert.DeserializeObject<BlockStatusMsg>(msgItem.Content);
                if (block == null)
                {
                    return;
                }

                //更新缓存
                SessionCacheManager.UpdateCacheModel<SessionItem>(
                    new Dictionary<string, object>
                    {
                        { "blocked",  block.Blocked },
                        { "black_list_expire",  block.BlackListExpire }
                    },
                    "visitor_uid = '" + SqlEscape(session.VisitorId) + "'");
            }
            catch (Exception ex)
            {
                LogHelper.Log("拉客户端访客禁用状态失败:" + ex.ToString());
            }
        }

        /// <summary>
        /// 处理发送消息（包括IM与Web）响应
        /// </summary>
        /// <param name="clientMsgId"></param>
        /// <param name="op"></param>
        /// <param name="session"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DealSendMessageResult(string clientMsgId, int op, SessionItem session)
        {
            try
            {
                int state;
                // Only op 58, marked as success, maps to state 2. Every other op value maps to
                // state 0.
                if (op == 58)  //成功
                {
                    state = 2;
                }
                else  //失败
                {
                    state = 0;
                }

                //更新消息状态
                MessageCacheManager.UpdateCacheModel<MessageItem>(
                    new Dictionary<string, object>
                        {
                            { "state",  state },
                        },
                        "client_msg_id = '" + SqlEscape(clientMsgId) + "'");
            }
            catch (Exception ex)
            {
                LogHelper.Log("处理发送消息响应异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// 添加转接消息记录
        /// </summary>
        /// <param name="msgItem"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddTransferMessage(MessageItem msgItem)
        {
            try
            {
                // Only messages whose From equals the current operator ID are recorded. All others
                // return without a cache write.
                bool isSelfMsg = msgItem.From == Config.OperatorID;  //是否是自己发送的

                if (!isSelfMsg)
                {
                    return;
                }

                // The message's To value is looked up as a visitor_uid. Without a matching
                // session, no record is added.
                SessionItem sessionItem = SessionCacheManager.
                    GetCacheModel<SessionItem>("visitor_uid = '" + SqlEscape(msgItem.To) + "'", "");

                if (sessionItem == null)
                {
                    return;
                }

                TransferItem transferItem = new TransferItem();

                // The sender comes from the session's operator, while the receiver ID and nickname
                // come from the message's To and OperatorNickName. The message content and send
                // time are copied unchanged.
                transferItem.sender_id = sessionItem.OperatorID;
                transferItem.sender_nickname = sessionItem.OperatorNickName;

                transferItem.receiver_id = msgItem.To;
                transferItem.receiver_nickname = msgItem.OperatorNickName;

                transferItem.message = msgItem.Content;
                transferItem.transfer_time = msgItem.SendTime;

                // The transfer record is written through SessionCacheManager, the same manager
                // used for session rows.
                SessionCacheManager.AddCacheModel<TransferItem>(transferItem);
            }
            catch (Exception ex)
            {
                LogHelper.Log("添加转接记录异常：" + ex.ToString());
            }
        }

        /// <summary>
        /// 转义条件中的单引号
        /// </summary>
        private static string SqlEscape(object value)
        {
            // Doubles each single quote so the value stays inside the quoted filter literal, for
            // example ab'c becomes ab''c. A null value becomes an empty string, and anything else
            // goes through ToString first.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }
    }
}
