/*
 * Holds the worker objects that frmMain uses to upload files and load voice data for a chat
 * session, with each object filled in by the form before its method runs. SendFilesState.Send
 * walks its list of upload paths, picks an upload route from file type and size, and posts each
 * file with session form fields to the server's resource path. LoadVoiceState.Load posts the
 * session and visitor ids to the voice path and passes any returned data string to the form's
 * voiceView. Both queue their result object's Completed onto a UI handle through BeginInvoke, and
 * only while that handle exists and is not disposed.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    /// <summary>
    /// 客户端主框架窗口
    /// </summary>
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Caller sets session, uploads, visitorid and owner before Send; filename, fi and isimage
        /// are overwritten on each loop pass and end up describing the last file handled.
        /// </summary>
        private sealed class SendFilesState
        {
            public SessionItem session;
            public string filename;
            public string[] uploads;
            public string visitorid;
            public frmMain owner;
            public FileInfo fi;
            public bool isimage;

            /// <summary>
            /// Any exception is caught and logged with the default message text as prefix, and then
            /// no Completed call is queued.
            /// </summary>
            internal void Send()
            {
                try
                {
                    SendResult state = new SendResult();
                    state.success = false;
                    JObject json = null;
                    string[] files = uploads;

                    for (int index = 0; index < files.Length; index++)
                    {
                        filename = files[index];
                        isimage = CheckData.IsImage(Path.GetExtension(filename).ToLower());
                        fi = new FileInfo(filename);

                        // A fresh message id is made for every file, while session id, visitor id
                        // and access way repeat for the whole batch.
                        Dictionary<string, string> formData = new Dictionary<string, string>();
                        formData.Add("messageid", StringHelper.GetGuidLongString());
                        formData.Add("sessionid", session.sessionid.ToString());
                        formData.Add("visitorid", visitorid);
                        formData.Add("accessway", session.accessway.ToString());

                        // The URL is rebuilt on each pass, so each file gets the current tick
                        // count as its streamid.
                        string uploadurl = string.Concat(Config.ServerURL, HttpRequestURLCommon.RESOURCE_PATH, "?accoundid=", Config.AccountID, "&streamid=", DateTime.Now.Ticks);

                        string result = string.Empty;

                        if (isimage)
                        {
                            // A GIF is first written as a JPEG into the image cache, and the JPEG
                            // is what gets uploaded; for example "Anim.GIF" is lowercased to
                            // "anim.gif", stripped to "anim" and saved as "anim_m.jpg".
                            if (fi.Extension.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
                            {
                                string newfile = Path.Combine(Config.CacheImageDir, string.Concat(fi.Name.ToLower().Replace(".gif", ""), "_m.jpg"));
                                if (!CImageLibrary.SaveBmpToJpg(filename, newfile))
                                {
                                    // Returning here leaves the remaining files unsent and queues
                                    // no Completed call.
                                    return;
                                }

                                filename = newfile;
                                fi = new FileInfo(filename);

                                if (fi.Length > Config.Send_Pic_Size_Max)
                                {
                                    if (owner.IsHandleCreated && !owner.IsDisposed)
                                    {
                                        // The too-large notice is raised on the form's UI thread,
                                        // and the batch stops without a Completed call.
                                        owner.BeginInvoke(new Action(owner.ShowPictureTooLarge));
                                    }
                                    return;
                                }
                            }

                            Size size = CImageLibrary.GetImageSize(filename);
                            // With access way 10, an image whose width or height is over 1500
                            // pixels counts as big whatever its byte size, e.g. 1600x900
                            // qualifies.
                            bool bigPicture = session.accessway == 10 && (size.Width > 1500 || size.Height > 1500);

                            // Images over Pic_Normal_Size_Max, or big ones, are sent as re-encoded
                            // bytes: files over Pic_Size_Max or big ones are shrunk to an 800x1024
                            // thumbnail, the rest are compressed at quality 50. Smaller images go
                            // up as the file itself.
                            if (fi.Length > Config.Pic_Normal_Size_Max || bigPicture)
                            {
                                byte[] bytes = null;
                                if (fi.Length > Config.Pic_Size_Max || bigPicture)
                                {
                                    bytes = CImageLibrary.GetThumbnail(filename, 800, 1024);
                                }
                                else
                                {
                                    bytes = CImageLibrary.CompressToBytes(filename, 50L);
                                }
                                result = RequestCommon.HttpGetData(uploadurl, "application/octet-stream", bytes, filename, formData);
                            }
                            else
                            {
                                result = RequestCommon.HttpGetData(uploadurl, "application/octet-stream", filename, formData);
                            }
                        }
                        else if (fi.Length > 3145728L)
                        {
                            result = RequestCommon.HttpChunkSendFile(uploadurl, "application/octet-stream", filename, formData);
                        }
                        else
                        {
                            result = RequestCommon.HttpGetData(uploadurl, "application/octet-stream", filename, formData);
                        }

                        // A reply equal to the default message text ends the loop before any
                        // parsing.
                        if (string.Compare(HttpRequestURLCommon.MESSAGE_DEFAULT_TEXT, result) == 0)
                        {
                            break;
                        }

                        json = JsonConvert.DeserializeObject(result) as JObject;

                        if (CheckData.Check_Bool(json[HttpRequestURLCommon.PARAM_SUCCESS]))
                        {
                            break;
                        }

                        state.success = true;
                    }

                    // BeginInvoke needs a created window handle, hence the check before Completed
                    // is queued on the form.
                    if (owner.IsHandleCreated && !owner.IsDisposed)
                    {
                        owner.BeginInvoke(new Action(state.Completed));
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log(string.Concat(HttpRequestURLCommon.MESSAGE_DEFAULT_TEXT, ex.ToString()));
                }
            }
        }

        private sealed class SendResult
        {
            public bool success;

            internal void Completed()
            {
                if (!success)
                {
                }
            }
        }

        private sealed class LoadVoiceState
        {
            public SessionItem session;
            public frmMain owner;

            /// <summary>
            /// The request is sent synchronously on the calling thread with the session id and the
            /// session's visitor id as parameters.
            /// </summary>
            internal void Load()
            {
                LoadVoiceResult state = new LoadVoiceResult();
                state.Owner = this;

                Dictionary<string, string> paramdata = new Dictionary<string, string>();
                paramdata.Add("sessionid", session.sessionid.ToString());
                paramdata.Add("visitorid", session.visitorid);

                string url = string.Concat(Config.ServerURL, HttpRequestURLCommon.LOADVOICE_PATH, "?accoundid=", Config.AccountID, "&streamid=", DateTime.Now.Ticks);

                string result = RequestCommon.HttpGetData(url, "application/octet-stream", paramdata);

                state.success = false;
                JObject json = null;
                string data = string.Empty;

                // Parsing is skipped when the reply equals the default message text.
                if (string.Compare(HttpRequestURLCommon.MESSAGE_DEFAULT_TEXT, result) != 0)
                {
                    json = JsonConvert.DeserializeObject(result) as JObject;

                    if (!CheckData.Check_Bool(json[HttpRequestURLCommon.PARAM_SUCCESS]))
                    {
                        state.success = true;
                    }
                    else
                    {
                        data = Convert.ToString(json[HttpRequestURLCommon.PARAM_DATA]);
                        // ShowVoice is only called when the data string is not empty.
                        if (string.Compare(string.Empty, data) != 0)
                        {
                            owner.voiceView.ShowVoice(session.sessionid, data);
                        }
                    }
                }

                // Completed is queued on voiceView rather than on the form, again only while its
                // handle exists and it is not disposed.
                if (owner.voiceView.IsHandleCreated && !owner.voiceView.IsDisposed)
                {
                    owner.voiceView.BeginInvoke(new Action(state.Completed));
                }
            }
        }
    }
}
