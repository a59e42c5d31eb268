/*
 * Builds JSON payloads that describe whatever the user has selected in the chat list and pushes
 * them into the embedded chat browser by calling its global JavaScript functions.
 * AppGlobal.CurrentSelected and AppGlobal.CurrentSelectedKind act as shared state, and each method
 * branches on the kind to decide which caches, CRM records, work orders or WeChat contexts to
 * read. Every browser call goes through InvokeOnUiThreadIfRequired, so these methods can run off
 * the UI thread. A third routine removes timed-out sessions based on server time and asks the page
 * to reload its session list. Exceptions are logged and swallowed, so a failure leaves the page
 * untouched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Remote.Event;
using Net.HtmlUI;
using OpenExpertSystems.DockControl;
using ChromeUI;
using WCClient.Cef3;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;
using OEssential.Utility.ExtMethod;
using OEssential.Services;
using OEssential.Services.Models;
using OEssential.Services.REST;
using OEssential.Utility;
using OEssential.Service.IM;
using OEssential.Service.IM.Models;
using OEssential.UITools;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.DBHelper;
using WCClient.Code.Data.WirteLog;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Fills the right-hand frame by calling loadRightFrame. Every payload carries
        /// currentSelected and currentSelectedKind; most branches add a "current" entry. If the
        /// kind matches none of the branches, nothing is sent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendSelectedChatDetails()
        {

            try
            {

                JObject data = new JObject();
                data.Add("currentSelected", AppGlobal.CurrentSelected);
                // The kind is sent as its integer value, so the page compares numbers rather than
                // enum names.
                data.Add("currentSelectedKind", (int)AppGlobal.CurrentSelectedKind);
                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
                {
                    // The cache is queried with a filter string of the form "- op.ID=<id>".
                    // "current" holds a JSON string rather than a nested object, because
                    // SerializeObject returns text, so the page must parse it again.
                    var cacheItem = OperatorCacheManager.GetCacheModel<OperatorItem>($"- op.ID=" + AppGlobal.CurrentSelected, "");
                    data.Add("current", cacheItem == null ? null : JsonConvert.SerializeObject(cacheItem));

                    this.InvokeOnUiThreadIfRequired(() =>
                        this.GetChatBrowser().GetGlobalObject().CallFunction("loadRightFrame", new List<object>() { data })
                    );

                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.visitor ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfans ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.afans ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.wechat ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.wbchat ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.appchat ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.qychat)
                {
                    SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>($"- ID={AppGlobal.CurrentSelected}", "");
                    this.InvokeOnUiThreadIfRequired(() =>
                        this.GetChatBrowser().GetGlobalObject().CallFunction("loadRightFrame", new List<object>() { data })
                    );
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser)
                {
                    var cacheItem = IMCollection.GetWeixinUser(AppGlobal.CurrentSelected);
                    data.Add("current", cacheItem == null ? null : JsonConvert.SerializeObject(cacheItem.ToJObject()));


                    this.InvokeOnUiThreadIfRequired(() =>
                        this.GetChatBrowser().GetGlobalObject().CallFunction("loadRightFrame", new List<object>() { data })
                    );
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    // For wfriend the selection is "<owner openid>|<friend username>". If the
                    // value has no '|' or the owner is unknown, friend stays null and the frame
                    // still loads with a null "current".
                    var obj = AppGlobal.CurrentSelected.Split('|');
                    WXUser friend = null;
                    if (obj.Length > 1)
                    {
                        var openid = obj[0];
                        var username = obj[1];
                        ChatContext owneruser = IMCollection.WeixinUsers(openid);
                        if (owneruser != null)
                        {
                            friend = owneruser.GetFriendOrMemberByID(username) as WXUser;
                        }
                    }
                    data.Add("current", friend == null ? null : JsonConvert.SerializeObject(friend.ToJObject()));


                    this.InvokeOnUiThreadIfRequired(() =>
                        this.GetChatBrowser().GetGlobalObject().CallFunction("loadRightFrame", new List<object>() { data })
                    );
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat)
                {
                    // Unlike the wfriend branch, this one indexes obj[1] without checking the
                    // length. A selection with no '|' throws and ends in the catch, so nothing is
                    // sent.
                    var obj = AppGlobal.CurrentSelected.Split('|');
                    var ownerID = obj[0];
                    var targetID = obj[1];
                    var Owner = IMCollection.WeixinUsers(ownerID);
                    // A missing owner, a missing friend or a missing chat service each return
                    // before loadRightFrame is called.
                    if (Owner == null)
                    {
                        return;
                    }
                    var friend = Owner.GetFriendOrMemberByID(targetID) as WXUser;
                    if (friend == null)
                    {
                        return;
                    }
                    data.Add("current", JsonConvert.SerializeObject(friend.ToJObject()));
                    data.Add("me", JsonConvert.SerializeObject(Owner.me.ToJObject()));
                    var newMsgs = friend.GetMsgFromAll();

                    var chatService = IMCollection.GetChatService(ownerID);
                    if (chatService == null)
                        return;
                    // Collects the messages to display: either the stored message itself, or a
                    // rewritten clone when it carries an embedded sender.
                    List<WXMsg> otherList = new List<WXMsg>();
                    if (newMsgs != null && newMsgs.Count > 0)
                    {
                        int num_P = 0;
                        foreach (var info in newMsgs)
                        {
                            // Each type-1 message not yet flagged IsLight is flagged here and
                            // counted. Because the flag is set on the stored message, a later call
                            // does not count it again.
                            if (info.MsgType == 1 && !info.IsLight)
                            {
                                info.IsLight = true;
                                num_P++;
                            }
                            // A message passes through unchanged unless its Validity starts with
                            // "M1;" and the friend has group members. Other messages are edited on
                            // the object returned by Clone, not on info itself.
                            if (!info.Validity.StartsWith("M1;") || friend.GroupMembers.Count == 0)
                            {
                                otherList.Add(info);
                                continue;
                            }
                            WXMsg copy = (WXMsg)info.Clone();
                            // The pattern matches word characters, then ";P", then either the end
                            // of the text or ";" and everything after it. Group 1 is therefore
                            // empty or starts with ';'. Example: the content "hi a;P;u1" gives
                            // group 1 ";u1" and leaves "hi " after the replace below.
                            Match validity = Regex.Match(copy.Content, @"\w*;P($|;.+)", RegexOptions.IgnoreCase);
                            if (validity.Success)
                            {
                                copy.SetRealFromUser(validity.Groups[1].Value);
                                copy.Content = Regex.Replace(copy.Content, @"\w*;P($|;.+)", "", RegexOptions.IgnoreCase);
                                copy.Content = copy.Content.Replace(@"lockfile:-1", "*****");
                            }
                            // When a real sender is set, it is looked up among the friend's
                            // members so the page can show that sender's nickname. An unknown ID
                            // leaves the nickname unset.
                            if (!String.IsNullOrEmpty(copy.GetRealFromUser()))
                            {
                                WXUser fromuser = friend.GetFriendOrMemberByID(copy.GetRealFromUser()) as WXUser;
                                if (fromuser != null)
                                {
                                    copy.SetRealFromNickName(fromuser.NickName);
                                }
                            }
                            otherList.Add(copy);
                        }
                        // ProcessImageMessage runs at most once per call, and only when at least
                        // one message was newly flagged in the loop above.
                        if (num_P > 0)
                            chatService.ProcessImageMessage(Owner.me.UserName, friend.UserName);
                    }
                    // chatlist is also sent as a JSON string. It becomes an empty array when there
                    // are no messages or none survived.
                    data.Add("chatlist", JsonConvert.SerializeObject(otherList));
                    this.InvokeOnUiThreadIfRequired(() =>
                        this.GetChatBrowser().GetGlobalObject().CallFunction("loadRightFrame", new List<object>() { data })
                    );
                }

            }
            catch (Exception ex)
            {

                // Any failure in the branches above is logged with the "LoadChat:" prefix, and the
                // page receives nothing.
                LogTextHelper.Error($"LoadChat:{ex.ToString()}");
            }

        }
        /// <summary>
        /// Builds the customer and work-order panel and sends it with loadCustomWorkOrder. Unlike
        /// the method above, unknown kinds still reach the call, carrying a null "current". Only
        /// the early returns in the wchat/wfriend branch skip it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SendSelectedSessionDetails()
        {
            try
            {

                JObject data = new JObject();
                int sessionKind = (int)AppGlobal.CurrentSelectedKind;
                data.Add("currentSelected", AppGlobal.CurrentSelected);
                data.Add("currentSelectedKind", (int)sessionKind);

                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.visitor ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfans ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.afans ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.wechat ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.wbchat ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.appchat ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.qychat)
                {
                    // If no session is found, the dictionary, CRM and cloud-task steps are
                    // skipped, but "current" and "worders" are still added as null.
                    SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>($"- ID={AppGlobal.CurrentSelected}", "");
                    if (currentsession != null)
                    {
                        // Dictionary entries with ParentID 1 and 2 are sent under sexModel and
                        // typeModel.
                        var SexModel = SettingCacheManager.GetCacheList<DictionaryItem>("- ParentID=" + 1, "");

                        data.Add("sexModel", SexModel == null ? null : JsonConvert.SerializeObject(SexModel));
                        var TYPEModel = SettingCacheManager.GetCacheList<DictionaryItem>("- ParentID=" + 2, "");

                        data.Add("typeModel", TYPEModel == null ? null : JsonConvert.SerializeObject(TYPEModel));

                        String VisitorID = currentsession.GetVisitorID();

                        // curCustom is added only when a visitor ID exists and the CRM lookup
                        // finds a record. Otherwise the key is absent rather than null.
                        if (!String.IsNullOrEmpty(VisitorID))
                        {
                            CRMData crmdata = new CRMData();
                            var current = crmdata.GetCustomItem($"- ID={VisitorID}", true);
                            if (current != null)
                            {
                                data.Add("curCustom", JsonConvert.SerializeObject(current));
                            }
                        }

                        if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfans || AppGlobal.CurrentSelectedKind == EnumSelectedKind.afans)
                        {
                            List<DummyCloudTaskItem> cloudtask = null;
                            // Cloud tasks are fetched remotely only when the session's touch time
                            // is more than a day old. Example: with touch at yesterday 09:00 and
                            // now today 10:00, the cutoff is yesterday 10:00, so the cloud is
                            // used. Newer sessions read the local cache.
                            if (currentsession.GetTouch() < DateTime.Now.AddDays(-1))
                            {
                                // Without an access token, cloudtask stays null and is sent as
                                // null.
                                TokenItem mpaccesstoken = SettingCacheManager.GetMPAccessToken(true);
                                if (mpaccesstoken != null)
                                {
                                    bool refrashFromCloud = false;
                                    // The callee reports through the ref flag whether it actually
                                    // hit the cloud. Only then are the tasks cached and touch set
                                    // to now, which makes calls within the next day read the cache
                                    // instead.
                                    cloudtask = SynchCommonData.GetCloudTask(mpaccesstoken.AccessToken, currentsession.GetOpenID(), currentsession.GetUserName(), 0, 2, ref refrashFromCloud);
                                    if (refrashFromCloud)
                                    {
                                        if (cloudtask != null)
                                        {
                                            foreach (var info in cloudtask)
                                            {
                                                SessionCacheManager.AddCacheModel<DummyCloudTaskItem>(info);
                                            }
                                            SessionCacheManager.UpdateCacheModel<SessionItem>(
                                                new Dictionary<string, object>() { { "touch", DateTime.Now } },
                                                $"- ID={currentsession.GetVisitorID()}");
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The local read keeps only tasks for this fan's openid and
                                // account whose unread value is 0.
                                cloudtask = SessionCacheManager.GetCacheList<DummyCloudTaskItem>($"- fans.openid='{currentsession.GetOpenID()}' and fans.useraccount='{currentsession.GetUserName()}' and unread=0", "");
                            }
                            data.Add("cloudtask", cloudtask == null ? null : JsonConvert.SerializeObject(cloudtask));
                            // The payload is passed by ref so loadCustomWorkOrder can add to it,
                            // or replace it, before it is sent below.
                            loadCustomWorkOrder(currentsession, ref data);
                        }
                    }
                    data.Add("current", currentsession == null ? null : JsonConvert.SerializeObject(currentsession));

                    List<WorkOrderItem> result_2 = null;
                    if (currentsession != null)
                    {
                        // Work orders are looked up by the session's visitor ID. Without a
                        // session, worders is sent as null.
                        result_2 = new WorkOrderData().GetWorkOrderListByVisitorID(currentsession.GetVisitorID(), 50);
                    }

                    data.Add("worders", result_2 == null ? null : JsonConvert.SerializeObject(result_2));

                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat || AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    // The selection must be "<owner openid>|<friend username>". Too few parts, an
                    // unknown owner or an unknown friend each return without calling the page.
                    var obj = AppGlobal.CurrentSelected.Split('|');
                    WXUser friend = null;
                    if (obj.Length < 2)
                        return;
                    var openid = obj[0];
                    var username = obj[1];
                    ChatContext owneruser = IMCollection.WeixinUsers(openid);
                    if (owneruser == null)
                    {
                        return;
                    }
                    friend = owneruser.GetFriendOrMemberByID(username) as WXUser;

                    if (friend == null)
                        return;
                    var SexModel = SettingCacheManager.GetCacheList<DictionaryItem>("- ParentID=" + 1, "");

                    data.Add("sexModel", SexModel == null ? null : JsonConvert.SerializeObject(SexModel));
                    var TYPEModel = SettingCacheManager.GetCacheList<DictionaryItem>("- ParentID=" + 2, "");

                    data.Add("typeModel", TYPEModel == null ? null : JsonConvert.SerializeObject(TYPEModel));
                    CRMData dataClient = new CRMData();

                    // The CRM key is built from friend.Owner, while the work-order key at the
                    // lookup below uses the openid taken from the selection. Both are joined to
                    // the friend's ID with '|'.
                    string visitor = friend.Owner + '|' + friend.GetID();
                    var current = dataClient.GetCustomBy_WX_GID(visitor);
                    if (current != null)
                    {
                        data.Add("curCustom", JsonConvert.SerializeObject(current));
                    }
                    data.Add("current", JsonConvert.SerializeObject(friend.ToJObject()));

                    List<WorkOrderItem> result_2 = new WorkOrderData().GetWorkOrderListByVisitorID(openid + "|" + friend.GetID(), 50);

                    data.Add("worders", result_2 == null ? null : JsonConvert.SerializeObject(result_2));
                }
                else
                {
                    // Other kinds still send the payload, with an explicit null "current" so the
                    // key is always present.
                    data.Add("current", null);
                }
                // This single call serves every branch that did not return early.
                this.InvokeOnUiThreadIfRequired(() =>
                this.GetChatBrowser().GetGlobalObject().CallFunction("loadCustomWorkOrder", new List<object>() { data })
            );

            }
            catch (Exception ex)
            {

                LogTextHelper.Error($"LoadChat:{ex.ToString()}");
            }

        }
        /// <summary>
        /// Removes sessions idle longer than a timeout, measured against server time. The page's
        /// session list is reloaded only if something was removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RunSessionCleanupLoop()
        {

            try
            {
                // The timeout is in minutes, and 30 is the fallback.
                int timout = 30;
                int count = SessionCacheManager.GetCacheCount<SessionItem>("");
                // With at most 6000 cached sessions, cleanup runs only if AutoClearSession is 1,
                // and it uses the configured timeout, with values below 15 replaced by 30 (10
                // gives 30, 20 gives 20). Above 6000 sessions, cleanup always runs with 30
                // minutes.
                if (count <= 6000)
                {
                    if (ClientConfigDefault.Configuration.GetAsInt<AppConfigurationKeys>(AppConfigurationKeys.AutoClearSession) != 1)
                    {
                        return;
                    }
                    if (ClientConfigDefault.Configuration.GetAsInt<AppConfigurationKeys>(AppConfigurationKeys.SessionTimeout) < 15)
                    {
                        timout = 30;
                    }
                    else
                    {
                        timout = ClientConfigDefault.Configuration.GetAsInt<AppConfigurationKeys>(AppConfigurationKeys.SessionTimeout);
                    }
                }
                // Server ticks of 0 produce DateTime.MinValue, which is treated as "server time
                // not yet known", so nothing is cleared.
                DateTime now = new DateTime(SynchData.ServerTicks);
                if (now == DateTime.MinValue)
                {
                    return;
                }
                // The cutoff is server time minus the timeout. Example: at 12:00 with a 30-minute
                // timeout, sessions older than 11:30 are cleared. Only the number of returned IDs
                // is used.
                List<string> vids = SessionCacheManager.ClearTimeoutSessions(now.AddMinutes((double)(-timout)));
                if (vids.Count() == 0)
                {
                    return;
                }
                // sessionReload takes no arguments, so the page reloads its whole list.
                this.InvokeOnUiThreadIfRequired(() =>
                    this.GetChatBrowser().GetGlobalObject().CallFunction("sessionReload")
                );
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so a failed pass does not stop later calls.
                LogTextHelper.Error($"ClearSession错误:{ex.ToString()}");
            }

        }
    }
}
