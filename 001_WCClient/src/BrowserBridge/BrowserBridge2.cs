/*
 * Connects calls made by script in an embedded Chromium page to .NET work, and sends results back
 * to the page as script. Each Handle method gets a CfrV8HandlerExecuteEventArgs and parses its
 * first argument as a JSON object. It stores that object in a new per-call context object along
 * with a reference to this bridge, then passes one parameterless method of that context to
 * BeginInvokeAction. HandleFileSelect also shows an open-file dialog and checks the chosen file's
 * size before it hands off the upload. The Report methods run a page script made of a looked-up
 * prefix, a value and a looked-up suffix.
 */
using System;

using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Chromium.Event;
using Newtonsoft.Json;
using BrowserBridge;
using System.Runtime.CompilerServices;
namespace BrowserBridge
{
    partial class BrowserBridge2 : JSObject
    {
        /// <summary>
        /// The guard means args.Arguments[0] is read only when at least one argument exists; a call
        /// with no arguments returns quietly and logs nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleLoadRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if ((args.Arguments != null) && (args.Arguments).Length>0)
                {
                    // A new context is built for every call, so two calls that overlap each keep
                    // their own parsed data and never overwrite each other's.
                    LoadCallContext context = new LoadCallContext();
                    context.Bridge = this;
                    // JsonConvert returns null for the literal JSON null, and the next check turns
                    // that into a silent return; text that does not parse as JSON throws and ends
                    // in the catch block.
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (context.data == null)
                    {
                        return;
                    }
                    // Only the Execute delegate is passed on; the context already holds Bridge and
                    // data, so Execute needs no parameters.
                    BeginInvokeAction(new Action(context.Execute), null, null);
                }
            }
            catch (Exception exception)
            {
                // The log entry is a looked-up prefix followed by Exception.ToString(), so the
                // type, message and stack trace are all recorded.
                LogMessage(LookupString(141096) + exception.ToString());
            }
        }

        /// <summary>
        /// Follows the same guard, parse, null-check and hand-off steps as HandleLoadRequest, with
        /// a ReadCallContext in place of the load context.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleReadRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if ((args.Arguments != null) && (args.Arguments).Length>0)
                {
                    ReadCallContext context = new ReadCallContext();
                    context.Bridge = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (context.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(context.Execute), null, null);
                }
            }
            catch (Exception exception)
            {
                // Each handler passes a different lookup key here, which keeps its log prefix
                // apart from the other handlers'.
                LogMessage(LookupString(141180) + exception.ToString());
            }
        }

        /// <summary>
        /// From this handler on, contexts get the bridge through Owner rather than Bridge; the
        /// handed-off method is RequestToken.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleParseRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if ((args.Arguments != null) && (args.Arguments).Length>0)
                {
                    ParseCallContext context = new ParseCallContext();
                    context.Owner = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (context.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(context.RequestToken), null, null);
                }
            }
            catch (Exception exception)
            {
                LogMessage(LookupString(141256) + exception.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleApplyRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if ((args.Arguments != null) && (args.Arguments).Length>0)
                {
                    ApplyCallContext context = new ApplyCallContext();
                    context.Owner = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (context.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(context.RequestTokenAndReport), null, null);
                }
            }
            catch (Exception exception)
            {
                LogMessage(LookupString(141324) + exception.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSaveRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if ((args.Arguments != null) && (args.Arguments).Length>0)
                {
                    // The context type here is DataRequestState, and its ProcessToken is the
                    // method handed off.
                    DataRequestState context = new DataRequestState();
                    context.Owner = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (context.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(context.ProcessToken), null, null);
                }
            }
            catch (Exception exception)
            {
                LogMessage(LookupString(141392) + exception.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSyncRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if ((args.Arguments != null) && (args.Arguments).Length>0)
                {
                    // Same steps as above; the retry context's ProcessRetry is handed off.
                    RetryTokenContext context = new RetryTokenContext();
                    context.Owner = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (context.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(context.ProcessRetry), null, null);
                }
            }
            catch (Exception exception)
            {
                LogMessage(LookupString(141454) + exception.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleRefreshRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if ((args.Arguments != null) && (args.Arguments).Length>0)
                {
                    RefreshCallContext context = new RefreshCallContext();
                    context.Owner = this;
                    context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (context.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(context.RunTokenRequest), null, null);
                }
            }
            catch (Exception exception)
            {
                LogMessage(LookupString(141530) + exception.ToString());
            }
        }

        /// <summary>
        /// Ignores args completely: no JSON is parsed and no context is built, so every call, even
        /// one with no arguments, hands the bridge's own ProcessTokenRequest to BeginInvokeAction.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleInvokeAction(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                BeginInvokeAction(new Action(ProcessTokenRequest), null, null);
            }
            catch (Exception exception)
            {
                LogMessage(LookupString(141602) + exception.ToString());
            }
        }

        /// <summary>
        /// No argument check comes before args.Arguments[0] here, so a call with no arguments
        /// throws inside the try and is only logged, the same outcome as a parse failure.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleToggleRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                ToggleCallContext context = new ToggleCallContext();
                context.Owner = this;
                context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (context.data == null)
                {
                    return;
                }
                BeginInvokeAction(new Action(context.RunWeChatRequest), null, null);
            }
            catch (Exception exception)
            {
                LogMessage(LookupString(141676) + exception.ToString());
            }
        }

        /// <summary>
        /// Indexes the arguments without a guard, like HandleToggleRequest; this context takes the
        /// bridge through Bridge and hands off RunTokenRequest.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleNotifyRequest(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                NotifyCallContext context = new NotifyCallContext();
                context.Bridge = this;
                context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (context.data == null)
                {
                    return;
                }
                BeginInvokeAction(new Action(context.RunTokenRequest), null, null);
            }
            catch (Exception exception)
            {
                LogMessage(LookupString(141734) + exception.ToString());
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one does visible work before the hand-off: it opens a
        /// file dialog and enforces a size limit, so the user picks the file while this handler
        /// runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleFileSelect(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if ((args.Arguments == null) || (args.Arguments).Length == 0)
                {
                    return;
                }
                FileSelectContext context = new FileSelectContext();
                context.Bridge = this;
                context.data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (context.data == null)
                {
                    return;
                }
                // The JSON must hold a non-empty value under the key from LookupString(8346);
                // without one, no dialog is created.
                if (IsNullOrEmptyString(CheckString(GetJsonValue(context.data, LookupString(8346)))))
                {
                    return;
                }
                context.FileDialog = new OpenFileDialog();
                // The dialog filter is set from GetDefaultSettings() before the dialog is shown.
                SetDialogFilter(context.FileDialog, GetDefaultSettings());
                // Any result other than OK ends the call here with nothing handed off and nothing
                // logged.
                if (ShowFileDialog(context.FileDialog) != DialogResult.OK)
                {
                    return;
                }
                // The type field decides which of the two size limits applies below.
                context.type = (string)CheckString(GetJsonValue(context.data, LookupString(107008)));
                context.filename = (string)GetSelectedFileName(context.FileDialog);
                FileInfo fileInfo = new FileInfo(context.filename);
                // Example: when type matches the string from LookupString(133678), a file one byte
                // over Config.KF_Size_Max is refused; every other type is checked against
                // Config.Pic_Size_Max instead.
                if (AreStringsEqual(context.type, LookupString(133678)))
                {
                    if (GetFileLength(fileInfo) > WCClient.Code.Config.KF_Size_Max)
                    {
                        // An oversized file runs a page script and returns, so RunUploadFlow is
                        // never handed off for it; a file exactly at the limit passes, because the
                        // test is strictly greater-than.
                        ExecuteScript(GetBrowserCore(this.browserHost), (string)LookupString(40680) + GetAppConfig() + LookupString(7358));
                        return;
                    }
                }
                else if (GetFileLength(fileInfo) > WCClient.Code.Config.Pic_Size_Max)
                {
                    // The image branch builds its script from GetBrowserSetting() rather than
                    // GetAppConfig(), with the same prefix and suffix keys.
                    ExecuteScript(GetBrowserCore(this.browserHost), (string)LookupString(40680) + GetBrowserSetting() + LookupString(7358));
                    return;
                }
                // Only a file within its limit gets here, and type and filename are already stored
                // in the context for RunUploadFlow to read.
                BeginInvokeAction(new Action(context.RunUploadFlow), null, null);
            }
            catch (Exception exception)
            {
                LogMessage(LookupString(140656) + exception.ToString());
            }
        }

        /// <summary>
        /// ReportNetworkStatus, ReportStatusUpdate, ReportUploadStatus and ReportConnectionStatus
        /// all build the same script from LookupString(40680), GetSessionName() and
        /// LookupString(7358), so the page gets the same call from each of them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportNetworkStatus()
        {
            // There is no try block here, so a failure while building or running the script
            // reaches whoever called this method.
            ExecuteScript(GetBrowserCore(this.browserHost), (string)LookupString(40680) + GetSessionName() + LookupString(7358));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportStatusUpdate()
        {
            ExecuteScript(GetBrowserCore(this.browserHost), (string)LookupString(40680) + GetSessionName() + LookupString(7358));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportUploadStatus()
        {
            ExecuteScript(GetBrowserCore(this.browserHost), (string)LookupString(40680) + GetSessionName() + LookupString(7358));
        }

        /// <summary>
        /// Differs from the other Report methods in both its prefix key, 135962, and its value
        /// source, GetSessionValue(); the suffix key 7358 is shared.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportErrorMessage()
        {
            // As with the other Report methods, nothing catches here, so an exception from
            // ExecuteScript or the lookups goes to the caller.
            ExecuteScript(GetBrowserCore(this.browserHost), (string)LookupString(135962) + GetSessionValue() + LookupString(7358));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReportConnectionStatus()
        {
            ExecuteScript(GetBrowserCore(this.browserHost), (string)LookupString(40680) + GetSessionName() + LookupString(7358));
        }
    }
}
