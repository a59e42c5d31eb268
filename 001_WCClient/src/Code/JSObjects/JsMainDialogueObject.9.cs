/*
 * Prepares a voice message for playback in the embedded page and reports the result back to it.
 * ProcessVoiceMessage reads the request from data and makes sure an MP3 copy of the message exists
 * in the voice cache directory. It reuses a cached file, fetches the bytes from the chat service,
 * or downloads and converts a source file, marks the message as played or read, and fills a
 * CallbackState. SendReplyToPage is then queued on the main form's thread to run a script in the
 * page. An early return or exception leaves the page without a reply.
 */
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainDialogueObject : JSObject
    {
        #region 播放语音
        private sealed partial class DataCallbackState
        {
            /// <summary>
            /// State.success is set true only once the MP3 file exists, so every path that reaches
            /// BeginInvoke carries success true.
            /// </summary>
            internal void ProcessVoiceMessage()
            {
                try
                {
                    CallbackState state = new CallbackState();
                    state.Parent = this;
                    state.success = false;
                    state.Mp3Url = string.Empty;
                    // The type field picks the branch. A value of 5 resolves the message through
                    // the live chat service and contact; any other value uses the message cache
                    // and a download URL.
                    int type = CheckData.Check_Int(data[GetStringResource(14878)]);
                    state.msgid = string.Empty;
                    string mp3File = string.Empty;
                    if (type == 5)
                    {
                        state.msgid = CheckData.Check_String(data[GetStringResource(95594)]);
                        string wxid = CheckData.Check_String(data[GetStringResource(21120)]);
                        string contactId = CheckData.Check_String(data[GetStringResource(17552)]);
                        // All three identifiers are required; an empty one ends processing.
                        if (string.IsNullOrEmpty(state.msgid) || string.IsNullOrEmpty(wxid) || string.IsNullOrEmpty(contactId))
                            return;
                        ChatService service = GlobalService.GetService(wxid);
                        if (service == null)
                            return;
                        ChatContext ctx = GlobalContext.GetChatContext(wxid);
                        if (ctx == null)
                            return;
                        WXUser contact = ctx.GetContactInAll(contactId) as WXUser;
                        if (contact == null)
                            return;
                        WXMsg msg = contact.GetMsg(state.msgid);
                        if (msg == null)
                            return;
                        // The message is marked as played before the file is ready, so it stays
                        // marked even if fetching the voice bytes fails below.
                        if (msg.Played != 1)
                            msg.Played = 1;
                        // The cache file name is the message id plus a fixed suffix. The
                        // containment check rejects ids that would resolve outside the cache
                        // directory, such as ids with parent-directory segments.
                        mp3File = Path.Combine(Config.CacheVoiceDir, state.msgid + GetStringResource(150786));
                        if (!IsInsideDir(Config.CacheVoiceDir, mp3File))
                            return;
                        // An existing cached MP3 is reused without calling the service.
                        if (!File.Exists(mp3File))
                        {
                            byte[] voiceBytes = service.GetVoiceBytes(state.msgid);
                            if (voiceBytes == null)
                                return;
                            File.WriteAllBytes(mp3File, voiceBytes);
                        }
                        state.success = true;
                    }
                    else
                    {
                        state.msgid = CheckData.Check_String(data[GetStringResource(95594)]);
                        // The message is looked up in the cache by a key built around the id; a
                        // missing entry ends processing.
                        MessageItem item = MessageCacheManager.GetCacheModel<MessageItem>(GetStringResource(149446) + state.msgid + GetStringResource(382), "");
                        if (item == null)
                            return;
                        // Only an unread entry is written back, with its read flag set to 1.
                        if (item.ReadFlag == 0)
                        {
                            MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object> { { GetStringResource(125242), 1 } }, GetStringResource(149446) + item.msgid + GetStringResource(382));
                        }
                        string voiceUrl = CheckData.Check_String(data[GetStringResource(24230)]);
                        mp3File = Path.Combine(Config.CacheVoiceDir, state.msgid + GetStringResource(150786));
                        if (!IsInsideDir(Config.CacheVoiceDir, mp3File))
                            return;
                        if (!File.Exists(mp3File))
                        {
                            // A source file with the same id but a different suffix is downloaded
                            // first, unless it is already cached, and then converted into the MP3
                            // path.
                            string sourceFile = Path.Combine(Config.CacheVoiceDir, state.msgid + GetStringResource(413574));
                            if (!IsInsideDir(Config.CacheVoiceDir, sourceFile))
                                return;
                            if (!File.Exists(sourceFile))
                            {
                                if (!DownLoadFile.DownloadFile(sourceFile, voiceUrl))
                                {
                                    LogHelper.Log(GetStringResource(438748));
                                    return;
                                }
                            }
                            // The source is encoded to MP3 at 128 kbps with the given encoder
                            // path. A failed encode is logged and no reply is sent.
                            VAEncoder encoder = new VAEncoder();
                            encoder.FFmpegPath = GetStringResource(413658);
                            VAFile voiceFile = new VAFile(sourceFile);
                            if (!encoder.EncodeVA(voiceFile, QuickAudioEncodingCommands.MP3128Kbps, mp3File).Success)
                            {
                                LogHelper.Log(GetStringResource(438832));
                                return;
                            }
                        }
                        state.success = true;
                    }
                    // BeginInvoke queues the reply on the main form's thread, where the form and
                    // browser calls in SendReplyToPage run; this method does not wait for it.
                    Dialogue.mainForm.BeginInvoke(new Action(state.SendReplyToPage));
                }
                catch (Exception ex)
                {
                    LogHelper.Log(GetStringResource(151014) + ex.ToString());
                }
            }

            internal static string GetStringResource(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            /// <summary>
            /// Resolves both paths to absolute form and checks, ignoring case, that the file path
            /// starts with the base directory plus a trailing separator. For base C:\cache\voice,
            /// C:\cache\voice\a.mp3 passes, but C:\cache\voice2\a.mp3 fails because the separator
            /// is part of the prefix. An empty base falls back to the current directory.
            /// </summary>
            private static bool IsInsideDir(string baseDir, string file)
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                return Path.GetFullPath(file).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Carries the outcome of ProcessVoiceMessage to the UI thread and links back to the
        /// request that produced it.
        /// </summary>
        private sealed class CallbackState
        {
            public bool success;
            public string Mp3Url;
            public string msgid;
            public DataCallbackState Parent;

            internal void SendReplyToPage()
            {
                // On success, the request's own data gets one added entry and is serialized as
                // compact JSON into a script run in a named frame. Without Mp3Url, that entry is
                // built from the message id and the MP3 suffix.
                if (success)
                {
                    if (string.IsNullOrEmpty(Mp3Url))
                        Parent.data.Add(GetStringResource(406254), GetStringResource(13908) + msgid + GetStringResource(150786));
                    else
                        Parent.data.Add(GetStringResource(406254), Mp3Url);
                    Parent.Dialogue.mainForm.Chromium.Browser.GetFrame(GetStringResource(18344)).ExecuteJavaScript(GetStringResource(438920) + JsonConvert.SerializeObject(Parent.data, Formatting.None) + GetStringResource(413792));
                }
                else
                {
                    // On failure, a script is run through the main form with localized text
                    // inserted between two fixed parts.
                    Parent.Dialogue.mainForm.ExecuteJavascript(GetStringResource(20198) + global::Localization.StringResources.LocalizedText26() + GetStringResource(20186));
                }
            }

            internal static string GetStringResource(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class ProcessDataState
        {
            public JObject data;
        }
        #endregion
    }
}
