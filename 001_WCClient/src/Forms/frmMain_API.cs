/*
 * Uploads one or more local files for a chat session on a background task, one at a time and in
 * order. Each file is posted as a "qqfile" part to the server's Login handler, along with a new
 * Guid, the session id, the visitor id and the access way. Images may first be converted from BMP
 * to JPG and then shrunk by size tier, while non-image files over 3 MiB are sent in chunks. The
 * loop stops at the first empty or error reply, and any exception is logged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {



        #region 其他相关
        /// <summary>
        /// 使用提交文件模式发送
        /// </summary>
        /// <param name="session"></param>
        /// <param name="uploads"></param>
        private void commonSend(SessionItem session, params string[] uploads)
        {
            // The visitor id is read when the method is called, but the other session fields are
            // read inside the task.
            string visitorid = session.visitorid;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    bool success = false;
                    JObject info = null;
                    foreach (string upload in uploads)
                    {
                        string filename = upload;
                        // The extension is lowercased before the image check, so ".PNG" and ".png"
                        // are treated alike.
                        var isimage = Code.Common.CheckData.IsImage(Path.GetExtension(filename).ToLower());
                        FileInfo fi = new FileInfo(filename);
                        Dictionary<string, string> dic = new Dictionary<string, string>();
                        dic.Add("Guid", Code.Common.StringHelper.GetGuidLongString());
                        dic.Add("UserID", session.sessionid.ToString());
                        dic.Add("VisitorID", visitorid);
                        dic.Add("UserType", session.accessway.ToString());
                        string url = Code.Config.ServerURL + "/Login.ashx?" + Code.Config.AccountID + "=" + DateTime.Now.Ticks;
                        string result = string.Empty;
                        if (isimage)
                        {
                            if (fi.Extension.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
                            {
                                // The name is lowercased before ".bmp" is removed, so "Shot.BMP"
                                // becomes "shot.bmp", then "shot", then "shot.jpg" in the cache
                                // folder.
                                string newfilePath = Path.Combine(Config.CacheImageDir, fi.Name.ToLower().Replace(".bmp", "") + ".jpg");
                                if (!Code.Common.CImageLibrary.SaveBmpToJpg(filename, newfilePath))
                                {
                                    // A failed conversion leaves the whole task, so later files
                                    // are not sent and no UI callback is queued.
                                    return;
                                }
                                filename = newfilePath;
                                fi = new FileInfo(filename);
                                // If the converted JPG is still over Send_Pic_Size_Max,
                                // updateConnectStatus is queued on the UI thread and the task
                                // ends.
                                if (fi.Length > Code.Config.Send_Pic_Size_Max)
                                {
                                    if (this.IsHandleCreated && !this.IsDisposed)
                                    {
                                        this.BeginInvoke(new Action(this.updateConnectStatus));
                                    }
                                    return;
                                }
                            }
                            var size = Code.Common.CImageLibrary.GetImageSize(filename);
                            // The pixel limit applies only when accessway is 10, and either side
                            // counts, so a 1600x900 image is oversize.
                            bool oversize = session.accessway == 10 && (size.Width > 1500 || size.Height > 1500);
                            // There are three tiers. An image within Pic_Normal_Size_Max that is
                            // not oversize is sent unchanged. One above that but within
                            // Pic_Size_Max is passed through CompressToBytes with 50. One above
                            // Pic_Size_Max, or oversize, goes through GetThumbnail with 800 and
                            // 1024.
                            if (fi.Length > Config.Pic_Normal_Size_Max || oversize)
                            {
                                byte[] data = null;
                                if (fi.Length > Config.Pic_Size_Max || oversize)
                                {
                                    data = Code.Common.CImageLibrary.GetThumbnail(filename, 800, 1024);
                                }
                                else
                                {
                                    data = Code.Common.CImageLibrary.CompressToBytes(filename, 50L);
                                }
                                // This overload sends the processed bytes, and the file name is
                                // passed along with them.
                                result = Code.RequestCommon.HttpGetData(url, "qqfile", data, filename, dic);
                            }
                            else
                            {
                                result = Code.RequestCommon.HttpGetData(url, "qqfile", filename, dic);
                            }
                        }
                        else if (fi.Length > 3145728L)
                        {
                            result = Code.RequestCommon.HttpChunkSendFile(url, "qqfile", filename, dic);
                        }
                        else
                        {
                            result = Code.RequestCommon.HttpGetData(url, "qqfile", filename, dic);
                        }

                        // An empty reply ends the loop. success is never reset, so it stays true
                        // if an earlier file was accepted.
                        if (string.Compare(string.Empty, result) == 0)
                        {
                            break;
                        }
                        info = JsonConvert.DeserializeObject(result) as JObject;
                        if (Code.Common.CheckData.Check_Bool(info["error"]))
                        {
                            // A reply with its error flag set stops the remaining files from being
                            // sent.
                            break;
                        }
                        success = true;
                    }
                    // BeginInvoke needs the form's handle, so the callback is queued only while
                    // the form exists and is not disposed.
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
                    // Exceptions from conversion, upload or JSON parsing are only logged with
                    // their full text.
                    Code.Common.LogHelper.Log("发送消息异常:" + e.ToString());
                }
            });
        }

        #endregion
    }
}
