/*
 * Sends a revised evaluation for the current chat session to the endsession endpoint on a
 * background task. When the reply is accepted, it writes the new evaluate id and remark into the
 * session cache, the history session table and the temporary table. It then tells the page's
 * message_list plugin to reload the history. The form's session field is read once on the caller's
 * thread, and that copy is used throughout.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Web;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Data.History;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 修改评价

        /// <summary>
        /// Returns at once when there is no session; otherwise the request, parsing and storage run
        /// off the UI thread, so the method returns before the server replies.
        /// </summary>
        public void UpdateHistoryEvaluate(int evaluateid, string evaluate, string remark)
        {
            SessionItem session = this.session;
            if (session == null)
            {
                return;
            }
            Task.Factory.StartNew(() =>
            {
                // 结束会话
                string url = Config.ServerURL + "api/endsession.php?accountid=" + Config.AccountID
                + "&t=" + DateTime.Now.Ticks;
                // Both text values are URL-encoded before being passed to HttpGetData, while the
                // session id and visitor id travel under the sessionid and tokey keys.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                dict.Add("sessionid", session.sessionid.ToString());
                dict.Add("tokey", session.visitorid);
                dict.Add("evaluateid", evaluateid.ToString());
                dict.Add("evaluate", HttpUtility.UrlEncode(evaluate));
                dict.Add("remark", HttpUtility.UrlEncode(remark));
                string result = RequestCommon.HttpGetData(url, "GET", dict);
                bool success = false;
                JObject jo = null;
                // A reply equal to the literal "OK" is not parsed and leaves success false, so
                // nothing is stored and the page is not refreshed.
                if (string.Compare("OK", result) != 0)
                {
                    jo = JsonConvert.DeserializeObject(result) as JObject;
                    if (!CheckData.Check_Bool(jo["success"]))
                    {
                        success = true;
                        //写内存
                        SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
                        {
                            {"evaluateid",evaluateid },
                            {"remark",remark }
                        }, (nameof(SessionItem) + session.sessionid) ?? "");
                        //写库
                        HSessionData hs = new HSessionData();
                        hs.UpdateColumns(new Dictionary<string, object>
                        {
                            { "sessionid", session.sessionid }
                        }, new Dictionary<string, object>
                        {
                            {"evaluateid",evaluateid },
                            {"evaluate",remark }
                        });
                        TmpData td = new TmpData();
                        td.UpdateColumns(session.sessionid, new Dictionary<string, object>
                        {
                            { "evaluateid", evaluateid },
                            {"evaluate",remark }
                        });
                    }
                }
                // BeginInvoke needs a live window handle, so a form that is closed, or not yet
                // shown, while the request ran gets no UI update.
                if (!IsHandleCreated || IsDisposed)
                {
                    return;
                }
                BeginInvoke(new Action(() =>
                {
                    if (success)
                    {
                        // Rereads the updated cache entry into the captured local, so the JSON
                        // sent to the page carries the new evaluateid and remark.
                        session = SessionCacheManager.GetCacheModel<SessionItem>((nameof(SessionItem) + session.sessionid) ?? "");
                        Chromium.Browser.GetFrame("main").
                            ExecuteJavaScript(string.Concat("core.triggerPlugin(\"message_list\",\"getMessageHistory\",", JsonConvert.SerializeObject(session, Formatting.None), ");"));
                    }
                }));
            });
        }

        #endregion
    }
}
