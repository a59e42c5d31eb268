/*
 * Uploads a session's selected image files to the server one at a time. A GIF is first converted
 * to a JPEG in the image cache. Each file is then sent either unchanged or as reduced bytes from
 * CImageLibrary, with session and visitor identifiers as form parameters. The JSON reply's
 * rspSuccfully flag decides whether the loop goes on. UI work is marshalled to the form thread
 * through BeginInvoke, and exceptions raised in the method are logged, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using WCClient.Code.Common;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Drawing;
using WCClient.Code;
using Logs = WCClient.Code.Common.LogHelper;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        private void send_message(WCClient.Code.Models.SessionItem session, string[] uploads)
        {
            try
            {
                bool success = false;
                string file = string.Empty;
                FileInfo fi = null;
                for (int i = 0; i < uploads.Length; i++)
                {
                    file = uploads[i];
                    fi = new FileInfo(file);

                    // Extension keeps its dot and the match ignores case, so photo.GIF qualifies.
                    if (fi.Extension.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
                    {
                        // The name is lowercased before every ".gif" is removed, so Anim.GIF
                        // becomes anim.jpg in CacheImageDir.
                        string jpgFile = System.IO.Path.Combine(WCClient.Code.Config.CacheImageDir, fi.Name.ToLower().Replace(".gif", "") + ".jpg");
                        if (!WCClient.Code.Common.CImageLibrary.SaveBmpToJpg(file, jpgFile))
                        {
                            // A failed conversion ends the whole method silently, and any later
                            // files are not sent.
                            return;
                        }

                        file = jpgFile;
                        fi = new FileInfo(file);
                        // Only converted GIFs are checked against Send_Pic_Size_Max, and the size
                        // is measured after conversion.
                        if (fi.Length > WCClient.Code.Config.Send_Pic_Size_Max)
                        {
                            // BeginInvoke needs a created window handle, so a form that is closed
                            // or has no handle skips the message.
                            if (!IsHandleCreated || IsDisposed)
                            {
                                return;
                            }
                            BeginInvoke(new Action(() =>
                            {
                                ShowMessage("上传图片过大，请更改！", ChromeUI.JPopupIcon.Information);
                            }));
                            return;
                        }
                    }

                    Dictionary<string, string> paramsList = new Dictionary<string, string>();
                    paramsList.Add("name", StringHelper.GetGuidLongString());
                    paramsList.Add("sessionid", session.sessionid.ToString());
                    paramsList.Add("visitorid", visitorid);
                    paramsList.Add("accessway", session.accessway.ToString());

                    // The Ticks value makes each request URL distinct.
                    string url = WCClient.Code.Config.ServerURL + @"/sendimg_upload.aspx?account=" + WCClient.Code.Config.AccountID + "&rand=" + DateTime.Now.Ticks;
                    string result = string.Empty;

                    System.Drawing.Size image_size = WCClient.Code.Common.CImageLibrary.GetImageSize(file);

                    // Files over Pic_Normal_Size_Max, or accessway 10 images wider or taller than
                    // 1500 px, are sent as processed bytes. For example, a 2000x900 image on
                    // accessway 10 takes this branch whatever its file size.
                    if (fi.Length > WCClient.Code.Config.Pic_Normal_Size_Max || (session.accessway == 10 && (image_size.Width > 1500 || image_size.Height > 1500)))
                    {
                        byte[] bytes = null;
                        // The same 1500 px rule forces the thumbnail, so that 2000x900 image goes
                        // to GetThumbnail(file, 800, 1024). Otherwise only files over Pic_Size_Max
                        // get a thumbnail and the rest are compressed.
                        if (fi.Length > WCClient.Code.Config.Pic_Size_Max || (session.accessway == 10 && (image_size.Width > 1500 || image_size.Height > 1500)))
                        {
                            bytes = WCClient.Code.Common.CImageLibrary.GetThumbnail(file, 800, 1024);
                        }
                        else
                        {
                            bytes = WCClient.Code.Common.CImageLibrary.CompressToBytes(file, 50);
                        }

                        result = WCClient.Code.RequestCommon.HttpGetData(url, "text/plain;charset=utf-8", bytes, file, paramsList);
                    }
                    else
                    {
                        result = WCClient.Code.RequestCommon.HttpGetData(url, "text/plain;charset=utf-8", file, paramsList);
                    }

                    JObject jo = null;
                    // An empty reply ends the loop before parsing, so the remaining files are not
                    // sent.
                    if (string.Compare(string.Empty, result) == 0)
                    {
                        break;
                    }

                    jo = JsonConvert.DeserializeObject(result) as JObject;
                    // When Check_Bool reads rspSuccfully as true, the loop stops without setting
                    // success.
                    if (CheckData.Check_Bool(jo["rspSuccfully"]))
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
                // Failures such as a reply that is not JSON are logged with their full text.
                Logs.Log("error:send_message=>" + ex.ToString());
            }
        }
    }
}
