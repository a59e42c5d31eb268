/*
 * Checks on a background thread whether the server accepted a sent chat message, then applies the
 * outcome on the UI thread. On success the cached message row for that clientmsgid gets state 0;
 * otherwise the chat frame's updateMsgState script is called with state 2. Exceptions are logged
 * and not rethrown.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Chromium;
using Chromium.WebBrowser;

namespace WCClient.Forms
{
    public partial class frmMain
    {
        private void CheckMessageState(SessionItem session, string visitorid, string clientmsgid)
        {
            JObject data = null;
            new System.Threading.Thread(() =>
            {
                try
                {
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("sessionid", session.sessionid.ToString());
                    dic.Add("visitorid", visitorid);
                    dic.Add("clientmsgid", clientmsgid);
                    dic.Add("accessway", session.accessway.ToString());
                    string url = WCClient.Code.Config.ServerURL + "jsp/webmanage.jsp?" + "method=" + WCClient.Code.Config.AccountID + "&time=" + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(url, "checkMsgState", dic);
                    bool success = false;
                    // An empty reply or the literal text "null" leaves success false, so the
                    // message is shown as failed.
                    if (!string.IsNullOrEmpty(result) && string.Compare("null", result) != 0)
                    {
                        JObject tag = JsonConvert.DeserializeObject(result) as JObject;
                        if (WCClient.Code.Common.CheckData.Check_Bool(tag["error"]) == false)
                        {
                            success = true;
                        }
                    }

                    // Once the form is closed there is no handle to marshal onto, so the result is
                    // dropped.
                    if (!this.IsHandleCreated || this.IsDisposed) return;
                    this.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            // Single quotes are doubled so the id can sit inside the quoted filter
                            // string; a null id becomes an empty string.
                            WCClient.Code.MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>() { { "state", 0 } }, "clientmsgid='" + (clientmsgid ?? string.Empty).Replace("'", "''") + "'");
                            return;
                        }
                        // The JObject is built on the UI thread and serialized inline into the
                        // script call, e.g. updateMsgState({"clientmsgid":"…","state":2}).
                        data = new JObject();
                        data.Add("clientmsgid", clientmsgid);
                        data.Add("state", 2);
                        this.Chromium.Browser.GetFrame("chatframe").ExecuteJavaScript("updateMsgState(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                    }));
                }
                catch (Exception ex)
                {
                    WCClient.Code.Common.LogHelper.Log("frmMain.frm_overallNotify_HtmlMessage:" + ex.ToString());
                }
            }) { IsBackground = true }.Start();
        }
    }
}
