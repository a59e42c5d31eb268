/*
 * Bridges calls from page JavaScript, delivered as Chromium V8 handler events, to media request
 * objects that run in the background. Each handler takes the first script argument as JSON text
 * and parses it into a JObject. It drops the call unless that object exists and carries a
 * non-empty FromUser value. A call that passes gets a new request object whose Owner is this
 * instance and whose data is the parsed object, and the request's Execute method is started on a
 * thread-pool thread so the handler returns at once. Any exception raised before that hand-off is
 * sent to Global.REPORT_ERROR under the handler's own name.
 */
using System;
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using WCClient.Code.Class;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : JSObject
    {
        #region - HandleMediaInfo -
        /// <summary>
        /// Handles the media-info call by building a MediaInfoRequest2. The JavaScript caller gets
        /// no result from this method, because the work it starts runs after the handler has
        /// returned.
        /// </summary>
        private void HandleMediaInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call with no arguments is ignored silently, without an error report.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaInfoRequest2 request = new MediaInfoRequest2();
                    // Owner gives the request a reference back to this object and is set before
                    // Execute can start.
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    // DeserializeObject yields null for input such as the JSON literal null, which
                    // ends the call here. Text that is not a JSON object throws instead and lands
                    // in the catch.
                    if (request.data == null) return;
                    // If FromUser is a JSON null, its ToString gives an empty string and the call
                    // stops here. If the key is absent, the indexer returns null, so ToString
                    // throws and the catch reports it.
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    // BeginInvoke queues Execute on a thread-pool thread, so exceptions thrown
                    // inside Execute are not caught by this handler's try block.
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // The second argument names the handler, so each report shows which script call
                // failed. ex.ToString includes the exception type, message and stack trace.
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaInfo", ex.ToString());
            }
        }
        #endregion

        #region - HandleMediaPlayback -
        /// <summary>
        /// Same flow as HandleMediaInfo, but it creates a MediaPlaybackRequest.
        /// </summary>
        private void HandleMediaPlayback(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaPlaybackRequest request = new MediaPlaybackRequest();
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (request.data == null) return;
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    // The playback request is only started, not awaited, so the V8 callback
                    // returns before playback work begins.
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaPlayback", ex.ToString());
            }
        }
        #endregion

        #region - HandleMediaUpload3 -
        /// <summary>
        /// Starts a MediaUploadRequest2 with the parsed JSON. FromUser is the only field checked
        /// here, and any other fields are left for the request to read.
        /// </summary>
        private void HandleMediaUpload3(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaUploadRequest2 request = new MediaUploadRequest2();
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (request.data == null) return;
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    // Because Execute runs asynchronously, calls in quick succession produce
                    // separate requests that may run at the same time, each with its own data
                    // object.
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaUpload3", ex.ToString());
            }
        }
        #endregion

        #region - HandleMediaDownload -
        /// <summary>
        /// Creates a MediaDownloadRequest2 through the same parse, check and dispatch steps.
        /// </summary>
        private void HandleMediaDownload(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaDownloadRequest2 request = new MediaDownloadRequest2();
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (request.data == null) return;
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // Reports only failures in argument parsing or the FromUser check; download
                // failures inside Execute are not reported here.
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaDownload", ex.ToString());
            }
        }
        #endregion

        #region - HandleMediaSave2 -
        /// <summary>
        /// Creates a MediaSaveRequest for a save call from script.
        /// </summary>
        private void HandleMediaSave2(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaSaveRequest request = new MediaSaveRequest();
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (request.data == null) return;
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaSave2", ex.ToString());
            }
        }
        #endregion

        #region - HandleMediaShare2 -
        /// <summary>
        /// Creates a MediaShareRequest2 for a share call from script.
        /// </summary>
        private void HandleMediaShare2(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaShareRequest2 request = new MediaShareRequest2();
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (request.data == null) return;
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaShare2", ex.ToString());
            }
        }
        #endregion

        #region - HandleMediaDelete -
        /// <summary>
        /// Creates a MediaDeleteRequest. The delete starts only after a non-empty FromUser passes
        /// the check, and the handler does not wait for it to finish.
        /// </summary>
        private void HandleMediaDelete(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaDeleteRequest request = new MediaDeleteRequest();
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (request.data == null) return;
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaDelete", ex.ToString());
            }
        }
        #endregion

        #region - HandleMediaPreview3 -
        /// <summary>
        /// Creates a MediaPreviewRequest2 for a preview call from script.
        /// </summary>
        private void HandleMediaPreview3(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaPreviewRequest2 request = new MediaPreviewRequest2();
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (request.data == null) return;
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaPreview3", ex.ToString());
            }
        }
        #endregion

        #region - HandleMediaRecord -
        /// <summary>
        /// Creates a MediaRecordRequest for a record call from script.
        /// </summary>
        private void HandleMediaRecord(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaRecordRequest request = new MediaRecordRequest();
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (request.data == null) return;
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    // The request object stays reachable through the delegate until Execute
                    // completes, even though the local variable goes out of scope when the handler
                    // returns.
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaRecord", ex.ToString());
            }
        }
        #endregion

        #region - HandleMediaCapture -
        /// <summary>
        /// Creates a MediaCaptureRequest for a capture call from script.
        /// </summary>
        private void HandleMediaCapture(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    MediaCaptureRequest request = new MediaCaptureRequest();
                    request.Owner = this;
                    //得值判断
                    request.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (request.data == null) return;
                    if (string.IsNullOrEmpty(request.data["FromUser"].ToString())) return;
                    new Action(request.Execute).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // Swallows the exception after reporting it, so the script side sees a normal
                // return even when parsing fails.
                Global.REPORT_ERROR("JsWeChatMediaObject", "HandleMediaCapture", ex.ToString());
            }
        }
        #endregion
    }
}
