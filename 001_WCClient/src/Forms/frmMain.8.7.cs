/*
 * Copies sessions, messages and tracks from the server into local caches in pages of 1000, then
 * shows the cached sessions in the form's embedded page. Each feed starts at index 0 and asks for
 * the next page from the last row's ticks, stopping when a page comes back short, empty or null.
 * Messages also rewrite the digest of the session they belong to, and the highest cached ticks are
 * saved in SynchData. Work that may run off the UI thread reaches the form through BeginInvoke.
 * The other methods send transfer lists, message data and cache strings to functions in the page.
 */
using Microsoft.DirectX.DirectSound;
using Microsoft.Win32;
using MZZLib.SharpZip;
using Net.HtmlUI;
using Net.HtmlUI.Extend;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {       
        #region 同步数据
        /// <summary>
        /// Runs the whole sync in order: sessions, then messages, then tracks, then tick marks,
        /// then optional recent-chat placeholders, then the UI refresh. Each later step reads what
        /// the earlier steps cached.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void IDLSynchData()
        {
            try
            {
                // Page size for every feed. A page holding exactly this many rows means more rows
                // may follow.
                int stick = 1000;
                long sindex = 0;
                // Sessions are fetched up to the login ticks. luticks is the same instant as a
                // DateTime and stamps the placeholder sessions built further down.
                long eindex = Config.LoginTicks;
                DateTime luticks = new DateTime(eindex);

                List<DummySessionItem> sessions = SynchCommonData.SynchSessions(sindex, eindex, stick);
                while (sessions != null && sessions.Count > 0)
                {
                    foreach (DummySessionItem session in sessions)
                    {
                        bool needrepair = false;
                        // Only this operator's sessions are repaired, and only when RepairLevel is
                        // 1, unitype is not 6 and status is not 2. For example, status 3 with
                        // substatus 1 is repaired, status 1 with substatus 0 is not, and status 1
                        // with substatus 1 is.
                        if (Config.RepairLevel == 1 && session.operatorid == Config.OperatorID && session.unitype != 6 && session.status != 2)
                        {
                            if (session.status > 2)
                            {
                                needrepair = session.substatus != 2;
                            }
                            else
                            {
                                needrepair = session.substatus != 0 && session.substatus != 2;
                            }
                        }

                        if (needrepair)
                        {
                            session.Repair(1);
                        }

                        // Every session is cached, whether it was repaired or not.
                        SessionCacheManager.AddCacheModel<DummySessionItem>(session);
                    }

                    // The next page starts at the last row's lastmsgticks. A full page followed by
                    // an empty one ends through the while condition.
                    if (sessions.Count == stick)
                    {
                        sindex = sessions[sessions.Count - 1].lastmsgticks;
                        sessions = SynchCommonData.SynchSessions(sindex, eindex, stick);
                    }
                    else
                    {
                        break;
                    }
                }

                sindex = 0;
                // Messages stop at the saved MsgTicks when it is positive, and at the login ticks
                // otherwise.
                eindex = Config.MsgTicks > 0 ? Config.MsgTicks : Config.LoginTicks;

                List<MessageItem> messages = SynchCommonData.SynchMsgs(sindex, eindex, stick);
                while (messages != null && messages.Count > 0)
                {
                    // Built again for each page and keyed by session ticks. A later message
                    // overwrites an earlier one, so the last qualifying message in page order sets
                    // that session's digest.
                    Dictionary<long, Tuple<long, string>> refreshsessions = new Dictionary<long, Tuple<long, string>>();

                    EnumMsgType msgtype = EnumMsgType.unknown;
                    string summary = string.Empty;
                    long gid = 0L;
                    long ticks = 0L;

                    SessionItem sessiontemp = null;

                    foreach (MessageItem msg in messages)
                    {
                        ticks = msg.sessionticks;
                        msgtype = (EnumMsgType)msg.msgtype;
                        summary = string.Empty;
                        gid = 0L;
                        // History loaded here is stored as already read.
                        msg.readflag = 1;

                        // Session cache key is peerid@sessionticks. If that session is found, its
                        // customer name is copied onto the message before caching.
                        sessiontemp = SessionCacheManager.GetCacheModel<SessionItem>(msg.peerid + "@" + msg.sessionticks, "");
                        if (sessiontemp != null)
                        {
                            msg.customername = sessiontemp.customername;
                        }
                        MessageCacheManager.AddCacheModel<MessageItem>(msg);

                        // Only visitor, operator and robot messages with content produce a digest.
                        // A msgid that Convert.ToInt64 cannot parse throws, and the catch below
                        // then ends the whole sync.
                        if (msgtype == EnumMsgType.visitormsg || msgtype == EnumMsgType.operatormsg || msgtype == EnumMsgType.robotmsg)
                        {
                            if (!string.IsNullOrEmpty(msg.content))
                            {
                                summary = GetMsgDigest(msg);
                                gid = Convert.ToInt64(msg.msgid);
                            }
                        }

                        // An empty digest from GetMsgDigest leaves the session unchanged.
                        if (!string.IsNullOrEmpty(summary))
                        {
                            refreshsessions[ticks] = Tuple.Create(gid, summary);
                        }
                    }

                    if (refreshsessions.Count > 0)
                    {
                        foreach (var refreshsession in refreshsessions)
                        {
                            // Sets gid and summary on the cached sessions matching the filter
                            // ticks=<session ticks>.
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object> {
                                { "gid",refreshsession.Value.Item1},
                                { "summary",refreshsession.Value.Item2},
                            }, "ticks=" + refreshsession.Key);
                        }
                    }

                    // Message pages continue from the last row's ticks.
                    if (messages.Count == stick)
                    {
                        sindex = messages[messages.Count - 1].ticks;
                        messages = SynchCommonData.SynchMsgs(sindex, eindex, stick);
                    }
                    else
                    {
                        break;
                    }
                }

                sindex = 0;
                // Tracks use the saved TrackTicks when it is positive, and the login ticks
                // otherwise.
                eindex = Config.TrackTicks > 0 ? Config.TrackTicks : Config.LoginTicks;

                List<TrackItem> tracks = SynchCommonData.SynchTracks(sindex, eindex, stick);
                while (tracks != null && tracks.Count > 0)
                {
                    foreach (TrackItem track in tracks)
                    {
                        TrackCacheManager.AddCacheModel<TrackItem>(track);
                    }

                    if (tracks.Count == stick)
                    {
                        sindex = tracks[tracks.Count - 1].ticks;
                        tracks = SynchCommonData.SynchTracks(sindex, eindex, stick);
                    }
                    else
                    {
                        break;
                    }
                }

                // Stores the newest ticks per feed for later syncs.
                SynchData.STicks = SessionCacheManager.GetMaxTicks<DummySessionItem>();
                SynchData.MTicks = MessageCacheManager.GetMaxTicks<MessageItem>();
                SynchData.TTicks = TrackCacheManager.GetMaxTicks<TrackItem>();

                // Keeps the stored mark from falling below the configured one. For example, a
                // cache maximum of 500 against a MsgTicks of 800 stores 800.
                if (SynchData.MTicks < Config.MsgTicks)
                {
                    SynchData.MTicks = Config.MsgTicks;
                }

                if (SynchData.TTicks < Config.TrackTicks)
                {
                    SynchData.TTicks = Config.TrackTicks;
                }

                if (Config.RegisterLevel == 1)
                {
                    List<RecentItem> rrt = SynchCommonData.LoadRecentChatList(48);
                    if (rrt != null && rrt.Count > 0)
                    {
                        // Placeholders are timed just before the least recently accessed cached
                        // session. If that lookup returns DateTime.MinValue, the login time is
                        // used instead.
                        DateTime dti = SessionCacheManager.GetSessionMinLastAccesstime();
                        if (dti == DateTime.MinValue) dti = luticks;

                        DummySessionItem session = null;
                        int idx = 0;

                        foreach (RecentItem rti in rrt)
                        {
                            // Recent entries already cached under their id are skipped, so no
                            // duplicates are added.
                            session = SessionCacheManager.GetCacheModel<DummySessionItem>(rti.id.ToString(), "");
                            if (session != null)
                            {
                                continue;
                            }

                            // idx counts only new placeholders. The first is set one minute
                            // earlier than dti and the second two minutes earlier, so the list
                            // order is kept.
                            idx++;
                            session = new DummySessionItem();
                            session.unreadcount = 0;
                            session.createdtime = luticks;
                            session.createdticks = luticks.Ticks;
                            session.sessionid = Guid.NewGuid().ToString();
                            session.nickname = rti.nickname;
                            session.customername = rti.customername;
                            session.avatorid = rti.avatorid;
                            session.id = rti.id;
                            session.autoid = rti.autoid;
                            session.avatortype = rti.avatortype;
                            session.avatorurl = rti.avatorurl;
                            session.detail = rti.detail;
                            session.summary = rti.summary;
                            session.remark = rti.remark;
                            session.province = rti.province;
                            session.city = rti.city;
                            session.country = rti.country;
                            session.sex = rti.sex;
                            session.signature = rti.signature;
                            session.contacttype = rti.contacttype;
                            session.msgcount = rti.msgcount;
                            session.msgcounttext = rti.msgcount > 0 ? rti.msgcount.ToString() : string.Empty;
                            // Detail alone if summary is empty, summary alone if detail is empty,
                            // otherwise both joined by the separator. Detail "a" with summary "b"
                            // gives "a￥￥￥b".
                            session.digest = string.IsNullOrEmpty(rti.detail) ? rti.summary : (string.IsNullOrEmpty(rti.summary) ? rti.detail : (rti.detail + "￥￥￥" + rti.summary));
                            if (string.IsNullOrEmpty(session.autoid))
                            {
                                // Fallback id built from the numeric id as 16 hex digits. An id of
                                // 255 gives "X00000000000000FF".
                                session.autoid = "X" + session.id.ToString("X16");
                            }
                            session.lastmsgid = rti.lastmsgid;
                            session.headimage = BuildHeadImage(rti.headimgurl, rti.headimgtype);
                            session.gid = Convert.ToInt64(rti.lastmsgid);
                            session.mobile = rti.mobile;
                            session.tags = rti.tags;
                            session.acceptedtime = luticks;
                            session.updatedtime = luticks;
                            session.lastmsgtime = luticks;
                            session.endtime = luticks;
                            session.source = rti.source;
                            session.unitype = rti.unitype;
                            session.operatorid = rti.operatorid;
                            session.lastaccesstime = dti.AddMinutes(-idx);

                            // Unlike the earlier check, this one requires unitype above 0 and does
                            // not look at status.
                            if (Config.RepairLevel == 1 && session.unitype > 0 && session.unitype != 6 && session.operatorid == Config.OperatorID)
                            {
                                session.Repair(1);
                            }

                            SessionCacheManager.AddCacheModel<DummySessionItem>(session);
                        }
                    }
                }

                // The list is read here and handed to the UI thread by the closure.
                List<SessionItem> allsessions = SessionCacheManager.GetCacheList<SessionItem>();

                // BeginInvoke needs a live window handle, so nothing is posted once the form is
                // disposed or before it has a handle.
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(new Action(delegate
                    {
                        RefreshSessionList(allsessions);
                    }));
                }
            }
            catch (Exception ex)
            {
                // An exception skips every remaining step, including the list refresh.
                LogHelper.Error("IDLSynchData => " + ex.ToString());
            }
        }

        void IDLSynchTransfer()
        {
            UpdateTransferCount();

            List<TransferItem> transfers = SessionCacheManager.GetCacheList<TransferItem>(null, "");

            // The list is serialized and then turned into a single-quoted, escaped string literal,
            // so the page function receives a JSON string to parse.
            ExecuteJS("cefUpdateTransfers(" + JsonConvert.ToString(JsonConvert.SerializeObject(transfers, Formatting.None), '\'') + ")");

            RefreshTransferView();
        }

        void IDLReadMsgs()
        {
            try
            {
                // The current ticks are appended, which makes each request URL different.
                string url = Config.ServerURL + "/api/msgs/sectstamp/" + Config.AccountID + "/" + DateTime.Now.Ticks.ToString();

                string ret = RequestCommon.HttpGetData(url);
                // A null, empty or whitespace-only response is passed unchanged. A null or empty
                // one calls cefManuSendMsg with no argument.
                if (!string.IsNullOrEmpty(ret) && ret.Trim().Length > 0)
                {
                    // A body that is not valid JSON throws here, and nothing is sent to the page.
                    ret = ToJsonLiteral(ret);
                }
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(new Action(delegate
                    {
                        ExecuteJS("cefManuSendMsg(" + ret + ");");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Error("IDLReadMsgs => " + ex.ToString());
            }
        }

        /// <summary>
        /// Reparses JSON and writes it back compactly. Turning off date parsing keeps date-like
        /// strings exactly as received, instead of reformatting them as DateTime values.
        /// </summary>
        private static string ToJsonLiteral(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                reader.DateParseHandling = DateParseHandling.None;
                return JToken.ReadFrom(reader).ToString(Formatting.None);
            }
        }
        #endregion

        #region JS扩展
        /// <summary>
        ///  获取系统缓存
        /// </summary>
        void AppLaunching()
        {
            // The cache string is placed inside single quotes as the page function's argument.
            ExecuteJS("tmsaleGetCache('" + OpcClientRequestHelper.LoadNGCache() + "');");
        }

        /// <summary>
        ///  获取系统缓存
        /// </summary>
        void AppReloadCache()
        {
            // Makes the same call as AppLaunching, so a reload resends the current cache to the
            // page.
            ExecuteJS("tmsaleGetCache('" + OpcClientRequestHelper.LoadNGCache() + "');");
        }
        #endregion
    }
}
