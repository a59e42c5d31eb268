/*
 * Passes turntable data to the page hosted in the embedded Chromium browser by running JavaScript
 * handler calls whose arguments are JSON-serialized objects. LoadTurntableData sends paging values
 * straight to HandleTurntableData on whatever thread calls it. GetBigTurntableData queries the
 * server on a new thread, then marshals the outcome onto DAMZqFOoYso's thread with BeginInvoke
 * before calling HandleBigTurntableData. SaveQRImage writes a QR code image to disk and then
 * queues sKOZq4C0Ooy on that same thread. Exceptions in the last two methods are logged, not
 * rethrown.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using Net.HtmlUI;
using Chromium.WebBrowser;
using Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Common;
using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code.Math;
using ICSharpCode.SharpZipLib.Zip;
using System.Linq.Expressions;
using System.Drawing;
using System.Drawing.Imaging;
using ThoughtWorks.QRCode.Codec;
using Newtonsoft.Json.Serialization;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterTurntableObject : JSObject
    {
        private void LoadTurntableData(int totalpage, int total, int num, int page, JObject turntableData)
        {
            // The page receives the argument `page` under the key "rotation", not "page". If
            // turntableData has no "spins" key, "spins" is still sent, with a null value.
            var obj_data = new JObject();
            obj_data.Add("spins", turntableData["spins"] == null ? null : turntableData["spins"]);
            obj_data.Add("rotation", page);
            obj_data.Add("num", num);
            obj_data.Add("totalpage", totalpage);
            obj_data.Add("total", total);
            DAMZqFOoYso.Chromium.ExecuteJavascript("HandleTurntableData(" + JsonConvert.SerializeObject(obj_data, Formatting.None, Consts.DateTimeConverter) + ");");
        }
        private void GetBigTurntableData(string begintime, string endtime, string tid)
        {
            new Thread(() =>
            {
                try
                {
                    var parames = new Dictionary<string, string>();
                    bool success = false;
                    JObject jData = null;
                    string state = string.Empty;
                    parames.Add("begintime", begintime);
                    parames.Add("endtime", endtime);
                    parames.Add("tid", tid);
                    // The server request runs on the worker thread so the UI thread is not blocked
                    // while it waits.
                    var result = EGdZqcglyw0("/api/Turntable/GetBigTurntableData", parames, "");
                    // Either of these two literal replies counts as failure, and the JSON parse
                    // below is skipped.
                    if (string.Compare("Err_Returned", result) == 0 || string.Compare("-258", result) == 0)
                    {
                        success = false;
                        jData = null;
                    }
                    else
                    {
                        // A true "state" leaves success false, so the page is sent the raw
                        // response text. A false or missing "state" sets success true, so only the
                        // "data" field is forwarded.
                        bool result2 = CheckData.Check_Bool((jData = JsonConvert.DeserializeObject(result) as JObject)["state"]);
                        if (result2)
                        {
                            state = CheckData.Check_String(jData["message"]);
                        }
                        else
                        {
                            success = true;
                        }
                    }
                    // BeginInvoke throws if the control has no window handle or has been disposed,
                    // so the callback is dropped in those cases.
                    if (!DAMZqFOoYso.IsHandleCreated || DAMZqFOoYso.IsDisposed)
                    {
                        return;
                    }
                    DAMZqFOoYso.BeginInvoke((Action)(() =>
                    {
                        if (success)
                        {
                            DAMZqFOoYso.Chromium.ExecuteJavascript("HandleBigTurntableData(" + JsonConvert.SerializeObject(jData["data"], Formatting.None, Consts.DateTimeConverter) + ");");
                        }
                        else
                        {
                            // Serializing the string turns it into a quoted, escaped JavaScript
                            // string literal, so the response text cannot break the generated
                            // script.
                            DAMZqFOoYso.Chromium.ExecuteJavascript("HandleBigTurntableData(" + JsonConvert.SerializeObject(result ?? string.Empty) + ");");
                        }
                    }));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("GetBigTurntableData出错：" + ex);
                }
            }).Start();
        }
        private void SaveQRImage(string url, int width, int height, string savefile, int index)
        {
            try
            {
                QRCodeEncoder qRCodeEncoder = new QRCodeEncoder();
                qRCodeEncoder.QRCodeEncodeMode = QRCodeEncoder.ENCODE_MODE.BYTE;
                qRCodeEncoder.QRCodeScale = 5;
                qRCodeEncoder.QRCodeVersion = 0;
                qRCodeEncoder.QRCodeErrorCorrect = QRCodeEncoder.ERROR_CORRECTION.M;
                Image image = qRCodeEncoder.Encode(url);
                Bitmap bitmap = new Bitmap(width, height);
                Graphics graphics = Graphics.FromImage(bitmap);
                // The QR image is stretched to the requested width and height, whatever its
                // encoded size.
                graphics.DrawImage(image, 0, 0, width, height);
                // An index of 0 saves a JPEG, and any other value saves a PNG.
                bitmap.Save(savefile, index == 0 ? ImageFormat.Jpeg : ImageFormat.Png);
                image.Dispose();
                graphics.Dispose();
                if (!DAMZqFOoYso.IsHandleCreated || DAMZqFOoYso.IsDisposed)
                {
                    return;
                }
                // sKOZq4C0Ooy runs only after the file has been written, and it runs on the
                // control's own thread.
                DAMZqFOoYso.BeginInvoke(new Action(sKOZq4C0Ooy));
            }
            catch (Exception ex)
            {
                LogHelper.Log("SaveQRImage出错：" + ex);
            }
        }
    }
}
