/*
 * Wraps single operations behind static, object-typed helpers, and sends or records chat messages
 * for one user. Each MessageHandler helper casts its arguments to the real type and does one step:
 * reading group-reply settings, getting or setting WXMsg fields, string and regex work, file and
 * directory checks, image conversion and Base64 encoding, Hashtable access, releasing a monitor,
 * sleeping, and status notification. ChatMessageSender keeps a message and its user in two public
 * fields, and both must be set before either instance method runs. SendChatMessage sends through
 * the owner's ChatService and marks the message 1 or 5. ProcessSyncMessage copies the message into
 * a SyncWXMsg and passes it on.
 */
using System.Runtime.CompilerServices;

using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Threading;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Common;
using System.Collections;
using System.Text.RegularExpressions;
using System.Drawing.Imaging;
using System.Drawing;

namespace WCClient.Code.WeiXin.Models
{
    public partial class WXUser
    {
        private sealed partial class MessageHandler
        {
            /// <summary>
            /// The result is boxed as object, so the type of Config.GroupReplyGroups has to be
            /// recovered by a cast where it is used.
            /// </summary>
            internal static object GetGroupReplyGroups()
            {
                return Config.GroupReplyGroups;
            }

            /// <summary>
            /// With RemoveEmptyEntries, "a,,b" split on ',' gives ["a","b"]; with None it gives
            /// ["a","","b"]. A null separator array makes Split break on whitespace.
            /// </summary>
            internal static object SplitString(object text, object separators, StringSplitOptions options)
            {
                return ((string)text).Split((char[])separators, options);
            }

            internal static object GetUserUin(object user)
            {
                return ((WXUser)user).Uin;
            }

