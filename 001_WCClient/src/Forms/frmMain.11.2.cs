/*
 * Builds the data behind the HTML interface of the main window and pushes it into the embedded
 * Chromium browser. Two commands load setting.html or order.html under AppGlobal.WeChatEntry. Two
 * commands read the current selection (AppGlobal.CurrentSelected and
 * AppGlobal.CurrentSelectedKind) and fill a JObject from the operator, session and setting caches
 * or from the WeChat chat context. They send it to the page through the script call
 * CmdTitle('_UpdateSelected', json). A periodic command clears timed-out sessions and reports the
 * removed types through '_RemoveSessions'. Each command catches its own exceptions and logs them
 * through println with an "Info/Notify" prefix.
 */
using WCClient.Code;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Forms {
    
    
    /// <summary>
    /// 主窗体
    /// 
    /// 界面逻辑主要依赖Html实现，.cs仅仅是一个容器而已
    /// </summary>
    public partial class frmMain : Net.HtmlUI.Formium {
        
        /// <summary>
        /// Loads setting.html in the embedded browser. string.Format joins the entry and the page
        /// with one '/', so an entry that already ends in '/' yields a doubled slash.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CmdGotoPage_换皮肤() {
            this.Chromium.LoadUrl(string.Format("{0}/{1}", AppGlobal.WeChatEntry, "setting.html"));
        }
        
        /// <summary>
        /// Loads order.html in the embedded browser, joining the entry and the page name the same
        /// way as the skin-change command.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CmdGotoPage_订单追踪() {
            this.Chromium.LoadUrl(string.Format("{0}/{1}", AppGlobal.WeChatEntry, "order.html"));
        }
        
        /// <summary>
        /// Refreshes the page's view of the current selection with a lighter payload than the
        /// selection-switch command: no groups, states, tags or work orders. For a WeChat chat it
        /// also sends the message history. The selection kind picks exactly one branch, and each
        /// branch sends its own CmdTitle('_UpdateSelected', ...) call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CmdRasie_更新当前会话相关的数据() {
            try {
                // Every payload carries the raw selection string and the kind as its integer
                // value, so the page can tell branches apart even when _CurrentSelectedExcept is
                // null.
                Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
                data["_CurrentSelected"] = AppGlobal.CurrentSelected;
                data["_CurrentSelectType"] = ((int)(AppGlobal.CurrentSelectedKind));
                if ((AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)) {
                    // Colleague details come from the operator cache under the key
                    // "Operator/Detail/<selection>". A cache miss sends null rather than skipping
                    // the update.
                    Code.Models.OperatorItem items = OperatorCacheManager.GetCacheModel<Code.Models.OperatorItem>(string.Format("{0}/{1}", "Operator/Detail", AppGlobal.CurrentSelected), "");
                    data["_CurrentSelectedExcept"] = ((items == null) 
                                ? null
                                : Newtonsoft.Json.Linq.JToken.FromObject(items));
                    // The update is sent only when this runs off the UI thread and the form still
                    // exists. When called on the UI thread, the method returns without touching
                    // the page.
                    if (((this.InvokeRequired == false) || this.IsDisposed)) {
                        return;
                    }
                    this.Invoke(((System.Action)(() => {
                                this.Chromium.ExecuteScriptAsync("CmdTitle(\'_UpdateSelected\', " + data.ToString(Newtonsoft.Json.Formatting.None) + ")");
                            })));
                }
                else {
                    if ((AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser)) {
                        // For a WeChat user the selection string is itself the cache key. The
                        // cached object is cast to WXUser, and only its Contact is serialized.
                        WXUser session = ((WXUser)(OperatorCacheManager.GetCacheModel(AppGlobal.CurrentSelected)));
                        data["_CurrentSelectedExcept"] = ((session == null) 
                                    ? null
                                    : Newtonsoft.Json.Linq.JToken.FromObject(session.Contact));
                        this.Invoke(((System.Action)(() => {
                                    this.Chromium.ExecuteScriptAsync("CmdTitle(\'_UpdateSelected\', " + data.ToString(Newtonsoft.Json.Formatting.None) + ")");
                                })));
                    }
                    else {
                        if ((AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)) {
                            // For friends the selection is "room|account". For example, "roomA|u1"
                            // splits into ["roomA", "u1"], and the account is looked up in roomA's
                            // chat context by uin or user name.
                            string[] roomNameAndUin = ((string[])(AppGlobal.CurrentSelected.Split(new char[] {
                                                '|'})));
                            WXUser cact = null;
                            // A selection without '|' gives one element, so no lookup happens and
                            // the page still receives the update with a null
                            // _CurrentSelectedExcept.
                            if ((roomNameAndUin.Length > 1)) {
                                ChatContext context = ChatService.GetChatContext(roomNameAndUin[0]);
                                if ((context != null)) {
                                    cact = (context.GetAccountFromAllByUinOrUserName(roomNameAndUin[1]) as WXUser);
                                }
                            }
                            data["_CurrentSelectedExcept"] = ((cact == null) 
                                        ? null
                                        : Newtonsoft.Json.Linq.JToken.FromObject(cact.Contact));
                            this.Invoke(((System.Action)(() => {
                                        this.Chromium.ExecuteScriptAsync("CmdTitle(\'_UpdateSelected\', " + data.ToString(Newtonsoft.Json.Formatting.None) + ")");
                                    })));
                        }
                        else {
                            if ((AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat)) {
                                // For chats the selection is split the same way, but both parts
                                // are read directly. A missing chat context, account or
                                // ChatService ends the method without any page update.
                                string[] roomNameAndAcc = ((string[])(AppGlobal.CurrentSelected.Split(new char[] {
                                                    '|'})));
                                string roomName = roomNameAndAcc[0];
                                string acc = roomNameAndAcc[1];
                                ChatContext context = ChatService.GetChatContext(roomName);
                                if ((context == null)) {
                                    return;
                                }
                                WXUser account = (context.GetAccountFromAllByUinOrUserName(acc) as WXUser);
                                if ((account == null)) {
                                    return;
                                }
                                // The page gets the account's ChatInfo and, separately, the
                                // logged-in user's own Contact from the context, so it can render
                                // both sides of the conversation.
                                data["_CurrentSelectedExcept"] = Newtonsoft.Json.Linq.JToken.FromObject(account.ChatInfo);
                                data["_CurrentSelectedMeExcept"] = Newtonsoft.Json.Linq.JToken.FromObject(context.me.Contact);
                                System.Collections.Generic.List<WXMsg> historyMsgs = account.GetMsgFromAll();
                                ChatService chatService = ChatService.GetChatService(roomName);
                                if ((chatService == null)) {
                                    return;
                                }
                                // msgQueue is what the page receives. Each history message goes
                                // into it once, either as-is or as an edited copy, so the order of
                                // the history is kept.
                                System.Collections.Generic.List<WXMsg> msgQueue = new System.Collections.Generic.List<WXMsg>();
                                if (((historyMsgs != null) 
                                            && (historyMsgs.Count > 0))) {
                                    int cece = 0;
                                    foreach (WXMsg cne in historyMsgs) {
                                        // Messages with Direction 1 that are still unread are
                                        // marked read in the stored history, and cece counts them
                                        // so the read state is reported once after the loop.
                                        if (((cne.Direction == 1) 
                                                    && (cne.IsRead == false))) {
                                            cne.IsRead = true;
                                            ++cece;
                                        }
                                        // Only "XML|Msg" messages in an account with group members
                                        // are rewritten. Edits are made on the result of Clone
                                        // rather than on cne, so the stored history keeps its
                                        // original content.
                                        if (((cne.MsgType == "XML|Msg") 
                                                    && (account.GroupMembers.Count > 0))) {
                                            WXMsg cma = ((WXMsg)(cne.Clone()));
                                            // Splits a leading "sender:<br/>" prefix off the
                                            // content. For example, "u7:<br/>hi<br/>there" gives
                                            // SenderUserName "u7" and content "hi\nthere". Without
                                            // such a prefix, the content is left untouched.
                                            System.Text.RegularExpressions.Match match = System.Text.RegularExpressions.Regex.Match(cma.Raw_Content, "^([^:]+):<br/>", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                            if (match.Success) {
                                                cma.SenderUserName = match.Groups[1].Value;
                                                cma.Raw_Content = System.Text.RegularExpressions.Regex.Replace(cma.Raw_Content, "^([^:]+):<br/>", "", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                                                cma.Raw_Content = cma.Raw_Content.Replace("<br/>", "\n");
                                            }
                                            // When a sender is known, the copy's avatar is taken
                                            // from the matching group member's HeadImg. Unknown
                                            // senders keep whatever avatar the message already
                                            // had.
                                            if ((string.IsNullOrWhiteSpace(cma.SenderUserName) == false)) {
                                                WXUser member = ((WXUser)(account.GetGroupMember(cma.SenderUserName)));
                                                if ((member != null)) {
                                                    cma.Raw_Avatar = member.HeadImg;
                                                }
                                            }
                                            msgQueue.Add(cma);
                                        }
                                        else {
                                            msgQueue.Add(cne);
                                        }
                                    }
                                    // Operator2MobileMsg2UserCount runs only when at least one
                                    // message was newly marked read, and it runs once per refresh
                                    // rather than once per message.
                                    if ((cece > 0)) {
                                        chatService.Operator2MobileMsg2UserCount(context.me.UserName, account.UserName);
                                    }
                                }
                                // With no history, an empty list is serialized, so _msgContent is
                                // always present in chat payloads.
                                data["_msgContent"] = Newtonsoft.Json.Linq.JToken.FromObject(msgQueue);
                                this.Invoke(((System.Action)(() => {
                                            this.Chromium.ExecuteScriptAsync("CmdTitle(\'_UpdateSelected\', " + data.ToString(Newtonsoft.Json.Formatting.None) + ")");
                                        })));
                            }
                            else {
                                // Every other kind is treated as a session keyed by
                                // Data接口.GetSession plus the selection. Here the payload field is
                                // filled inside the UI-thread callback, just before sending.
                                Code.Models.SessionItem currentsession = SessionCacheManager.GetCacheModel<Code.Models.SessionItem>(string.Format("{0}/{1}", Data接口.GetSession, AppGlobal.CurrentSelected), "");
                                if (((this.InvokeRequired == false) || this.IsDisposed)) {
                                    return;
                                }
                                this.Invoke(((System.Action)(() => {
                                            data["_CurrentSelectedExcept"] = ((currentsession == null) 
                                                        ? null
                                                        : Newtonsoft.Json.Linq.JToken.FromObject(currentsession));
                                            this.Chromium.ExecuteScriptAsync("CmdTitle(\'_UpdateSelected\', " + data.ToString(Newtonsoft.Json.Formatting.None) + ")");
                                        })));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex) {
                // Any exception, including a failed cast or a short split, is logged and
                // swallowed. The page then simply keeps its previous state.
                println(("Info/Notify" + ": " + ex.ToString()));
            }
        }
        
        /// <summary>
        /// Sends the full data for a newly selected item: dictionary lists, the custom tag, work
        /// orders and, for some sessions, cloud tasks. The page gets the same
        /// CmdTitle('_UpdateSelected', ...) call as a refresh, but with more fields.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CmdRasie_当前会话对象切换() {
            try {
                int currentSelectType = ((int)(AppGlobal.CurrentSelectedKind));
                Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
                data["_CurrentSelected"] = AppGlobal.CurrentSelected;
                data["_CurrentSelectType"] = currentSelectType;
                // For colleagues only the selection string, the type and a null
                // _CurrentSelectedExcept are sent.
                if ((AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)) {
                    data["_CurrentSelectedExcept"] = null;
                }
                else {
                    if (((AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat) 
                                || (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend))) {
                        string[] roomNameAndAcc = ((string[])(AppGlobal.CurrentSelected.Split(new char[] {
                                            '|'})));
                        WXUser account = null;
                        // Friends and chats both need "room|account". With fewer than two parts,
                        // or with no context or account found, nothing is sent.
                        if ((roomNameAndAcc.Length < 2)) {
                            return;
                        }
                        string roomName = roomNameAndAcc[0];
                        string acc = roomNameAndAcc[1];
                        ChatContext context = ChatService.GetChatContext(roomName);
                        if ((context == null)) {
                            return;
                        }
                        account = (context.GetAccountFromAllByUinOrUserName(acc) as WXUser);
                        if ((account == null)) {
                            return;
                        }
                        // Dictionary type 1 fills _Groups and type 2 fills _States. Both are read
                        // from the setting cache under "GetDictionary/<type>".
                        System.Collections.Generic.List<Code.Models.DictionaryItem> groups = SettingCacheManager.GetCacheList<Code.Models.DictionaryItem>(string.Format("{0}/{1}", Data接口.GetDictionary, 1), "");
                        data["_Groups"] = ((groups == null) 
                                    ? null
                                    : Newtonsoft.Json.Linq.JToken.FromObject(groups));
                        System.Collections.Generic.List<Code.Models.DictionaryItem> states = SettingCacheManager.GetCacheList<Code.Models.DictionaryItem>(string.Format("{0}/{1}", Data接口.GetDictionary, 2), "");
                        data["_States"] = ((states == null) 
                                    ? null
                                    : Newtonsoft.Json.Linq.JToken.FromObject(states));
                        // The custom tag is cached per owner and contact, keyed
                        // "<Owner>/<JsonKeyString of Contact>". _Tag is added only on a hit, so
                        // the page must allow it to be absent.
                        string cache_key = string.Format("{0}/{1}", account.Owner, account.Contact.JsonKeyString());
                        Code.Models.CustomItem tag = ((Code.Models.CustomItem)(OperatorCacheManager.GetCacheModel<Code.Models.CustomItem>(cache_key, acc)));
                        if ((tag != null)) {
                            data["_Tag"] = Newtonsoft.Json.Linq.JToken.FromObject(tag);
                        }
                        data["_CurrentSelectedExcept"] = Newtonsoft.Json.Linq.JToken.FromObject(account.Contact);
                        // WeChat work orders are looked up by the visitor id "<room>/<account user
                        // name>", with arguments 0 and 50.
                        System.Collections.Generic.List<Code.Models.WorkOrderItem> workOrders = new Code.Data.WorkOrderData().GetWorkOrderListByVisitorID(string.Format("{0}/{1}", roomName, account.UserName), 0, 50);
                        data["_workOrder"] = ((workOrders == null) 
                                    ? null
                                    : Newtonsoft.Json.Linq.JToken.FromObject(workOrders));
                    }
                    else {
                        Code.Models.SessionItem currentsession = SessionCacheManager.GetCacheModel<Code.Models.SessionItem>(string.Format("{0}/{1}", Data接口.GetSession, AppGlobal.CurrentSelected), "");
                        System.Collections.Generic.List<Code.Models.WorkOrderItem> workOrders;
                        // Groups, states, tag and cloud tasks are added only when the session is
                        // in the cache. _CurrentSelectedExcept and _workOrder are still sent (as
                        // null) when it is not.
                        if ((currentsession != null)) {
                            System.Collections.Generic.List<Code.Models.DictionaryItem> groups = SettingCacheManager.GetCacheList<Code.Models.DictionaryItem>(string.Format("{0}/{1}", Data接口.GetDictionary, 1), "");
                            data["_Groups"] = ((groups == null) 
                                        ? null
                                        : Newtonsoft.Json.Linq.JToken.FromObject(groups));
                            System.Collections.Generic.List<Code.Models.DictionaryItem> states = SettingCacheManager.GetCacheList<Code.Models.DictionaryItem>(string.Format("{0}/{1}", Data接口.GetDictionary, 2), "");
                            data["_States"] = ((states == null) 
                                        ? null
                                        : Newtonsoft.Json.Linq.JToken.FromObject(states));
                            // The tag comes from the session itself, and only when its RootId is
                            // non-blank.
                            string messageKeyBak = ((string)(currentsession.RootId));
                            if ((string.IsNullOrWhiteSpace(messageKeyBak) == false)) {
                                Code.Models.CustomItem model = ((Code.Models.CustomItem)(currentsession.GetCustomItem()));
                                if ((model != null)) {
                                    data["_Tag"] = Newtonsoft.Json.Linq.JToken.FromObject(model);
                                }
                            }
                            // Cloud tasks are gathered only for sessions whose IsCustomerSession
                            // is 3 or 4.
                            if (((currentsession.IsCustomerSession == 3) 
                                        || (currentsession.IsCustomerSession == 4))) {
                                System.Collections.Generic.List<Code.Models.DummyCloudTaskItem> queue = null;
                                // Cloud tasks are fetched from the server at most once a day per
                                // session. If the last fetch is older than now minus one day, they
                                // are requested again. Otherwise the cached ones are used.
                                if ((currentsession.GetLastDummyCloudTask() < System.DateTime.Now.AddDays(-1))) {
                                    Code.Models.TokenItem token = SettingCacheManager.GetMPAccessToken(true);
                                    if ((token != null)) {
                                        bool success = false;
                                        // GetCloudTask reports success through the ref flag. The
                                        // returned queue is cached and the timestamp updated only
                                        // when success is true and the queue is not null.
                                        queue = Code.SynchCommonData.GetCloudTask(token.AccessToken, currentsession.ApiConfigId, currentsession.Raw_Wid, 0, 2, ref success);
                                        if (success) {
                                            if ((queue != null)) {
                                                foreach (Code.Models.DummyCloudTaskItem action in queue) {
                                                    SessionCacheManager.AddCacheModel<Code.Models.DummyCloudTaskItem>(action);
                                                }
                                                // Recording LastDummyCloudTask as now makes the next
                                                // selection within a day take the cache branch
                                                // below.
                                                SessionCacheManager.UpdateCacheModel<Code.Models.SessionItem>(new System.Collections.Generic.Dictionary<string, object> {
                                                            {
                                                                    "LastDummyCloudTask",
                                                                    System.DateTime.Now}}, string.Format("{0}/{1}", Data接口.GetSession, currentsession.RootId));
                                            }
                                        }
                                    }
                                }
                                else {
                                    // The cache query selects tasks whose type is the session's
                                    // ApiConfigId, whose parent is its Raw_Wid, and whose
                                    // TaskStatus is 1.
                                    queue = SessionCacheManager.GetCacheList<Code.Models.DummyCloudTaskItem>(string.Concat(new string[] {
                                                    "[*]类型@",
                                                    currentsession.ApiConfigId,
                                                    "@Parent@",
                                                    currentsession.Raw_Wid,
                                                    "@TaskStatus@1"}), "");
                                }
                                // After a failed fetch, or without a token, queue is still null
                                // and _CloudTask is sent as null.
                                data["_CloudTask"] = ((queue == null) 
                                            ? null
                                            : Newtonsoft.Json.Linq.JToken.FromObject(queue));
                                // AddFbIndxForData receives the payload by reference and may add
                                // to it before it is sent.
                                AddFbIndxForData(currentsession, ref data);
                            }
                        }
                        data["_CurrentSelectedExcept"] = ((currentsession == null) 
                                    ? null
                                    : Newtonsoft.Json.Linq.JToken.FromObject(currentsession));
                        workOrders = null;
                        if ((currentsession != null)) {
                            // Session work orders are keyed by RootId, using the same arguments 0
                            // and 50 as the WeChat branch.
                            workOrders = new Code.Data.WorkOrderData().GetWorkOrderListByVisitorID(currentsession.RootId, 0, 50);
                        }
                        data["_workOrder"] = ((workOrders == null) 
                                    ? null
                                    : Newtonsoft.Json.Linq.JToken.FromObject(workOrders));
                    }
                }
                // As in the refresh command, the page is updated only from a background thread and
                // only while the form is alive.
                if (((this.InvokeRequired == false) || this.IsDisposed)) {
                    return;
                }
                this.Invoke(((System.Action)(() => {
                            this.Chromium.ExecuteScriptAsync("CmdTitle(\'_UpdateSelected\', " + data.ToString(Newtonsoft.Json.Formatting.None) + ")");
                        })));
            }
            catch (System.Exception ex) {
                println(("Info/Notify" + ": " + ex.ToString()));
            }
        }
        
        /// <summary>
        /// Clears sessions whose activity is older than a cutoff based on the server clock, then
        /// tells the page which session types lost entries.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        void CmdRasie_每10秒触发一次() {
            try {
                // Timeouts below 15 minutes are replaced by 30. For example, a setting of 10 gives
                // 30, while 20 stays 20.
                int minutes = ((Properties.Settings.Default.SessionTimeout < 15) 
                            ? 30
                            : Properties.Settings.Default.SessionTimeout);
                int oldsess = SessionCacheManager.GetCacheCount<Code.Models.SessionItem>("");
                // With more than 6000 cached sessions, clearing happens at a 30-minute cutoff even
                // when automatic clearing is turned off.
                if ((oldsess > 6000)) {
                    minutes = 30;
                }
                else {
                    // Otherwise clearing runs only when AutoClearSession is exactly 1, with the
                    // same timeout rule as above.
                    if ((Properties.Settings.Default.AutoClearSession != 1)) {
                        return;
                    }
                    minutes = ((Properties.Settings.Default.SessionTimeout < 15) 
                                ? 30
                                : Properties.Settings.Default.SessionTimeout);
                }
                // The cutoff uses the server's time from SynchData.ServerTicks, not the local
                // clock. Zero ticks equals DateTime.MinValue, which means no server time is known
                // yet, so nothing is cleared.
                System.DateTime timestamp = new System.DateTime(SynchData.ServerTicks);
                if ((timestamp == System.DateTime.MinValue)) {
                    return;
                }
                // Sessions older than server time minus the timeout are removed. For example, with
                // server time 12:00 and a 30-minute timeout, the cutoff is 11:30. The returned
                // list of types drives the page update.
                System.Collections.Generic.List<uint> sessType = SessionCacheManager.ClearTimeoutSessions(timestamp.AddMinutes((0 - minutes)));
                if ((sessType.Count == 0)) {
                    return;
                }
                // An empty result, a call from the UI thread or a disposed form all skip the page
                // notification.
                if (((this.InvokeRequired == false) || this.IsDisposed)) {
                    return;
                }
                this.Invoke(((System.Action)(() => {
                            // The removed types are sent as a JSON array so the page can refresh
                            // the matching session lists.
                            this.Chromium.ExecuteScriptAsync("CmdTitle(\'_RemoveSessions\', " + Newtonsoft.Json.JsonConvert.SerializeObject(sessType) + ")");
                        })));
            }
            catch (System.Exception ex) {
                println(("Info/Notify" + ": " + ex.ToString()));
            }
        }
    }
}
