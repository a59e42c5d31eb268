/*
 * Posts JSON payloads from a JavaScript bridge object to a server and shows the outcome in the
 * settings form's embedded Chromium browser. A request state object (UpdateMessageState or
 * ClientRequestState) holds the payload and its owner and makes a blocking HTTP call through the
 * form. It then fills a result object with a success flag and the parsed reply. That result is
 * queued onto the form's UI thread with BeginInvoke, where the success flag decides which
 * JavaScript runs in the browser.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Chromium;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using Newtonsoft.Json;
using System.Web;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using Net.HtmlUI;

namespace WCClient.Code.JSObjects {
    public partial class JsWeChatMessageObject : JSObject {

        private sealed partial class MessageResult {
            /// <summary>
            /// On success, runs a script built around the session id, then a second script in one
            /// named frame; otherwise runs a single script built around the current user.
            /// </summary>
            internal void ExecuteScript() {
                if (success) {
                    Context.Owner.settingForm.Chromium.ExecuteJavascript(StringTable.ResourceLookup.GetString(135962) + AppSession.AppDataProvider.GetSessionId() + StringTable.ResourceLookup.GetString(7358));
                    Context.Owner.settingForm.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GetString(18260)).ExecuteJavaScript(StringTable.ResourceLookup.GetString(422512));
                }
                else {
                    Context.Owner.settingForm.Chromium.ExecuteJavascript(StringTable.ResourceLookup.GetString(40680) + AppSession.AppDataProvider.GetCurrentUser() + StringTable.ResourceLookup.GetString(7358));
                }
            }
        }

        /// <summary>
        /// Carries the payload and the owning bridge object into PostMessage. PostMessage passes
        /// itself to the callback so that ExecuteCallback can reach the form through Owner.
        /// </summary>
        private sealed class UpdateMessageState {
            public JObject data;
            public JsWeChatMessageObject Owner;

            internal void PostMessage() {
                try {
                    ScriptCallbackState callback = new ScriptCallbackState();
                    callback.Request = this;

                    var parame = new Dictionary<string, string>();
                    parame.Add(StringTable.ResourceLookup.GetString(9636), HttpUtility.UrlEncode(JsonConvert.SerializeObject(data, Formatting.None)));
                    // The second parameter repeats one field of data as a plain string, next to
                    // the full URL-encoded JSON sent under the first key.
                    parame.Add(StringTable.ResourceLookup.GetString(30548), CheckData.Check_String(data[StringTable.ResourceLookup.GetString(30548)]));

                    // Blocking call; the reply string is compared with a fixed marker before any
                    // parsing.
                    string content = Owner.settingForm.ClientHttpRequest(StringTable.ResourceLookup.GetString(422210), StringTable.ResourceLookup.GetString(422574), parame);
                    callback.success = false; //web请求状态
                    callback.jData = null; //data数据
                    // Only a reply that differs from the marker is parsed. success becomes true
                    // only when Check_Bool reports the looked-up field as false, so a parsed reply
                    // whose flag is true still counts as failure. If the reply does not
                    // deserialize to a JObject, jData is null, the indexer throws, and the catch
                    // logs it without queuing any callback.
                    if (string.Compare(StringTable.ResourceLookup.GetString(25788), content) != 0) {
                        callback.jData = JsonConvert.DeserializeObject(content) as JObject;
                        if (!CheckData.Check_Bool(callback.jData[StringTable.ResourceLookup.GetString(25814)])) {
                            callback.success = true;
                        }
                    }
                    // BeginInvoke throws when the form has no handle, so the callback is dropped
                    // when the form has no handle or is already disposed.
                    if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed) {
                        return;
                    }
                    else {
                        // Queues ExecuteCallback on the form's UI thread and returns without
                        // waiting for it.
                        Owner.settingForm.BeginInvoke(new Action(callback.ExecuteCallback));
                    }
                }
                catch (Exception ex) {
                    LogHelper.Log(StringTable.ResourceLookup.GetString(126624) + ex.ToString());
                }
            }
        }

        private sealed class ScriptCallbackState {
            public bool success;
            public JObject jData;
            public UpdateMessageState Request;

            /// <summary>
            /// On failure the script argument defaults to the current user. It switches to the auth
            /// token only when a reply was parsed and its looked-up field equals a fixed string, so
            /// a missing or unparsed reply keeps the user.
            /// </summary>
            internal void ExecuteCallback() {
                if (success) {
                    Request.Owner.settingForm.Chromium.ExecuteJavascript(StringTable.ResourceLookup.GetString(135962) + AppSession.AppDataProvider.GetCallbackSessionId() + StringTable.ResourceLookup.GetString(7358));
                    Request.Owner.settingForm.Chromium.Browser.GetFrame(StringTable.ResourceLookup.GetString(18260)).ExecuteJavaScript(StringTable.ResourceLookup.GetString(422600));
                }
                else {
                    string text = AppSession.AppDataProvider.GetCurrentUser();
                    if (jData != null && CheckData.Check_String(jData[StringTable.ResourceLookup.GetString(25832)]) == StringTable.ResourceLookup.GetString(422664)) {
                        text = AppSession.AppDataProvider.GetAuthToken();
                    }
                    Request.Owner.settingForm.Chromium.ExecuteJavascript(StringTable.ResourceLookup.GetString(40680) + text + StringTable.ResourceLookup.GetString(7358));
                }
            }
        }

        private sealed partial class ClientRequestState {
            public JObject data;
            public JsWeChatMessageObject Owner;

            /// <summary>
            /// Same flow as PostMessage, but against a different endpoint, sending only the encoded
            /// JSON, and finishing in RequestContext.RunScript.
            /// </summary>
            internal void PostRequest() {
                try {
                    RequestContext context = new RequestContext();
                    context.Helper = this;

                    var parame = new Dictionary<string, string>();
                    parame.Add(StringTable.ResourceLookup.GetString(9636), HttpUtility.UrlEncode(JsonConvert.SerializeObject(data, Formatting.None)));

                    string content = Owner.settingForm.ClientHttpRequest(StringTable.ResourceLookup.GetString(422210), StringTable.ResourceLookup.GetString(126240), parame);
                    context.success = false; //web请求状态
                    context.jData = null; //data数据
                    if (string.Compare(StringTable.ResourceLookup.GetString(25788), content) != 0) {
                        context.jData = JsonConvert.DeserializeObject(content) as JObject;
                        if (!CheckData.Check_Bool(context.jData[StringTable.ResourceLookup.GetString(25814)])) {
                            context.success = true;
                        }
                    }
                    if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed) {
                        return;
                    }
                    else {
                        Owner.settingForm.BeginInvoke(new Action(context.RunScript));
                    }
                }
                catch (Exception ex) {
                    LogHelper.Log(StringTable.ResourceLookup.GetString(126694) + ex.ToString());
                }
            }
        }

    }
}
