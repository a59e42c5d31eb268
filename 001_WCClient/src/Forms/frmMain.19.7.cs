/*
 * Uploads a batch of picture files for one chat session and reports back to the main form.
 * ImageSendState holds the form, file paths, session and visitor id that UploadPicture reads. Each
 * file is sent in turn over HTTP: bitmaps are first converted to JPEG, and oversized or
 * large-dimension images are shrunk before sending. Results reach the form through BeginInvoke so
 * that UI work runs on the form's thread. UploadState records whether any file got an accepted
 * reply, and SendFileContext has no members.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// All four fields must be set before UploadPicture runs; a null session or file list
        /// throws inside the try and is only logged.
        /// </summary>
        private sealed class ImageSendState
        {
            internal frmMain form;
            internal string[] uploads;
            internal SessionItem session;
            internal string visitorid;

            internal void UploadPicture()
            {
                try
                {
                    UploadState state = new UploadState();
                    state.success = false;
                    string filePath = string.Empty;
                    FileInfo fileInfo = null;
                    string[] files = uploads;

                    // Files go one at a time in array order, and a stop on any file also skips
                    // every file after it.
                    for (int index = 0; index < files.Length; index++)
                    {
                        filePath = files[index];
                        fileInfo = new FileInfo(filePath);

                        //位图先转换为jpg再上传
                        if (fileInfo.Extension.EndsWith(LookupString(87188), StringComparison.OrdinalIgnoreCase))
                        {
                            string jpgPath = Path.Combine(Config.CacheImageDir, fileInfo.Name.ToLower().Replace(LookupString(87188), "") + LookupString(19044));
                            if (!CImageLibrary.SaveBmpToJpg(filePath, jpgPath))
                            {
                                // A failed conversion ends the method without notifying the form.
                                return;
                            }
                            filePath = jpgPath;
                            fileInfo = new FileInfo(filePath);
                            // This size limit is checked only for converted bitmaps; other files
                            // go straight to the size tiers below.
                            if (fileInfo.Length > Config.Send_Pic_Size_Max)
                            {
                                // The handle and disposal checks keep BeginInvoke from being
                                // called on a form that cannot accept it.
                                if (form.IsHandleCreated && !form.IsDisposed)
                                {
                                    form.BeginInvoke(new Action(form.SendStatusNotice));
                                }
                                return;
                            }
                        }

                        Dictionary<string, string> parameters = new Dictionary<string, string>();
                        parameters.Add(LookupString(24762), StringHelper.GetGuidLongString());
                        parameters.Add(LookupString(8346), session.sessionid.ToString());
                        parameters.Add(LookupString(8280), visitorid);
                        parameters.Add(LookupString(14328), session.accessway.ToString());

                        // The current tick count is appended so that each request URL differs.
                        string url = string.Concat(Config.ServerURL, LookupString(204600), Config.AccountID, LookupString(10480), DateTime.Now.Ticks);
                        string response = string.Empty;
                        Size size = CImageLibrary.GetImageSize(filePath);
                        // Only sessions with accessway 10 count as large by dimensions, and either
                        // side over 1500 pixels is enough; for example, 1600x900 qualifies.
                        bool largeImage = session.accessway == 10 && (size.Width > 1500 || size.Height > 1500);

                        // Above Pic_Size_Max, or when large, a thumbnail bounded by 800 and 1024
                        // is sent; above Pic_Normal_Size_Max only, bytes compressed with argument
                        // 50 are sent; otherwise the file is sent as it is.
                        if (fileInfo.Length > Config.Pic_Normal_Size_Max || largeImage)
                        {
                            byte[] bytes;
                            if (fileInfo.Length > Config.Pic_Size_Max || largeImage)
                            {
                                bytes = CImageLibrary.GetThumbnail(filePath, 800, 1024);
                            }
                            else
                            {
                                bytes = CImageLibrary.CompressToBytes(filePath, 50L);
                            }
                            response = RequestCommon.HttpGetData(url, LookupString(377066), bytes, filePath, parameters);
                        }
                        else
                        {
                            response = RequestCommon.HttpGetData(url, LookupString(377066), filePath, parameters);
                        }

                        // A reply equal to this fixed looked-up string stops the loop before any
                        // JSON parsing.
                        if (string.Compare(LookupString(26566), response) == 0)
                        {
                            break;
                        }

                        JObject result = JsonConvert.DeserializeObject(response) as JObject;
                        // A true value in this reply field stops the loop, and success is not set
                        // for this file.
                        if (CheckData.Check_Bool(result[LookupString(26592)]))
                        {
                            break;
                        }

                        // Once set, success stays true even if a later file stops the loop.
                        state.success = true;
                    }

                    if (form.IsHandleCreated && !form.IsDisposed)
                    {
                        // CheckSuccess reads the state on the UI thread after the loop ends.
                        form.BeginInvoke(new Action(state.CheckSuccess));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, whether from file access, image handling, the request or
                    // parsing, is logged, and the form is not notified.
                    LogHelper.Log(LookupString(24920) + ex.ToString());
                }
            }

            /// <summary>
            /// The helper's result is cast to string, so every text used above comes from this
            /// numeric lookup.
            /// </summary>
            private static string LookupString(int id)
            {
                return (string)Helpers.CacheKeyBuilder.DSxib30Tiuu(id);
            }
        }

        private sealed class UploadState
        {
            internal bool success;

            internal void CheckSuccess()
            {
            }
        }

        private sealed class SendFileContext
        {
        }
    }
}
