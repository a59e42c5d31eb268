/*
 * Bridges script calls from a Chromium V8 handler to background media work. Each handler reads the
 * first script argument, parses its text as a JSON object, and stores that object on a fresh state
 * object of a type tied to the handler, with this object set as the state's Owner. Once its checks
 * pass, the handler queues the state's Run method asynchronously and returns at once, so the
 * script call never waits for the media operation. Exceptions raised while parsing or dispatching
 * are written to the log and do not reach the browser callback.
 */
using System;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Code.JSObjects
{

    public partial class JsWeChatMediaObject : JSObject
    {
        /// <summary>
        /// Passes the parsed argument to a new MediaChooseState. Like every handler here, it sets
        /// no return value, so the script gets no direct result.
        /// </summary>
        private void HandleChooseMedia(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call with no arguments is ignored without logging. Only Arguments[0] is read,
                // and any further arguments are dropped.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // Each call gets its own state object, so two overlapping calls never share
                    // parsed data.
                    var state = new MediaChooseState();
                    // Owner lets the state reach back to this object after Run starts on another
                    // thread.
                    state.Owner = this;
                    // Invalid JSON, or JSON that is not an object, throws here and goes to the
                    // catch below. The JSON literal null yields null instead, and the next check
                    // handles that.
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    // BeginInvoke is given no callback and no EndInvoke follows, so the handler
                    // returns before Run starts or finishes. This try block covers only the steps
                    // up to this point.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // Logging takes the place of rethrowing, so a malformed argument never propagates
                // into the V8 callback.
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Uses the same dispatch steps as HandleChooseMedia, with MediaUploadState3 as the target.
        /// </summary>
        private void HandleUploadMedia(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new MediaUploadState3();
                    state.Owner = this;
                    // For example, argument text of [1,2] parses as an array, the conversion to
                    // JObject throws, the exception is logged, and no upload state runs.
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    // Nothing MediaUploadState3.Run produces can come back through this handler,
                    // because it has already returned when Run executes.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Routes the parsed argument to MediaPreviewState3 by the same steps.
        /// </summary>
        private void HandlePreviewMedia2(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new MediaPreviewState3();
                    state.Owner = this;
                    // The parsed object is held only on the state, so the preview work reads its
                    // input from state.data rather than from the original V8 arguments.
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Routes the parsed argument to MediaSaveState3 by the same steps.
        /// </summary>
        private void HandleSaveMedia2(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new MediaSaveState3();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    // Because Run is queued rather than awaited, the script sees the call finish
                    // whether or not the save later succeeds.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Routes the parsed argument to MediaRecordState2 by the same steps.
        /// </summary>
        private void HandleRecordMedia(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new MediaRecordState2();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    // A second record call queues a second independent Run, since nothing here
                    // tracks earlier state objects.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Routes the parsed argument to MediaPlayState by the same steps.
        /// </summary>
        private void HandlePlayMedia(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new MediaPlayState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    // Play and stop requests are queued separately with no ordering between them,
                    // so a stop sent right after a play may begin running first.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Routes the parsed argument to MediaStopState by the same steps.
        /// </summary>
        private void HandleStopMedia(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // MediaStopState is created fresh and is not linked to any earlier
                    // MediaPlayState instance by this handler.
                    var state = new MediaStopState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Routes the parsed argument to MediaScanState by the same steps.
        /// </summary>
        private void HandleScanMedia(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new MediaScanState();
                    state.Owner = this;
                    // Parsing happens on the calling thread before dispatch, so malformed input is
                    // logged here and never reaches MediaScanState.Run.
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Routes the parsed argument to MediaCropState by the same steps.
        /// </summary>
        private void HandleCropMedia(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new MediaCropState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    // Any exception inside MediaCropState.Run occurs on the worker and is outside
                    // this try block.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Routes the parsed argument to MediaDownloadState2 by the same steps.
        /// </summary>
        private void HandleDownloadMedia(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new MediaDownloadState2();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[""].ToString()))
                    {
                        return;
                    }
                    // The download continues after this handler exits, and its progress is not
                    // tracked by anything in this method.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one requires only a non-null parsed object before
        /// queuing MediaTrimState.Run.
        /// </summary>
        private void HandleTrimMedia(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    var state = new MediaTrimState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    // Any JSON object that is not null reaches this line, including one with no
                    // properties.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                helps.LogHelper.savaLogLog(ex.ToString());
            }
        }
    }
}
