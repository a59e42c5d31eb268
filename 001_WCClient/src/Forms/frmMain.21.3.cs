/*
 * Uploads a batch of local image files for a chat session on a background thread, sending one HTTP
 * request per file to the configured server URL. Each BMP file is first converted to a JPEG in the
 * cache directory. Files above the configured byte thresholds, and images wider or taller than
 * 1500 pixels on access way 10, are shrunk before sending. The loop stops at the first upload the
 * server rejects, and a callback is posted to the UI thread only while the form still has a live
 * handle.
 */
using ChromeUI;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Web;
using WCClient.Code.Common;
using WCClient.Code;
using Net.HtmlUI;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 文件上传
        /// <summary>
        /// 上传图片
        /// </summary>
        private void Upload_Image(SessionItem session, string visitorid, string[] uploads)
        {
            // The work runs off the UI thread so that image conversion and network I/O do not
            // freeze the form.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // Set after each accepted upload, so it ends true when at least one file was
                    // accepted before the loop stopped.
                    bool success = false;
                    string imagepath = string.Empty;
                    FileInfo imagefile = null;

                    foreach (string upload in uploads)
                    {
                        imagepath = upload;
                        imagefile = new FileInfo(imagepath);

                        if (imagefile.Extension.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
                        {
                            // For example, "Photo.BMP" becomes "photo.jpg" under the cache
                            // directory, because the name is lowercased before ".bmp" is stripped.
                            string jpgfile = Path.Combine(WCClient.Code.Config.CacheImageDir, imagefile.Name.ToLower().Replace(".bmp", "") + ".jpg");
                            if (!CImageLibrary.SaveBmpToJpg(imagepath, jpgfile))
                            {
                                // A failed conversion ends the whole thread, so no later file is
                                // uploaded and no UI callback runs.
                                return;
                            }
                            imagepath = jpgfile;
                            imagefile = new FileInfo(imagepath);

                            //图片大小超过限制
                            if (imagefile.Length > WCClient.Code.Config.Send_Pic_Size_Max)
                            {
                                // BeginInvoke needs a created handle, and these checks avoid
                                // posting to a form that has closed.
                                if (IsHandleCreated && !IsDisposed)
                                {
                                    BeginInvoke(new Action(OnImageTooLarge));
                                }
                                return;
                            }
                        }

                        Dictionary<string, string> postData = new Dictionary<string, string>();
                        postData.Add("guid", StringHelper.GetGuidLongString());
                        postData.Add("sessionid", session.sessionid.ToString());
                        postData.Add("visitorid", visitorid);
                        postData.Add("flag", session.accessway.ToString());

                        // Appending the current ticks gives each request a distinct URL.
                        string url = WCClient.Code.Config.ServerURL + "?eventname=" + FormEvents.CLIENT_POST_ASSISIT_REQUESTED + "&comid=" + WCClient.Code.Config.AccountID + "&time=" + DateTime.Now.Ticks;
                        string resultString = string.Empty;

                        Size imagesize = CImageLibrary.GetImageSize(imagepath);
                        // On access way 10, a 1600x900 image counts as large whatever its byte
                        // length.
                        bool largeSize = session.accessway == 10 && (imagesize.Width > 1500 || imagesize.Height > 1500);

                        // Files at or under Pic_Normal_Size_Max are sent unchanged. Larger files
                        // up to Pic_Size_Max are recompressed with argument 50. Anything bigger,
                        // or any large image, is replaced by an 800x1024 thumbnail.
                        if (imagefile.Length > WCClient.Code.Config.Pic_Normal_Size_Max || largeSize)
                        {
                            byte[] pictmp = null;
                            if (imagefile.Length > WCClient.Code.Config.Pic_Size_Max || largeSize)
                            {
                                pictmp = CImageLibrary.GetThumbnail(imagepath, 800, 1024);
                            }
                            else
                            {
                                pictmp = (byte[])CImageLibrary.CompressToBytes(imagepath, 50);
                            }
                            resultString = WCClient.Code.RequestCommon.HttpGetData(url, FormEvents.RESP_RESULT, pictmp, imagepath, postData);
                        }
                        else
                        {
                            resultString = WCClient.Code.RequestCommon.HttpGetData(url, FormEvents.RESP_RESULT, imagepath, postData);
                        }

                        //上传失败
                        if (string.Compare("false", resultString) == 0)
                        {
                            break;
                        }
                        JObject result = JsonConvert.DeserializeObject(resultString) as JObject;
                        // An error flag in the server's JSON reply also stops the remaining
                        // uploads.
                        if (CheckData.Check_Bool(result["error"]))
                        {
                            break;
                        }
                        success = true;
                    }

                    if (IsHandleCreated && !IsDisposed)
                    {
                        BeginInvoke(new Action(() =>
                        {
                            if (!success)
                            {
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Any exception, including a reply that is not valid JSON, is logged and
                    // swallowed, so the caller gets no failure signal.
                    LogHelper.Log("Upload_Image " + ex.ToString());
                }
            });
            // As a background thread, it does not keep the process alive after the application's
            // foreground threads exit.
            thread.IsBackground = true;
            thread.Start();
        }
        #endregion
    }
}
