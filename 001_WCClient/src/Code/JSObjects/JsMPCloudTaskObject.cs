/*
 * Exposes a set of named callbacks to page script running in the embedded Chromium browser and
 * routes each call into a per-call context object. Each handler turns the first script argument
 * into a JObject, stores it with a reference back to this object in a fresh context, and then runs
 * that context's Run method. Most handlers run Run on a thread-pool thread without waiting for it.
 * The template handler first shows a modal dialog and then runs Run synchronously on the owning
 * form's UI thread. Parsing and setup errors are caught and written to the log.
 */
using System;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsMPCloudTaskObject : JSObject
    {
        /// <summary>
        /// Keeps the owning form and registers every script-callable function; the function names
        /// are looked up through GetText, except the last one, which is a literal.
        /// </summary>
        internal JsMPCloudTaskObject(frmCloudTask frm)
        {
            frmmp = frm;
            this.AddFunction(GetText(130566)).Execute += SyncCloudRecord;
            this.AddFunction(GetText(130586)).Execute += UpdateCloudRecord;
            this.AddFunction(GetText(130608)).Execute += DeleteCloudRecord;
            this.AddFunction(GetText(130628)).Execute += OnTaskSaveRequested;
            this.AddFunction(GetText(130648)).Execute += SaveCloudRecord;
            this.AddFunction(GetText(25746)).Execute += LoadCloudTask;
            this.AddFunction(GetText(130676)).Execute += ExecuteDeferredAction;
            this.AddFunction(GetText(130718)).Execute += OnTaskCloseRequested;
            this.AddFunction(GetText(130758)).Execute += OnTaskRefreshRequested;
            this.AddFunction(GetText(123788)).Execute += ImportMaterialFile;
            this.AddFunction(GetText(130782)).Execute += OnTaskDeleteRequested;
            this.AddFunction(GetText(130820)).Execute += OnTaskProgressReceived;
            this.AddFunction(GetText(130852)).Execute += OnTaskCompletedReceived;
            this.AddFunction(GetText(130872)).Execute += OnTaskStatusReceived;
            this.AddFunction(GetText(130892)).Execute += OnTaskDataReceived;
            this.AddFunction(GetText(8248)).Execute += ShareMaterialWithForm;
            // Script must call this exact literal name, unlike the other functions, whose names
            // come from GetText lookups.
            this.AddFunction("LoadTemplate").Execute += LoadTemplate;
        }

        /// <summary>
        /// Shows a template dialog built from the "Content" field, and continues only if the user
        /// confirms with OK.
        /// </summary>
        void LoadTemplate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call with no arguments does nothing; only the first argument is read and any
                // extras are ignored.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    TemplateLoadContext cut = new TemplateLoadContext();
                    cut.owner = this;
                    // DeserializeObject returns null for input such as "null" or an empty string,
                    // so the next check covers that. JSON that is not an object throws and ends up
                    // in the catch below.
                    cut.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (cut.data == null)
                        return;
                    cut.frmmp = new frmMPTemplate();
                    // If "Content" is missing, the indexer yields null and ToString throws, so the
                    // exception is logged and no dialog appears.
                    cut.frmmp.LoadFrm(cut.data["Content"].ToString());
                    // ShowDialog blocks this handler until the dialog closes. Cancel or any result
                    // other than OK ends the call without running the context.
                    if (cut.frmmp.ShowDialog() != DialogResult.OK)
                        return;
                    // The dialog may stay open long enough for the host form to close, so the code
                    // checks that the form still has a handle and is not disposed before calling
                    // Invoke on it.
                    if (!frmmp.IsHandleCreated || frmmp.IsDisposed)
                        return;
                    // Invoke runs Run on the UI thread of the host form and waits for it, so
                    // exceptions from Run also reach the catch here.
                    frmmp.Invoke(new Action(cut.Run));
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one writes a literal prefix instead of a GetText
                // message.
                WriteLog("CreateTemplate " + ex.ToString());
            }
        }

        /// <summary>
        /// Each handler from here down follows the same pattern but builds a different context
        /// type: parse, check for null, then start Run in the background.
        /// </summary>
        void OnTaskDataReceived(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    TaskDataContext cut = new TaskDataContext();
                    cut.owner = this;
                    cut.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (cut.data == null)
                        return;
                    // Delegate BeginInvoke queues Run on the thread pool and returns at once.
                    // EndInvoke is never called, so the try/catch here covers only parsing and
                    // setup and not work done inside Run.
                    new Action(cut.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // The GetText message prefix differs for each handler, which tells apart in the
                // log which callback failed.
                WriteLog(GetText(131008) + ex.ToString());
            }
        }

        void OnTaskStatusReceived(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    DataRequestContext cut = new DataRequestContext();
                    cut.owner = this;
                    cut.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (cut.data == null)
                        return;
                    new Action(cut.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131068) + ex.ToString());
            }
        }

        /// <summary>
        /// The context type chosen here, and in the handlers below, is paired with the callback
        /// name in the constructor's registrations and not with the method's own name.
        /// </summary>
        void OnTaskCompletedReceived(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ProgressContext cut = new ProgressContext();
                    cut.owner = this;
                    cut.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (cut.data == null)
                        return;
                    new Action(cut.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131130) + ex.ToString());
            }
        }

        void OnTaskProgressReceived(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ValidationContext cut = new ValidationContext();
                    cut.owner = this;
                    cut.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (cut.data == null)
                        return;
                    new Action(cut.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131192) + ex.ToString());
            }
        }

        void OnTaskDeleteRequested(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    SaveRequestContext cut = new SaveRequestContext();
                    cut.owner = this;
                    cut.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (cut.data == null)
                        return;
                    new Action(cut.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131266) + ex.ToString());
            }
        }

        void OnTaskSaveRequested(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    RefreshContext cut = new RefreshContext();
                    cut.owner = this;
                    cut.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (cut.data == null)
                        return;
                    new Action(cut.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131346) + ex.ToString());
            }
        }

        void OnTaskRefreshRequested(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    SelectionContext cut = new SelectionContext();
                    cut.owner = this;
                    cut.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (cut.data == null)
                        return;
                    new Action(cut.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131408) + ex.ToString());
            }
        }

        /// <summary>
        /// This is the only background handler that also requires a non-empty "Content" field
        /// before it starts work.
        /// </summary>
        void OnTaskCloseRequested(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ConfirmContext cut = new ConfirmContext();
                    cut.owner = this;
                    cut.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (cut.data == null)
                        return;
                    // A missing "Content" key makes ToString throw on null, so the exception is
                    // logged. An empty string makes the method return quietly without starting
                    // Run.
                    if (string.IsNullOrEmpty(cut.data["Content"].ToString()))
                        return;
                    // Run starts on a pool thread only once the payload has parsed and "Content"
                    // is non-empty.
                    new Action(cut.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                WriteLog(GetText(131474) + ex.ToString());
            }
        }
    }
}
