/*
 * Pulls sessions, messages and visit tracks from the server in pages of 1000 rows into local
 * caches. It marks sessions the operator should auto-receive and writes each session's newest chat
 * text onto its cached row. It then stores the highest cached tick values for later syncs and,
 * after login, adds recent chats that are not yet cached, then passes the sorted session list to
 * the UI thread. Transfer lists and operator service status are also pushed to the UI, one through
 * a page script and the other through BeginInvoke after an HTTP request.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;

using Newtonsoft.Json;

using WCClient.Code;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// Runs three paging loops in a fixed order: sessions, then messages, then tracks. Messages
        /// look up cached sessions to copy nicknames, so the session loop has to finish first. Any
        /// exception stops the remaining steps and is only written to the log.
        /// </summary>
        private void synchInfo()
        {
            try
            {
                // Page size: a page that comes back with exactly this many rows may have more
                // after it, so another request follows that uses the last row's ID as the cursor.
                var pagecount = 1000;
                long ticks = 0;
                long loginTicks = Config.LoginTicks;
                // Login time as a DateTime, used below as the placeholder timestamp for
                // recent-chat entries.
                var lpt = new DateTime(loginTicks);
                var sessions = SynchCommonData.SynchSessions(ticks, loginTicks, pagecount);
                while (sessions != null && sessions.Count > 0)
                {
                    foreach (var o in sessions)
                    {
                        // Auto-receive rule: auto receive is on, the session is this operator's,
                        // SessType is not 6, Joinstatus is not 2, Waittime is not 2, and either
                        // Waittime is below 2 with a nonzero Joinstatus or Waittime is above 2.
                        // For example, Waittime 1 with Joinstatus 1 is flagged, while Waittime 1
                        // with Joinstatus 0 is not.
                        if (Config.AutoReceive == 1 && o.AgentID == Config.OperatorID && o.SessType != 6 && o.Waittime != 2 &&
                            (o.Waittime < 2 && o.Joinstatus != 0 || o.Waittime > 2) && o.Joinstatus != 2)
                            o.OperateFlag = 1;

                        SessionCacheManager.AddCacheModel<DummySessionItem>(o);
                    }

                    // A short page ends the loop. For example, 1000, 1000 and then 350 rows take
                    // three requests. An exact multiple of 1000 costs one extra request that
                    // returns no rows, and the while condition then stops.
                    if (sessions.Count == pagecount)
                    {
                        // The cursor is the last row's SessionID, even though it is held in ticks.
                        ticks = sessions[sessions.Count - 1].SessionID;
                        sessions = SynchCommonData.SynchSessions(ticks, loginTicks, pagecount);
                    }
                    else
                        break;
                }

                ticks = 0;
                // Message sync starts from the saved message ticks when they are positive, and
                // from the login ticks otherwise.
                loginTicks = Config.MsgTicks > 0 ? Config.MsgTicks : Config.LoginTicks;
                var msgs = SynchCommonData.SynchMsgs(ticks, loginTicks, pagecount);
                while (msgs != null && msgs.Count > 0)
                {
                    // Maps session ID to the (ticks, text) of the latest displayable message in
                    // this page. A later message for the same session overwrites an earlier one,
                    // so page order decides which one wins. The map is rebuilt for each page.
                    Dictionary<long, Tuple<long, string>> reds = new Dictionary<long, Tuple<long, string>>();
                    EnumMsgType lastMsgType = EnumMsgType.unknown;
                    var lastMsg = string.Empty;
                    long msgTicks = 0;
                    long sessionID = 0;
                    SessionItem s = null;
                    foreach (var o in msgs)
                    {
                        sessionID = o.SessionID;
                        lastMsgType = (EnumMsgType)o.MsgType;
                        lastMsg = string.Empty;
                        msgTicks = 0;
                        // Synced messages are marked as read before they are cached.
                        o.ReadFlag = 1;

                        // The filter is a query string built from the cached field names, and it
                        // matches on both visitor ID and session ID.
                        s = SessionCacheManager.GetCacheModel<SessionItem>(SessionCacheManager.Fields[(int)SessionField.VisitorID] + "=" + o.VisitorID + " and " + SessionCacheManager.Fields[(int)SessionField.SessionID] + "=" + o.SessionID, "");
                        if (s != null)
                            o.FromNickname = s.FromNickname;

                        MessageCacheManager.AddCacheModel<MessageItem>(o);

                        // Only visitor, operator and robot messages with content set lastMsg.
                        // Other types leave it empty, so they add nothing to reds.
                        switch (lastMsgType)
                        {
                            case EnumMsgType.visitormsg:
                            case EnumMsgType.operatormsg:
                            case EnumMsgType.robotmsg:
                                if (!string.IsNullOrEmpty(o.Content))
                                {
                                    lastMsg = GetLastMsgText(o);
                                    msgTicks = o.CreateTime.Ticks;
                                }
                                break;
                        }
                        if (StringHelper.NotNullOrEmpty(lastMsg))
                            reds[sessionID] = Tuple.Create(msgTicks, lastMsg);
                    }
                    if (reds.Count > 0)
                    {
                        foreach (var o in reds)
                        {
                            // One cache update per session per page, not one per message.
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { SessionCacheManager.Fields[(int)SessionField.lastmsgtime], o.Value.Item1}, { SessionCacheManager.Fields[(int)SessionField.lastmsg], o.Value.Item2 } }, SessionCacheManager.Fields[(int)SessionField.SessionID] + "=" + o.Key);
                        }
                    }

                    if (msgs.Count == pagecount)
                    {
                        ticks = msgs[msgs.Count - 1].MessageID;
                        msgs = SynchCommonData.SynchMsgs(ticks, loginTicks, pagecount);
                    }
                    else
                        break;
                }

                ticks = 0;
                // Tracks use the same fallback to login ticks as messages.
                loginTicks = Config.TrackTicks > 0 ? Config.TrackTicks : Config.LoginTicks;
                var tracks = SynchCommonData.SynchTracks(ticks, loginTicks, pagecount);
                while (tracks != null && tracks.Count > 0)
                {
                    foreach (var o in tracks)
                    {
                        TrackCacheManager.AddCacheModel<TrackItem>(o);
                    }

                    if (tracks.Count == pagecount)
                    {
                        ticks = tracks[tracks.Count - 1].TrackID;
                        tracks = SynchCommonData.SynchTracks(ticks, loginTicks, pagecount);
                    }
                    else
                        break;
                }

                // These maxima are the starting points for later incremental syncs. Message and
                // track values are raised to the configured ticks when the cache holds less, so
                // they never drop below the saved starting point.
                SynchData.STicks = SessionCacheManager.GetMaxTicks<DummySessionItem>();
                SynchData.MTicks = MessageCacheManager.GetMaxTicks<MessageItem>();
                SynchData.TTicks = TrackCacheManager.GetMaxTicks<TrackItem>();
                if (SynchData.MTicks < Config.MsgTicks)
                    SynchData.MTicks = Config.MsgTicks;
                if (SynchData.TTicks < Config.TrackTicks)
                    SynchData.TTicks = Config.TrackTicks;

                // Recent chats are merged only when isLogin is 1.
                if (Config.isLogin == 1)
                {
                    var rlist = SynchCommonData.LoadRecentChatList(48);
                    if (rlist != null && rlist.Count > 0)
                    {
                        // Earliest last-access time in the cache, or the login time when the cache
                        // gives DateTime.MinValue. New entries are given times before it.
                        var mint = SessionCacheManager.GetSessionMinLastAccesstime();
                        if (mint == DateTime.MinValue) mint = lpt;
                        DummySessionItem tm = null;
                        int n = 0;
                        foreach (var o in rlist)
                        {
                            // Visitors that already have a cached session are skipped. The match
                            // is on VisitorID only.
                            tm = SessionCacheManager.GetCacheModel<DummySessionItem>(SessionCacheManager.Fields[(int)SessionField.VisitorID] + "=" + o.VisitorID, "");
                            if (tm != null)
                                continue;

                            n++;
                            tm = new DummySessionItem();
                            tm.Unread = 0;
                            tm.CreateTime = lpt;
                            tm.Ticks = lpt.Ticks;
                            tm.ClientKey = Guid.NewGuid().ToString();
                            tm.SessionID = o.SessID;
                            tm.AgentID = o.AgentID;
                            tm.AgentUserName = o.AgentName;
                            tm.VisitorID = o.VisitorID;
                            tm.FromNickname = o.VisitorNickname;
                            tm.ChannelNo = o.sourceName;
                            tm.FromOrigin = o.sourceinfo;
                            tm.Province = o.Province;
                            tm.City = o.BirthCity;
                            tm.FromPage = o.referpage;
                            tm.FromID = o.referid;
                            tm.ClientType = o.clienttype;
                            tm.FromNamefrom = o.visitorfrom;
                            tm.ToPage = o.landpage;
                            tm.SiteID = o.srcmsgID;
                            tm.OVQ = o.inviteCount;
                            tm.Vspid = o.visitornumber;
                            tm.VisitorNumber = o.visitornumber > 0 ? o.visitornumber.ToString() : string.Empty;
                            // Gives Province alone, BirthCity alone, or "Province BirthCity" when
                            // both are set.
                            tm.IPLocation = string.IsNullOrEmpty(o.Province) ? o.BirthCity : string.IsNullOrEmpty(o.BirthCity) ? o.Province : o.Province + " " + o.BirthCity;
                            if (string.IsNullOrEmpty(tm.FromNickname))
                                tm.FromNickname = Res.label_visitor + tm.CreateTime.ToString(Res.format_visitorNo);
                            tm.UpdateTime = o.updatetime;
                            tm.SYSVAR = BuildSysVar(o.queue, o.queueID);
                            tm.LastMsgTime = o.updatetime.Ticks;
                            tm.BTransfer = o.TransferType;
                            tm.Queuetime = o.queuetime;
                            tm.RecDate = lpt;
                            tm.Answertime = lpt;
                            tm.LastClientID = lpt;
                            tm.InviteTime = lpt;
                            tm.AgentGroupName = o.AgentGroup;
                            tm.SessType = o.SessType;
                            // Each added entry is one minute earlier than the one before: n=1
                            // gives mint minus 1 minute, n=2 gives minus 2 minutes. They therefore
                            // sort after the existing sessions in the descending list and keep the
                            // recent-list order.
                            tm.LastAccesstime = mint.AddMinutes(-n);

                            // This rule differs from the one in the session loop: SessType must be
                            // positive and not 6, and Waittime and Joinstatus are not checked.
                            if (Config.AutoReceive == 1 && tm.SessType > 0 && tm.SessType != 6 && tm.AgentID == Config.OperatorID)
                                tm.OperateFlag = 1;

                            SessionCacheManager.AddCacheModel<DummySessionItem>(tm);
                        }
                    }
                }

                // The list is read on the calling thread, sorted by last access time with the
                // newest first. The UI update is queued with BeginInvoke and skipped when the
                // handle is missing or the form is disposing.
                var allsessions = SessionCacheManager.GetCacheList<SessionItem>(null, SessionCacheManager.Fields[(int)SessionField.lastaccesstime] + " desc");
                if (this.IsHandleCreated && !this.Disposing)
                    this.BeginInvoke(new Action(() => UpdateSessionList(allsessions)));//更新session列表    
            }
            catch (Exception ex)
            {
                Log.WriteStringFile(Res.label_synchFailure + ex.ToString());
            }
        }

        private void UpdateTransfers2()
        {
            List<TransferItem> cacheModels;
            // Refreshes the count first, then sends the cached TransferItem list as compact JSON
            // to the page's updateTransferList script, then refreshes the notice.
            UpdateTransferCount();

            cacheModels = SessionCacheManager.GetCacheList<TransferItem>();
            ExecuteScript("updateTransferList(" + JsonConvert.SerializeObject(cacheModels, Formatting.None) + ")");
            UpdateTransferNotice();
        }

        private void SynchServiceStatus()
        {
            try
            {
                // The stamp of current ticks makes each request URL distinct.
                var url = Config.ServerURL + "/service/getOperatorStatus?service=" + Config.AccountID + "&stamp=" + DateTime.Now.Ticks;
                var ret = WCClient.Code.RequestCommon.HttpGetData(url, "POST");

                // The raw response is handed to UpdateServiceStatus on the UI thread. Failures are
                // logged and nothing is posted.
                if (this.IsHandleCreated && !this.Disposing)
                    this.BeginInvoke(new Action(() => UpdateServiceStatus(ret)));
            }
            catch (Exception ex)
            {
                Log.WriteStringFile(Res.label_updateSErrorMsg + ex.ToString());
            }
        }
    }
}
