/*
 * Part of the main form that links an embedded Chromium page to local session data by running
 * named JavaScript functions in the main frame with JSON payloads. The handler in loadmessage
 * reads the selected session, its display messages and tracks, and older messages. It sends them
 * to the page, then clears the session's unread count and refreshes the unread tip.
 * ReadWorkorderItem loads work orders and queues its script call onto the UI thread, and
 * refreshgroup tells the page which visitors changed. The methods share state through AppGlobal's
 * current selection and tick fields.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.WebBrowser.Event;
using Net.HtmlUI;

using WCClient.Code.Common;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Data;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using System.Net.Sockets;
using System.Security.AccessControl;
using Newtonsoft.Json.Converters;
using ICSharpCode.SharpZipLib.Core;
using System.Xml;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        public void loadsession()
        {
            // The callback sends an empty JSON object to OnGetDefaultSession with a second
            // argument of 1; any exception is logged instead of being passed back to the browser.
            browser.Subscribe("cefLoad", null, (WebBrowserEventHandler<UrlRequestCompletedEventArgs>)((o, arg) =>
            {
                try
                {
                    JObject data = new JObject();

                    browser.GetFrame(FrameName.MAIN).ExecuteJavaScript("OnGetDefaultSession(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + ",1)");
                }
                catch (Exception ex) { WCClient.Code.Common.LogHelper.Log("JS调用出错" + ex.ToString()); }
            }));
        }

        public void loadmessage()
        {
            browser.Subscribe("loadmessage", null, (WebBrowserEventHandler<UrlRequestCompletedEventArgs>)((o, arg) =>
            {
                try
                {
                    JObject data = new JObject();
                    // The session is looked up by AppGlobal.CurrentSelected; when none is found,
                    // the page is only told to run RemoveMessages(20000) and nothing else is
                    // loaded or cleared.
                    SessionItem currentsession = SessionManager.Instance().getSingleSessionByID(AppGlobal.CurrentSelected);
                    if (currentsession == null)
                    {
                        browser.GetFrame(FrameName.MAIN).ExecuteJavaScript("RemoveMessages(20000)");
                        return;
                    }

                    data.Add("len", currentsession == null ? null : JToken.FromObject(currentsession));

                    // The lookup key combines session id, visitor id and the current tick value,
                    // and the ticks are passed by ref so the call may move
                    // AppGlobal.CurrentSelectedMsgTicks forward for the next load.
                    List<MessageItem> list = MessageCacheManager.GetDisplayMessages("session+" + currentsession.sessionid + "+" + currentsession.visitorid + "+" + AppGlobal.CurrentSelectedMsgTicks, ref AppGlobal.CurrentSelectedMsgTicks, "createtime");

                    // A null list leaves the "messages" key out of the payload entirely, rather
                    // than sending null.
                    bool GetMessage = list != null;
                    if (GetMessage)
                    {
                        data.Add("messages", JToken.FromObject(list));
                    }

                    List<TrackItem> tracks = TrackCacheManager.GetDisplayTracks("session+" + currentsession.sessionid + "+" + currentsession.visitorid + "+" + AppGlobal.CurrentSelectedTrackTicks, ref AppGlobal.CurrentSelectedTrackTicks, "createtime");

                    bool GetMessageTrack = tracks != null;
                    if (GetMessageTrack)
                    {
                        data.Add("sessiontrack", JToken.FromObject(tracks));
                    }

                    List<MessageItem> moremessages = MessageCacheManager.GetMoreMesages(currentsession.visitorid);
                    data.Add("moremessages", moremessages == null ? null : JToken.FromObject(moremessages));
                    // For example, if the last older message was created at tick 500, lastticks is
                    // "500"; with no older messages it falls back to the session start time's
                    // ticks.
                    data.Add("lastticks", (moremessages != null && moremessages.Count > 0)
                        ? moremessages[moremessages.Count - 1].createtime.Ticks.ToString()
                        : currentsession.sessionstarttime.Ticks.ToString());

                    // The unread count is zeroed before UpdateUnreadTip runs, so the tip already
                    // reflects this session as read.
                    SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, Object>()
                    {
                        {"unreadcount",0}
                    }, "sessionid=" + currentsession.sessionid + "");

                    browser.GetFrame(FrameName.MAIN).ExecuteJavaScript("OnLoadSessionMessages(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, Consts.DateTimeConverter) + ",1)");
                    UpdateUnreadTip();
                }
                catch (Exception ex) { WCClient.Code.Common.LogHelper.Log("JS调用出错" + ex.ToString()); }
            }));
        }

        private void ReadWorkorderItem()
        {
            List<WorkOrderItem> list = new WorkOrderData().GetWorkOrderListByVisitorID(VisitorID, 50);
            // The list is fetched on the calling thread; BeginInvoke queues the script call on the
            // form's UI thread without waiting for it.
            this.BeginInvoke(new Action(() => {
                browser.GetFrame(FrameName.MAIN).ExecuteJavaScript("LoadWorkorderData(" + JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.None, Consts.DateTimeConverter) + ",1)");
            }));
        }


        private void refreshgroup(List<string> vids)
        {
            browser.GetFrame(FrameName.MAIN).ExecuteJavaScript("OnSessionVisitorUpdate(" + JsonConvert.SerializeObject(vids,Newtonsoft.Json.Formatting.None) + ")");

            // IndexOf is an exact string match, so with selection "v1" and vids ["v1","v2"] it
            // returns 0 and both the message and work order panes are cleared.
            if (!string.IsNullOrEmpty(AppGlobal.CurrentSelected)
                && vids.IndexOf(AppGlobal.CurrentSelected) > -1)
            {
                browser.GetFrame(FrameName.MAIN).ExecuteJavaScript("RemoveMessages(200)");

                browser.GetFrame(FrameName.MAIN).ExecuteJavaScript("LoadWorkorderData([],1,1)");
            }
        }
    }
}
