/*
 * Sends session-related requests to the server's WCProcess web service and passes each outcome to
 * the owning form's UI thread through BeginInvoke. UndoMessageWorker.FetchAndReport and
 * EvaluationSaver.SyncEvaluationData each build a parameter dictionary, issue an HTTP GET through
 * RequestCommon.HttpGetData, set a flag on a companion object from the reply, and queue that
 * object's method on the form. ScriptDispatcher and FrameScriptRunner hold that flag plus a
 * back-reference to their creator, which is how the queued method reaches the form. A successful
 * evaluation save also writes to the session cache, which the frame script later reads back.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;


namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private sealed partial class UndoMessageWorker
        {
            internal void FetchAndReport()
            {
                // The back-reference is what lets RunPageScript reach OwnerForm once it runs on
                // the UI thread.
                var dispatcher = new ScriptDispatcher();
                dispatcher.SourceWorker = this;
                var value = new Dictionary<string, string>();
                value.Add("sessionid", sessionid.ToString());
                value.Add("clientmsgid", clientmsgid.ToString());

                // The subject parameter carries the current tick count, so every request URL
                // differs from the previous one.
                var url = WCClient.Code.Config.ServerURL + "/WebService.asmx/WCProcess?"
                   + "tag=RCI_request_upload_quit_visiting_last_interval" + "&accountid=" + WCClient.Code.Config.AccountID + "&channelid=0&sitename=&from=&source=&subject=" + DateTime.Now.Ticks;
                var Readstring = WCClient.Code.RequestCommon.HttpGetData(url, "&", value);
                // The flag stays false when the reply is exactly "true"; otherwise it depends on
                // the parsed "success" field.
                dispatcher.success = false;
                if (String.Compare("true", Readstring) != 0)
                {
                    JObject josnobj = JsonConvert.DeserializeObject(Readstring) as JObject;
                    if (!CheckData.Check_Bool(josnobj["success"]))
                        dispatcher.success = true;
                }

                // BeginInvoke needs a created window handle, so when the form has none or is
                // disposed the result is silently dropped.
                if (OwnerForm.IsHandleCreated && !OwnerForm.IsDisposed)
                {
                    OwnerForm.BeginInvoke(new Action(dispatcher.RunPageScript));
                }
            }
        }

        /// <summary>
        /// Carries one request outcome from FetchAndReport to the UI thread.
        /// </summary>
        private sealed class ScriptDispatcher
        {
            public bool success;
            public UndoMessageWorker SourceWorker;

            internal void RunPageScript()
            {
                if (!success)
                {
                    // Runs the page's EventHandle function with a localized message only when the
                    // flag is false.
                    SourceWorker.OwnerForm.ExecuteJavascript("EventHandle('" + Localization.StringResources.LocalizedText51() + "')");
                }
            }
        }

        /// <summary>
        /// Inputs for one evaluation save, including the form whose UI thread receives the result.
        /// </summary>
        private sealed class EvaluateParams
        {
            public long sessionid;
            public int evaluateid;
            public string evaluate;
            public string remark;
            public frmMain OwnerForm;
        }

        /// <summary>
        /// Uploads an evaluation, then mirrors it into local stores before FrameScriptRunner
        /// refreshes the chat frame.
        /// </summary>
        private sealed class EvaluationSaver
        {
            public SessionItem session;
            public EvaluateParams Parameters;

            internal void SyncEvaluationData()
            {
                var runner = new FrameScriptRunner();
                runner.SourceSaver = this;
                var value = new Dictionary<string, string>();
                value.Add("sessionid", Parameters.sessionid.ToString());
                value.Add("visitorid", session.visitorid);
                value.Add("evaluateid", Parameters.evaluateid.ToString());
                // Free-text fields are URL-encoded before being handed to HttpGetData, while the
                // numeric ids go in as plain strings.
                value.Add("evaluate", HttpUtility.UrlEncode(Parameters.evaluate));
                value.Add("remark", HttpUtility.UrlEncode(Parameters.remark));

                var url = WCClient.Code.Config.ServerURL + "/WebService.asmx/WCProcess?"
                   + "tag=RCI_request_upload_quit_visiting_last_interval" + "&accountid=" + WCClient.Code.Config.AccountID + "&channelid=0&sitename=&from=&source=&subject=" + DateTime.Now.Ticks;
                var Readstring = WCClient.Code.RequestCommon.HttpGetData(url, "utf-8", value);
                runner.success = false;
                if (String.Compare("true", Readstring) != 0)
                {
                    JObject josnobj = JsonConvert.DeserializeObject(Readstring) as JObject;
                    if (!CheckData.Check_Bool(josnobj["success"]))
                    {
                        runner.success = true;
                        // The cache key is "tmp" plus the session id, e.g. session 42 gives
                        // "tmp42", the same key ExecuteFrameScript reads back.
                        SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> { { "evaluateid", Parameters.evaluateid }, { "remark", Parameters.remark } }, "tmp" + Parameters.sessionid);
                        // The local tables name the remark column "evaluateremark", whereas the
                        // cache model uses "remark".
                        new HistoryData().UpdateColumns(Parameters.sessionid, new Dictionary<string, object> { { "evaluateid", Parameters.evaluateid }, { "evaluateremark", Parameters.remark } });
                        new TmpData().UpdateColumns(Parameters.sessionid, new Dictionary<string, object> { { "evaluateid", Parameters.evaluateid }, { "evaluateremark", Parameters.remark } });
                    }
                }

                if (Parameters.OwnerForm.IsHandleCreated && !Parameters.OwnerForm.IsDisposed)
                {
                    Parameters.OwnerForm.BeginInvoke(new Action(runner.ExecuteFrameScript));
                }
            }
        }

        private sealed class FrameScriptRunner
        {
            public bool success;
            public EvaluationSaver SourceSaver;

            /// <summary>
            /// Skips all work when the save flag is false, leaving the chat frame unchanged.
            /// </summary>
            internal void ExecuteFrameScript()
            {
                if (!success)
                    return;
                // Reloads the session from the cache so the page receives the evaluation values
                // written in SyncEvaluationData.
                SourceSaver.session = SessionCacheManager.GetCacheModel<SessionItem>("tmp" + SourceSaver.Parameters.sessionid, "");
                // JavaScriptStringEncode escapes the JSON so its quotes cannot end the
                // single-quoted argument passed to UpdateSession in the "chat" frame.
                SourceSaver.Parameters.OwnerForm.Chromium.Browser.GetFrame("chat").ExecuteJavaScript("UpdateSession('" + HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(SourceSaver.session, Formatting.None)) + "');");
            }
        }

        private sealed partial class BlockCheckContext
        {
            public SessionItem session;
            public ScriptRunner Runner;
        }
    }
}
