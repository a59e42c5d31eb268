/*
 * Sends a token-authenticated GET request for a form id, parses the JSON reply and hands the
 * outcome to the host form's thread, where a page-side JavaScript function gets the data or an
 * error box is shown. Two parallel flows do this: FormSubmitter.ExecuteSubmit with SubmitContext,
 * which calls Sync_DbCheckDataInfOperate, and FormCallState.LoadForm with FormDataLoaderContext,
 * which calls Sync_DbCheckData. Each context object carries the success flag and the parsed reply
 * from the request step to the UI step. ToScriptValue turns the reply's data field into one-line
 * JSON for the script call.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;
using Net.HtmlUI;
using Newtonsoft.Json;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsInterFormObject : JSObject
    {
        private sealed partial class FormSubmitter
        {
            internal void ExecuteSubmit()
            {
                try
                {
                    // The context is created before the request so it can carry the result across
                    // the BeginInvoke boundary.
                    SubmitContext context = new SubmitContext();
                    context.Parent = this;
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("formid", formid);
                    string list = Owner.SendTokenGetRequest("formData/73273", data, "");
                    context.success = false;
                    context.jData = null;
                    // A reply of "ok" or an empty string leaves success false and jData null,
                    // which ends in the error message box; any other reply is parsed as a JSON
                    // object.
                    if (string.Compare("ok", list) != 0 && string.Compare(string.Empty, list) != 0)
                    {
                        context.jData = JsonConvert.DeserializeObject(list) as JObject;
                        if (!CheckData.Check_Bool(context.jData[AppRes.jnResultSuccess]))
                        {
                            context.success = true;
                        }
                    }

                    //调用前端方法
                    WinFormium fm = Owner.HostForm as WinFormium;
                    // BeginInvoke needs a live window handle, so if the form has no handle yet or
                    // is disposed, the result is dropped and no script runs.
                    if (fm.IsHandleCreated && !fm.IsDisposed)
                    {
                        // BeginInvoke queues OnSubmitComplete on the form's thread and returns
                        // without waiting for it.
                        fm.BeginInvoke(new Action(context.OnSubmitComplete));
                    }
                }
                catch (Exception er)
                {
                    // A reply that is not a JSON object gives a null jData, and indexing it
                    // throws; such errors are logged and nothing reaches the page.
                    LogHelper.Log(AppRes.resErrorNormal + er.ToString());
                }
            }
        }

        private sealed class SubmitContext
        {
            public bool success;
            public JObject jData;
            public FormSubmitter Parent;

            internal void OnSubmitComplete()
            {
                WinFormium fm = Parent.Owner.HostForm as WinFormium;
                BrowserCore cr = fm.Chromium as BrowserCore;
                // A failed request and data that ToScriptValue cannot parse both take the error
                // branch.
                string value = success ? ToScriptValue(jData[AppRes.jnJsonData]) : null;
                if (value != null)
                {
                    // The value is inserted unquoted as a JSON literal, so stored text {"a":1}
                    // becomes the call Sync_DbCheckDataInfOperate({"a":1},500);.
                    cr.ExecuteJavascript("Sync_DbCheckDataInfOperate(" + value + ",500);");
                }
                else
                {
                    cr.ExecuteJavascript("Base_MsgBox('" + AppRes.resErrorDataRequest + "',500);");
                }
            }
        }

        private sealed class FormCallState
        {
            public string formid;
            public JsInterFormObject Owner;

            /// <summary>
            /// Same sequence as ExecuteSubmit, but with its own request path and
            /// FormDataLoaderContext as the UI-side callback.
            /// </summary>
            internal void LoadForm()
            {
                try
                {
                    FormDataLoaderContext context = new FormDataLoaderContext();
                    context.Parent = this;
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("formid", formid);
                    string list = Owner.SendTokenGetRequest("formData/73285", data, "");
                    context.success = false;
                    context.jData = null;
                    if (string.Compare("ok", list) != 0 && string.Compare(string.Empty, list) != 0)
                    {
                        context.jData = JsonConvert.DeserializeObject(list) as JObject;
                        if (!CheckData.Check_Bool(context.jData[AppRes.jnResultSuccess]))
                        {
                            context.success = true;
                        }
                    }

                    //调用前端方法
                    WinFormium fm = Owner.HostForm as WinFormium;
                    if (fm.IsHandleCreated && !fm.IsDisposed)
                    {
                        fm.BeginInvoke(new Action(context.ExecuteLoad));
                    }
                }
                catch (Exception er)
                {
                    LogHelper.Log(AppRes.resErrorNormal + er.ToString());
                }
            }
        }

        private sealed class FormDataLoaderContext
        {
            public bool success;
            public JObject jData;
            public FormCallState Parent;

            internal void ExecuteLoad()
            {
                WinFormium fm = Parent.Owner.HostForm as WinFormium;
                BrowserCore cr = fm.Chromium as BrowserCore;
                string value = success ? ToScriptValue(jData[AppRes.jnJsonData]) : null;
                if (value != null)
                {
                    // Here the data goes to Sync_DbCheckData rather than the submit handler.
                    cr.ExecuteJavascript("Sync_DbCheckData(" + value + ",500);");
                }
                else
                {
                    cr.ExecuteJavascript("Base_MsgBox('" + AppRes.resErrorDataRequest + "',500);");
                }
            }
        }

        private sealed class SessionCheckResult
        {
            public bool success;

            /// <summary>
            /// The body is empty, so invoking this callback has no effect.
            /// </summary>
            internal void OnResult()
            {
            }
        }

        /// <summary>
        /// Reads the token as a string, parses that string as JSON and re-serializes it without
        /// indentation, so the text "[1, 2]" becomes "[1,2]"; text that is not valid JSON raises
        /// JsonException and returns null.
        /// </summary>
        private static string ToScriptValue(JToken token)
        {
            try
            {
                return JToken.Parse(CheckData.Check_String(token)).ToString(Newtonsoft.Json.Formatting.None);
            }
            catch (JsonException)
            {
                return null;
            }
        }

        private sealed partial class GroupCallState
        {
            public string groupid;
            public JsInterFormObject Owner;
        }
    }
}
