/*
 * Queries and saves chat sessions on the server and passes the results back to the main form.
 * SessionRequest and SessionSaver each build a GET request from Config.ServerURL, the account id
 * and the current tick count. Each parses the JSON reply and stores the outcome in a small holder
 * object. That holder's callback is queued with BeginInvoke only while the form still has a live
 * handle. SessionSaver shares its VisitorContext with a ChromiumAccessors instance, which reads
 * the updated SessionItem back from SessionCacheManager and pushes it into the embedded browser as
 * script.
 */
using System;
using System.Collections.Generic;
using Net.HtmlUI;
using System.Windows.Forms;
using Net.HtmlUI.Renders;
using ChromeUI;
using ChromeUI.UserControl;
using System.Web;
using System.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using JaltaZo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Runtime;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private sealed partial class ControlUtils
        {
            /// <summary>
            /// Both arguments are cast to string, so any other type throws InvalidCastException.
            /// The result follows string.Compare: zero means equal, and null sorts before any
            /// non-null string.
            /// </summary>
            internal static int CompareStrings(object first, object second)
            {
                return string.Compare((string)first, (string)second);
            }

            internal static object DeserializeJson(object json)
            {
                return JsonConvert.DeserializeObject((string)json);
            }

            internal static object GetJsonValue(object json, object key)
            {
                // Throws InvalidCastException unless json is a JObject; a missing key yields null
                // rather than an exception.
                return ((JObject)json)[(string)key];
            }

            internal static bool CheckBool(object value)
            {
                return CheckData.Check_Bool(value);
            }

            internal static bool IsHandleCreated(object control)
            {
                return ((System.Windows.Forms.Control)control).IsHandleCreated;
            }

            internal static bool IsDisposed(object control)
            {
                return ((System.Windows.Forms.Control)control).IsDisposed;
            }

            internal static object BeginInvokeOn(object control, object method)
            {
                // The returned object is BeginInvoke's IAsyncResult, and the delegate runs later
                // on the thread that owns the control's handle.
                return ((System.Windows.Forms.Control)control).BeginInvoke((Delegate)method);
            }
        }

        private sealed class DataCheckState
        {
            public bool success;
            public JObject jData;

            internal void ProcessData()
            {
                if (success)
                {
                    JObject data = jData[LookupString(25868)] as JObject;
                    if (data.Count > 0)
                    {
                    }
                }
            }

            /// <summary>
            /// Resolves text by integer id through StringTable.ResourceLookup; each nested class
            /// repeats this helper so it can call it unqualified.
            /// </summary>
            internal static string LookupString(int id)
            {
                return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class SessionRequest
        {
            public string sessionids;
            public frmMain OwnerForm;

            internal void SendSessionRequest()
            {
                // result is the object posted to the form, so its flag must be settled before the
                // BeginInvoke below.
                ResultHolder result = new ResultHolder();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add(LookupString(411180), sessionids);
                // Appending DateTime.Now.Ticks makes the URL differ between calls; for example,
                // two requests one millisecond apart differ by 10,000 ticks.
                string url = string.Concat(new object[] { Config.ServerURL, LookupString(90868), Config.AccountID, LookupString(9726), DateTime.Now.Ticks });
                string response = RequestCommon.HttpGetData(url, LookupString(411244), parameters);
                result.success = false;
                // A response equal to the looked-up sentinel makes Compare return 0, so parsing is
                // skipped and success stays false.
                if (string.Compare(LookupString(25788), response) != 0)
                {
                    JObject json = JsonConvert.DeserializeObject(response) as JObject;
                    // The check is inverted: success is set only when the looked-up field reads as
                    // false.
                    if (!CheckData.Check_Bool(json[LookupString(25814)]))
                    {
                        result.success = true;
                    }
                }
                // BeginInvoke on a form with no handle, or on a disposed form, would throw, so in
                // that case the completion is dropped.
                if (!OwnerForm.IsHandleCreated || OwnerForm.IsDisposed)
                {
                    return;
                }
                OwnerForm.BeginInvoke(new Action(result.HandleCompletion));
            }

            internal static string LookupString(int id)
            {
                return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class ResultHolder
        {
            public bool success;

            internal void HandleCompletion()
            {
            }
        }

        private sealed class SessionSaver
        {
            public SessionItem session;
            public VisitorContext Visitor;

            internal void SaveSession()
            {
                // notifier holds a back-reference to this saver so NotifyResult can later reach
                // the session and visitor.
                ChromiumAccessors notifier = new ChromiumAccessors();
                notifier.Saver = this;
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add(LookupString(7618), session.sessionid.ToString());
                string url = string.Concat(new object[] { Config.ServerURL, LookupString(90868), Config.AccountID, LookupString(9726), DateTime.Now.Ticks });
                string response = RequestCommon.HttpGetData(url, LookupString(411284), parameters);
                notifier.success = false;
                string message = string.Empty;
                if (string.Compare(LookupString(25788), response) != 0)
                {
                    JObject json = JsonConvert.DeserializeObject(response) as JObject;
                    // A true flag is the error path, where the server message is cached against
                    // the session id unless it equals the looked-up string.
                    if (CheckData.Check_Bool(json[LookupString(25814)]))
                    {
                        message = CheckData.Check_String(json[LookupString(25832)]);
                        if (string.Compare(LookupString(22636), message) != 0)
                        {
                            Visitor.HostForm.CacheSessionItem(session.sessionid, message);
                        }
                    }
                    else
                    {
                        // Otherwise the save counts as successful. A count in the reply, if
                        // present, is written into the cached SessionItem keyed by prefix +
                        // visitorid + suffix.
                        notifier.success = true;
                        if (json[LookupString(25868)] != null)
                        {
                            int count = CheckData.Check_Int(json[LookupString(25868)]);
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> { { LookupString(10974), count } }, string.Concat(LookupString(7592), Visitor.visitorid, LookupString(382)));
                        }
                    }
                }
                if (!Visitor.HostForm.IsHandleCreated || Visitor.HostForm.IsDisposed)
                {
                    return;
                }
                Visitor.HostForm.BeginInvoke(new Action(notifier.NotifyResult));
            }

            internal static string LookupString(int id)
            {
                return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class VisitorContext
        {
            public string visitorid;
            public frmMain HostForm;
        }

        private sealed partial class ChromiumAccessors
        {
            public bool success;
            public SessionSaver Saver;

            internal void NotifyResult()
            {
                // Rereads the session under the same visitor key that SaveSession updates, so the
                // new count is picked up. On the error path it gets whatever the cache already
                // held.
                Saver.session = SessionCacheManager.GetCacheModel<SessionItem>((string)ConcatParts(LookupString(7592), Saver.Visitor.visitorid, LookupString(382)), "");
                // The session is serialized without indentation and wrapped between two looked-up
                // fragments. The resulting script goes to ExecuteFrameScript for the frame chosen
                // by a looked-up string.
                ExecuteFrameScript(GetFrame30(GetBrowser(GetChromium(Saver.Visitor.HostForm)), LookupString(18300)), ConcatParts(LookupString(410822), SerializeJson(Saver.session, Formatting.None), LookupString(500)));
                // A failed save also runs a second script built around ResolveHostInstance().
                if (!success)
                {
                    RunJavascript(Saver.Visitor.HostForm, ConcatParts(LookupString(20198), ResolveHostInstance(), LookupString(7358)));
                }
            }

            internal static string LookupString(int id)
            {
                return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            /// <summary>
            /// A non-string part throws InvalidCastException; a null part is concatenated as empty.
            /// </summary>
            internal static object ConcatParts(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }
        }
    }
}
