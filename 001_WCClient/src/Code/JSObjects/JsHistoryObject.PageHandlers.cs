/*
 * Handles JavaScript callbacks from the history page in the Chromium browser and passes each one
 * to the owning history form or to a background worker. Handlers that read arguments first check
 * that at least one exists and use only the first. Most catch any exception and log it after a
 * resource-string prefix. The query, session, export and report handlers fill a worker object and
 * start its method with Action.BeginInvoke, so the browser callback returns without waiting. The
 * static helpers at the end cast their object parameters, where they have any, and forward to a
 * single call.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.JSObjects;
using WCClient.Forms;
using JsonConvert = Newtonsoft.Json.JsonConvert;

namespace WCClient.Code.JSObjects
{
    public partial class JsHistoryObject : JSObject
    {
        /// <summary>
        /// Moves the history form to the page number taken from the first argument's IntValue;
        /// further arguments are ignored, and a missing argument does nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandlePageChange(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length != 0)
                {
                    this.historyForm.PageChange(b.Arguments[0].IntValue);
                }
            }
            catch (Exception e)
            {
                // Any exception, including one thrown inside PageChange, is logged with the full
                // exception text and is not rethrown to the browser.
                LogHelper.Log((string)GetResourceString(144118) + e.ToString());
            }
        }

        /// <summary>
        /// Passes the first argument's string form to CheckData.OpenBrowser, and skips an empty
        /// string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleOpenBrowser(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length != 0)
                {
                    string text = b.Arguments[0].ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        CheckData.OpenBrowser(text);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetResourceString(144176) + e.ToString());
            }
        }

        /// <summary>
        /// Parses the first argument as a JSON object and hands it, with a session id read from one
        /// of its keys, to a HistoryFetchState whose BuildHistoryRequest then runs asynchronously.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleHistoryQuery(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length != 0)
                {
                    HistoryFetchState state = new HistoryFetchState();
                    state.owner = this;
                    // Text that is not valid JSON throws from the parser and lands in the catch
                    // below; a null result is filtered out by the next check.
                    state.data = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    if (state.data != null)
                    {
                        state.sessionid = CheckData.Check_Long(state.data[(string)GetResourceString(7618)]);
                        // owner, data and sessionid are all assigned before BeginInvoke, so
                        // BuildHistoryRequest runs on a pool thread against a fully filled state
                        // while this handler returns at once.
                        new Action(state.BuildHistoryRequest).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetResourceString(144228) + e.ToString());
            }
        }

        /// <summary>
        /// Reads a session id from the first argument and, if it is non-zero, starts
        /// HistoryExporter.BuildAndSendHistory on a pool thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSessionSelect(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length != 0)
                {
                    HistoryExporter exporter = new HistoryExporter();
                    exporter.Owner = this;
                    exporter.sessionid = CheckData.Check_Long(b.Arguments[0]);
                    // A zero result from Check_Long stops here, so no exporter is started for
                    // session 0.
                    if (exporter.sessionid != 0)
                    {
                        new Action(exporter.BuildAndSendHistory).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetResourceString(144294) + e.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandlePlaceholder(object a, CfrV8HandlerExecuteEventArgs b)
        {
        }

        /// <summary>
        /// Asks the user for a target file, then starts an ExportTask over the form's current
        /// filter; the incoming arguments are never read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleExportWorks(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                ExportTask task = new ExportTask();
                task.Owner = this;
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = (string)GetFileFilter();
                // The suggested name is the string from GetDefaultFolder followed by a fixed
                // resource string.
                saveFileDialog.FileName = (string)GetDefaultFolder() + (string)GetResourceString(35810);
                // Cancelling or closing the dialog returns before any script runs or any task is
                // queued.
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // A script built from two resource strings around GetExportFolder's result runs in
                // the form's browser before the background task starts.
                this.historyForm.Chromium.ExecuteJavascript((string)GetResourceString(14138) + (string)GetExportFolder() + (string)GetResourceString(7358));
                // Every task field is assigned before BeginInvoke, because Run reads them on
                // another thread.
                task.filename = saveFileDialog.FileName;
                task.begin = this.historyForm.beginTime;
                task.end = this.historyForm.endTime;
                task.sql = this.historyForm.sql;
                task.order = this.historyForm.order;
                new Action(task.Run).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetResourceString(134980) + e.ToString());
            }
        }

        /// <summary>
        /// Follows the same steps as HandleExportWorks but with HistoryExporter2; here the filter
        /// values are copied before the dialog so the proposed file name can include the begin and
        /// end times.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSaveReport(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                HistoryExporter2 exporter = new HistoryExporter2();
                exporter.Owner = this;
                exporter.begin = this.historyForm.beginTime;
                exporter.end = this.historyForm.endTime;
                exporter.sql = this.historyForm.sql;
                exporter.order = this.historyForm.order;
                System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
                saveFileDialog.Filter = (string)UJ9vL8dFCSheCtUx7sgR();
                // The proposed name joins six parts in order: the default folder, resource string
                // 7546, the begin time, 7546 again, the end time, and resource string 144376; both
                // times are formatted with the one format string 144352.
                saveFileDialog.FileName = (string)ConcatAll(new string[]
                {
                    (string)GetDefaultFolder(),
                    (string)GetResourceString(7546),
                    exporter.begin.ToString((string)GetResourceString(144352)),
                    (string)GetResourceString(7546),
                    exporter.end.ToString((string)GetResourceString(144352)),
                    (string)GetResourceString(144376)
                });
                // On cancel the exporter is simply dropped and nothing is queued.
                if (saveFileDialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }

                // The chosen path is passed through ReplaceText together with two
                // resource strings, and the result is kept as publicfilename.
                exporter.publicfilename = (string)ReplaceText(saveFileDialog.FileName, GetResourceString(144376), GetResourceString(144390));
                // This script differs from the one in HandleExportWorks only in its middle part,
                // which comes from DZB4qXdF7NqiWlDGIQM3.
                this.historyForm.Chromium.ExecuteJavascript((string)GetResourceString(14138) + (string)DZB4qXdF7NqiWlDGIQM3() + (string)GetResourceString(7358));
                new Action(exporter.ExportHistory).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetResourceString(134980) + e.ToString());
            }
        }

        /// <summary>
        /// Writes the HTML text to filename, creating or overwriting the file, and reports the
        /// outcome as a bool instead of throwing; any failure, such as a bad path or denied access,
        /// gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool WriteHtml(string HtmlBody,string filename)
        {
            try
            {
                File.WriteAllText(filename,HtmlBody);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Forwards a non-empty first argument to the history form's ShowPicture.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleNavigate(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length != 0)
                {
                    string text = b.Arguments[0].ToString();
                    if (!string.IsNullOrEmpty(text))
                    {
                        this.historyForm.ShowPicture(text);
                    }
                }
            }
            catch (Exception e)
            {
                // Uses the same log prefix as HandleLoadData, so the two failures can be told
                // apart only by the exception text.
                LogHelper.Log((string)GetResourceString(144412) + e.ToString());
            }
        }

        /// <summary>
        /// Parses the first argument as a JSON object and, if it has content, starts a search on
        /// the history form through StartHistorySearch.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleLoadData(object a, CfrV8HandlerExecuteEventArgs b)
        {
            try
            {
                if (b.Arguments != null && b.Arguments.Length != 0)
                {
                    JObject jobject = JsonConvert.DeserializeObject<JObject>(b.Arguments[0].ToString());
                    // The call is skipped when parsing gives null or when CountProperties
                    // returns zero for the object.
                    bool flag = jobject == null || CountProperties(jobject) == 0;
                    if (!flag)
                    {
                        StartHistorySearch(this.historyForm, jobject);
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log((string)GetResourceString(144412) + e.ToString());
            }
        }

        /// <summary>
        /// Opens the browser developer tools, passing a null IntPtr? as the argument.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleShowDevTools(object a, CfrV8HandlerExecuteEventArgs b)
        {
            this.historyForm.ShowDevTools(default(IntPtr?));
        }

        /// <summary>
        /// Every resource lookup in this file goes through this wrapper; it returns whatever
        /// StringTable.ResourceLookup yields for the integer key, and callers cast that result to
        /// string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResourceString(int a)
        {
            return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
        }

        /// <summary>
        /// This wrapper and the ones below it take object parameters and cast them before
        /// forwarding, so an argument of the wrong type throws InvalidCastException at run time
        /// rather than failing to compile.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object AddJsFunction(object a, object b)
        {
            return ((JSObject)a).AddFunction((string)b);
        }

        /// <summary>
        /// Subscribes b to the function's Execute event; calling this twice with the same handler
        /// adds it twice, so it would then run twice per call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void BindExecuteHandler(object a, object b)
        {
            ((JSFunction)a).Execute += (CfrV8HandlerExecuteEventHandler)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetArguments(object a)
        {
            return ((CfrV8HandlerExecuteEventArgs)a).Arguments;
        }

        /// <summary>
        /// Returns the token stored under key b, or null when the key is absent, as JObject's
        /// string indexer does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetJsonValue(object a, object b)
        {
            return ((JObject)a)[(string)b];
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CheckStringValue(object a)
        {
            return CheckData.Check_String(a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long CheckLongValue(object a)
        {
            return CheckData.Check_Long(a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int CheckIntValue(object a)
        {
            return CheckData.Check_Int(a);
        }

        /// <summary>
        /// Decodes percent escapes and plus signs in the string; a null input returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object UrlDecodeString(object a)
        {
            return HttpUtility.UrlDecode((string)a);
        }

        /// <summary>
        /// Starts the delegate on a thread-pool thread with callback b and state c, and returns the
        /// IAsyncResult typed as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object BeginInvokeAction(object a, object b, object c)
        {
            return ((Action)a).BeginInvoke((AsyncCallback)b, c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object a, object b)
        {
            return string.Concat((string)a, (string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LogError(object a)
        {
            LogHelper.Log((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConvertHtmlToText(object a)
        {
            return CheckData.HtmlToText((string)a);
        }

        /// <summary>
        /// Puts the object on the clipboard; Windows Forms requires the calling thread to be STA
        /// for this.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void CopyToClipboard(object a)
        {
            System.Windows.Forms.Clipboard.SetDataObject(a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsNullOrEmptyString(object a)
        {
            return string.IsNullOrEmpty((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StartsWithText(object a, object b, StringComparison c)
        {
            return ((string)a).StartsWith((string)b, c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDownloadUrl()
        {
            return Config.DownloadURL;
        }

        /// <summary>
        /// Concatenates the string forms of every element in the object array; null elements add
        /// nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatObjects(object a)
        {
            return string.Concat((object[])a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void OpenInBrowser(object a)
        {
            CheckData.OpenBrowser((string)a);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void UpdateSetting(object a, object b)
        {
            Config.UpdateSetting((string)a, b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPictureViewer()
        {
            return frmPictureViewer.Instance;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowPictureViewer(object a, object b)
        {
            ((frmPictureViewer)a).ShowPicture((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetIntValue(object a)
        {
            return ((CfrV8Value)a).IntValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ChangeHistoryPage(object a, int pageIndex)
        {
            ((frmHistory)a).PageChange(pageIndex);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFileFilter()
        {
            return DialogProvider.AccountService.ujgwhHdRMF();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogFilter(object a, object b)
        {
            ((System.Windows.Forms.FileDialog)a).Filter = (string)b;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDefaultFolder()
        {
            return SessionServices.SessionProvider.pR1ioKEeYD();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogFileName(object a, object b)
        {
            ((System.Windows.Forms.FileDialog)a).FileName = (string)b;
        }

        /// <summary>
        /// Shows the dialog modally and blocks until the user closes it, then returns which button
        /// closed it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static System.Windows.Forms.DialogResult ShowDialogResult(object a)
        {
            return ((System.Windows.Forms.CommonDialog)a).ShowDialog();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetChromium(object a)
        {
            return ((Net.HtmlUI.WinFormium)a).Chromium;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetExportFolder()
        {
            return SessionServices.SessionProvider.Q8kivShAo9();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThreeStrings(object a, object b, object c)
        {
            return string.Concat((string)a, (string)b, (string)c);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool ExecuteScript(object a, object b)
        {
            return ((BrowserCore)a).ExecuteJavascript((string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDialogFileName(object a)
        {
            return ((System.Windows.Forms.FileDialog)a).FileName;
        }
    }
}
