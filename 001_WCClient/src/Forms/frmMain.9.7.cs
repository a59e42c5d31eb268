/*
 * Builds JSON snapshots of whatever chat target is selected in AppGlobal.CurrentSelected and
 * AppGlobal.CurrentSelectedKind, and purges cached sessions that have timed out.
 * RefreshCurrentSession and InitChatView both read that shared selection and branch on its kind: a
 * colleague, a WeChat user, a friend or chat addressed as "context|user", or a cached session.
 * Each branch pulls data from the cache managers or the chat context into a JObject. That JObject
 * is then handed to the UI thread through Invoke, where it is currently only printed with
 * Debug.Print. Every method catches its own exceptions and writes them to the application log, so
 * none of them throws to its caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Properties;
using Chromium.WebBrowser;
using WCClient.Code;
using System.Runtime.CompilerServices;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Models = WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// These constants are used only when RefreshCurrentSession rewrites chat messages: the
        /// marker is matched with a plain Contains, the pattern is used as a case-insensitive
        /// regular expression whose first capture group supplies the sender, and the last two drive
        /// a literal string replacement.
        /// </summary>
        private const string GroupMessageMarker = "GROUP_MESSAGE_MARKER";
        private const string GroupSenderPattern = "GROUP_SENDER_PATTERN";
        private const string ContentReplaceFrom = "CONTENT_REPLACE_FROM";
        private const string ContentReplaceTo = "CONTENT_REPLACE_TO";

        /// <summary>
        /// Doubles each single quote so the value can sit inside the single-quoted literals of the
        /// filter strings built below, e.g. O'Neil becomes O''Neil; a null input stays null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ApplyLanguage()
        {
            // Passes this form and the string fetched for the language stored in Settings to
            // InitLanguage.
            InitLanguage(this, Localization.GetString(20752, Settings.Default.Language, 8204));
        }

        //刷新会话界面
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RefreshCurrentSession()
        {
            // Any failure in any branch ends up in the catch at the bottom and is only logged, so
            // a broken selection never reaches the caller.
            try
            {
                // Every branch sends at least "v", the raw selection string, and "k", the
                // selection kind as an integer.
                JObject data = new JObject();
                data["v"] = AppGlobal.CurrentSelected;
                data["k"] = (int)AppGlobal.CurrentSelectedKind;
                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
                {
                    // For a colleague the selection is the operator code; a missing cache entry
                    // gives a null visitor rather than an error.
                    var model = OperatorCacheManager.GetCacheModel<Models.OperatorItem>("operator_code = '" + SqlEscape(AppGlobal.CurrentSelected) + "'", "");
                    data["visitor"] = model == null
                                     ? null
                                     : JsonConvert.SerializeObject(model);

                    //刷新用户界面
                    if (!this.IsHandleCreated || this.IsDisposed) return;
                    // Invoke blocks this thread until the delegate has run on the form's UI
                    // thread.
                    this.Invoke(new Action(() =>
                        {
                            //刷新聊天界面
                            System.Diagnostics.Debug.Print(data.ToString());
                        }));
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser)
                {
                    // For a WeChat user the selection itself is the dictionary key; if nothing is
                    // stored under it, the visitor is sent as null.
                    var wuser = (WXUser)AppGlobal.GetContextFromDictionary(AppGlobal.CurrentSelected);
                    data["visitor"] = wuser == null ? null
                        : JsonConvert.SerializeObject(wuser.ToExtModel());

                    this.Invoke(new Action(() =>
                        {
                            //刷新聊天界面
                            System.Diagnostics.Debug.Print(data.ToString());
                        }));
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    // Friend selections have the form "context|user", e.g. "ctxA|u1" splits into
                    // "ctxA" and "u1"; without a '|' only one part exists and the visitor stays
                    // null.
                    var words = AppGlobal.CurrentSelected.Split('|');
                    WXUser wuser = null;
                    if (words.Length > 1)
                    {
                        // The context part picks the chat context, and the user part is then
                        // looked up inside it; the as-cast yields null for anything that is not a
                        // WXUser.
                        var chatctx = (ChatContext)AppGlobal.GetContextProvider(words[0]);
                        if (chatctx != null)
                        {
                            wuser = chatctx.GetContext(words[1]) as WXUser;
                        }
                    }
                    data["visitor"] = wuser == null ? null
                        : JsonConvert.SerializeObject(wuser.ToExtModel());

                    this.Invoke(new Action(() =>
                        {
                            //刷新聊天界面
                            System.Diagnostics.Debug.Print(data.ToString());
                        }));
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat)
                {
                    // Chat selections use the same "context|user" form as friends.
                    var words = AppGlobal.CurrentSelected.Split('|');
                    var ctx = words[0];
                    var visActor = words[1];

                    //获取聊天上下文对象
                    var chatctx = (ChatContext)AppGlobal.GetContextProvider(ctx);
                    // Returning here skips the Invoke, so the view receives nothing for an unknown
                    // context.
                    if (chatctx == null) { return; }

                    var wuser = chatctx.GetContext(visActor) as WXUser;
                    if (wuser == null) { return; }

                    // Unlike the other branches, the visitor here is the full WXUser, while "me"
                    // uses the ext model.
                    data["visitor"] = JsonConvert.SerializeObject(wuser);
                    data["me"] = JsonConvert.SerializeObject(chatctx.me.ToExtModel());
                    var msgs = wuser.GetMsgFromAll();
                    // Read notifications are sent through a ChatService found under the same
                    // context key; without one the method stops before any data reaches the view.
                    var chatsrv = (ChatService)FrameworkAppGlobal.GetContextProvider(ctx);
                    if (chatsrv == null) return;
                    var lst = new List<WXMsg>();
                    if (msgs != null && msgs.Count() > 0)
                    {
                        // c_i counts how many messages this pass switched to read.
                        int c_i = 0;
                        foreach (var msg in msgs)
                        {
                            //标记为已读
                            if (msg.MsgType == 1 && !msg.isRead)
                            {
                                msg.isRead = true;
                                c_i++;
                            }

                            // Messages without the marker, or any message when the user has no
                            // group members, go into the list unchanged.
                            if (!msg.MsgContent.Contains(GroupMessageMarker) || 0 >= wuser.GroupMembers.Count())
                            {
                                lst.Add(msg);
                                continue;
                            }

                            // The sender and content edits below are made on the object Clone
                            // returns rather than on msg.
                            WXMsg wxmsg = (WXMsg)msg.Clone();
                            Match m = Regex.Match(wxmsg.MsgContent, GroupSenderPattern, RegexOptions.IgnoreCase);
                            if (m.Success)
                            {
                                // On a match, capture group 1 becomes the sender, every match of
                                // the pattern is removed from the content, and then each
                                // occurrence of ContentReplaceFrom is replaced with
                                // ContentReplaceTo.
                                wxmsg.FromUserName = m.Groups[1].Value;
                                wxmsg.MsgContent = Regex.Replace(wxmsg.MsgContent, GroupSenderPattern, "", RegexOptions.IgnoreCase);
                                wxmsg.MsgContent = wxmsg.MsgContent.Replace(ContentReplaceFrom, ContentReplaceTo);
                            }

                            // If the sender name resolves to a group member, the copy carries that
                            // member's LastContact; unknown senders leave contact as it was.
                            if (!string.IsNullOrEmpty(wxmsg.FromUserName))
                            {
                                WXUser vwUser = (WXUser)wuser.GetMember(wxmsg.FromUserName);
                                if (vwUser != null)
                                {
                                    wxmsg.contact = vwUser.LastContact;
                                }
                            }
                            lst.Add(wxmsg);
                        }

                        // At most one read notification is sent per refresh, and only when at
                        // least one message changed state.
                        if (c_i > 0) chatsrv.SendReadNotify(chatctx.me, wuser);//发送已读通知
                    }

                    // The list keeps the order returned by GetMsgFromAll, mixing untouched
                    // messages with rewritten copies.
                    data["messages"] = JsonConvert.SerializeObject(lst);
                    //刷新会话界面
                    this.Invoke(new Action(() =>
                    {
                        //刷新聊天界面
                        System.Diagnostics.Debug.Print(data.ToString());
                    }));
                }
                else
                {
                    // Any other kind is treated as a cached session whose extid equals the
                    // selection.
                    var currentsession = SessionCacheManager.GetCacheModel<Models.SessionItem>("extid = '" + SqlEscape(AppGlobal.CurrentSelected) + "'", "");

                    //刷新用户界面
                    if (!this.IsHandleCreated || this.IsDisposed) return;
                    this.Invoke(new Action(() =>
                    {
                        //刷新聊天界面
                        System.Diagnostics.Debug.Print(data.ToString());
                    }));
                }
            }
            catch (Exception e) { App.WriteLog("刷新会话界面:" + e.ToString()); }
        }

        //初始化聊天界面
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitChatView()
        {
            // As in RefreshCurrentSession, exceptions are caught and logged, so a failed
            // initialisation leaves the view without data instead of throwing.
            try 
            {
                JObject data = new JObject();
                var kindint = (int)AppGlobal.CurrentSelectedKind;
                data["v"] = AppGlobal.CurrentSelected;
                data["k"] = kindint;

                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
                {
                    // A colleague is sent with an explicit null visitor and no labels, properties
                    // or work orders.
                    data["visitor"] = null;
                }
                else if ((AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat) || (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend))
                {
                    var words = AppGlobal.CurrentSelected.Split('|');
                    WXUser wuser = null;

                    // Fewer than two parts, an unknown context or a non-WXUser entry all return
                    // before the Invoke, so the view is not initialised at all.
                    if (words.Length < 2) return;
                    var ctx = words[0];
                    var visActor = words[1];
                    //获取聊天上下文对象
                    var chatctx = (ChatContext)AppGlobal.GetContextProvider(ctx);
                    if (chatctx == null)
                    {
                        return;
                    }                    
                    wuser = chatctx.GetContext(visActor) as WXUser;
                    if (wuser == null) return;
                    //标签和属性
                    var labels = SettingCacheManager.GetCacheList<Models.DictionaryItem>("dic_Type = " + 1, "");
                    data["labels"] = labels == null ? null : JsonConvert.SerializeObject(labels);
                    var dprops = SettingCacheManager.GetCacheList<Models.DictionaryItem>("dic_Type = " + 2, "");
                    data["properties"] = dprops == null ? null : JsonConvert.SerializeObject(dprops);
                    //初始化自定义属性
                    var owner = wuser.Owner + "@" + wuser.ToExtModel().UserName;
                    var cus = (Models.CustomItem)Models.CustomManager.Get(owner, visActor);
                    if (cus != null)
                    {
                        data["custom"] = JsonConvert.SerializeObject(cus);
                    }

                    data["visitor"] = JsonConvert.SerializeObject(wuser.ToExtModel());

                    //加载工单信息
                    var wuser_workorders = new WCClient.Code.Data.WorkOrderData().GetWorkOrderListByVisitorID(
                        ctx + "@" + wuser.UserName, 0, 50);
                    data["workOrder"] = wuser_workorders == null ? null : JsonConvert.SerializeObject(wuser_workorders);
                }
                else
                {
                    // Sessions are found by extid; when none is cached, only "v", "k", a null
                    // visitor and a null work order list are sent.
                    var currentsession = SessionCacheManager.GetCacheModel<Models.SessionItem>("extid = '" + SqlEscape(AppGlobal.CurrentSelected) + "'", "");
                    if (currentsession != null)
                    {
                        //标签和属性
                        var slabels = SettingCacheManager.GetCacheList<Models.DictionaryItem>("dic_Type = " + 1, "");
                        data["labels"] = slabels == null ? null : JsonConvert.SerializeObject(slabels);
                        var sprops = SettingCacheManager.GetCacheList<Models.DictionaryItem>("dic_Type = " + 2, "");
                        data["properties"] = sprops == null ? null : JsonConvert.SerializeObject(sprops);

                        //初始化自定义属性
                        var cextid = currentsession.ExtID;
                        // Custom attributes are only loaded when the session has a non-empty
                        // ExtID.
                        if (!string.IsNullOrEmpty(cextid))
                        {
                            var cus = (Models.CustomItem)Models.CustomManager.Get(currentsession);
                            if (cus != null)
                            {
                                data["custom"] = JsonConvert.SerializeObject(cus);
                            }
                        }
                        #region 访客类型为特定应用
                        // Cloud tasks and mini-app details are only attached for sessions whose
                        // source type is 3 or 4.
                        if (currentsession.GetSourceType() == 3 || currentsession.GetSourceType() == 4)
                        {
                            List<Models.DummyCloudTaskItem> tasks = null;

                            // Sessions that came in more than a day ago fetch tasks from the
                            // cloud; e.g. one that came in 30 hours ago passes this test, while
                            // one from 2 hours ago reads the local cache instead.
                            if (currentsession.GetInTime() < DateTime.Now.AddDays(-1.0))
                            {
                                var token = SettingCacheManager.GetMPAccessToken(true);
                                if (token != null)
                                {
                                    bool bfetch = false;
                                    // bfetch is set through ref by GetCloudTask; the cache is
                                    // written only when it is true and a list came back.
                                    tasks = SynchCommonData.GetCloudTask(token.Value, currentsession.SiteID, currentsession.ClientID, 0, 2, ref bfetch);
                                    if (bfetch)
                                    {
                                        if (tasks != null)
                                        {
                                            foreach (var item in tasks)
                                            {
                                                SessionCacheManager.AddCacheModel<Models.DummyCloudTaskItem>(item);
                                            }

                                            // After caching the fetched tasks, the session's
                                            // lastTimeGetMPData is set to the current local time.
                                            SessionCacheManager.UpdateCacheModel<Models.SessionItem>(
                                                new Dictionary<string, object>() { { "lastTimeGetMPData", DateTime.Now } },
                                                "extid = '" + SqlEscape(currentsession.ExtID) + "'");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Cached tasks are filtered to this session's site and client,
                                // keeping only rows with seestlock = 0.
                                tasks = SessionCacheManager.GetCacheList<Models.DummyCloudTaskItem>(
                                    string.Format("{0} and {1} and {2}",
                                    "siteid = '" + SqlEscape(currentsession.SiteID) + "'",
                                    "clientid = '" + SqlEscape(currentsession.ClientID) + "'",
                                    "seestlock = 0"), "");
                            }
                            data["cloudtasks"] = tasks == null ? null : JsonConvert.SerializeObject(tasks);

                            //附加小程序信息
                            AddMiniAppInfo(currentsession, ref data);
                        }
                        #endregion
                    }
                    data["visitor"] = currentsession == null
                                        ? null
                                        : JsonConvert.SerializeObject(currentsession);
                    List<Models.WorkOrderItem> workOrders = null;
                    if (currentsession != null)
                    {
                        //加载工单信息
                        workOrders = new WCClient.Code.Data.WorkOrderData().GetWorkOrderListByVisitorID(
                            currentsession.ExtID, 0, 50);
                    }
                    data["workOrder"] = workOrders == null ? null : JsonConvert.SerializeObject(workOrders);
                }

                // Skips the UI update when the form has no window handle yet or has already been
                // disposed.
                if (!this.IsHandleCreated || this.IsDisposed) return;
                this.Invoke(new Action(() =>
                    {
                        //刷新聊天界面
                        System.Diagnostics.Debug.Print(data.ToString());
                    }));
            }
            catch (Exception e) { App.WriteLog("初始化聊天界面:" + e.ToString()); }
        }

        //清理超时的会话
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearExpiredSessions()
        {
            try
            {
                int expmins;
                // With more than 6000 cached sessions the purge always runs with a 30-minute
                // timeout, ignoring AutoClearSession.
                if (SessionCacheManager.GetCacheCount<Models.SessionItem>("") > 6000)
                {
                    expmins = 30;
                }
                else
                {
                    if (Settings.Default.AutoClearSession != 1) return;
                    // Otherwise the purge runs only when AutoClearSession is 1, and a configured
                    // timeout under 15 minutes is raised to 30: 10 becomes 30, while 20 stays 20.
                    expmins = Settings.Default.SessionTimeout < 15 ? 30 : Settings.Default.SessionTimeout;
                }

                // ServerTicks is read as DateTime ticks; a value of zero gives MinValue, which
                // stops the purge.
                var current_tick = new DateTime(SynchData.ServerTicks);
                if (current_tick == DateTime.MinValue) return;
                // The cutoff is server time minus the timeout, e.g. 12:00 with 30 minutes clears
                // sessions older than 11:30; the returned ids are the sessions that were removed.
                var vids = SessionCacheManager.ClearTimeoutSessions(current_tick.AddMinutes(-expmins));
                if (vids.Count() == 0) return;

                if (!this.IsHandleCreated || this.IsDisposed) return;
                //更新访客的会话
                Invoke(new Action(() => { UpdateSession(vids); }));
            }
            catch (Exception e) { App.WriteLog("每分钟清理一下超时的会话:" + e.ToString()); }
        }
    }
}
