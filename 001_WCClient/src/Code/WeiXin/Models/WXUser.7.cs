/*
 * Loosely typed static helpers that take `object` arguments, cast them to a concrete type (WXMsg,
 * SyncWXMsg, ChatWXUser, Regex results, Hashtable, Image, streams) and then read one member, set
 * one member or forward one call. This lets callers that only hold `object` references build and
 * dispatch chat and sync messages, look up robot reply settings and encode images. A wrong
 * argument type fails at the cast with InvalidCastException. Two nested classes carry state
 * between steps: one saves a contact's icon to disk and points the user at it, and one holds the
 * values used when building a reply.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using WCClient.Code;
using WCClient.Code.WeiXin.Common;
using WCClient.Code.WeiXin.Managers;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        /// <summary>
        /// The `(string)` cast lets a null text through and stores null as the chat's last message
        /// text.
        /// </summary>
        internal static void SetChatLastMsgText(object chatUser, object text)
        {
            ((ChatWXUser)chatUser).LastMsgTxt = (string)text;
        }

        /// <summary>
        /// The argument must be a `Queue&lt;WXMsg&gt;`; a queue of any other element type fails the
        /// cast.
        /// </summary>
        internal static int GetQueueCount(object queue)
        {
            return ((Queue<WXMsg>)queue).Count;
        }

        /// <summary>
        /// Resolves the chat context by user name through GlobalContext; the name is cast to string
        /// before the lookup.
        /// </summary>
        internal static object GetChatContext(object userName)
        {
            return GlobalContext.GetChatContext((string)userName);
        }

        internal static object GetUinUserName(object user)
        {
            return ((WXUser)user).UinUserName;
        }

        /// <summary>
        /// WXMsg and SyncWXMsg each have their own Kind, so separate setters are needed; passing
        /// the wrong message type to either one throws InvalidCastException.
        /// </summary>
        internal static void SetWXMsgKind(object msg, int value)
        {
            ((WXMsg)msg).Kind = value;
        }

        internal static void SetSyncMsgKind(object msg, int value)
        {
            ((SyncWXMsg)msg).Kind = value;
        }

        internal static void SetSyncMsgId(object msg, object value)
        {
            ((SyncWXMsg)msg).MsgId = (string)value;
        }

        internal static void SetSyncMsgContent(object msg, object value)
        {
            ((SyncWXMsg)msg).Content = (string)value;
        }

        internal static void SetSyncMsgCreateTime(object msg, long value)
        {
            ((SyncWXMsg)msg).CreateTime = value;
        }

        internal static void SetSyncMsgType(object msg, int value)
        {
            ((SyncWXMsg)msg).Type = value;
        }

        internal static void SetSyncMsgOwner(object msg, object value)
        {
            ((SyncWXMsg)msg).Owner = (string)value;
        }

        internal static void SetSyncMsgUserInfo(object msg, object value)
        {
            ((SyncWXMsg)msg).UserInfo = (SyncWXUser)value;
        }

        internal static void SetSyncMsgAppMsgType(object msg, int value)
        {
            ((SyncWXMsg)msg).AppMsgType = value;
        }

        internal static object GetMsgFromUserName(object msg)
        {
            return ((WXMsg)msg).FromUserName;
        }

        internal static object GetMatchGroups(object match)
        {
            return ((Match)match).Groups;
        }

        /// <summary>
        /// With Regex, index 0 is the whole match and numbered capture groups start at 1.
        /// </summary>
        internal static object GetGroupAt(object groups, int index)
        {
            return ((GroupCollection)groups)[index];
        }

        /// <summary>
        /// Accepts a Group as well as a Capture, because Group derives from Capture.
        /// </summary>
        internal static object GetCaptureValue(object capture)
        {
            return ((Capture)capture).Value;
        }

        internal static object GetSyncMsgContent(object msg)
        {
            return ((SyncWXMsg)msg).Content;
        }

        internal static void SetSyncMsgGroupUser(object msg, object value)
        {
            ((SyncWXMsg)msg).GroupUser = (string)value;
        }

        internal static object GetSyncMsgGroupUser(object msg)
        {
            return ((SyncWXMsg)msg).GroupUser;
        }

        internal static void SetMsgGroupUser(object msg, object value)
        {
            ((WXMsg)msg).GroupUser = (string)value;
        }

        internal static object GetSyncDataInstance()
        {
            return MiYunSynchData.Instance;
        }

        /// <summary>
        /// Adds the message to the sync data store, usually the instance returned by
        /// GetSyncDataInstance.
        /// </summary>
        internal static void AddSyncMsg(object syncData, object msg)
        {
            ((MiYunSynchData)syncData).AddSyncWXMsg((SyncWXMsg)msg);
        }

        /// <summary>
        /// Calls the received-message delegate directly, so a null handler throws
        /// NullReferenceException; callers must check for subscribers first.
        /// </summary>
        internal static void InvokeMsgReceived(object handler, object msg)
        {
            ((MsgRecvedEventHandler)handler).Invoke((WXMsg)msg);
        }

        internal static object GetWeiXinAppInstance()
        {
            return WeiXinApp.Instance;
        }

        internal static void InvokeMiYunMsgReceived(object app, object msg, object remoteDeviceID)
        {
            ((WeiXinApp)app).MiYunMsgRecved((WXMsg)msg, (string)remoteDeviceID);
        }

        internal static void SetMsgFromUserName(object msg, object value)
        {
            ((WXMsg)msg).FromUserName = (string)value;
        }

        internal static void SetMsgReaded(object msg, bool value)
        {
            ((WXMsg)msg).Readed = value;
        }

        internal static void SetMsgToUserName(object msg, object value)
        {
            ((WXMsg)msg).ToUserName = (string)value;
        }

        internal static void SetMsgType(object msg, int value)
        {
            ((WXMsg)msg).Type = value;
        }

        /// <summary>
        /// Local time, not UTC, so message creation times set with it follow the machine's time
        /// zone.
        /// </summary>
        internal static DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        internal static void SetMsgCreateTime(object msg, DateTime value)
        {
            ((WXMsg)msg).CreateTime = value;
        }

        internal static void SetMsgId(object msg, object value)
        {
            ((WXMsg)msg).MsgId = (string)value;
        }

        internal static void SetMsgStatus(object msg, int value)
        {
            ((WXMsg)msg).Status = value;
        }

        internal static void SetMsgIsRobotReply(object msg, int value)
        {
            ((WXMsg)msg).IsRobotReply = value;
        }

        internal static object GetRobotEnterReply()
        {
            return WeiXinApp.RobotEnterReply;
        }

        internal static void SetMsgContent(object msg, object value)
        {
            ((WXMsg)msg).Content = (string)value;
        }

        internal static object GetRobotReceiveSoundReply()
        {
            return WeiXinApp.RobotReceiveSoundReply;
        }

        internal static int GetRobotAutoReplyOnce()
        {
            return WeiXinApp.RobotAutoReplyOnce;
        }

        internal static object GetKnowledgeAnswer(object knowledge)
        {
            return ((Knowledge)knowledge).answer;
        }

        internal static object GetRobotNoAnswerReply()
        {
            return WeiXinApp.RobotNoAnswerReply;
        }

        internal static object NotifyWxStatus(object service, object fromUser, object toUser)
        {
            return ((ChatService)service).WxStatusNotify((string)fromUser, (string)toUser);
        }

        internal static object GetDefenderGroups()
        {
            return Config.DefenderGroups;
        }

        internal static object GetGroupReplyGroups()
        {
            return Config.GroupReplyGroups;
        }

        /// <summary>
        /// Blocks the calling thread for the given time.
        /// </summary>
        internal static void SleepMilliseconds(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }

        internal static object DownloadPicture(object url)
        {
            return GlobalHelper.DownLoadPic((string)url);
        }

        internal static object GetFileSystemName(object info)
        {
            return ((FileSystemInfo)info).Name;
        }

        internal static void SetMsgFileName(object msg, object value)
        {
            ((WXMsg)msg).FileName = (string)value;
        }

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException when the file does not exist.
        /// </summary>
        internal static long GetFileLength(object info)
        {
            return ((FileInfo)info).Length;
        }

        internal static void SetMsgFileSize(object msg, object value)
        {
            ((WXMsg)msg).FileSize = (string)value;
        }

        /// <summary>
        /// Used before AddToHashtable, because Hashtable.Add throws ArgumentException on a
        /// duplicate key.
        /// </summary>
        internal static bool HashtableContainsKey(object table, object key)
        {
            return ((Hashtable)table).ContainsKey(key);
        }

        internal static object GetResizedImage(object image, int maxWidth)
        {
            return WCClient.Code.Common.CImageLibrary.GetOutputSizeImage((Image)image, maxWidth);
        }

        internal static object GetJpegFormat()
        {
            return ImageFormat.Jpeg;
        }

        /// <summary>
        /// Together with GetJpegFormat, ConvertStreamToBytes and ToBase64Text, this forms the chain
        /// that turns an image into Base64 text: save to a stream, copy out its bytes, then encode
        /// them.
        /// </summary>
        internal static void SaveImageToStream(object image, object stream, object format)
        {
            ((Image)image).Save((Stream)stream, (ImageFormat)format);
        }

        /// <summary>
        /// Only a MemoryStream works here; any other stream type fails the cast.
        /// </summary>
        internal static object ConvertStreamToBytes(object stream)
        {
            return ((MemoryStream)stream).ToArray();
        }

        /// <summary>
        /// Convert.ToBase64String throws ArgumentNullException on null; a 3-byte array becomes 4
        /// characters.
        /// </summary>
        internal static object ToBase64Text(object bytes)
        {
            return Convert.ToBase64String((byte[])bytes);
        }

        internal static void AddToHashtable(object table, object key, object value)
        {
            ((Hashtable)table).Add(key, value);
        }

        internal static void DisposeObject(object disposable)
        {
            ((IDisposable)disposable).Dispose();
        }

        /// <summary>
        /// As with InvokeMsgReceived, a null delegate throws NullReferenceException.
        /// </summary>
        internal static void InvokeMsgSent(object handler, object msg)
        {
            ((MsgSentEventHandler)handler).Invoke((WXMsg)msg);
        }

        internal static void InvokeMiYunMsgSend(object app, object msg, object remoteDeviceID)
        {
            ((WeiXinApp)app).MiYunMsgSend((WXMsg)msg, (string)remoteDeviceID);
        }

        internal static object GetMsgToUserName(object msg)
        {
            return ((WXMsg)msg).ToUserName;
        }

        /// <summary>
        /// Holds the icon file path and the user so SaveIcon can run later, for example on another
        /// thread, with everything it needs.
        /// </summary>
        private sealed class IconFetchState
        {
            public string iconfile;

            public WXUser User;

            /// <summary>
            /// If no chat service is registered for the user's owner, it returns without doing
            /// anything. If the icon file already exists on disk, it only points headImage at it,
            /// so no download happens. Otherwise it fetches an image from the service and saves it
            /// as JPEG. Any exception is logged and not rethrown, so a failed fetch leaves
            /// headImage unchanged.
            /// </summary>
            internal void SaveIcon()
            {
                try
                {
                    ChatService service = GlobalService.GetService(User.Owner);
                    if (service == null)
                    {
                        return;
                    }
                    if (File.Exists(iconfile))
                    {
                        // headImage is built from FriendID plus a fixed suffix, not from iconfile,
                        // so both must name the same file.
                        User.headImage = User.FriendID + LookupString(18646);
                        return;
                    }
                    Image image;
                    // Which service call is used depends on whether the account text contains the
                    // looked-up marker string.
                    if (User.userAccount.Contains(LookupString(20806)))
                    {
                        image = service.GetHeadImg(User.userAccount);
                    }
                    else
                    {
                        image = service.GetIcon(User.userAccount);
                    }
                    // A null image means nothing was fetched, so nothing is saved and headImage
                    // stays unchanged.
                    if (image != null)
                    {
                        image.Save(iconfile, ImageFormat.Jpeg);
                        User.headImage = User.FriendID + LookupString(18646);
                    }
                }
                catch (Exception ex)
                {
                    WCClient.Code.Common.LogHelper.Log(LookupString(414508) + ex.ToString());
                }
            }

            /// <summary>
            /// Resolves text by numeric id from the shared string table.
            /// </summary>
            private static string LookupString(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class ReplyClosure
        {
            /// <summary>
            /// The reply message being built.
            /// </summary>
            public WXMsg answer;

            /// <summary>
            /// The knowledge entry the reply is taken from; its answer field supplies the reply
            /// text.
            /// </summary>
            public Knowledge kitem;

            /// <summary>
            /// The enclosing chat state that this reply belongs to.
            /// </summary>
            public WXUser.ChatClosure Chat;
        }
    }
}
