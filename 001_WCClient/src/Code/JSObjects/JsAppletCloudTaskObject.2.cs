/*
 * Connects JavaScript calls from an embedded Chromium page to background work for cloud task
 * operations. Each handler first checks that the page passed at least one argument. Most handlers
 * parse the first argument as a JSON object into a state object owned by this instance and run its
 * Run method on a thread-pool task. The request handler instead starts SendCloudTaskRequest, which
 * gets an access token, makes an HTTP call and hands the result back to the client's UI thread
 * with Invoke. ParseTaskJson turns a raw response into a JObject with a success flag, and on
 * failure chooses an error message by response code and runs a script in the browser to show it.
 */
using System;
using System.Threading.Tasks;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsAppletCloudTaskObject : JSObject
    {
        /// <summary>
        /// The argument's content is ignored; only its presence matters, and the request goes out
        /// on a background task so the V8 callback returns right away.
        /// </summary>
        private void HandleCloudTaskRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    Task.Factory.StartNew(new Action(SendCloudTaskRequest));
                }
            }
            catch (Exception ex)
            {
                logger.Error(GetString(112580) + ex.ToString());

                // Every error script in this file is built the same way: a fixed prefix, then a
                // message, then a fixed suffix.
                Client.Browser.ExecuteJavascript(GetString(111920) + DefaultErrorText() + GetString(7358));
            }
        }

        private void HandleCloudTaskResponse(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    TaskResponseState state = new TaskResponseState();
                    state.Owner = this;
                    // Malformed JSON throws and ends in the catch, while a JSON null literal gives
                    // null, so the call returns without doing anything.
                    state.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());

                    if (state.data == null)
                        return;

                    // Run executes off the UI thread, so anything it does to the client must be
                    // marshalled back.
                    Task.Factory.StartNew(new Action(state.Run));
                }
            }
            catch (Exception ex)
            {
                logger.Error(GetString(112660) + ex.ToString());

                Client.Browser.ExecuteJavascript(GetString(111920) + DefaultErrorText() + GetString(7358));
            }
        }

        private void HandleCloudTaskPayload(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    TaskPayloadState state = new TaskPayloadState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());

                    if (state.data == null)
                        return;

                    Task.Factory.StartNew(new Action(state.Run));
                }
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, a payload failure is only logged and nothing is shown
                // in the page.
                logger.Error(GetString(112744) + ex.ToString());
            }
        }

        private void HandleCloudTaskQuery(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    TaskQueryState state = new TaskQueryState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());

                    if (state.data == null)
                        return;

                    Task.Factory.StartNew(new Action(state.Run));
                }
            }
            catch (Exception ex)
            {
                logger.Error(GetString(112816) + ex.ToString());

                Client.Browser.ExecuteJavascript(GetString(111920) + DefaultErrorText() + GetString(7358));
            }
        }

        private void HandleCloudTaskUpdate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    TaskUpdateState state = new TaskUpdateState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());

                    if (state.data == null)
                        return;

                    Task.Factory.StartNew(new Action(state.Run));
                }
            }
            catch (Exception ex)
            {
                logger.Error(GetString(112894) + ex.ToString());

                Client.Browser.ExecuteJavascript(GetString(111920) + DefaultErrorText() + GetString(7358));
            }
        }

        /// <summary>
        /// The flag entry of the returned object is true only when the checked field is non-empty,
        /// and each failure path also sends an error script to the browser before returning.
        /// </summary>
        private JObject ParseTaskJson(string json)
        {
            bool success = false;
            JObject result = new JObject();
            string code = string.Empty;
            string defaultMessage = (string)DefaultErrorText();

            // An exact match with this fixed string short-circuits: the result is a new object
            // holding only the false flag, and the default message is shown.
            if (string.Compare(GetString(25788), json) == 0)
            {
                result[GetString(7436)] = success;

                Client.Browser.ExecuteJavascript(GetString(111920) + defaultMessage + GetString(7358));

                return result;
            }

            // The response must be a JSON object, because anything else leaves result null and the
            // next index throws to the caller.
            result = JsonConvert.DeserializeObject(json) as JObject;

            // Success depends only on this field being non-empty according to IsEmptyValue, and
            // the code field is not read in that case.
            if (!IsEmptyValue(result[GetString(25814)]))
            {
                success = true;

                result[GetString(7436)] = success;

                return result;
            }

            code = (string)result[GetString(25832)];

            // A failure response must carry the code field, because a missing field makes ToString
            // throw, whereas the cast above just yields null.
            string codeText = result[GetString(25832)].ToString();

            // Codes are checked in order and the first match picks the message; the limit and
            // parameter cases each share a base text and add different suffixes.
            if (codeText == GetString(47788))
            {
                Client.Browser.ExecuteJavascript(GetString(111920) + PrimaryErrorText() + GetString(7358));
            }
            else if (codeText == GetString(104166))
            {
                Client.Browser.ExecuteJavascript(GetString(111920) + SecondaryErrorText() + GetString(7358));
            }
            else if (codeText == GetString(112966))
            {
                Client.Browser.ExecuteJavascript(GetString(111920) + (LimitErrorText() + GetString(112976)) + GetString(7358));
            }
            else if (codeText == GetString(112984))
            {
                Client.Browser.ExecuteJavascript(GetString(111920) + (LimitErrorText() + GetString(112994)) + GetString(7358));
            }
            else if (codeText == GetString(113002))
            {
                Client.Browser.ExecuteJavascript(GetString(111920) + (ParameterErrorText() + GetString(113012)) + GetString(7358));
            }
            else if (codeText == GetString(113024))
            {
                Client.Browser.ExecuteJavascript(GetString(111920) + (ParameterErrorText() + GetString(113034)) + GetString(7358));
            }
            else if (codeText == GetString(113046))
            {
                Client.Browser.ExecuteJavascript(GetString(111920) + StateErrorText() + GetString(7358));
            }
            else if (codeText == GetString(113056))
            {
                Client.Browser.ExecuteJavascript(GetString(111920) + ServiceErrorText() + GetString(7358));
            }
            else if (codeText == GetString(113066))
            {
                // For this code, ResetLogin runs before the message is shown.
                ResetLogin();

                Client.Browser.ExecuteJavascript(GetString(111920) + ExpiredErrorText() + GetString(7358));
            }
            else
            {
                Client.Browser.ExecuteJavascript(GetString(111920) + defaultMessage + GetString(7358));
            }

            // Every failure that reaches this point is logged with its code, including codes not
            // matched above.
            logger.Error(GetString(113076) + code);

            // The flag stays false, and the rest of the parsed response is returned as is so
            // callers can still read its other fields.
            result[GetString(7436)] = success;

            return result;
        }

        private void SendCloudTaskRequest()
        {
            try
            {
                TaskRequestState state = new TaskRequestState();
                state.Owner = this;

                JObject sendData = new JObject();

                TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(false);

                if (tokenItem == null)
                    tokenItem = SettingCacheManager.GetMPAccessToken(true);

                sendData[GetString(10740)] = GetUnEncryptAccessToken(tokenItem);

                state.result = "";

                state.result = Client.WeChatProgramClientHttpRequest(GetString(113148), sendData, "");

                // The client may close while the request runs, and Invoke on a disposed or
                // handle-less control throws, so the result is dropped instead.
                if (!Client.IsHandleCreated || Client.IsDisposed)
                    return;

                // Invoke blocks this background thread until state.Run has finished on the UI
                // thread.
                Client.Invoke(new Action(state.Run));
            }
            catch (Exception ex)
            {
                // This uses the same log id as the handler's catch, but no error script is shown
                // here.
                logger.Error(GetString(112580) + ex.ToString());
            }
        }

        internal static string GetString(int id)
        {
            // A null entry returns null, and a non-string entry throws InvalidCastException.
            return (string)StringTable.ResourceLookup.Get(id);
        }

        internal static object AddJsFunction(object target, object name)
        {
            // Both casts throw InvalidCastException on wrong types, and the value from AddFunction
            // is returned unchanged.
            return ((JSObject)target).AddFunction((string)name);
        }
    }
}
