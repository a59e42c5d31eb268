/*
 * Turns a leave-message request into a playable voice file and reports the result to the browser
 * page. MessageSaver.Run reads the message name and voice URL from its data object. If the URL is
 * an .amr file, Run downloads it into the voice cache if needed and converts it to MP3 with
 * FFmpeg, so the page gets an MP3 path instead. Each finished path hands a ScriptNotifier to the
 * form's BeginInvoke, which runs SendResult there to call back into the page's JavaScript.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.WebBrowser;
using System.IO;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsLeaveMessageObject : JSObject
    {
        private sealed class MessageSaver
        {
            /// <summary>
            /// Used for both input and output: Run reads two keys from it and sets "text", then
            /// SendResult serializes the whole object back to the page.
            /// </summary>
            public JObject data;
            public JsLeaveMessageObject Owner;

            internal void Run()
            {
                try
                {
                    string messageContent;
                    string cacheDir;
                    string sFileURL;
                    string filename;
                    string V_Url;
                    bool fileExist;
                    VAEncoder encoder;
                    ScriptNotifier notifier = new ScriptNotifier();
                    notifier.Parent = this;
                    notifier.success = false;
                    cacheDir = Config.CacheVoiceDir;
                    messageContent = CheckData.Check_String(data[GetStringResource(95594)]);
                    V_Url = CheckData.Check_String(data[GetStringResource(24230)]);
                    // The MP3 target is named after the message content, so a content value with
                    // path parts could point outside the cache; the check below guards the .amr
                    // branch.
                    filename = Path.Combine(cacheDir, messageContent + ".mp3");

                    // Only .amr URLs are converted; any other URL is passed through unchanged as
                    // the text.
                    if (Path.GetExtension(V_Url) == ".amr")
                    {
                        if (!IsInsideFolder(cacheDir, filename))
                        {
                            LogHelper.Log("CreateLeaveMessage Error: invalid file name");
                            return;
                        }
                        // An MP3 already in the cache is reused, skipping both download and
                        // encoding.
                        if (!File.Exists(filename))
                        {
                            sFileURL = Path.Combine(cacheDir, messageContent + ".amr");
                            fileExist = File.Exists(sFileURL);
                            if (!fileExist)
                            {
                                if (!DownLoadFile.DownloadFile(sFileURL, V_Url))
                                {
                                    LogHelper.Log(GetStringResource(437376));
                                    // SendResult is queued through the form's BeginInvoke instead
                                    // of being called directly on this thread.
                                    Owner.frm.BeginInvoke(new Action(notifier.SendResult));
                                    return;
                                }
                            }

                            encoder = new VAEncoder();
                            // Relative path, resolved against the process's current directory.
                            encoder.FFmpegPath = "Components\\Common\\FFmpeg.exe";
                            VAFile vaFile = new VAFile(sFileURL);
                            if (!encoder.EncodeVA(vaFile, QuickAudioEncodingCommands.MP3128Kbps, filename).Success)
                            {
                                LogHelper.Log("");
                                Owner.frm.BeginInvoke(new Action(notifier.SendResult));
                                return;
                            }
                        }
                        // The text becomes a looked-up prefix, then the content, then ".mp3",
                        // which matches the file name built above.
                        data["text"] = GetStringResource(13908) + messageContent + ".mp3";
                    }
                    else
                    {
                        data["text"] = V_Url;
                    }
                    notifier.success = true;
                    Owner.frm.BeginInvoke(new Action(notifier.SendResult));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("CreateLeaveMessage Error:" + ex.ToString());
                    // A new notifier is built here because the exception may come before the one
                    // above exists.
                    Owner.frm.BeginInvoke(new Action(new ScriptNotifier { Parent = this, success = false }.SendResult));
                }
            }

            /// <summary>
            /// Resolves both paths to full form and does a case-insensitive prefix test. For
            /// example, with baseDir "C:\cache" and path "C:\cache\..\x.mp3", root is "C:\cache\"
            /// and the path is "C:\x.mp3", so the result is false.
            /// </summary>
            private static bool IsInsideFolder(string baseDir, string path)
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                // The trailing separator stops a sibling such as "C:\cache2\a" from passing as
                // inside "C:\cache".
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }

            private static string GetStringResource(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        /// <summary>
        /// Carries a success flag and a link back to the saver, so that SendResult can reach both
        /// the data and the form.
        /// </summary>
        private sealed class ScriptNotifier
        {
            public bool success;
            public MessageSaver Parent;

            internal void SendResult()
            {
                if (success)
                {
                    // On success, the data object is serialized without indentation and passed to
                    // the page's listener as its single argument.
                    Parent.Owner.frm.Chromium.ExecuteJavascript("XmlListener.onReceiveCreateLeaveMessageEntity(" + JsonConvert.SerializeObject(Parent.data, Newtonsoft.Json.Formatting.None) + ")");
                }
                else
                {
                    // On failure, the script is built from looked-up strings around a localized
                    // message.
                    Parent.Owner.frm.Chromium.ExecuteJavascript(GetStringResource(437310) + Localization.StringResources.LocalizedText26() + GetStringResource(7358));
                }
            }

            private static string GetStringResource(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class LeaveMessageWorker
        {
            public string visitorid;
            public string customid;
            public long msgid;
            public string visitorname;
            public string column;
            public string value;
            public int channel;
            public LeaveMessageItem messageitem;
            public string tagact;
            public long tagid;
            public JObject data;
            public JsLeaveMessageObject Owner;
        }
    }
}
