/*
 * Pulls synced chat data into local caches and pushes view updates into the embedded page's script
 * view model. RefreshMsg reads sessions, then messages, then activity tracks from SynchCommonData
 * in pages of 1000, storing each in its cache manager. It then records the highest cached ticks in
 * SynchData and, for super users, adds recent chats that are not yet cached. RefreshUnReadNotice
 * and RefreshTransfer turn cached lists into JavaScript that they run against viewModel, and they
 * check that the page document is loaded before touching the UI.
 */
using ChromeUI;
using ICSharpCode.SharpZipLib.Zip;
using JaltaZo.Properties;
using JaltaZoUI;
using Net.HtmlUI;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Text;
using WeltaLia.Code;
using WeltaLia.Code.Models;
using WeltaLia.Forms.Common;
using WeltaLia.Resources_dev;

namespace WeltaLia.Forms
{
    public partial class frmMain : Formium
    {

        /// <summary>
        /// Gets the unread notices first, then builds one script on the UI thread. For each notice
        /// the script sets the sender's TID to the notice id and adds one to their NUR count, then
        /// updates TID and NUR on either that user or `o`, depending on whether the sender or
        /// receiver equals Config.OperatorID.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshUnReadNotice()
        {
            try
            {
                int all = 0;

                List<NoticeItem> list = frmUnreadNotice.RefreshList(ref all);

                // The notice list is fetched before this check, so a closed form or an unloaded
                // page only skips the script, not the fetch.
                if (!_documentloaded || this.IsDisposed)
                    return;

                InvokeOnUIThread(() =>
                {
                    StringBuilder script = new StringBuilder();
                    // The updates sit inside `if(viewModel){...}` so nothing runs while viewModel
                    // is falsy, and uinit is called once after all per-user changes.
                    script.AppendLine("if(viewModel){");
                    foreach (NoticeItem item in list)
                    {
                        // Turns the sender into a suffix for a JavaScript variable name: Base64 of
                        // the UTF-8 bytes, with '+' to '_', '/' to '$' and padding dropped. For
                        // example, sender "ab" gives "YWI=", so the variable is u_YWI.
                        string id = Convert.ToBase64String(System.Text.UTF8Encoding.UTF8.GetBytes(item.NA_SENDER)).Replace('+', '_').Replace('/', '$').Replace("=", "");
                        script.AppendLine(string.Format("var u_{0}=viewModel.getUser('{1}');", id, item.NA_SENDER) +
                                                "if(!utils.isNull(u_" + id + ")){" +
                                                string.Format("u_" + id + ".TID({0}); u_" + id + ".NUR(u_" + id + ".NUR() + 1); {1}.TID(0); {2}.NUR({3}.NUR() + 1);", item.NA_ID, item.NA_SENDER == WeltaLia.Code.Config.OperatorID ? "u_" + id : "o", item.NA_RECEIVER == WeltaLia.Code.Config.OperatorID ? "u_" + id : "o", item.NA_SENDER.Equals(WeltaLia.Code.Config.OperatorID) ? "u" : "o") +
                                                "}");
                    }
                    script.AppendLine("viewModel.uinit()}");

                    ExecuteScript(script.ToString());
                });

            }
            catch (Exception ex)
            {
                // Errors are only logged, so the caller never sees a failure.
                LogHelper.Error("RefreshUnReadNotice(),Err:" + ex.ToString());
            }
        }
        /// <summary>
        /// Runs three paged pulls in a fixed order (sessions, messages, tracks). Each pull caches
        /// every row, then asks again from the last row's ticks while a page comes back full.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshMsg()
        {
            try
            {
                // Page size shared by all three loops. For 2500 rows the pages are 1000, 1000 and
                // 500, and the short page ends the loop.
                int take = 1000;
                long min_session_ticks = 0;
                long max_session_ticks = WeltaLia.Code.Config.LoginTicks;
                // Login time as a DateTime. Later it stamps the times of recent sessions added
                // below and is the fallback for the oldest access time.
                DateTime synch_list = new DateTime(max_session_ticks);

                //跑更新會話列表
                {
                    List<DummySessionItem> sessions = WeltaLia.Code.SynchCommonData.SynchSessions(min_session_ticks, max_session_ticks, take);
                    while (sessions != null && sessions.Count > 0)
                    {
                        foreach (DummySessionItem session in sessions)
                        {
                            // Marks the session for a new-message reminder only when reminders are
                            // on, the session belongs to this operator and its status is not 6.
                            // DS_WTO must also be below 2 with DS_TYPE not 0 or 2, or above 2 with
                            // DS_TYPE not 2. For example, WTO 1 with TYPE 1 is marked, WTO 1 with
                            // TYPE 0 is not, and WTO 2 never is.
                            if (WeltaLia.Code.Config.NewMsgRemind == 1
                                && session.DS_OPID == WeltaLia.Code.Config.OperatorID
                                && session.DS_STATUS != 6
                                && ((session.DS_WTO < 2 && session.DS_TYPE != 0 && session.DS_TYPE != 2)
                                    || (session.DS_WTO > 2 && session.DS_TYPE != 2)))
                            {
                                session.DS_SNTX = 1;
                            }

                            SessionCacheManager.AddCacheModel<DummySessionItem>(session);
                        }

                        if (sessions.Count == take)
                        {
                            min_session_ticks = sessions[sessions.Count - 1].DS_STIME;
                            sessions = WeltaLia.Code.SynchCommonData.SynchSessions(min_session_ticks, max_session_ticks, take);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                min_session_ticks = 0;
                // Messages are bounded by MsgTicks when it is positive, otherwise by login time.
                max_session_ticks = WeltaLia.Code.Config.MsgTicks > 0 ? WeltaLia.Code.Config.MsgTicks : WeltaLia.Code.Config.LoginTicks;

                //跑更新消息內容
                {
                    List<MessageItem> messages = WeltaLia.Code.SynchCommonData.SynchMsgs(min_session_ticks, max_session_ticks, take);
                    while (messages != null && messages.Count > 0)
                    {
                        // Built again for each page. It maps a session id to the time and preview
                        // text of that session's last qualifying message in page order, because
                        // later assignments overwrite earlier ones.
                        Dictionary<long, System.Tuple<long, string>> toreset_session = new Dictionary<long, System.Tuple<long, string>>();

                        EnumMsgType message_type = EnumMsgType.unknown;
                        string last_msg_body = string.Empty;
                        long create_time = 0;
                        long session_id = 0;

                        SessionItem session_status = null;
                        foreach (MessageItem msg in messages)
                        {
                            session_id = msg.SessionID;
                            message_type = (EnumMsgType)msg.MsgType;
                            last_msg_body = string.Empty;
                            create_time = 0;
                            // Each message is flagged as synced before it is cached.
                            msg.Synched = 1;

                            // Single quotes in the visitor id are doubled inside the filter text,
                            // so O'Neil becomes 'O''Neil'.
                            session_status = SessionCacheManager.GetCacheModel<SessionItem>(string.Concat("DS_UID = '", Convert.ToString(msg.VisitorID).Replace("'", "''"), "' and SS_SESSION = ", msg.SessionID));
                            if (session_status != null)
                                msg.SessionName = session_status.SS_NAME;

                            WeltaLia.Code.MessageCacheManager.AddCacheModel<MessageItem>(msg);

                            // Only visitor, operator and robot messages with content supply
                            // preview text. Other types leave the body empty and do not change the
                            // session's preview.
                            if (message_type == EnumMsgType.visitormsg || message_type == EnumMsgType.operatormsg || message_type == EnumMsgType.robotmsg)
                            {
                                if (!string.IsNullOrEmpty(msg.Content))
                                {
                                    last_msg_body = GetMessageBody(msg);
                                    create_time = msg.CreateTime;
                                }
                            }

                            if (!string.IsNullOrEmpty(last_msg_body))
                                toreset_session[session_id] = System.Tuple.Create(create_time, last_msg_body);
                        }

                        if (toreset_session.Count > 0)
                        {
                            foreach (KeyValuePair<long, System.Tuple<long, string>> kv in toreset_session)
                            {
                                // Writes the preview time and text into every cached SessionItem
                                // whose SS_SESSION matches.
                                SessionCacheManager.UpdateCacheModel<SessionItem>(
                                    new Dictionary<string, object>() { { "SS_STIME", kv.Value.Item1 }, { "SS_MSG", kv.Value.Item2 } },
                                    string.Concat("SS_SESSION = ", kv.Key)
                                    );
                            }
                        }

                        if (messages.Count == take)
                        {
                            min_session_ticks = messages[messages.Count - 1].CreateTime;
                            messages = WeltaLia.Code.SynchCommonData.SynchMsgs(min_session_ticks, max_session_ticks, take);
                        }
                        else
                        {
                            break;
                        }
                    }
                }

                min_session_ticks = 0;
                //活動記錄
                {
                    // Tracks are bounded by TrackTicks when it is positive, otherwise by login
                    // time, and paged by AC_OPTIME.
                    max_session_ticks = WeltaLia.Code.Config.TrackTicks > 0 ? WeltaLia.Code.Config.TrackTicks : WeltaLia.Code.Config.LoginTicks;

                    List<TrackItem> tracks = WeltaLia.Code.SynchCommonData.SynchTracks(min_session_ticks, max_session_ticks, take);
                    while (tracks != null && tracks.Count > 0)
                    {
                        foreach (TrackItem track in tracks)
                        {
                            WeltaLia.Code.TrackCacheManager.AddCacheModel<TrackItem>(track);
                        }

                        if (tracks.Count == take)
                        {
                            min_session_ticks = tracks[tracks.Count - 1].AC_OPTIME;
                            tracks = WeltaLia.Code.SynchCommonData.SynchTracks(min_session_ticks, max_session_ticks, take);
                        }
                        else
                        {
                            break;
                        }
                    }
                }



                // The sync markers come from the highest ticks now cached. Message and track
                // markers are then raised to at least the configured values, so a cache maximum of
                // 0 with MsgTicks 500 gives MTicks 500. STicks is not raised.
                WeltaLia.Code.SynchData.STicks = WeltaLia.Code.SessionCacheManager.GetMaxTicks<DummySessionItem>();
                WeltaLia.Code.SynchData.MTicks = WeltaLia.Code.MessageCacheManager.GetMaxTicks<MessageItem>();
                WeltaLia.Code.SynchData.TTicks = WeltaLia.Code.TrackCacheManager.GetMaxTicks<TrackItem>();

                if (WeltaLia.Code.SynchData.MTicks < WeltaLia.Code.Config.MsgTicks)
                    WeltaLia.Code.SynchData.MTicks = WeltaLia.Code.Config.MsgTicks;

                if (WeltaLia.Code.SynchData.TTicks < WeltaLia.Code.Config.TrackTicks)
                    WeltaLia.Code.SynchData.TTicks = WeltaLia.Code.Config.TrackTicks;

                //初始更新最近會話
                if (WeltaLia.Code.Config.Super == 1)
                {

                    List<RecentItem> recent = WeltaLia.Code.SynchCommonData.LoadRecentChatList(48);
                    if (recent != null && recent.Count > 0)
                    {
                        // The oldest last-access time in the cache. If it is DateTime.MinValue,
                        // login time is used instead.
                        DateTime min_stime = WeltaLia.Code.SessionCacheManager.GetSessionMinLastAccesstime();
                        if (min_stime == DateTime.MinValue)
                            min_stime = synch_list;

                        DummySessionItem ss = null;
                        int add_minutes = 0;
                        foreach (RecentItem item in recent)
                        {
                            ss = (DummySessionItem)WeltaLia.Code.SessionCacheManager.GetCacheModel<DummySessionItem>(string.Concat("DS_UID = '", Convert.ToString(item.SS_CLIENT).Replace("'", "''"), "'"));

                            // Clients that already have a cached session are skipped and do not
                            // advance add_minutes.
                            if (ss != null)
                                continue;

                            // Each added session is placed one minute earlier than the one before.
                            // With an oldest time of 10:00, three new sessions get DS_LATIME 9:59,
                            // 9:58 and 9:57 in list order.
                            add_minutes += 1;

                            //自動加入新會話
                            ss = new DummySessionItem();
                            ss.DS_CONSULT_PENDING = 0;
                            ss.DS_PTIME = synch_list;
                            ss.DS_STIME = synch_list.Ticks;
                            ss.DS_ID = Guid.NewGuid().ToString();
                            ss.DS_SESSION = item.SS_SESSION;
                            ss.DS_SRC = item.SS_SRC;
                            ss.DS_WID = item.SS_WID;
                            ss.DS_UID = item.SS_CLIENT;
                            ss.DS_NAME = item.CI_NAME;
                            ss.DS_OPID = item.SS_OPID;
                            ss.DS_STATUS = item.SS_STATUS;
                            ss.DS_OREFERER = item.SS_OREFERER;
                            ss.DS_REFERER = item.SS_REFERER;
                            ss.DS_UA = item.SS_UA;
                            ss.DS_ORDERS = item.SS_ORDERS;
                            ss.SourceName = item.ST_DESCR;
                            ss.DS_PNO = item.SS_PNO;
                            ss.DS_VIPLV = item.CI_VIPLV;
                            ss.DS_UTO = item.SS_IS1ST;
                            ss.DS_PTO = item.SS_PTO;
                            ss.DS_LASTID = item.SS_LID;
                            // Left empty when SS_LID is 0 or negative, otherwise it holds SS_LID
                            // as text.
                            ss.DS_CUHIS = item.SS_LID <= 0 ? string.Empty : item.SS_LID.ToString();
                            // Joins both referers with a comma when both are present ("a" and "b"
                            // give "a,b"), otherwise it takes whichever one is not empty.
                            ss.DS_ALLREFERER = string.IsNullOrEmpty(item.SS_OREFERER) ? item.SS_REFERER : string.IsNullOrEmpty(item.SS_REFERER) ? item.SS_OREFERER : string.Concat(item.SS_OREFERER, ",", item.SS_REFERER);
                            // A nameless visitor is named from the login clock time, so 14:05:09
                            // gives Visitor140509.
                            if (string.IsNullOrEmpty(ss.DS_NAME))
                                ss.DS_NAME = string.Concat("Visitor", ss.DS_PTIME.ToString("HHmmss"));
                            ss.DS_OPTIME = item.SS_UTIME;
                            ss.DS_MSG = GetMessageText((string)item.SS_MSG, item.SS_MSGTYPE);
                            ss.DS_UTIME = item.SS_UTIME.Ticks;
                            ss.DS_MSGTYPE = item.SS_MSGTYPE;
                            ss.DS_TYPE = item.SS_TYPE;
                            ss.DS_CTIME = synch_list;
                            ss.DS_ATIME = synch_list;
                            ss.DS_RTIME = synch_list;
                            ss.DS_ETIME = synch_list;
                            ss.DS_WTO = item.SS_WTO;
                            ss.DS_LATIME = min_stime.AddMinutes(-add_minutes);

                            // The reminder rule for added sessions differs from the one above: the
                            // status must be positive and not 6, and DS_WTO and DS_TYPE are not
                            // checked.
                            if (WeltaLia.Code.Config.NewMsgRemind == 1 && ss.DS_STATUS > 0 && ss.DS_STATUS != 6 && ss.DS_OPID == WeltaLia.Code.Config.OperatorID)
                                ss.DS_SNTX = 1;

                            WeltaLia.Code.SessionCacheManager.AddCacheModel<DummySessionItem>(ss);
                        }
                    }
                }

                List<SessionItem> allsessions = WeltaLia.Code.SessionCacheManager.GetCacheList<SessionItem>(null, "1=1");


                // Stops before any UI work when the page is not loaded or the form is disposed.
                if (!this._documentloaded || this.IsDisposed)
                    return;

                this.InvokeOnUIThread(() =>
                {
                });
            }
            catch (Exception ex)
            {
                // A failure here leaves earlier pages cached, and if it happens before the tick
                // update, SynchData keeps its old markers.
                LogHelper.Error("RefreshMsg(),Err:" + ex.ToString());
            }
        }


        /// <summary>
        /// Has no try/catch, so exceptions reach the caller. It updates the transfer count, sends
        /// the whole cached transfer list as compact JSON to viewModel.inf.TFL, and then rebuilds
        /// the transfer menu. Two items give "viewModel.inf.TFL([{...},{...}])", and a null list
        /// gives "viewModel.inf.TFL(null)".
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void RefreshTransfer()
        {
            List<TransferItem> xfers = null;

            UpdateTransferCount();

            xfers = WeltaLia.Code.SessionCacheManager.GetCacheList<TransferItem>(limit: string.Empty);

            ExecuteScript(string.Concat("viewModel.inf.TFL(", Newtonsoft.Json.JsonConvert.SerializeObject(xfers, Newtonsoft.Json.Formatting.None), ")"));

            RefreshTransferMenu();
        }
    }
}
