/*
 * Two form methods send a visitor-session action to the gateway server on a background thread,
 * then update local state and the UI. UpdateEvaluate sends the session's evaluation and remark.
 * When the reply reports Success, it writes them into the session cache and two local stores, then
 * moves to the UI thread to reload the session and reopen the evaluation window in a browser
 * frame. BlockVisitor asks the shared RPC service to block the visitor and copies the returned
 * block status into the cached sessions. It then shows or hides sigstatus by the outcome.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Data.History;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Returns -1 at once, before the request runs, so the caller never learns success from the
        /// return value.
        /// </summary>
        public long UpdateEvaluate(CgrMsg cgr)
        {
            new Thread(() =>
            {
                var success = false;
                string srv, rpc;
                var data = new Dictionary<string, string>();
                data.Add("uid", session.sessionid.ToString());
                data.Add("visitorid", session.visitorid);
                data.Add("evaluateid", cgr.evaluateid.ToString());
                // Evaluate and remark are URL-encoded only for the request; the cache and stores
                // below keep the raw remark.
                data.Add("evaluate", HttpUtility.UrlEncode(cgr.evaluate));
                data.Add("remark", HttpUtility.UrlEncode(cgr.remark));
                // The current Ticks is added as a changing query parameter on every request.
                srv = Config.ServerURL + Config.WCGateSvc + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                rpc = RequestCommon.HttpGetData(srv, "UpdateEvaluate", data);

                JObject jo = null;
                if (!string.IsNullOrEmpty(rpc))
                {
                    // A reply that is not valid JSON, or not a JSON object, leaves jo null and
                    // counts as failure.
                    try { jo = JsonConvert.DeserializeObject(rpc) as JObject; } catch (JsonException) { jo = null; }
                    if (jo != null && CheckData.Check_Bool(jo["Success"]))
                    {
                        success = true;
                        SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> { { "evaluateid", cgr.evaluateid }, { "remark", cgr.remark } }, "sessionid=" + session.sessionid);
                        new HSessionData().UpdateColumns(new Dictionary<string, object> { { "uid", session.sessionid } }, new Dictionary<string, object> { { "evaluateid", cgr.evaluateid }, { "evaluateremark", cgr.remark } });
                        new TmpData().UpdateColumns(session.sessionid, new Dictionary<string, object> { { "evaluateid", cgr.evaluateid }, { "evaluateremark", cgr.remark } });
                    }
                }

                // The UI callback is skipped when the form has no handle yet or is already
                // disposed, because BeginInvoke needs a live handle.
                if (this.IsHandleCreated && !this.IsDisposed)
                    this.BeginInvoke(new Action(delegate
                    {
                        if (success)
                        {
                            //刷新当前访客会话内容
                            this.session = SessionCacheManager.GetCacheModel<SessionItem>("sessionid=" + this.session.sessionid, "");
                            // The reloaded session is serialized inline as the second argument of
                            // the script call in the evaluateiframe frame.
                            this.Chromium.Browser.GetFrame("evaluateiframe").ExecuteJavaScript("app.showevaluatewindow(" + WindowAction.IFRAME_ACTION.EVALUATE_START + "," + JsonConvert.SerializeObject(this.session, Formatting.None) + ",'')");
                        }
                    }));
            }) { IsBackground = true }.Start();
            return -1;
        }
        public void BlockVisitor(VmoMsg vmo)
        {
            new Thread(() =>
            {
                bool success = false;
                string srv, rpc;
                var data = new Dictionary<string, string>();
                data.Add("uid", session.sessionid.ToString());
                data.Add("visitorid", session.visitorid);
                data.Add("visitorname", session.visitorname);
                // The action name travels as a parameter, while the call itself goes to the shared
                // Constants.RPC_SVC entry.
                data.Add("method", "BlockVisitor");
                srv = Config.ServerURL + Config.WCGateSvc + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                rpc = RequestCommon.HttpGetData(srv, Constants.RPC_SVC, data);

                JObject jo = null;
                Dictionary<string, object> UpdateList = null;
                if (!string.IsNullOrEmpty(rpc))
                {
                    try { jo = JsonConvert.DeserializeObject(rpc) as JObject; } catch (JsonException) { jo = null; }
                    if (jo != null && CheckData.Check_Bool(jo["Success"]))
                    {
                        success = true;
                        // A successful reply without Data still sets success but leaves the cache
                        // unchanged, and so does Data that deserializes to null.
                        if (jo["Data"] != null)
                        {
                            BlockStatusMsg bsm = JsonConvert.DeserializeObject<BlockStatusMsg>(jo["Data"].ToString());
                            if (bsm != null)
                            {
                                UpdateList = new Dictionary<string, object> { { "block", bsm.block }, { "expiretime", bsm.expiretime } };
                                // The filter uses vmo's visitorid, not the current session's, so
                                // every cached session with that visitor gets the new block and
                                // expiretime. Single quotes are doubled so an id such as o'k stays
                                // inside the string literal, and a null id becomes an empty
                                // string.
                                SessionCacheManager.UpdateCacheModel<SessionItem>(UpdateList, string.Format("visitorid='{0}'", (vmo.visitorid ?? "").Replace("'", "''")));
                            }
                        }
                    }
                }

                if (this.IsHandleCreated && !this.IsDisposed)
                    this.BeginInvoke(new Action(delegate
                    {
                        // sigstatus shows only on a Success reply; an empty reply, bad JSON or a
                        // failure flag hides it.
                        if (success)
                        {
                            sigstatus.Visible = true;
                        }
                        else
                        {
                            sigstatus.Visible = false;
                        }

                    }));
            }) { IsBackground = true }.Start();
        }

    }
}
