/*
 * Fetches observer messages for a chat session from the server on a background task, then asks the
 * embedded page to open a window for the visitor. Both methods follow the same path. They send the
 * session id to data.ashx through RequestCommon.HttpGetData and cache any non-empty result with
 * CacheSessionItem. On the UI thread, they reload the visitor's SessionItem from
 * SessionCacheManager and pass it as JSON to the page's OpenWindow function in the message frame.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// The whole request runs off the UI thread, so the caller returns at once and the page
        /// update comes later through BeginInvoke.
        /// </summary>
        private void GetMessageForObserver(SessionItem session, string visitorid)
        {
            Task.Factory.StartNew(() =>
            {
                //设置执行参数
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("sessionid", session.sessionid.ToString());

                // The tick count differs on each call, so every request URL is distinct; the
                // session id travels in the parameter dictionary, not the query string.
                string url = Config.ServerURL + "data.ashx?" + "process=" + "getmessageforobserver" + "&accountid=" + Config.AccountID + "&tickscount=" + DateTime.Now.Ticks;

                string result = RequestCommon.HttpGetData(url, "getmessageforobserver", parameters);

                var success = false;

                JObject jo = null;

                string message = string.Empty;

                // An empty response skips parsing and leaves the flag false, so the page is still
                // told to open the window.
                if (string.Compare(string.Empty, result) != 0)
                {
                    jo = JsonConvert.DeserializeObject(result) as JObject;

                    if (CheckData.Check_Bool(jo["success"]) == true)
                    {
                        message = CheckData.Check_String(jo["result"]);

                        // Only a non-empty result string is cached, keyed by the session id.
                        if (string.Compare(string.Empty, message) != 0)
                        {
                            this.CacheSessionItem(session.sessionid, message);
                        }
                    }
                    else
                    {
                        // This flag is set only when the server's success field is not true; the
                        // UI callback then returns without touching the page.
                        success = true;
                    }
                }

                // BeginInvoke needs a window handle, so the task stops here if the form was never
                // shown or has already been disposed.
                if (this.IsHandleCreated == false || this.IsDisposed == true)
                {
                    return;
                }

                //回消息反馈到界面
                this.BeginInvoke(new Action(() =>
                {
                    if (success == true)
                    {
                        return;
                    }

                    // This replaces the captured session with the cached visitor entry, so the
                    // script gets this object rather than the argument; for visitorid 42 the key
                    // is VisitorID_42_Property.
                    session = SessionCacheManager.GetCacheModel<SessionItem>("VisitorID_" + visitorid + "_Property", "");

                    var frm = this.Chromium.Browser.GetFrame("frameMessage");

                    // The session is serialized on one line and embedded directly as the script
                    // argument, giving OpenWindow({...});
                    frm.ExecuteJavaScript("OpenWindow(" + JsonConvert.SerializeObject(session, Formatting.None) + ");");
                }));
            }, TaskCreationOptions.PreferFairness);
        }

        /// <summary>
        /// This follows the same flow as GetMessageForObserver; only the second argument to
        /// HttpGetData differs, while the URL's process value is the same.
        /// </summary>
        private void OpenWindow(SessionItem session, string visitorid)
        {
            Task.Factory.StartNew(() =>
            {
                //设置执行参数
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("sessionid", session.sessionid.ToString());

                string url = Config.ServerURL + "data.ashx?" + "process=" + "getmessageforobserver" + "&accountid=" + Config.AccountID + "&tickscount=" + DateTime.Now.Ticks;

                string result = RequestCommon.HttpGetData(url, "openwindow", parameters);

                var success = false;

                JObject jo = null;

                string message = string.Empty;

                if (string.Compare(string.Empty, result) != 0)
                {
                    jo = JsonConvert.DeserializeObject(result) as JObject;

                    if (CheckData.Check_Bool(jo["success"]) == true)
                    {
                        message = CheckData.Check_String(jo["result"]);

                        if (string.Compare(string.Empty, message) != 0)
                        {
                            this.CacheSessionItem(session.sessionid, message);
                        }
                    }
                    else
                    {
                        success = true;
                    }
                }

                // The same handle check guards the later BeginInvoke against a closed form.
                if (this.IsHandleCreated == false || this.IsDisposed == true)
                {
                    return;
                }

                this.BeginInvoke(new Action(() =>
                {
                    if (success == true)
                    {
                        return;
                    }

                    // The page receives the cached visitor entry, not the session passed in.
                    session = SessionCacheManager.GetCacheModel<SessionItem>("VisitorID_" + visitorid + "_Property", "");

                    this.Chromium.Browser.GetFrame("frameMessage").ExecuteJavaScript("OpenWindow(" + Newtonsoft.Json.JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ");");
                }));

            }, TaskCreationOptions.PreferFairness);
        }
    }
}
