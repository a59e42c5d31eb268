/*
 * Handles one incoming message for this user. It checks that a context and user names exist and
 * marks the message read. It then builds a SyncWXMsg copy with adjusted content and a resolved
 * member nickname, queues it with SyncService, records the message locally, raises the receive
 * handler and saves it to history. In robot mode, text or voice from a contact that is neither a
 * brand nor a room gets an automatic reply, sent on a background delegate. Room messages can also
 * go to the owner-command and group-welcome handlers.
 */
using System;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ReceiveMsg(WXMsg msg)
        {
            //新会话
            var chat = new ChatClosure();
            chat.User = this;
            // With no context for Owner, or either user name empty, the method returns before
            // ReadStatus is set.
            chat.context = UserManager.GetContext(Owner);
            if (chat.context == null)
                return;

            if (string.IsNullOrEmpty(UinUserName))
                return;

            if (string.IsNullOrEmpty(chat.context.me.UinUserName))
                return;

            // The read flag is set before the ignore check, so an ignored message is still marked
            // read.
            msg.ReadStatus = 1;

            try
            {
                // This return is inside the try, so an ignored id skips sync, history and every
                // reply path.
                if (ignoreList.Contains(msg.MsgId))
                    return;

                #region 解析消息
                var syncMsg = new SyncWXMsg();
                syncMsg.SyncType = 1;
                syncMsg.MsgId = msg.MsgId;
                syncMsg.Content = msg.Content;
                syncMsg.CreateTime = msg.CreateTime.Ticks;
                syncMsg.MsgType = msg.MsgType;
                syncMsg.Owner = Owner;
                syncMsg.User = SyncUser;
                syncMsg.AppMsgType = msg.AppMsgType;

                // Runs only for a sender name starting with "@@" and only once members are loaded.
                // Group 1 of the member pattern is taken as the member key, and the matched text
                // is cut from the synced content.
                if (msg.FromUserName.StartsWith("@@") && GroupMembers.Count > 0)
                {
                    var memberName = string.Empty;
                    var match = Regex.Match(msg.Content, "MEMBER_PATTERN", RegexOptions.IgnoreCase);
                    if (match.Success)
                    {
                        memberName = match.Groups[1].Value;
                        syncMsg.Content = Regex.Replace(msg.Content, "MEMBER_PATTERN", "", RegexOptions.IgnoreCase);
                        syncMsg.Content = syncMsg.Content.Replace("LINE_BREAK", "NEW_LINE");
                    }

                    // A key not found in GroupMembers leaves MemberName unset on both the sync
                    // copy and the message.
                    if (!string.IsNullOrEmpty(memberName) && GroupMembers.ContainsKey(memberName))
                    {
                        syncMsg.MemberName = GroupMembers[memberName].NickName;
                        msg.MemberName = syncMsg.MemberName;
                    }
                }

                // Type 1 keeps the copied content. Types 10000 and 10002 lose the markup pattern.
                // Type 49 with AppMsgType 2000 keeps its content. Any other type syncs with empty
                // content, while msg.Content itself is left unchanged.
                if (msg.MsgType == 1)
                {
                }
                else if (msg.MsgType == 10000 || msg.MsgType == 10002)
                {
                    syncMsg.Content = Regex.Replace(msg.Content, "MARKUP_PATTERN", "", RegexOptions.IgnoreCase);
                }
                else if (!(msg.MsgType == 49 && msg.AppMsgType == 2000))
                {
                    syncMsg.Content = "";
                }
                #endregion

                SyncService.Instance.AddMsg(syncMsg);
                AddMsgToALL(msg);
                msgTime = msg.CreateTime;

                if (msgReceivedHandler != null)
                    msgReceivedHandler(msg);

                // History is keyed by Uin when it is set, otherwise by Owner.
                MsgHistory.Instance.Save(msg, string.IsNullOrEmpty(Uin) ? Owner : Uin);

                if ((msg.MsgType == 1 || msg.MsgType == 34)
                    && !string.IsNullOrEmpty(msg.Content)
                    && !isBrandContact
                    && !isRoomContact()
                    && chat.context.me.RobotMode)
                {
                    var reply = new ReplyClosure();
                    reply.Chat = chat;
                    reply.answer = new WXMsg();
                    reply.answer.FromUserName = reply.Chat.context.me.UserName;
                    reply.answer.Answered = false;
                    reply.answer.ToUserName = UserName;
                    reply.answer.MsgType = 1;
                    reply.answer.CreateTime = DateTime.Now;
                    reply.answer.FakeMsgId = DateTime.Now.Ticks.ToString();
                    reply.answer.Status = 0;
                    reply.answer.SendType = 1;

                    // Only the first robot-handled message resets both counters and sends the
                    // optional notice, because RobotReceived then stays true.
                    if (!RobotReceived)
                    {
                        NoAnswerCount = 0;
                        SoundAnswerCount = 0;
                        RobotReceived = true;

                        if (!string.IsNullOrEmpty(Config.NoticeRobot))
                        {
                            var msg1 = new WXMsg();
                            msg1.FromUserName = reply.Chat.context.me.UserName;
                            msg1.Answered = false;
                            msg1.ToUserName = UserName;
                            msg1.MsgType = 1;
                            msg1.CreateTime = DateTime.Now;
                            msg1.FakeMsgId = DateTime.Now.Ticks.ToString();
                            msg1.Status = 0;
                            msg1.Content = Config.NoticeRobot.Replace("ROBOT_NAME", Config.RobotName);
                            msg1.SendType = 1;
                            SendMsg(msg1, false);
                        }
                    }
                    reply.kitem = null;

                    // In AnswerMode 1 only the first voice message gets VoiceAnswer. On the second
                    // one, SoundAnswerCount becomes 2, the content is cleared and nothing is sent,
                    // yet msg.Answered is still true.
                    if (msg.MsgType == 34)//voice
                    {
                        reply.answer.Content = Config.VoiceAnswer;
                        msg.Answered = true;
                        SoundAnswerCount++;
                        if (Config.AnswerMode == 1 && SoundAnswerCount > 1)
                            reply.answer.Content = "";
                    }
                    else
                    {
                        // Text follows the same rule through NoAnswerCount, so in AnswerMode 1
                        // only the first text gets DefaultAnswer.
                        NoAnswerCount++;
                        reply.answer.Content = Config.DefaultAnswer;
                        msg.Answered = false;
                        if (Config.AnswerMode == 1 && NoAnswerCount > 1)
                            reply.answer.Content = "";
                    }

                    // StatusNotify runs even when the reply content was cleared.
                    var service = ChatService.Get(Owner);
                    if (service != null)
                        service.StatusNotify(reply.Chat.context.me.UserName, UserName);

                    // ProcessReply runs through the delegate's BeginInvoke, so this method returns
                    // without waiting for the reply.
                    if (!string.IsNullOrEmpty(reply.answer.Content))
                        new Action(reply.ProcessReply).BeginInvoke(null, null);
                }

                // Owner commands are checked only for text in a room contact when IsOwner is 1.
                if (msg.MsgType == 1
                    && !string.IsNullOrEmpty(msg.Content)
                    && isRoomContact()
                    && IsOwner == 1
                    && !string.IsNullOrEmpty(Config.AdminCommand))
                {
                    HandleOwnerCommand(msg, chat.context, msg.FromUserName);
                }

                if ((msg.MsgType == 1 || msg.MsgType == 10000)
                    && isRoomContact()
                    && !string.IsNullOrEmpty(Config.GroupWelcome))
                {
                    HandleGroupMessage(msg, chat.context);
                }
            }
            catch (Exception ex)
            {
                // Any exception after the read flag is logged with its full text and not rethrown.
                LogHelper.Error("RECEIVE_MSG_ERROR" + ex.ToString());
            }
            return;
        }
    }
}
