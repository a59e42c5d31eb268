/*
 * Uploads the files a user picked for a chat session to the server, and asks the server for a
 * session's cached data. SendMultiPic posts each file in turn to the account's CacheSendImage
 * endpoint, along with the session id, visitor id and access way. It picks a send path by file
 * type and size: images may be converted from BMP, shrunk or recompressed first, non-images over 3
 * MB go in chunks, and the rest go as attachments. QuerySessionData posts a query to the
 * CacheSendImage endpoint under the Api path and passes any returned data to UpdateSessionData.
 * Both methods end by calling BeginInvoke, and only while the form has a handle and is not
 * disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Net.HtmlUI;
using ThoughtWorks.QRCode.Codec;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Files are sent one by one in array order. The loop stops at the first reply equal to
        /// "failed" or at the first reply whose Message passes Check_Bool, so later files are not
        /// sent. Once any file is accepted, success stays true, because a later break does not
        /// reset it.
        /// </summary>
        public void SendMultiPic(SessionItem session, string visitorid, string[] uploads)
        {
            //上传原始图片
            try
            {
                bool success = false;
                string url = "";
                string result;
                Dictionary<string, string> reqParamDic = null;
                bool isimage = false;
                string filename;

                Size size;

                FileInfo fi;

                byte[] bytes;
                JObject jpCheck = null;

                for (int i = 0; i < uploads.Length; ++i)
                {
                    filename = uploads[i];

                    isimage = CheckData.IsImage(Path.GetExtension(filename).ToLower());

                    fi = new FileInfo(filename);

                    // A new parameter set with a fresh guid is built for every file, so each
                    // upload is a separate request.
                    reqParamDic = new Dictionary<string, string>();
                    reqParamDic.Add("guid", StringHelper.GetGuidLongString());
                    reqParamDic.Add("session", session.sessionid.ToString());
                    reqParamDic.Add("visitorid", visitorid);
                    reqParamDic.Add("accessway", session.accessway.ToString());

                    // The Ticks query value changes the URL on every call.
                    url = Config.ServerURL + "/TS/" + Config.AccountID + "/Sender/CacheSendImage?t=" + DateTime.Now.Ticks;
                    result = string.Empty;

                    if (isimage)
                    {
                        //bmp图片先转换为jpg
                        if (fi.Extension.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
                        {
                            // The converted file goes in the cache folder under the lowercased
                            // name with ".bmp" removed, so "Photo.BMP" becomes
                            // "photo_compress.jpg".
                            string jpgfile = Path.Combine(Config.CacheImageDir, fi.Name.ToLower().Replace(".bmp", "") + "_compress.jpg");
                            if (!CImageLibrary.SaveBmpToJpg(filename, jpgfile))
                            {
                                // A failed conversion leaves the whole method, skipping the
                                // remaining files and the final UI callback.
                                return;
                            }

                            filename = jpgfile;
                            fi = new FileInfo(filename);

                            //发往用户的文件，不能超过Config.Send_Pic_Size_Max大小
                            if (fi.Length > Config.Send_Pic_Size_Max)
                            {
                                // BeginInvoke needs a live window handle, so it is checked before
                                // the size warning is shown on the UI thread.
                                if (!IsHandleCreated || IsDisposed)
                                {
                                    return;
                                }

                                BeginInvoke(new Action(ShowPicSizeExceeded));
                                return;
                            }
                        }

                        size = CImageLibrary.GetImageSize(filename);

                        // For access way 10, a 2000x900 image takes the thumbnail path whatever
                        // its byte size. Otherwise a file over Pic_Normal_Size_Max is thumbnailed
                        // if it is also over Pic_Size_Max, and recompressed at quality 50 if not.
                        if (fi.Length > Config.Pic_Normal_Size_Max || (session.accessway == 10 && (size.Width > 1500 || size.Height > 1500)))
                        {
                            if (fi.Length > Config.Pic_Size_Max || (session.accessway == 10 && (size.Width > 1500 || size.Height > 1500)))
                            {
                                bytes = CImageLibrary.GetThumbnail(filename, 800, 1024);
                            }
                            else
                            {
                                bytes = CImageLibrary.CompressToBytes(filename, 50L);
                            }

                            result = RequestCommon.HttpGetData(url, "image", bytes, filename, reqParamDic);
                        }
                        else
                        {
                            result = RequestCommon.HttpGetData(url, "image", filename, reqParamDic);
                        }
                    }
                    else if (fi.Length > 3 * 1024 * 1024)
                    {
                        result = RequestCommon.HttpChunkSendFile(url, "file", filename, reqParamDic);
                    }
                    else
                    {
                        result = RequestCommon.HttpGetData(url, "attachment", filename, reqParamDic);
                    }

                    if (string.Compare("failed", result) == 0)
                    {
                        break;
                    }

                    // A reply that is not "failed" is parsed as JSON; if parsing throws, the catch
                    // below logs the exception.
                    jpCheck = JsonConvert.DeserializeObject(result) as JObject;
                    if (CheckData.Check_Bool(jpCheck["Message"]))
                    {
                        break;
                    }

                    success = true;
                }

                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }

                BeginInvoke(new Action(() =>
                {
                    if (!success)
                    {
                    }
                }));
            }
            catch (Exception ex)
            {
                // Any exception ends the remaining uploads and is written to the log.
                LogHelper.Log("Error:" + ex.ToString());
            }
        }

        private void QuerySessionData(SessionItem session)
        {
            bool success;
            Dictionary<string, string> reqParamDic = new Dictionary<string, string>();
            reqParamDic.Add("session", session.sessionid.ToString());
            reqParamDic.Add("visitorid", session.visitorid);

            string url = Config.ServerURL + "/Api/" + Config.AccountID + "/Sender/CacheSendImage?t=" + DateTime.Now.Ticks;
            // The request type "query" tells the endpoint to return cached data instead of storing
            // a file.
            string result = RequestCommon.HttpGetData(url, "query", reqParamDic);
            success = false;

            JObject json = null;
            string data = string.Empty;
            if (string.Compare("failed", result) != 0)
            {
                json = JsonConvert.DeserializeObject(result) as JObject;
                // When Message does not pass Check_Bool, success is set and nothing is updated.
                // Only the other branch reads the data field.
                if (!CheckData.Check_Bool(json["Message"]))
                {
                    success = true;
                }
                else
                {
                    data = (string)json["data"];
                    // A data value of "none" means there is nothing to store for this session.
                    if (string.Compare("none", data) != 0)
                    {
                        UpdateSessionData(session.sessionid, data);
                    }
                }
            }

            if (!IsHandleCreated || IsDisposed)
            {
                return;
            }

            BeginInvoke(new Action(() =>
            {
                if (!success)
                {
                }
            }));
        }
    }
}
