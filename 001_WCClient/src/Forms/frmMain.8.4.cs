/*
 * Fills the local session, message and track caches from the sync layer at startup, and drives the
 * embedded HTML page through DoExecJs. Sessions load before messages, because each message takes
 * its nickname from the session cache and each session's last text comes from the messages. Each
 * of the three loads pages 1000 records at a time. Afterwards the highest cached ticks go into
 * SynchData, raised to the configured message and track ticks if lower. For managers, the
 * recent-chat list adds sessions that the cache lacks. The final session list is handed to msgCtrl
 * on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Controls;
using WCClient.Resources;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 加载会话记录

        #region 工具栏连操作
        /// <summary>
        /// Refreshes the transfer count, sends every cached TransferItem to the page as one JSON
        /// array, then sets up the toolbar page.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ToolControl()
        {
            List<TransferItem> list;
            UpdateTransferCount();
            list = SessionCacheManager.GetCacheList<TransferItem>(null, "");
            DoExecJs("updCountPageTemplateinitNum(" + JsonConvert.SerializeObject(list, Newtonsoft.Json.Formatting.None) + ")");
            InitToolbarPage();
        }
        #endregion
        /// <summary>
        /// Runs three paged loads in turn: sessions, then messages, then tracks. It then records
        /// the sync high-water ticks and, for managers, adds sessions built from recent chats. Any
        /// exception ends in the close dialog.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadSessionFromNative()
        {
            try
            {
                // A page shorter than this size is taken as the last page. A full page triggers a
                // request for the next one.
                int pagesize = 1000;
                // The first session page covers ticks 0 up to the login ticks. Later pages keep
                // the login ticks as their upper bound.
                long maxticks = Config.LoginTicks;
                DateTime logintime = new DateTime(maxticks);

                //合并后获取会话记录
                List<DummySessionItem> sessions = SynchCommonData.SynchSessions(0, maxticks, pagesize);
                List<MessageItem> msgs;//消息记录
                List<TrackItem> tracks;//轨迹记录

                while (sessions != null && sessions.Count > 0)
                {
                    //添加至会话列表
                    foreach (var session in sessions)
                    {
                        // In monitor mode, marks the operator's own sessions when Ftype is not 6
                        // and neither Fstate nor Fflag is 2. Either Fstate must exceed 2 or Fflag
                        // must be nonzero. For example, Fstate 1 with Fflag 1 is marked, while
                        // Fstate 1 with Fflag 0 is not.
                        if (SystemInfo.monitor == 1 &&
                            session.Fkeyid1 == Config.OperatorID &&
                            session.Ftype != 6 &&
                            session.Fstate != 2 &&
                            session.Fflag != 2 &&
                            (session.Fstate > 2 || session.Fflag != 0))
                            session.marktype = 1;
                        SessionCacheManager.AddCacheModel(session);
                    }

                    // The next page starts from the ticks of the last record in the current page.
                    if (sessions.Count == pagesize)
                    {
                        maxticks = SynchCommonData.GetSessionMaxTicks(sessions[sessions.Count - 1]);
                        sessions = SynchCommonData.SynchSessions(maxticks, Config.LoginTicks, pagesize);
                    }
                    else
                        break;
                }

                // Messages use the configured message ticks as their upper bound when positive,
                // otherwise the login ticks.
                maxticks = Config.MsgTicks > 0 ? Config.MsgTicks : Config.LoginTicks;
                long beginticks = 0;
                //获取消息记录
                msgs = SynchCommonData.SynchMsgs(0, maxticks, pagesize);
                while (msgs != null && msgs.Count > 0)
                {
                    // Created per page, so last-text updates are applied once per page rather than
                    // once per message.
                    Dictionary<long, Tuple<long, string>> sessionlastinfo = new Dictionary<long, Tuple<long, string>>();
                    EnumMsgType msgtype = EnumMsgType.unknown;
                    string lastText = string.Empty;
                    long lastTextTick = 0;
                    long sessionid = 0;
                    SessionItem sessionModel = null;
                    foreach (var model in msgs)
                    {
                        sessionid = model.Fsessionid;
                        msgtype = (EnumMsgType)model.Fmsgtype;
                        lastText = string.Empty;
                        lastTextTick = 0;
                        // Every message loaded here is stored as already read.
                        model.Fisread = 1;
                        // Finds the session whose Fkeyid0 is the sender and whose Fkeyid is the
                        // message's session. The sender is escaped because it sits inside quotes
                        // in the filter.
                        sessionModel = SessionCacheManager.GetCacheModel<SessionItem>(string.Format("{0}='{1}' and Fkeyid='{2}'", "Fkeyid0", EscapeSqlLiteral(model.Fsendid), sessionid), "");
                        if (sessionModel != null)
                            model.Fnickname = sessionModel.Fnickname;
                        MessageCacheManager.AddCacheModel(model);
                        // Only visitor, operator and robot messages with content count as a
                        // session's last text.
                        if ((msgtype == EnumMsgType.visitormsg || msgtype == EnumMsgType.operatormsg || msgtype == EnumMsgType.robotmsg)
                            && !string.IsNullOrEmpty(model.Fcontent))
                        {
                            lastText = GetLastMessageText(model);
                            lastTextTick = Convert.ToInt64(model.Fticks);
                        }
                        // Later messages overwrite earlier ones for the same session, so the last
                        // qualifying message in page order wins.
                        if (!string.IsNullOrEmpty(lastText))
                            sessionlastinfo[sessionid] = Tuple.Create(lastTextTick, lastText);
                    }
                    if (sessionlastinfo.Count > 0)
                    {
                        foreach (var info in sessionlastinfo)
                        {
                            // Writes the winning tick and text into the matching cached session.
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() {
                                { "Ftickst",info.Value.Item1},
                                { "Ftalkcont",info.Value.Item2 }},
                                string.Format("Fkeyid='{0}'", info.Key));
                        }
                    }
                    if (msgs.Count == pagesize)
                    {
                        beginticks = SynchCommonData.GetMessageMaxTicks(msgs[msgs.Count - 1]);
                        msgs = SynchCommonData.SynchMsgs(beginticks, maxticks, pagesize);
                    }
                    else
                        break;
                }
                //获取轨迹记录
                beginticks = 0;
                // Tracks follow the same paging as messages, bounded by the configured track ticks
                // or else the login ticks.
                maxticks = Config.TrackTicks > 0 ? Config.TrackTicks : Config.LoginTicks;
                tracks = SynchCommonData.SynchTracks(beginticks, maxticks, pagesize);

                while (tracks != null && tracks.Count > 0)
                {
                    foreach (var model in tracks)
                        TrackCacheManager.AddCacheModel(model);

                    if (tracks.Count == pagesize)
                    {
                        beginticks = SynchCommonData.GetTrackMaxTicks(tracks[tracks.Count - 1]);
                        tracks = SynchCommonData.SynchTracks(beginticks, maxticks, pagesize);
                    }
                    else
                        break;
                }

                // These maxima are the points later incremental syncs continue from.
                SynchData.STicks = SessionCacheManager.GetMaxTicks<DummySessionItem>();
                SynchData.MTicks = MessageCacheManager.GetMaxTicks<MessageItem>();
                SynchData.TTicks = TrackCacheManager.GetMaxTicks<TrackItem>();

                // Keeps the message and track marks from falling below the configured ticks when
                // the cache holds older data.
                if (SynchData.MTicks < Config.MsgTicks) SynchData.MTicks = Config.MsgTicks;
                if (SynchData.TTicks < Config.TrackTicks) SynchData.TTicks = Config.TrackTicks;
                if (SystemInfo.ismanager == 1)
                {
                    //客户经理获取最近48小时的最后消息作为最近列表
                    List<WCClient.Code.Models.RecentItem> recentMsgList = SynchCommonData.LoadRecentChatList(48);
                  
                    if (recentMsgList != null && recentMsgList.Count > 0)
                    {
                        // Synthetic sessions are placed just below the oldest existing session. An
                        // empty cache yields MinValue, which is replaced by the login time.
                        DateTime minusMaxRecentMsgTime = SessionCacheManager.GetSessionMinLastAccesstime();// 拿当前会话表的最小时间戳
                        if (minusMaxRecentMsgTime == DateTime.MinValue) minusMaxRecentMsgTime = logintime;
                        DummySessionItem sessionItem = null;
                        int minusFMinusKeyId0Ticks = 0;
                        foreach (WCClient.Code.Models.RecentItem recentItem in recentMsgList)
                        {
                            // Skips any recent chat whose Fkeyid0 already has a cached session, so
                            // existing sessions are never duplicated.
                            sessionItem = SessionCacheManager.GetCacheModel<DummySessionItem>(string.Format("{0}='{1}' {2}", "Fkeyid0", EscapeSqlLiteral(recentItem.kefuOpenID), ""));
                            if (sessionItem != null)
                                continue;

                            // Counts created sessions so each gets a last-access time one more
                            // minute earlier. The first is one minute before the oldest existing
                            // session, the second two minutes before, keeping list order.
                            minusFMinusKeyId0Ticks = minusFMinusKeyId0Ticks + 1;
                            sessionItem = new DummySessionItem();
                            sessionItem.Fmsgid = 0;
                            sessionItem.Fcreatetime = logintime;
                            sessionItem.Fticks = logintime.Ticks;
                            sessionItem.Fowner = Config.Account.FOwner;
                            sessionItem.Fwcode = recentItem.FWcode;
                            sessionItem.Findex = recentItem.FIndex0;
                            sessionItem.Fstate = recentItem.FState;
                            sessionItem.Fkeyid0 = recentItem.kefuOpenID;
                            sessionItem.Ftalkcont = recentItem.lastContent;
                            sessionItem.Fkeyid1 = recentItem.ForKeyId0;
                            sessionItem.Fheadimg = recentItem.headImgUrl;
                            sessionItem.Frealname = recentItem.realName;
                            sessionItem.Fopenname = recentItem.kefuOpenName;
                            sessionItem.Fsex = recentItem.sex;
                            sessionItem.Fcity = recentItem.city;
                            sessionItem.Fprovince = recentItem.province;
                            sessionItem.Fcountry = recentItem.country;
                            sessionItem.Fsource = recentItem.source;
                            sessionItem.Fappid = recentItem.appId;
                            sessionItem.Fchannel = recentItem.channel;
                            sessionItem.Fvisitorid = recentItem.visitorId;
                            // A visitor id of zero or less leaves the visitor number empty.
                            sessionItem.Fvisitorno = recentItem.visitorId > 0 ? recentItem.visitorId.ToString() : string.Empty;
                            // If both names are present they are joined, for example "A" and "B"
                            // give "A-B". Otherwise whichever name is non-empty is used.
                            sessionItem.Fnickname = string.IsNullOrEmpty(recentItem.realName) ? recentItem.kefuOpenName
                                : string.IsNullOrEmpty(recentItem.kefuOpenName) ? recentItem.realName
                                : recentItem.realName + "-" + recentItem.kefuOpenName;
                            // Without a last content, shows the creation time, which is the login
                            // time, as the talk text.
                            if (string.IsNullOrEmpty(sessionItem.Ftalkcont))
                                sessionItem.Ftalkcont = "最近联系:" + sessionItem.Fcreatetime.ToString("yyyy-MM-dd HH:mm");
                            sessionItem.Flastmsgticks = recentItem.lastMsgTime;
                            sessionItem.Flastmsg = FormatRecentMessage(recentItem.lastMsgContent, recentItem.lastMsgType);
                            sessionItem.Ftickst = Convert.ToInt64(recentItem.lastMsgTime);
                            sessionItem.Ftimestap = recentItem.forCreateTime;
                            sessionItem.FMsgContentType = recentItem.msgContentType;
                            sessionItem.Fbegintime = logintime;
                            sessionItem.Fupdatetime = logintime;
                            sessionItem.Fassigntime = logintime;
                            sessionItem.Fendtime = logintime;
                            sessionItem.Ftype = recentItem.FType;
                            sessionItem.Flastacce = minusMaxRecentMsgTime.AddMinutes(-minusFMinusKeyId0Ticks);

                            // The monitor-mode mark here needs a positive Ftype other than 6 and
                            // the current operator as Fkeyid1. State and flag are not checked.
                            if (SystemInfo.monitor == 1 &&
                                sessionItem.Ftype > 0 &&
                                sessionItem.Ftype != 6 &&
                                sessionItem.Fkeyid1 == Config.OperatorID)
                                sessionItem.marktype = 1;
                            SessionCacheManager.AddCacheModel(sessionItem);
                        }
                    }
                }
                List<SessionItem> tempsessions = SessionCacheManager.GetCacheList<SessionItem>(null, "Fkeyid");
                // The assignment is marshalled to the UI thread and skipped if the window has no
                // handle or is disposed.
                if (IsHandleCreated && !IsDisposed)
                    this.Invoke(new Action(() =>
                    {
                        msgCtrl.allsessions = tempsessions;
                    }));
            }
            catch (Exception ex)
            {
                // Any failure in the three loads or in the recent-chat step reports the full
                // exception text through the close dialog.
                JumpCloseDialog("load出错CURL:" + ex.ToString());
            }
        }

        #endregion

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted filter literal. A null value
        /// becomes an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        #region 定时检测转发消息(发送消息和界面的消息记录节目不通知转发结果)
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetTransferCount()
        {
            try
            {
                // The current ticks in the vt parameter make every request URL different.
                string url = Config.ServerURL + "kfadmin/getApiTransCount.do?FOwner=" + Config.AccountID + "&vt=" + DateTime.Now.Ticks;
                string ret = Code.RequestCommon.HttpGetData(url, "transcount");
                // The returned text is passed to the page's UpdateTransferCount on the UI thread,
                // only while the window handle exists.
                if (IsHandleCreated && !IsDisposed)
                    Invoke(new Action(() => DoExecJs(string.Format("UpdateTransferCount('{0}');", ret))));
            }
            catch (Exception ex)
            {
                JumpCloseDialog("获取转发数量出错:" + ex.ToString());
            }
        }
        #endregion

        /// <summary>
        /// Shares its body with refreshSignatureOp: both send the signature text to the page's
        /// ShowSignature.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void checkSignatureOp()
        {
            DoExecJs(string.Format("ShowSignature('{0}');", GetSignatureText()));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void refreshSignatureOp()
        {
            DoExecJs(string.Format("ShowSignature('{0}');", GetSignatureText()));
        }
        /// <summary>
        /// Sends the token text through the same ShowSignature page function used for the
        /// signature.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void getJaltaZoToken()
        {
            DoExecJs(string.Format("ShowSignature('{0}');", GetTokenText()));
        }
    }
}
