/*
 * Handlers called from page script through a Chromium V8 handler, each taking a JSON object as its
 * first argument and replying through JsCallbackHelper.Run with that same object plus added result
 * fields. Every handler follows one path: deserialize the argument into a JObject, return without
 * a reply on null or on a failed key check, then build the reply in a lambda that runs off the
 * calling thread, either through delegate BeginInvoke or a dedicated STA thread. Some handlers
 * first show a dialog or form (image file, cropped head picture, video file, contact selection).
 * One replies with a fixed coordinate string, and the rest reply with a failure carrying
 * Lang.Info_NotImplementYet. Errors raised before the lambda starts are logged to file with a
 * per-handler tag, and most handlers then run a script in the host form's browser.
 */
using Chromium;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// JS对像
    /// </summary>
    public partial class JsWeChatProgramObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// JS回调方法：选择文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ChooseAndUploadImage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The lifted comparison is false both when Arguments is null and when no argument
                // was passed, so in either case the handler returns and the page gets no callback.
                if (e.Arguments?.Length > 0)
                {
                    JObject data = null;
                    string filename = null;
                    //参数
                    data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    // DeserializeObject returns null for input such as an empty string or the JSON
                    // literal null, and this returns quietly. Malformed JSON throws instead and
                    // lands in the catch below.
                    if (data == null)
                    {
                        return;//没有提供参数
                    }

                    // filename starts as an empty string, not null, so when the key check below
                    // fails the reply still carries a filename property whose value is "".
                    filename = "";
                    // The indexer returns null for a missing property and the string cast keeps it
                    // null, so an absent key and an empty value both skip the file dialog.
                    if (!string.IsNullOrEmpty((string)data[LookupText(188434)]))
                    {
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.Filter = (string)GetCachedProfile();
                        // The dialog runs synchronously on the thread that invoked the handler, so
                        // the handler does not return until the user closes it. Cancelling returns
                        // with no callback to the page.
                        bool result = openFileDialog.ShowDialog() == DialogResult.OK;
                        if (!result)
                        {
                            return;
                        }
                        filename = openFileDialog.FileName;

                        var fi = new FileInfo(filename);
                        // The comparison is strict: with a limit of 1000 bytes, a 1001-byte file
                        // is rejected and a 1000-byte file passes.
                        var over = fi.Length > Config.Pic_Size_Max;
                        if (over)
                        {
                            // The oversize notice is a script built from two LookupText strings
                            // around GetSharedState(), where the catch block uses GetClientInfo().
                            // No JS callback runs, so the page gets no result object for this
                            // call.
                            ExecuteScript(GetChromiumBrowser(hostForm), string.Concat(LookupText(40680), GetSharedState(), LookupText(7358)));
                            return;
                        }
                    }

                    // The lambda captures data and filename. JObject.Add throws if data already
                    // has a filename property, and because the delegate runs through BeginInvoke
                    // with no EndInvoke, that exception is not observed by the catch below and the
                    // callback is skipped.
                    Action action2 = () =>
                    {
                        data.Add("filename", filename);
                        JsCallbackHelper.Run(data, JsApiResultHelper.SuccessResult);
                    };
                    // BeginInvoke queues the lambda on a thread-pool thread and returns at once,
                    // so the catch below covers only deserialization, the dialog and the size
                    // check.
                    action2.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "selectPicCallback:" + ex.ToString());
                ExecuteScript(GetChromiumBrowser(hostForm), string.Concat(LookupText(40680), GetClientInfo(), LookupText(7358)));
            }
        }

        /// <summary>
        /// JS回调方法：选择头像
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ExecuteDataCallback(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    //参数
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data == null)
                    {
                        return;//没有提供参数
                    }
                    // The crop form is created and shown modally inside the pooled thread, so the
                    // V8 handler has already returned while the user is still cropping.
                    Action action2 = () =>
                    {
                        var form = new FrmHeadPicClip();
                        form.ShowDialog();
                        // If the form closes without a clipped image, nothing is sent back to the
                        // page.
                        if (form.ClipedFile != null)
                        {
                            // The Base64 text from ImageToBase64 is prefixed to form a PNG data
                            // URI. width and height below are taken from the clipped image, not
                            // from the source file.
                            data.Add("src", "data:image/png;base64," + ImageUtil.ImageToBase64(form.ClipedFile));
                            data.Add("filename", form.Filename);
                            data.Add("width", form.ClipedFile.Width);
                            data.Add("height", form.ClipedFile.Height);
                            // size is 0 when the form reports no file name. Otherwise it is that
                            // file's length on disk, read here, and a missing file throws inside
                            // the delegate, where the catch below does not see it.
                            data.Add("size", string.IsNullOrEmpty(form.Filename) ? 0 : new FileInfo(form.Filename).Length);
                            JsCallbackHelper.Run(data, JsApiResultHelper.SuccessResult);
                        }
                    };
                    action2.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "selectHeadPicCallback:" + ex.ToString());
                // Same error path as the image handler: log under this handler's tag, then run the
                // LookupText and GetClientInfo script.
                ExecuteScript(GetChromiumBrowser(hostForm), string.Concat(LookupText(40680), GetClientInfo(), LookupText(7358)));
            }
        }

        /// <summary>
        /// JS回调方法：选择视频
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ValidateDataAndNotify(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    //参数
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data == null)
                    {
                        return;//没有提供参数
                    }

                    // An empty value and a missing key both end the call here with no reply.
                    if ((string)data[LookupText(8346)] == "" || (string)data[LookupText(8346)] == null)
                    {
                        return;
                    }

                    Action action2 = () =>
                    {
                        string filename = null;
                        // The dialog is created inside the lambda because the lambda runs on the
                        // STA thread started below.
                        OpenFileDialog openFileDialog = new OpenFileDialog();
                        openFileDialog.Filter = "(Video Files)|*.mp4";
                        openFileDialog.Title = Lang.Client_SelectFile_Title;
                        bool result = openFileDialog.ShowDialog() == DialogResult.OK;
                        if (result)
                        {
                            filename = openFileDialog.FileName;
                        }

                        // A cancelled dialog leaves filename null, so the reply is CanceledResult
                        // with an empty filename and thumbTempFilePath and a duration of "0".
                        if (string.IsNullOrEmpty(filename))//取消了
                        {
                            data.Add("filename", "");
                            data.Add("duration", "0");
                            data.Add("thumbTempFilePath", "");
                            JsCallbackHelper.Run(data, JsApiResultHelper.CanceledResult);
                        }
                        else
                        {
                            data.Add("filename", filename);
                            // duration is always the string "0" and thumbTempFilePath is always
                            // empty, so only filename and the result kind differ from the cancel
                            // branch.
                            data.Add("duration", "0");
                            data.Add("thumbTempFilePath", "");

                            JsCallbackHelper.Run(data, JsApiResultHelper.SuccessResult);
                        }
                    };
                    // A dedicated thread replaces BeginInvoke here. Exceptions inside it are
                    // caught and logged under the same tag as the outer handler, and the page gets
                    // no reply.
                    var thread = new Thread(() =>
                    {
                        try
                        {
                            action2();
                        }
                        catch (Exception threadEx)
                        {
                            LogUtil.WriteLogToFile(Lang.Exception_JsCall + "getVideoFile:" + threadEx.ToString());
                        }
                    });
                    // OpenFileDialog.ShowDialog needs a single-threaded apartment and throws
                    // ThreadStateException on an MTA thread, so the apartment state must be set
                    // before Start.
                    thread.SetApartmentState(ApartmentState.STA);
                    // As a background thread it does not keep the process alive if the application
                    // exits while the dialog is open.
                    thread.IsBackground = true;
                    thread.Start();
                }
            }
            catch (Exception ex)
            {
                // This handler's outer catch only logs and runs no script.
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "getVideoFile:" + ex.ToString());
            }
        }

        /// <summary>
        /// JS回调方法：获取地理位置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void CheckDataAndDispatch(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    //参数
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data == null)
                    {
                        return;//没有提供参数
                    }

                    // Only an empty string stops the call. A missing key casts to null, which is
                    // not equal to "", so the handler goes on.
                    if ((string)data[LookupText(8346)] == "")
                    {
                        return;
                    }

                    Action action2 = () =>
                    {
                        string latlng = null;
                        // latlng is always this fixed comma-separated pair, so the reply is
                        // SuccessResult with that string under latlng.
                        latlng = "113.38346,23.15622";

                        if (string.IsNullOrEmpty(latlng))
                        {
                            data.Add("latlng", "");
                            JsCallbackHelper.Run(data, JsApiResultHelper.CanceledResult);
                        }
                        else
                        {
                            data.Add("latlng", latlng);
                            JsCallbackHelper.Run(data, JsApiResultHelper.SuccessResult);
                        }
                    };
                    action2.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // As with the video handler, the catch only logs.
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "getLocation:" + ex.ToString());
            }
        }

        /// <summary>
        /// JS回调方法：扫描二维码
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void DispatchDataAction(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    //参数
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data == null)
                    {
                        return;//没有提供参数
                    }
                    // The reply is always FailureResult with msg set to Lang.Info_NotImplementYet.
                    // No scanning takes place.
                    Action action2 = () =>
                    {
                        //未实现功能
                        data.Add("msg", Lang.Info_NotImplementYet);
                        JsCallbackHelper.Run(data, JsApiResultHelper.FailureResult);
                    };
                    action2.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "scanQRCode:" + ex.ToString());
                ExecuteScript(GetChromiumBrowser(hostForm), string.Concat(LookupText(40680), GetClientInfo(), LookupText(7358)));
            }
        }

        /// <summary>
        /// JS回调方法：选择通讯录成员
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ProcessJsonPayload(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    //参数
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data == null)
                    {
                        return;//没有提供参数
                    }

                    Action action2 = () =>
                    {
                        //选择通讯录成员
                        var form = new FrmSelectSNS();
                        // The selection form is shown modally on the pooled thread, and the reply
                        // waits until it closes.
                        form.ShowDialog();
                        if (form.SelectedSNS != null)
                        {
                            // SelectedSNS is serialized to JSON text, so member holds a string the
                            // page must parse, not a nested object.
                            data.Add("member", JsonConvert.SerializeObject(form.SelectedSNS));
                        }
                        // SuccessResult is sent even when nothing was selected, in which case the
                        // reply has no member property.
                        JsCallbackHelper.Run(data, JsApiResultHelper.SuccessResult);
                    };
                    action2.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "selecttalkroom:" + ex.ToString());
                ExecuteScript(GetChromiumBrowser(hostForm), string.Concat(LookupText(40680), GetClientInfo(), LookupText(7358)));
            }
        }

        /// <summary>
        /// JS回调方法：选择发送的文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ForwardPayloadCallback(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    //参数
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data == null)
                    {
                        return;//没有提供参数
                    }
                    // Same fixed reply as the QR handler: FailureResult with the not-implemented
                    // message, and no file dialog is shown.
                    Action action2 = () =>
                    {
                        //未实现功能
                        data.Add("msg", Lang.Info_NotImplementYet);
                        JsCallbackHelper.Run(data, JsApiResultHelper.FailureResult);
                    };
                    action2.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "fileSendDialog:" + ex.ToString());
                ExecuteScript(GetChromiumBrowser(hostForm), string.Concat(LookupText(40680), GetClientInfo(), LookupText(7358)));
            }
        }

        /// <summary>
        /// JS回调方法：选择下载的文件夹
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyPayloadAction(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    //参数
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data == null)
                    {
                        return;//没有提供参数
                    }
                    // Same fixed FailureResult reply; no folder dialog is shown.
                    Action action2 = () =>
                    {
                        //未实现功能
                        data.Add("msg", Lang.Info_NotImplementYet);
                        JsCallbackHelper.Run(data, JsApiResultHelper.FailureResult);
                    };
                    action2.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "fileDownloadDialog:" + ex.ToString());
                ExecuteScript(GetChromiumBrowser(hostForm), string.Concat(LookupText(40680), GetClientInfo(), LookupText(7358)));
            }

        }

        /// <summary>
        /// JS回调方法：发送视频号请求
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleJsonCallback(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    //参数
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data == null)
                    {
                        return;//没有提供参数
                    }
                    // Same fixed FailureResult reply with Lang.Info_NotImplementYet in msg.
                    Action action2 = () =>
                    {
                        //未实现功能
                        data.Add("msg", Lang.Info_NotImplementYet);
                        JsCallbackHelper.Run(data, JsApiResultHelper.FailureResult);
                    };
                    action2.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "wxachannelRequest:" + ex.ToString());
                ExecuteScript(GetChromiumBrowser(hostForm), string.Concat(LookupText(40680), GetClientInfo(), LookupText(7358)));
            }
        }

        /// <summary>
        /// JS回调方法：发送视频号请求
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ParseAndInvokeCallback(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    //参数
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (data == null)
                    {
                        return;//没有提供参数
                    }

                    // Same empty-string-only check as the location handler: a missing key passes
                    // and still gets the failure reply below.
                    if ((string)data[LookupText(8346)] == "")
                    {
                        return;
                    }

                    Action action2 = () =>
                    {
                        //未实现功能
                        data.Add("msg", Lang.Info_NotImplementYet);
                        JsCallbackHelper.Run(data, JsApiResultHelper.FailureResult);
                    };
                    action2.BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // This catch only logs and runs no script, unlike the other not-implemented
                // handlers.
                LogUtil.WriteLogToFile(Lang.Exception_JsCall + "wxachannelopenteensmodalRequest:" + ex.ToString());
            }
        }
    }
}
