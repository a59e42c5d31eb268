/*
 * Handles calls that scripts in the embedded Chromium browser make into this object, passing their
 * arguments as V8 handler events. Most handlers read the first argument as JSON into a JObject and
 * store it with a back-reference to this object in a per-call context. After a few checks, each
 * handler hands the context's Run method either to a thread-pool thread through delegate
 * BeginInvoke or to the host form's UI thread through Invoke. The parameterless Notify and Refresh
 * methods report results back to the page by running scripts in the browser or in one named frame.
 * Exceptions in the handlers are written to the log with a text prefix.
 */
using System;
using System.Linq;
using Chromium.WebBrowser;
using System.Windows.Forms;
using System.Web;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using System.IO;
using System.Net.NetworkInformation;
using System.Web.Security;
using System.Management;
using System.Runtime.CompilerServices;
using WCClient.Forms;
using WCClient.Properties;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection.Emit;

namespace WCClient.Code.JSObjects
{
    public partial class JsMPCloudTaskObject : JSObject
    {

        /// <summary>
        /// Starts the token request on a thread-pool thread and returns at once, so the script that
        /// made the call is not held up while the request runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ExecuteDeferredAction(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The try only covers starting the delegate. Exceptions thrown later inside
                // RequestWeChatToken happen on the other thread and do not reach this catch.
                new Action(RequestWeChatToken).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131556) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void LoadCloudTask(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // If no argument is given, or the array is null, the call is silently ignored and
                // nothing is logged.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    LoadTaskContext context = new LoadTaskContext();
                    context.owner = this;
                    // The first argument must be JSON text for an object. Malformed text throws
                    // and is logged by the catch. The literal text null deserializes to null,
                    // which the next check handles.
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (context.data == null)
                    {
                        return;
                    }

                    // A missing key and an empty value are treated the same way here. Both end the
                    // call before any background work starts.
                    if (string.IsNullOrEmpty((string)context.data[GetText(8346)]))
                    {
                        return;
                    }

                    // The context carries the parsed data and the owner reference to the
                    // thread-pool thread. The handler returns before Run finishes, so the page
                    // gets no result from this call.
                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131640) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ShareMaterialWithForm(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ShareMaterialContext context = new ShareMaterialContext();
                    context.owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (context.data == null)
                    {
                        return;
                    }

                    // The form is filled in and shown modally on the thread that is handling the
                    // browser callback, before any work is handed to the UI thread.
                    context.frmmp = new frmMPShareMaterial();
                    SetMaterialKey(context.frmmp, (string)context.data[GetText(8346)]);
                    // The explicit int conversions throw if a key is missing or its value is not
                    // numeric. The catch logs that, and no dialog is shown.
                    SetMediaType(context.frmmp, (int)context.data[GetText(8360)]);
                    SetReplyType(context.frmmp, (int)context.data[GetText(8384)]);

                    // Any result other than OK, such as closing or cancelling the dialog, drops
                    // the request.
                    if (context.frmmp.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    // Control.Invoke needs a live window handle, so this check stops the call when
                    // the host form has no handle yet or has been disposed.
                    if (!hostForm.IsHandleCreated || hostForm.IsDisposed)
                    {
                        return;
                    }

                    // Unlike the other handlers, this one runs the context synchronously on the
                    // host form's thread and waits for it. Exceptions from Run come back through
                    // Invoke and are logged below.
                    hostForm.Invoke(new Action(context.Run));
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131706) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void SaveCloudRecord(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    SaveRecordContext context = new SaveRecordContext();
                    context.owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (context.data == null)
                    {
                        return;
                    }

                    // Save, delete, update and sync all follow the same pattern. They check that
                    // the JSON is not null, then start Run on a thread-pool thread with no further
                    // validation.
                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131776) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void DeleteCloudRecord(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    DeleteRecordContext context = new DeleteRecordContext();
                    context.owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (context.data == null)
                    {
                        return;
                    }

                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131846) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void UpdateCloudRecord(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    UpdateRecordContext context = new UpdateRecordContext();
                    context.owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (context.data == null)
                    {
                        return;
                    }

                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131908) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void SyncCloudRecord(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    SyncRecordContext context = new SyncRecordContext();
                    context.owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (context.data == null)
                    {
                        return;
                    }

                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131972) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ImportMaterialFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ImportFileContext context = new ImportFileContext();
                    context.owner = this;
                    context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (context.data == null)
                    {
                        return;
                    }

                    if (string.IsNullOrEmpty((string)context.data[GetText(8346)]))
                    {
                        return;
                    }

                    context.ofd = new OpenFileDialog();
                    // The dialog filter comes from shared context state and is cast to string. A
                    // value of any other type would throw here.
                    context.ofd.Filter = (string)GetSharedContextValue();

                    if (context.ofd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }

                    context.filename = context.ofd.FileName;
                    FileInfo file = new FileInfo(context.filename);

                    // The comparison is strict. A file exactly at Config.Pic_Size_Max continues,
                    // while one a single byte larger stops here.
                    if (file.Length > Config.Pic_Size_Max)
                    {
                        // The oversize message goes to the page as a script, and Run is never
                        // started for that file.
                        RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(40680), GetSharedState(), GetText(7358)));
                        return;
                    }

                    // At this point the context holds the chosen path in filename as well as the
                    // dialog itself.
                    new Action(context.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(132034) + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyLoadFailed()
        {
            // Each notify method builds its script from three parts: an opening text, a value
            // taken from a setting or state getter, and the closing text 7358 that they all share.
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(111920), GetAppSetting(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyUploadFailed()
        {
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(111920), GetAppSetting(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void ShowMessageAndOpenFolder()
        {
            // First a message is sent to the main browser. Then a second script runs inside the
            // frame looked up by name through the underlying Cfx browser.
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(132092), GetSecondarySetting(), GetText(7358)));
            // If GetFrameByName finds no frame, what happens depends on ExecuteFrameScript, whose
            // code is not part of this class section.
            ExecuteFrameScript(GetFrameByName(GetCfxBrowser(GetChromiumBrowser(hostForm)), GetText(3724)), GetText(132152));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyServerError()
        {
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(111920), GetAppSetting(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyTimeout()
        {
            // This method takes its value from GetPrimaryConfig rather than GetAppSetting. Its
            // opening text is the same as most of the other notify methods.
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(111920), GetPrimaryConfig(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyCopyFailed()
        {
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(40680), GetAppSetting(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void RefreshTaskFrame()
        {
            // Unlike the notify methods, this one sends nothing to the main page. It only runs a
            // script in the same named frame that ShowMessageAndOpenFolder uses.
            ExecuteFrameScript(GetFrameByName(GetCfxBrowser(GetChromiumBrowser(hostForm)), GetText(3724)), GetText(132206));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyConnectionLost()
        {
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(111920), GetAppSetting(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyQuotaExceeded()
        {
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(111920), GetAppSetting(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyWithSummary()
        {
            // This method and NotifyCompletion build the same script, using the 132092 opening
            // text together with the runtime state value.
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(132092), GetRuntimeState(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyPermissionDenied()
        {
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(111920), GetAppSetting(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyDeleteFailed()
        {
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(111920), GetAppSetting(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyCompletion()
        {
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(132092), GetRuntimeState(), GetText(7358)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void NotifyCancelled()
        {
            // These notify methods take no arguments, so what the page receives depends entirely
            // on the state or setting getters at the moment of the call.
            RunBrowserScript(GetChromiumBrowser(hostForm), string.Concat(GetText(111920), GetAppSetting(), GetText(7358)));
        }
    }
}
