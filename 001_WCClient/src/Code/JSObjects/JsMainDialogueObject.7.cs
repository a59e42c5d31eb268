/*
 * Handles a page request to forward a file to a WeChat contact. DataRequestState.ProcessFile reads
 * the JSON request. For image (1) or voice (4) content it resolves a cache path, downloads the
 * file when it is absent and checks the size limit. On success it queues
 * SessionBridge.SendToWeChatUser on the form's UI thread through BeginInvoke. Each failed check
 * either returns silently or queues a page-side script call. SessionBridge holds the parsed
 * request and reaches the form through its DataRequestState owner.
 */
using System;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using Newtonsoft.Json;
using System.IO;
using WCClient.Code.Models;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainDialogueObject : JSObject
    {
        private sealed class ScriptNotifier
        {
            public bool success;
            public ApiHelpers Helpers;

            /// <summary>
            /// Runs the page's appendMsg script only when success is false; a successful run does
            /// nothing.
            /// </summary>
            internal void RunNotify()
            {
                if (success) { return; }
                Helpers.Owner.mainForm.Chromium.ExecuteJavascript("appendMsg(" + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + ")");
            }
        }

        private sealed class DataRequestState
        {
            public JObject data;
            public JsMainDialogueObject Owner;

            /// <summary>
            /// Any exception from parsing, downloading or file access is caught and logged, so no
            /// send is queued in that case.
            /// </summary>
            internal void ProcessFile()
            {
                try
                {
                    SessionBridge state = new SessionBridge();
                    state.Owner = this;
                    state.selected = data["selected"].ToString();
                    int contenttype = (int)CheckData.Check_Int(data["contenttype"]);
                    EnumSelectedKind enumSelected = (EnumSelectedKind)contenttype;
                    string downloadUrl = string.Empty;
                    state.file = string.Empty;
                    state.contenttype = 0;
                    // Any kind other than wchat skips the download. It queues the send with an
                    // empty file and contenttype 0, so SendToWeChatUser takes its non-image
                    // branch.
                    if (enumSelected != EnumSelectedKind.wchat)
                    {
                        Owner.mainForm.BeginInvoke(new Action(state.SendToWeChatUser));
                        return;
                    }
                    state.contenttype = (int)CheckData.Check_Int(data["contenttype"]);
                    string file = (string)CheckData.Check_String(data["file"]);
                    // Only contenttype 1 (image) and 4 (voice) carry a file; other values end here
                    // without any page feedback.
                    if (state.contenttype != 1 && state.contenttype != 4) { return; }
                    if (string.IsNullOrEmpty(file)) { return; }
                    downloadUrl = Config.UploadURL + file;
                    if (state.contenttype == 1)
                    {
                        //图片文件下载到图片文件夹
                        state.file = Path.Combine(Config.CacheImageDir, file);
                    }
                    else
                    {
                        //音频文件下载到语音文件夹
                        state.file = Path.Combine(Config.CacheVoiceDir, file);
                    }
                    // The path check must use the same folder that state.file was combined with,
                    // or a valid image or voice path would be rejected.
                    string cacheDir = state.contenttype == 1 ? Config.CacheImageDir : Config.CacheVoiceDir;
                    // Rejects names such as "..\x" that would resolve outside the cache folder,
                    // before anything is downloaded or read.
                    if (!IsInsideFolder(cacheDir, state.file)) { return; }
                    // A file already in the cache is reused without downloading, and it still goes
                    // through the size check below.
                    if (!File.Exists(state.file))
                    {
                        bool downloadflag = DownLoadFile.DownloadFile(state.file, downloadUrl);
                        if (!downloadflag)
                        {
                            Owner.mainForm.BeginInvoke(new Action(Owner.ExecuteScriptWithSecondaryArg));
                            return;
                        }
                    }
                    FileInfo fileinfo = new FileInfo(state.file);
                    // Images are checked against Pic_Size_Max and voice against Voice_Size_Max;
                    // each oversize case queues its own script call.
                    if (state.contenttype == 1)
                    {
                        //判断是否大小不合符规格
                        if (fileinfo.Length > Config.Pic_Size_Max)
                        {
                            Owner.mainForm.BeginInvoke(new Action(Owner.ExecuteScriptWithTertiaryArg));
                            return;
                        }
                    }
                    else if (fileinfo.Length > Config.Voice_Size_Max)
                    {
                        Owner.mainForm.BeginInvoke(new Action(Owner.ExecuteScriptWithQuaternaryArg));
                        return;
                    }
                    Owner.mainForm.BeginInvoke(new Action(state.SendToWeChatUser));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("fuyinfailure" + ex.ToString());
                }
            }

            /// <summary>
            /// Example: baseDir "C:\cache" becomes root "C:\cache\". Then "C:\cache\a.jpg" passes,
            /// while "C:\cache2\a.jpg" and "C:\cache\..\a.jpg" (which resolves to "C:\a.jpg") fail.
            /// The added trailing separator is what blocks the sibling-folder match. The comparison
            /// ignores case.
            /// </summary>
            private static bool IsInsideFolder(string baseDir, string path)
            {
                // An empty base folder falls back to the current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed partial class SessionBridge
        {
            public string selected;
            public int contenttype;
            public string file;
            public DataRequestState Owner;

            internal void SendToWeChatUser()
            {
                // selected is read as "chatID|contactID"; only the first two parts are used.
                string[] select = selected.Split(new char[] { '|' });
                string chatID = select[0];
                string contactID = select[1];
                ChatContext session = GlobalContext.GetChatContext(chatID);
                if (session == null) { return; }
                // An offline session appends a message to the page instead of sending, and nothing
                // is queued.
                bool sendOffline = (session.Status == ChatStatus.offline);
                if (sendOffline)
                {
                    Owner.Owner.mainForm.ExecuteJavascript("appendMsg(" + DialogProvider.AccountService.bHU3eyxbrt() + ")");
                    return;
                }
                WXUser contact = session.GetContactInAll(contactID) as WXUser;
                if (contact == null) { return; }
                // Images are sent with an empty final argument; voice and all other content pass
                // the GetSession() result as a string.
                if (contenttype == 1)
                {
                    WeiXinApp.Instance.SendFileToWXUser(file, contact, session.me, "");
                }
                else
                {
                    WeiXinApp.Instance.SendFileToWXUser(file, contact, session.me, (string)GetSession());
                }
            }
        }
    }
}
