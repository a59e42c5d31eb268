/*
 * Rebuilds the local session, message and track caches from the server after login, then hands
 * results to the embedded browser page. SyncLocalCache pages through each data kind in batches,
 * records the newest cached ticks in SynchData, may add placeholder sessions from the recent chat
 * list, and pushes all sessions to the UI thread. FetchRemoteData polls server state off the UI
 * thread and applies it through Invoke. The remaining methods serialize cached or panel data into
 * script calls for the page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Event;
using WCClient.Code;
using Newtonsoft.Json;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
		/// <summary>
		/// Runs three paged loops, then the SynchData tick update, then the optional placeholder
		/// step, then the UI push, all in that order. Any exception aborts the remaining steps and
		/// is only logged.
		/// </summary>
		private void SyncLocalCache()
        {
            try
            {
                // Page size for every fetch below; a page shorter than this ends its loop.
                int maxSynchCount = 1000;
                long synchTicks = 0;
                long logintime = Config.LoginTicks;
                // Login time doubles as every timestamp on the placeholder sessions built further
                // down.
                DateTime d = new DateTime(logintime);

                List<DummySessionItem> sessions = SynchCommonData.SynchSessions(synchTicks, logintime, maxSynchCount);
                while (sessions != null && sessions.Count > 0)
                {
                    foreach (DummySessionItem s in sessions)
                    {
                        SessionCacheManager.AddCacheModel<DummySessionItem>(s);
                    }
                    // A full page means more may remain, so the last item's Ticks becomes the
                    // cursor for the next request. If the final page holds exactly 1000 rows, one
                    // more fetch runs and the loop ends when it returns null or an empty list.
                    if (sessions.Count == maxSynchCount)
                    {
                        synchTicks = sessions[sessions.Count - 1].Ticks;
                        sessions = SynchCommonData.SynchSessions(synchTicks, logintime, maxSynchCount);
                    }
                    else
                        break;
                }
                // Cursor and login bound are reset before the message pass so it starts from the
                // beginning.
                synchTicks = 0;
                logintime = Config.LoginTicks;
                List<MessageItem> msgs = SynchCommonData.SynchMsgs(synchTicks, logintime, maxSynchCount);
                while (msgs != null && msgs.Count > 0)
                {
                    // Created per page, so summaries are written back to sessions once per page
                    // rather than once per message.
                    Dictionary<long, string> smr = new Dictionary<long, string>();
                    EnumMsgType m = EnumMsgType.unknown;
                    string msgbody = string.Empty;
                    long sid = 0;
                    SessionItem si = null;
                    foreach (MessageItem msg in msgs)
                    {
                        sid = msg.SessionID;
                        m = (EnumMsgType)msg.MsgType;

                        msgbody = string.Empty;
                        // Each message is marked with SynchStatus 1 before it enters the cache.
                        msg.SynchStatus = 1;
                        if (msg.SessionID > 0)
                        {
                            // The visitor name is copied only when the message has a positive
                            // session id and that session is already cached.
                            si = SessionCacheManager.GetCacheModel<SessionItem>("sessionid = " + msg.SessionID, "");
                            if (si != null)
                            {
                                msg.VisitorName = si.VisitorName;
                            }
                        }
                        MessageCacheManager.AddCacheModel<MessageItem>(msg);

                        // Only visitor, operator and robot messages with a body produce a summary;
                        // others are cached but leave the session's NClob unchanged.
                        if (m == EnumMsgType.visitormsg || m == EnumMsgType.operatormsg || m == EnumMsgType.robotmsg)
                        {
                            if (!string.IsNullOrEmpty(msg.MsgBody))
                            {
                                msgbody = GetMessageSummary(msg);
                            }
                        }
                        if (string.IsNullOrEmpty(msgbody))
                        {
                            continue;
                        }
                        // A later message in the same page overwrites an earlier one, so each
                        // session keeps the summary of its last qualifying message in the page.
                        smr[sid] = msgbody;
                    }

                    if (smr.Count>0)
                    {
                        foreach (KeyValuePair<long, string> a in smr)
                        {
                            // Stores the summary in the session's NClob field, matched by session
                            // id.
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "NClob", a.Value } }, "sessionid = " + a.Key);
                        }
                    }
                    if (msgs.Count == maxSynchCount)
                    {
                        // Messages page on their ID, unlike sessions and tracks, which page on
                        // Ticks.
                        synchTicks = msgs[msgs.Count - 1].ID;
                        msgs = SynchCommonData.SynchMsgs(synchTicks, logintime, maxSynchCount);
                    }
                    else
                        break;
                }
                synchTicks = 0;
                logintime = Config.LoginTicks;
                List<TrackItem> tracks = SynchCommonData.SynchTracks(synchTicks, logintime, maxSynchCount);
                while (tracks != null && tracks.Count > 0)
                {
                    foreach (TrackItem t in tracks)
                    {
                        TrackCacheManager.AddCacheModel<TrackItem>(t);
                    }
                    if (tracks.Count == maxSynchCount)
                    {
                        synchTicks = tracks[tracks.Count - 1].Ticks;
                        tracks = SynchCommonData.SynchTracks(synchTicks, logintime, maxSynchCount);
                    }
                    else
                        break;
                }
                // Records the highest tick per cache, read back from the caches after all three
                // passes.
                SynchData.STicks = SessionCacheManager.GetMaxTicks<DummySessionItem>();
                SynchData.MTicks = MessageCacheManager.GetMaxTicks<MessageItem>();
                SynchData.TTicks = TrackCacheManager.GetMaxTicks<TrackItem>();
                if (Config.CreateDataBase == 1)
                {
                    // Runs only when Config.CreateDataBase is 1, adding a completed-session
                    // placeholder for recent visitors not yet cached.
                    var l = SynchCommonData.LoadRecentChatList(EnumSessionStatus.completed);
                    if (l != null && l.Count > 0)
                    {
                        DummySessionItem dsi = null;
                        foreach (RecentItem r in l)
                        {
                            // The lookup filter is "userid = " plus the user id plus a looked-up
                            // suffix; a match skips the entry so existing sessions are never
                            // overwritten.
                            string uk = "userid = " + r.UserID + LookupStringById(382);
                            dsi = SessionCacheManager.GetCacheModel<DummySessionItem>(uk, "");
                            bool hasit = dsi != null;
                            if (hasit)
                            {
                                continue;
                            }
                            dsi = new DummySessionItem();
                            dsi.ServiceStatus = 0;
                            dsi.OriginTag = r.CurrentURL;
                            // All time fields take the login time d, so placeholders sort as of
                            // login.
                            dsi.Ticks = d.Ticks;
                            dsi.LastTalkTime = d;
                            dsi.OperatorName = Config.CurrentOperator.NickName;
                            dsi.VisitorHost = r.VisitorHost;
                            dsi.VisitorIP = r.IPAddress;
                            dsi.VisitorID = r.AccountID;
                            dsi.UserID = r.UserID;
                            dsi.VisitorName = r.NickName;
                            dsi.CountryCode = r.CountryCode;
                            dsi.VisitorCollectKey = r.CollectKey;
                            dsi.VisitorProvince = r.Province;
                            dsi.VisitorCity = r.City;
                            dsi.VisitorFirstVisitTime = r.CreateTime;
                            dsi.VisitorLastVisitTime = r.OriginTime;
                            dsi.VisitorCount = r.VisitCount;
                            dsi.NClob = r.NClob;
                            dsi.VisitorBrowser = r.Browser;
                            dsi.VisitorOS = r.OS;
                            dsi.VisitorRefferHost = r.RefferHost;
                            dsi.VisitorKeyword = r.Keyword;
                            // Province and city are joined with a looked-up separator when both
                            // are present; if either is empty the other is used alone, for example
                            // Province "A" with empty City gives "A".
                            dsi.VisitorCityRegion = string.IsNullOrEmpty(r.Province) ? r.City : string.IsNullOrEmpty(r.City) ? r.Province : string.Concat(r.Province, LookupStringById(826), r.City);
                            if (string.IsNullOrEmpty(dsi.VisitorName))
                            {
                                // Nameless visitors get a looked-up prefix plus their Ticks
                                // formatted with a looked-up format string.
                                dsi.VisitorName = string.Concat(LookupStringById(26946), dsi.Ticks.ToString(LookupStringById(26952)));
                            }
                            dsi.OriginUrl = r.CurrentURL;
                            dsi.GroupID = r.GroupID;
                            dsi.TalkedCount = r.TalkedCount;
                            dsi.EnteredTime = d;
                            dsi.AcceptedTime = d;
                            dsi.LastVisitorMsgTime = d;
                            dsi.LastOperatorMsgTime = d;
                            SessionCacheManager.AddCacheModel<DummySessionItem>(dsi);
                        }
                    }
                }
                SessionSyncContext sd = new SessionSyncContext();
                sd.mainForm = this;
                sd.allsessions= SessionCacheManager.GetCacheList<SessionItem>(null, LookupStringById(26972));
                // Invoke throws on a form without a handle or one already disposed, so the push is
                // skipped in those cases.
                if(!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                // Invoke blocks until PushSessions has run on the UI thread.
                this.Invoke(new Action(sd.PushSessions));
            }
            catch (Exception ex)
            {
                Config.WriteLine("synchronize datas occured error:{0} ", ex.ToString());
            }
        }
		/// <summary>
		/// Refreshes the transfer count, sends the whole cached transfer list to the page as JSON
		/// through syncTransferJson, then brings the main window forward.
		/// </summary>
		private void UploadTransferList()
        {
            UpdateTransferCount();
            var ret = SessionCacheManager.GetCacheList<TransferItem>();
            this.ExecuteScriptIfAttached("syncTransferJson(" + JsonConvert.SerializeObject(ret, Formatting.None) + ")");
            ActivateMainWindow();
        }
		/// <summary>
		/// Performs a blocking HTTP GET, so it is called off the UI thread; the response is applied
		/// on the UI thread by ApplyServerState.
		/// </summary>
		private void FetchRemoteData()
        {
            try
            {
                ServerFetchState state = new ServerFetchState();
                state.mainForm = this;
                // Appending the current ticks as lt makes every request URL distinct.
                string url = Config.ServerURL + "/checkserverstate.ashx?accountid=" + Config.AccountID + "&lt=" + DateTime.Now.Ticks;
                state.ret = RequestCommon.HttpGetData(url, LookupStringById(27140));

                // The same handle and disposal guard as in SyncLocalCache keeps Invoke from
                // throwing after the form closes.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                this.Invoke(new Action(state.ApplyServerState));
            }
            catch (Exception ex)
            {
                Config.WriteLine("检测管理研究发生错误:{0} ", ex.ToString());
            }
        }
		/// <summary>
		/// Wraps panel JSON between two looked-up strings to form one script; the visitor panel
		/// builds the same script.
		/// </summary>
		private void RefreshOperatorPanel()
        {
            this.ExecuteScriptIfAttached(string.Concat(LookupStringById(20198), SynchCommonData.GetPanelDataJson(), LookupStringById(7358)));
        }
		private void RefreshVisitorPanel()
        {
            this.ExecuteScriptIfAttached(string.Concat(LookupStringById(20198), SynchCommonData.GetPanelDataJson(), LookupStringById(7358)));
        }
		/// <summary>
		/// Same wrapping as the other panels, using robot panel JSON.
		/// </summary>
		private void RefreshRobotPanel()
        {
            this.ExecuteScriptIfAttached(string.Concat(LookupStringById(20198), SynchCommonData.GetRobotPanelJson(), LookupStringById(7358)));
        }
		/// <summary>
		/// Callback for a script evaluation result; a non-null exception ends it without output.
		/// </summary>
		private void OnJavascriptError(CfrV8Value value, CfrV8Exception exception)
        {
            if (exception != null)
            {
                return;
            }
            // Only a string result is forwarded, appended to a looked-up prefix and run as another
            // script.
            string result = value.IsString ? value.StringValue : null;
            if (result != null)
            {
                this.ExecuteScriptIfAttached(string.Concat(LookupStringById(27190), result));
            }
        }
    }
}