            /// <summary>
            /// Passes the numeric id unchanged to ResourceLookup.GDW0hjWIw4Y and returns its result
            /// as object.
            /// </summary>
            internal static object ResolveById(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            /// <summary>
            /// string.Concat treats a null argument as empty, so ("a", null, "b") yields "ab"; a
            /// non-string argument throws InvalidCastException at the cast.
            /// </summary>
            internal static object ConcatThreeStrings(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }

            internal static int GetMsgType(object msg)
            {
                return ((WXMsg)msg).Type;
            }

            internal static object GetMsgContent(object msg)
            {
                return ((WXMsg)msg).Content;
            }

            /// <summary>
            /// Regex.Match never returns null; a failed match still returns a Match whose Success
            /// is false. A null input or pattern throws ArgumentNullException.
            /// </summary>
            internal static object MatchRegex(object input, object pattern, RegexOptions options)
            {
                return Regex.Match((string)input, (string)pattern, options);
            }

            internal static object GetMatchGroups(object match)
            {
                return ((Match)match).Groups;
            }

            /// <summary>
            /// Index 0 is the whole match and 1 onward are the capture groups; an index past the
            /// last group returns an unsuccessful group instead of throwing.
            /// </summary>
            internal static object GetGroupAt(object groups, int index)
            {
                return ((GroupCollection)groups)[index];
            }

            /// <summary>
            /// An unsuccessful group's Value is the empty string, so check IsGroupSuccess when
            /// empty and missing must be told apart.
            /// </summary>
            internal static object GetCaptureValue(object capture)
            {
                return ((Capture)capture).Value;
            }

            /// <summary>
            /// The replacement may refer to captures such as $1; every match in the input is
            /// replaced.
            /// </summary>
            internal static object ReplaceRegex(object input, object pattern, object replacement, RegexOptions options)
            {
                return Regex.Replace((string)input, (string)pattern, (string)replacement, options);
            }

            /// <summary>
            /// Ordinal replacement of every occurrence; an empty oldValue throws ArgumentException,
            /// and a null newValue deletes the occurrences.
            /// </summary>
            internal static object ReplaceText(object text, object oldValue, object newValue)
            {
                return ((string)text).Replace((string)oldValue, (string)newValue);
            }

            internal static bool IsGroupSuccess(object group)
            {
                return ((Group)group).Success;
            }

            internal static int GetGroupReplyEnable()
            {
                return Config.GroupReplyEnable;
            }

            /// <summary>
            /// The cast needs exactly a List&lt;GroupReplyItem&gt;; any other collection type
            /// throws InvalidCastException.
            /// </summary>
            internal static int GetReplyItemCount(object items)
            {
                return ((List<GroupReplyItem>)items).Count;
            }

            internal static object GetReplyKeywords(object item)
            {
                return ((GroupReplyItem)item).Keywords;
            }

            /// <summary>
            /// Returns the raw configured int; no range check is done here, so its meaning is fixed
            /// by the code that reads it.
            /// </summary>
            internal static int GetGroupReplyMatchMode()
            {
                return Config.GroupReplyMatchMode;
            }

            /// <summary>
            /// IndexOf(string) compares using the current culture; it returns -1 when the value is
            /// absent and 0 for an empty value.
            /// </summary>
            internal static int IndexOfText(object text, object value)
            {
                return ((string)text).IndexOf((string)value);
            }

            internal static object GetReplyContent(object item)
            {
                return ((GroupReplyItem)item).ReplyContent;
            }

            /// <summary>
            /// Culture-sensitive comparison: 0 means equal, null sorts before any string, and two
            /// nulls compare equal.
            /// </summary>
            internal static int CompareText(object first, object second)
            {
                return string.Compare((string)first, (string)second);
            }

            internal static bool IsNullOrEmptyText(object text)
            {
                return string.IsNullOrEmpty((string)text);
            }

            internal static object GetUserName(object user)
            {
                return ((WXUser)user).UserName;
            }

            /// <summary>
            /// The setters cast their value with (string), so a null value is stored as null rather
            /// than rejected.
            /// </summary>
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
            /// Local time, not UTC, so CreateTime values set from this follow the machine's time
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

            internal static void SetMsgContent(object msg, object value)
            {
                ((WXMsg)msg).Content = (string)value;
            }

            internal static bool IsPicContent(object content)
            {
                return CheckData.IsPicContent((string)content);
            }

            internal static object GetCacheImageDir()
            {
                return Config.CacheImageDir;
            }

            internal static bool DirectoryExists(object path)
            {
                return Directory.Exists((string)path);
            }

            /// <summary>
            /// Creates every missing parent directory and does nothing if the path already exists;
            /// the DirectoryInfo is returned boxed.
            /// </summary>
            internal static object CreateDirectoryAt(object path)
            {
                return Directory.CreateDirectory((string)path);
            }

            /// <summary>
            /// If the second part is rooted, Path.Combine returns it alone, e.g. ("cache",
            /// "C:\\x.jpg") gives "C:\\x.jpg".
            /// </summary>
            internal static object CombinePath(object first, object second)
            {
                return Path.Combine((string)first, (string)second);
            }

            internal static bool FileExists(object path)
            {
                return File.Exists((string)path);
            }

            /// <summary>
            /// The argument must be a string[]; null elements count as empty strings.
            /// </summary>
            internal static object ConcatStrings(object values)
            {
                return string.Concat((string[])values);
            }

            internal static bool DownloadRemoteFile(object url, object path)
            {
                return DownLoadFile.DownloadFile((string)url, (string)path);
            }

            internal static void LogMessage(object message)
            {
                LogHelper.Log((string)message);
            }

            /// <summary>
            /// Extension keeps the leading dot, e.g. ".png", and is empty when the name has none.
            /// </summary>
            internal static object GetFileExtension(object info)
            {
                return ((FileSystemInfo)info).Extension;
            }

            /// <summary>
            /// With ignoreCase true, "JPG" and "jpg" compare as 0.
            /// </summary>
            internal static int CompareTextIgnoreCase(object first, object second, bool ignoreCase)
            {
                return string.Compare((string)first, (string)second, ignoreCase);
            }

            internal static object ConvertToJpg(object path)
            {
                return CImageLibrary.ToJPG((string)path);
            }

            internal static object GetFullName(object info)
            {
                return ((FileSystemInfo)info).FullName;
            }

            internal static object GetJpegFormat()
            {
                return ImageFormat.Jpeg;
            }

            /// <summary>
            /// The format argument must be an ImageFormat, such as the value from GetJpegFormat.
            /// </summary>
            internal static void SaveImageToFile(object image, object path, object format)
            {
                ((Image)image).Save((string)path, (ImageFormat)format);
            }

            internal static object GetFileName(object info)
            {
                return ((FileSystemInfo)info).Name;
            }

            internal static void SetMsgFileName(object msg, object value)
            {
                ((WXMsg)msg).FileName = (string)value;
            }

            /// <summary>
            /// Needs a FileInfo, not a DirectoryInfo; Length is in bytes and throws
            /// FileNotFoundException if the file is missing.
            /// </summary>
            internal static long GetFileLength(object info)
            {
                return ((FileInfo)info).Length;
            }

            /// <summary>
            /// FileSize is a string, so a long from GetFileLength must be converted before it is
            /// passed here, or the cast fails.
            /// </summary>
            internal static void SetMsgFileSize(object msg, object value)
            {
                ((WXMsg)msg).FileSize = (string)value;
            }

            internal static object GetResizedImage(object image, int maxWidth)
            {
                return CImageLibrary.GetOutputSizeImage((Image)image, maxWidth);
            }

            internal static void SaveImageToStream(object image, object stream, object format)
            {
                ((Image)image).Save((Stream)stream, (ImageFormat)format);
            }

            /// <summary>
            /// ToArray copies the whole written content whatever the stream's Position is.
            /// </summary>
            internal static object GetStreamBytes(object stream)
            {
                return ((MemoryStream)stream).ToArray();
            }

            /// <summary>
            /// Every 3 bytes become 4 characters with padding, so 10 bytes encode to 16 characters.
            /// </summary>
            internal static object ToBase64(object bytes)
            {
                return Convert.ToBase64String((byte[])bytes);
            }

            internal static object ConcatTwoStrings(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            internal static void DisposeObject(object disposable)
            {
                ((IDisposable)disposable).Dispose();
            }

            /// <summary>
            /// SyncRoot is the object to lock on while several threads share the table; it pairs
            /// with ExitMonitor.
            /// </summary>
            internal static object GetHashtableSyncRoot(object table)
            {
                return ((Hashtable)table).SyncRoot;
            }

            /// <summary>
            /// A null key throws ArgumentNullException.
            /// </summary>
            internal static bool HashtableContainsKey(object table, object key)
            {
                return ((Hashtable)table).ContainsKey(key);
            }

            /// <summary>
            /// Hashtable.Add throws ArgumentException for a key already present, so a duplicate has
            /// to be caught first with HashtableContainsKey under the same SyncRoot lock.
            /// </summary>
            internal static void HashtableAdd(object table, object key, object value)
            {
                ((Hashtable)table).Add(key, value);
            }

            /// <summary>
            /// Must run on the thread that entered the monitor; otherwise it throws
            /// SynchronizationLockException.
            /// </summary>
            internal static void ExitMonitor(object lockObject)
            {
                Monitor.Exit(lockObject);
            }

            internal static int GetGroupReplyInterval()
            {
                return Config.GroupReplyInterval;
            }

            /// <summary>
            /// The value is in milliseconds; 0 yields the rest of the time slice, and negatives
            /// other than -1 throw.
            /// </summary>
            internal static void SleepThread(int milliseconds)
            {
                Thread.Sleep(milliseconds);
            }

            internal static object GetGlobalService(object owner)
            {
                return GlobalService.GetService((string)owner);
            }

            /// <summary>
            /// The owner's service must be a ChatService, or the cast throws; the notify result is
            /// returned as object.
            /// </summary>
            internal static object NotifyWxStatus(object service, object fromUserName, object toUserName)
            {
                return ((ChatService)service).WxStatusNotify((string)fromUserName, (string)toUserName);
            }

            internal static int GetGroupReplyReportEnable()
            {
                return Config.GroupReplyReportEnable;
            }

            internal static object GetGroupReplyReport()
            {
                return Config.GroupReplyReport;
            }

            internal static object GetUserNickName(object user)
            {
                return ((WXUser)user).NickName;
            }
        }

        private sealed partial class ChatMessageSender
        {
            /// <summary>
            /// The message to send or sync; both instance methods read it without a null check.
            /// </summary>
            public WXMsg msg;
            /// <summary>
            /// The message's owner; its Owner string selects the chat service and the chat context.
            /// </summary>
            public WXUser User;

            /// <summary>
            /// 发送消息
            /// </summary>
            internal void SendChatMessage()
            {
                // Starts empty and is filled by SendMsg through ref; after a successful send it
                // holds the server-side message id.
                string RepMsg = string.Empty;
                // The service is looked up by the user's Owner string and cast directly to
                // ChatService.
                ChatService cs = (ChatService)GlobalService.GetService(User.Owner);
                //发送消息
                bool flag = cs.SendMsg(msg.Content, msg.FromUserName, msg.ToUserName, msg.Type, msg.MsgId, ref RepMsg);
                // Status is set before branching so both paths record it: 1 after a successful
                // send, 5 after a failure.
                msg.Status = flag ? 1 : 5;
                if (flag)
                {
                    msg.SvrMsgId = RepMsg;
                    return;
                }
                // With no handler attached, a failure is recorded only in Status, and WeiXinApp is
                // not told either.
                if (User.msgSentResultHandler == null)
                {
                    return;
                }
                User.msgSentResultHandler(msg, 5);
                // Reports under Uin, falling back to Owner when Uin is null or empty, e.g. Uin ""
                // with Owner "abc" reports "abc".
                WeiXinApp.Instance.TelsaRenMsgSentResult(msg, 5, string.IsNullOrEmpty(User.Uin) ? User.Owner : User.Uin);
            }

            /// <summary>
            /// 组装同步消息并保存
            /// </summary>
            internal void ProcessSyncMessage()
            {
                // Any exception while building the record is logged below instead of reaching the
                // caller.
                try
                {
                    ChatContext context = (ChatContext)GlobalContext.GetChatContext(User.Owner);
                    // Stops when there is no context or when either this user or the context's own
                    // user lacks a UinUserName; the null check on context comes first, so
                    // context.me is never read on null.
                    if (context == null || string.IsNullOrEmpty(User.UinUserName) || string.IsNullOrEmpty(context.me.UinUserName))
                    {
                        return;
                    }

                    #region 组装SyncWXMsg，便于保存到数据库中供客户端加载显示

                    SyncWXMsg swm = new SyncWXMsg();
                    swm.Kind = 0;
                    swm.MsgSvrID = msg.MsgId;
                    swm.Content = msg.Content;
                    // Stored as ticks, 100-nanosecond units, so one second of CreateTime equals
                    // 10,000,000.
                    swm.CreateTime = msg.CreateTime.Ticks;
                    swm.MsgType = msg.Type;
                    swm.OwnerUin = User.Owner;
                    EvIuUfIAcxUccTRQC4lq(swm, User.SyncUser);
                    iDSOSqIAMrcPE5sYRB7e(swm, msg.SubType);

                    // Only plain type 1 keeps its full content. Types 10000 and 10002 keep it
                    // minus the pattern matches, and type 49 with SubType 2000 keeps it unchanged.
                    // Every other case is blanked, e.g. Type 3 or Type 49 with SubType 5 gives "".
                    if (msg.Type != 1)
                    {
                        if (msg.Type == 10000 || msg.Type == 10002)
                        {
                            // Matches of the looked-up pattern are deleted, ignoring case.
                            swm.Content = Regex.Replace(msg.Content, (string)JGe3o8IA8h6HC65wXqvY(81766), "", RegexOptions.IgnoreCase);
                        }
                        else if (msg.Type != 49 || msg.SubType != 2000)
                        {
                            swm.Content = "";
                        }
                    }
                    #endregion

                    // The finished SyncWXMsg, with Content already filtered, is passed on together
                    // with the result of FqReYHIAANKJAvfOi22k.
                    gDu0hKIACwOqrFpjt8yG(FqReYHIAANKJAvfOi22k(), swm);
                }
                catch (Exception ex)
                {
                    // The exception's full text, stack trace included, is appended to a looked-up
                    // string and passed on; nothing is rethrown.
                    rn0E95IAKxuaR4HStexn(aAP8ZaIA4AjqkWlWsqJv(JGe3o8IA8h6HC65wXqvY(414716), ex.ToString()));
                }
            }

            internal static object GetChatServiceByName(object owner)
            {
                return GlobalService.GetService((string)owner);
            }

            internal static object GetMsgContent(object msg)
            {
                return ((WXMsg)msg).Content;
            }

            internal static object GetMsgFromUserName(object msg)
            {
                return ((WXMsg)msg).FromUserName;
            }

            internal static object GetMsgToUserName(object msg)
            {
                return ((WXMsg)msg).ToUserName;
            }

            internal static int GetMsgType(object msg)
            {
                return ((WXMsg)msg).Type;
            }

            internal static object GetMsgId(object msg)
            {
                return ((WXMsg)msg).MsgId;
            }

            internal static void SetMsgStatus(object msg, int value)
            {
                ((WXMsg)msg).Status = value;
            }

            internal static void SetMsgSvrMsgId(object msg, object value)
            {
                ((WXMsg)msg).SvrMsgId = (string)value;
            }

            /// <summary>
            /// Invoke on a null handler throws NullReferenceException, so check it first, as
            /// SendChatMessage does.
            /// </summary>
            internal static void InvokeMsgSentResult(object handler, object msg, int status)
            {
                ((MsgSentResultEventHandler)handler).Invoke((WXMsg)msg, status);
            }

            internal static object GetWeiXinAppInstance()
            {
                return WeiXinApp.Instance;
            }

            internal static bool IsNullOrEmptyText(object text)
            {
                return string.IsNullOrEmpty((string)text);
            }

            /// <summary>
            /// Passes the status code and account string straight to
            /// WeiXinApp.TelsaRenMsgSentResult, as SendChatMessage does after a failure.
            /// </summary>
            internal static void NotifyTelsaRenMsgSent(object app, object msg, int status, object userName)
            {
                ((WeiXinApp)app).TelsaRenMsgSentResult((WXMsg)msg, status, (string)userName);
            }

            internal static object GetChatContext(object owner)
            {
                return GlobalContext.GetChatContext((string)owner);
            }

            internal static object GetUserUinUserName(object user)
            {
                return ((WXUser)user).UinUserName;
            }

            /// <summary>
            /// Kind is set as a raw int; ProcessSyncMessage uses 0.
            /// </summary>
            internal static void SetSyncMsgKind(object syncMsg, int value)
            {
                ((SyncWXMsg)syncMsg).Kind = value;
            }
        }
    }
}
