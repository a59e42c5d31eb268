/*
 * Forwards data from the embedded Chromium page to an HTTP endpoint and reports the outcome back
 * to the page as JavaScript. sendRequest builds the POST parameters from the incoming JObject and
 * parses the JSON reply. It then uses BeginInvoke on zTt0ild7731 to either call a page function in
 * the "leftUrl" frame or show a failure message chosen by the reply's code field.
 * saveMessageCallback uses the same success and failure split for a save result. Every key, script
 * fragment and sentinel comes from GetText.
 */
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMessageObject : JSObject
    {
        /// <summary>
        /// Looks up an entry by numeric id through StringTable.ResourceLookup.GDW0hjWIw4Y and casts
        /// it to string.
        /// </summary>
        private static string GetText(int id)
        {
            return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
        }

        /// <summary>
        /// The HTTP call runs on the caller's thread, and only the script output is moved to the UI
        /// thread. Any exception in building the request or parsing the reply is logged, and the
        /// page then gets no callback at all.
        /// </summary>
        public void sendRequest(JObject data)
        {
            try
            {
                bool success;
                JObject jData;
                string firstValue = Code.Common.CheckData.Check_String(data[GetText(158)]);
                string secondValue = Code.Common.CheckData.Check_String(data[GetText(10974)]);
                string postData = Code.Common.CheckData.Check_String(data["data"]);
                // The "type" value is later placed at the start of the success script.
                String method = Code.Common.CheckData.Check_String(data["type"]);
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters["data"] = postData;
                parameters[GetText(158)] = firstValue;
                parameters[GetText(10974)] = secondValue;
                string response = this.zTt0ild7731.ClientSmsHttpRequest("POST", "https://api.example/index/moments/receive", parameters, "");
                // Both locals are captured by the lambda below and read later on the UI thread, so
                // they must be final before BeginInvoke.
                success = false;
                jData = null;
                // A reply equal to the GetText(25788) sentinel is not parsed, so jData stays null
                // and the failure branch shows the default message.
                if (String.Compare(GetText(25788), response) != 0)
                {
                    jData = JsonConvert.DeserializeObject(response) as JObject;
                    // Success needs the flag under GetText(25814) to read as false through
                    // Check_Bool.
                    if (!Code.Common.CheckData.Check_Bool(jData[GetText(25814)]))
                    {
                        success = true;
                    }
                }
                // BeginInvoke needs a live window handle, so the callback is dropped if the form
                // is disposed or has no handle yet.
                if (!this.zTt0ild7731.IsDisposed && this.zTt0ild7731.IsHandleCreated)
                {
                    this.zTt0ild7731.BeginInvoke((Action)(() =>
                    {
                        if (success)
                        {
                            JObject result = new JObject();
                            // Copies one reply field under a new key. If that field is missing,
                            // the result holds a JSON null.
                            result.Add(GetText(10728), jData[GetText(25868)] == null ? null : JToken.FromObject(jData[GetText(25868)]));
                            // The script is the method text, then the GetText(424830) fragment,
                            // then the result serialized with Consts.DateTimeConverter, then the
                            // GetText(500) fragment.
                            this.zTt0ild7731.Chromium.Browser.GetFrame("leftUrl").ExecuteJavaScript(method + GetText(424830) + JsonConvert.SerializeObject(result, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + GetText(500));
                        }
                        else
                        {
                            // The checks below are independent, so if several compared strings
                            // matched, the last assignment would win.
                            string message = (string)AppSession.AppDataProvider.MEfvWk1I7m();
                            if (jData != null)
                            {
                                string code = Code.Common.CheckData.Check_String(jData[GetText(25832)]);
                                if (String.Compare(code, GetText(423502)) == 0)
                                {
                                    message = (string)AppSession.AppDataProvider.Q4yveHa1G6();
                                }
                                if (String.Compare(code, GetText(137098)) == 0)
                                {
                                    message = (string)AppSession.AppDataProvider.PimvErJbMx();
                                }
                                if (String.Compare(code, GetText(22664)) == 0)
                                {
                                    message = (string)AppSession.AppDataProvider.Oy2vowKvkk();
                                }
                            }
                            // Failures run in the main browser, not in the "leftUrl" frame.
                            this.zTt0ild7731.Chromium.ExecuteJavascript(GetText(424188) + message + GetText(7358));
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("异常信息：" + ex.ToString());
            }
        }

        /// <summary>
        /// Unlike sendRequest, this method does not use BeginInvoke or check IsDisposed. It runs
        /// scripts on whatever thread calls it.
        /// </summary>
        private void saveMessageCallback(JObject data, bool success, JObject jData)
        {
            if (success)
            {
                this.zTt0ild7731.Chromium.ExecuteJavascript(GetText(135962) + (string)AppSession.AppDataProvider.boYvVvoWSy() + GetText(7358));
                // The token under GetText(423712) is inserted by its ToString text as the argument
                // of mainconrightinit_page.saveMessageCallback.
                this.zTt0ild7731.Chromium.Browser.GetFrame("leftUrl").ExecuteJavaScript("mainconrightinit_page.saveMessageCallback(" + data[GetText(423712)] + GetText(7358));
                return;
            }
            string message = (string)AppSession.AppDataProvider.MEfvWk1I7m();
            if (jData != null)
            {
                string code = Code.Common.CheckData.Check_String(jData[GetText(25832)]);
                // This code is checked only here; sendRequest maps just the other three.
                if (String.Compare(code, GetText(424782)) == 0)
                {
                    message = (string)AppSession.AppDataProvider.EVNvJkFFW1();
                }
                if (String.Compare(code, GetText(423502)) == 0)
                {
                    message = (string)AppSession.AppDataProvider.Q4yveHa1G6();
                }
                if (String.Compare(code, GetText(137098)) == 0)
                {
                    message = (string)AppSession.AppDataProvider.PimvErJbMx();
                }
                if (String.Compare(code, GetText(22664)) == 0)
                {
                    message = (string)AppSession.AppDataProvider.Oy2vowKvkk();
                }
            }
            // Uses the GetText(40680) prefix instead of the one in sendRequest.
            this.zTt0ild7731.Chromium.ExecuteJavascript(GetText(40680) + message + GetText(7358));
        }
    }
}
