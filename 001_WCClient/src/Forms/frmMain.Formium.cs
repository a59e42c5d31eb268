/*
 * Uploads each selected local image for a chat session to the server's upload handler, converting
 * bmp files to jpg and shrinking large images first. For each path it builds the session headers,
 * sends the file whole, recompressed or as a thumbnail depending on size and access way, and
 * parses the JSON reply. An HTML reply or an error flag ends the loop early. Form updates go
 * through BeginInvoke, and any exception is logged.
 */
using Net.HtmlUI;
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
    public partial class frmMain : Formium
    {
        #region  Formium
        //得到下载发送图片
        public void LoadAppNativeFrm(string[] uploads, SessionItem session, string visitorid)
        {
            try
            {
                //弹出成功提示
                bool success = false;

                for (int u = 0; u < uploads.Length; u++) //可能会框选多张图片，所以要全部过一遍
                {
                    string localpic = uploads[u];
                    string sendpath = string.Empty;
                    var fileInfo = new FileInfo(localpic);//缩略图也是jpg格式
                    if (fileInfo.Extension.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase)) //如果是bmp的话转成jpg格式发送
                    {
                        // The converted copy goes into the cache directory under the lower-cased
                        // base name. For example, "Photo.BMP" becomes "photo.jpg".
                        sendpath = Path.Combine(Config.CacheImageDir, fileInfo.Name.ToLower().Replace(".bmp", "") + ".jpg");
                        if (!CImageLibrary.SaveBmpToJpg(localpic, sendpath))//保存成jpg
                        {
                            return;
                        }
                        localpic = sendpath;
                        fileInfo = new FileInfo(localpic);
                        // This size limit is checked only for converted bmp files. An oversized
                        // result stops the whole batch after the warning is queued.
                        if (fileInfo.Length > Config.Send_Pic_Size_Max)
                        {
                            //跨线程窗体操作需要用到此方法
                            if (this.IsHandleCreated && !this.IsDisposed)
                            {
                                this.BeginInvoke(new Action(ShowPicSizeTooLarge));
                            }
                            return;
                        }
                    }

                    Dictionary<string, string> headers = new Dictionary<string, string>();
                    headers.Add("MicroMessenger-Request-Id", StringHelper.GetGuidLongString());
                    headers.Add("MicroMessenger-Session-Id", session.sessionid.ToString());
                    headers.Add("MicroMessenger-Visitor-Id", visitorid);
                    headers.Add("MicroMessenger-Access-Way", session.accessway.ToString());
                    // The current tick count makes each request URL distinct.
                    string getUrl = Config.ServerURL + "Uploadfile.ashx?username=" + Config.AccountID + "&clientid=" + DateTime.Now.Ticks;

                    string token = string.Empty;
                    Size size = CImageLibrary.GetImageSize(localpic);
                    // Either condition leads to re-encoding. Under access way 10, a small 2000x900
                    // image still takes this branch because its width exceeds 1500.
                    if (fileInfo.Length > Config.Pic_Normal_Size_Max || (session.accessway == 10 && (size.Width > 1500 || size.Height > 1500)))
                    {
                        byte[] data = null;//超过大小限制之后生成一张缩略图发送
                        // A thumbnail of at most 800x1024 is used for very large files or
                        // oversized dimensions. Otherwise the image is recompressed at quality 50.
                        if (fileInfo.Length > Config.Pic_Size_Max || (session.accessway == 10 && (size.Width > 1500 || size.Height > 1500)))
                        {
                            data = CImageLibrary.GetThumbnail(localpic, 800, 1024);
                        }
                        else
                        {
                            data = (byte[])CImageLibrary.CompressToBytes(localpic, 50);
                        }
                        token = RequestCommon.HttpGetData(getUrl, "image/jpeg", data, localpic, headers);
                    }
                    else
                    {
                        token = RequestCommon.HttpGetData(getUrl, "image/jpeg", localpic, headers);
                    }

                    // The whole reply must equal this content-type string exactly. When it does,
                    // the remaining images are not sent.
                    if (string.Compare("text/html; charset=utf-8", token) == 0)
                    {
                        break;
                    }

                    JObject result = Newtonsoft.Json.JsonConvert.DeserializeObject(token) as JObject;
                    // A true error flag also stops the loop, and success keeps the value set by
                    // earlier images.
                    if (CheckData.Check_Bool(result["error"]))
                    {
                        break;
                    }
                    // Success is set once any image gets through, even if a later one fails.
                    success = true;
                }

                //跨线程窗体操作需要用到此方法
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        if (!success)
                        {
                        }
                    }));
                }
            }
            catch (Exception e)
            {
                // Any exception from conversion, upload or parsing is logged and the method ends.
                LogHelper.Log("发送内部图片出错" + e.ToString());
            }
        }

        #endregion
    }
}
