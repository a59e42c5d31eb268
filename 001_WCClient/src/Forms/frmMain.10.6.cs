/*
 * Pulls sessions, chat messages and visit tracks from the server into local caches, then passes
 * the cached sessions to the form. Each kind is fetched in pages of up to 1000 items, each page
 * starting at the ticks of the previous page's last item. After paging, the newest tick in each
 * cache is stored in SynchData. Those values are raised to the Config values when a cache holds
 * only older data. When MonitorSessionType is 1, recent chats with no cached session are added as
 * placeholder sessions. The UI is updated only through Invoke, and only while the form is created
 * and not disposed; other helpers here refresh transfers, load account data over HTTP and print
 * sync status.
 */
using System;
using System.Collections.Generic;
using System.Configuration;

using System.Web;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code.Models;
using WCClient.Code;
using System.IO;
namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Runs three paged downloads in a fixed order: sessions, then messages, then tracks.
        /// Messages are looked up against sessions that are already cached, so sessions must be
        /// loaded first.
        /// </summary>
        private void synch_data()
        {
            try
            {
                // Page size. A page shorter than this ends paging, so 2500 sessions arrive as
                // pages of 1000, 1000 and 500. If exactly 1000 exist, the next request comes back
                // empty and the while condition stops the loop.
                int row = 1000;
                long start = 0;
                long end = Config.LoginTicks;//定义跟踪数据先同步到登录的时间为止
                DateTime logintime = new DateTime(end);//登录时间
                // A start of 0 requests items from the earliest time.
                List<DummySessionItem> sessions = SynchCommonData.SynchSessions(start, end, row);
                while (sessions != null && sessions.Count > 0)
                {
                    foreach (var sessionitem in sessions)
                    {
                        //如果是已经分配给当前操作员的会话，做标记
                        if (Config.Setting.MonitorMode == 1 && sessionitem.operatorid == Config.OperatorID && sessionitem.status != 6 && sessionitem.stype != 2)
                        {
                            // Within the monitor-mode case, a session is flagged only when sstatus
                            // is not 2 and either stype is above 2 or sstatus is nonzero. For
                            // example, stype 1 with sstatus 0 stays unflagged.
                            if (sessionitem.sstatus != 2 && (sessionitem.stype > 2 || sessionitem.sstatus != 0))
                            {
                                sessionitem.monitorflag = 1;
                            }
                        }
                        SessionCacheManager.AddCacheModel<DummySessionItem>(sessionitem);
                    }
                    if (sessions.Count == row)
                    {
                        // The next page starts at the ticks of the last item returned.
                        start = sessions[sessions.Count - 1].ticks;
                        sessions = SynchCommonData.SynchSessions(start, end, row);
                    }
                    else
                        break;
                }
                start = 0;
                // The message window ends at MsgTicks when it is positive, otherwise at the login
                // ticks.
                end = Config.MsgTicks > 0 ? Config.MsgTicks : Config.LoginTicks;
                //同步聊天消息
                var messages = SynchCommonData.SynchMsgs(start, end, row);
                while (messages != null && messages.Count > 0)
                {
                    //记录所有消息的会话及其最大消息时间
                    Dictionary<long, Tuple<long, string>> msessions = new Dictionary<long, Tuple<long, string>>();
                    // These are declared once per page but reset for every message.
                    var type = EnumMsgType.unknown;
                    string visitorname = string.Empty;
                    long lastmsgid = 0;
                    long msgsessionid = 0;  //聊天消息对应的会话id
                    SessionItem msessionModel = null;   //当前聊天消息会话
                    foreach (var msg in messages)
                    {
                        msgsessionid = msg.sessionid;
                        type = (EnumMsgType)msg.msgtype;
                        // The reset stops one message's visitor name or id from carrying over to
                        // the next message, which may have no usable content.
                        visitorname = string.Empty;
                        lastmsgid = 0;
                        // Every synced message is marked with status 1 before it is cached.
                        msg.msgstatus = 1;
                        // The matching session is found by both visitorid and sessionid. The
                        // message takes that session's operator only when a match exists.
                        msessionModel = SessionCacheManager.GetCacheModel<SessionItem>("visitorid = '" + msg.visitorid + "' and sessionid = " + msg.sessionid, "");
                        if (msessionModel != null)
                        {
                            msg.operatorid = msessionModel.OperatorID;
                        }
                        WCClient.Code.MessageCacheManager.AddCacheModel<MessageItem>(msg);
                        // Every message is cached, but only visitor, operator and robot messages
                        // with non-blank content update the session summary.
                        if (type == EnumMsgType.visitormsg || type == EnumMsgType.operatormsg || type == EnumMsgType.robotmsg)
                        {
                            if (!string.IsNullOrWhiteSpace(msg.content))
                            {
                                visitorname = GetMessageVisitorName(msg);
                                lastmsgid = Convert.ToInt64(msg.msgid);
                            }
                        }
                        if (string.IsNullOrWhiteSpace(visitorname))
                            continue;
                        // Later messages in the page overwrite earlier ones for the same session.
                        // As a result, the last qualifying message in page order wins.
                        msessions[msgsessionid] = Tuple.Create(lastmsgid, visitorname);
                    }

                    //添加或更新本地会话的最后消息id
                    if (msessions.Count > 0)
                    {
                        foreach (var item in msessions)
                        {
                            // Writes the latest message id and visitor name into each cached
                            // session matched by sessionid.
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> { { "msgid", item.Value.Item1 }, { "visitorname", item.Value.Item2 } }, "sessionid = " + item.Key);
                        }
                    }
                    if (messages.Count == row)
                    {
                        start = messages[messages.Count - 1].ticks;
                        messages = SynchCommonData.SynchMsgs(start, end, row);
                    }
                    else
                        break;
                }
                start = 0;
                // Tracks use TrackTicks when it is positive, otherwise the login ticks.
                end = Config.TrackTicks > 0 ? Config.TrackTicks : Config.LoginTicks;
                //同步历史访问记录
                var tracks = SynchCommonData.SynchTracks(start, end, row);
                while (tracks != null && tracks.Count > 0)
                {
                    foreach (var trackItem in tracks)
                    {
                        TrackCacheManager.AddCacheModel<TrackItem>(trackItem);
                    }
                    if (tracks.Count == row)
                    {
                        start = tracks[tracks.Count - 1].ticks;
                        tracks = SynchCommonData.SynchTracks(start, end, row);
                    }
                    else
                        break;
                }
                //同步最大时间
                SynchData.STicks = SessionCacheManager.GetMaxTicks<DummySessionItem>();
                // These are the newest ticks currently in each cache. SynchData keeps them after
                // this method returns.
                SynchData.MTicks = MessageCacheManager.GetMaxTicks<MessageItem>();
                SynchData.TTicks = TrackCacheManager.GetMaxTicks<TrackItem>();
                // If the cache holds nothing newer than the configured point, the configured point
                // is kept. This keeps SynchData.MTicks and SynchData.TTicks from falling below
                // Config.MsgTicks and Config.TrackTicks.
                if (SynchData.MTicks < Config.MsgTicks)
                    SynchData.MTicks = Config.MsgTicks;
                if (SynchData.TTicks < Config.TrackTicks)
                    SynchData.TTicks = Config.TrackTicks;
                //更新近期会话
                if (Config.Setting.MonitorSessionType == 1)
                {
                    //取近期聊天
                    var recentList = SynchCommonData.LoadRecentChatList(48);
                    if (recentList != null && recentList.Count > 0)
                    {
                        //聊天的最短时间=会话最短时间，如果没有，则为登录时间
                        var sessiontime = SessionCacheManager.GetSessionMinLastAccesstime();
                        if (sessiontime == DateTime.MinValue)
                            sessiontime = logintime;
                        DummySessionItem sm = null;
                        var ind = 0;
                        foreach (var ritem in recentList)
                        {
                            // A recent chat is skipped when its visitor already has any cached
                            // session.
                            sm = SessionCacheManager.GetCacheModel<DummySessionItem>("visitorid = '" + ritem.visitorid + "'", "");
                            if (sm != null)
                                continue;
                            // The counter only grows for chats that are actually added. It is used
                            // below to stagger their access times.
                            ind++;
                            sm = new DummySessionItem();
                            sm.accessorid = 0;
                            sm.createtime = logintime;
                            sm.ticks = logintime.Ticks;
                            sm.guid = Guid.NewGuid().ToString();
                            sm.sessionid = ritem.sessionid;
                            sm.keywords = ritem.keywords;
                            sm.clientip = ritem.clientip;
                            sm.visitorid = ritem.visitorid;
                            sm.visitorname = ritem.visitorname;
                            sm.area = ritem.area;
                            sm.url = ritem.url;
                            sm.operatorno = ritem.operatorno;
                            sm.username = ritem.username;
                            sm.nickname = ritem.nickname;
                            sm.operatorid = ritem.operatorid;
                            sm.browser = ritem.browser;
                            sm.os = ritem.os;
                            sm.referrer = ritem.referrer;
                            sm.searchengine = ritem.searchengine;
                            sm.landingpage = ritem.landingpage;
                            sm.departmentid = ritem.departmentid;
                            // The department list stays empty unless the department id is
                            // positive.
                            sm.departmentids = ritem.departmentid > 0 ? ritem.departmentid.ToString() : string.Empty;
                            // A blank operatorno gives username alone, and a blank username gives
                            // operatorno alone. When both are present they are joined with a
                            // full-width colon, so "7" and "u1" become "7：u1".
                            sm.OperatorName = string.IsNullOrWhiteSpace(ritem.operatorno) ? ritem.username : ((string.IsNullOrWhiteSpace(ritem.username) ? ritem.operatorno : ritem.operatorno + "：" + ritem.username));
                            if (string.IsNullOrWhiteSpace(sm.visitorname))
                            {
                                // A fallback name is built from the visitor id formatted with no
                                // decimals.
                                sm.visitorname = "访客" + sm.visitorid.ToString("0");
                            }
                            sm.lastmsgid = ritem.msgid;
                            sm.lastmsg = FormatRecentMsg(ritem.lastmsg, ritem.lastmsgtype);
                            sm.msgid = Convert.ToInt64(ritem.msgid);
                            sm.lastmsgtime = ritem.lastmsgtime;
                            sm.unreadcount = ritem.unreadcount;
                            sm.starttime = logintime;
                            sm.endtime = logintime;
                            sm.accepttime = logintime;
                            sm.updatetime = logintime;
                            sm.status = ritem.status;
                            // The first added chat gets sessiontime minus 1 minute, the second
                            // minus 2 minutes, and so on. This places placeholders before the
                            // earliest existing session, or before login time when no session is
                            // cached.
                            sm.lastaccesstime = sessiontime.AddMinutes(-ind);
                            // This flag rule differs from the paged one: status must be positive
                            // and not 6, and the operator must be the current one.
                            if (Config.Setting.MonitorMode == 1 && sm.status > 0 && sm.status != 6 && sm.operatorid == Config.OperatorID)
                            {
                                sm.monitorflag = 1;
                            }
                            SessionCacheManager.AddCacheModel<DummySessionItem>(sm);
                        }
                    }
                }
                // The list is read on the calling thread. It is then handed to initalData on the
                // UI thread.
                var allsessions = SessionCacheManager.GetCacheList<SessionItem>(null, "");
                if (Created && !IsDisposed)
                    Invoke(new Action(() => initalData(allsessions)));
            }
            catch (Exception ex)
            {
                // Any failure stops the remaining steps. Items cached so far stay in place, but
                // later steps such as updating the SynchData ticks may not have run.
                Logger.Error("synch_data:" + ex);
            }
        }
        /// <summary>
        /// Refreshes the transfer count, writes every cached transfer to the debug output as
        /// compact JSON, and then calls CreateTransferItem.
        /// </summary>
        private void synch_transfer()
        {
            UpdateTransferCount();
            List<WCClient.Code.Models.TransferItem> transfers = SessionCacheManager.GetCacheList<TransferItem>(null, "");
            DebugMsg("transferItem" + Newtonsoft.Json.JsonConvert.SerializeObject(transfers, Newtonsoft.Json.Formatting.None) + "\r\n");
            CreateTransferItem();
        }
        private void load_account_data()
        {
            try
            {
                // The current ticks are appended as t, so each request URL differs.
                string url = Config.ServerURL + "/Account/GetData?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                var ret = RequestCommon.HttpGetData(url, "application/json", null);
                // The result is passed to initAccountData on the UI thread, only while the form is
                // created and not disposed.
                if (Created && !IsDisposed)
                    Invoke(new Action(() => initAccountData(ret)));
            }
            catch (Exception ex)
            {
                Logger.Error("load_account_data:" + ex);
            }
        }
        /// <summary>
        /// Writes the current SynchData status to the debug output.
        /// </summary>
        private void debug_status()
        {
            DebugMsg("status(" + SynchData.GetStatus() + ")");
        }
    }
}
