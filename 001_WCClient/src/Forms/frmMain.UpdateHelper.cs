/*
 * Asks the server to initialise a chat session, hands any returned message to SetQrCode, and then,
 * on the UI thread, may push the cached session as JSON into that session's browser frame.
 * Failures are only logged.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    partial class frmMain
    {
        void LoadSession(SessionItem session, string visitorid)
        {
            try
            {
                Dictionary<string, string> data = new Dictionary<string, string>();
                data.Add("sessionid", session.sessionid.ToString());
                data.Add("visitorid", session.visitorid);
                // The ticks value makes each request URL distinct.
                string url = WCClient.Code.Config.ServerURL + "/wchat/initsession?accountid=" + WCClient.Code.Config.AccountID + "&ticks=" + DateTime.Now.Ticks;
                string result = RequestCommon.HttpGetData(url, "member/login", data);
                bool success = false;
                JObject jo = null;
                string message = string.Empty;
                if (result != null)
                {
                    jo = JsonConvert.DeserializeObject(result) as JObject;
                    // Check_Bool and Check_String read the response fields, so a missing field is
                    // tolerated rather than dereferenced.
                    if (CheckData.Check_Bool(jo["success"]))
                    {
                        message = CheckData.Check_String(jo["message"]);
                        if (message != "")
                        {
                            SetQrCode(session.sessionid, message);
                        }
                    }
                    else
                    {
                        success = true;
                    }
                }
                // BeginInvoke needs a live window handle, so the UI step is skipped if the form
                // has no handle yet or has been disposed.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                this.BeginInvoke(new Action(() =>
                {
                    if (!success)
                    {
                        // The session is read again from the cache, filtered by the visitorid
                        // parameter.
                        session = SessionCacheManager.GetCacheModel<SessionItem>("visitorid = " + visitorid, "");
                        string message1 = JsonConvert.SerializeObject(session, Formatting.None);
                        // The JSON is passed as a literal argument to qrCodeInit in the frame
                        // named after the reloaded session's id.
                        Chromium.Browser.GetFrame("frame" + session.sessionid).ExecuteJavaScript("qrCodeInit(" + message1 + ")");
                    }
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("LoadSession Exception:" + ex.ToString());
            }
        }
    }
}
