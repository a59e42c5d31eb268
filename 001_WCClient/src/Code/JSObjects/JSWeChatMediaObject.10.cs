/*
 * Bridges JavaScript calls from the media page to native upload, download, share and file-save
 * work, and sends localized result messages back to the page. Each request handler parses the
 * first JavaScript argument as a JSON object and stops if it is null or its "issendall" field is
 * true. Otherwise it stores the object in a fresh context whose Owner is this instance and starts
 * that context's Run on a thread-pool thread. The two file pickers show a dialog and check the
 * chosen file's size against a Config limit before acting. The Notify methods push a GreenAlert
 * message to the main browser frame, and two of them also call a function in the "contentFrame"
 * frame.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Chromium.WebBrowser;
using WCClient.Older;
using WCClient.Resources;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 用于多媒体界面的Js对象处理
    /// </summary>
    public partial class JsWeChatMediaObject : JSObject
    {
        /// <summary>
        /// Runs for an upload call from JavaScript. Example: {"issendall":"true"} returns without
        /// work, while {"issendall":"false"} or an object without that field starts the upload,
        /// because Convert.ToBoolean reads a null string as false. A value such as "yes" throws
        /// FormatException, which the catch below logs.
        /// </summary>
        private void HandleUploadMediaRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A null or empty argument array means nothing is done and nothing is logged.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    UploadContext context = new UploadContext();
                    context.Owner = this;
                    string bReturn = e.Arguments[0].ToString();
                    // The literal JSON null yields a null JObject, handled next; text whose top
                    // level is not an object throws and is logged.
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(bReturn);
                    if (context.data == null)
                    {
                        return;
                    }
                    if (Convert.ToBoolean((string)context.data["issendall"]))
                    {
                        return;
                    }
                    // BeginInvoke runs Run on a thread-pool thread and returns at once, so the
                    // JavaScript call is not held while the upload runs; exceptions thrown inside
                    // Run do not reach this handler's catch.
                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Log("SendVideo :Javascript Error " + ex.ToString());
            }
        }

        /// <summary>
        /// Same parse, filter and background start as the upload handler, but with a
        /// DownloadContext.
        /// </summary>
        private void HandleDownloadMediaRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    DownloadContext context = new DownloadContext();
                    context.Owner = this;
                    string bReturn = e.Arguments[0].ToString();
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(bReturn);
                    if (context.data == null)
                    {
                        return;
                    }
                    if (Convert.ToBoolean((string)context.data["issendall"]))
                    {
                        return;
                    }
                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Log("SendVoice :Javascript Error " + ex.ToString());
            }
        }

        #region 选择文件对话框
        /// <summary>
        /// Lets the user pick a picture and, if it is within the size limit, passes its name and
        /// encoded path to chooseclick in the content frame. Cancelling the dialog returns with no
        /// message to the page.
        /// </summary>
        private void SelectFile(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            string filename = null;
            FileInfo finfo = null;
            try
            {
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = Langs.TEXT_PIC_FILTER;
                if (ofd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                filename = ofd.FileName;
                finfo = new FileInfo(filename);
                // Only sizes strictly above the limit are refused; a file exactly at
                // Config.Pic_Size_Max passes.
                if (finfo.Length > Config.Pic_Size_Max)
                {
                    settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_UPLOAD_TIPOVER + "\");");
                }
                else
                {
                    string name = Path.GetFileName(filename);
                    // Base64 output uses only letters, digits, '+', '/' and '=', so the full path,
                    // backslashes included, fits inside the double-quoted JavaScript string
                    // without escaping; the page receives the path encoded, not as plain text.
                    string path = Convert.ToBase64String(Encoding.UTF8.GetBytes(filename));
                    // The result goes to the content frame, while the size warning above goes to
                    // the main frame.
                    settingForm.WebBrowser.Browser.GetFrame("contentFrame").ExecuteJavascript(
                       string.Format("chooseclick(\"{0}\",\"{1}\",\"{2}\");",
                        name,
                        path,
                        ofd.SafeFileName));
                }
            }
            catch (Exception ex)
            {
                Log("SendLocalFile :Javascript Error " + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Shares the parse and filter steps of the upload handler and runs a ShareContext in the
        /// background.
        /// </summary>
        private void HandleShareMediaRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ShareContext context = new ShareContext();
                    context.Owner = this;
                    string bReturn = e.Arguments[0].ToString();
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(bReturn);
                    if (context.data == null)
                    {
                        return;
                    }
                    if (Convert.ToBoolean((string)context.data["issendall"]))
                    {
                        return;
                    }
                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Log("SendLocalFile :Javascript Error " + ex.ToString());
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one shows the file dialog on the calling thread, and the
        /// dialog and chosen path are stored on the context before Run starts.
        /// </summary>
        private void HandleSaveFileRequest(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    SaveFileContext2 context = new SaveFileContext2();
                    context.Owner = this;
                    string bReturn = e.Arguments[0].ToString();
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(bReturn);
                    if (context.data == null)
                    {
                        return;
                    }
                    if (Convert.ToBoolean((string)context.data["issendall"]))
                    {
                        return;
                    }

                    // The picture filter is used whatever the "from" value is.
                    context.ofd = new OpenFileDialog();
                    context.ofd.Filter = Langs.TEXT_PIC_FILTER;
                    if (context.ofd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    context.filename = context.ofd.FileName;
                    FileInfo finfo = new FileInfo(context.filename);
                    // The size limit depends on the "from" field. Example: "sendpic" checks
                    // Config.KF_Size_Max; "poster", "cover" or "banner" check
                    // Config.Poster_Size_Max; any other value, or a missing field, applies no size
                    // check and goes straight to Run.
                    if ((string)context.data["from"] == "sendpic")
                    {
                        if (finfo.Length > Config.KF_Size_Max)
                        {
                            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_UPLOAD_KF_TIPOVER + "\");");
                            // Returning here means no context runs for an oversized file; the page
                            // only sees the alert.
                            return;
                        }
                    }
                    else if ((string)context.data["from"] == "poster"
                        || (string)context.data["from"] == "cover"
                        || (string)context.data["from"] == "banner")
                    {
                        if (finfo.Length > Config.Poster_Size_Max)
                        {
                            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_UPLOAD_POSTER_TIPOVER + "\");");
                            return;
                        }
                    }
                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Log("SendLocalFile :Javascript Error " + ex.ToString());
            }
        }

        /// <summary>
        /// Shows only the localized upload-success message in the main frame.
        /// </summary>
        private void NotifyCancelSelection()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.success(\"" + Langs.TEXT_UPLOAD_SUCCESS + "\");");
        }

        /// <summary>
        /// Shows the generic operation-failed alert; NotifyReloadContent, NotifyViewStateChanged
        /// and several others below send the same text.
        /// </summary>
        private void NotifyRefreshPage()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        private void NotifyReloadContent()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        /// <summary>
        /// Shows the send-success alert in the main frame, then calls photoSent() in the content
        /// frame, which must define that function or the call fails in the page.
        /// </summary>
        private void NotifyPhotoSentWithAlert()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.success(\"" + Langs.TEXT_SEND_SUCCESS + "\");");
            settingForm.WebBrowser.Browser.GetFrame("contentFrame").ExecuteJavascript("photoSent();");
        }

        private void NotifyViewStateChanged()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        private void NotifyScrollTop()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        private void NotifyNavigateBack()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        /// <summary>
        /// Reports the generic operation-success message; NotifyAudioReady sends the same one.
        /// </summary>
        private void NotifyScanResult()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.success(\"" + Langs.TEXT_OPERATE_SUCCESS + "\");");
        }

        private void NotifyMenuOpened()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        /// <summary>
        /// Uses the voice-specific failure text, as does NotifyVoiceStopped.
        /// </summary>
        private void NotifyVoiceStarted()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_VOICE_FAILED + "\");");
        }

        private void NotifyGalleryClosed()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        private void NotifyLocationChanged()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        private void NotifyVoiceStopped()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_VOICE_FAILED + "\");");
        }

        private void NotifyPhotoPicked()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        /// <summary>
        /// Shows the upload-success alert, then calls uploadDone() in the content frame; it is the
        /// only notifier that pairs that alert with a page callback.
        /// </summary>
        private void NotifyUploadDone()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.success(\"" + Langs.TEXT_UPLOAD_SUCCESS + "\");");
            settingForm.WebBrowser.Browser.GetFrame("contentFrame").ExecuteJavascript("uploadDone();");
        }

        private void NotifyTabSwitched()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        private void NotifyAudioReady()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.success(\"" + Langs.TEXT_OPERATE_SUCCESS + "\");");
        }

        private void NotifyFileListLoaded()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }

        /// <summary>
        /// Shows the generic operation-failed alert in the main frame, like most notifiers here.
        /// </summary>
        private void NotifyKeyboardHidden()
        {
            settingForm.WebBrowser.ExecuteJavascript("GreenAlert.alert(\"" + Langs.TEXT_OPERATE_FAILED + "\");");
        }
    }
}
