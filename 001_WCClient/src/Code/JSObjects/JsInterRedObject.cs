/*
 * Exposes JavaScript-callable functions to a Chromium page hosted in frmInteractive and routes
 * each call to a C# handler. The constructor registers each function name with AddFunction and
 * subscribes a handler to its Execute event. Most handlers read the first JS argument as a JSON
 * object and drop the call when it is missing or parses to null. They then either show a modal
 * dialog, run work through a per-call state object whose owner points back here, or marshal UI
 * work onto the form with Invoke. Each handler defined below catches and logs its own exceptions
 * through Log2File.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterRedObject : JSObject
    {
        /// <summary>
        /// Binds the form and wires every page-visible function name to its handler, so the
        /// functions exist on the page only after this constructor has run.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal JsInterRedObject(frmInteractive frm)
        {
            // Kept so handlers can reach the form's TipBar, ControlsAdd and Invoke after a call
            // arrives from the page.
            interactiveForm = frm;
            // The JS name and the handler name do not always match
            // (jsredpage_CreateMPShareMaterial goes to HandleShareMaterial, jsredpage_OpenFile to
            // HandleOpenFileDialog), so search by the quoted string when tracing a page call.
            this.AddFunction("jsredpage_ApplyStringArgument").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(ApplyStringArgument);
            this.AddFunction("jsredpage_PushClientConfig").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(PushClientConfig);
            this.AddFunction("jsredpage_SeventhRequest").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleSeventhJsRequest);
            this.AddFunction("jsredpage_SixthRequest").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleSixthJsRequest);
            this.AddFunction("jsredpage_RunDeferredCallback").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(RunDeferredCallback);
            this.AddFunction("jsredpage_FifthRequest").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleFifthJsRequest);
            this.AddFunction("jsredpage_ThirdRequest").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleThirdJsRequest);
            this.AddFunction("jsredpage_SecondRequest").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleSecondJsRequest);
            this.AddFunction("jsredpage_FirstRequest").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleFirstJsRequest);
            this.AddFunction("jsredpage_CallbackAction").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleCallbackAction);
            this.AddFunction("jsredpage_DispatchAction").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleDispatchAction);
            this.AddFunction("jsredpage_SaveImage").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleSaveImage);
            this.AddFunction("jsredpage_FourthRequest").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleFourthJsRequest);
            this.AddFunction("jsredpage_OpenFile").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleOpenFileDialog);
            this.AddFunction("jsredpage_PayloadAction").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandlePayloadAction);
            this.AddFunction("jsredpage_CreateMPShareMaterial").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleShareMaterial);
            this.AddFunction("jsredpage_TextMessage").Execute += new Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler(HandleTextMessage);
        }

        /// <summary>
        /// Passes the first argument through DesEncrypt.Decrypt and hands the result to the form's
        /// ControlsAdd; with no arguments ControlsAdd still runs, receiving an empty string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleTextMessage(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {

                string name = "";
                if (e.Arguments is not null && e.Arguments.Length > 0)
                {
                    name = DesEncrypt.Decrypt(e.Arguments[0].ToString());
                }
                interactiveForm.ControlsAdd(name);
            }
            catch (Exception ex)
            {
                // Failures from decryption or ControlsAdd are logged here and never reach the
                // page.
                Log2File.ToFile($"frmInteractive  jsredpage_NotifyClose:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Shows frmMPShareMaterial filled from the JSON argument and, only when the user confirms
        /// with OK, runs the follow-up work on the form's UI thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleShareMaterial(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ShareMaterialState state = new ShareMaterialState();
                    state.owner = this;
                    // JsonConvert returns null for the JSON literal null, which the next line
                    // drops; JSON that is not an object throws and lands in the catch below.
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) return;
                    state.frmmp = new frmMPShareMaterial();
                    // A missing "filelist" key makes the indexer return null and ToString throw,
                    // which is caught and logged, while a missing "id" or "type" simply becomes
                    // null through the string cast.
                    state.frmmp.FileList = state.data["filelist"].ToString();
                    state.frmmp.MaterialId = (string)state.data["id"];
                    state.frmmp.MaterialType = (string)state.data["type"];
                    // Modal, so this handler blocks until the dialog closes.
                    DialogResult dr = state.frmmp.ShowDialog();
                    if (dr != System.Windows.Forms.DialogResult.OK) return;
                    // Control.Invoke throws when the form has no handle or is disposed, so the
                    // follow-up is skipped in those cases.
                    if (!interactiveForm.IsHandleCreated || interactiveForm.IsDisposed) return;
                    // Invoke is synchronous: this handler waits until state.Run finishes on the UI
                    // thread.
                    interactiveForm.Invoke(new Action(state.Run));
                }
            }
            catch (Exception ex)
            {
                Log2File.ToFile($"JsInterRedObject  jsredpage_CreateMPShareMaterial:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Lets the user pick an image, rejects files over the configured poster size, and then
        /// processes the chosen file asynchronously through OpenFileState.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleOpenFileDialog(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    OpenFileState state = new OpenFileState();
                    state.owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) return;
                    OpenFileDialog dlg = new OpenFileDialog();
                    dlg.Filter = Config.Image_Filter;
                    if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    state.filename = dlg.FileName;
                    FileInfo file = new FileInfo(state.filename);
                    // The comparison is strict, so a file exactly at Config.Poster_Size_Max bytes
                    // is accepted and only larger ones are refused.
                    if (file.Length > Config.Poster_Size_Max)
                    {
                        // The refusal message embeds Config.GetPosterSizeMaxText(), and state.Run
                        // is never started for an oversized file.
                        interactiveForm.TipBar.ShowMessage(string.Concat("图片大小不能超过", Config.GetPosterSizeMaxText(), "，请重新选择"));
                        return;
                    }
                    // Delegate BeginInvoke runs state.Run on another thread and returns at once,
                    // so exceptions thrown inside Run are not seen by this method's catch.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Log2File.ToFile($"JsInterRedObject  HandleOpenFileDialog:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Parses the JSON argument into PayloadState and starts its Run asynchronously; this
        /// handler shows no UI itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandlePayloadAction(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    PayloadState state = new PayloadState();
                    state.owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) return;
                    // The handler returns before Run completes, so any result has to come back to
                    // the page from Run rather than from this call.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Log2File.ToFile($"JsInterRedObject  HandlePayloadAction:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Asks for a PNG target path, decodes the "sourcePath" field of the JSON argument as
        /// base64 into an Image, saves it, and then runs PushCameraState on the form's UI thread.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleSaveImage(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) return;
                    SaveFileDialog dlg = new SaveFileDialog();
                    dlg.Filter = @"png|*.png";
                    dlg.FilterIndex = 0;
                    // RestoreDirectory makes the dialog put the process's current directory back
                    // after it closes, so relative paths used elsewhere are not shifted by the
                    // user's browsing.
                    dlg.RestoreDirectory = true;
                    dlg.Title = @"保存文档";
                    dlg.DefaultExt = @"png";
                    if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK) return;
                    string fileName = dlg.FileName;
                    // A missing "sourcePath" key throws here before any file is written, and the
                    // exception is caught and logged below.
                    Image image = (Image)data["sourcePath"].ToString().ImageFromBase64();
                    image.Save(fileName);
                    if (!interactiveForm.IsHandleCreated || interactiveForm.IsDisposed) return;
                    // Reached only after a successful save; cancelling the dialog returns earlier
                    // without calling PushCameraState.
                    interactiveForm.Invoke(new Action(PushCameraState));
                }
            }
            catch (Exception ex)
            {
                Log2File.ToFile($"JsInterRedObject  HandleSaveImage:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Same asynchronous pattern as HandlePayloadAction, but with a DispatchState carrying the
        /// parsed JSON.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDispatchAction(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    DispatchState state = new DispatchState();
                    state.owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) return;
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Log2File.ToFile($"JsInterRedObject  HandleDispatchAction:{ex.ToString()}");
            }
        }

        /// <summary>
        /// Same asynchronous pattern with CallbackState; the parsed JSON object is the only input
        /// its Run receives from this handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleCallbackAction(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    CallbackState state = new CallbackState();
                    state.owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) return;
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Log2File.ToFile($"JsInterRedObject  HandleCallbackAction:{ex.ToString()}");
            }
        }
    }
}
