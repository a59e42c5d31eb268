/*
 * Sends a visitor evaluation or a block request for a chat session to the server on a pool thread,
 * then hands the result back to the form's UI thread. Each method builds form data, calls
 * RequestCommon.HttpGetData and parses the JSON reply. When Check_Bool on the reply's "error"
 * value is false, it updates the session cache, and evaluate also updates the history and
 * temporary stores. The UI step runs through BeginInvoke only while the form has a handle and is
 * not disposed.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Data.History;
using WCClient.Code.Models;
namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        void evaluate(SessionItem session, int evaluateid, string evaluate, string remark)
        {
            Action a = () =>
                {
                    bool success = false;
                    Dictionary<string, string> postData = new Dictionary<string, string>();
                    postData.Add("sessionid", session.sessionid.ToString());
                    postData.Add("visitorid", session.visitorid);
                    postData.Add("evaluateid", evaluateid.ToString());
                    // Only the values sent to the server are URL-encoded; the cache and store
                    // updates below keep the raw remark.
                    postData.Add("evaluate", HttpUtility.UrlEncode(evaluate));
                    postData.Add("remark", HttpUtility.UrlEncode(remark));
                    // Appending the current ticks as "_" gives each request a distinct URL.
                    string url = Config.ServerURL + "/client/evaluate?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                    string data = RequestCommon.HttpGetData(url, "callback", postData);
                    success = false;
                    JObject msg = null;
                    // An empty reply leaves success false, so the UI callback returns without
                    // calling the page script.
                    if (string.Compare("", data) != 0)
                    {
                        msg = JsonConvert.DeserializeObject(data) as JObject;
                        // If the reply is not a JSON object, msg is null and this indexer throws;
                        // the wrapper below logs that exception.
                        if (!msg["error"].Check_Bool())
                        {
                            success = true;
                            // Writes the same evaluateid and remark to the cache, keyed by the
                            // session id as text, and to both stores.
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "evaluateid", evaluateid }, { "remark", remark } }, "" + session.sessionid);
                            new HSessionData().UpdateColumns(new Dictionary<string, object>() { { "sessionid", session.sessionid } }, new Dictionary<string, object>() { { "evaluateid", evaluateid }, { "evaluateremark", remark } });
                            new TmpData().UpdateColumns(session.sessionid, new Dictionary<string, object>() { { "evaluateid", evaluateid }, { "evaluateremark", remark } });
                        }
                    }
                    // This check runs on the pool thread because BeginInvoke needs a live window
                    // handle.
                    if (this.IsHandleCreated && this.IsDisposed == false)
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            if (!success) return;
                            // Reloads the session from the cache so the script gets the updated
                            // evaluateid and remark, not the object passed in.
                            session = SessionCacheManager.GetCacheModel<SessionItem>("" + session.sessionid, "");
                            this.Chromium.Browser.GetFrame("main").ExecuteJavaScript("evaluateSuccess(" + JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ");");
                        }));
                    }
                };
            // Without a handle the method returns before queuing, so no request is sent.
            if (this.IsHandleCreated == false)
            {
                return;
            }
            // Queues the request on a pool thread, so this method returns before it is
            // sent.
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                // Catching here logs any failure with the method name instead of letting it escape
                // on a pool thread.
                try { a(); }
                catch (Exception ex) { LogHelper.Log("evaluate:" + ex.ToString()); }
            });
        }
        void blockStatus(string visitorid, SessionItem session)
        {
            Action a = () =>
            {
                bool success = false;
                Dictionary<string, string> postData = new Dictionary<string, string>();
                postData.Add("sessionid", session.sessionid.ToString());
                postData.Add("visitorid", session.visitorid);
                postData.Add("visitorname", session.visitorname);
                // Reuses the evaluate endpoint with type "block", and names its callback
                // "jsoncallback".
                postData.Add("type", "block");
                string url = Config.ServerURL + "/client/evaluate?accountid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                string data = RequestCommon.HttpGetData(url, "jsoncallback", postData);
                success = false;
                JObject msg = null;
                if (string.Compare("", data) != 0)
                {
                    msg = JsonConvert.DeserializeObject(data) as JObject;
                    if (!msg["error"].Check_Bool())
                    {
                        success = true;
                        // The blockstatus part is optional; success stays true even when it is
                        // absent.
                        if (msg["blockstatus"] != null)
                        {
                            BlockStatusMsg status = JsonConvert.DeserializeObject<BlockStatusMsg>(msg["blockstatus"].ToString());
                            if (status != null)
                            {
                                // Keyed by "visitor" plus the visitorid argument plus "_", not by
                                // session.visitorid.
                                SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "block", status.block }, { "blockexpiretime", status.expiretime } }, "visitor" + visitorid + "_");
                            }
                        }
                    }
                }
                if (this.IsHandleCreated && this.IsDisposed == false)
                {
                    // refreshBlockStatus is called with the outcome whether or not the request
                    // succeeded.
                    this.BeginInvoke(new Action(() => refreshBlockStatus(session, success)));
                }
            };
            if (this.IsHandleCreated == false)
            {
                return;
            }
            System.Threading.ThreadPool.QueueUserWorkItem(state =>
            {
                try { a(); }
                catch (Exception ex) { LogHelper.Log("blockStatus:" + ex.ToString()); }
            });
        }
    }
}
