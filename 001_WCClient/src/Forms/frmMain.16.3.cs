/*
 * Fetches two kinds of status from the server with HTTP GET calls and hands the outcome back to
 * the UI thread. Each request method builds a query URL and session headers, parses the JSON reply
 * into a state object, then posts that object's callback through BeginInvoke on a form. In the
 * recent-session path, ceo may write a count into the session cache, and RefreshRecentSession
 * later reads that same cache entry back and pushes it as JSON into browser frames.
 */
using System;
using System.Collections.Generic;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
namespace WCClient.Forms{
    public partial class frmMain : Formium{
        /// <summary>
        /// Looks up a string by numeric id; every key, URL segment and script fragment taken from
        /// an id below comes through this call and is cast to string.
        /// </summary>
        private static string ResourceText(int id)
        {
            return (string)K5uv5kqxle0iP5BWdEd.BsAArRqRs4rtC39m48T.nYZoSQRIhsn(id);
        }
        private sealed partial class dp
        {
            internal void cel()
            {
                SilentsState state = new SilentsState();
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("MC-SessionID", frmMain.sessionids);
                // Appending the current tick count after "&_=" gives each request a different
                // query value.
                string text = Config.ServerURL + ResourceText(88672) + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                string json = RequestCommon.HttpGetData(text, "?action=GetMobileSilents", param);
                state.success = false;
                // A reply of exactly "[]" skips parsing, so success stays false.
                if (string.Compare("[]", json) != 0)
                {
                    JObject jObject = JsonConvert.DeserializeObject(json) as JObject;
                    // success becomes true only when Check_Bool returns false for the "Success"
                    // field.
                    if (!CheckData.Check_Bool(jObject["Success"]))
                    {
                        state.success = true;
                    }
                }
                // BeginInvoke throws if the control has no handle, so the callback is posted only
                // to a live, undisposed form.
                if (this.cek.IsHandleCreated && !this.cek.IsDisposed)
                {
                    this.cek.BeginInvoke(new Action(state.OnSilentsLoaded));
                }
            }
        }
        private sealed class SilentsState
        {
            public bool success;
            internal void OnSilentsLoaded()
            {
            }
        }
        private sealed partial class dr
        {
            internal void ceo()
            {
                RecentSessionState state = new RecentSessionState();
                // The state object keeps this dr so the UI-thread callback can reach session and
                // cen after this method returns.
                state.cer = this;
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add(ResourceText(8346), this.session.sessionid.ToString());
                param.Add("MC-SourceSessionID", this.session.visitorid.ToString());
                string text = Config.ServerURL + ResourceText(88672) + Config.AccountID + "&_=" + DateTime.Now.Ticks;
                string json = RequestCommon.HttpGetData(text, "?action=GetMobileSilentOperation", param);
                state.success = false;
                string value = string.Empty;
                if (string.Compare("[]", json) != 0)
                {
                    JObject jObject = JsonConvert.DeserializeObject(json) as JObject;
                    if (!CheckData.Check_Bool(jObject["Success"]))
                    {
                        state.success = true;
                        // The count is stored under a cache key made from the visitor id plus two
                        // resource strings; RefreshRecentSession rebuilds the same key to read it.
                        if (jObject[ResourceText(26972)] != null)
                        {
                            int total = CheckData.Check_Int(jObject[ResourceText(26972)]);
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> { { ResourceText(24466), total } }, ResourceText(8320) + this.cen.visitorid + ResourceText(584));
                        }
                    }
                    else
                    {
                        value = CheckData.Check_String(jObject[ResourceText(26936)]);
                        // l8GrM05Dha is called with the session id and this value only when the
                        // value differs from the resource string.
                        if (string.Compare(ResourceText(23302), value) != 0)
                        {
                            this.cen.ceq.l8GrM05Dha(this.session.sessionid, value);
                        }
                    }
                }
                if (this.cen.ceq.IsHandleCreated && !this.cen.ceq.IsDisposed)
                {
                    this.cen.ceq.BeginInvoke(new Action(state.RefreshRecentSession));
                }
            }
            internal void cep()
            {
                SynchCommonData.SetRecentChatEnd(this.session.visitorid);
            }
        }
        private sealed class du
        {
        }
        private sealed class RecentSessionState
        {
            public dr cer;
            public bool success;
            internal void RefreshRecentSession()
            {
                // Reloading from the cache makes the serialized session include any count just
                // written in ceo.
                this.cer.session = SessionCacheManager.GetCacheModel<SessionItem>(ResourceText(8320) + this.cer.cen.visitorid + ResourceText(584), "");
                this.cer.cen.ceq.Chromium.Browser.GetFrame(ResourceText(18934)).ExecuteJavaScript(ResourceText(382904) + JsonConvert.SerializeObject(this.cer.session, Formatting.None) + ResourceText(702));
                // The second frame is updated only when this visitor is the one currently
                // selected.
                if (string.Compare(this.cer.session.visitorid, CheckData.Check_String(WCClient.Code.AppGlobal.CurrentSelected)) == 0)
                {
                    this.cer.cen.ceq.Chromium.Browser.GetFrame(ResourceText(18978)).ExecuteJavaScript(ResourceText(25434) + JsonConvert.SerializeObject(this.cer.session, Formatting.None) + ResourceText(702));
                }
                // This runs whenever success is false, including after a "[]" reply or the else
                // branch in ceo.
                if (!this.success)
                {
                    this.cer.cen.ceq.ExecuteJavascript(ResourceText(20988) + Whjh3v28YBhaIcFs5g.ETIG5eBcmOIFPX4v4L.dP9DSyEZpc() + ResourceText(8204));
                }
            }
        }
        private sealed class dw
        {
        }
    }
}
