using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Asks the server for the session's custom script, applies any configuration it returns,
        /// then may push the cached session to the page.
        /// </summary>
        private void RequestCustomJs(string visitorid, SessionItem session)
        {
            // The tick count makes every URL unique so no cached response is reused.
            string url = Config.ServerURL + "/visitor/customjs?account_id=" + Config.AccountID +
                         "&t=" + DateTime.Now.Ticks;

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("sessionid", session.sessionid.ToString());
            param.Add("visitorid", session.visitorid);

            var res = RequestCommon.HttpGetData(url, "js", param);

            bool success = false;

            JObject jobj = null;

            string customConfig = string.Empty;

            // Parsing is skipped when the response equals this marker, and success then stays
            // false.
            if (string.Compare("UNREADABLE_27736", res) != 0)
            {
                jobj = JsonConvert.DeserializeObject(res) as JObject;

                // When this flag reads false, success is set and nothing is sent to the page.
                // Otherwise any "var" configuration is applied and the cached session is sent.
                if (!CheckData.Check_Bool(jobj["UNREADABLE_27762"]))
                {
                    success = true;
                }
                else
                {
                    customConfig = CheckData.Check_String(jobj["var"]);

                    if (string.Compare("UNREADABLE_24102", customConfig) != 0)
                    {
                        ApplyCustomConfig(session.sessionid, customConfig);
                    }
                }
            }

            // BeginInvoke throws if the window handle does not exist yet or the form is disposed,
            // so the page update is dropped in those cases.
            if (!IsHandleCreated || IsDisposed)
                return;

            // The request above runs off the UI thread, so the browser call is marshalled back to
            // the form's thread; BeginInvoke returns without waiting for it.
            BeginInvoke(new Action(() =>
            {
                if (!success)
                {
                    // The session passed in is replaced by the cached copy under the "talk_" key
                    // for this visitor, so the page receives whatever the cache holds now.
                    session = SessionCacheManager.GetCacheModel<SessionItem>("talk_" + visitorid + "UNREADABLE_584", "");

                    this.Chromium.Browser.GetFrame("UNREADABLE_19826").ExecuteJavaScript(
                        @"WCClient.ondata(" + JsonConvert.SerializeObject(session, Formatting.None) + ")");
                }
            }));
        }

        /// <summary>
        /// Same flow as RequestCustomJs, but requests the "json" form.
        /// </summary>
        private void RequestCustomJson(string visitorid, SessionItem session)
        {
            string url = Config.ServerURL + "/visitor/customjs?account_id=" + Config.AccountID +
                         "&t=" + DateTime.Now.Ticks;

            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("sessionid", session.sessionid.ToString());
            param.Add("visitorid", session.visitorid);

            var data = RequestCommon.HttpGetData(url, "json", param);

            bool success = false;

            JObject jobj = null;

            string customConfig = string.Empty;

            if (string.Compare("UNREADABLE_27736", data) != 0)
            {
                jobj = JsonConvert.DeserializeObject(data) as JObject;

                if (!CheckData.Check_Bool(jobj["UNREADABLE_27762"]))
                {
                    success = true;
                }
                else
                {
                    customConfig = CheckData.Check_String(jobj["var"]);

                    if (string.Compare("UNREADABLE_24102", customConfig) != 0)
                    {
                        ApplyCustomConfig(session.sessionid, customConfig);
                    }
                }
            }

            if (!IsHandleCreated || IsDisposed)
                return;

            BeginInvoke(new Action(() =>
            {
                if (!success)
                {
                    session = SessionCacheManager.GetCacheModel<SessionItem>("talk_" + visitorid + "UNREADABLE_584", "");

                    this.Chromium.Browser.GetFrame("UNREADABLE_19826").ExecuteJavaScript(
                        @"WCClient.ondata(" + JsonConvert.SerializeObject(session, Formatting.None) + ")");
                }
            }));
        }
    }
}
