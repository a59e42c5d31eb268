/*
 * Runs one timed pass over the pending server data in the `data` field (sessions, then messages,
 * then tracks) and merges each item into the session, message, track and operator caches. Along
 * the way it records which sessions, messages, tracks and operators changed, which sessions need
 * reminders, which messages hit sensitive words, and a per-session unread summary. Each message is
 * dispatched on its subtype; its session field changes and operator field changes go into two
 * dictionaries that are written to the cache after the switch. At the end it re-reads the changed
 * sessions and operators from the cache and posts all results to the UI thread through
 * BeginInvoke.
 */
#define _CONSOLE
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ThoughtWorks.QRCode.Codec.Data;
using ThoughtWorks.QRCode.Codec.Encoder;
using System.Management;
using System.Net.Sockets;
using Microsoft.DirectX.DirectSound;
using Newtonsoft.Json;
using ICSharpCode.SharpZipLib.Zip;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using Net.HtmlUI;
using WCClient.Controls;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Communication;
using WCClient.Subs;
namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Runs on a timer pass and reads shared state (`data`, Config, CommonData,
        /// AppGlobal.CurrentSelected); results reach the UI only through RefreshTimeTaskResult at
        /// the end.
        /// </summary>
        private void HandleTimeTask()
        {
            // Any exception from a cache call, a JSON parse or a Convert call jumps to the catch.
            // Cache writes already made stay in place, but nothing from this pass is posted to the
            // UI.
            try
            {
                // 会话缓存更新，消息缓存更新
                List<string> chatremind = new List<string>();
                // Every list here is kept free of duplicates by a Contains check before each Add,
                // so items stay in the order they were first seen. The one exception is
                // senswordstips, which gets one entry per matching message.
                List<string> msgremind = new List<string>();
                List<string> visitorremind = new List<string>();
                List<string> waitremind = new List<string>();
                // Holds session IDs; each one is re-read from the "session_{id}_info" cache entry
                // after all messages are processed.
                List<string> modifysessions = new List<string>();
                // Holds message CSIDs, plus the LastMsgID of any session whose fields changed in
                // this pass.
                List<long> modifymsgs = new List<long>();
                List<long> modifytracks = new List<long>();
                List<long> modifyoperators = new List<long>();
                List<SensWordsTipItem> senswordstips = new List<SensWordsTipItem>();

                // Reused for each message that changes operator fields; it holds the ID parsed
                // from that message's operator text.
                long msgoperatorid = 0;
                OperatorItem currWorker = null;

                // One entry per session ID. Later messages in the same batch overwrite the unread
                // text, time and sendertype, so the entry ends up describing the last message,
                // while the update counter adds up across the batch.
                Dictionary<string, UnreadMessage> unreads = new Dictionary<string, UnreadMessage>();

                // 检查会话更新
                if (data.sessions != null && data.sessions.Count > 0)
                {
                    // Holds the result of merging each incoming session; only the null check below
                    // uses it.
                    DummySessionItem currsession = null;
                    foreach (DummySessionItem session in data.sessions)
                    {
                        // Merges each incoming session into the cache, passing "isowner" through
                        // unchanged as the second argument.
                        currsession = SessionCacheManager.MergeSessionCacheModel<DummySessionItem>(session, "isowner");
                        // Every session in the batch counts as modified, whatever the merge
                        // returned.
                        if (!modifysessions.Contains(session.GetSessionID()))
                        {
                            modifysessions.Add(session.GetSessionID());
                        }
                        // 访客对话在待接入队列
                        if (currsession == null && session.session.sessionstatus == 1
                            && !Config.Permission.HasEnumPermission(EnumOperatorPermission.k34))
                        {
                            // A session goes on the visitor reminder list only when the merge
                            // returned null, its sessionstatus is 1, and the current operator
                            // lacks permission k34.
                            if (!visitorremind.Contains(session.GetSessionID()))
                            {
                                visitorremind.Add(session.GetSessionID());
                            }
                        }
                    }
                }

                // 检查消息更新
                SessionItem sessionx = null;

                // Messages are processed in batch order, so a later message for the same session
                // builds on cache changes made by earlier ones.
                if (data.msgs != null && data.msgs.Count > 0)
                {
                    // Both dictionaries are cleared at the top of every iteration, so field
                    // changes from one message never carry over to the next.
                    Dictionary<string, object> updatesession = new Dictionary<string, object>();
                    Dictionary<string, object> updateoperator = new Dictionary<string, object>();
                    EnumMsgType msgsubtype = EnumMsgType.unknown;
                    string usermsg = string.Empty;
                    bool isoperatormsg = false;
                    foreach (MessageItem msg in data.msgs)
                    {
                        updatesession.Clear();
                        updateoperator.Clear();
                        // Subtypes with no matching case fall through to the default branch.
                        msgsubtype = (EnumMsgType)msg.subtype;
                        usermsg = string.Empty;
                        isoperatormsg = false;

                        // Looks up the owning session under a key such as "session_abc_msg_42" for
                        // session "abc" and CSID 42. Most branches below stop at once when this is
                        // null.
                        sessionx = SessionCacheManager.GetCacheModel<SessionItem>(string.Concat(new object[] { "session_", msg.GetSessionID(), "_msg_", msg.GetCSID() }), "");
                        // Messages with msgtype 0, or subtype 7 or 9, are cached before the switch
                        // runs, so they are stored even when no session was found. localsessionid
                        // is filled only when one was found.
                        if (msg.msgtype == 0 || msg.subtype == 7 || msg.subtype == 9)
                        {
                            if (sessionx != null)
                            {
                                msg.localsessionid = sessionx.SessionID;
                            }
                            MessageCacheManager.AddCacheModel<MessageItem>(msg);
                        }

                        switch (msgsubtype)
                        {
                            // Visitor messages refresh the activity times and last-message fields,
                            // feed the unread summary, and may trigger translation, robot
                            // assistance and the sensitive-word check.
                            case EnumMsgType.visitormsg:
                                if (sessionx == null) break;
                                // activetime and vlasttime hold the Aindex value itself, while
                                // lastmsgtime holds its converted timestamp.
                                updatesession["activetime"] = msg.GetAindex();
                                updatesession["vlasttime"] = msg.GetAindex();
                                usermsg = GetMessageDisplayText(msg);
                                updatesession["lastmsg"] = usermsg;
                                updatesession["lastmsgtime"] = DateTimeHelper.ToTimeStamp(msg.GetAindex());
                                // In this branch, "operator message" means the session belongs to
                                // the current operator.
                                isoperatormsg = (sessionx.OperatorId == Config.OperatorID);
                                if (!unreads.ContainsKey(sessionx.SessionID))
                                {
                                    // The first message for a session creates the entry. Its
                                    // counter starts at 1 only when direction is 0 and the session
                                    // is the current operator's. Three such messages in one batch
                                    // give update 3, with unread holding the third message's text.
                                    unreads.Add(sessionx.SessionID, new UnreadMessage() { sessionid = sessionx.SessionID, csid = msg.GetCSID(), update = (msg.direction == 0 && isoperatormsg) ? 1 : 0, unread = usermsg });
                                }
                                else
                                {
                                    if (msg.direction == 0 && isoperatormsg)
                                    {
                                        unreads[sessionx.SessionID].update++;
                                    }
                                    unreads[sessionx.SessionID].unread = usermsg;
                                }
                                unreads[sessionx.SessionID].sendertype = 1;
                                // The display time uses the "yy-M-d H:mm:ss" pattern; the numeric
                                // timestamp is stored next to it for sorting or comparing.
                                unreads[sessionx.SessionID].time = msg.GetAindex().ToString("yy-M-d H:mm:ss");
                                unreads[sessionx.SessionID].timestamp = DateTimeHelper.ToTimeStamp(msg.GetAindex());
                                // msgremind is keyed by the message's search key, not by session,
                                // so each qualifying message is reminded once.
                                if (sessionx.OperatorId == Config.OperatorID && !msgremind.Contains(msg.GetSearchKey()))
                                {
                                    msgremind.Add(msg.GetSearchKey());
                                }
                                // 翻译访客消息
                                if (sessionx.ChatStatus != 2 && msg.state == 0 && Config.UserSetting.TranslateVMsg == 1
                                    && CheckData.IsNeedTranslate(msg.GetMessage()) && Config.AccountPermission.HasEnumPermission(EnumAccountPermission.k32))
                                {
                                    // Translation runs only when all of these hold: ChatStatus is
                                    // not 2, state is 0, the user setting TranslateVMsg is on,
                                    // CheckData says the text needs it, and the account has
                                    // permission k32.
                                    TranslateHelper.Translate(msg);
                                }
                                // 机器人辅助
                                if (Config.UserSetting.RoboAssisted == 1 && msg.state == 0 && sessionx.OperatorId == Config.OperatorID
                                    && string.Compare(AppGlobal.CurrentSelected, sessionx.SessionID) == 0)
                                {
                                    // Robot assistance is requested only for the session the user
                                    // currently has selected, and only for the current operator's
                                    // own session.
                                    RequestRobotAssist(msg.GetMessage());
                                }
                                if (isoperatormsg && (string.IsNullOrEmpty(AppGlobal.CurrentSelected) || string.Compare(AppGlobal.CurrentSelected, sessionx.SessionID) != 0))
                                {
                                    // The unread count rises by one only when no session is
                                    // selected or a different one is. It is based on the
                                    // UnreadCount of the session object fetched for this message.
                                    updatesession["unreadcount"] = sessionx.UnreadCount + 1;
                                }
                                // 敏感词提醒
                                if (Config.SensAttEnable == 1 && !string.IsNullOrEmpty(Config.SensAttWords)
                                    && (Config.SensAttGroup == Config.GroupID || Config.SensAttOperator == Config.OperatorID || (isoperatormsg && Config.SensAttCurrent == 1)))
                                {
                                    // Matching runs on the trimmed configured word list. Any hit
                                    // adds one tip, with the found words joined by commas.
                                    List<string> keywordsfound = CheckData.MatchKeyWords(msg.GetMessage(), Config.SensAttWords.Trim());
                                    if (keywordsfound != null && keywordsfound.Count > 0)
                                    {
                                        senswordstips.Add(new SensWordsTipItem()
                                        {
                                            sessionid = sessionx.SessionID,
                                            searchkey = msg.GetSearchKey(),
                                            visitorname = sessionx.VisitorName,
                                            words = string.Join(",", keywordsfound)
                                        });
                                    }
                                }
                                break;
                            // Operator and robot messages share one path; here the unread flag
                            // measures something different from the visitor branch.
                            case EnumMsgType.operatormsg:
                            case EnumMsgType.robotmsg:
                                if (sessionx == null) break;
                                updatesession["activetime"] = msg.GetAindex();
                                usermsg = GetMessageDisplayText(msg);
                                updatesession["lastmsg"] = usermsg;
                                updatesession["lastmsgtime"] = DateTimeHelper.ToTimeStamp(msg.GetAindex());
                                // The flag is set when the chat has ChatStatus 2, the current
                                // operator is its inviter or transfer target, and the message came
                                // from some other operator. It compares the message's operator
                                // text with the current ID as a string.
                                isoperatormsg = sessionx.ChatStatus == 2
                                    && (sessionx.InviterId == Config.OperatorID || sessionx.TransferOperatorId == Config.OperatorID)
                                    && string.Compare(msg.GetOperator(), Config.OperatorID.ToString()) != 0;
                                if (!unreads.ContainsKey(sessionx.SessionID))
                                {
                                    // Unlike the visitor branch, the counter here does not check
                                    // the message direction.
                                    unreads.Add(sessionx.SessionID, new UnreadMessage() { sessionid = sessionx.SessionID, csid = msg.GetCSID(), update = isoperatormsg ? 1 : 0, unread = usermsg });
                                }
                                else
                                {
                                    if (isoperatormsg)
                                    {
                                        unreads[sessionx.SessionID].update++;
                                    }
                                    unreads[sessionx.SessionID].unread = usermsg;
                                }
                                unreads[sessionx.SessionID].time = msg.GetAindex().ToString("yy-M-d H:mm:ss");
                                unreads[sessionx.SessionID].timestamp = DateTimeHelper.ToTimeStamp(msg.GetAindex());
                                // Flagged messages are recorded as sendertype 1 and move
                                // vlasttime. All others are sendertype 2 and move olasttime.
                                if (isoperatormsg)
                                {
                                    unreads[sessionx.SessionID].sendertype = 1;
                                    updatesession["vlasttime"] = msg.GetAindex();
                                }
                                else
                                {
                                    unreads[sessionx.SessionID].sendertype = 2;
                                    updatesession["olasttime"] = msg.GetAindex();
                                }
                                if (isoperatormsg && (string.IsNullOrEmpty(AppGlobal.CurrentSelected) || string.Compare(AppGlobal.CurrentSelected, sessionx.SessionID) != 0))
                                {
                                    updatesession["unreadcount"] = sessionx.UnreadCount + 1;
                                }
                                break;
                            // Follows the visitor branch, except that lastmsg takes the raw
                            // message text instead of the display text, and there is no
                            // translation, robot assistance or sensitive-word check.
                            case EnumMsgType.operatortransferchat:
                                if (sessionx == null) break;
                                updatesession["activetime"] = msg.GetAindex();
                                usermsg = msg.GetMessage();
                                updatesession["lastmsg"] = usermsg;
                                updatesession["lastmsgtime"] = DateTimeHelper.ToTimeStamp(msg.GetAindex());
                                isoperatormsg = (sessionx.OperatorId == Config.OperatorID);
                                if (!unreads.ContainsKey(sessionx.SessionID))
                                {
                                    unreads.Add(sessionx.SessionID, new UnreadMessage() { sessionid = sessionx.SessionID, csid = msg.GetCSID(), update = (msg.direction == 0 && isoperatormsg) ? 1 : 0, unread = usermsg });
                                }
                                else
                                {
                                    if (msg.direction == 0 && isoperatormsg)
                                    {
                                        unreads[sessionx.SessionID].update++;
                                    }
                                    unreads[sessionx.SessionID].unread = usermsg;
                                }
                                unreads[sessionx.SessionID].sendertype = 1;
                                unreads[sessionx.SessionID].time = msg.GetAindex().ToString("yy-M-d H:mm:ss");
                                unreads[sessionx.SessionID].timestamp = DateTimeHelper.ToTimeStamp(msg.GetAindex());
                                if (sessionx.OperatorId == Config.OperatorID && !msgremind.Contains(msg.GetSearchKey()))
                                {
                                    msgremind.Add(msg.GetSearchKey());
                                }
                                if (isoperatormsg && (string.IsNullOrEmpty(AppGlobal.CurrentSelected) || string.Compare(AppGlobal.CurrentSelected, sessionx.SessionID) != 0))
                                {
                                    updatesession["unreadcount"] = sessionx.UnreadCount + 1;
                                }
                                break;
                            // Typing notices only refresh activetime, mark the message modified,
                            // and drop a cached input entry.
                            case EnumMsgType.visitorininputting:
                                if (sessionx == null) break;
                                updatesession["activetime"] = msg.GetAindex();
                                if (!modifymsgs.Contains(msg.GetCSID()))
                                {
                                    modifymsgs.Add(msg.GetCSID());
                                }
                                // The key is built from the raw session ID, for example
                                // "session_abc_type_9_input".
                                MessageCacheManager.RemoveCacheModel<MessageItem>(string.Concat(new object[] { "session_", msg.GetSessionID(), "_type_", 9, "_input" }));
                                break;
                            // Works like the case above but removes the "_type_7_input" entry.
                            case EnumMsgType.visitorininputend:
                                if (sessionx == null) break;
                                updatesession["activetime"] = msg.GetAindex();
                                if (!modifymsgs.Contains(msg.GetCSID()))
                                {
                                    modifymsgs.Add(msg.GetCSID());
                                }
                                MessageCacheManager.RemoveCacheModel<MessageItem>(string.Concat(new object[] { "session_", msg.GetSessionID(), "_type_", 7, "_input" }));
                                break;
                            case EnumMsgType.operatorinvitechat:
                                if (sessionx == null) break;
                                updatesession["activetime"] = msg.GetAindex();
                                // The extend field is parsed as JSON. Malformed JSON throws into
                                // the outer catch, which ends the whole pass.
                                if (!string.IsNullOrEmpty(msg.extend))
                                {
                                    InviteActMsg invitemsg = JsonConvert.DeserializeObject<InviteActMsg>(msg.extend);
                                    if (invitemsg != null)
                                    {
                                        // Invite status and remark are copied only when parsing
                                        // produced an object.
                                        updatesession["invitestatus"] = invitemsg.status;
                                        updatesession["inviteremark"] = invitemsg.remark;
                                    }
                                }
                                if (!modifymsgs.Contains(msg.GetCSID()))
                                {
                                    modifymsgs.Add(msg.GetCSID());
                                }
                                break;
                            // Same handling as the invite case, but the result is written to the
                            // refusestatus and refuseremark fields.
                            case EnumMsgType.visitorrefuseinvite:
                                if (sessionx == null) break;
                                updatesession["activetime"] = msg.GetAindex();
                                if (!string.IsNullOrEmpty(msg.extend))
                                {
                                    InviteActMsg refusemsg = JsonConvert.DeserializeObject<InviteActMsg>(msg.extend);
                                    if (refusemsg != null)
                                    {
                                        updatesession["refusestatus"] = refusemsg.status;
                                        updatesession["refuseremark"] = refusemsg.remark;
                                    }
                                }
                                if (!modifymsgs.Contains(msg.GetCSID()))
                                {
                                    modifymsgs.Add(msg.GetCSID());
                                }
                                break;
                            // All four close-type subtypes mark the message modified and remove
                            // the combined "_type_7|9_input" cache entry.
                            case EnumMsgType.operatorclosechat:
                            case EnumMsgType.operatorefusechat:
                            case EnumMsgType.visitorendchat:
                            case EnumMsgType.systemclosechat:
                                if (sessionx == null) break;
                                updatesession["activetime"] = msg.GetAindex();
                                if (!modifymsgs.Contains(msg.GetCSID()))
                                {
                                    modifymsgs.Add(msg.GetCSID());
                                }
                                MessageCacheManager.RemoveCacheModel<MessageItem>(string.Concat(new object[] { "session_", msg.GetSessionID(), "_type_", 7, "|", 9, "_input" }));
                                if (msgsubtype == EnumMsgType.systemclosechat || msgsubtype == EnumMsgType.visitorendchat)
                                {
                                    // Only system closes and visitor-ended chats cancel the
                                    // session's countdown; an operator close or refusal leaves it
                                    // running.
                                    CancelCountDown(sessionx.SessionID);
                                }
                                break;
                            // A status change is the one session case that can recover a missing
                            // session.
                            case EnumMsgType.visitorstatuschange:
                                if (sessionx == null)
                                {
                                    // If no session is cached, it is fetched from shared data and
                                    // cached, then looked up again under the "_info" key rather
                                    // than the "_msg_" key. If that still fails, the message is
                                    // skipped.
                                    DummySessionItem dmysession = SynchCommonData.GetSession(msg.GetCSID(), msg.GetSessionID());
                                    if (dmysession == null) break;
                                    SessionCacheManager.AddCacheModel<DummySessionItem>(dmysession);
                                    sessionx = SessionCacheManager.GetCacheModel<SessionItem>(string.Concat("session_", msg.GetSessionID(), "_info"), "");
                                    if (sessionx == null) break;
                                }
                                // A status change moves all three time fields to the same message
                                // time.
                                updatesession["activetime"] = msg.GetAindex();
                                updatesession["vlasttime"] = msg.GetAindex();
                                updatesession["olasttime"] = msg.GetAindex();
                                // The message body carries the status details as JSON.
                                VisitorStatusMsg statusmsg = JsonConvert.DeserializeObject<VisitorStatusMsg>(msg.GetMessage());
                                if (CommonData.CurrentSetting.AcceptRemind == 1 && statusmsg.status == 3)
                                {
                                    // isowner is written only when the AcceptRemind setting is 1
                                    // and the new status is 3; it is 1 when the new operator is
                                    // the current one.
                                    updatesession["isowner"] = (statusmsg.operatorid == Config.OperatorID) ? 1 : 0;
                                }
                                if (!modifysessions.Contains(sessionx.SessionID))
                                {
                                    modifysessions.Add(sessionx.SessionID);
                                }
                                // A status of 3 sets the owning and chatting operator and appends
                                // the operator to the session's name and ID lists. A status of 4
                                // sets only the chatting operator and appends to the transfer
                                // lists. Any other status clears the chatting operator.
                                updatesession["status"] = statusmsg.status;
                                if (statusmsg.status == 3)
                                {
                                    updatesession["operatorid"] = statusmsg.operatorid;
                                    updatesession["chatoperatorid"] = statusmsg.operatorid;
                                    updatesession["chatoperatorname"] = statusmsg.operatorname;
                                    updatesession["chatgroupid"] = statusmsg.groupid;
                                    updatesession["operatornames"] = StringHelper.MergeString(sessionx.OperatorNames, statusmsg.operatorname, ",");
                                    updatesession["operatorids"] = StringHelper.MergeString(sessionx.OperatorIds, statusmsg.operatorid.ToString(), ",");
                                    // The current operator gets a chat reminder only when the
                                    // status-3 change names them.
                                    if (Config.OperatorID == statusmsg.operatorid && !chatremind.Contains(sessionx.SessionID))
                                    {
                                        chatremind.Add(sessionx.SessionID);
                                    }
                                }
                                else if (statusmsg.status == 4)
                                {
                                    updatesession["chatoperatorid"] = statusmsg.operatorid;
                                    updatesession["chatoperatorname"] = statusmsg.operatorname;
                                    updatesession["transfernames"] = StringHelper.MergeString(sessionx.TransferNames, statusmsg.operatorname, ",");
                                    updatesession["transferids"] = StringHelper.MergeString(sessionx.TransferIds, statusmsg.operatorid.ToString(), ",");
                                }
                                else
                                {
                                    updatesession["chatoperatorid"] = 0;
                                    updatesession["chatoperatorname"] = string.Empty;
                                    // For status 2, a wait reminder goes out when the operator
                                    // lacks permission k54, or when the session's OperatorIds text
                                    // contains the current operator's ID.
                                    if (statusmsg.status == 2
                                        && (!Config.Permission.HasEnumPermission(EnumOperatorPermission.k54)
                                            || (!string.IsNullOrEmpty(sessionx.OperatorIds) && sessionx.OperatorIds.IndexOf(Config.OperatorID.ToString()) > -1)))
                                    {
                                        if (!waitremind.Contains(sessionx.SessionID))
                                        {
                                            waitremind.Add(sessionx.SessionID);
                                        }
                                    }
                                }
                                break;
                            case EnumMsgType.operatorevaluatechat:
                                if (sessionx == null) break;
                                // The score comes from the message text as an integer; non-numeric
                                // text throws into the outer catch.
                                updatesession["score"] = Convert.ToInt32(msg.GetMessage());
                                updatesession["scoremsg"] = msg.extend;
                                break;
                            // Operator status changes update the operator cache, not the session
                            // cache, so they run even when no session was found.
                            case EnumMsgType.operatorstatuschange:
                                updateoperator["status"] = Convert.ToInt32(msg.GetMessage());
                                UpdateOperatorStatus(msg);
                                if (!string.IsNullOrEmpty(msg.extend))
                                {
                                    // busystatus is written only when extend is non-empty.
                                    updateoperator["busystatus"] = Convert.ToInt32(msg.extend);
                                }
                                break;
                            case EnumMsgType.modvisitor:
                                UpdateVisitorInfo(msg);
                                break;
                            case EnumMsgType.clearsession:
                                ClearSession(msg.GetMessage());
                                break;
                            case EnumMsgType.mpsubscribe:
                            case EnumMsgType.mpunsubscribe:
                                if (sessionx == null) break;
                                // Subtype 36 stores 0 and the other subscribe subtype stores 1.
                                updatesession["subscribe"] = (msg.subtype == 36) ? 0 : 1;
                                if (!modifysessions.Contains(sessionx.SessionID))
                                {
                                    modifysessions.Add(sessionx.SessionID);
                                }
                                break;
                            case EnumMsgType.lmstatuschange:
                                RefreshLeaveMessages();
                                break;
                            case EnumMsgType.wostatuschange:
                                RefreshWorkOrder(msg);
                                break;
                            case EnumMsgType.undomsg:
                                // The undone message's CSID is marked modified even when no
                                // session was found.
                                UndoMessage(msg);
                                if (!modifymsgs.Contains(msg.GetCSID()))
                                {
                                    modifymsgs.Add(msg.GetCSID());
                                }
                                break;
                            case EnumMsgType.notification:
                                ShowNotification(msg);
                                break;
                            case EnumMsgType.pushsuccess:
                            case EnumMsgType.pushfail:
                                if (sessionx == null) break;
                                HandlePushResult(msg.GetMessage(), msg.subtype, sessionx);
                                break;
                            case EnumMsgType.blockstatuschange:
                                // The session passed here may be null.
                                UpdateBlockStatus(msg, sessionx);
                                if (!modifymsgs.Contains(msg.GetCSID()))
                                {
                                    modifymsgs.Add(msg.GetCSID());
                                }
                                break;
                            case EnumMsgType.ctagchange:
                                UpdateCustomerTags(msg);
                                break;
                            case EnumMsgType.modbaseinfo:
                                if (sessionx == null) break;
                                // Base-info changes are applied inside UpdateBaseInfo; here the
                                // session is only marked as modified.
                                UpdateBaseInfo(msg);
                                if (!modifysessions.Contains(sessionx.SessionID))
                                {
                                    modifysessions.Add(sessionx.SessionID);
                                }
                                break;
                            case EnumMsgType.modrefer:
                                if (sessionx == null) break;
                                updatesession["vfromurl"] = msg.GetMessage();
                                if (!modifysessions.Contains(sessionx.SessionID))
                                {
                                    modifysessions.Add(sessionx.SessionID);
                                }
                                string visitorid = Convert.ToString(sessionx.VisitorID);
                                if (!string.IsNullOrEmpty(visitorid))
                                {
                                    // The referrer URL is also cached under a key such as
                                    // "session_abc_refer_v1_url"; this is skipped when the visitor
                                    // ID converts to an empty string.
                                    CacheHelper.SetCache(string.Concat(new string[] { "session_", sessionx.SessionID, "_refer_", visitorid, "_url" }), msg.GetMessage());
                                }
                                break;
                            default:
                                if (sessionx == null) break;
                                // Any other subtype refreshes activetime and marks the message
                                // modified, but only when a session was found.
                                updatesession["activetime"] = msg.GetAindex();
                                if (!modifymsgs.Contains(msg.GetCSID()))
                                {
                                    modifymsgs.Add(msg.GetCSID());
                                }
                                break;
                        }

                        // 扫读到对话有更新
                        if (updatesession.Count > 0 && sessionx != null)
                        {
                            // Any session field change also marks the session's last message as
                            // modified, so its list entry is redrawn. The changes are then written
                            // to the "_info" entry.
                            if (!modifymsgs.Contains(sessionx.LastMsgID))
                            {
                                modifymsgs.Add(sessionx.LastMsgID);
                            }
                            SessionCacheManager.UpdateCacheModel<SessionItem>(updatesession, string.Concat("session_", sessionx.SessionID, "_info"));
                        }
                        if (updateoperator.Count > 0)
                        {
                            // The operator ID is parsed from the message's operator text; for
                            // example, "1005" updates "operator_1005". Non-numeric text throws
                            // into the outer catch.
                            msgoperatorid = Convert.ToInt64(msg.GetOperator());
                            if (!modifyoperators.Contains(msgoperatorid))
                            {
                                modifyoperators.Add(msgoperatorid);
                            }
                            OperatorCacheManager.UpdateCacheModel<OperatorItem>(updateoperator, string.Format("operator_{0}", msgoperatorid));
                        }
                    }
                }

                // 检查轨迹更新
                if (data.tracks != null && data.tracks.Count > 0)
                {
                    // Every track is cached, and its ID is recorded once for the UI refresh.
                    foreach (TrackItem track in data.tracks)
                    {
                        TrackCacheManager.AddCacheModel<TrackItem>(track);
                        if (!modifytracks.Contains(track.TrackID))
                        {
                            modifytracks.Add(track.TrackID);
                        }
                    }
                }

                // Stays null when no session changed. Otherwise each "_info" entry is re-read
                // after all merges, so the UI sees the final cached state.
                List<SessionItem> updatesessions = null;
                if (modifysessions.Count > 0)
                {
                    updatesessions = new List<SessionItem>();
                    foreach (string sessionid in modifysessions)
                    {
                        updatesessions.Add(SessionCacheManager.GetCacheModel<SessionItem>(string.Concat("session_", sessionid, "_info"), ""));
                    }
                }
                // Stays null when no operator changed; operators missing from the cache are left
                // out.
                List<OperatorItem> updateoperators = null;
                if (modifyoperators.Count > 0)
                {
                    updateoperators = new List<OperatorItem>();
                    foreach (long operatorid in modifyoperators)
                    {
                        currWorker = OperatorCacheManager.GetCacheModel<OperatorItem>(string.Format("operator_{0}", operatorid), "");
                        if (currWorker != null)
                        {
                            updateoperators.Add(currWorker);
                        }
                    }
                }

                // 通知事件
                if (!this.IsHandleCreated || this.IsDisposed) return;
                // The UI refresh is posted asynchronously, and the lists are captured by the
                // closure. The guard just above stops the post when the form has no window handle
                // or is already disposed.
                this.BeginInvoke(new System.Action(() =>
                {
                    RefreshTimeTaskResult(chatremind, msgremind, visitorremind, waitremind, modifysessions, modifymsgs, modifytracks,
                        senswordstips, unreads, updatesessions, updateoperators);
                }));
            }
            catch (Exception ex)
            {
                // A failed pass is only logged; the next timed pass starts with fresh lists.
                CommonLog.Log(string.Format("时间扫读异常。{0}", ex.ToString()));
            }
        }
    }
}
