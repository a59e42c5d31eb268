/*
 * Lets JavaScript in the main form's browser call into C#. Each registered function name is bound
 * to a handler that reads its first argument as a JSON object and stops quietly if there is none
 * or it parses to null. Some handlers call a frmMain method directly on the calling thread. Others
 * fill a state or worker object that points back to this instance and run its method on the thread
 * pool. Every handler catches its own exceptions and logs them with a tag, so no error goes back
 * to the script.
 */
using System;
using System.Web;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Windows.Forms;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainRightObject : JSObject
    {
        /// <summary>
        /// Set once in the constructor. It receives the visitor and blacklist calls and runs the
        /// alert script in the right-hand browser.
        /// </summary>
        private frmMain mainForm;

        /// <summary>
        /// The mapping from JavaScript name to handler lives only here, and the names differ. For
        /// example, "getCustomerSessions" runs HandleEditVisitorBlack and "getServerInfo" runs
        /// ProcessJsonMessage.
        /// </summary>
        internal JsMainRightObject(frmMain frm)
        {
            this.mainForm = frm;
            this.AddFunction("getGroupedSessions").Execute += CefGetTimeSession;
            this.AddFunction("showFormVisitorInviteOperator").Execute += CefShowFormVisitorInviteOperator;
            this.AddFunction("AppointmentactiveVisitor").Execute += CefActiveVisitor;
            this.AddFunction("AppointmentlookoverVisitor").Execute += CefLookoverVisitor;
            this.AddFunction("AppointmentgetAppointmentInfo").Execute += CefGetAppointmentInfo;
            this.AddFunction("AppointmentsendAppointment").Execute += HandleAppointmentInvite;
            this.AddFunction("AppointmentchatVisitor").Execute += HandleSessionDataRequest;
            this.AddFunction("handleEvaluation").Execute += HandleEvaluationData;
            this.AddFunction("editBlackList").Execute += HandleFormStringUpdate;
            this.AddFunction("getVisitorInfoById").Execute += HandleFormValueUpdate;
            this.AddFunction("getCustomerSessions").Execute += HandleEditVisitorBlack;
            this.AddFunction("getServerInfo").Execute += ProcessJsonMessage;
        }

        private void ProcessJsonMessage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            // The try is the if's only statement, so a call with no arguments does nothing and
            // returns.
            if (e.Arguments != null && e.Arguments.Length > 0)
                try
                {
                    DataRequestState state = new DataRequestState();
                    state.OwnerObject = this;
                    // Text that is not a JSON object makes DeserializeObject throw, which is
                    // caught below. A literal null argument deserializes to null and returns at
                    // the next check.
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null)
                    {
                        return;
                    }
                    // BeginInvoke runs SyncSessionGroups on a thread-pool thread and returns at
                    // once. EndInvoke is never called, so exceptions thrown there never reach this
                    // catch.
                    new Action(state.SyncSessionGroups).BeginInvoke(null, null);
                }
                catch (Exception ex)
                {
                    LogHelper.LogText("getVisitorInfoById:" + ex.ToString());
                    // This catch alone also runs an alert in the right browser with localized
                    // text, passing 3000 as the third argument.
                    mainForm.BrowserRight.ExecuteJavascript("alertAlone('ca2859c7d46e180e24e01f8ba415f673','" + Localization.client_server_disabled + "',3000)");
                }
        }

        /// <summary>
        /// Bound to "getVisitorInfoById". It runs VisitorLook synchronously on the callback thread
        /// with the visitorid value, which is null if the key is absent.
        /// </summary>
        private void HandleFormValueUpdate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
                try
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    mainForm.VisitorLook((string)data["visitorid"]);
                }
                catch (Exception ex)
                {
                    LogHelper.LogText("getVisitorInfoById:" + ex.ToString());
                }

        }

        private void HandleEditVisitorBlack(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
                try
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    string visitorId = (string)data["visitorid"];
                    // A missing key yields a null token, and Convert.ToInt32(null) returns 0. A
                    // string token such as "5" converts to 5.
                    int evaluateId = Convert.ToInt32(data[MainName.PROP_EVALUATIONID]);
                    mainForm.EditVisitorBlack(visitorId, evaluateId);
                }
                catch (Exception ex)
                {
                    LogHelper.LogText("getCustomerSessions:" + ex.ToString());
                }
        }

        /// <summary>
        /// Bound to "editBlackList". It passes only the visitorid to GetEditVisitorBlack.
        /// </summary>
        private void HandleFormStringUpdate(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
                try
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    mainForm.GetEditVisitorBlack((string)data["visitorid"]);
                }
                catch (Exception ex)
                {
                    LogHelper.LogText("editBlackList:" + ex.ToString());
                }
        }

        private void HandleEvaluationData(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
                try
                {
                    // Every field is set before the worker starts, so SubmitEvaluation sees fully
                    // filled values. An early return drops the worker unused.
                    EvaluateWorker worker = new EvaluateWorker();
                    worker.Owner = this;
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    worker.visitorid = (string)data["visitorid"];
                    // Convert.ToInt64 takes the session id whether the page sends it as a number
                    // or as a string.
                    worker.sessionid = Convert.ToInt64(data["sessionid"]);
                    // As with the session id, a missing key gives 0 and a numeric string is
                    // accepted.
                    worker.evaluateid = Convert.ToInt32(data["evaluationid"]);
                    // UrlEncode turns "a b&c" into "a+b%26c", and a missing remark stays null.
                    worker.evaluateremark = HttpUtility.UrlEncode((string)data["evaluateremark"]);
                    worker.evaluate = HttpUtility.UrlEncode((string)data["evaluation"]);

                    new Action(worker.SubmitEvaluation).BeginInvoke(null, null);
                }
                catch (Exception ex)
                {
                    LogHelper.LogText("handleEvaluation:" + ex.ToString());
                }
        }

        /// <summary>
        /// Reads the visitor's cached session, pre-fills a modal invite form and submits on a
        /// background thread only when the user confirms.
        /// </summary>
        private void HandleAppointmentInvite(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
                try
                {
                    AppointmentInviteContext context = new AppointmentInviteContext();
                    context.Owner = this;
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    string visitorId = (string)data["visitorid"];
                    // Read as a string here, unlike the evaluation handler, which converts
                    // sessionid to Int64.
                    string sessionId = (string)data[MainName.PARAMS_SESSIONID];
                    if (string.IsNullOrEmpty(visitorId) || string.IsNullOrEmpty(sessionId))
                    {
                        return;
                    }
                    // Visitor "42" gives the key "VISITOR_42_CACHE". With no cached item, no
                    // dialog is shown.
                    SessionItem sessionItem = SessionCacheManager.GetCacheModel<SessionItem>("VISITOR_" + visitorId + "_CACHE", "");
                    if (sessionItem == null)
                    {
                        return;
                    }
                    context.frm = new frmAppointmentInvite();
                    context.frm.SessionId = sessionId;
                    context.frm.VisitorId = sessionItem.visitorid;
                    context.frm.VisitorName = sessionItem.visitorname;
                    context.frm.Mobile = sessionItem.Mobile;
                    context.frm.Email = sessionItem.Email;
                    context.frm.Company = sessionItem.Company;
                    context.frm.Remark = sessionItem.Remark;
                    context.frm.Act = 1;
                    // The task lookup uses the key "TASK_<sessionId>_CACHE". Its result is
                    // assigned whether or not it is null.
                    context.frm.CloudTask = SessionCacheManager.GetCacheModel<DummyCloudTaskItem>("TASK_" + sessionId + "_CACHE", "");
                    // ShowDialog blocks this handler until the form closes. Any result other than
                    // OK discards what was entered.
                    if (context.frm.ShowDialog() == DialogResult.OK)
                    {
                        AppointmentInviteData inviteData = new AppointmentInviteData();
                        inviteData.Context = context;
                        // The cast throws if GetSubData returns something other than a JObject,
                        // and that lands in the catch below with nothing submitted.
                        inviteData.frmdata = (JObject)inviteData.Context.frm.GetSubData();
                        new Action(inviteData.SubmitInvite).BeginInvoke(null, null);
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.LogText("AppointmentsendAppointment:" + ex.ToString());
                }
        }

        /// <summary>
        /// Bound to "AppointmentchatVisitor". The cached session item is only checked to exist, and
        /// none of its fields are used.
        /// </summary>
        private void HandleSessionDataRequest(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            if (e.Arguments != null && e.Arguments.Length > 0)
                try
                {
                    SessionDataState state = new SessionDataState();
                    state.Owner = this;
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    string visitorId = (string)data["visitorid"];
                    state.id = (string)data[MainName.PARAMS_SESSIONID];
                    if (string.IsNullOrEmpty(visitorId) || string.IsNullOrEmpty(state.id))
                    {
                        return;
                    }
                    SessionItem sessionItem = SessionCacheManager.GetCacheModel<SessionItem>("VISITOR_" + visitorId + "_CACHE", "");
                    if (sessionItem == null)
                    {
                        return;
                    }
                    // The payload holds one property, the session id under
                    // MainName.PARAMS_SESSIONID, and it is built before SendSessionData starts so
                    // the background thread reads it complete.
                    state.jdata = new JObject();
                    state.jdata.Add(MainName.PARAMS_SESSIONID, state.id);
                    new Action(state.SendSessionData).BeginInvoke(null, null);
                }
                catch (Exception ex)
                {
                    LogHelper.LogText("AppointmentchatVisitor:" + ex.ToString());
                }
        }
    }
}
