/*
 * Sets up the per-contact state of a WXUser and starts outgoing chat work, most of it on
 * background delegates. The constructor gives every field a default, creates the collections and
 * then calls RefreshQuestions. SendMsg records a message locally, notifies listeners, and starts
 * network sending and sync in the background; for room contacts it may also start defender or
 * group-reply processing. The file, send-file and resend methods each fill a small context object
 * and run its methods asynchronously. SendDelayedReply waits, builds a robot reply, caches a
 * thumbnail for picture replies in GlobalHelper.MsgImages, and then routes the reply to SendFile
 * or SendMsg.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.IO;
using System.Drawing;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Common;

namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        /// <summary>
        /// Runs once per type, so lockObject is a single lock shared by every WXUser instance.
        /// </summary>
        static WXUser()
        {
            lockObject = new object();
        }

        public WXUser()
        {
            Owner = string.Empty;
            msgTime = GetCurrentTime();
            remarkName = string.Empty;
            sendTicks = 0L;
            IconReady = false;
            headImage = string.Empty;
            friendIdText = string.Empty;
            memberIdText = string.Empty;
            spareText = string.Empty;
            RobotMode = false;
            RobotReceived = false;
            NoAnswerCount = 0;
            SoundAnswerCount = 0;
            AcceptReply = false;
            IsOwner = 0;
            checkedState = false;
            AutoreplyTimeoutCount = 0;
            GroupUserInfoLoaded = false;
            IsCall = false;
            // Each instance gets its own reader-writer lock, unlike the static lockObject.
            cacheLock = new System.Threading.ReaderWriterLockSlim();
            messageHistory = new List<WXMsg>();
            ignoreList = new List<string>();
            GroupMembers = new Dictionary<string, WXUser>();
            messageQueue = new Queue<WXMsg>();
            defenderKeywords = new Dictionary<string, DefenderKeyword>();
            // Called last, after every field above has been given its value.
            RefreshQuestions();
        }

        #region ----Function----
        public void SendMsg(WXMsg msg, bool showOnly)
        {
            var sender = new ChatMessageSender();
            sender.User = this;
            sender.msg = msg;
            // The kind is set before the message is sent, stored or passed to any listener.
            SetWXMsgKind(sender.msg, 0);

            // With showOnly true, nothing goes over the network, but the message is still added to
            // history, timestamps and notifications below.
            if (!showOnly)
            {
                // Delegate BeginInvoke runs SendChatMessage on a thread-pool thread and returns at
                // once, so sending overlaps the local work that follows.
                new Action(sender.SendChatMessage).BeginInvoke(null, null);
            }

            AddMsgToALL(sender.msg);
            // The contact's last-message time becomes this message's creation time.
            msgTime = sender.msg.CreateTime;

            if (msgSentHandler != null)
            {
                InvokeMsgSent(msgSentHandler, sender.msg);
            }

            // Uin is passed when it has a value; otherwise Owner is used as the account key.
            InvokeTelsaRenMsgSend(GetWeiXinAppInstance(), sender.msg, string.IsNullOrEmpty(Uin) ? Owner : Uin);

            // The defender runs only for text messages (type 1) with content, in a room contact
            // whose IsOwner is 1, and only when defender groups are configured.
            if (sender.msg.MsgType == 1
                && !string.IsNullOrEmpty(sender.msg.Content)
                && isRoomContact()
                && IsOwner == 1
                && !string.IsNullOrEmpty((string)GetDefenderGroups()))
            {
                ChatContext context = (ChatContext)GetChatContext(Owner);
                RunDefender(sender.msg, context, (string)GetMsgToUserName(sender.msg));
            }

            // Type 10000 messages in a room start group-reply handling, but only when reply groups
            // are configured.
            if (sender.msg.MsgType == 10000
                && isRoomContact()
                && !string.IsNullOrEmpty((string)GetGroupReplyGroups()))
            {
                ChatContext context = (ChatContext)GetChatContext(Owner);
                RunMessageHandler(sender.msg, context);
            }

            // Sync processing is started after every local update above.
            new Action(sender.ProcessSyncMessage).BeginInvoke(null, null);
        }

        public void SendRemoveMsg()
        {
            SyncWXMsg msg = new SyncWXMsg();
            SetSyncMsgKind(msg, 0);
            // The id and the create time come from two separate GetCurrentTime calls, so their
            // tick values can differ slightly.
            SetSyncMsgId(msg, GetCurrentTime().Ticks.ToString());
            SetSyncMsgContent(msg, "");
            SetSyncMsgCreateTime(msg, GetCurrentTime().Ticks);
            SetSyncMsgType(msg, 0);
            SetSyncMsgOwner(msg, Owner);
            SetSyncMsgUserInfo(msg, SyncUser);
            SetSyncMsgContent(msg, "");

            AddSyncMsg(GetSyncDataInstance(), msg);
        }

        public void SendFileMsg(WXMsg msg, string filename = "")
        {
            var context = new SendFileMsgContext();
            context.User = this;
            context.msg = msg;
            context.filename = filename;
            // SendAppMsg and AddToChat start concurrently, so neither is ordered before the other.
            new Action(context.SendAppMsg).BeginInvoke(null, null);
            new Action(context.AddToChat).BeginInvoke(null, null);
        }

        public void SendFile(WXMsg msg, string filepath)
        {
            var context = new SendFileContext();
            context.User = this;
            context.filepath = filepath;
            context.msg = msg;
            new Action(context.UploadFile).BeginInvoke(null, null);
            new Action(context.AddToChat).BeginInvoke(null, null);
        }

        public void ReSendMsg(string msgid)
        {
            var context = new ResendMsgContext();
            context.User = this;
            context.msg = GetMsg(msgid);
            // An unknown msgid returns without doing anything.
            if (context.msg == null) return;
            new Action(context.ResendMessage).BeginInvoke(null, null);
        }

        void RunMessageHandler(WXMsg msg, ChatContext context)
        {
            var handler = new MessageHandler();
            handler.User = this;
            handler.msg = msg;
            handler.context = context;
            try
            {
                // The try block only catches failures in starting the delegate; exceptions thrown
                // inside ProcessMessage are not caught here.
                new Action(handler.ProcessMessage).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                WriteLog(GetText(110192) + ex.ToString());
            }
        }

        void RunDefender(WXMsg msg, ChatContext context, string room)
        {
            var closure = new MessageClosure();
            closure.User = this;
            closure.context = context;
            closure.msg = msg;
            closure.room = room;
            try
            {
                new Action(closure.ProcessDefender).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                WriteLog(GetText(110146) + ex.ToString());
            }
        }

        void SendDelayedReply(int delaySeconds, string content, string fromUserName)
        {
            // Empty content or a non-positive delay returns without sending.
            if (string.IsNullOrEmpty(content)) return;
            if (delaySeconds <= 0) return;

            // Blocks the calling thread, for example 3 seconds gives 3000 ms.
            SleepMilliseconds(delaySeconds * 1000);

            WXMsg msg = new WXMsg();
            SetMsgFromUserName(msg, fromUserName);
            SetMsgReaded(msg, false);
            // The reply goes to this contact's UserName and appears to come from fromUserName.
            SetMsgToUserName(msg, UserName);
            SetMsgType(msg, 1);
            SetMsgCreateTime(msg, GetCurrentTime());
            SetMsgId(msg, GetCurrentTime().Ticks.ToString());
            SetMsgStatus(msg, 0);
            SetMsgIsRobotReply(msg, 1);
            SetMsgContent(msg, content);

            string filepath = string.Empty;
            if (IsPictureContent(msg.Content))
            {
                SetMsgType(msg, 3);
                // The URL is the content with the text of resource 81600 removed; if the download
                // yields no path, the reply is dropped.
                string pictureUrl = msg.Content.Replace(GetText(81600), "");
                filepath = (string)DownloadPicture(pictureUrl);
                if (string.IsNullOrEmpty(filepath)) return;

                FileInfo fileInfo = new FileInfo(filepath);
                SetMsgFileName(msg, GetFileSystemName(fileInfo));
                SetMsgFileSize(msg, GetFileLength(fileInfo).ToString());

                // Holding the table's SyncRoot makes the contains-check and the add one step, so
                // only one thread stores a thumbnail per URL and existing entries are kept.
                lock (GlobalHelper.MsgImages.SyncRoot)
                {
                    if (!HashtableContainsKey(GlobalHelper.MsgImages, pictureUrl))
                    {
                        try
                        {
                            using (Bitmap bitmap = new Bitmap(filepath))
                            using (MemoryStream stream = new MemoryStream())
                            {
                                Image resized = (Image)GetResizedImage(bitmap, 75);
                                SaveImageToStream(resized, stream, GetJpegFormat());
                                // Stores the text of resource 110024 followed by the Base64 of the
                                // JPEG bytes, keyed by the picture URL.
                                AddToHashtable(GlobalHelper.MsgImages, pictureUrl, GetText(110024) + (string)ToBase64Text(ConvertStreamToBytes(stream)));
                            }
                        }
                        catch
                        {
                            // If loading or encoding the image fails, the error is logged and the
                            // whole reply is abandoned, not just the thumbnail.
                            WriteLog(GetText(110068));
                            return;
                        }
                    }
                }
            }

            // Picture replies use the downloaded file path via SendFile; all other replies go
            // through SendMsg with a real network send.
            if (msg.MsgType == 3)
            {
                SendFile(msg, filepath);
            }
            else
            {
                SendMsg(msg, false);
            }
        }

        private static string GetText(int id)
        {
            // Resolves a numeric resource id through the global StringTable lookup and casts the
            // result to string.
            return (string)global::StringTable.ResourceLookup.GetString(id);
        }

        #endregion
    }
}
