/*
 * Pushes cached chat state into the embedded Chromium page. UpdateData runs on the UI thread,
 * builds a SynchPageData from the changed sessions, unread messages and operators, adds the
 * selected session's record, messages and tracks when the change lists name it, and passes it as
 * JSON to the page's synch function. It then raises unread and sensitive-word notices and
 * reminders. UpdateAllSessions sends the full session list to the "handleremote" frame and then
 * starts synchData. Both read the AppGlobal selection state, and UpdateData writes the message and
 * track tick values back into it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Reflection;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Net.HtmlUI;
using Chromium;
using Newtonsoft.Json;


namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        public void UpdateData(List<string> updates,
            Dictionary<string, UnreadMessage> unreads,
            List<string> modifysessions,
            List<long> modifytracks,
            List<long> modifymsgs,
            List<string> updateoperators,
            List<SensWordsTipItem> senswordstips,
            bool chatremind,
            bool msgremind,
            bool visitorremind,
            bool waitremind
            )
        {
            // Invoke runs the delegate synchronously on the form's UI thread, so a background
            // caller waits until the page update and notices are done.
            this.Invoke((MethodInvoker)delegate
            {
                try
                {
                    var selected = CheckData.Check_String(AppGlobal.CurrentSelected);
                    var data = new SynchPageData();
                    data.sessions = updates;
                    // An empty or null dictionary sends no unread list at all, rather than an
                    // empty one.
                    data.unreads = (unreads != null && unreads.Count > 0) ? unreads.Values.ToList() : null;
                    data.operators = updateoperators;
                    //current  ui 
                    if (!string.IsNullOrEmpty(selected))
                    {
                        // The cache key joins the selected visitor id and the selected session key
                        // with "$".
                        var currentSelectSession = SessionCacheManager.GetCacheModel<SessionItem>(AppGlobal.CurrentSelectedVisitorId + "$" + selected, "");
                        if (currentSelectSession != null && (modifysessions.Contains(selected) || modifymsgs.Contains(currentSelectSession.sessionid) || modifytracks.Contains(currentSelectSession.sessionid)))
                        {
                            // A change to only the messages or tracks leaves CurrentSession null,
                            // so the page receives just the new items.
                            data.CurrentSession = modifysessions.Contains(selected) ? currentSelectSession : null;
                            if (modifymsgs.Contains(currentSelectSession.sessionid))
                            {
                                // The previous tick value is part of the lookup key, and the out
                                // argument stores the returned ticks in AppGlobal, so the next
                                // lookup uses the updated value.
                                data.Messages = MessageCacheManager.GetDisplayMessages(AppGlobal.CurrentSelectedVisitorId + "$" + currentSelectSession.visitorid + "$" + AppGlobal.CurrentSelectedMsgTicks, out AppGlobal.CurrentSelectedMsgTicks, "all");
                            }
                            if (modifytracks.Contains(currentSelectSession.sessionid))
                            {
                                data.Tracks = TrackCacheManager.GetDisplayTracks(AppGlobal.CurrentSelectedVisitorId + "$" + currentSelectSession.visitorid + "$" + AppGlobal.CurrentSelectedTrackTicks, out AppGlobal.CurrentSelectedTrackTicks, "all");
                            }
                        }
                    }
                    // The script call is skipped when there is nothing to send.
                    if (!data.IsEmpty)
                    {
                        ExecuteJavascript("synch(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
                    }
                    if (unreads != null && unreads.Count > 0)
                    {
                        ShowUnreadNotice();
                    }
                    if (senswordstips != null && senswordstips.Count > 0)
                    {
                        // Only the last tip in the batch produces a notice.
                        var last = senswordstips.LastOrDefault();
                        if (last != null)
                        {
                            frmNotice.Instance.ShowNotice(last.msgid, last.visitorname + "：，  ： " + last.sensword);
                        }
                    }
                    // Reminders are refreshed on every call, whether or not data was sent to the
                    // page.
                    UpdateRemind(chatremind, msgremind, visitorremind, waitremind);
                }
                catch (Exception err)
                {
                    // The browser's frame names are logged with the error, and the exception stops
                    // here, so Invoke returns normally to the caller.
                    if (Chromium != null && Chromium.Browser != null)
                    {
                        LogHelper.Log("Frames : " + JsonConvert.SerializeObject(Chromium.Browser.GetFrameNames()));
                    }
                    LogHelper.Log("synchdata error : " + err.ToString());
                }
            });
        }

        public void UpdateAllSessions(bool start, List<string> allsessions)
        {
            this.Invoke((MethodInvoker)delegate
            {
                // The script goes to the frame named "handleremote" and calls
                // synch.app.synAllSessions with the serialized list.
                var js = @"window.parent.frames.""handleremote"".synch.app.synAllSessions(" + JsonConvert.SerializeObject(allsessions, Formatting.None) + ");";
                Chromium.Browser.GetFrame("handleremote").ExecuteJavaScript(js);
                // This runs only after the script call returns, and there is no catch here, so any
                // exception reaches the caller through Invoke.
                synchData.Start(true);
            });
        }
    }
}
