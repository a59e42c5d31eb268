/*
 * Uploads local image files one at a time to the server's session image endpoint. GIFs are first
 * converted to JPG in the cache directory, and the upload stops if the converted file is over the
 * send limit. Each file is posted with the session id, visitor id and access way, either unchanged
 * or as re-encoded bytes when it is large. A failed conversion, an empty reply or an error flag in
 * the JSON reply ends the loop, so later files are not sent. Exceptions are logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain
    {
        private void Js_NoticeUpdateImageList(string[] uploads)
        {
            try
            {
                foreach (string path in uploads)
                {
                    string imgPath = path;
                    FileInfo fileInfo = new FileInfo(imgPath);
                    if (fileInfo.Extension.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
                    {
                        //转换为jpg后再上传
                        string jpgPath = Path.Combine(Config.CacheImageDir, fileInfo.Name.ToLower().Replace(".gif", "") + ".jpg");
                        if (!CImageLibrary.SaveBmpToJpg(imgPath, jpgPath))
                        {
                            // Returning here ends the whole batch, not only this file.
                            return;
                        }
                        imgPath = jpgPath;
                        fileInfo = new FileInfo(imgPath);
                        // Here only converted GIFs are checked against the send limit.
                        if (fileInfo.Length > Config.Send_Pic_Size_Max)
                        {
                            if (this.IsHandleCreated && !this.IsDisposed)
                            {
                                // BeginInvoke posts the warning to the form's own thread. The
                                // handle and disposal check avoids calling it on a form without a
                                // live handle.
                                this.BeginInvoke(new Action(ShowSendPicTooLarge));
                            }
                            return;
                        }
                    }

                    Dictionary<string, string> form = new Dictionary<string, string>();
                    form.Add("guid", StringHelper.GetGuidLongString());
                    form.Add("sessionid", session.sessionid.ToString());
                    form.Add("visitorid", visitorid);
                    form.Add("accessway", session.accessway.ToString());

                    // Adding the tick count makes each request URL distinct.
                    string url = Config.ServerURL + "api/session/gimage?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                    string jo_ = string.Empty;

                    Size imgSize = CImageLibrary.GetImageSize(imgPath);
                    // For example, with access way 10, a 2000x1000 image is re-encoded whatever
                    // its file size, because its width is over 1500.
                    bool isSend = fileInfo.Length > Config.Pic_Normal_Size_Max
                        || (session.accessway == 10 && (imgSize.Width > 1500 || imgSize.Height > 1500));
                    if (isSend)
                    {
                        //修改图片大小
                        byte[] bytes = null;

                        // Files over Pic_Size_Max, and oversized access-way-10 images, go through
                        // GetThumbnail(800, 1024). Other large files are compressed with 50L.
                        if (fileInfo.Length > Config.Pic_Size_Max
                            || (session.accessway == 10 && (imgSize.Width > 1500 || imgSize.Height > 1500)))
                        {
                            bytes = CImageLibrary.GetThumbnail(imgPath, 800, 1024);
                        }
                        else
                        {
                            bytes = CImageLibrary.CompressToBytes(imgPath, 50L);
                        }

                        jo_ = RequestCommon.HttpGetData(url, "POST", bytes, imgPath, form);
                    }
                    else
                    {
                        jo_ = RequestCommon.HttpGetData(url, "POST", imgPath, form);
                    }

                    // An empty reply ends the batch, so the remaining files are skipped.
                    if (string.Compare("", jo_) == 0)
                    {
                        break;
                    }
                    JObject json = JsonConvert.DeserializeObject(jo_) as JObject;
                    // When Check_Bool reports the error field as set, the remaining uploads are
                    // skipped.
                    if (CheckData.Check_Bool(json["error"]))
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Js_NoticeUpdateImageList:" + ex.ToString());
            }
        }
    }
}
