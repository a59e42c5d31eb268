/*
 * Sends a fast-reply item to the server and reports the outcome back into the embedded Chromium
 * settings page. FastReplyContext.SendReply reads fields from its JSON data and builds request
 * parameters from them plus the item id. It issues an HTTP request, and on a successful response
 * it updates the owner's local reply item. It then queues a callback object onto the settings
 * form's UI thread. FastReplyRunner.Execute runs scripts in the browser and calls a reply sync
 * when its success flag is set, or runs one script built from a service value when it is not.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.DS;
using Chromium.WebBrowser;
using Chromium;
using System.Data.SqlClient;
using WCClient.Code;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SQLite;

namespace WCClient.Code.JSObjects
{
    public partial class JsFastReplyObject : JSObject
    {
        /// <summary>
        /// Carries an outcome flag and a task context for updating the settings page once a reply
        /// operation finishes; Helpers is dereferenced in both branches of Execute, so it must be
        /// set before the call.
        /// </summary>
        private sealed class FastReplyRunner
        {
            public bool success;
            public JsFastReplyObject.ReplayImportTask Helpers;

            internal void Execute()
            {
                if (success)
                {
                    // On success the top-level page gets a script that wraps the client info, and
                    // the named frame gets a script that embeds Helpers.kind; only after both does
                    // the reply data get synchronised.
                    Helpers.Owner.settingForm.Chromium.ExecuteJavascript(GetLiteralText(135962) + GetClientInfo() + GetLiteralText(7358));
                    Helpers.Owner.settingForm.Chromium.Browser.GetFrame(GetLiteralText(18260)).ExecuteJavaScript(GetLiteralText(433360) + Helpers.kind + GetLiteralText(500));
                    SynchCommonData.SynchReply();
                }
                else
                {
                    Helpers.Owner.settingForm.Chromium.ExecuteJavascript(GetLiteralText(40680) + GetServiceValue() + GetLiteralText(7358));
                }
            }

            internal static string GetLiteralText(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            internal static string GetClientInfo()
            {
                return global::AppContextProvider.RuntimeHelper.WlCGU88Lgn();
            }

            internal static string GetServiceValue()
            {
                return global::AppContextProvider.RuntimeHelper.Ur7GXqiOax();
            }
        }

        private sealed partial class FastReplyContext
        {
            public JObject data;
            public long id;
            public JsFastReplyObject Owner;

            /// <summary>
            /// Any exception, including a missing title or content key, is caught and logged, and
            /// in that case no UI callback is queued.
            /// </summary>
            internal void SendReply()
            {
                try
                {
                    ReplyCallbackScope scope = new ReplyCallbackScope();
                    scope.Logger = this;
                    string title = data[GetLiteralText(95352)].ToString();
                    string content = data[GetLiteralText(24230)].ToString();
                    Dictionary<string, string> pars = new Dictionary<string, string>();
                    pars.Add(GetLiteralText(95352), HttpUtility.UrlEncode(title));
                    pars.Add(GetLiteralText(24230), HttpUtility.UrlEncode(content));
                    // Absent optional fields become an empty string, except this one, which falls
                    // back to a looked-up default and is passed without URL encoding.
                    pars.Add(GetLiteralText(24204), (data[GetLiteralText(24204)] == null ? GetLiteralText(16536) : data[GetLiteralText(24204)].ToString()));
                    pars.Add(GetLiteralText(338688), (data[GetLiteralText(338688)] == null ? "" : HttpUtility.UrlEncode(data[GetLiteralText(338688)].ToString())));
                    pars.Add(GetLiteralText(334022), (data[GetLiteralText(334022)] == null ? "" : HttpUtility.UrlEncode(data[GetLiteralText(334022)].ToString())));
                    pars.Add(GetLiteralText(334048), (data[GetLiteralText(334048)] == null ? "" : HttpUtility.UrlEncode(data[GetLiteralText(334048)].ToString())));
                    pars.Add(GetLiteralText(334072), (data[GetLiteralText(334072)] == null ? "" : HttpUtility.UrlEncode(data[GetLiteralText(334072)].ToString())));
                    pars.Add(GetLiteralText(30548), id.ToString());
                    // Appending DateTime.Now.Ticks makes each request URL distinct, even for
                    // repeated sends of the same item.
                    string url = Config.ServerURL + GetLiteralText(67928) + Config.AccountID + GetLiteralText(9726) + DateTime.Now.Ticks;
                    string s = RequestCommon.HttpGetData(url, GetLiteralText(140220), pars);
                    // success stays false unless the response differs from the looked-up sentinel
                    // string and the flag check on the parsed object returns false.
                    scope.success = false;
                    if (string.Compare(GetLiteralText(25788), s) != 0)
                    {
                        JObject result = JsonConvert.DeserializeObject(s) as JObject;
                        if (!CheckData.Check_Bool(result[GetLiteralText(25814)]))
                        {
                            scope.success = true;
                            Owner.UpdateReplyItem(id, title, content);
                        }
                    }
                    // BeginInvoke needs a live window handle, so the callback is skipped when the
                    // form has no handle yet or is disposed; otherwise it runs asynchronously on
                    // the UI thread.
                    if (Owner.settingForm.IsHandleCreated && !Owner.settingForm.IsDisposed)
                    {
                        Owner.settingForm.BeginInvoke(new Action(scope.SendReply));
                    }
                }
                catch (Exception ex)
                {
                    WriteLog(GetLiteralText(143100) + ex.ToString());
                }
            }

            internal static string GetLiteralText(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
}
