/*
 * Uploads local image files as attachments for a chat session to the server. Each path is read in
 * turn: PNG files are first converted to JPG in the image cache and dropped if still over the send
 * limit. Larger images are then shrunk to a thumbnail or recompressed before the request. Session
 * fields are posted as form values to sendfileandpic.ashx. Any UI work is posted with BeginInvoke
 * only while the form has a live handle, and exceptions are logged.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using System.Drawing;
using Microsoft.Win32;
using WCClient.Forms;

namespace WCClient.Forms
{
    /// <summary>
    /// 主界面，负责处理Ajax请求
    /// </summary>
    public partial class frmMain : Formium
    {
        #region 发送附件_send_file

        /// <summary>
        /// Each entry in uploads is a local file path; session supplies sessionid and accessway,
        /// and visitorid is passed through unchanged.
        /// </summary>
        private void send_file(string[] uploads, SessionItem session, string visitorid)
        {
                try
                {
                    bool success = false;
                    string temp = string.Empty;
                    FileInfo fileInfo = null;

                    string[] files = uploads;
                    for (int i = 0; i < files.Length; i++)
                    {
                        string content = files[i];
                        temp = content;
                        fileInfo = new FileInfo(temp);

                        // png 先转换为 jpg
                        if (fileInfo.Extension.EndsWith(".png", StringComparison.OrdinalIgnoreCase))
                        {
                            // The JPG name is the lower-cased file name with ".png" removed, so
                            // "Photo.PNG" becomes "photo.jpg" inside Config.CacheImageDir.
                            string jpgPath = Path.Combine(Config.CacheImageDir,
                                fileInfo.Name.ToLower().Replace(".png", "") + ".jpg");

                            if (!CImageLibrary.SaveBmpToJpg(temp, jpgPath))
                            {
                                // A failed conversion returns at once, so this file and every
                                // later one in uploads are not sent, and no message is shown.
                                return;
                            }
                            temp = jpgPath;

                            fileInfo = new FileInfo(temp);
                            // Only converted PNGs are checked against Send_Pic_Size_Max here;
                            // other files skip this limit.
                            if (fileInfo.Length > Config.Send_Pic_Size_Max)
                            {
                                if (this.IsHandleCreated
                                    && !this.IsDisposed)
                                {
                                    // BeginInvoke needs a created window handle, so the notice is
                                    // posted only while the form still exists.
                                    this.BeginInvoke(new Action(this.ShowSendSizeTooLarge));
                                }
                                return;
                            }
                        }

                        Dictionary<string, string> values = new Dictionary<string, string>();
                        values.Add("guid", StringHelper.GetGuidLongString());
                        values.Add("wxsessionid", session.sessionid.ToString());
                        values.Add("visitorid", visitorid);
                        values.Add("accessway", session.accessway.ToString());

                        // The extension is always sent as .jpg, and the tick count makes each
                        // request URL distinct.
                        string sendapi = Config.ServerURL + "/sendfileandpic.ashx?fileextension=.jpg"
                            + "&accountid=" + Config.AccountID
                            + "&datetime=" + DateTime.Now.Ticks;
                        string webResult = string.Empty;

                        Size fileSize = CImageLibrary.GetImageSize(temp);
                        // Example: with accessway 10 and a 2000x1000 image, the width test picks
                        // GetThumbnail(800, 1024) whatever the byte size. A file over
                        // Pic_Normal_Size_Max but within Pic_Size_Max, with no oversized side, is
                        // compressed with CompressToBytes at 50.
                        if (fileInfo.Length > Config.Pic_Normal_Size_Max
                            || (session.accessway == 10 && (fileSize.Width > 1500 || fileSize.Height > 1500)))
                        {
                            byte[] buf = null;
                            if (fileInfo.Length > Config.Pic_Size_Max
                                || (session.accessway == 10 && (fileSize.Width > 1500 || fileSize.Height > 1500)))
                            {
                                buf = CImageLibrary.GetThumbnail(temp, 800, 1024);
                            }
                            else
                            {
                                buf = CImageLibrary.CompressToBytes(temp, 50);
                            }

                            // This overload posts the prepared bytes in buf, while the branch
                            // below posts the file at temp as it is.
                            webResult = RequestCommon.HttpGetData(sendapi, "image/jpeg", buf, temp, values);
                        }
                        else
                        {
                            webResult = RequestCommon.HttpGetData(sendapi, "image/jpeg", temp, values);
                        }

                        JObject objresult = null;
                        if (string.Compare(string.Empty, webResult) == 0)
                        {
                            // An empty response ends the loop, so no later files are sent.
                            break;
                        }

                        objresult = JsonConvert.DeserializeObject(webResult) as JObject;
                        if (CheckData.Check_Bool(objresult["success"]))
                        {
                            break;
                        }

                        success = true;
                    }

                    if (this.IsHandleCreated
                        && !this.IsDisposed)
                    {
                        this.BeginInvoke(new Action(delegate()
                        {
                            if (!success)
                            {
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // An exception from any file ends the whole batch, and it is logged with the
                    // [send_file] prefix.
                    LogHelper.Log("[send_file]" + ex.ToString());
                }
        }
        #endregion
    }
}
