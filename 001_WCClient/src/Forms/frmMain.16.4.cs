/*
 * Asks the chat server to end one or several sessions, then refreshes the UI on the form's thread.
 * Both end methods post an action name and parameters to the account's session API. A reply
 * without a truthy "error" field counts as success. EndSession also writes the server's unclosed
 * count into the cached SessionItem for the visitor. It then pushes the reloaded session into the
 * embedded browser frames.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium;
using Chromium.Event;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain: Formium
    {
        private void EndSessions(string sessionids)
        {
            bool success;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("sessionids", sessionids);
            // Appending the current tick count makes every request URL distinct.
            string weburl = Config.ServerURL + "/api/session/" + Config.AccountID + "?t=" + DateTime.Now.Ticks;
            string content = RequestCommon.HttpGetData(weburl, "endsessions", param);
            success = false;
            // An empty reply leaves success false, and so does a reply that is not parsed.
            if(string.Compare("", content) != 0)
            {
                JObject jobj = JsonConvert.DeserializeObject(content) as JObject;
                if(!CheckData.Check_Bool(jobj["error"]))
                {
                    success = true;
                }
            }
            // BeginInvoke needs a live window handle, so a closed or not-yet-shown form skips the
            // UI step and the result is dropped.
            if(!this.IsHandleCreated || this.IsDisposed) return;
            this.BeginInvoke(new Action(() =>
            {
                if(!success)
                {
                }
            }));
        }

        private void EndSession(string visitorid, SessionItem session)
        {
            bool success;
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("sessionid", session.sessionid.ToString());
            param.Add("visitorid", session.visitorid.ToString());
            string weburl = Config.ServerURL + "/api/session/" + Config.AccountID + "?t=" + DateTime.Now.Ticks;
            string content = RequestCommon.HttpGetData(weburl, "endsession", param);
            success = false;
            string message = string.Empty;
            if(string.Compare("", content) != 0)
            {
                JObject jobj = JsonConvert.DeserializeObject(content) as JObject;
                if(!CheckData.Check_Bool(jobj["error"]))
                {
                    success = true;
                    // The count is optional, so the cache is touched only when the server sends
                    // it; the filter updates every cached row for this visitor.
                    if(jobj["unclosedcount"] != null)
                    {
                        int unclosed = CheckData.Check_Int(jobj["unclosedcount"]);
                        SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "unclosed", unclosed } }, " visitorid=" + QuoteFilterValue(visitorid));
                    }
                }
                else
                {
                    // Any non-empty server message is shown inside the session, and since success
                    // stays false the generic failure tip also appears.
                    message = CheckData.Check_String(jobj["msg"]);
                    if(string.Compare("", message) != 0)
                    {
                        ShowSessionMessage(session.sessionid, message);
                    }
                }
            }
            if(!this.IsHandleCreated || this.IsDisposed) return;
            this.BeginInvoke(new Action(() =>
            {
                // Re-reading from the cache after the update lets the frames see the new unclosed
                // count rather than the caller's stale object.
                session = SessionCacheManager.GetCacheModel<SessionItem>(" visitorid=" + QuoteFilterValue(visitorid), "");
                this.Chromium.Browser.GetFrame("sessionframe").ExecuteJavaScript("UpdateSession(" + JsonConvert.SerializeObject(session, Formatting.None) + ")");
                // The chat frame is refreshed only when this visitor is the one currently
                // selected.
                if(string.Compare(session.visitorid, CheckData.Check_String(AppGlobal.CurrentSelected)) == 0)
                {
                    this.Chromium.Browser.GetFrame("chatframe").ExecuteJavaScript("UpdateChatSession(" + JsonConvert.SerializeObject(session, Formatting.None) + ")");
                }
                if(!success)
                {
                    this.ExecuteJavascript("ShowTip('" + LanguageText.RequestFailed() + "')");
                }
            }));
        }

        private static string QuoteFilterValue(string value)
        {
            // Doubles embedded quotes and wraps the value for use in a filter string, so ab'c
            // becomes 'ab''c' and null becomes ''.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        private static void SetRecentChatEnd(SessionItem session)
        {
            SynchCommonData.SetRecentChatEnd(session.visitorid);
        }
    }
}
