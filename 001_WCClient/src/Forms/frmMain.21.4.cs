/*
 * Uploads chat images chosen in the embedded browser UI to the server for the currently selected
 * session. SendImage is callable from JavaScript: it splits a comma-separated path list, captures
 * the session and returns at once, while a thread-pool work item uploads the files one by one. BMP
 * files are first converted to a JPEG in the cache folder, and large images are shrunk or
 * recompressed before posting. The loop stops at the first empty or error response, and UI work is
 * marshalled back with BeginInvoke only while the form still has a live handle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Collector;
using WCClient.Code.Control;
using WCClient.Code.Models;
using WCClient.Code.WxInfo;
using WCClient.Code.WxInfo.TcpMsg;
using WCClient.Code.WxInfo.Utils;
using WCClient.Resources;
using WCClient.Code.Common;
using WCClient.Code.Common.Sqlite;
using WCClient.Code.Upload;
using System.Web;
using Net.HtmlUI;
using ChromeUI;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {

        /// <summary>
        /// 上传聊天图片信息
        /// </summary>
        [JSFunctionAttribute]
        public true_false SendImage(string fileNames, string visitorid)
        {
            try
            {
                var uploads = fileNames.Split(new char[] { ',' });

                if (uploads.Length == 0)
                {
                    return true_false.True;
                }

                // The session is read before queuing, so the background loop uses the session that
                // was selected at call time even if the user switches afterwards.
                var session = Config.CurrnetSelectSession;

                ThreadPool.QueueUserWorkItem(delegate
                {
                    try
                    {
                        bool success = false;
                        string file = string.Empty;
                        FileInfo info = null;
                        for (int i = 0; i < uploads.Length; i++)
                        {
                            file = uploads[i];

                            info = new FileInfo(file);

                            //文件类型检查
                            if (info.Extension.EndsWith("bmp", StringComparison.OrdinalIgnoreCase))
                            {
                                // Example: "Photo.BMP" is lowercased to "photo.bmp", the Replace
                                // drops "bmp" to give "photo.", and appending "jpg" yields
                                // "photo.jpg" in the cache folder.
                                string cacheFileName = Path.Combine(Config.CacheImageDir, info.Name.ToLower().Replace("bmp", "") + "jpg");

                                // A failed conversion returns from the whole work item, so later
                                // files in the list are not uploaded.
                                if (!CImageLibrary.SaveBmpToJpg(file, cacheFileName))
                                {
                                    return;
                                }
                                file = cacheFileName;
                                info = new FileInfo(file);

                                // This Send_Pic_Size_Max limit is checked only for files converted
                                // from BMP, and the tip is shown on the UI thread.
                                if (info.Length > Config.Send_Pic_Size_Max)
                                {
                                    if (IsHandleCreated && !IsDisposed)
                                    {
                                        BeginInvoke(new Action(ShowImageTooLargeTip));
                                    }
                                    return;
                                }
                            }

                            var visitor_data = new Dictionary<string, string>();
                            visitor_data.Add("guid", StringHelper.GetGuidLongString());
                            visitor_data.Add("sessionid", session.sessionid.ToString());
                            visitor_data.Add("visitorid", visitorid);
                            visitor_data.Add("accessway", session.accessway.ToString());
                            // The current tick count as p gives each request a different URL.
                            string getUrl = Config.ServerURL + "/server/s?r=a.o&t=g&u=" + Config.AccountID + "&p=" + DateTime.Now.Ticks;
                            string result = string.Empty;

                            //压缩
                            var imageSize = CImageLibrary.GetImageSize(file);
                            bool zoom = false;
                            // Zooming happens when the file exceeds Pic_Normal_Size_Max, or for
                            // accessway 10 when either side is over 1500 pixels; for example, a
                            // 2000x900 image is zoomed however small the file is.
                            if (info.Length > Config.Pic_Normal_Size_Max)
                                zoom = true;
                            if (session.accessway == 10 && (imageSize.Width > 1500 || imageSize.Height > 1500))
                                zoom = true;

                            if (!zoom)
                            {
                                result = RequestCommon.HttpGetData(getUrl, "application/json", file, visitor_data);
                            }
                            else
                            {
                                byte[] ImageBytes = null;
                                // Files over Pic_Size_Max or oversized accessway 10 images get an
                                // 800 by 1024 thumbnail, and the rest are recompressed with 50.
                                if (info.Length > Config.Pic_Size_Max || (session.accessway == 10 && (imageSize.Width > 1500 || imageSize.Height > 1500)))
                                    ImageBytes = CImageLibrary.GetThumbnail(file, 800, 1024);
                                else
                                    ImageBytes = CImageLibrary.CompressToBytes(file, 50);
                                result = RequestCommon.HttpGetData(getUrl, "application/json", ImageBytes, file, visitor_data);
                            }

                            // An empty response ends the loop, and any remaining files are
                            // skipped.
                            if (string.Compare(string.Empty, result) == 0)
                            {
                                break;
                            }
                            JObject json = JsonConvert.DeserializeObject(result) as JObject;
                            // A true "error" field in the server reply also stops the remaining
                            // uploads.
                            if (CheckData.Check_Bool(json["error"]))
                            {
                                break;
                            }
                            // success is never reset, so a failure after an earlier successful
                            // file leaves it true.
                            success = true;
                        }

                        // BeginInvoke throws when the form has no handle or is disposed, so the
                        // callback is skipped in that case.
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
                    catch (Exception e)
                    {
                        // Exceptions on the pool thread cannot reach the JavaScript caller, so
                        // they are only logged.
                        LogHelper.Log("图片消息上传不成功：" + e.ToString());
                    }
                });
            }
            catch (Exception)
            {
            }
            // True is returned whatever happens, because the uploads finish later on the
            // background thread.
            return true_false.True;
        }

    }
}
