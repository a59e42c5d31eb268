/*
 * Sends session actions to the server on background threads. Inviting posts an invitation for a
 * visitor session and passes the outcome back to the UI thread through OnInvitingResult. SendFiles
 * uploads a list of paths one after another, shrinking large images first and choosing a chunked
 * or single upload for other files by size. Both build the URL from Config.ServerURL and
 * Config.AccountID plus a tick timestamp, and treat a reply of exactly "error" as a failed
 * request. The UI is touched only through BeginInvoke, after checking that the target form has a
 * handle and is not disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading;
using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code;
using System.Web;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// 发起邀请
        /// </summary>
        /// <param name="session"></param>
        public void Inviting(Code.Models.SessionItem session)
        {
            // Runs off the UI thread so the blocking HTTP call does not freeze the form; the
            // result comes back only through BeginInvoke.
            new Thread(() =>
            {
                bool success = false;
                Dictionary<string, string> parms = new Dictionary<string, string>();
                parms.Add("sessionid", session.sessionid.ToString());
                parms.Add("visitorid", session.visitorid);
                string url = WCClient.Code.Config.ServerURL + "api/Inviting?tokenid=" + WCClient.Code.Config.AccountID + "&timestamp=" + DateTime.Now.Ticks;
                string retstr = WCClient.Code.RequestCommon.HttpGetData(url, "robot/Inviting", parms);
                success = false;
                Newtonsoft.Json.Linq.JObject o = null;
                string msg = string.Empty;
                // A reply of exactly "error" skips all JSON handling, so success stays false.
                if (string.Compare("error", retstr) != 0)
                {
                    try
                    {
                        // A body that is not valid JSON, or is JSON but not an object, leaves o
                        // null.
                        o = JsonConvert.DeserializeObject(retstr) as Newtonsoft.Json.Linq.JObject;
                    }
                    catch (JsonException)
                    {
                        o = null;
                    }

                    // success becomes true only when the reply parsed and its Success field checks
                    // false. A null o takes the else branch without adding a message. A parsed
                    // reply whose Message is not "ok" adds that text to the session's messages.
                    bool isnormal = o == null || CheckData.Check_Bool(o["Success"]);
                    if (!isnormal)
                    {
                        success = true;
                    }
                    else if (o != null)
                    {
                        msg = Convert.ToString(o["Message"]);
                        if (string.Compare("ok", msg) != 0)
                        {
                            AddSessionMessage(session.sessionid, msg);
                        }
                    }
                }

                // If the form closed while the request ran, the result is dropped instead of
                // invoking on a handle that no longer exists.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() => OnInvitingResult(session, success)));
                }
            }).Start();
        }

        /// <summary>
        /// 发送图片文件
        /// </summary>
        /// <param name="cek"></param>
        /// <param name="session"></param>
        /// <param name="uploads"></param>
        public void SendFiles(frmSendFile cek, WCClient.Code.Models.SessionItem session, string[] uploads, bool isimage)
        {
            string filename = string.Empty;
            System.IO.FileInfo fi = null;
            string visitorid = session.visitorid;
            // One worker thread uploads the files strictly in order. The first reply that fails
            // the check below stops the loop, so the files after it are not sent.
            new Thread(() =>
            {
                try
                {
                    bool success = false;
                    Newtonsoft.Json.Linq.JObject o = null;
                    string[] filelist = uploads;
                    int idx = 0;
                    while (idx < filelist.Length)
                    {
                        filename = filelist[idx];
                        // The isimage argument is overwritten for each file from its lower-cased
                        // extension, so the caller's value never picks the branch.
                        isimage = CheckData.IsImage(System.IO.Path.GetExtension(filename).ToLower());
                        fi = new System.IO.FileInfo(filename);

                        Dictionary<string, string> dict = new Dictionary<string, string>();
                        // Each upload gets a fresh uploadname built from a new GUID string.
                        dict.Add("uploadname", WCClient.Code.Common.StringHelper.GetGuidLongString());
                        dict.Add("sessionid", session.sessionid.ToString());
                        dict.Add("visitorid", visitorid);
                        dict.Add("accessway", session.accessway.ToString());
                        string url = WCClient.Code.Config.ServerURL + "api/UploadFile?tokenid=" + WCClient.Code.Config.AccountID + "&timestamp=" + DateTime.Now.Ticks;
                        string retstr = string.Empty;

                        if (isimage)
                        {
                            bool isGifFile = fi.Extension.EndsWith(".gif", StringComparison.OrdinalIgnoreCase);
                            if (isGifFile)
                            {
                                // A GIF is saved as a JPG in the cache image directory, so
                                // Photo.GIF becomes photo.jpg. If the conversion fails, the thread
                                // returns without calling back to cek.
                                string jpgfilename = System.IO.Path.Combine(WCClient.Code.Config.CacheImageDir, fi.Name.ToLower().Replace(".gif", "") + ".jpg");
                                if (!WCClient.Code.Common.CImageLibrary.SaveBmpToJpg(filename, jpgfilename))
                                {
                                    return;
                                }
                                filename = jpgfilename;
                                fi = new System.IO.FileInfo(filename);
                                // If the converted JPG is still over Send_Pic_Size_Max, the send
                                // dialog is cancelled on its own UI thread and nothing more is
                                // uploaded.
                                if (fi.Length > WCClient.Code.Config.Send_Pic_Size_Max)
                                {
                                    if (cek.IsHandleCreated && !cek.IsDisposed)
                                    {
                                        cek.BeginInvoke(new Action(cek.btnCancel_Click));
                                    }
                                    return;
                                }
                            }

                            Size imgsize = Code.Common.CImageLibrary.GetImageSize(filename);
                            // An image is re-encoded in memory before upload when it is over
                            // Pic_Normal_Size_Max bytes, or, for accessway 10, wider or taller
                            // than 1500 pixels. Otherwise the file is sent as it is.
                            if (fi.Length > WCClient.Code.Config.Pic_Normal_Size_Max
                                || (session.accessway == 10 && (imgsize.Width > 1500 || imgsize.Height > 1500)))
                            {
                                byte[] imgbtyes = null;
                                // The higher Pic_Size_Max limit, or the same accessway 10 size
                                // rule, produces an 800 by 1024 thumbnail. An image that is only
                                // over the normal limit is compressed at quality 50.
                                if (fi.Length > WCClient.Code.Config.Pic_Size_Max
                                    || (session.accessway == 10 && (imgsize.Width > 1500 || imgsize.Height > 1500)))
                                {
                                    imgbtyes = Code.Common.CImageLibrary.GetThumbnail(filename, 800, 1024);
                                }
                                else
                                {
                                    imgbtyes = Code.Common.CImageLibrary.CompressToBytes(filename, 50);
                                }
                                retstr = WCClient.Code.RequestCommon.HttpGetData(url, "api/UploadMaterial", imgbtyes, filename, dict);
                            }
                            else
                            {
                                retstr = WCClient.Code.RequestCommon.HttpGetData(url, "api/UploadMaterial", filename, dict);
                            }
                        }
                        else if (fi.Length > 3145728)
                        {
                            // Non-image files over 3,145,728 bytes (3 MiB) go through the chunked
                            // uploader; smaller ones are sent in a single request.
                            retstr = WCClient.Code.RequestCommon.HttpChunkSendFile(url, "robot/ChunkUploadFile", filename, dict);
                        }
                        else
                        {
                            retstr = WCClient.Code.RequestCommon.HttpGetData(url, "robot/UploadFile", filename, dict);
                        }

                        // The loop moves to the next file only when the reply is not "error" and
                        // its Success field checks false, the same test Inviting uses. Any other
                        // reply reaches the break.
                        if (string.Compare("error", retstr) != 0)
                        {
                            o = JsonConvert.DeserializeObject(retstr) as Newtonsoft.Json.Linq.JObject;
                            if (!CheckData.Check_Bool(o["Success"]))
                            {
                                success = true;
                                idx++;
                                continue;
                            }
                        }
                        break;
                    }

                    // The dialog callback is queued only while cek still has a live handle.
                    if (cek.IsHandleCreated && !cek.IsDisposed)
                    {
                        cek.BeginInvoke(new Action(() =>
                        {
                            if (!success)
                            {
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception from file access, image processing, the upload or JSON parsing
                    // ends the thread here. It is only logged, and cek gets no callback.
                    LogHelper.Log("发送图片异常。" + ex.ToString());
                }
            }).Start();
        }
    }
}
