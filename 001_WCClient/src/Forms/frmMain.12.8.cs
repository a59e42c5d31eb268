/*
 * Applies one batch of synchronized data, held in the `data` field, to the local session, message,
 * operator and track caches, then passes the result to the form's UI thread. Sessions are merged
 * first. Messages are then dispatched by type into per-session and per-operator column updates and
 * into reminder and unread lists. Tracks are added last. The touched sessions and operators are
 * then re-read from cache into a `SyncState2`, and `ApplyUpdates` is queued on `form` through
 * `BeginInvoke`, so the UI step only starts after every cache write for the batch has finished.
 */
using System;
using System.Collections.Generic;


using System.Windows.Forms;
using Net.HtmlUI;

using ChromeUI;
using WCClient.Code;
using Newtonsoft.Json;
using WCClient.Code.Models;
using WCClient.Code.Common;
using WCClient.Code.Data;
using System.Drawing.Drawing2D;
using System.Management;
using NPOI.HSSF.UserModel;
using NPOI.HPSF;
using NPOI.XSSF.UserModel;
using NPOI.POIFS.FileSystem;
using NPOI.SS.UserModel;
using System.Linq;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private sealed partial class SyncState
        {
            /// <summary>
            /// Works in passes: sessions, then messages, then tracks, then a re-read of whatever
            /// changed. All results go into one new `SyncState2`. An exception at any point is
            /// logged and ends the method, so the UI hand-off for that batch never happens, while
            /// the cache writes made before the exception remain.
            /// </summary>
            internal void ApplyData()
            {
                try
                {
                    // `SyncState2` is the hand-off object and `parent` links it back to this
                    // instance. Every list starts empty and is only appended to here, each append
                    // guarded by `Contains`, so each id appears at most once per batch.
                    SyncState2 state = new SyncState2();
                    state.parent = this;
                    state.chatremind = new List<string>();
                    state.msgremind = new List<string>();
                    state.visitorremind = new List<string>();
                    state.waitremind = new List<string>();
                    state.modifysessions = new List<string>();
                    state.modifymsgs = new List<long>();
                    state.modifytracks = new List<long>();
                    // Collects the ids of operators whose cache rows were written by operator
                    // status messages; it stays local and is turned into `state.updateoperators`
                    // at the end.
                    List<long> lsIds = new List<long>();
                    state.senswordstips = new List<Code.Models.SensWordsTipItem>();
                    long opeid = 0;
                    OperatorItem opeitem = null;
                    // Keyed by session id, so several chat messages for one session in the same
                    // batch fold into a single unread entry.
                    state.unreads = new Dictionary<string, UnreadMessage>();
                    SessionItem si;
                    // Session pass: runs only when the batch carries at least one session.
                    if (data.sessions != null && data.sessions.Count > 0)
                    {
                        DummySessionItem di = null;
                        foreach (var item in data.sessions)
                        {
                            // The second argument is the same string that is later used as a
                            // `sessiondata` key in the `AutoSwitch` branch. The returned item is
                            // only used for the reminder test below.
                            di = SessionCacheManager
                                    .MergeSessionCacheModel<DummySessionItem>(item,
                                            "description = 'async'"
                                     );

                            //刷新状态
                            if (!state.modifysessions.Contains(item.id))
                                state.modifysessions.Add(item.id);

                            // A visitor reminder is raised only when the merge returned null, the
                            // incoming status is 1 and the operator lacks permission flag k34.
                            // Every incoming session id is queued for refresh whatever the merge
                            // returns.
                            if (di == null && item.status == 1
                                 && !Config.Permission
                                 .HasPermissionFlag(EnumOperatorPermission.k34))
                            {
                                if (!state.visitorremind.Contains(item.id))
                                    state.visitorremind.Add(item.id);
                            }
                        }
                    }
                    // `si` is reset so the message loop never sees a value left from earlier.
                    si = null;
                    if (data.msgs != null && data.msgs.Count > 0)
                    {
                        // These buffers, and the locals below, are allocated once and reused for
                        // every message. Only the keys a case sets get written to the cache, so
                        // columns the message does not touch keep their cached values.
                        Dictionary<string, object> sessiondata = new Dictionary<string, object>();
                        Dictionary<string, object> operdata = new Dictionary<string, object>();
                        EnumMsgType mt = EnumMsgType.unknown;
                        string x = string.Empty;
                        bool y = false;
                        DummySessionItem os = null;
                        VisitorStatusMsg vst = null;
                        InviteActMsg dpv = null;
                        InviteActMsg frm = null;
                        List<string> kw = null;
                        foreach (MessageItem item in data.msgs)
                        {
                            // Clearing here is required; without it, keys from the previous
                            // message would be written again for this one.
                            sessiondata.Clear();
                            operdata.Clear();
                            mt = (EnumMsgType)item.msgtype;
                            x = string.Empty;
                            y = false;
                            // The session is looked up by both record id and cid. If no cached
                            // session matches, `si` stays null and most cases below skip the
                            // message.
                            si = SessionCacheManager.GetCacheModel<SessionItem>(
                                string.Format("{0}='{1}' and {2}='{3}'", Common.FieldNames.RecID, item.objid, Common.FieldNames.cid, item.cid),
                                ""
                            );

                            // Storage runs before the switch, so a message that is unsaved
                            // (`savestate` 0) or of raw type 7 or 9 is cached even when its case
                            // later skips it with `continue`. `sessionid` is only filled in when
                            // the cached session was found.
                            if (item.savestate == 0 || item.msgtype == 7 || item.msgtype == 9)
                            {
                                if (si != null)
                                    item.sessionid = si.id;
                                MessageCacheManager.AddCacheModel<MessageItem>(item);
                            }

                            // Cases that end in `break` go on to the shared session and operator
                            // writes after the switch. Cases that end in `continue` skip those
                            // writes, so their own handler call must do all the work.
                            switch (mt)
                            {
                                case EnumMsgType.visitormsg:
                                    if (si == null)
                                        continue;
                                    sessiondata["lastmsgtime"] = item.when;
                                    sessiondata["recentvisittime"] = item.when;
                                    x = form.GetMessageText(item);
                                    sessiondata["lastmsg"] = x;
                                    sessiondata["lastmsgtick"] = DataConverter.DateTimeToTimeStamp(item.when);
                                    // `y` means the session is assigned to the current operator.
                                    y = si.operatorid == Config.OperatorID;
                                    // Unread folding example: three visitor messages with sender 0
                                    // in the operator's own session give count 1, then 2, then 3.
                                    // `lastmessage` ends as the third message's text, and
                                    // `lastcid` keeps the first message's cid because it is only
                                    // set when the entry is created.
                                    if (!state.unreads.ContainsKey(si.id))
                                    {
                                        state.unreads.Add(si.id, new UnreadMessage() { sessionid = si.id, lastcid = item.cid, count = (item.sender == 0 && y) ? 1 : 0, lastmessage = x });
                                    }
                                    else
                                    {
                                        if (item.sender == 0 && y)
                                            state.unreads[si.id].count += 1;
                                        state.unreads[si.id].lastmessage = x;
                                    }
                                    // Visitor messages always set direction 1. The time fields are
                                    // overwritten by each message, so the last message of the
                                    // session in batch order wins.
                                    state.unreads[si.id].direction = 1;
                                    state.unreads[si.id].lasttime = item.when.ToString("yyyy-MM-dd HH:mm:ss");
                                    state.unreads[si.id].lasttick = DataConverter.DateTimeToTimeStamp(item.when);

                                    // The message reminder is keyed by `msgid`, not cid, and is
                                    // raised only for the operator's own sessions.
                                    if (si.operatorid == Config.OperatorID)
                                    {
                                        if (!state.msgremind.Contains(item.msgid))
                                            state.msgremind.Add(item.msgid);
                                    }

                                    // All five conditions must hold before the message is
                                    // translated: session status not 2, source 0, the
                                    // `TranslateVMsg` setting on, `NeedTranslate` true and account
                                    // permission flag k32.
                                    if (si.status != 2 && item.source == 0
                                        && Config.UserSetting.TranslateVMsg == 1
                                        && TranslateHelper.NeedTranslate(item.msg)
                                        && Config.AccountPermission.HasPermissionFlag(EnumAccountPermission.k32))
                                    {
                                        TranslateHelper.Translate(item);
                                    }

                                    // Robot assistance loads answers only for a source-0 message
                                    // in the operator's own session, and only when that session is
                                    // the one currently selected.
                                    if (Config.UserSetting.RoboAssisted == 1 && item.source == 0
                                        && si.operatorid == Config.OperatorID
                                        && string.Compare(AppGlobal.CurrentSelected, si.id) == 0)
                                    {
                                        form.LoadQuestionAnswers(item.msg);
                                    }

                                    // `notreadcount` is raised only for the operator's own session
                                    // when it is not the selected one or nothing is selected. The
                                    // new value is the cached `si.notreadcount` read at the top of
                                    // this iteration plus one.
                                    if (y && (string.IsNullOrEmpty(AppGlobal.CurrentSelected) || string.Compare(AppGlobal.CurrentSelected, si.id) != 0))
                                    {
                                        sessiondata["notreadcount"] = si.notreadcount + 1;
                                    }

                                    // The sensitive-word check needs the feature enabled and a
                                    // non-empty word list. It then applies when the configured
                                    // group or operator is the current one, or when
                                    // `SensAttCurrent` is 1 and the session is the operator's own.
                                    if (Config.SensAttEnable == 1 && !string.IsNullOrEmpty(Config.SensAttWords))
                                    {
                                        if (Config.SensAttGroup == Config.GroupID
                                            || Config.SensAttOperator == Config.OperatorID
                                            || (y && Config.SensAttCurrent == 1))
                                        {
                                            // Each message that matches adds one tip, with the
                                            // matched keywords joined by commas and the tip's
                                            // `cid` set from the message's `msgid`.
                                            kw = Common.CheckData.MatchKeyWords(item.msg, Config.SensAttWords);
                                            if (kw != null && kw.Count > 0)
                                            {
                                                state.senswordstips.Add(new Code.Models.SensWordsTipItem() { sessionid = si.id, cid = item.msgid, sessionname = si.displayname, keywords = string.Join(",", kw) });
                                            }
                                        }
                                    }
                                    break;
                                case EnumMsgType.operatormsg:
                                case EnumMsgType.robotmsg:
                                    if (si == null)
                                        continue;
                                    sessiondata["lastmsgtime"] = item.when;
                                    x = form.GetMessageText(item);
                                    sessiondata["lastmsg"] = x;
                                    sessiondata["lastmsgtick"] = DataConverter.DateTimeToTimeStamp(item.when);
                                    // `y` is true only when the session has status 2, the current
                                    // operator is its helper or owner, and the message's
                                    // `operatorid` string differs from the current id rendered
                                    // with `ToString`. So this counts as unread only for operators
                                    // other than the sender.
                                    y = si.status == 2
                                        && (si.helperid == Config.OperatorID || si.ownerid == Config.OperatorID)
                                        && string.Compare(item.operatorid, Config.OperatorID.ToString()) != 0;
                                    // Same unread folding as for visitor messages, except the
                                    // count condition is `y` alone, with no sender test.
                                    if (!state.unreads.ContainsKey(si.id))
                                    {
                                        state.unreads.Add(si.id, new UnreadMessage() { sessionid = si.id, lastcid = item.cid, count = y ? 1 : 0, lastmessage = x });
                                    }
                                    else
                                    {
                                        if (y)
                                            state.unreads[si.id].count += 1;
                                        state.unreads[si.id].lastmessage = x;
                                    }
                                    state.unreads[si.id].lasttime = item.when.ToString("yyyy-MM-dd HH:mm:ss");
                                    state.unreads[si.id].lasttick = DataConverter.DateTimeToTimeStamp(item.when);
                                    // `y` also picks the direction and timestamp: 1 with
                                    // `recentvisittime` when true, 2 with `recentreplytime` when
                                    // false, so the sender's own messages are recorded as replies.
                                    if (y)
                                    {
                                        state.unreads[si.id].direction = 1;
                                        sessiondata["recentvisittime"] = item.when;
                                    }
                                    else
                                    {
                                        state.unreads[si.id].direction = 2;
                                        sessiondata["recentreplytime"] = item.when;
                                    }
                                    if (y && (string.IsNullOrEmpty(AppGlobal.CurrentSelected) || string.Compare(AppGlobal.CurrentSelected, si.id) != 0))
                                    {
                                        sessiondata["notreadcount"] = si.notreadcount + 1;
                                    }
                                    break;
                                // Deletes every cached message of type 9 whose record id matches,
                                // not just one entry. The cid is queued so the UI refreshes it.
                                case EnumMsgType.visitorininputting:
                                    if (si == null)
                                        continue;
                                    sessiondata["lastmsgtime"] = item.when;
                                    if (!state.modifymsgs.Contains(item.cid))
                                        state.modifymsgs.Add(item.cid);
                                    MessageCacheManager.RemoveCacheModel<MessageItem>(
                                        string.Format("{0}='{1}' and {2} in ({3})", Common.FieldNames.RecID, item.objid, Common.FieldNames.msgtype, 9));
                                    break;
                                // Mirrors the case above but deletes cached messages of type 7 for
                                // the record.
                                case EnumMsgType.visitorininputend:
                                    if (si == null)
                                        continue;
                                    sessiondata["lastmsgtime"] = item.when;
                                    if (!state.modifymsgs.Contains(item.cid))
                                        state.modifymsgs.Add(item.cid);
                                    MessageCacheManager.RemoveCacheModel<MessageItem>(
                                        string.Format("{0}='{1}' and {2} in ({3})", Common.FieldNames.RecID, item.objid, Common.FieldNames.msgtype, 7));
                                    break;
                                case EnumMsgType.operatorinvitechat:
                                    if (si == null)
                                        continue;
                                    sessiondata["lastmsgtime"] = item.when;
                                    // `additivedata` holds `InviteActMsg` JSON. The inviting
                                    // operator's columns are only written when that data is
                                    // present and deserializes to a non-null object.
                                    if (!string.IsNullOrEmpty(item.additivedata))
                                    {
                                        dpv = JsonConvert.DeserializeObject<InviteActMsg>(item.additivedata);
                                        if (dpv != null)
                                        {
                                            sessiondata["inviteoperatorid"] = dpv.operatorid;
                                            sessiondata["inviteoperatorname"] = dpv.operatorname;
                                        }
                                    }
                                    if (!state.modifymsgs.Contains(item.cid))
                                        state.modifymsgs.Add(item.cid);
                                    break;
                                // All four end-of-chat types delete both type 7 and type 9
                                // messages for the record. The countdown is cancelled only for
                                // `systemclosechat` and `visitorendchat`.
                                case EnumMsgType.operatorclosechat:
                                case EnumMsgType.systemclosechat:
                                case EnumMsgType.operatorefusechat:
                                case EnumMsgType.visitorendchat:
                                    if (si == null)
                                        continue;
                                    sessiondata["lastmsgtime"] = item.when;
                                    if (!state.modifymsgs.Contains(item.cid))
                                        state.modifymsgs.Add(item.cid);
                                    MessageCacheManager.RemoveCacheModel<MessageItem>(
                                        string.Format("{0}='{1}' and {2} in ({3},{4})", Common.FieldNames.RecID, item.objid, Common.FieldNames.msgtype, 7, 9));
                                    if (mt == EnumMsgType.systemclosechat || mt == EnumMsgType.visitorendchat)
                                        form.CancelCountDown(si.id);
                                    break;
                                // The only case that loads a missing session. It fetches the
                                // session with `SynchCommonData.GetSession`, adds it to the cache,
                                // then looks it up again by record id alone, without the cid. If
                                // either step finds nothing, the message is skipped.
                                case EnumMsgType.visitorstatuschange:
                                    if (si == null)
                                    {
                                        os = SynchCommonData.GetSession(item.cid, item.objid);
                                        if (os == null)
                                            continue;
                                        SessionCacheManager.AddCacheModel<DummySessionItem>(os);
                                        si = SessionCacheManager.GetCacheModel<SessionItem>(
                                            string.Format("{0}='{1}'", Common.FieldNames.RecID, item.objid),
                                            ""
                                        );
                                        if (si == null)
                                            continue;
                                    }
                                    sessiondata["lastmsgtime"] = item.when;
                                    sessiondata["recentvisittime"] = item.when;
                                    sessiondata["recentreplytime"] = item.when;
                                    // `item.msg` carries the `VisitorStatusMsg` JSON for this
                                    // case. All three timestamps are set to the message time
                                    // first.
                                    vst = JsonConvert.DeserializeObject<VisitorStatusMsg>(item.msg);
                                    // With `AutoSwitch` on and new status 3, the column named by
                                    // the same string passed to `MergeSessionCacheModel` is set to
                                    // 1 when the accepting operator is the current one, otherwise
                                    // 0.
                                    if (Config.UserSetting.AutoSwitch == 1 && vst.status == 3)
                                    {
                                        sessiondata["description = 'async'"] = vst.operatorid == Config.OperatorID ? 1 : 0;
                                    }
                                    if (!state.modifysessions.Contains(si.id))
                                        state.modifysessions.Add(si.id);
                                    sessiondata["status"] = vst.status;
                                    // Status 3 records the accepting operator and appends the name
                                    // and id to the comma lists. Status 4 appends to the
                                    // left-operator lists. Any other status clears the operator to
                                    // 0 and an empty name.
                                    if (vst.status == 3)
                                    {
                                        sessiondata["acceptoperatorid"] = vst.operatorid;
                                        sessiondata["operatorid"] = vst.operatorid;
                                        sessiondata["operatorname"] = vst.operatorname;
                                        sessiondata["visitorinfo"] = vst.visitorinfo;
                                        sessiondata["operatornames"] = Common.StringHelper.MergeString(si.operatornames, vst.operatorname, ",");
                                        sessiondata["operatorids"] = Common.StringHelper.MergeString(si.operatorids, vst.operatorid.ToString(), ",");
                                        // A chat reminder is raised only when the current operator
                                        // is the one who accepted.
                                        if (Config.OperatorID == vst.operatorid && !state.chatremind.Contains(si.id))
                                            state.chatremind.Add(si.id);
                                    }
                                    else if (vst.status == 4)
                                    {
                                        sessiondata["operatorid"] = vst.operatorid;
                                        sessiondata["operatorname"] = vst.operatorname;
                                        sessiondata["leftoperatornames"] = Common.StringHelper.MergeString(si.leftoperatornames, vst.operatorname, ",");
                                        sessiondata["leftoperatorids"] = Common.StringHelper.MergeString(si.leftoperatorids, vst.operatorid.ToString(), ",");
                                    }
                                    else
                                    {
                                        sessiondata["operatorid"] = 0;
                                        sessiondata["operatorname"] = string.Empty;
                                        if (vst.status == 2)
                                        {
                                            // For status 2, a wait reminder is raised when the
                                            // operator lacks flag k54, or when the current id
                                            // appears in `operatorids`. The `IndexOf` test
                                            // searches the comma list as plain text: `"5,12"` with
                                            // current id 12 is found.
                                            if (!Config.Permission.HasPermissionFlag(EnumOperatorPermission.k54)
                                                || (!string.IsNullOrEmpty(si.operatorids) && si.operatorids.IndexOf(Config.OperatorID.ToString()) > -1))
                                            {
                                                if (!state.waitremind.Contains(si.id))
                                                    state.waitremind.Add(si.id);
                                            }
                                        }
                                    }
                                    break;
                                // Needs no session. It fills `operdata` (status from `msg`, and
                                // substatus from `additivedata` when present), which the operator
                                // write after the switch applies. `sessiondata` stays empty, so no
                                // session write occurs.
                                case EnumMsgType.operatorstatuschange:
                                    operdata["status"] = DataConverter.StringToInt32(item.msg);
                                    form.HandleChatMessage(item);
                                    if (!string.IsNullOrEmpty(item.additivedata))
                                        operdata["substatus"] = DataConverter.StringToInt32(item.additivedata);
                                    break;
                                // Handled like a visitor message, but the raw `item.msg` is used
                                // as the text instead of `GetMessageText`, and there is no
                                // translation, robot or sensitive-word step.
                                case EnumMsgType.operatortransferchat:
                                    if (si == null)
                                        continue;
                                    sessiondata["lastmsgtime"] = item.when;
                                    x = item.msg;
                                    sessiondata["lastmsg"] = x;
                                    sessiondata["lastmsgtick"] = DataConverter.DateTimeToTimeStamp(item.when);
                                    y = si.operatorid == Config.OperatorID;
                                    if (!state.unreads.ContainsKey(si.id))
                                    {
                                        state.unreads.Add(si.id, new UnreadMessage() { sessionid = si.id, lastcid = item.cid, count = (item.sender == 0 && y) ? 1 : 0, lastmessage = x });
                                    }
                                    else
                                    {
                                        if (item.sender == 0 && y)
                                            state.unreads[si.id].count += 1;
                                        state.unreads[si.id].lastmessage = x;
                                    }
                                    state.unreads[si.id].direction = 1;
                                    state.unreads[si.id].lasttime = item.when.ToString("yyyy-MM-dd HH:mm:ss");
                                    state.unreads[si.id].lasttick = DataConverter.DateTimeToTimeStamp(item.when);
                                    if (si.operatorid == Config.OperatorID)
                                    {
                                        if (!state.msgremind.Contains(item.msgid))
                                            state.msgremind.Add(item.msgid);
                                    }
                                    if (y && (string.IsNullOrEmpty(AppGlobal.CurrentSelected) || string.Compare(AppGlobal.CurrentSelected, si.id) != 0))
                                    {
                                        sessiondata["notreadcount"] = si.notreadcount + 1;
                                    }
                                    break;
                                // The handler does all the work here, so `continue` skips the
                                // shared writes. The same applies to the other cases ending in
                                // `continue`.
                                case EnumMsgType.modvisitor:
                                    form.ProcessCustomMessage(item);
                                    continue;
                                case EnumMsgType.clearsession:
                                    form.LoadSessionList(item.msg);
                                    continue;
                                case EnumMsgType.visitorrefuseinvite:
                                    if (si == null)
                                        continue;
                                    sessiondata["lastmsgtime"] = item.when;
                                    if (!string.IsNullOrEmpty(item.additivedata))
                                    {
                                        frm = JsonConvert.DeserializeObject<InviteActMsg>(item.additivedata);
                                        if (frm != null)
                                        {
                                            sessiondata["refuseoperatorid"] = frm.operatorid;
                                            sessiondata["refuseoperatorname"] = frm.operatorname;
                                        }
                                    }
                                    if (!state.modifymsgs.Contains(item.cid))
                                        state.modifymsgs.Add(item.cid);
                                    break;
                                // Stores the score parsed from `msg` and the raw `scoredata`.
                                // Unlike most session cases, it does not touch `lastmsgtime`.
                                case EnumMsgType.operatorevaluatechat:
                                    if (si == null)
                                        continue;
                                    sessiondata["score"] = DataConverter.StringToInt32(item.msg);
                                    sessiondata["scoredata"] = item.additivedata;
                                    break;
                                case EnumMsgType.mpsubscribe:
                                case EnumMsgType.mpunsubscribe:
                                    if (si == null)
                                        continue;
                                    // Within these two types, raw type value 36 writes 0 and the
                                    // other writes 1.
                                    sessiondata["subscribe"] = item.msgtype == 36 ? 0 : 1;
                                    if (!state.modifysessions.Contains(si.id))
                                        state.modifysessions.Add(si.id);
                                    break;
                                case EnumMsgType.lmstatuschange:
                                    form.RefreshLmState();
                                    continue;
                                case EnumMsgType.wostatuschange:
                                    form.NotifyMessageReceived(item);
                                    continue;
                                // No session check here. Because `sessiondata` stays empty, only
                                // the cid is queued and no session columns change.
                                case EnumMsgType.undomsg:
                                    form.RemoveMessageFromCache(item);
                                    if (!state.modifymsgs.Contains(item.cid))
                                        state.modifymsgs.Add(item.cid);
                                    break;
                                case EnumMsgType.notification:
                                    form.DispatchMessageOnUi(item);
                                    continue;
                                // Both push results need a cached session and are passed to the
                                // form together with the raw type. The shared writes are skipped.
                                case EnumMsgType.pushfail:
                                case EnumMsgType.pushsuccess:
                                    if (si == null)
                                        continue;
                                    form.UpdateMessageSendState(item.msg, item.msgtype, si);
                                    continue;
                                // `si` is passed even when it is null, and the cid is queued
                                // either way.
                                case EnumMsgType.blockstatuschange:
                                    form.UpdateSessionBlockStatus(item, si);
                                    if (!state.modifymsgs.Contains(item.cid))
                                        state.modifymsgs.Add(item.cid);
                                    break;
                                case EnumMsgType.ctagchange:
                                    form.SaveSessionMessage(item);
                                    break;
                                // The form updates the session itself; here it is only queued for
                                // the refresh list.
                                case EnumMsgType.modbaseinfo:
                                    if (si == null)
                                        continue;
                                    form.UpdateSessionFromMessage(item);
                                    if (!state.modifysessions.Contains(si.id))
                                        state.modifysessions.Add(si.id);
                                    break;
                                case EnumMsgType.modrefer:
                                    if (si == null)
                                        continue;
                                    sessiondata["referer"] = item.msg;
                                    if (!state.modifysessions.Contains(si.id))
                                        state.modifysessions.Add(si.id);
                                    break;
                                // Unlisted types that match a session only bump `lastmsgtime` and
                                // queue their cid.
                                default:
                                    if (si == null)
                                        continue;
                                    sessiondata["lastmsgtime"] = item.when;
                                    if (!state.modifymsgs.Contains(item.cid))
                                        state.modifymsgs.Add(item.cid);
                                    break;
                            }

                            // Shared session write. Along with the cids queued by the case, it
                            // queues the session's `lastcid` as read at the top of this iteration.
                            // The update is filtered by record id only.
                            if (sessiondata.Count > 0 && si != null)
                            {
                                if (!state.modifymsgs.Contains(si.lastcid))
                                    state.modifymsgs.Add(si.lastcid);
                                SessionCacheManager
                                    .UpdateCacheModel<SessionItem>(sessiondata, string.Format("{0}='{1}'", Common.FieldNames.RecID, si.id));
                            }

                            // The operator id is parsed from the message's string `operatorid`. It
                            // is collected once in `lsIds`, and the operator row is updated with
                            // `operdata`.
                            if (operdata.Count > 0)
                            {
                                opeid = DataConverter.StringToInt64(item.operatorid);
                                if (!lsIds.Contains(opeid))
                                    lsIds.Add(opeid);
                                OperatorCacheManager
                                    .UpdateCacheModel<OperatorItem>(operdata, string.Format("{0}='{1}'", FieldNames.OperatorID, opeid));
                            }
                        }
                    }

                    // Track pass: each track is added to the cache and its `RecID` queued once.
                    if (data.tracks != null && data.tracks.Count > 0)
                    {
                        foreach (var item in data.tracks)
                        {
                            TrackCacheManager.AddCacheModel<TrackItem>(item);
                            if (!state.modifytracks.Contains(item.RecID))
                                state.modifytracks.Add(item.RecID);
                        }
                    }
                    // `updates` stays null, not an empty list, when no session changed. Each id is
                    // re-read after all writes, so the list holds the final cached rows. The
                    // lookup uses the record id alone.
                    state.updates = null;
                    if (state.modifysessions.Count > 0)
                    {
                        state.updates = new List<SessionItem>();
                        foreach (var item in state.modifysessions)
                        {
                            state.updates.Add(SessionCacheManager.GetCacheModel<SessionItem>(
                                    string.Format("{0}='{1}'", Common.FieldNames.RecID, item),
                                    ""
                                ));
                        }
                    }
                    // Operators are re-read the same way, and ids with no cached row are left out.
                    state.updateoperators = null;
                    if (lsIds.Count > 0)
                    {
                        state.updateoperators = new List<OperatorItem>();
                        foreach (var item in lsIds)
                        {
                            opeitem = OperatorCacheManager
                                .GetCacheModel<OperatorItem>(
                                string.Format("{0}='{1}'", FieldNames.OperatorID, item),
                                "");
                            if (opeitem == null)
                                continue;
                            state.updateoperators.Add(opeitem);
                        }
                    }
                    // `BeginInvoke` needs a live window handle, so the method returns early before
                    // the form exists or after it is disposed. The caches are already updated at
                    // that point, but the UI is not told.
                    if (!form.IsHandleCreated || form.IsDisposed)
                        return;
                    // `BeginInvoke` queues `ApplyUpdates` and returns without waiting. `state` is
                    // not touched here afterwards, so from this point `ApplyUpdates` is its only
                    // user.
                    form.BeginInvoke(new Action(state.ApplyUpdates));
                }
                catch (Exception ex)
                {
                    // The full exception text is logged under the method name and nothing is
                    // rethrown, so the caller carries on normally.
                    Common.LogHelper.WriteLog("SyncState.ApplyData: " + ex.ToString());
                }
            }
        }
    }
}
