/*
 * Sends a JObject to the host form's HTTP helper, parses the JSON reply, and hands a result object
 * back to the form's UI thread with BeginInvoke. Result objects then report to the Chromium page
 * by running JavaScript, either in the main document or in the frame named after the setting form
 * type. Each request holds its data and its owning JsCallback. Each result keeps a reference back
 * to its request, so Apply can reuse the original data and reach the form.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Security.Cryptography;
using Chromium.WebBrowser;
using WCClient.Forms;


namespace WCClient.Code
{
    /// <summary>
    /// js端回调
    /// </summary>
    partial class JsCallback : JSObject
    {
        private sealed partial class UrlResultCallback
        {
            internal void Run()
            {
                if (success)
                {
                    // The target frame is "frame_" plus FORM_TYPE_SETTING. JsonConvert.ToString
                    // with '\'' turns the error text into a single-quoted JavaScript literal with
                    // its quotes escaped, so the call reads as fn('...').
                    env.hostForm.Chromium.Browser.GetFrame(String.Format("frame_{0}", FORM_TYPE_SETTING)).ExecuteJavaScript(
                        String.Format("{0}({1})", JAVASCRIPT_ON_FORM_DATA_CHANGE_WEIXIN, JsonConvert.ToString(Common.CheckData.Check_String(jData[HOST_JSON_KEY_ERROR]), '\'')));
                }
                else
                {
                    // The failure is reported to the top-level document, not to the setting frame.
                    string outputValue = ScriptState.GetFailureArgs();
                    env.hostForm.Chromium.ExecuteJavascript(String.Format("{0}('{1}')", JAVASCRIPT_ON_FORM_DATA_CHANGE_ERROR, outputValue));
                }
            }
        }

        /// <summary>
        /// Both data and owner must be set before Execute is called.
        /// </summary>
        private sealed class SettingRequest
        {
            public JObject data;
            public JsCallback owner;

            internal void Execute()
            {
                try
                {
                    SettingRequestResult requestResult = new SettingRequestResult();
                    requestResult.request = this;
                    requestResult.success = false;
                    // The cast to frmSetting throws if the host is another form type; the catch
                    // below logs that. The reply comes back as raw JSON text.
                    string outputValue = ((frmSetting)owner.hostForm).WeChatWbHttpRequest(Http_ServerAddress + "/GetWeChatUrl", data, "");//返回结果
                    JObject result = JsonConvert.DeserializeObject(outputValue) as JObject;
                    // A reply that does not parse to a JSON object, such as null or an array, ends
                    // the request silently, and no callback reaches the page.
                    if (result == null)
                        return;
                    if (Common.CheckData.Check_Bool(result[HOST_JSON_KEY_SUCCESS]) == false)
                        requestResult.success = true;
                    // BeginInvoke needs a window handle, so a form that is not yet created or is
                    // already disposed drops the result instead of throwing.
                    if (owner.hostForm.IsHandleCreated == false
                        || owner.hostForm.IsDisposed == true)
                        return;
                    // Apply runs later on the thread that owns the form, so its JavaScript calls
                    // happen there.
                    owner.hostForm.BeginInvoke(new Action(requestResult.Apply));
                }
                catch (Exception ex)
                {
                    // Any failure, including parse errors, is only logged, and the page gets no
                    // error callback.
                    Common.LogHelper.Log(Environment.NewLine + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Carries the outcome to the UI thread. Through request it reaches both the posted data
        /// and the owner form.
        /// </summary>
        private sealed class SettingRequestResult
        {
            public bool success;
            public SettingRequest request;

            internal void Apply()
            {
                if (success)
                {
                    // The state-change call goes first. The frame then receives the request data,
                    // re-serialized as compact JSON, inside a single-quoted string literal.
                    request.owner.hostForm.Chromium.ExecuteJavascript(String.Format("{0}('{1}')", JAVASCRIPT_ON_STATE_CHANGE, ScriptState.GetSuccessArgs()));
                    request.owner.hostForm.Chromium.Browser.GetFrame(String.Format("frame_{0}", FORM_TYPE_SETTING)).ExecuteJavaScript(
                        String.Format("{0}({1})", JAVASCRIPT_ON_FORM_DATA_CHANGE_REQUEST, JsonConvert.ToString(JsonConvert.SerializeObject(request.data, Formatting.None), '\'')));
                }
                else
                {
                    string outputValue = ScriptState.GetFailureArgs();
                    request.owner.hostForm.Chromium.ExecuteJavascript(String.Format("{0}('{1}')", JAVASCRIPT_ON_FORM_DATA_CHANGE_ERROR, outputValue));
                }
            }
        }

        private sealed class ContactListRequest
        {
            public JObject data;
            public JsCallback owner;

            /// <summary>
            /// 获取Contact
            /// </summary>
            internal void Execute()
            {
                try
                {
                    ContactListResult requestResult = new ContactListResult();
                    requestResult.request = this;
                    requestResult.success = false;
                    // This follows the same pattern as SettingRequest, but posts to the
                    // contact-list endpoint.
                    string outputValue = ((frmSetting)owner.hostForm).WeChatWbHttpRequest(Http_ServerAddress + "/WXTalk_GetContactList", data, "");//返回结果
                    // Set before parsing, so error stays empty rather than null unless the reply's
                    // error key is read below.
                    requestResult.error = string.Empty;
                    JObject result = JsonConvert.DeserializeObject(outputValue) as JObject;
                    if (result == null)
                        return;
                    if (Common.CheckData.Check_Bool(result[HOST_JSON_KEY_SUCCESS]) == false)
                        requestResult.success = true;
                    else
                        requestResult.error = Common.CheckData.Check_String(result[HOST_JSON_KEY_ERROR]);//异常信息
                    if (owner.hostForm.IsHandleCreated == false
                        || owner.hostForm.IsDisposed == true)
                        return;
                    owner.hostForm.BeginInvoke(new Action(requestResult.Apply));
                }
                catch (Exception ex)
                {
                    Common.LogHelper.Log(Environment.NewLine + ex.ToString());
                }
            }
        }

        private sealed partial class ContactListResult
        {
            public bool success;
            public string error;
            /// <summary>
            /// The back-reference keeps the request's data and owner form reachable from the UI
            /// thread.
            /// </summary>
            public ContactListRequest request;
        }
    }
}
