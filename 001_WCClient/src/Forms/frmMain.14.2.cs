using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private void ProcessSyncData()
        {
            try
            {
                List<string> chatremind = new List<string>();
                List<string> msgremind = new List<string>();
                List<string> visitorremind = new List<string>();
                List<string> waitremind = new List<string>();
                List<string> modifysessions = new List<string>();
                List<long> modifymsgs = new List<long>();
                List<long> modifytracks = new List<long>();
                List<long> operids = new List<long>();
                senswordstips = new List<Code.Models.SensWordsTipItem>();
                long operid = 0L;
                OperatorItem oper = null;
                unreads = new Dictionary<string, UnreadMessage>();
                UnreadMessage unread = null;
                SessionItem s = null;
                if (data.sessions != null && data.sessions.Count > 0)
                {
                    DummySessionItem ses = null;
                    foreach (DummySessionItem ds in data.sessions)
                    {
                        ses = Code.SessionCacheManager.MergeSessionCacheModel<DummySessionItem>(ds, "isowner");
                        if (!modifysessions.Contains(ds.sessionid))
                        {
                            modifysessions.Add(ds.sessionid);
                        }
                        if (ses != null)
                        {
                            continue;
                        }
                        if (ds.unreadcount == 1 && !Code.Config.Permission.Contains(Code.EnumOperatorPermission.k34))
                        {
                            if (!visitorremind.Contains(ds.sessionid))
                            {
                                visitorremind.Add(ds.sessionid);
                            }
                        }
                    }
                }
                s = null;
                if (data.msgs != null && data.msgs.Count > 0)
                {
                    Dictionary<string, object> item = new Dictionary<string, object>();
                    Dictionary<string, object> sitem = new Dictionary<string, object>();
                    Code.EnumMsgType type = Code.EnumMsgType.unknown;
                    string text = string.Empty;
                    bool isYourSession = false;
                    foreach (Code.Models.MessageItem m in data.msgs)
                    {
                        item.Clear();
                        sitem.Clear();
                        type = (Code.EnumMsgType)m.type;
                        text = string.Empty;
                        isYourSession = false;
                        s = Code.SessionCacheManager.GetCacheModel<SessionItem>($"visitor_session_{m.sessionid}_{m.mid}", "");
                        if (m.nocache == 0 || m.type == 7 || m.type == 9)
                        {
                            if (s != null)
                            {
                                m.cachesessionid = s.sessionid;
                            }
                            Code.MessageCacheManager.AddCacheModel<MessageItem>(m);
                        }
                        #region 解析消息
                        switch (type)
                        {
                            case Code.EnumMsgType.visitorstatuschange:
                                {
                                    if (s == null)
                                    {
                                        DummySessionItem dummy = Code.SynchCommonData.GetSession(m.mid, m.sessionid);
                                        if (dummy == null)
                                        {
                                            continue;
                                        }
                                        Code.SessionCacheManager.AddCacheModel<DummySessionItem>(dummy);
                                        s = Code.SessionCacheManager.GetCacheModel<SessionItem>($"visitor_session_{m.sessionid}_4_0", "");
                                        if (s == null)
                                        {
                                            continue;
                                        }
                                    }
                                    item["lasttime"] = m.time;
                                    item["lastvisitortime"] = m.time;
                                    item["lastoperatortime"] = m.time;
                                    VisitorStatusMsg statusmsg = Newtonsoft.Json.JsonConvert.DeserializeObject<VisitorStatusMsg>(m.content);
                                    if (Code.AppGlobal.Setting.AcceptRemind == 1 && statusmsg.status == 3)
                                    {
                                        item["isowner"] = statusmsg.operatorid == Code.Config.OperatorID ? 1 : 0;
                                    }
                                    if (!modifysessions.Contains(s.sessionid))
                                    {
                                        modifysessions.Add(s.sessionid);
                                    }
                                    item["status"] = statusmsg.status;
                                    if (statusmsg.status == 3)
                                    {
                                        item["operatorid"] = statusmsg.operatorid;
                                        item["currentoperatorid"] = statusmsg.operatorid;
                                        item["currentoperatorname"] = statusmsg.operatorname;
                                        item["receivetime"] = statusmsg.time;
                                        item["operatornames"] = Code.Common.StringHelper.MergeString(s.operatornames, statusmsg.operatorname, ",");
                                        item["operatorids"] = Code.Common.StringHelper.MergeString(s.operatorids, statusmsg.operatorid.ToString(), ",");
                                        if (statusmsg.operatorid == Code.Config.OperatorID && !chatremind.Contains(s.sessionid))
                                        {
                                            chatremind.Add(s.sessionid);
                                        }
                                    }
                                    else if (statusmsg.status == 4)
                                    {
                                        item["currentoperatorid"] = statusmsg.operatorid;
                                        item["currentoperatorname"] = statusmsg.operatorname;
                                        item["transfernames"] = Code.Common.StringHelper.MergeString(s.transfernames, statusmsg.operatorname, ",");
                                        item["transferids"] = Code.Common.StringHelper.MergeString(s.transferids, statusmsg.operatorid.ToString(), ",");
                                    }
                                    else
                                    {
                                        item["currentoperatorid"] = 0;
                                        item["currentoperatorname"] = string.Empty;
                                        if (statusmsg.status == 2)
                                        {
                                            bool waiting = !Code.Config.Permission.Contains(Code.EnumOperatorPermission.k54)
                                                || (!string.IsNullOrEmpty(s.operatorids) && s.operatorids.IndexOf(Code.Config.OperatorID.ToString()) > -1);
                                            if (waiting && !waitremind.Contains(s.sessionid))
                                            {
                                                waitremind.Add(s.sessionid);
                                            }
                                        }
                                    }
                                }
                                break;
                            case Code.EnumMsgType.operatortransferchat:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["lasttime"] = m.time;
                                    text = m.content;
                                    item["lastmsg"] = text;
                                    item["lasttimestamp"] = m.time.ToTimeString();
                                    isYourSession = s.operatorid == Code.Config.OperatorID;
                                    UpdateVisitorUnread(m, s, text, isYourSession);
                                    if (s.operatorid == Code.Config.OperatorID && !msgremind.Contains(m.visitorid))
                                    {
                                        msgremind.Add(m.visitorid);
                                    }
                                    if (isYourSession)
                                    {
                                        HandleIncomingText(m, s, item, isYourSession, true);
                                    }
                                }
                                break;
                            case Code.EnumMsgType.visitormsg:
                            case Code.EnumMsgType.collectmsg:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["lasttime"] = m.time;
                                    item["lastvisitortime"] = m.time;
                                    text = GetMessageText(m);
                                    item["lastmsg"] = text;
                                    item["lasttimestamp"] = m.time.ToTimeString();
                                    isYourSession = s.operatorid == Code.Config.OperatorID;
                                    UpdateVisitorUnread(m, s, text, isYourSession);
                                    if (s.operatorid == Code.Config.OperatorID && !msgremind.Contains(m.visitorid))
                                    {
                                        msgremind.Add(m.visitorid);
                                    }
                                    HandleIncomingText(m, s, item, isYourSession, s.status != 2 && m.source == 0);
                                }
                                break;
                            case Code.EnumMsgType.operatormsg:
                            case Code.EnumMsgType.robotmsg:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["lasttime"] = m.time;
                                    text = GetMessageText(m);
                                    item["lastmsg"] = text;
                                    item["lasttimestamp"] = m.time.ToTimeString();
                                    isYourSession = s.status == 2
                                        && (s.receiveoperatorid == Code.Config.OperatorID || s.transferoperatorid == Code.Config.OperatorID)
                                        && string.Compare(m.operatorid, Code.Config.OperatorID.ToString()) != 0;
                                    if (!unreads.ContainsKey(s.sessionid))
                                    {
                                        unreads.Add(s.sessionid, new UnreadMessage()
                                        {
                                            sessionid = s.sessionid,
                                            mid = m.mid,
                                            unreadmessage = isYourSession ? 1 : 0,
                                            lastcontent = text
                                        });
                                    }
                                    else
                                    {
                                        unread = unreads[s.sessionid];
                                        if (isYourSession)
                                        {
                                            unread.unreadmessage = unread.unreadmessage + 1;
                                        }
                                        unread.lastcontent = text;
                                    }
                                    unread = unreads[s.sessionid];
                                    unread.lastdate = m.time.ToString("yyyy-MM-dd HH:mm:ss");
                                    unread.lasttime = m.time.ToTimeString();
                                    if (isYourSession)
                                    {
                                        unread.lastsender = 1;
                                        item["lastvisitortime"] = m.time;
                                    }
                                    else
                                    {
                                        unread.lastsender = 2;
                                        item["lastoperatortime"] = m.time;
                                    }
                                    if (isYourSession)
                                    {
                                        if (string.IsNullOrEmpty(Code.AppGlobal.CurrentSelected) || string.Compare(Code.AppGlobal.CurrentSelected, s.sessionid) != 0)
                                        {
                                            item["unreadcount"] = s.unreadcount + 1;
                                        }
                                    }
                                }
                                break;
                            case Code.EnumMsgType.operatorinvitechat:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["lasttime"] = m.time;
                                    if (!string.IsNullOrEmpty(m.extra))
                                    {
                                        InviteActMsg invite = Newtonsoft.Json.JsonConvert.DeserializeObject<InviteActMsg>(m.extra);
                                        if (invite != null)
                                        {
                                            item["inviteoperatorid"] = invite.operatorid;
                                            item["inviteoperatorname"] = invite.operatorname;
                                        }
                                    }
                                    if (!modifymsgs.Contains(m.mid))
                                    {
                                        modifymsgs.Add(m.mid);
                                    }
                                }
                                break;
                            case Code.EnumMsgType.visitorrefuseinvite:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["lasttime"] = m.time;
                                    if (!string.IsNullOrEmpty(m.extra))
                                    {
                                        InviteActMsg refuse = Newtonsoft.Json.JsonConvert.DeserializeObject<InviteActMsg>(m.extra);
                                        if (refuse != null)
                                        {
                                            item["refuseoperatorid"] = refuse.operatorid;
                                            item["refuseoperatorname"] = refuse.operatorname;
                                        }
                                    }
                                    if (!modifymsgs.Contains(m.mid))
                                    {
                                        modifymsgs.Add(m.mid);
                                    }
                                }
                                break;
                            case Code.EnumMsgType.operatorstatuschange:
                                {
                                    sitem["status"] = Convert.ToInt32(m.content);
                                    OnOperatorStatusChanged(m);
                                    if (!string.IsNullOrEmpty(m.extra))
                                    {
                                        sitem["substatus"] = Convert.ToInt32(m.extra);
                                    }
                                }
                                break;
                            case Code.EnumMsgType.visitorendchat:
                            case Code.EnumMsgType.operatorclosechat:
                            case Code.EnumMsgType.systemclosechat:
                            case Code.EnumMsgType.operatorefusechat:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["lasttime"] = m.time;
                                    if (!modifymsgs.Contains(m.mid))
                                    {
                                        modifymsgs.Add(m.mid);
                                    }
                                    Code.MessageCacheManager.RemoveCacheModel<MessageItem>($"visitor_session_{m.sessionid}_msgtype_7,9");
                                    if (type == Code.EnumMsgType.systemclosechat || type == Code.EnumMsgType.visitorendchat)
                                    {
                                        CancelCountDown(s.sessionid);
                                    }
                                }
                                break;
                            case Code.EnumMsgType.wostatuschange:
                                {
                                    OnWorkOrderStatusChanged(m);
                                    continue;
                                }
                            case Code.EnumMsgType.visitorininputting:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["lasttime"] = m.time;
                                    if (!modifymsgs.Contains(m.mid))
                                    {
                                        modifymsgs.Add(m.mid);
                                    }
                                    Code.MessageCacheManager.RemoveCacheModel<MessageItem>($"visitor_session_{m.sessionid}_msgtype_9");
                                }
                                break;
                            case Code.EnumMsgType.visitorininputend:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["lasttime"] = m.time;
                                    if (!modifymsgs.Contains(m.mid))
                                    {
                                        modifymsgs.Add(m.mid);
                                    }
                                    Code.MessageCacheManager.RemoveCacheModel<MessageItem>($"visitor_session_{m.sessionid}_msgtype_7");
                                }
                                break;
                            case Code.EnumMsgType.lmstatuschange:
                                {
                                    OnLeaveMessageStatusChanged();
                                    continue;
                                }
                            case Code.EnumMsgType.operatorevaluatechat:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["evaluate"] = Convert.ToInt32(m.content);
                                    item["evaluateremark"] = m.extra;
                                }
                                break;
                            case Code.EnumMsgType.modvisitor:
                                {
                                    OnVisitorModified(m);
                                    continue;
                                }
                            case Code.EnumMsgType.mpsubscribe:
                            case Code.EnumMsgType.mpunsubscribe:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["subscribe"] = m.type == 36 ? 0 : 1;
                                    if (!modifysessions.Contains(s.sessionid))
                                    {
                                        modifysessions.Add(s.sessionid);
                                    }
                                }
                                break;
                            case Code.EnumMsgType.undomsg:
                                {
                                    OnMessageUndone(m);
                                    if (!modifymsgs.Contains(m.mid))
                                    {
                                        modifymsgs.Add(m.mid);
                                    }
                                }
                                break;
                            case Code.EnumMsgType.clearsession:
                                {
                                    OnSessionCleared(m.content);
                                    continue;
                                }
                            case Code.EnumMsgType.ctagchange:
                                {
                                    OnCustomerTagChanged(m);
                                }
                                break;
                            case Code.EnumMsgType.modbaseinfo:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    OnVisitorBaseInfoChanged(m);
                                    if (!modifysessions.Contains(s.sessionid))
                                    {
                                        modifysessions.Add(s.sessionid);
                                    }
                                }
                                break;
                            case Code.EnumMsgType.notification:
                                {
                                    OnNotification(m);
                                    continue;
                                }
                            case Code.EnumMsgType.modrefer:
                            case Code.EnumMsgType.modtrackrefer:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    if (type == Code.EnumMsgType.modrefer)
                                    {
                                        item["refer"] = m.content;
                                        if (!modifysessions.Contains(s.sessionid))
                                        {
                                            modifysessions.Add(s.sessionid);
                                        }
                                    }
                                    string refer = Code.Common.StringHelper.GetHost(m.content);
                                    if (!string.IsNullOrEmpty(refer))
                                    {
                                        Code.Common.CacheHelper.SetCache(string.Concat(new string[] { "visitor_session_", s.sessionid, "_refer_", refer, "_url" }), m.content);
                                    }
                                }
                                break;
                            case Code.EnumMsgType.pushsuccess:
                            case Code.EnumMsgType.pushfail:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    OnPushResult(m.content, m.type, s);
                                    continue;
                                }
                            case Code.EnumMsgType.blockstatuschange:
                                {
                                    OnBlockStatusChanged(m, s);
                                    if (!modifymsgs.Contains(m.mid))
                                    {
                                        modifymsgs.Add(m.mid);
                                    }
                                }
                                break;
                            default:
                                {
                                    if (s == null)
                                    {
                                        continue;
                                    }
                                    item["lasttime"] = m.time;
                                    if (!modifymsgs.Contains(m.mid))
                                    {
                                        modifymsgs.Add(m.mid);
                                    }
                                }
                                break;
                        }
                        #endregion

                        if (item.Count > 0 && s != null)
                        {
                            if (!modifymsgs.Contains(s.lastmid))
                            {
                                modifymsgs.Add(s.lastmid);
                            }
                            Code.SessionCacheManager.UpdateCacheModel<SessionItem>(item, $"visitor_session_{s.sessionid}_4_0");
                        }
                        if (sitem.Count > 0)
                        {
                            operid = Convert.ToInt64(m.operatorid);
                            if (!operids.Contains(operid))
                            {
                                operids.Add(operid);
                            }
                            Code.OperatorCacheManager.UpdateCacheModel<OperatorItem>(sitem, $"operator_{operid}");
                        }
                    }
                }
                if (data.tracks != null && data.tracks.Count > 0)
                {
                    foreach (WCClient.Code.Models.TrackItem track in data.tracks)
                    {
                        Code.TrackCacheManager.AddCacheModel<TrackItem>(track);
                        if (!modifytracks.Contains(track.id))
                        {
                            modifytracks.Add(track.id);
                        }
                    }
                }
                updates = null;
                if (modifysessions.Count > 0)
                {
                    updates = new List<SessionItem>();
                    foreach (string item in modifysessions)
                    {
                        updates.Add(Code.SessionCacheManager.GetCacheModel<SessionItem>($"visitor_session_{item}_4_0", ""));
                    }
                }
                updateoperators = null;
                if (operids.Count > 0)
                {
                    updateoperators = new List<OperatorItem>();
                    foreach (long item in operids)
                    {
                        oper = Code.OperatorCacheManager.GetCacheModel<OperatorItem>($"operator_{item}", "");
                        if (oper != null)
                        {
                            updateoperators.Add(oper);
                        }
                    }
                }
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                this.Invoke(new Action(() => ApplySyncChanges(chatremind, msgremind, visitorremind, waitremind, modifysessions, modifymsgs, modifytracks)));
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.WriteLog("ProcessSyncData error:" + ex.ToString());
            }
        }

        private void UpdateVisitorUnread(MessageItem m, SessionItem s, string text, bool isYourSession)
        {
            UnreadMessage unread = null;
            if (!unreads.ContainsKey(s.sessionid))
            {
                unreads.Add(s.sessionid, new UnreadMessage()
                {
                    sessionid = s.sessionid,
                    mid = m.mid,
                    unreadmessage = m.isread == 0 && isYourSession ? 1 : 0,
                    lastcontent = text
                });
            }
            else
            {
                unread = unreads[s.sessionid];
                if (m.isread == 0 && isYourSession)
                {
                    unread.unreadmessage = unread.unreadmessage + 1;
                }
                unread.lastcontent = text;
            }
            unread = unreads[s.sessionid];
            unread.lastsender = 1;
            unread.lastdate = m.time.ToString("yyyy-MM-dd HH:mm:ss");
            unread.lasttime = m.time.ToTimeString();
        }

        private void HandleIncomingText(MessageItem m, SessionItem s, Dictionary<string, object> item, bool isYourSession, bool translatable)
        {
            if (translatable
                && Code.Config.UserSetting.TranslateVMsg == 1
                && Code.Common.CheckData.NotNull(m.content)
                && Code.Config.AccountPermission.Contains(Code.EnumAccountPermission.k32))
            {
                Code.TranslateManager.Translate(m);
            }
            if (Code.Config.UserSetting.RoboAssisted == 1
                && m.source == 0
                && s.operatorid == Code.Config.OperatorID
                && string.Compare(Code.AppGlobal.CurrentSelected, s.sessionid) == 0)
            {
                RoboAssist(m.content);
            }
            if (isYourSession)
            {
                if (string.IsNullOrEmpty(Code.AppGlobal.CurrentSelected) || string.Compare(Code.AppGlobal.CurrentSelected, s.sessionid) != 0)
                {
                    item["unreadcount"] = s.unreadcount + 1;
                }
            }
            if (m.source != 0 || Code.Config.SensAttEnable != 1 || string.IsNullOrEmpty(Code.Config.SensAttWords))
            {
                return;
            }
            bool check = Code.Config.SensAttGroup == Code.Config.GroupID
                || Code.Config.SensAttOperator == Code.Config.OperatorID
                || (isYourSession && Code.Config.SensAttCurrent == 1);
            if (!check)
            {
                return;
            }
            List<string> sensword = Code.Common.CheckData.MatchKeyWords(m.content, Code.Config.SensAttWords);
            if (sensword != null && sensword.Count > 0)
            {
                senswordstips.Add(new Code.Models.SensWordsTipItem()
                {
                    sessionid = s.sessionid,
                    visitorid = m.visitorid,
                    visitorip = s.ip,
                    word = string.Join(",", sensword)
                });
            }
        }
    }
}
