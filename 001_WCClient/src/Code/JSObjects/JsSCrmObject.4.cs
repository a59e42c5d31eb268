/*
 * Converts a voice file URL into an MP3 path. A task reads a file key and URL from a JSON object.
 * When the URL's extension matches a fixed suffix, it downloads the file into the voice cache if
 * it is absent and encodes it to a 128 kbps MP3 beside it. It then writes a prefixed MP3 path into
 * the object's "mp3path" field; any other URL is stored there unchanged. On success it queues a
 * callback through BeginInvoke; a failed check, download or encode only returns or logs, so
 * nothing is queued.
 */
using System;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.DownloadManager;
using WCClient.Code.Models;
using System.IO;
using WCClient.Handler;
using System.Windows.Forms;
using WCClient.Code.UpdateManager;
using WCClient.Forms;
using WCClient.Properties;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Microsoft.DirectX.DirectSound;
using NPOI.XSSF.UserModel;
using DataTable = System.Data.DataTable;


namespace WCClient.Code.JSObjects
{
    public partial class JsSCrmObject : Chromium.WebBrowser.JSObject
    {
        #region 语音处理

        #region AMR转mp3

        /// <summary>
        /// Both fields must be set before Run is called; Run reads and writes data in place.
        /// </summary>
        private sealed class AmrConvertTask
        {
            public JObject data;
            public JsSCrmObject owner;

            internal void Run()
            {
                try
                {
                    nj result = new nj();
                    result.task = this;
                    result.success = false;
                    int type = CheckData.Check_Int(data[OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(15370)]);
                    string filekey = string.Empty;
                    string localfile = string.Empty;
                    filekey = CheckData.Check_String(data[OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(94206)]);
                    string url = CheckData.Check_String(data[OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(8024)]);
                    // The key comes straight from input, so a key containing ".." could resolve
                    // outside the cache; the IsInsideDir checks below stop that before any file is
                    // touched.
                    localfile = Path.Combine((Config.CacheVoiceDir), filekey + ".mp3");
                    if (Path.GetExtension(url) == OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(391398))
                    {
                        if (!IsInsideDir(Config.CacheVoiceDir, localfile))
                        {
                            return;
                        }
                        // An existing MP3 is reused, so repeated calls for the same key skip
                        // download and encoding.
                        if (!File.Exists(localfile))
                        {
                            string amrfile = Path.Combine(Config.CacheVoiceDir, filekey + OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(391398));
                            if (!IsInsideDir(Config.CacheVoiceDir, amrfile))
                            {
                                return;
                            }
                            // A previously downloaded source file is reused; only a missing one is
                            // fetched.
                            if (!File.Exists(amrfile))
                            {
                                if (!DownLoadFile.DownloadFile(url, amrfile))
                                {
                                    LogHelper.Log(OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(391410));
                                    return;
                                }
                            }
                            VAEncoder encoder = new VAEncoder();
                            encoder.FFmpegPath = OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(391478);
                            VAFile voiceFile = new VAFile(amrfile);
                            if (!encoder.EncodeVA(voiceFile, WCClient.Code.Common.QuickAudioEncodingCommands.MP3128Kbps, localfile).Success)
                            {
                                LogHelper.Log(OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(391502));
                                return;
                            }
                        }
                        // Written only after the MP3 exists on disk, either cached or just
                        // encoded.
                        data["mp3path"] = OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(14250) + filekey + ".mp3";
                    }
                    else
                    {
                        data["mp3path"] = url;
                    }
                    result.success = true;
                    // BeginInvoke queues the call and returns at once, so the callback runs later
                    // on the owner's invoking thread, not inside this try block.
                    owner.CMhZ2gfgHAI.BeginInvoke(new Action(result.cxv));
                }
                catch (Exception e)
                {
                    LogHelper.Log((OM6Sa2D36ApJ43K2X9S.aQxUTnD8si5iwsHLNDy.CaxZiI78e0V(116396)) + e.ToString());
                }
            }

            /// <summary>
            /// Resolves both paths to absolute form, so ".." segments are collapsed before
            /// comparing; an empty base means the current directory.
            /// </summary>
            private static bool IsInsideDir(string baseDir, string path)
            {
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
                // The trailing separator stops prefix matches on sibling folders: with base
                // "C:\cache", the path "C:\cache2\a.mp3" does not start with "C:\cache\" and is
                // rejected.
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                // Comparison ignores case.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed partial class nj
        {
            public bool success;
            public AmrConvertTask task;
        }

        #endregion

        #endregion
    }
}
