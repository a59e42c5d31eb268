using System;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMessageObject : JSObject
    {
        /// <summary>
        /// Held as a field; nothing shown here reads it after the constructor fills it.
        /// </summary>
        private string[] BoundEventNames;

        /// <summary>
        /// The settings form is kept so later work can reach it; the constructor does no more than
        /// wire the page's script callbacks to handlers.
        /// </summary>
        internal JsWeChatMessageObject(Forms.frmSetting frm)
            : base()
        {
            this.BoundEventNames = new string[] { (string)GetResourceString(125926), (string)GetResourceString(125936), (string)GetResourceString(125948) };

            settingForm = frm;

            // Each call binds one script-visible function name to one handler. Two entries bound
            // to the same handler, or a name left out, change what the page can call.
            AddExecuteHandler(BindFunction(this, GetResourceString(125960)), new CfrV8HandlerExecuteEventHandler(this.HandleDataCallback));
            AddExecuteHandler(BindFunction(this, GetResourceString(125980)), new CfrV8HandlerExecuteEventHandler(this.HandleResponseCallback));
            AddExecuteHandler(BindFunction(this, GetResourceString(125998)), new CfrV8HandlerExecuteEventHandler(this.OnPlayVoice));
            AddExecuteHandler(BindFunction(this, GetResourceString(126016)), new CfrV8HandlerExecuteEventHandler(this.OnDeleteMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126032)), new CfrV8HandlerExecuteEventHandler(this.OnOpenContact));
            AddExecuteHandler(BindFunction(this, GetResourceString(126048)), new CfrV8HandlerExecuteEventHandler(this.OnRecallMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126072)), new CfrV8HandlerExecuteEventHandler(this.OnShareLink));
            AddExecuteHandler(BindFunction(this, GetResourceString(126094)), new CfrV8HandlerExecuteEventHandler(this.OnDownloadImage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126116)), new CfrV8HandlerExecuteEventHandler(this.OnSaveFileAs));
            AddExecuteHandler(BindFunction(this, GetResourceString(126142)), new CfrV8HandlerExecuteEventHandler(this.HandleExportMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126162)), new CfrV8HandlerExecuteEventHandler(this.OnForwardMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126180)), new CfrV8HandlerExecuteEventHandler(this.OnSendMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126198)), new CfrV8HandlerExecuteEventHandler(this.OnQuoteMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126216)), new CfrV8HandlerExecuteEventHandler(this.HandleOpenFile));
            // This key is read from a different range than its neighbours, so it has to be checked
            // separately when the names are edited.
            AddExecuteHandler(BindFunction(this, GetResourceString(50236)), new CfrV8HandlerExecuteEventHandler(this.HandleSaveFile));
            AddExecuteHandler(BindFunction(this, GetResourceString(126240)), new CfrV8HandlerExecuteEventHandler(this.HandleDeleteMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126264)), new CfrV8HandlerExecuteEventHandler(this.HandleClearMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126288)), new CfrV8HandlerExecuteEventHandler(this.HandleUpdateMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126312)), new CfrV8HandlerExecuteEventHandler(this.HandleLoadMessages));
            AddExecuteHandler(BindFunction(this, GetResourceString(126338)), new CfrV8HandlerExecuteEventHandler(this.HandleSendMessage));
            AddExecuteHandler(BindFunction(this, GetResourceString(126370)), new CfrV8HandlerExecuteEventHandler(this.HandleReceiveMessage));
        }

        /// <summary>
        /// Every JSON handler below follows the same order: check for an argument, parse it, stop
        /// quietly on a null result, then queue the work. Nothing is queued until the parse
        /// succeeds, so a bad payload never reaches the background step.
        /// </summary>
        private void HandleSendMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new BridgeHelpers();
                    state.Owner = this;
                    // A JSON literal null parses to null rather than throwing, and the check below
                    // handles that case. Malformed JSON throws and lands in the catch, which only
                    // logs it.
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    // The page call returns right away and the work runs later. Any failure inside
                    // ExecuteRequest is not caught by this try block.
                    BeginInvokeAction(new Action(state.ExecuteRequest), null, null);
                }
            }
            catch (Exception ex)
            {
                // Only failures before queuing are logged here. The send and receive handlers
                // share one message key.
                LogMessage(ConcatStrings(GetResourceString(126404), ex.ToString()));
            }
        }

        private void HandleReceiveMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new PageFetchState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(state.FetchPage), null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(GetResourceString(126404), ex.ToString()));
            }
        }

        private void HandleLoadMessages(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new PageListLoader();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(state.LoadPages), null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(GetResourceString(126482), ex.ToString()));
            }
        }

        private void HandleClearMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new ChatContext2();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(state.PostMessageRequest), null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(GetResourceString(126554), ex.ToString()));
            }
        }

        /// <summary>
        /// Unlike its siblings, this handler reads the first argument without checking the array. A
        /// call with no arguments throws inside the try and is only logged.
        /// </summary>
        private void HandleUpdateMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                var state = new UpdateMessageState();
                state.Owner = this;
                state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (state.data == null)
                {
                    return;
                }
                BeginInvokeAction(new Action(state.PostMessage), null, null);
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(GetResourceString(126624), ex.ToString()));
            }
        }

        private void HandleDeleteMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new ClientRequestState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(state.PostRequest), null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(GetResourceString(126694), ex.ToString()));
            }
        }

        private void HandleSaveFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new SaveFileState();
                    state.Owner = this;
                    // The first argument is URL-decoded before it is stored. The page has to
                    // encode it, or characters such as percent signs will be read wrongly.
                    state.url = (string)UrlDecodeString(e.Arguments[0].ToString());
                    state.SaveDialog = new SaveFileDialog();
                    SetFileFilter(state.SaveDialog, GetAccountInfo());
                    // The default name is a prefix, then the current time in a fixed format, then
                    // a suffix. Saving twice in the same time unit proposes the same name again.
                    SetFileName(state.SaveDialog, ConcatThreeStrings(GetResourceString(126764), GetCurrentTime().ToString((string)GetResourceString(126776)), GetResourceString(35810)));

                    // The dialog blocks until the user answers. Cancelling ends the call without
                    // queuing anything and without calling back to the page.
                    if (ShowFileDialog(state.SaveDialog) != DialogResult.OK)
                    {
                        return;
                    }
                    // The dialog is handed to the background step, and SaveToFile reads the chosen
                    // path from it.
                    BeginInvokeAction(new Action(state.ProcessDownload), null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(GetResourceString(126808), ex.ToString()));
            }
        }

        /// <summary>
        /// This handler has no try/catch and ignores the page's arguments. An exception from the
        /// dialog or from queuing goes back to the caller unlogged.
        /// </summary>
        private void HandleOpenFile(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            var state = new OpenFileState();
            state.Owner = this;
            OpenFileDialog f = new OpenFileDialog();
            SetFileFilter(f, GetTokenValue());
            if (ShowFileDialog(f) != DialogResult.OK)
            {
                return;
            }
            // The path is read only after an OK result, so OpenFile always receives a name the
            // user chose.
            state.filename = (string)GetFileName(f);
            BeginInvokeAction(new Action(state.ImportPhoneFile), null, null);
        }

        private void HandleExportMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // Export parses its payload the same way as the message handlers and then
                    // starts with SendPageRequest.
                    var state = new ExportMessageState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    BeginInvokeAction(new Action(state.SendPageRequest), null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(GetResourceString(126880), ex.ToString()));
            }
        }
    }
}
