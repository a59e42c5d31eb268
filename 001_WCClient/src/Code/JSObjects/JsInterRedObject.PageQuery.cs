/*
 * Three nested helpers of JsInterRedObject pass data between host-side work and the embedded
 * Chromium page by building script strings and running them there. ProfileResponseHandler reads a
 * flag and a string from its JSON and sends the page one of several session or user values.
 * ThirdCallbackContext sends a page number and page size through the form's token HTTP request,
 * parses the reply and queues a PageResponseContext onto the form's UI thread with BeginInvoke.
 * PageResponseContext then sends the page either a session-key script or a serialized paging
 * object.
 */
using System;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace WCClient.Code.JSObjects
{
    public partial class JsInterRedObject : JSObject
    {
        private sealed partial class ProfileResponseHandler
        {
            /// <summary>
            /// When the flag is true, the string match only chooses whether the session token or
            /// the user name goes between the same prefix and suffix. When the flag is false, two
            /// other scripts run, in this order.
            /// </summary>
            internal void Execute()
            {
                bool enabled = CheckData.Check_Bool(JsonData[global::StringTable.ResourceLookup.GetString(25814)]);
                if (enabled)
                {
                    bool matched = CheckData.Check_String(JsonData[global::StringTable.ResourceLookup.GetString(25832)]) == global::StringTable.ResourceLookup.GetString(113046);
                    if (matched)
                    {
                        Context.Owner.interactiveForm.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GetString(120644) + global::ModuleRegistry.ModuleLocator.GetSessionToken() + global::StringTable.ResourceLookup.GetString(7358));
                    }
                    else
                    {
                        Context.Owner.interactiveForm.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GetString(120644) + global::ModuleRegistry.ModuleLocator.GetUserName() + global::StringTable.ResourceLookup.GetString(7358));
                    }
                    // Returning here stops the false-flag scripts from also running.
                    return;
                }
                Context.Owner.interactiveForm.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GetString(120586) + global::ModuleRegistry.ModuleLocator.GetSessionId() + global::StringTable.ResourceLookup.GetString(19228));
                Context.Owner.interactiveForm.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GetString(419400));
            }
        }

        /// <summary>
        /// Holds the request JSON and the owning object that QueryPage reads from. QueryPage then
        /// passes itself to the response as Request.
        /// </summary>
        private sealed class ThirdCallbackContext
        {
            public JObject data;
            public JsInterRedObject Owner;

            internal void QueryPage()
            {
                try
                {
                    PageResponseContext response = new PageResponseContext();
                    response.Request = this;
                    // Page number and size are read as ints and stored on the response, then
                    // written back into the request parameters as strings.
                    response.currPage = CheckData.Check_Int(data[global::StringTable.ResourceLookup.GetString(12970)]);
                    response.pageSize = CheckData.Check_Int(data[global::StringTable.ResourceLookup.GetString(12990)]);
                    JObject param = new JObject();
                    param[global::StringTable.ResourceLookup.GetString(12970)] = CheckData.Check_String(response.currPage);
                    param[global::StringTable.ResourceLookup.GetString(12990)] = CheckData.Check_String(response.pageSize);
                    // This call's result is compared with a fixed string below. On a match, jData
                    // stays null and success stays false.
                    string result = Owner.interactiveForm.Inter_Token_HttpRequest(global::StringTable.ResourceLookup.GetString(120698), global::StringTable.ResourceLookup.GetString(118914), param, "");
                    response.success = false;
                    response.jData = null;
                    if (string.Compare(global::StringTable.ResourceLookup.GetString(25788), result) != 0)
                    {
                        response.jData = JsonConvert.DeserializeObject(result) as JObject;
                        // A reply whose flag reads true also leaves success false, so
                        // BuildResponse sends the session-key script instead of data.
                        if (!CheckData.Check_Bool(response.jData[global::StringTable.ResourceLookup.GetString(25814)]))
                        {
                            response.success = true;
                        }
                    }
                    // BeginInvoke needs a created window handle, so on a disposed or handle-less
                    // form nothing is sent to the page.
                    if (Owner.interactiveForm.IsHandleCreated && !Owner.interactiveForm.IsDisposed)
                    {
                        Owner.interactiveForm.BeginInvoke(new Action(response.BuildResponse));
                    }
                }
                catch (Exception ex)
                {
                    // Any failure, including a reply that is not valid JSON, is only logged, and
                    // the page gets no response.
                    LogHelper.Log(global::StringTable.ResourceLookup.GetString(119916) + ex.ToString());
                }
            }
        }

        /// <summary>
        /// Carries the reply and the request's paging values from the worker to the UI thread,
        /// where BuildResponse runs.
        /// </summary>
        private sealed class PageResponseContext
        {
            public bool success;
            public JObject jData;
            public int currPage;
            public int pageSize;
            public ThirdCallbackContext Request;

            internal void BuildResponse()
            {
                if (!success)
                {
                    Request.Owner.interactiveForm.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GetString(120644) + global::AppContextProvider.RuntimeHelper.GetSessionKey() + global::StringTable.ResourceLookup.GetString(7358));
                    return;
                }
                JObject result = new JObject();
                JToken list = jData[global::StringTable.ResourceLookup.GetString(25868)];
                // A missing list key yields a null entry rather than an omitted key.
                result.Add(global::StringTable.ResourceLookup.GetString(10728), list == null ? null : JToken.FromObject(list));
                result.Add(global::StringTable.ResourceLookup.GetString(12970), currPage);
                result.Add(global::StringTable.ResourceLookup.GetString(12990), pageSize);
                // Page count is the ceiling of total divided by page size as doubles. For example,
                // a total of 45 with a page size of 10 gives ceiling(4.5) = 5.
                result.Add(global::StringTable.ResourceLookup.GetString(13026), (int)Math.Ceiling(CheckData.Check_Double(jData[global::StringTable.ResourceLookup.GetString(148152)]) / pageSize));
                // The same total field is also returned as an int.
                result.Add(global::StringTable.ResourceLookup.GetString(13048), CheckData.Check_Int(jData[global::StringTable.ResourceLookup.GetString(148152)]));
                // The result is serialized without indentation, using Consts.DateTimeConverter,
                // and placed between a fixed prefix and suffix.
                Request.Owner.interactiveForm.Chromium.ExecuteJavascript(global::StringTable.ResourceLookup.GetString(419466) + JsonConvert.SerializeObject(result, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + global::StringTable.ResourceLookup.GetString(500));
            }
        }

        private sealed partial class FourthCallbackContext
        {
            /// <summary>
            /// Holds request JSON and its owner, the same shape as ThirdCallbackContext.
            /// </summary>
            public JObject data;
            public JsInterRedObject Owner;
        }
    }
}
