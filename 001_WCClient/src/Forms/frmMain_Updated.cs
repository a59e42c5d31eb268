namespace WCClient.Forms {
  public partial class frmMain : Net.HtmlUI.Formium {
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SynchronizeAllData() {
      try {
        frmMain.SyncContext context = new frmMain.SyncContext();
        context.Owner = this;
        // pageSize is both the request size and the end test: a page shorter than 1000 items ends
        // that loop.
        int pageSize = 1000;
        long startTicks = 0L;
        // Sessions are requested from tick 0 up to LoginTicks, and loginTime is reused later as
        // the timestamp for every placeholder session.
        long endTicks = WCClient.Code.Config.LoginTicks;
        System.DateTime loginTime = new System.DateTime(endTicks);
        System.Collections.Generic.List<WCClient.Code.Models.DummySessionItem> sessions = WCClient.Code.SynchCommonData.SynchSessions(startTicks, endTicks, pageSize);
        System.Collections.Generic.List<WCClient.Code.Models.MessageItem> messages;
        System.Collections.Generic.List<WCClient.Code.Models.TrackItem> tracks;
        while (sessions != null && sessions.Count > 0) {
          foreach (WCClient.Code.Models.DummySessionItem session in sessions) {
            bool markPending = false;
            // A session is marked pending only if the account mode is 1, the session's operator is
            // this client's OperatorID, the chat status is not 6 and the step is not 2.
            if (GetAccountMode(GetAccountKey()) == 1 && GetSessionOperatorId(session) == WCClient.Code.Config.OperatorID && GetChatStatus(session) != 6 && GetSessionStep(session) != 2) {
              // With step above 2, any state except 2 is pending; with a lower step, states 0 and
              // 2 are both excluded. For example, step 3 with state 0 is pending, but step 1 with
              // state 0 is not.
              if (GetSessionStep(session) > 2) {
                markPending = GetSessionState(session) != 2;
              } else {
                markPending = GetSessionState(session) != 0 && GetSessionState(session) != 2;
              }
            }
            if (markPending) {
              SetSessionPending(session, 1);
            }
            WCClient.Code.SessionCacheManager.AddCacheModel<WCClient.Code.Models.DummySessionItem>(session);
          }
          // The next page starts at the ticks of the last item returned. A full page is always
          // followed by another request, and the loop ends when that request returns an empty list
          // or null.
          if (sessions.Count == pageSize) {
            startTicks = GetSessionTicks(sessions[sessions.Count - 1]);
            sessions = WCClient.Code.SynchCommonData.SynchSessions(startTicks, endTicks, pageSize);
          } else {
            break;
          }
        }
        startTicks = 0L;
        // Messages are bounded by MsgTicks when it is positive, otherwise by LoginTicks.
        endTicks = WCClient.Code.Config.MsgTicks > 0L ? WCClient.Code.Config.MsgTicks : WCClient.Code.Config.LoginTicks;
        messages = WCClient.Code.SynchCommonData.SynchMsgs(startTicks, endTicks, pageSize);
        while (messages != null && messages.Count > 0) {
          // Rebuilt for each page, so each page issues its own session updates. Because the
          // dictionary is keyed by session id, a later text message in the same page overwrites an
          // earlier one.
          System.Collections.Generic.Dictionary<long, System.Tuple<long, string>> latestReplies = new System.Collections.Generic.Dictionary<long, System.Tuple<long, string>>();
          WCClient.Code.EnumMsgType msgType = WCClient.Code.EnumMsgType.unknown;
          string content = string.Empty;
          long messageTicks = 0L;
          long sessionId = 0L;
          WCClient.Code.Models.SessionItem cachedSession = null;
          foreach (WCClient.Code.Models.MessageItem message in messages) {
            sessionId = GetMessageSessionId(message);
            msgType = (WCClient.Code.EnumMsgType)GetMessageType(message);
            // Reset on every message so a non-text message does not carry the previous message's
            // content into latestReplies.
            content = string.Empty;
            messageTicks = 0L;
            // Every synced message is flagged read before it is cached.
            SetMessageRead(message, 1);
            // Looks up the session by a key built from the message's site id and session id; when
            // found, its title is copied onto the message before caching.
            cachedSession = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.SessionItem>(string.Concat(DecodeString(8320), GetMessageSiteId(message), DecodeString(27376), GetMessageSessionId(message)), "");
            if (cachedSession != null) {
              SetMessageSessionTitle(message, GetSessionTitle(cachedSession));
            }
            WCClient.Code.MessageCacheManager.AddCacheModel<WCClient.Code.Models.MessageItem>(message);
            // Only visitor, operator and robot messages count, and only when GetMessageContent is
            // non-empty. The text stored, however, comes from GetMessageText.
            if (msgType == WCClient.Code.EnumMsgType.visitormsg || msgType == WCClient.Code.EnumMsgType.operatormsg || msgType == WCClient.Code.EnumMsgType.robotmsg) {
              if (!string.IsNullOrEmpty(GetMessageContent(message))) {
                content = GetMessageText(message);
                messageTicks = ToTicks(GetMessageTime(message));
              }
            }
            // An empty text leaves any earlier entry for that session in place.
            if (!string.IsNullOrEmpty(content)) {
              latestReplies[sessionId] = System.Tuple.Create<long, string>(messageTicks, content);
            }
          }
          if (latestReplies.Count > 0) {
            foreach (System.Collections.Generic.KeyValuePair<long, System.Tuple<long, string>> reply in latestReplies) {
              // Writes two fields, the reply ticks and the reply text, into the cached session
              // keyed by a prefix plus the session id.
              WCClient.Code.SessionCacheManager.UpdateCacheModel<WCClient.Code.Models.SessionItem>(new System.Collections.Generic.Dictionary<string, object>
              {{DecodeString(27410), reply.Value.Item1}, {DecodeString(27432), reply.Value.Item2}}, string.Concat(DecodeString(23898), reply.Key));
            }
          }
          if (messages.Count == pageSize) {
            startTicks = GetMessageTicks(messages[messages.Count - 1]);
            messages = WCClient.Code.SynchCommonData.SynchMsgs(startTicks, endTicks, pageSize);
          } else {
            break;
          }
        }
        startTicks = 0L;
        // Tracks use the same paging, bounded by TrackTicks when positive, otherwise LoginTicks.
        endTicks = WCClient.Code.Config.TrackTicks > 0L ? WCClient.Code.Config.TrackTicks : WCClient.Code.Config.LoginTicks;
        tracks = WCClient.Code.SynchCommonData.SynchTracks(startTicks, endTicks, pageSize);
        while (tracks != null && tracks.Count > 0) {
          foreach (WCClient.Code.Models.TrackItem track in tracks) {
            WCClient.Code.TrackCacheManager.AddCacheModel<WCClient.Code.Models.TrackItem>(track);
          }
          if (tracks.Count == pageSize) {
            startTicks = GetTrackTicks(tracks[tracks.Count - 1]);
            tracks = WCClient.Code.SynchCommonData.SynchTracks(startTicks, endTicks, pageSize);
          } else {
            break;
          }
        }
        // Each SynchData value becomes the largest ticks in its cache.
        WCClient.Code.SynchData.STicks = WCClient.Code.SessionCacheManager.GetMaxTicks<WCClient.Code.Models.DummySessionItem>(null);
        WCClient.Code.SynchData.MTicks = WCClient.Code.MessageCacheManager.GetMaxTicks<WCClient.Code.Models.MessageItem>(null);
        WCClient.Code.SynchData.TTicks = WCClient.Code.TrackCacheManager.GetMaxTicks<WCClient.Code.Models.TrackItem>(null);
        // MTicks and TTicks are raised to the configured values when lower, so they never fall
        // below them; STicks has no such floor.
        if (WCClient.Code.SynchData.MTicks < WCClient.Code.Config.MsgTicks) {
          WCClient.Code.SynchData.MTicks = WCClient.Code.Config.MsgTicks;
        }
        if (WCClient.Code.SynchData.TTicks < WCClient.Code.Config.TrackTicks) {
          WCClient.Code.SynchData.TTicks = WCClient.Code.Config.TrackTicks;
        }
        if (GetRecentSyncMode(GetAccountKey()) == 1) {
          // Requests 48 recent chats.
          System.Collections.Generic.List<WCClient.Code.Models.RecentItem> recentItems = WCClient.Code.SynchCommonData.LoadRecentChatList(48);
          if (recentItems != null && recentItems.Count > 0) {
            System.DateTime minAccessTime = WCClient.Code.SessionCacheManager.GetSessionMinLastAccesstime(null);
            // MinValue is treated as no cached access time, so loginTime is used as the base
            // instead.
            if (minAccessTime == System.DateTime.MinValue) {
              minAccessTime = loginTime;
            }
            WCClient.Code.Models.DummySessionItem recentSession = null;
            int offset = 0;
            foreach (WCClient.Code.Models.RecentItem recent in recentItems) {
              // Recent chats whose session is already cached are skipped and do not advance
              // offset.
              recentSession = WCClient.Code.SessionCacheManager.GetCacheModel<WCClient.Code.Models.DummySessionItem>(string.Concat(DecodeString(8320), GetRecentSessionId(recent), DecodeString(584)), "");
              if (recentSession != null) {
                continue;
              }
              // offset counts only new placeholders.
              offset++;
              recentSession = new WCClient.Code.Models.DummySessionItem();
              SetSessionUnread(recentSession, 0);
              SetSessionCreateTime(recentSession, loginTime);
              SetSessionTicks(recentSession, loginTime.Ticks);
              SetSessionGuid(recentSession, FormatGuid(NewGuid()));
              SetSessionSiteId(recentSession, GetRecentSiteId(recent));
              SetSessionVisitorId(recentSession, GetRecentVisitorId(recent));
              SetSessionOperatorId(recentSession, GetRecentOperatorId(recent));
              SetSessionId(recentSession, GetRecentSessionId(recent));
              SetSessionName(recentSession, GetRecentName(recent));
              SetSessionIp(recentSession, GetRecentIp(recent));
              SetSessionSource(recentSession, GetRecentSource(recent));
              SetSessionProvince(recentSession, GetRecentProvince(recent));
              SetSessionCity(recentSession, GetRecentCity(recent));
              SetSessionBrowser(recentSession, GetRecentBrowser(recent));
              SetSessionSystem(recentSession, GetRecentSystem(recent));
              SetSessionDevice(recentSession, GetRecentDevice(recent));
              SetSessionPage(recentSession, GetRecentPage(recent));
              SetSessionReferrer(recentSession, GetRecentReferrer(recent));
              SetSessionKeyword(recentSession, GetRecentKeyword(recent));
              SetSessionChannel(recentSession, GetRecentChannel(recent));
              SetSessionVisitCount(recentSession, GetRecentVisitCount(recent));
              // The count text is left empty when the visit count is zero or negative.
              SetSessionVisitCountText(recentSession, GetRecentVisitCount(recent) > 0 ? GetRecentVisitCount(recent).ToString() : string.Empty);
              // Province empty gives city alone, city empty gives province alone, and both present
              // are joined with a separator between them.
              SetSessionLocation(recentSession, string.IsNullOrEmpty(GetRecentProvince(recent)) ? GetRecentCity(recent) : string.IsNullOrEmpty(GetRecentCity(recent)) ? GetRecentProvince(recent) : string.Concat(GetRecentProvince(recent), DecodeString(1028), GetRecentCity(recent)));
              if (string.IsNullOrEmpty(GetSessionName(recentSession))) {
                // An unnamed placeholder gets a prefix plus its session number, formatted with a
                // fixed pattern.
                SetSessionName(recentSession, string.Concat(DecodeString(27450), GetSessionNumber(recentSession).ToString(DecodeString(27456))));
              }
              SetSessionLastTime(recentSession, GetRecentLastTime(recent));
              // The reply preview is derived from the recent chat's last content together with its
              // message type.
              SetSessionReplyContent(recentSession, ResolveMessageText(GetRecentLastContent(recent), GetRecentLastMessageType(recent)));
              SetSessionLastTicks(recentSession, ToTicks(GetRecentLastTime(recent)));
              SetSessionVisitorKey(recentSession, GetRecentVisitorKey(recent));
              SetSessionRemark(recentSession, GetRecentRemark(recent));
              // Start, accept, end and update times all equal loginTime, since the recent item
              // supplies no such times here.
              SetSessionStartTime(recentSession, loginTime);
              SetSessionAcceptTime(recentSession, loginTime);
              SetSessionEndTime(recentSession, loginTime);
              SetSessionUpdateTime(recentSession, loginTime);
              SetChatStatus(recentSession, GetRecentChatStatus(recent));
              // Each new placeholder is placed offset minutes before the oldest cached access
              // time. The first gets base minus 1 minute, the second base minus 2, so they sort
              // after existing sessions in list order.
              SetSessionLastAccessTime(recentSession, minAccessTime.AddMinutes((double)(-offset)));
              // Placeholders use a looser pending rule: mode 1, status above 0 and not 6, and this
              // operator, with no step or state check.
              bool markPending = GetAccountMode(GetAccountKey()) == 1 && GetChatStatus(recentSession) > 0 && GetChatStatus(recentSession) != 6 && GetSessionOperatorId(recentSession) == WCClient.Code.Config.OperatorID;
              if (markPending) {
                SetSessionPending(recentSession, 1);
              }
              WCClient.Code.SessionCacheManager.AddCacheModel<WCClient.Code.Models.DummySessionItem>(recentSession);
            }
          }
        }
        // The list is read only after all caching above, so it includes placeholders and reply
        // updates.
        context.allsessions = WCClient.Code.SessionCacheManager.GetCacheList<WCClient.Code.Models.SessionItem>(null, DecodeString(27476));
        // If the form has no handle or is disposed, the method returns without showing anything.
        if (!IsFormHandleCreated(this) || IsFormDisposed(this)) return;
        InvokeOnForm(this, new System.Action(context.ShowSessions));
      } catch (System.Exception ex) {
        WCClient.Code.LogHelper.Error(string.Concat(DecodeString(26996), ex.ToString()));
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SendTransferList() {
      System.Collections.Generic.List<WCClient.Code.Models.TransferItem> transfers;
      UpdateTransferCount();
      transfers = WCClient.Code.SessionCacheManager.GetCacheList<WCClient.Code.Models.TransferItem>(null, "");
      ExecuteScript(this, string.Concat(DecodeString(27516), Newtonsoft.Json.JsonConvert.SerializeObject(transfers, Newtonsoft.Json.Formatting.None), DecodeString(702)));
      ActivateExistingWindow();
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void RequestServerUpdate() {
      string url;
      try {
        frmMain.HelperMethods helper = new frmMain.HelperMethods();
        helper.Owner = this;
        url = string.Concat(new object[] { WCClient.Code.Config.ServerURL, DecodeString(27570), WCClient.Code.Config.AccountID, DecodeString(10480), System.DateTime.Now.Ticks });
        helper.ret = WCClient.Code.RequestCommon.HttpGetData(url, DecodeString(27640), null);
        // Same guard as in SynchronizeAllData: the result is dropped when the form cannot receive
        // it.
        if (!IsFormHandleCreated(this) || IsFormDisposed(this)) {
          return;
        }
        InvokeOnForm(this, new System.Action(helper.ApplyResult));
      } catch (System.Exception ex) {
        WCClient.Code.LogHelper.Error(string.Concat(DecodeString(27656), ex.ToString()));
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SendStatusNotice() {
      ExecuteScript(this, string.Concat(DecodeString(20752), BuildStatusData(), DecodeString(8204)));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SendStatusReport() {
      ExecuteScript(this, string.Concat(DecodeString(20752), BuildStatusData(), DecodeString(8204)));
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private void SendSecondaryStatusReport() {
      ExecuteScript(this, string.Concat(DecodeString(20752), BuildSecondaryStatusData(), DecodeString(8204)));
    }
  }
}
