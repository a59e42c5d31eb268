/*
 * Copies sessions, messages and visitor tracks from the server into the local caches in pages of
 * 1000, then records the newest ticks held for each kind. When OPFlag is 1 it also adds recent
 * chats missing from the cache, and it passes the session list, sorted by last message, to
 * AfterAsynSessions through BeginInvoke. The other methods serialize cached transfers into page
 * script, fetch robot update logs over HTTP and hand them to AfterAsynRobotUpdate, and push robot
 * JSON into the page.
 */
#pragma warning disable CS0168
#pragma warning disable CS0219
#pragma warning disable CS0414

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using ChromeUI;
using WCClient.Code;
using WCClient.Code.Models;
using Net.HtmlUI;
using Net.HtmlUI.CE;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        //同步聊天数据
        void AsynSessions()
        {
            // Any exception is logged and swallowed, so stages that finished before a failure keep
            // their cache writes and AfterAsynSessions is not called.
            try
            {
                // Page size, and also the paging signal: a page of exactly 1000 rows asks for
                // another, and a shorter one ends the stage.
                int limit = 1000;
                long lastticks = 0;
                // Each session request gets LoginTicks as its second argument, and OnlyTm built
                // from it later stamps the times of added recent chats.
                long onlyticks = Config.LoginTicks;
                DateTime OnlyTm = new DateTime(onlyticks);
                var sl = SynchCommonData.SynchSessions(lastticks, onlyticks, limit);
                // Paging example: 2,350 sessions arrive as 1000, 1000 and 350, so there are three
                // calls. With exactly 2000, a third call returns an empty page and the loop
                // condition ends it.
                while (sl != null && sl.Count > 0)
                {
                    foreach (var item in sl)
                    {
                        // A session is marked unread only if it is this operator's, Status is not
                        // 6, SessionType is not 2, Top is not 2, and, for types 0 and 1, Top is
                        // nonzero.
                        if (Config.MarkUnread == 1
                            && item.OpertatorID == Config.OperatorID
                            && item.Status != 6
                            && item.SessionType != 2
                            && (item.SessionType > 2 || item.Top != 0)
                            && item.Top != 2)
                        {
                            item.Unreads = 1;
                        }

                        SessionCacheManager.AddCacheModel(item);
                    }

                    if (sl.Count == limit)
                    {
                        lastticks = sl[sl.Count - 1].Ticks;
                        sl = SynchCommonData.SynchSessions(lastticks, onlyticks, limit);
                    }
                    else
                    {
                        break;
                    }
                }

                lastticks = 0;
                // Messages resume from MsgTicks when it is positive, and from LoginTicks
                // otherwise.
                onlyticks = Config.MsgTicks > 0 ? Config.MsgTicks : Config.LoginTicks;
                var msgs = SynchCommonData.SynchMsgs(lastticks, onlyticks, limit);
                while (msgs != null && msgs.Count > 0)
                {
                    // Holds one entry per visitor for this page. Later messages overwrite earlier
                    // ones, so the last qualifying message in page order becomes the preview, and
                    // each visitor gets one cache update per page.
                    Dictionary<long, Tuple<long, string>> dicmax = new Dictionary<long, Tuple<long, string>>();

                    EnumMsgType msgtype = EnumMsgType.unknown;
                    string dLastMsg = string.Empty;
                    long dCreateTicks = 0;
                    long dVisitorID = 0;
                    SessionItem scm = null;
                    foreach (var item in msgs)
                    {
                        dVisitorID = item.VisitorID;
                        msgtype = (EnumMsgType)item.MsgType;
                        dLastMsg = string.Empty;
                        dCreateTicks = 0;

                        // Every synced message is stored with Status 1.
                        item.Status = 1;

                        // Takes the name from the cached session that matches both session and
                        // visitor. If none matches, the received SessionName stays.
                        scm = SessionCacheManager.GetCacheModel<SessionItem>("WHERE SessionID=" + item.SessionID + " AND VisitorID=" + item.VisitorID, "");
                        if (scm != null)
                        {
                            item.SessionName = scm.SessionName;
                        }

                        MessageCacheManager.AddCacheModel(item);

                        // Only visitor, operator and robot messages with text set the preview.
                        // Other types are cached without touching the session.
                        if (msgtype == EnumMsgType.visitormsg || msgtype == EnumMsgType.operatormsg || msgtype == EnumMsgType.robotmsg)
                        {
                            if (string.IsNullOrEmpty(item.ChatText) == false)
                            {
                                dLastMsg = GetMessageText(item);
                                dCreateTicks = item.CreateTime.Ticks;
                            }
                        }

                        if (string.IsNullOrEmpty(dLastMsg) == false)
                        {
                            dicmax[dVisitorID] = Tuple.Create(dCreateTicks, dLastMsg);
                        }
                    }

                    if (dicmax.Count > 0)
                    {
                        foreach (var item in dicmax)
                        {
                            // The filter uses VisitorID alone, so every cached session of that
                            // visitor gets the same preview and ticks.
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>()
                            {
                                {"CreateTicks",item.Value.Item1},
                                {"LastMessage",item.Value.Item2}
                            }, "WHERE VisitorID=" + item.Key);
                        }
                    }

                    if (msgs.Count == limit)
                    {
                        lastticks = msgs[msgs.Count - 1].Ticks;
                        msgs = SynchCommonData.SynchMsgs(lastticks, onlyticks, limit);
                    }
                    else
                    {
                        break;
                    }
                }

                lastticks = 0;
                // Tracks follow the same paging, resuming from TrackTicks when it is positive.
                onlyticks = Config.TrackTicks > 0 ? Config.TrackTicks : Config.LoginTicks;
                var tracks = SynchCommonData.SynchTracks(lastticks, onlyticks, limit);
                while (tracks != null && tracks.Count > 0)
                {
                    foreach (var item in tracks)
                    {
                        TrackCacheManager.AddCacheModel(item);
                    }

                    if (tracks.Count == limit)
                    {
                        lastticks = tracks[tracks.Count - 1].Ticks;
                        tracks = SynchCommonData.SynchTracks(lastticks, onlyticks, limit);
                    }
                    else
                    {
                        break;
                    }
                }

                // These high-water marks are read from the caches after all three stages.
                SynchData.STicks = SessionCacheManager.GetMaxTicks<DummySessionItem>();
                SynchData.MTicks = MessageCacheManager.GetMaxTicks<MessageItem>();
                SynchData.TTicks = TrackCacheManager.GetMaxTicks<TrackItem>();

                // The message and track marks never fall below the configured ticks, so a thinner
                // cache cannot move the next sync back. Sessions have no such floor.
                if (SynchData.MTicks < Config.MsgTicks)
                {
                    SynchData.MTicks = Config.MsgTicks;
                }

                if (SynchData.TTicks < Config.TrackTicks)
                {
                    SynchData.TTicks = Config.TrackTicks;
                }


                if (Config.OPFlag == 1)
                {
                    var rcs = SynchCommonData.LoadRecentChatList(48);
                    if (rcs != null && rcs.Count > 0)
                    {
                        // Holds the earliest last-access time in the cache, despite its name. It
                        // falls back to the login time when the query returns MinValue.
                        DateTime maxTm = SessionCacheManager.GetSessionMinLastAccesstime();
                        if (maxTm == DateTime.MinValue) maxTm = OnlyTm;

                        DummySessionItem smodel = null;
                        int unread = 0;

                        foreach (var model in rcs)
                        {
                            // Skips chats that already exist as a type-2 session with the same
                            // SessionID.
                            smodel = SessionCacheManager.GetCacheModel<DummySessionItem>("WHERE SessionID=" + model.SessionId + " AND SessionType=2", "");
                            if (smodel != null)
                            {
                                continue;
                            }

                            // Counts only inserted chats. The first one gets LastOnlineTime of
                            // maxTm minus 1 minute, the second minus 2, and so on, so each sorts
                            // before the cached ones and before the previous insert.
                            unread++;
                            smodel = new DummySessionItem();

                            smodel.Top = 0;
                            smodel.CreateTime = OnlyTm;
                            smodel.CreateTicks = OnlyTm.Ticks;
                            smodel.AppKey = AppInfo.AppKey;
                            smodel.OpertatorID = model.OperatorID;
                            smodel.AccountID = model.AccountID;
                            smodel.VisitorID = model.VisitorID;
                            smodel.SessionID = model.SessionId;

                            smodel.VisitorName = model.VisitorName;

                            smodel.IP = model.IP;
                            smodel.Browser = model.Browser;
                            smodel.Provinces = model.Provinces;
                            smodel.City = model.City;
                            smodel.OS = model.OS;
                            smodel.Visits = model.Visits;
                            smodel.OPFrom = model.OPFrom;
                            smodel.DomainName = model.DomainName;
                            smodel.LastPageUrl = model.LastPageUrl;
                            smodel.Referrer = model.Referrer;
                            smodel.SearchKey = model.SearchKey;

                            smodel.Status = model.Status;
                            // Gives empty text for Status 0 or below, and the number as text
                            // otherwise.
                            smodel.StatusText = model.Status <= 0 ? string.Empty : model.Status.ToString();
                            // Uses Provinces alone, City alone, or both joined by a space. If both
                            // are empty, Area is City's empty or null value.
                            smodel.Area = string.IsNullOrEmpty(model.Provinces) ? model.City
                                : string.IsNullOrEmpty(model.City) ? model.Provinces
                                : model.Provinces + " " + model.City;

                            if (string.IsNullOrEmpty(smodel.VisitorName))
                            {
                                // Falls back to an opening bracket plus the ID padded to at least
                                // four digits, e.g. 42 gives "[0042".
                                smodel.VisitorName = "[" + smodel.VisitorID.ToString("0000");
                            }

                            smodel.LastMessageTime = model.LastTime;
                            smodel.LastMessage = GetMessagePreview((string)model.LastMsg, model.LastMsgType);
                            smodel.LastMessageTicks = model.LastTime.Ticks;
                            smodel.VisitorTag = model.VisitorTag;
                            smodel.Level = model.Level;

                            // The recent-chat record supplies no visit times, so all of them take
                            // the login time.
                            smodel.VisitorTime = OnlyTm;
                            smodel.StartTime = OnlyTm;
                            smodel.AcceptTime = OnlyTm;
                            smodel.EndTime = OnlyTm;
                            smodel.Remark = model.Remark;
                            smodel.LastOnlineTime = maxTm.AddMinutes(-unread);

                            // Unlike the synced sessions, this rule ignores Top and SessionType
                            // and requires a positive Status.
                            if (Config.MarkUnread == 1
                                && smodel.Status > 0
                                && smodel.Status != 6
                                && smodel.OpertatorID == Config.OperatorID)
                            {
                                smodel.Unreads = 1;
                            }

                            SessionCacheManager.AddCacheModel(smodel);
                        }
                    }
                }

                // Read after all writes, so added chats are included, newest last message first.
                List<SessionItem> allsessions = SessionCacheManager.GetCacheList<SessionItem>(null, "ORDER BY LastMessageTicks DESC");

                // BeginInvoke would fail without a live handle. Returning here skips the UI
                // update, but the caches are already filled.
                if (this.IsHandleCreated == false || this.IsDisposed)
                {
                    return;
                }

                // Queues the UI update on the form's thread and returns without waiting.
                BeginInvoke(new Action(() => AfterAsynSessions(allsessions)));
            }
            catch (Exception ex)
            {
                Helper.ErrorLog("AsynSessions" + ex.ToString());
            }
        }

        //刷新传输列表
        void AsynTransfers()
        {
            UpdateTransferCount();

            // Transfers come from the session cache. The full list is serialized into one JSON
            // array literal that is passed straight into the loadTransfers call.
            List<TransferItem> items = SessionCacheManager.GetCacheList<TransferItem>(null, "");

            var json = JsonConvert.SerializeObject(items, Formatting.None);
            ExecuteJavaScript("loadTransfers(" + json + ")");

            // Runs after the page has been given the transfer list.
            RobotSaveCheck();
        }

        //查询机器人更新
        void AsynRobotUpdate()
        {
            try
            {
                // The current ticks make each request URL different.
                string url = Config.ServerURL + "/robot/gitrobotlogs/" +
                    "?accountid=" + Config.AccountID +
                        "&version=" + DateTime.Now.Ticks;

                string ret = RequestCommon.HttpGetData(url);

                // Same guard as the session sync: without a live handle the response is dropped.
                if (this.IsHandleCreated == false || this.IsDisposed)
                {
                    return;
                }

                // The raw response, whatever it is, is passed unchanged to AfterAsynRobotUpdate on
                // the UI thread.
                BeginInvoke(new Action(() => AfterAsynRobotUpdate(ret)));
            }
            catch (Exception ex)
            {
                Helper.ErrorLog("AsynRobotUpdate" + ex.ToString());
            }
        }

        //执行脚本
        void ExecuteRobotScript()
        {
            // The robot JSON is placed directly into the script text, so it must form a valid
            // literal for loadRobots.
            ExecuteJavaScript("loadRobots(" + RobotHelper.GetRobotJson() + ")");
        }
    }
}
