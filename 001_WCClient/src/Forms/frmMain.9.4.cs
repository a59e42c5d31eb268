/*
 * Builds JSON payloads that describe the current selection and passes them to the embedded
 * Chromium page, and removes idle sessions from the local session cache. InvokeWeixinInit and
 * InvokeWeixinChat both read AppGlobal.CurrentSelected and AppGlobal.CurrentSelectedKind. They
 * look the selection up in the operator, chat-context or session caches and fill a JObject. The
 * JObject's text then goes to Chromium.wvfzmadwjfl().G4oNPCg0qPfKGkwr through Invoke, under
 * "weixin_init" or "weixin_chat". DropTimeoutSessions works out a cutoff from the server clock and
 * sends the ids of the dropped sessions under "drop_session". Every method catches all exceptions
 * and writes them to Trace, so no failure reaches the caller.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using WCClient;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Management;

using Net.HtmlUI;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Sends the first view of the selection. Every payload carries currentkey and currentkind,
        /// and "value" depends on the kind. A wchat selection also gets "me" and "msglist", and its
        /// incoming unread messages are marked as read on the way.
        /// </summary>
        private void InvokeWeixinInit()
        {
            try
            {
                // The payload is filled on the calling thread, and only the final send is
                // marshaled to the form's thread through Invoke.
                JObject data = new JObject();
                data["currentkey"] = AppGlobal.CurrentSelected;
                // The enum goes out as its integer value, so the page compares against numbers.
                data["currentkind"] = (int)AppGlobal.CurrentSelectedKind;
                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
                {
                    // The operator cache key is "Guid" followed by the selection key. A cache miss
                    // sends a JSON null as the value rather than skipping the send.
                    OperatorItem operatorItem = OperatorCacheManager.GetCacheModel<OperatorItem>("Guid" + AppGlobal.CurrentSelected, "");
                    data["value"] = operatorItem == null ? null : JsonConvert.SerializeObject(operatorItem);
                    // Invoke throws when the window handle does not exist yet or the form is
                    // disposed, so this check skips the send in those states.
                    if (!IsHandleCreated || IsDisposed) return;
                    this.Invoke((Action)(() =>
                    {
                        // JObject.ToString produces indented JSON text, so the page receives a
                        // string it must parse, not an object.
                        Chromium.wvfzmadwjfl().G4oNPCg0qPfKGkwr(
                            "weixin_init",
                            CfrV8Value.CreateString(data.ToString()));
                    }));
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser)
                {
                    var user = (WXUser)v8T0hwjfx8t2qapAqGm(AppGlobal.CurrentSelected);
                    data["value"] = user == null ? null : JsonConvert.SerializeObject(user.Clone());
                    this.Invoke((Action)(() =>
                    {
                        Chromium.wvfzmadwjfl().G4oNPCg0qPfKGkwr(
                            "weixin_init",
                            CfrV8Value.CreateString(data.ToString()));
                    }));
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    // The wfriend key has the form contextId|userName. For example "c1|u9" gives
                    // context "c1" and user "u9". A key without '|' leaves friend null, so the
                    // value is sent as null.
                    string[] keys = AppGlobal.CurrentSelected.Split('|');
                    WXUser friend = null;
                    if (keys.Length > 1)
                    {
                        var chatContext = AppGlobal.GetChatContext(keys[0]);
                        if (chatContext != null)
                        {
                            friend = chatContext.GetUser(keys[1]) as WXUser;
                        }
                    }

                    data["value"] = friend == null ? null : JsonConvert.SerializeObject(friend.Clone());
                    this.Invoke((Action)(() =>
                    {
                        Chromium.wvfzmadwjfl().G4oNPCg0qPfKGkwr(
                            "weixin_init",
                            CfrV8Value.CreateString(data.ToString()));
                    }));
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat)
                {
                    string[] keys = AppGlobal.CurrentSelected.Split('|');
                    var contextId = keys[0];
                    var userName = keys[1];
                    var chatContext = AppGlobal.GetChatContext(contextId);
                    // A missing context or user returns without sending anything at all. The
                    // wfriend branch differs here: it still sends a null value.
                    if (chatContext == null)
                    {
                        return;
                    }
                    var chatUser = chatContext.GetUser(userName) as WXUser;
                    if (chatUser == null)
                    {
                        return;
                    }
                    // "value" holds the result of oeGHipjg39K5elEVpxl for the chat user, and "me"
                    // holds a clone of the context's own user.
                    data["value"] = JsonConvert.SerializeObject(oeGHipjg39K5elEVpxl(chatUser));
                    data["me"] = JsonConvert.SerializeObject(chatContext.me.Clone());
                    List<WXMsg> messages = chatUser.GetMsgFromAll();
                    var chatService = AppGlobal.GetChatService(contextId);
                    // The service is looked up by the same contextId. If it is missing, the method
                    // returns before msglist is built and nothing is sent.
                    if (chatService == null) return;
                    List<WXMsg> msgList = new List<WXMsg>();
                    if (messages != null && messages.Count > 0)
                    {
                        // Counts only the messages flipped from unread to read during this pass.
                        int unreadCount = 0;
                        foreach (WXMsg msg in messages)
                        {
                            // A message is flipped only when eoaMkCjYrYnAqPrqEb3 returns 1 and
                            // isreaded is still false. Messages already read are not counted
                            // again.
                            if (eoaMkCjYrYnAqPrqEb3(msg) == 1 && !msg.isreaded)
                            {
                                msg.isreaded = true;
                                unreadCount++;
                            }
                            // The group branch needs two things: kP0CDqJ7ECI77r8AKvR must hold for
                            // olSPWCjViaXUq4dy9JU(msg) and "@@", and the chat user must have at
                            // least one group member. Other messages go into the list unchanged.
                            if (kP0CDqJ7ECI77r8AKvR(olSPWCjViaXUq4dy9JU(msg), "@@") && chatUser.GroupMembers.Count > 0)
                            {
                                // The edits below are made on the object that Clone returns, which
                                // is what goes into msgList. The variable msg is never reassigned.
                                WXMsg groupMsg = (WXMsg)msg.Clone();
                                Match match = Regex.Match(groupMsg.content, @"^@([a-zA-Z0-9]+)\u2005", RegexOptions.IgnoreCase);
                                if (match.Success)
                                {
                                    groupMsg.displayusername = match.Groups[1].Value;
                                    groupMsg.content = Regex.Replace(groupMsg.content, @"^@([a-zA-Z0-9]+)\u2005", "", RegexOptions.IgnoreCase);
                                    // "<br/>" becomes a newline only when the prefix matched.
                                    // Unmatched content keeps its markup.
                                    groupMsg.content = groupMsg.content.Replace("<br/>", "\n");
                                }
                                // Without a match, displayusername keeps whatever value the clone
                                // already carried, so a lookup can still happen.
                                if (!string.IsNullOrEmpty(groupMsg.displayusername))
                                {
                                    // The member is looked up by display name through
                                    // t9LRYXjnxbfg77y9PiA. A hit sets displayfullname from
                                    // hveTUKjHGYKingESVLv, and a miss leaves it as it was.
                                    WXUser member = (WXUser)t9LRYXjnxbfg77y9PiA(chatUser, groupMsg.displayusername);
                                    if (member != null)
                                    {
                                        groupMsg.displayfullname = (string)hveTUKjHGYKingESVLv(member);
                                    }
                                }
                                msgList.Add(groupMsg);
                            }
                            else
                            {
                                msgList.Add(msg);
                            }
                        }
                        // xJoJfGCvgCVcXdyNn8d runs once per call, however many messages were
                        // flipped. It receives Bj1dm4CVp2MWInZSJCQ of both the own user and the
                        // chat user.
                        if (unreadCount > 0) xJoJfGCvgCVcXdyNn8d(chatService, Bj1dm4CVp2MWInZSJCQ(chatContext.me), Bj1dm4CVp2MWInZSJCQ(chatUser));
                    }
                    // An empty or missing message list is serialized as "[]", not null.
                    data["msglist"] = JsonConvert.SerializeObject(msgList);
                    this.Invoke((Action)(() =>
                    {
                        Chromium.wvfzmadwjfl().G4oNPCg0qPfKGkwr(
                            "weixin_init",
                            CfrV8Value.CreateString(data.ToString()));
                    }));
                }
                else
                {
                    // The session cache key is "visitorid", then the selection, then a single
                    // quote.
                    var currentSession = SessionCacheManager.GetCacheModel<SessionItem>("visitorid" + AppGlobal.CurrentSelected + "'", "");
                    if (!IsHandleCreated || IsDisposed) return;
                    this.Invoke((Action)(() =>
                    {
                        // This branch assigns "value" inside the invoked delegate, which captures
                        // data and currentSession. The other branches assign it before Invoke.
                        data["value"] = currentSession == null ? null : JsonConvert.SerializeObject(currentSession);
                        Chromium.wvfzmadwjfl().G4oNPCg0qPfKGkwr(
                            "weixin_init",
                            CfrV8Value.CreateString(data.ToString()));
                    }));
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("调用JS接口weixin.init发生错误：" + ex.ToString());
            }
        }

        /// <summary>
        /// Sends the detail view of the selection: tag lists, customer info, the value, related
        /// work orders and, for session kinds 3 and 4, cloud tasks. The payload is sent once at the
        /// end. Colleague selections get only a null value.
        /// </summary>
        private void InvokeWeixinChat()
        {
            try
            {
                JObject data = new JObject();
                data["currentkey"] = AppGlobal.CurrentSelected;
                int selectedkind = (int)AppGlobal.CurrentSelectedKind;
                data["currentkind"] = selectedkind;
                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
                {
                    data["value"] = null;
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat || AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    string[] keys = AppGlobal.CurrentSelected.Split('|');
                    WXUser chatUser = null;
                    // Unlike in InvokeWeixinInit, a wfriend key without '|' returns here without
                    // sending.
                    if (keys.Length < 2) return;
                    string contextId = keys[0];
                    string userName = keys[1];
                    var chatContext = AppGlobal.GetChatContext(contextId);
                    if (chatContext == null)
                    {
                        return;
                    }
                    chatUser = chatContext.GetUser(userName) as WXUser;
                    if (chatUser == null) return;
                    // "type" + 1 concatenates to "type1", and the staff list below uses "type2".
                    List<DictionaryItem> customerTags = SettingCacheManager.GetCacheList<DictionaryItem>("type" + 1, "");
                    data["customertaglist"] = customerTags == null ? null : JsonConvert.SerializeObject(customerTags);
                    List<DictionaryItem> staffTags = SettingCacheManager.GetCacheList<DictionaryItem>("type" + 2, "");
                    data["stafftaglist"] = staffTags == null ? null : JsonConvert.SerializeObject(staffTags);
                    // The customer key is the user's Owner, then "customers", then
                    // k1PBCBC5Yx0NvcCv3Rg of a clone. The lookup also passes userName. When there
                    // is no match, "customerinfo" is left out entirely rather than set to null.
                    string customerKey = string.Concat(chatUser.Owner, "customers", k1PBCBC5Yx0NvcCv3Rg(chatUser.Clone()));
                    CustomItem customer = (CustomItem)BRvLtnCXTFfplCZYYYQ(customerKey, userName);
                    if (customer != null)
                    {
                        data["customerinfo"] = JsonConvert.SerializeObject(customer);
                    }
                    data["value"] = JsonConvert.SerializeObject(chatUser.Clone());
                    //相关订单
                    List<WorkOrderItem> workOrderList = new WorkOrderData().GetWorkOrderListByVisitorID(string.Concat(contextId, "customers", mIuK1RC4CIavsx4UiGy(chatUser)), 0, 50);
                    // Work orders are fetched with the key contextId + "customers" +
                    // mIuK1RC4CIavsx4UiGy(chatUser), and with arguments 0 and 50.
                    data["orderinfolist"] = workOrderList == null ? null : JsonConvert.SerializeObject(workOrderList);
                }
                else
                {
                    var currentSession = SessionCacheManager.GetCacheModel<SessionItem>("visitorid" + AppGlobal.CurrentSelected + "'", "");
                    if (currentSession != null)
                    {
                        List<DictionaryItem> customerTags = SettingCacheManager.GetCacheList<DictionaryItem>("type" + 1, "");
                        data["customertaglist"] = customerTags == null ? null : JsonConvert.SerializeObject(customerTags);
                        List<DictionaryItem> staffTags = SettingCacheManager.GetCacheList<DictionaryItem>("type" + 2, "");
                        data["stafftaglist"] = staffTags == null ? null : JsonConvert.SerializeObject(staffTags);
                        string visitorId = currentSession.visitorid;
                        // "customerinfo" comes from the session's Owner, and only when the session
                        // has a non-empty visitorid.
                        if (!string.IsNullOrEmpty(visitorId))
                        {
                            CustomItem customer = (CustomItem)currentSession.Owner;
                            if (customer != null)
                            {
                                data["customerinfo"] = JsonConvert.SerializeObject(customer);
                            }
                        }
                        // Only session kinds 3 and 4 get "cloudtasklist" and the call to
                        // K6Trv4iVgj. Other kinds skip both.
                        if (currentSession.Kind == 3 || currentSession.Kind == 4)
                        {
                            List<DummyCloudTaskItem> cloudTasks = null;
                            // A guest message within the last 24 hours, measured on the local
                            // clock, triggers a server fetch. Older sessions read the cached tasks
                            // instead.
                            if (currentSession.last_guest_message_on > System.DateTime.Now.AddDays(-1))
                            {
                                // A null token leaves cloudTasks null, so "cloudtasklist" is sent
                                // as null.
                                TokenItem accessToken = SettingCacheManager.GetMPAccessToken(true);
                                if (accessToken != null)
                                {
                                    bool succeeded = false;
                                    cloudTasks = SynchCommonData.GetCloudTask(
                                        accessToken.access_token,
                                        (string)aO4eJtdJXkqTGYR34jA(currentSession),
                                        (string)z7oibICc9shv89eplHx(currentSession),
                                        0,
                                        2,
                                        ref succeeded);
                                    // Whatever GetCloudTask returned is serialized further down
                                    // even when succeeded is false. Only a successful, non-null
                                    // result is written into the cache, and only then is
                                    // last_role_message_on stamped with the current time.
                                    if (succeeded)
                                    {
                                        if (cloudTasks != null)
                                        {
                                            foreach (var cloudtask in cloudTasks)
                                            {
                                                SessionCacheManager.AddCacheModel(cloudtask);
                                            }
                                            SessionCacheManager.UpdateCacheModel<SessionItem>(
                                                new Dictionary<string, object>()
                                                {
                                                    {"last_role_message_on",DateTime.Now}
                                                }, "visitorid" + currentSession.visitorid + "'");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The cache key is "Kind", then aO4eJtdJXkqTGYR34jA(session), then
                                // "Sender", then z7oibICc9shv89eplHx(session), then a quote. These
                                // are the same two values that are passed to the server fetch
                                // above.
                                cloudTasks = SessionCacheManager.GetCacheList<DummyCloudTaskItem>(
                                    string.Concat(new string[]
                                    {
                                            "Kind",
                                            (string)aO4eJtdJXkqTGYR34jA(currentSession),
                                            "Sender",
                                            (string)z7oibICc9shv89eplHx(currentSession),
                                            "'"
                                    }), "");
                            }
                            data["cloudtasklist"] = cloudTasks == null ? null : JsonConvert.SerializeObject(cloudTasks);
                            // data is passed by ref, so K6Trv4iVgj may add fields or replace the
                            // whole object before it is sent.
                            K6Trv4iVgj(currentSession, ref data);
                        }
                    }
                    // With no cached session, the value and the order list both go out as null.
                    data["value"] = currentSession == null ? null : JsonConvert.SerializeObject(currentSession);
                    //相关订单
                    List<WorkOrderItem> workOrderList = null;
                    if (currentSession != null)
                    {
                        workOrderList = new WorkOrderData().GetWorkOrderListByVisitorID(currentSession.visitorid, 0, 50);
                    }
                    data["orderinfolist"] = workOrderList == null ? null : JsonConvert.SerializeObject(workOrderList);
                }
                if (!IsHandleCreated || IsDisposed) return;
                this.Invoke((Action)(() =>
                {
                    Chromium.wvfzmadwjfl().G4oNPCg0qPfKGkwr(
                        "weixin_chat",
                        CfrV8Value.CreateString(data.ToString()));
                }));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("调用JS接口进入weixin_chat发生错误：" + ex.ToString());
            }
        }

        /// <summary>
        /// Drops sessions idle longer than a timeout and tells the page which ids were removed.
        /// Pruning happens in two cases: when the cache holds more than 6000 sessions, or when the
        /// OnlyOneSession setting is 1.
        /// </summary>
        private void DropTimeoutSessions()
        {
            try
            {
                int timeOut = Settings.Default.SessionTimeOut;
                // Timeouts under 15 minutes fall back to 30. For example, 10 becomes 30 and 20
                // stays 20.
                if (timeOut < 15)
                {
                    timeOut = 30;
                }

                int sessionCount = SessionCacheManager.GetCacheCount<SessionItem>("");
                // Above 6000 cached sessions the cutoff is forced to 30 minutes, whatever the
                // settings say.
                bool tooManySessions = sessionCount > 6000;
                if (tooManySessions)
                {
                    timeOut = 30;
                }
                else
                {
                    bool autoClear = Settings.Default.OnlyOneSession == 1;
                    // Below that count, pruning runs only when OnlyOneSession is 1, and the
                    // configured timeout is re-read with the same 15-minute floor.
                    if (!autoClear) return;
                    timeOut = Settings.Default.SessionTimeOut;
                    if (timeOut < 15)
                    {
                        timeOut = 30;
                    }
                }

                // A tick count of 0 yields DateTime.MinValue, and the method stops before clearing
                // anything.
                DateTime serverTime = new DateTime(SynchData.ServerTicks);
                if (serverTime == DateTime.MinValue) return;
                // Clears sessions older than server time minus the timeout. For example, server
                // time 10:00 with a 30-minute timeout gives a cutoff of 09:30. The removed ids are
                // returned.
                var vids = SessionCacheManager.ClearTimeoutSessions(serverTime.AddMinutes(-timeOut));
                bool nothingDropped = vids.Length == 0;
                // When nothing was removed, no event is sent to the page.
                if (nothingDropped) return;
                if (!IsHandleCreated || IsDisposed) return;
                this.Invoke((Action)(() =>
                {
                    // The page receives JSON shaped as {"ids":[...]}, built from the returned id
                    // array.
                    Chromium.wvfzmadwjfl().G4oNPCg0qPfKGkwr(
                    "drop_session",
                     CfrV8Value.CreateString(JsonConvert.SerializeObject(
                     new
                     {
                         ids = vids
                     })));
                }));
            }
            catch (Exception ex)
            {
                Trace.WriteLine("调用JS接口drop_session发生错误：" + ex.ToString());
            }
        }
    }
}
