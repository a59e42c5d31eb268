/*
 * Gathers small casting wrappers that expose WXUser, WXMsg, file, image, hashtable, lock and
 * logging operations through object-typed parameters, plus the state used to send a local file to
 * a contact. FileSendState holds the source file, a picture flag and a SendSession naming sender,
 * recipient and an optional display name. Its ProcessFileSend builds an outgoing WXMsg, stages a
 * copy of the file under the account cache directory, naming it after the message id, and hands
 * that staged path to the recipient's SendFile. Session and SourceFile must be assigned before
 * ProcessFileSend runs.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Business;
using WCClient.Code.Common;
using WCClient.Code.Database;
using WCClient.Code.WeiXin.Event;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin.WXStructure;

namespace WCClient.Code.WeiXin
{
    public partial class WeiXinApp
    {
        private sealed partial class BindingHelpers
        {
            /// <summary>
            /// Each helper here casts its object arguments to the concrete type it needs, so an
            /// argument of another type raises InvalidCastException and a null user or message
            /// raises NullReferenceException on member access.
            /// </summary>
            internal static bool GetIsBrandContact(object user)
            {
                return ((WXUser) user).isBrandContact;
            }

            internal static object FetchChatContext(object userName)
            {
                return GlobalContext.GetChatContext((string) userName);
            }

            internal static object GetUserName(object user)
            {
                return ((WXUser) user).UserName;
            }

            internal static void SetFromUserName(object msg, object value)
            {
                ((WXMsg) msg).FromUserName = (string) value;
            }

            internal static void SetContent(object msg, object value)
            {
                ((WXMsg) msg).Content = (string) value;
            }

            internal static void SetReaded(object msg, bool value)
            {
                ((WXMsg) msg).Readed = value;
            }

            internal static void SetToUserName(object msg, object value)
            {
                ((WXMsg) msg).ToUserName = (string) value;
            }

            internal static void SetType(object msg, int value)
            {
                ((WXMsg) msg).Type = value;
            }

            internal static DateTime GetCurrentTime()
            {
                return DateTime.Now;
            }

            internal static void SetCreateTime(object msg, DateTime value)
            {
                ((WXMsg) msg).CreateTime = value;
            }

            internal static void SetMsgId(object msg, object value)
            {
                ((WXMsg) msg).MsgId = (string) value;
            }

            internal static object GetContent(object msg)
            {
                return ((WXMsg) msg).Content;
            }

            internal static bool IsPicMessage(object content)
            {
                return CheckData.IsPicContent((string) content);
            }

            internal static object LookupString(int id)
            {
                // Passes the id straight to StringTable.ResourceLookup.GDW0hjWIw4Y and returns its
                // result still typed as object, so callers cast it themselves.
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            internal static object ReplaceText(object text, object oldValue, object newValue)
            {
                return ((string) text).Replace((string) oldValue, (string) newValue);
            }

            internal static object DownloadPic(object url)
            {
                return GlobalHelper.DownLoadPic((string) url);
            }

            internal static object GetFileName(object info)
            {
                return ((FileSystemInfo) info).Name;
            }

            internal static void SetFileName(object msg, object value)
            {
                ((WXMsg) msg).FileName = (string) value;
            }

            internal static long GetFileLength(object info)
            {
                return ((FileInfo) info).Length;
            }

            internal static void SetFileSize(object msg, object value)
            {
                ((WXMsg) msg).FileSize = (string) value;
            }

            internal static object GetHashtableSyncRoot(object table)
            {
                // Hands out the table's SyncRoot so callers can lock on it before ContainsKey or
                // Add and release it later through ReleaseMonitor.
                return ((Hashtable) table).SyncRoot;
            }

            internal static bool HashtableContainsKey(object table, object key)
            {
                return ((Hashtable) table).ContainsKey(key);
            }

            internal static object ResizeImageToWidth(object image, int MAX_WIDTH)
            {
                return CImageLibrary.GetOutputSizeImage((Image) image, MAX_WIDTH);
            }

            internal static object GetJpegFormat()
            {
                return ImageFormat.Jpeg;
            }

            internal static void SaveImage(object image, object stream, object format)
            {
                ((Image) image).Save((Stream) stream, (ImageFormat) format);
            }

            internal static object ToByteArray(object stream)
            {
                return ((MemoryStream) stream).ToArray();
            }

            internal static object ToBase64(object bytes)
            {
                return Convert.ToBase64String((byte[]) bytes);
            }

            internal static object ConcatStrings(object first, object second)
            {
                return string.Concat((string) first, (string) second);
            }

            /// <summary>
            /// Hashtable.Add throws ArgumentException when the key is already present, so callers
            /// check with HashtableContainsKey first.
            /// </summary>
            internal static void AddHashtableEntry(object table, object key, object value)
            {
                ((Hashtable) table).Add(key, value);
            }

            /// <summary>
            /// A value that does not implement IDisposable fails the cast here with
            /// InvalidCastException.
            /// </summary>
            internal static void DisposeObject(object value)
            {
                ((IDisposable) value).Dispose();
            }

            internal static void LogMessage(object message)
            {
                LogHelper.Log((string) message);
            }

            internal static void ReleaseMonitor(object value)
            {
                // Monitor.Exit throws SynchronizationLockException unless the calling thread
                // currently holds the lock on this object, so it must follow a matching enter on
                // the same object.
                Monitor.Exit(value);
            }

            internal static int GetMsgType(object msg)
            {
                return ((WXMsg) msg).Type;
            }

            internal static void SendFileMessage(object user, object msg, object filepath)
            {
                ((WXUser) user).SendFile((WXMsg) msg, (string) filepath);
            }

            /// <summary>
            /// The showOnly flag is passed unchanged to WXUser.SendMsg.
            /// </summary>
            internal static void SendMessage(object user, object msg, bool showOnly)
            {
                ((WXUser) user).SendMsg((WXMsg) msg, showOnly);
            }
        }

        private sealed class SendSession
        {
            /// <summary>
            /// Sender; its UserName becomes FromUserName of the outgoing message.
            /// </summary>
            public WXUser _meUser;
            /// <summary>
            /// Recipient; supplies ToUserName and performs the final SendFile call.
            /// </summary>
            public WXUser _friendUser;
            /// <summary>
            /// Optional display name; when null or empty the source file's own name is used
            /// instead.
            /// </summary>
            public string filerename;
        }

        private sealed class FileSendState
        {
            /// <summary>
            /// Chooses between the picture handling paths and the generic file path in
            /// ProcessFileSend.
            /// </summary>
            public bool ispic;
            public FileInfo SourceFile;
            public SendSession Session;

            #region 处理发送文件

            /// <summary>
            ///     发送本地文件
            /// </summary>
            internal void ProcessFileSend()
            {
                var wXMsg = new WXMsg();
                wXMsg.FromUserName = Session._meUser.UserName;
                wXMsg.Content = "";
                wXMsg.Readed = false;
                wXMsg.ToUserName = Session._friendUser.UserName;
                // Pictures get type 0x2F when the source extension equals LookupString(90708),
                // compared case-insensitively, and 0x03 otherwise; any non-picture gets 0x31.
                wXMsg.Type = ispic
                    ? (string.Compare(LookupString(90708), SourceFile.Extension, true) == 0 ? 0x2F : 0x03)
                    : 0x31;
                wXMsg.AppMsgType = ispic ? 0x00 : 0x06;
                wXMsg.CreateTime = DateTime.Now;
                // The tick count also names the staged file, e.g. ticks 1234 with report.pdf gives
                // 1234.pdf; this reads the clock again, so it can differ slightly from CreateTime.
                wXMsg.MsgId = DateTime.Now.Ticks.ToString();
                wXMsg.FileName = !string.IsNullOrEmpty(Session.filerename) ? Session.filerename : SourceFile.Name;
                wXMsg.FileSize = SourceFile.Length.ToString();

                // The account cache directory is created on demand so the copies below have
                // somewhere to land.
                var text2 = (string) Config.AccountCacheDir;
                if (!Directory.Exists(text2))
                {
                    Directory.CreateDirectory(text2);
                }

                // Appends a subfolder that depends on ispic; text2 is reused and later becomes the
                // full path of the staged file.
                text2 = string.Concat(text2, LookupString(414476),
                    ispic ? LookupString(414494) : LookupString(107418), LookupString(396));
                if (!Directory.Exists(text2))
                {
                    Directory.CreateDirectory(text2);
                }

                if (!ispic)
                {
                    // File.Copy without an overwrite flag throws IOException if a file with this
                    // name already exists.
                    text2 = Path.Combine(text2, wXMsg.MsgId + SourceFile.Extension);
                    File.Copy(SourceFile.FullName, text2);
                }
                else if (wXMsg.Type == 0x2F)
                {
                    // Unlike the non-picture branch, an existing staged copy is kept and the copy
                    // is skipped.
                    text2 = Path.Combine(text2, wXMsg.MsgId + LookupString(90708));
                    if (!File.Exists(text2))
                    {
                        File.Copy(SourceFile.FullName, text2);
                    }
                }
                else
                {
                    // The source is first copied unchanged under one extension, then a converted
                    // version is written under a second extension, and that second path is what
                    // gets sent.
                    File.Copy(SourceFile.FullName, Path.Combine(text2, wXMsg.MsgId + LookupString(96048)));
                    text2 = Path.Combine(text2, wXMsg.MsgId + LookupString(18646));
                    // Conversion is skipped only when the source already has the target extension
                    // and the target file exists; in every other case CImageLibrary.ToJPG
                    // re-encodes the source.
                    if (string.Compare(LookupString(18646), SourceFile.Extension, true) != 0 || !File.Exists(text2))
                    {
                        var image = (Image) CImageLibrary.ToJPG(SourceFile.FullName);
                        CImageLibrary.SaveFile(text2, image);
                    }
                }

                // The recipient sends the staged copy, not the original file, together with the
                // prepared message.
                Session._friendUser.SendFile(wXMsg, text2);
            }

            #endregion

            /// <summary>
            /// Casts the lookup result to string for use in comparisons and path building.
            /// </summary>
            private static string LookupString(int id)
            {
                return (string) StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
}
