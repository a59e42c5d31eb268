/*
 * Fetches a requested video into the local video cache, then hands the resulting path back to the
 * page. When the type field equals 5, it downloads through the chat service registered for the
 * given user name; any other type downloads from a URL in the same data. Both branches build the
 * file path inside Config.CacheVideoDir, refuse paths that resolve outside it, and reuse a file
 * that already exists. The reply to the page is sent on the UI thread, and exceptions up to that
 * point are logged.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Web;

using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Chromium.Remote;

using Net.HtmlUI;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WCClient.Code.WeiXin.WebInterface;
using WCClient.Code.Common;
using WCClient.Code.Win.Serverce;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Win.WeiXin;
using WCClient.Code.Win.Win;
using WCClient.Code.WeiXin.Model;
using WCClient.Code.WeiXin.Manager;
using WCClient.Code.WeiXin.Base;
using WCClient.Code.Win.Dialog;
using WCClient.Code.Win.Control;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainDialogueObject : JSObject
    {
        /// <summary>
        /// 获取视频文件
        /// </summary>
        /// <param name="data"></param>
        private void DownloadVideo(Newtonsoft.Json.Linq.JObject data)
        {
            try
            {
                bool success = false;
                int Type = CheckData.Check_Int(data[DownloadVideoText(14878)]);
                string msgid = string.Empty;
                string MediaPath = string.Empty;

                if (Type == 5)
                {
                    msgid = CheckData.Check_String(data[DownloadVideoText(95594)]);
                    string userName = CheckData.Check_String(data[DownloadVideoText(21120)]);
                    // A missing message id or user name, or no service for that user, ends the
                    // call with no reply to the page.
                    if (string.IsNullOrEmpty(msgid) || string.IsNullOrEmpty(userName))
                    {
                        return;
                    }

                    ChatService service = (ChatService)GlobalService.GetService(userName);
                    if (service == null)
                    {
                        return;
                    }

                    // The file name is the message id followed by text 371626, so the containment
                    // check rejects ids that resolve elsewhere.
                    MediaPath = Path.Combine(Config.CacheVideoDir, msgid + DownloadVideoText(371626));
                    if (!IsUnderCacheVideoDir(MediaPath))
                    {
                        return;
                    }
                    if (!File.Exists(MediaPath))
                    {
                        success = service.DownLoadVideoFile(msgid, MediaPath, 0);
                    }
                    else
                    {
                        success = true;
                    }
                }
                else
                {
                    msgid = CheckData.Check_String(data[DownloadVideoText(95594)]);
                    string url = CheckData.Check_String(data[DownloadVideoText(24230)]);
                    MediaPath = Path.Combine(Config.CacheVideoDir, msgid + DownloadVideoText(371626));
                    if (!IsUnderCacheVideoDir(MediaPath))
                    {
                        return;
                    }
                    // A failed download logs and returns without notifying the page, so only the
                    // type 5 branch can reach the failure script.
                    if (!File.Exists(MediaPath) && !DownLoadFile.DownloadFile(MediaPath, url))
                    {
                        LogHelper.Log(DownloadVideoText(437162));
                        return;
                    }
                    success = true;
                }

                // This callback runs later on the UI thread, outside this method's catch, so a
                // throw there is not logged here.
                mainForm.BeginInvoke(new Action(() =>
                {
                    if (success)
                    {
                        data.Add(DownloadVideoText(406254), DownloadVideoText(13974) + msgid + DownloadVideoText(371626));
                        mainForm.Chromium.Browser.GetFrame(DownloadVideoText(18344)).ExecuteJavaScript(DownloadVideoText(438692) + JsonConvert.SerializeObject(data, Formatting.None) + DownloadVideoText(413792));
                    }
                    else
                    {
                        mainForm.ExecuteJavascript(DownloadVideoText(20198) + Localization.StringResources.LocalizedText55() + DownloadVideoText(20186));
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log(DownloadVideoText(150948) + ex.ToString());
            }
        }

        /// <summary>
        /// The check compares full paths by prefix. With base C:\cache the root becomes C:\cache\,
        /// so C:\cache\a passes while C:\cache2\a and C:\cache\..\a fail. The added separator is
        /// what blocks sibling folders. An empty base means the current directory, and letter case
        /// is ignored.
        /// </summary>
        private static bool IsUnderCacheVideoDir(string path)
        {
            string baseDir = Config.CacheVideoDir;
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Supplies the JSON keys, file suffix and script text used above, by numeric id.
        /// </summary>
        private static string DownloadVideoText(int id)
        {
            return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }
    }
}
