/*
 * These methods gather data for the embedded web page and push it into page JavaScript functions.
 * The data covers quick-reply texts fetched over HTTP, mall redirect data and rules, the message
 * list or contact details of the current selection, customer details with labels, cloud tasks and
 * work orders, and the ids of sessions cleared after a timeout. Most methods read the shared
 * selection in AppGlobal.CurrentSelected and CurrentSelectedKind, build a JObject, and pass it as
 * the single argument of a named JS function inside a Void callback. Exceptions are caught per
 * method and shown through Utils.Alert instead of propagating.
 */
using ChromeUI;
using ICSharpCode.SharpZipLib.Zip;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.XWPF.UserModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using ThoughtWorks.QRCode.Codec;
using ThoughtWorks.QRCode.Codec.Data;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Manager;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Work;
using WCClient.DirectX.Common;
using WCClient.Resources;
using System.IO.Compression;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Downloads the quick-reply texts for the configured account and hands them to the page's
        /// evalData function, or evalData(null) when the server returns nothing or non-JSON text.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetReplyMsg()
        {
            string url = null;
            try
            {
                string ret = null;
                // Appending DateTime.Now.Ticks as the time parameter gives every request a
                // distinct query string.
                url = string.Format("{0}/api/QuickReply/GetBDSysTextMsgByCompanyID?accountID={1}&time={2}", Config.ServerURL, Config.AccountID, DateTime.Now.Ticks);
                ret = RequestCommon.HttpGetData(url, "UTF-8", null);

                string json = null;
                if (ret != null)
                {
                    try
                    {
                        // Parsing checks that the reply is JSON, and compact formatting keeps it
                        // on one line inside the script text; a reply of "[ {\"a\":1} ]" becomes
                        // evalData([{"a":1}]).
                        json = JToken.Parse(ret).ToString(Newtonsoft.Json.Formatting.None);
                    }
                    catch (JsonReaderException)
                    {
                        // Invalid JSON is not passed on into the script string; the page receives
                        // null instead.
                        json = null;
                    }
                }

                // The check comes after the blocking HTTP call because the form may have been
                // closed or disposed while waiting.
                if (!IsHandleCreated || IsDisposed)
                    return;

                Void(() =>
                {
                    if (json != null)
                    {
                        ExecuteJSMethod(string.Concat("evalData", "(", json, ")"));
                    }
                    else
                    {
                        ExecuteJSMethod(string.Concat("evalData", "(null)"));
                    }
                });
            }
            catch (Exception ex)
            {
                Utils.Alert("获取回复消息出错：" + ex.ToString());
            }
        }
        /// <summary>
        /// MallRedirectUrl is concatenated unquoted, so its text must already be a valid JS
        /// expression for evalMallsData.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMalls()
        {
            ExecuteJSMethod(string.Concat("evalMallsData", "(", MallRuleManager.MallRedirectUrl, ")"));
        }

        /// <summary>
        /// Sends exactly the same payload to the same JS function as GetMalls.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetGroupCustoms()
        {
            ExecuteJSMethod(string.Concat("evalMallsData", "(", MallRuleManager.MallRedirectUrl, ")"));
        }
        /// <summary>
        /// Uses evalMallsData as well, but passes MallRules, which is also inserted unquoted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetMallRules()
        {
            ExecuteJSMethod(string.Concat("evalMallsData", "(", MallRuleManager.MallRules, ")"));
        }
        /// <summary>
        /// Chooses what to show from the kind of the current selection and calls loadEveryoneInfo,
        /// loadMessageList or loadInitMessageList; every payload carries the selected id and the
        /// kind as an int.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void loadMessages()
        {
            try
            {
                JObject data = new JObject();
                data.Ini("selected", AppGlobal.CurrentSelected);
                data.Ini("kind", (int)AppGlobal.CurrentSelectedKind);
                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
                {
                    // Colleague operators are cached under "C" plus the selected id; a missing
                    // entry is sent as a null "everyone".
                    var op = OperatorCacheManager.GetCacheModel<OperatorItem>("C" + AppGlobal.CurrentSelected, "");
                    data.Ini("everyone", op == null ? null : op.ToJson());

                    if (!IsHandleCreated || IsDisposed)
                        return;

                    Void(() =>
                    {
                        ExecuteJSMethod(string.Concat("loadEveryoneInfo", "(", data.ToString(), ")"));
                    });
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser)
                {
                    // For kind wuser the whole selected id is the lookup key; there is no '|'
                    // split here.
                    var w = (WXUser)MainMiddleManager.Instance.GetMSGraph(AppGlobal.CurrentSelected);
                    data.Ini("everyone", w == null ? null : w.ToJson());

                    Void(() =>
                    {
                        ExecuteJSMethod(string.Concat("loadEveryoneInfo", "(", data.ToString(), ")"));
                    });
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    // A wfriend selection has the form "chatID|buddyID"; without the second part
                    // no lookup is made and "everyone" is sent as null.
                    var s = AppGlobal.CurrentSelected.Split('|');
                    WXUser wuser = null;
                    if (s.Length > 1)
                    {
                        var chatContext = (ChatContext)MainMiddleWXManager.Instance.GetChatContext(s[0]);
                        if (chatContext != null)
                        {
                            wuser = chatContext.GetContact(s[1]) as WXUser;
                        }
                    }
                    data.Ini("everyone", wuser == null ? null : wuser.ToJson());

                    Void(() =>
                    {
                        ExecuteJSMethod(string.Concat("loadEveryoneInfo", "(", data.ToString(), ")"));
                    });
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat)
                {
                    // A wchat selection is read as "chatID|buddyID" to find the chat context and
                    // then the contact within it.
                    var s = AppGlobal.CurrentSelected.Split('|');
                    var chatID = s[0];
                    var buddyID = s[1];
                    var chatContext = (ChatContext)MainMiddleWXManager.Instance.GetChatContext(chatID);
                    // A missing context, contact or chat service ends the method without calling
                    // any JS function, so the page keeps its previous content.
                    if (chatContext == null)
                    {
                        return;
                    }
                    var wuser = chatContext.GetContact(buddyID) as WXUser;
                    if (wuser == null)
                    {
                        return;
                    }
                    data.Ini("everyone", wuser.ToJson());
                    // "current" is the account's own user in this chat context, sent alongside the
                    // contact.
                    data.Ini("current", chatContext.me.ToJson());

                    //list message
                    var lstmsg = wuser.GetMsgFromAll();
                    var chatServ = (ChatService)MainMiddleWXManager.Instance.GetChatServiceAggregate(chatID);
                    if (chatServ == null)
                        return;

                    List<WXMsg> lstdata = new List<WXMsg>();
                    if (lstmsg != null && lstmsg.LongCount() > 0)
                    {
                        //联系人消息

                        var i = 0;
                        // Incoming messages (status 1) that are still unread are marked read as
                        // they are listed, and i counts them for the update below.
                        foreach (var m in lstmsg)
                        {
                            if (m.GetStatus() == 1 && !m.IsRead())
                            {
                                m.SetRead(true);
                                i++;
                            }
                            // Group messages carry the real sender inside a replacemsg CDATA tag;
                            // these are rewritten on the object returned by Clone, not on m,
                            // before being listed.
                            if (m.GetContent().Contains("<replacemsg>") && wuser.GroupMembers.Count > 0)
                            {
                                var msg = (WXMsg)m.Clone();
                                var match = Regex.Match(msg.GetContent(), "<replacemsg><\\!\\[CDATA\\[(.*?)]]></replacemsg>", RegexOptions.IgnoreCase);
                                if (match.Success)
                                {
                                    // For content
                                    // "<replacemsg><![CDATA[abc]]></replacemsg>hi\nyou" the sender
                                    // becomes "abc" and the content becomes "hi<br/>you".
                                    msg.SetSenderID(match.Groups[1].Value);
                                    msg.SetContent(Regex.Replace(msg.GetContent(), "<replacemsg><\\!\\[CDATA\\[(.*?)]]></replacemsg>", "", RegexOptions.IgnoreCase));
                                    msg.SetContent(msg.GetContent().Replace("\n", "<br/>"));
                                }
                                if (!string.IsNullOrEmpty(msg.GetSenderID()))
                                {
                                    // The display name comes from the group member with the
                                    // extracted sender id; with no such member the name is left as
                                    // it was.
                                    var member = (WXUser)wuser.GetGroupMember(msg.GetSenderID());
                                    if (member != null)
                                    {
                                        msg.SetSenderName(member.GetDisplayName());
                                    }
                                }
                                lstdata.Add(msg);
                            }
                            else
                            {
                                lstdata.Add(m);
                            }
                        }

                        //修改最后一条信息
                        if (i > 0)
                            chatServ.UpdateChatMsg(chatContext.me.GetOpenID(), wuser.GetOpenID());
                    }
                    // lstdata keeps the original message order. When i is above zero,
                    // UpdateChatMsg has already run with the own and contact open ids before this
                    // JSON is built.
                    data.Ini("everymessage", lstdata.ToJson());

                    Void(() =>
                    {
                        ExecuteJSMethod(string.Concat("loadMessageList", "(", data.ToString(), ")"));
                    });
                }
                else
                {
                    #region(会话列表)
                    var currentsession = SessionCacheManager
                        .GetCacheModel<SessionItem>(string.Concat("G", AppGlobal.CurrentSelected, "|0000000000"), "");
                    if (!IsHandleCreated || IsDisposed)
                        return;
                    Void(() =>
                    {
                        // This branch sends only "selected" and "kind" to loadInitMessageList.
                        ExecuteJSMethod(string.Concat("loadInitMessageList", "(", data.ToString(), ")"));
                    });
                    #endregion
                }
            }
            catch (Exception ex)
            {
                Utils.Alert("载入消息出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// Builds the customer panel payload for loadSessionCustom. Colleagues get a null
        /// CustomInfo, WeChat chats and friends get contact, label and work order data, and every
        /// other kind is treated as a cached session.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void loadCustomInfo()
        {
            try
            {
                int kind = (int)AppGlobal.CurrentSelectedKind;
                JObject data = new JObject();
                data.Ini("selected", AppGlobal.CurrentSelected);
                data.Ini("kind", kind);

                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
                {
                    data.Ini("CustomInfo", null);
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat ||
                    AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    var s = AppGlobal.CurrentSelected.Split('|');
                    WXUser chu = null;
                    // Selections without a "|" separator return before any JS call.
                    if (s.Length < 2)
                        return;
                    var chatID = s[0];
                    var buddyID = s[1];
                    var chatContext = (ChatContext)MainMiddleWXManager.Instance.GetChatContext(chatID);
                    if (chatContext == null)
                    {
                        return;
                    }
                    chu = chatContext.GetContact(buddyID) as WXUser;
                    if (chu == null)
                        return;

                    // Both label dictionaries are read from the settings cache under the
                    // worderlabel kind number followed by "1" or "2"; a missing list is sent as
                    // null.
                    var WxCustomLabelsList1 =
                       SettingCacheManager.GetCacheList<DictionaryItem>
                       (string.Concat((int)EnumDictKind.worderlabel, "1"), "");
                    data.Ini("WxCustomLabelsList1", WxCustomLabelsList1 == null ? null : WxCustomLabelsList1.ToJson());

                    var WxCustomLabelsList = SettingCacheManager.GetCacheList<DictionaryItem>
                        (string.Concat((int)EnumDictKind.worderlabel, "2"), "");
                    data.Ini("WxCustomLabelsList", WxCustomLabelsList == null ? null : WxCustomLabelsList.ToJson());

                    // The contact's custom label is looked up by "Owner_UserName" together with
                    // the buddy id and is added only when found.
                    var lb = string.Concat(chu.Owner, "_", chu.GetUserName());
                    var xx = (CustomItem)WxCustomLabelAggregate.GetWxCustomLabel(lb, buddyID);
                    if (xx != null)
                    {
                        data.Ini("WxCustomLabel", xx.ToJson());
                    }

                    data.Ini("CustomInfo", chu == null ? null : chu.ToJson());

                    // Work orders for a WeChat contact are keyed by "chatID_contactID" and
                    // requested with the arguments 0 and 50.
                    var models = new WorkOrderData().GetWorkOrderListByVisitorID(string.Concat(chatID, "_", chu.GetID()), 0, 50);
                    data.Ini("WorkOrderList", models == null ? null : models.ToJson());
                }
                else
                {
                    // Sessions are cached under "G" plus the selected id plus "|0000000000"; if
                    // none is found, only CustomInfo and WorkOrderList are sent, both null.
                    var currentsession = SessionCacheManager
                        .GetCacheModel<SessionItem>(string.Concat("G", AppGlobal.CurrentSelected, "|0000000000"), "");

                    if (currentsession != null)
                    {
                        var WxCustomLabelsList1 =
                           SettingCacheManager.GetCacheList<DictionaryItem>
                            (string.Concat((int)EnumDictKind.worderlabel, "1"), "");
                        data.Ini("WxCustomLabelsList1", WxCustomLabelsList1 == null ? null : WxCustomLabelsList1.ToJson());

                        var WxCustomLabelsList = SettingCacheManager.GetCacheList<DictionaryItem>
                            (string.Concat((int)EnumDictKind.worderlabel, "2"), "");
                        data.Ini("WxCustomLabelsList", WxCustomLabelsList == null ? null : WxCustomLabelsList.ToJson());

                        var visitorID = currentsession.GetVisitorID();

                        // The session's custom label is fetched only when the session has a
                        // non-empty visitor id.
                        if (!string.IsNullOrEmpty(visitorID))
                        {
                            var xx = (CustomItem)WxCustomLabelAggregate.GetWxCustomLabel(currentsession);
                            if (xx != null)
                            {
                                data.Ini("WxCustomLabel", xx.ToJson());
                            }
                        }

                        // Only sessions of type 3 or 4 receive the CloudTask list and the
                        // FilterWorkInfo changes.
                        if (currentsession.GetSessionTypeId() == 3 ||
                            currentsession.GetSessionTypeId() == 4)
                        {
                            List<DummyCloudTaskItem> dlist = null;
                            //是否过期
                            var isexp = currentsession.GetExpriedTime() < DateTime.Now.AddDays(-1);
                            if (isexp)
                            {
                                //获取账号令牌
                                var token = SettingCacheManager.GetMPAccessToken(true);
                                if (token != null)
                                {
                                    var hasnext = false;
                                    dlist = SynchCommonData.GetCloudTask(token.ToString(), currentsession.GetSDKSessionId()
                                        , currentsession.GetCustomerInfo(), 0, 2, ref hasnext);
                                    // Tasks are cached and the session expiry reset to now only
                                    // when the call reports hasnext and returns a list; otherwise
                                    // whatever dlist holds is still sent below.
                                    if (hasnext)
                                    {
                                        if (dlist != null)
                                        {
                                            foreach (var d in dlist)
                                            {
                                                SessionCacheManager.AddCacheModel(d);
                                            }
                                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() {
                                                { "expriedtime",DateTime.Now} }, string.Concat("G", currentsession.GetVisitorID(), "|0000000000"));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A session that has not expired reads its tasks from the cache
                                // under "accountid", SDK session id, "domainid", customer info and
                                // "statusid" joined into one key.
                                dlist = SessionCacheManager.GetCacheList<DummyCloudTaskItem>
                                    (string.Concat(new string[]{
                                    "accountid",currentsession.GetSDKSessionId(),
                                    "domainid",currentsession.GetCustomerInfo(),
                                    "statusid"}),"");
                            }

                            data.Ini("CloudTask", dlist == null ? null : dlist.ToJson());

                            // FilterWorkInfo receives data by ref, so it can add to or replace the
                            // payload before it is sent.
                            FilterWorkInfo(currentsession, ref data);
                        }
                    }

                    data.Ini("CustomInfo", currentsession == null ? null : currentsession.ToJson());
                    List<WorkOrderItem> models = null;
                    if (currentsession != null)
                    {
                        models = new WorkOrderData()
                            .GetWorkOrderListByVisitorID(currentsession.GetVisitorID(), 0, 50);
                    }
                    data.Ini("WorkOrderList", models == null ? null : models.ToJson());
                }

                // Checked after all cache and network reads, just before the payload goes to the
                // page.
                if (!IsHandleCreated || IsDisposed)
                    return;

                Void(() =>
                {
                    ExecuteJSMethod(string.Concat("loadSessionCustom", "(", data.ToString(), ")"));
                });
            }
            catch (Exception ex)
            {
                Utils.Alert("载入消息详细出错：" + ex.ToString());
            }
        }
        /// <summary>
        /// Clears cached sessions whose activity is older than a timeout and tells the page which
        /// ids were removed through reloadBadSession.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearInvalidUser()
        {
            int maxnum;
            int cacheCount;
            DateTime now;
            try
            {
                cacheCount = SessionCacheManager.GetCacheCount<SessionItem>("");
                // Above 6000 cached sessions, cleanup runs with a 30-minute timeout whatever the
                // operator setting says.
                if (cacheCount > 6000)
                {
                    maxnum = 30;
                }
                else
                {
                    if (AppGlobal.LoginedOperator.AutoClearBadSession != 1)
                        return;
                    // Otherwise cleanup needs AutoClearBadSession to equal 1, and timeouts under
                    // 15 minutes are raised to 30: a setting of 10 gives 30, a setting of 20 gives
                    // 20.
                    maxnum = AppGlobal.LoginedOperator.BadSessionTimeoutMinutes < 15
                        ? 30 : AppGlobal.LoginedOperator.BadSessionTimeoutMinutes;
                }

                // Server ticks of zero produce DateTime.MinValue, and the method stops without
                // clearing anything.
                now = new DateTime(SynchData.ServerTicks);
                if (now == DateTime.MinValue)
                    return;

                // Sessions older than the cutoff are removed; with a server time of 12:00 and
                // maxnum 30, the cutoff is 11:30. The returned ids are the ones the page must
                // drop.
                var vids = SessionCacheManager.ClearTimeoutSessions(now.AddMinutes(-maxnum));
                if (vids.Length == 0)
                    return;

                if ((!IsHandleCreated || IsDisposed))
                    return;
                Void(() =>
                {
                    // The page receives an object of the form {"badsessionids": [...]} built from
                    // the removed ids.
                    ExecuteJSMethod("reloadBadSession(" + new JObject()
                        .Ini("badsessionids", vids.ToJson()).ToString() + ");");
                });
            }
            catch (Exception ex)
            {
                Utils.Alert("清理时出错：" + ex.ToString());
            }
        }
    }
}
