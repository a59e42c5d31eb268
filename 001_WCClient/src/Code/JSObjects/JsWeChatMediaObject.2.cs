/*
 * Handlers that page script in an embedded Chromium browser calls, each getting a V8 execute event
 * whose first argument is usually a JSON string parsed into a JObject. Some do their work directly
 * on the calling thread: they show WinForms dialogs, download a URL to a chosen file, copy text to
 * the clipboard or load a URL into a named frame. Others put the parsed data and a back-reference
 * to this object into a context object and run its Execute method on the thread pool through
 * BeginInvoke. Work that touches settingForm is marshalled with Invoke, and only while the form
 * has a handle and is not disposed. Each handler catches its own exceptions and logs them after a
 * prefix string from GetString.
 */
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// Cleared by ResetPending when page script calls it.
        /// </summary>
        private bool isPending;

        /// <summary>
        /// Takes a JSON object from script, asks the user for a target file, then streams the body
        /// at the object's URL field into that file and notifies settingForm on its UI thread.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveRemoteFile(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length > 0)
                {
                    // A JSON literal null deserializes to null, and the handler then returns
                    // without showing a dialog.
                    JObject data = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    if (data == null) return;

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Title = Config.Voice_Choice;
                    saveFileDialog.FilterIndex = 0;
                    saveFileDialog.RestoreDirectory = true;
                    saveFileDialog.FileName = GetString(119528);
                    saveFileDialog.Filter = GetString(159660);
                    // Cancelling here returns before any request is made, so nothing is downloaded
                    // or created.
                    if (saveFileDialog.ShowDialog() != DialogResult.OK) return;
                    string toFile = saveFileDialog.FileName;

                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(data[GetString(50440)].ToString());
                    Stream stream = request.GetResponse().GetResponseStream();

                    // The first chunk is read before File.Create, so a failing response stream
                    // leaves no empty file behind.
                    byte[] buffer = new byte[512];
                    int read = stream.Read(buffer, 0, buffer.Length);

                    FileStream fs = File.Create(toFile);

                    // Read returns 0 only at end of stream, so a 1300-byte body is written as 512,
                    // 512 and 276 bytes.
                    while (read > 0)
                    {
                        fs.Write(buffer, 0, read);
                        read = stream.Read(buffer, 0, buffer.Length);
                    }
                    fs.Close();
                    stream.Close();

                    // Invoke blocks this thread until NotifyCancelSelection has run on the form's
                    // UI thread.
                    if (settingForm.IsHandleCreated && !settingForm.IsDisposed)
                    {
                        settingForm.Invoke(new Action(NotifyCancelSelection));
                    }
                }
            }
            catch (Exception e)
            {
                Log(GetString(159682) + e.ToString());
            }
        }

        /// <summary>
        /// Lets the user pick a voice file and, if it is small enough, passes its path to the page
        /// by loading a URL built from it into a named frame.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SelectVoiceFile(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                OpenFileDialog opf = new OpenFileDialog();
                opf.Title = Config.Voice_Choice;
                if (opf.ShowDialog() == DialogResult.OK)
                {
                    string filePath = opf.FileName;
                    FileInfo fileInfo = new FileInfo(filePath);
                    // The limit is inclusive: a file exactly Voice_Size_Max bytes long is
                    // accepted.
                    if (fileInfo.Length <= Config.Voice_Size_Max)
                    {
                        // The UTF-8 path is Base64 encoded so that its characters survive in the
                        // URL, e.g. "a" becomes "YQ==". The raw path, the encoded path and the
                        // bare file name are joined between GetString separators.
                        string encodedPath = Convert.ToBase64String(Encoding.UTF8.GetBytes(filePath));
                        settingForm.WebBrowser.Browser.GetFrame(GetString(18260)).LoadUrl(string.Concat(new string[]
                        {
                            GetString(159746), filePath, GetString(8610), encodedPath, GetString(8610), opf.SafeFileName, GetString(7358)
                        }));
                    }
                    else
                    {
                        // An oversized file is not sent; the page only receives the size message
                        // through script.
                        settingForm.WebBrowser.ExecuteJavascript(GetString(40680) + Config.Voice_Size_Text + GetString(7358));
                        return;
                    }
                }
                else
                {
                    return;
                }
            }
            catch (Exception e)
            {
                Log(GetString(159782) + e.ToString());
            }
        }

        /// <summary>
        /// Hands the parsed JSON to a ListRequestContext and runs its Execute on the thread pool,
        /// so the V8 callback returns at once. Exceptions thrown inside Execute occur on that other
        /// thread and do not reach this catch.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DispatchListData(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length > 0)
                {
                    ListRequestContext context = new ListRequestContext();
                    context.Owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    if (context.data == null) return;
                    // An empty "value" field means there is nothing to request, so no background
                    // work starts.
                    if (string.IsNullOrEmpty(context.data["value"].ToString())) return;
                    new Action(context.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                Log(GetString(159850) + e.ToString());
            }
        }

        /// <summary>
        /// Same pattern as DispatchListData, using a ProfileRequestContext.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DispatchProfileData(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length > 0)
                {
                    ProfileRequestContext context = new ProfileRequestContext();
                    context.Owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    if (context.data == null) return;
                    if (string.IsNullOrEmpty(context.data["value"].ToString())) return;
                    new Action(context.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                Log(GetString(159918) + e.ToString());
            }
        }

        /// <summary>
        /// Opens frmMassLabel modally with the script's "value" string as its selected labels. Only
        /// when the user confirms with OK does FileDialogContext.Execute run on settingForm's UI
        /// thread.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OpenMassLabelForm(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length > 0)
                {
                    FileDialogContext context = new FileDialogContext();
                    context.Owner = this;
                    JObject data = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    if (data == null) return;
                    context.frm = new frmMassLabel();
                    context.frm.SelectedLabels = data["value"].ToString();
                    if (context.frm.ShowDialog() != DialogResult.OK) return;
                    if (settingForm.IsHandleCreated && !settingForm.IsDisposed)
                    {
                        settingForm.Invoke(new Action(context.Execute));
                    }
                }
            }
            catch (Exception e)
            {
                Log(GetString(159992) + e.ToString());
            }
        }

        /// <summary>
        /// Takes no arguments from script; it only clears the pending flag.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ResetPending(object a, CfrV8HandlerExecuteEventArgs b)
        {
            this.isPending = false;
        }

        /// <summary>
        /// Validates the JSON, asks for a target file, shows the export text in the page, and then
        /// runs the ExcelExportTask in the background with the chosen file name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveFileFromScript(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length > 0)
                {
                    ExcelExportTask task = new ExcelExportTask();
                    task.Owner = this;
                    task.data = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    if (task.data == null) return;
                    if (string.IsNullOrEmpty(task.data["value"].ToString())) return;

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Title = Config.Help_Save;
                    saveFileDialog.Filter = GetString(160066);
                    // Cancelling leaves the page unchanged and starts no export.
                    if (saveFileDialog.ShowDialog() != DialogResult.OK) return;

                    // The frame is loaded before the task starts, so the page shows the export
                    // text while the file is still being written.
                    settingForm.WebBrowser.Browser.GetFrame(GetString(18260)).LoadUrl(GetString(160086) + Config.Export_Text + GetString(7358));
                    // The filename must be set before BeginInvoke, because Execute may start
                    // reading it at once on another thread.
                    task.filename = saveFileDialog.FileName;
                    new Action(task.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                Log(GetString(160130) + e.ToString());
            }
        }

        /// <summary>
        /// URL-decodes the first argument and places the result on the clipboard, so "a%20b" and
        /// "a+b" both become "a b".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void HandleTextArgument(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length > 0)
                {
                    string text = HttpUtility.UrlDecode(b.Arguments[0].ToString());
                    // Clipboard.SetText throws on an empty string, so text that is empty after
                    // decoding is skipped.
                    if (!string.IsNullOrEmpty(text))
                    {
                        Clipboard.SetText(text);
                    }
                }
            }
            catch (Exception e)
            {
                Log(GetString(160202) + e.ToString());
            }
        }

        /// <summary>
        /// Same pattern as DispatchListData, using a DataRequestContext.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DispatchDataRequest(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length > 0)
                {
                    DataRequestContext context = new DataRequestContext();
                    context.Owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    if (context.data == null) return;
                    if (string.IsNullOrEmpty(context.data["value"].ToString())) return;
                    new Action(context.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception e)
            {
                Log(GetString(160270) + e.ToString());
            }
        }
    }
}
