/*
 * Bridges JavaScript calls from an embedded Chromium page to background work and back. The two V8
 * handlers parse the first JS argument as a JSON object, store it with this instance in a state
 * object, and start that object's send method through a delegate's BeginInvoke, so the page call
 * returns without waiting. Results reach the page as a script built from a looked-up prefix, a
 * payload and a looked-up suffix, run on settingForm's browser. ParseRequestPayload turns a raw
 * response into a JObject with an added success flag. BridgeHelpers.ExecuteRequest makes a paged
 * HTTP request and queues the answer back on the form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// 聊天
    /// </summary>
    public partial class JsWeChatMessageObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// 解析消息
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>  
        private Newtonsoft.Json.Linq.JObject ParseRequestPayload(string message)
        {
            // success starts false and only the branch where the flag field checks false sets it,
            // so the three sentinel messages and every error branch report false.
            bool success = false;
            //解析的JSON
            Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
            string errorMessage = string.Empty;
            // Fetched once and shared by the sentinel branches and the final error branch, while
            // two error branches fetch their own payloads.
            string callbackValue = (string)GetNullableValue();
            // string.Compare returns 0 on a culture-aware match, so each test checks for an exact
            // sentinel string; in these branches data stays an empty JObject.
            if (CompareStrings(GetResourceString(117552), message) == 0)
            {
                RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + callbackValue + (string)GetResourceString(7358));
            }
            else if (CompareStrings(GetResourceString(25788), message) == 0)
            {
                RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + callbackValue + (string)GetResourceString(7358));
            }
            else if (CompareStrings(GetResourceString(117580), message) == 0)
            {
                RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + callbackValue + (string)GetResourceString(7358));
            }
            else
            {
                // Any message that matched no sentinel is parsed as JSON and read as an object.
                data = Newtonsoft.Json.JsonConvert.DeserializeObject(message) as Newtonsoft.Json.Linq.JObject;
                // A false value in the looked-up flag field counts as success; a true value means
                // an error whose code is read from a second field.
                if (!CheckBool(data[(string)GetResourceString(25814)]))
                {
                    success = true;
                }
                else
                {
                    // Kept for the log line written after the error branches.
                    errorMessage = (string)CheckString(data[(string)GetResourceString(25832)]);
                    // The error field's text is compared with two looked-up codes, and each code
                    // picks a different payload for the page.
                    if (data[(string)GetResourceString(25832)].ToString() == (string)GetResourceString(113046))
                    {
                        RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + (string)GetNullableValue() + (string)GetResourceString(7358));
                    }
                    else if (data[(string)GetResourceString(25832)].ToString() == (string)GetResourceString(113066))
                    {
                        //重新获取ACCESS_TOKEN 
                        ResetAccessToken();
                        // The token reset runs before the page is notified, and this branch sends
                        // GetDefaultValue instead of the shared payload.
                        RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + (string)GetDefaultValue() + (string)GetResourceString(7358));
                    }
                    else
                    {
                        RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + callbackValue + (string)GetResourceString(7358));
                    }
                    // Written for every error branch, after that branch's page script has run.
                    LogHelper.Log((string)GetResourceString(127564) + errorMessage);
                }
            }
            // Added on every path, including the empty sentinel objects, so callers can always
            // read the flag; JObject.Add throws if parsed JSON already has a property with this
            // name.
            data.Add((string)GetResourceString(7436), success);
            return data;
        }
        #region 方法
        /// <summary>
        /// 发送数据请求
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">CefSharp事件</param>
        private void HandleDataCallback(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call with no arguments is ignored without notifying the page.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    DataHandlerState state = new DataHandlerState();
                    state.Parent = this;
                    // Only the first argument is used. Its ToString must be JSON text for an
                    // object; otherwise deserialization throws and the catch below notifies the
                    // page.
                    state.data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                    // JSON text "null" deserializes to null, and that case returns silently.
                    if (state.data == null) return;
                    // SendRequest runs on a thread-pool thread. No callback is given and EndInvoke
                    // is never called, so exceptions thrown there never reach this catch.
                    new Action(state.SendRequest).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // Covers only parsing and scheduling. It logs the error and sends the
                // GetNullableValue payload to the page.
                LogHelper.Log((string)GetResourceString(127632) + ex.ToString());
                RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + (string)GetNullableValue() + (string)GetResourceString(7358));
            }
        }

        /// <summary>
        /// 发送回复请求
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">CefSharp事件</param>
        private void HandleResponseCallback(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // Same flow as HandleDataCallback, but with CallbackState2 and its
                    // SendResponse method.
                    CallbackState2 state = new CallbackState2();
                    state.Parent = this;
                    state.data = Newtonsoft.Json.JsonConvert.DeserializeObject<Newtonsoft.Json.Linq.JObject>(e.Arguments[0].ToString());
                    if (state.data == null) return;
                    new Action(state.SendResponse).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // A distinct log prefix separates failures here from those in the data handler.
                LogHelper.Log((string)GetResourceString(127698) + ex.ToString());
                RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + (string)GetNullableValue() + (string)GetResourceString(7358));
            }
        }

        #endregion

        /// <summary>
        /// This and the next two methods each push one runtime value to the page, using the same
        /// prefix and suffix as the callbacks.
        /// </summary>
        private void ReportDeviceInfo()
        {
            RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + (string)GetDeviceName() + (string)GetResourceString(7358));
        }

        private void ReportStatus()
        {
            RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + (string)GetProfileInfo() + (string)GetResourceString(7358));
        }

        private void ReportUserInfo()
        {
            RunScript(GetChromiumBrowser(settingForm), (string)GetResourceString(40680) + (string)GetDefaultValue() + (string)GetResourceString(7358));
        }

        /// <summary>
        /// Every script fragment, JSON key and log prefix in this class is looked up here by
        /// number.
        /// </summary>
        internal static object GetResourceString(int id)
        {
            return StringTable.ResourceLookup.GetString(id);
        }

        /// <summary>
        /// These helpers take object and cast inside, so an argument of the wrong type fails only
        /// at runtime with InvalidCastException.
        /// </summary>
        internal static object BindFunction(object jsObject, object name) => ((Chromium.WebBrowser.JSObject)jsObject).AddFunction((string)name);

        internal static void AddExecuteHandler(object function, object handler) => ((Chromium.WebBrowser.JSFunction)function).Execute += (Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler)handler;

        internal static object GetArguments(object args) => ((Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs)args).Arguments;

        internal static object BeginInvokeAction(object action, object callback, object state) => ((Action)action).BeginInvoke((AsyncCallback)callback, state);

        internal static object ConcatStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static void LogMessage(object message)
        {
            LogHelper.Log((string)message);
        }

        internal static object UrlDecodeString(object value)
        {
            return System.Web.HttpUtility.UrlDecode((string)value);
        }

        internal static object GetAccountInfo()
        {
            return DialogProvider.AccountService.GetAccountInfo();
        }

        internal static void SetFileFilter(object dialog, object filter) => ((System.Windows.Forms.FileDialog)dialog).Filter = (string)filter;

        internal static DateTime GetCurrentTime()
        {
            return DateTime.Now;
        }

        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }

        internal static void SetFileName(object dialog, object fileName) => ((System.Windows.Forms.FileDialog)dialog).FileName = (string)fileName;

        internal static System.Windows.Forms.DialogResult ShowFileDialog(object dialog) => ((System.Windows.Forms.CommonDialog)dialog).ShowDialog();

        internal static object GetTokenValue()
        {
            return DialogProvider.AccountService.GetTokenValue();
        }

        internal static object GetFileName(object dialog) => ((System.Windows.Forms.FileDialog)dialog).FileName;

        internal static object GetConfigValue()
        {
            return AppSession.AppDataProvider.GetConfigValue();
        }

        internal static object GetNullableValue()
        {
            return AppContextProvider.RuntimeHelper.GetNullableValue();
        }

        /// <summary>
        /// Culture-aware comparison. Callers treat a result of 0 as equal.
        /// </summary>
        internal static int CompareStrings(object first, object second)
        {
            return string.Compare((string)first, (string)second);
        }

        /// <summary>
        /// settingForm must be a WinFormium for this cast to succeed.
        /// </summary>
        internal static object GetChromiumBrowser(object form) => ((Net.HtmlUI.WinFormium)form).Chromium;

        /// <summary>
        /// The bool from ExecuteJavascript is returned, but every caller in this class ignores it.
        /// </summary>
        internal static bool RunScript(object browser, object script) => ((Chromium.WebBrowser.BrowserCore)browser).ExecuteJavascript((string)script);

        internal static object DeserializeJson(object json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject((string)json);
        }

        internal static object GetJsonProperty(object json, object name) => ((Newtonsoft.Json.Linq.JObject)json)[(string)name];

        internal static bool CheckBool(object value)
        {
            return CheckData.Check_Bool(value);
        }

        internal static object CheckString(object value)
        {
            return CheckData.Check_String(value);
        }

        /// <summary>
        /// Ordinal equality through ==, unlike the culture-aware CompareStrings.
        /// </summary>
        internal static bool StringEquals(object first, object second)
        {
            return (string)first == (string)second;
        }

        internal static bool ResetAccessToken()
        {
            return SettingCacheManager.ResetWAccessToken();
        }

        internal static object GetDefaultValue()
        {
            return AppContextProvider.RuntimeHelper.GetDefaultValue();
        }

        internal static object BoolToJToken(bool value)
        {
            // The implicit conversion wraps the bool in a JValue.
            return (Newtonsoft.Json.Linq.JToken)value;
        }

        internal static void AddJsonProperty(object json, object name, object value) => ((Newtonsoft.Json.Linq.JObject)json).Add((string)name, (Newtonsoft.Json.Linq.JToken)value);

        internal static object GetDeviceName()
        {
            return AppContextProvider.RuntimeHelper.GetDeviceName();
        }

        internal static object GetProfileInfo()
        {
            return AppContextProvider.RuntimeHelper.GetProfileInfo();
        }

        private sealed partial class BridgeHelpers
        {
            /// <summary>
            /// Both fields must be set before ExecuteRequest runs; data supplies the paging fields
            /// and Owner supplies the form.
            /// </summary>
            public Newtonsoft.Json.Linq.JObject data;
            public JsWeChatMessageObject Owner;

            /// <summary>
            /// 分页请求
            /// </summary>
            internal void ExecuteRequest()
            {
                try
                {
                    PageRequestState state = new PageRequestState();
                    state.Helpers = this;
                    // Page number and page size are read through CheckInt, then written back as
                    // strings through CheckString for the request parameters.
                    state.currPage = ExportContext.CheckInt(GetJsonProperty(data, GetResourceString(12970)));
                    state.pageSize = ExportContext.CheckInt(GetJsonProperty(data, GetResourceString(12990)));
                    string result = (string)CheckString(GetJsonProperty(data, GetResourceString(172670)));
                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    parameters[(string)GetResourceString(12970)] = (string)CheckString(state.currPage);
                    parameters[(string)GetResourceString(12990)] = (string)CheckString(state.pageSize);
                    parameters[(string)GetResourceString(172670)] = result;
                    // The HTTP call runs synchronously and blocks the calling thread until a
                    // response string returns.
                    string response = Owner.settingForm.ClientHttpRequest((string)GetResourceString(422210), (string)GetResourceString(126338), parameters);
                    state.success = false;
                    state.jData = null;
                    // A response equal to the sentinel string skips parsing, leaving success false
                    // and jData null for SendPageResponse.
                    if (CompareStrings(GetResourceString(25788), response) != 0)
                    {
                        state.jData = DeserializeJson(response) as Newtonsoft.Json.Linq.JObject;
                        if (!CheckBool(GetJsonProperty(state.jData, GetResourceString(25814))))
                        {
                            state.success = true;
                        }
                    }
                    //将结果发送给页面
                    if (!InteropHelpers2.IsControlHandleCreated(Owner.settingForm) || InteropHelpers2.IsControlDisposed(Owner.settingForm)) return;
                    InteropHelpers2.BeginControlInvoke(Owner.settingForm, new Action(state.SendPageResponse));
                }
                catch (Exception ex)
                {
                    // Failures are only logged here, and the page gets no notification, unlike in
                    // the two callback handlers.
                    LogMessage(ConcatStrings(GetResourceString(126404), ex.ToString()));
                }
            }
        }
    }
}
