/*
 * Two helpers on the main form that run their work on background threads so the UI thread is not
 * blocked. UpdateMessageState records a message's delivery outcome in that message's JSON cache
 * entry. StartServer sends a GET to the account's status endpoint with the session id and visitor
 * id. It may pass a returned status to UpdateSessionStatus. Unless a local flag was set from the
 * response, it then reloads the visitor's cached session and hands it to the page script on the UI
 * thread.
 */
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Chromium.WebBrowser.Handler;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Configuration;
using WCClient.Code.DBModel;
using WCClient.Code.HTTPHelper;
using WCClient.Code.Models;
using WCClient.Code.SocketModels.System;
using System.Drawing.Imaging;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private static void UpdateMessageState(MessageItem msg, bool success)
        {
            // IsBackground is set, so this thread does not keep the process alive on exit.
            new Thread(delegate ()
            {
                Dictionary<string, object> ldAuthParams = new Dictionary<string, object>();

                // A success flag of true stores visitorstate 3, false stores 2.
                if (success)
                {
                    ldAuthParams.Add("visitorstate", 3);
                }
                else
                {
                    ldAuthParams.Add("visitorstate", 2);
                }

                // The cache entry is keyed by file name, for example msgid 42 gives
                // "_cache_42.json".
                MessageCacheManager.UpdateCacheModel<MessageItem>(ldAuthParams,
                    "_cache_" + msg.msgid + ".json");
            })
            { IsBackground = true }.Start();
        }

        public void StartServer(string visitorid, SessionItem session)
        {
            new Thread(delegate ()
            {
                try
                {
                    Dictionary<string, string> ldAuthParams = new Dictionary<string, string>();

                    ldAuthParams.Add("app", session.sessionid.ToString());

                    ldAuthParams.Add("orgi", session.visitorid);

                    // Appending the current tick count makes every request URL different.
                    string url = Config.ServerURL + "kefu/status/" + Config.AccountID + ".json?" + (DateTime.Now.Ticks);

                    string lres = RequestCommon.HttpGetData(url, "application/x-www-form-urlencoded", ldAuthParams);

                    bool success = false;

                    Newtonsoft.Json.Linq.JObject _json = null;

                    string status = string.Empty;

                    // When the reply is exactly "Invoke Error", nothing is parsed and the flag
                    // stays false, so the cached session is still pushed to the page.
                    if (string.Compare("Invoke Error", lres) != 0)
                    {
                        _json = JsonConvert.DeserializeObject(lres) as JObject;
                        // The flag is set only when the "success" field does not check as true;
                        // otherwise that field is read as the status string.
                        if (!CheckData.Check_Bool(_json["success"]))
                        {
                            success = true;
                        }
                        else
                        {
                            status = (string)CheckData.Check_String(_json["success"]);

                            // Every status other than "CLOSE" is passed on to UpdateSessionStatus.
                            if (string.Compare("CLOSE", status) != 0)
                            {
                                UpdateSessionStatus(session.sessionid, status);
                            }
                        }
                    }

                    // BeginInvoke needs a live window handle, so nothing is posted once the form
                    // is gone or not yet created.
                    if (this.IsHandleCreated && !this.IsDisposed)
                    {
                        this.BeginInvoke(new Action(() =>
                        {
                            if (!success)
                            {
                                // This replaces the captured session with the cached copy looked
                                // up by the visitorid argument.
                                session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid + ".json", "");

                                Chromium.Browser.GetFrame("main").ExecuteJavaScript("KeFu.Session.Receive(" + JsonConvert.SerializeObject(session, Formatting.None) + ");");
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // Any failure here, including a JSON parse error, is only logged, and nothing
                    // is sent to the page.
                    LogHelper.Log("StartServer:" + ex.ToString());
                }
            })
            { IsBackground = true }.Start();
        }
    }
}
