/*
 * Two request classes each post a form payload to a local HTTP route, read the JSON reply's
 * Success flag, and hand the result to a callback object. The callback runs later on the settings
 * form's thread through BeginInvoke. DownloadImageState.SendMessage sends only the SiteID and
 * passes the result to MessageCallbackState. That callback tells the Chromium page the login
 * succeeded, or gives it a failure URL picked from the reply's Message code.
 * ChatRequestState.SendRequest sends the whole data object and queues ChatCallbackState.Execute.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMessageObject : JSObject
    {
        private sealed partial class DownloadImageState
        {
            /// <summary>
            /// Success is true only when the reply is non-empty, parses to a JObject, and its
            /// Success field checks true. Any exception from the request or the parsing is logged,
            /// and then no callback is queued.
            /// </summary>
            internal void SendMessage()
            {
                try
                {
                    var callback = new MessageCallbackState();
                    callback.Parent = this;
                    var sendData = new Dictionary<string, string>();
                    sendData["SiteID"] = CheckData.Check_String(data["SiteID"]);
                    var returnValue = Owner.settingForm.ClientSmsHttpRequest("http://localhost:{0}/Route/HttpContext", "POST", sendData, "");
                    callback.success = false;
                    callback.jData = null;
                    if (!string.IsNullOrEmpty(returnValue))
                    {
                        // A reply that is valid JSON but not an object, such as an array, gives
                        // null through the as cast. Success then stays false, while malformed JSON
                        // throws and reaches the catch.
                        callback.jData = JsonConvert.DeserializeObject(returnValue) as JObject;
                        if (callback.jData != null && CheckData.Check_Bool(callback.jData["Success"]))
                        {
                            callback.success = true;
                        }
                    }
                    // BeginInvoke needs a live window handle, so a form that is not yet created or
                    // is already disposed drops the result silently.
                    if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                    {
                        return;
                    }
                    // BeginInvoke queues OnSendComplete and returns at once, so the form's thread
                    // runs it later.
                    Owner.settingForm.BeginInvoke(new Action(callback.OnSendComplete));
                }
                catch (Exception e)
                {
                    LogHelper.Log("微信消息 Login1接口异常:" + e.ToString());
                }
            }
        }

        /// <summary>
        /// Holds one reply's outcome, and Parent gives it the way back to the owner's settingForm
        /// and its Chromium browser.
        /// </summary>
        private sealed class MessageCallbackState
        {
            public bool success;
            public JObject jData;
            public DownloadImageState Parent;

            internal void OnSendComplete()
            {
                if (success)
                {
                    Parent.Owner.settingForm.Chromium.ExecuteJavascript("window.__cef_login_success(\"" + AppSession.AppDataProvider.Ab4v9wj6Ci() + "\")");
                    // After the success notice, the result function runs in the frame named
                    // __cef_frame_main, not through the control's ExecuteJavascript.
                    Parent.Owner.settingForm.Chromium.Browser.GetFrame("__cef_frame_main").ExecuteJavaScript("window.__cef_login_result()");
                    return;
                }
                // jData is null when the reply was empty or not an object, so code becomes empty
                // and the default URL is kept.
                var code = jData != null ? CheckData.Check_String(jData["Message"]) : string.Empty;
                string url = AppSession.AppDataProvider.MEfvWk1I7m();
                // The checks run one after another, and code can equal only one value. For
                // example, "1002" sends PimvErJbMx's URL, while "1004" or an empty code keeps
                // MEfvWk1I7m's.
                if (code == "1001")
                {
                    url = AppSession.AppDataProvider.Q4yveHa1G6();
                }
                if (code == "1002")
                {
                    url = AppSession.AppDataProvider.PimvErJbMx();
                }
                if (code == "1003")
                {
                    url = AppSession.AppDataProvider.Oy2vowKvkk();
                }
                Parent.Owner.settingForm.Chromium.ExecuteJavascript("window.__cef_login_failed(\"" + url + "\")");
            }
        }

        private sealed class ChatRequestState
        {
            public JObject data;
            public JsWeChatMessageObject Owner;

            internal void SendRequest()
            {
                try
                {
                    var callback = new ChatCallbackState();
                    callback.Context = this;
                    var sendData = new Dictionary<string, string>();
                    // The whole data object is serialized without indentation and URL-encoded into
                    // a single "data" field.
                    sendData.Add("data", HttpUtility.UrlEncode(JsonConvert.SerializeObject(data, Formatting.None)));
                    var returnValue = Owner.settingForm.ClientSmsHttpRequest("http://localhost:{0}/Route/HttpContext", "POST", sendData, "");
                    callback.success = false;
                    callback.jData = null;
                    if (!string.IsNullOrEmpty(returnValue))
                    {
                        callback.jData = JsonConvert.DeserializeObject(returnValue) as JObject;
                        if (callback.jData != null && CheckData.Check_Bool(callback.jData["Success"]))
                        {
                            callback.success = true;
                        }
                    }
                    if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                    {
                        return;
                    }
                    // Same handle guard and deferred dispatch as SendMessage, but Execute is
                    // queued here.
                    Owner.settingForm.BeginInvoke(new Action(callback.Execute));
                }
                catch (Exception e)
                {
                    LogHelper.Log("微信消息 IsWeChatLogin接口异常:" + e.ToString());
                }
            }
        }

        private sealed partial class ChatCallbackState
        {
            /// <summary>
            /// success and jData are set before BeginInvoke, so Execute reads the final values, and
            /// Context links back to the request.
            /// </summary>
            public bool success;
            public JObject jData;
            public ChatRequestState Context;
        }
    }
}
