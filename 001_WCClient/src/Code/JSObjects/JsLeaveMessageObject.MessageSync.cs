/*
 * Queries the server for leave messages in a time window and fetches one message's voice file into
 * the cache directory, then marshals each outcome to the form's UI thread with BeginInvoke.
 * SyncLeaveMessage sets a flag on a SaveContext whose SendResult runs on the form.
 * DownloadMessageFile sets a flag on a MessageResultContext whose PostLeaveMessage runs JavaScript
 * in the embedded browser. A LeaveMessageContext needs data and Owner set before
 * DownloadMessageFile runs, since both the file name and the posted JSON come from data.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.IO;

using System.Windows.Forms;

using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Chromium.Remote.Event;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsLeaveMessageObject : JSObject
    {
        private void SyncLeaveMessage()
        {
            try
            {
                SaveContext _context = new SaveContext();
                _context.Owner = this;
                Dictionary<string, string> _d = new Dictionary<string, string>();
                _d.Add("type", "get");
                // HH gives 24-hour time, so 2:05:09 PM is sent as 14:05:09.
                _d.Add("starttime", StartTime.ToString("yyyy-MM-dd HH:mm:ss"));
                _d.Add("endtime", EndTime.ToString("yyyy-MM-dd HH:mm:ss"));
                // The operator id is sent only when this permission check passes; otherwise the
                // parameter is left out.
                if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k46))
                {
                    _d.Add("operatorid", Config.OperatorID.ToString());
                }
                // The tick count changes the URL from one call to the next.
                string _url = Config.ServerURL + "/LeaveMessage/GetList.aspx?accountid=" + Config.AccountID + "&time=" + DateTime.Now.Ticks;
                string _responseText = RequestCommon.HttpGetData(_url, string.Empty, _d);
                // success starts false and stays false on an "error_token" reply, so only a parsed
                // JSON reply can set it.
                _context.success = false;
                if (string.Compare("error_token", _responseText) != 0)
                {
                    JObject _o = JsonConvert.DeserializeObject(_responseText) as JObject;
                    if (!CheckData.Check_Bool(_o["result"]))
                    {
                        _context.success = true;
                    }
                }

                // BeginInvoke needs a live window handle, so the result is dropped once the form
                // is gone.
                if (!frm.IsHandleCreated || frm.IsDisposed)
                {
                    return;
                }
                frm.BeginInvoke(new Action(_context.SendResult));
            }
            catch (Exception _ex)
            {
                // Any failure, including unparsable JSON, is only logged, and no result reaches
                // the form.
                LogHelper.Log("getLeaveMessageList>>>>>>>>>>>[Exception]" + _ex.ToString());
            }
        }

        /// <summary>
        /// Holds one message's JSON and its owning object for the download step and the result
        /// posted afterwards.
        /// </summary>
        private sealed class LeaveMessageContext
        {
            public JObject data;
            public JsLeaveMessageObject Owner;

            internal void DownloadMessageFile()
            {
                try
                {
                    MessageResultContext _result = new MessageResultContext();
                    _result.Parent = this;
                    _result.success = false;
                    _result.msgid = CheckData.Check_String(data["msgid"]);
                    string _voice = CheckData.Check_String(data["voiceurl"]);
                    // For example, msgid 42 gives 42.mp3 in CacheVideoDir, which PostLeaveMessage
                    // later reports as cache/42.mp3.
                    string _localFile = Path.Combine(Config.CacheVideoDir, _result.msgid + ".mp3");
                    // A msgid with ".." or a rooted path can resolve outside the cache; such names
                    // are logged and reported as failure.
                    if (!IsInCacheDir(_localFile))
                    {
                        LogHelper.Log("downLeaveMessageVocie>>>>>>>>>>>[Invalid msgid]");
                    }
                    else if (File.Exists(_localFile))
                    {
                        // A file already in the cache is reused without downloading it again.
                        _result.success = true;
                    }
                    else if (DownLoadFile.DownloadFile(_localFile, _voice))
                    {
                        _result.success = true;
                    }
                    else
                    {
                        LogHelper.Log("downLeaveMessageVocie>>>>>>>>>>>[DownloadFile failed]");
                    }
                    // Every branch reaches this post, so the page gets a play or an error call
                    // unless an exception is thrown.
                    Owner.frm.BeginInvoke(new Action(_result.PostLeaveMessage));
                }
                catch (Exception _ex)
                {
                    LogHelper.Log("downLeaveMessageVocie>>>>>>>>>>>[Exception]" + _ex.ToString());
                }
            }

            /// <summary>
            /// Both paths are made absolute and compared case-insensitively; the trailing separator
            /// stops a sibling such as cacheX from matching cache. An empty CacheVideoDir falls
            /// back to the current directory.
            /// </summary>
            private static bool IsInCacheDir(string path)
            {
                string _dir = Config.CacheVideoDir;
                string _base = string.IsNullOrEmpty(_dir) ? Directory.GetCurrentDirectory() : Path.GetFullPath(_dir);
                if (!_base.EndsWith(Path.DirectorySeparatorChar.ToString()) && !_base.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    _base += Path.DirectorySeparatorChar;
                }
                return Path.GetFullPath(path).StartsWith(_base, StringComparison.OrdinalIgnoreCase);
            }
        }

        private sealed partial class MessageResultContext
        {
            public bool success;
            public string msgid;
            public LeaveMessageContext Parent;

            internal void PostLeaveMessage()
            {
                if (success)
                {
                    // JObject.Add throws if data already has a localfile key.
                    Parent.data.Add("localfile", "cache/" + msgid + ".mp3");
                    Parent.Owner.frm.Chromium.ExecuteJavascript("top.playLeaveMessageVoice(" + Parent.data.ToString(Formatting.None) + ");");
                    return;
                }
                // On failure only the text from WrFZ9iQYGftijYtTr6ip is passed, inside single
                // quotes.
                Parent.Owner.frm.Chromium.ExecuteJavascript("top.playLeaveMessageVoiceError('" + WrFZ9iQYGftijYtTr6ip() + "');");
            }
        }
    }
}
