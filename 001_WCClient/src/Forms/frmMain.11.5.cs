/*
 * Builds the data for the currently selected chat or contact and hands it off, and prunes
 * timed-out sessions. LoadSelectedChat and LoadSelectedDetail each read AppGlobal.CurrentSelected
 * and AppGlobal.CurrentSelectedKind, branch on the kind, and fill a JObject held in a small helper
 * object. They end by passing an Action bound to that helper, together with this form, to
 * N2EuTyihspLJOymUtTB. RemoveTimeoutSessions works out a timeout window from the settings and the
 * number of cached sessions, then clears older sessions from the cache. The static helpers at the
 * end each perform one cast, property read or call on arguments typed as object.
 */
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Every branch first passes the converted selection (under GetString(27930)) and the kind
        /// as an int (under GetString(27964)) into vvv.data. After that, each kind adds its own
        /// entries. When a lookup fails, a branch either writes null and still dispatches, or
        /// returns early without dispatching anything.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadSelectedChat()
        {
            try
            {
                fp vvv = new fp();
                vvv.cgg = this;
                vvv.data = new JObject();
                tk4rWkJBITM3Wh7Kmvr(vvv.data, GetString(27930), Ljo8Ltiv23PX0yEScDY(AppGlobal.CurrentSelected));
                tk4rWkJBITM3Wh7Kmvr(vvv.data, GetString(27964), mP7yLYJFEWdHyM6B21S((int)AppGlobal.CurrentSelectedKind));
                // Colleague: the operator is read from OperatorCacheManager using
                // ConcatText(GetString(22206), selection). A missing entry writes null rather than
                // skipping the entry.
                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
                {
                    OperatorItem operatorItem = OperatorCacheManager.GetCacheModel<OperatorItem>((string)ConcatText(GetString(22206), AppGlobal.CurrentSelected), "");
                    tk4rWkJBITM3Wh7Kmvr(vvv.data, GetString(27990), operatorItem == null ? null : ahWO2JiDutGPshxqII0(operatorItem));
                    // The method returns without dispatching when QFKtsLRzpKRjERhKaWB(this) is
                    // false or O93GrmieHWVEgWvd1hU(this) is true. Only the colleague and fallback
                    // branches run this check; the wuser, wfriend and wchat branches dispatch
                    // without it.
                    if (!QFKtsLRzpKRjERhKaWB(this) || O93GrmieHWVEgWvd1hU(this))
                    {
                        return;
                    }
                    N2EuTyihspLJOymUtTB(this, new Action(vvv.cgh));
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser)
                {
                    // The whole selection string is passed to Q3p5FFi9C4wQhWqMx8e, and the result
                    // is cast to WXUser. A null result writes null but still dispatches vvv.cgi.
                    WXUser wxuser = (WXUser)Q3p5FFi9C4wQhWqMx8e(AppGlobal.CurrentSelected);
                    tk4rWkJBITM3Wh7Kmvr(vvv.data, GetString(27990), wxuser == null ? null : ahWO2JiDutGPshxqII0(rY02gREr0LtV2KCX1wM(wxuser)));
                    N2EuTyihspLJOymUtTB(this, new Action(vvv.cgi));
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    // The selection is split on '|', so "abc|u1" gives "abc" and "u1". With fewer
                    // than two parts, wxuser stays null, null is written, and vvv.cgj is still
                    // dispatched.
                    string[] array = (string[])OR69ZMJp1QEyYCr62Ir(AppGlobal.CurrentSelected, new char[] { '|' });
                    WXUser wxuser = null;
                    if (array.Length > 1)
                    {
                        ChatContext chatContext = (ChatContext)Cyc4aEiEoFhkMCM8CKh(array[0]);
                        if (chatContext != null)
                        {
                            wxuser = PRkWGQiSGmaoQO6aKDA(chatContext, array[1]) as WXUser;
                        }
                    }
                    tk4rWkJBITM3Wh7Kmvr(vvv.data, GetString(27990), wxuser == null ? null : ahWO2JiDutGPshxqII0(rY02gREr0LtV2KCX1wM(wxuser)));
                    N2EuTyihspLJOymUtTB(this, new Action(vvv.cgj));
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat)
                {
                    // Part 0 names the ChatContext and part 1 is the user name looked up inside
                    // it. This branch does no length check before indexing, unlike the wfriend
                    // branch.
                    string[] array2 = (string[])OR69ZMJp1QEyYCr62Ir(AppGlobal.CurrentSelected, new char[] { '|' });
                    string text = array2[0];
                    string userName = array2[1];
                    ChatContext chatContext = (ChatContext)Cyc4aEiEoFhkMCM8CKh(text);
                    // If the context is unresolved here, or the user is unresolved just below, the
                    // method returns and nothing is dispatched for this selection.
                    if (chatContext == null)
                    {
                        return;
                    }
                    WXUser wxuser2 = PRkWGQiSGmaoQO6aKDA(chatContext, userName) as WXUser;
                    if (wxuser2 == null)
                    {
                        return;
                    }
                    // The user goes through w392IeiwT44TjgHpX3t, while the context owner
                    // (chatContext.me) goes through rY02gREr0LtV2KCX1wM. These are two different
                    // conversions before serializing.
                    tk4rWkJBITM3Wh7Kmvr(vvv.data, GetString(27990), ahWO2JiDutGPshxqII0(w392IeiwT44TjgHpX3t(wxuser2)));
                    tk4rWkJBITM3Wh7Kmvr(vvv.data, GetString(28022), ahWO2JiDutGPshxqII0(rY02gREr0LtV2KCX1wM(chatContext.me)));
                    List<WXMsg> list = wxuser2.GetMsgFromAll();
                    ChatService chatService = (ChatService)oMBWeJEPM0htWxcl3wf(text);
                    // A missing ChatService also ends the method with no dispatch, even though
                    // data has already been written into vvv.data.
                    if (chatService == null) return;
                    List<WXMsg> list2 = new List<WXMsg>();
                    if (list != null && mlQwUME9o1trG0P5bUq(list) > 0)
                    {
                        // num counts the messages for which UOwiPRigxBGwrZLWlEW returns 1 and
                        // fCPtNqEErWbqTAsT4ws returns false. Each such message is then passed to
                        // vosMCCEgRKe8CebeZoS with true.
                        int num = 0;
                        foreach (WXMsg wxmsg in list)
                        {
                            if (UOwiPRigxBGwrZLWlEW(wxmsg) == 1 && !fCPtNqEErWbqTAsT4ws(wxmsg))
                            {
                                vosMCCEgRKe8CebeZoS(wxmsg, true);
                                num++;
                            }
                            // Messages that pass this test, when the user has at least one group
                            // member, are replaced in list2 by the result of E4fRkui3P0qZAmjsJcf.
                            // All other messages are added unchanged, so list2 keeps the same
                            // order and count as list.
                            if (PPC87aJ5LjqwaI10TxN(DrFXJjiyDkhBUOlaB9x(wxmsg), GetString(21516)) && I2JRPZi7RIG54YTS1A8(wxuser2.GroupMembers) > 0)
                            {
                                WXMsg msg = (WXMsg)E4fRkui3P0qZAmjsJcf(wxmsg);
                                // The same pattern string, GetString(21524), is used both for the
                                // match and in the Uqg6p9ijaga2AArQldA call below. Group 1 of the
                                // match is what gets passed on to ewONEoiUG5d04AniAc1.
                                Match match = (Match)DT2U3giKvv4BxVBMmMV(DviBbNi5vfMtCkyhW70(msg), GetString(21524), RegexOptions.IgnoreCase);
                                if (LvRwyxi0V6U2AH8GusL(match))
                                {
                                    ewONEoiUG5d04AniAc1(msg, nqJt1cimFCcYSvSoEYd(NexTatibVFKsnBQxcjO(jfgtEZi4pFFrLNsxEUI(match), 1)));
                                    UwJ9ROixhky06hjJcx0(msg, Uqg6p9ijaga2AArQldA(DviBbNi5vfMtCkyhW70(msg), GetString(21524), "", RegexOptions.IgnoreCase));
                                    UwJ9ROixhky06hjJcx0(msg, x09wXWJKQr6iqt5Jymv(DviBbNi5vfMtCkyhW70(msg), GetString(21602), GetString(21608)));
                                }
                                // The group-member lookup runs only when GoEGOnJZfAs2BeLnCid
                                // returns false for the value from kYfXZEipitueRij8RK9. A member
                                // that is not found leaves msg as it is.
                                if (!GoEGOnJZfAs2BeLnCid(kYfXZEipitueRij8RK9(msg)))
                                {
                                    WXUser user = (WXUser)vOK3dAiubbuonBVfToZ(wxuser2, kYfXZEipitueRij8RK9(msg));
                                    if (user != null)
                                    {
                                        l9l8SxiIqTuccV5xYJN(msg, uRpOGriQkINwdZKu9Og(user));
                                    }
                                }
                                list2.Add(msg);
                            }
                            else
                            {
                                list2.Add(wxmsg);
                            }
                        }
                        // cVQgQ8ENABcIk3BUFnT is called once after the loop, not once per message.
                        // For example, three qualifying messages give num 3 and a single call;
                        // zero qualifying messages give no call.
                        if (num > 0)
                        {
                            cVQgQ8ENABcIk3BUFnT(chatService, Mm3wTREy9TokIs8s8fq(chatContext.me), Mm3wTREy9TokIs8s8fq(wxuser2));
                        }
                    }
                    // When list is null or empty, list2 is still written as an empty list.
                    tk4rWkJBITM3Wh7Kmvr(vvv.data, GetString(28056), ahWO2JiDutGPshxqII0(list2));
                    N2EuTyihspLJOymUtTB(this, new Action(vvv.cgk));
                }
                else
                {
                    // Fallback for any other kind: vvv2 holds vvv in cgl. The session is read
                    // using GetString(8320), then the selection, then GetString(584).
                    fq vvv2 = new fq();
                    vvv2.cgl = vvv;
                    vvv2.currentsession = SessionCacheManager.GetCacheModel<SessionItem>((string)Do1aeTJQcpo9QumHKT5(GetString(8320), AppGlobal.CurrentSelected, GetString(584)), "");
                    if (!QFKtsLRzpKRjERhKaWB(this) || O93GrmieHWVEgWvd1hU(this))
                    {
                        return;
                    }
                    N2EuTyihspLJOymUtTB(this, new Action(vvv2.cgm));
                }
            }
            catch (Exception ex)
            {
                // Any exception in any branch is caught here. It is reported through
                // VMcXfiJNRjIHeNrsVKG as GetString(28068) followed by the exception text, and
                // nothing is dispatched.
                VMcXfiJNRjIHeNrsVKG(ConcatText(GetString(28068), ex.ToString()));
            }
        }

        /// <summary>
        /// Fills vr.data with detail entries for the selection, starting with the same selection
        /// and kind entries as LoadSelectedChat. It then runs a single check and dispatches vr.cgo
        /// at the end for every branch that does not return early.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadSelectedDetail()
        {
            try
            {
                fr vr = new fr();
                vr.cgn = this;
                int num = (int)AppGlobal.CurrentSelectedKind;
                vr.data = new JObject();
                tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(27930), Ljo8Ltiv23PX0yEScDY(AppGlobal.CurrentSelected));
                tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(27964), mP7yLYJFEWdHyM6B21S(num));
                if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
                {
                    // Colleague: only an explicit null is written under GetString(27990).
                    tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(27990), null);
                }
                else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat || AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
                {
                    // The wchat and wfriend kinds share this path. The method returns with no
                    // dispatch when the split gives fewer than two parts, or when the context or
                    // user cannot be resolved.
                    string[] array = (string[])OR69ZMJp1QEyYCr62Ir(AppGlobal.CurrentSelected, new char[] { '|' });
                    WXUser wxuser = null;
                    if (array.Length < 2)
                    {
                        return;
                    }
                    string text = array[0];
                    string userName = array[1];
                    ChatContext chatContext = (ChatContext)Cyc4aEiEoFhkMCM8CKh(text);
                    if (chatContext == null)
                    {
                        return;
                    }
                    wxuser = PRkWGQiSGmaoQO6aKDA(chatContext, userName) as WXUser;
                    if (wxuser == null)
                    {
                        return;
                    }
                    // Two DictionaryItem lists are read from SettingCacheManager, using
                    // GetString(8670) combined with 1 and with 2. A missing list writes null.
                    List<DictionaryItem> cacheList = SettingCacheManager.GetCacheList<DictionaryItem>((string)osDtNDiBKECkfti44DE(GetString(8670), 1), "");
                    tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(28114), cacheList == null ? null : ahWO2JiDutGPshxqII0(cacheList));
                    List<DictionaryItem> cacheList2 = SettingCacheManager.GetCacheList<DictionaryItem>((string)osDtNDiBKECkfti44DE(GetString(8670), 2), "");
                    tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(28132), cacheList2 == null ? null : ahWO2JiDutGPshxqII0(cacheList2));
                    // customKey joins wxuser.Owner and a value derived from the user, using
                    // GetString(8274) as the separator. The custom item is only written when it is
                    // found.
                    string customKey = (string)Av8a9QRq9xQS2NyDYjZ(wxuser.Owner, GetString(8274), OKTymfESTE3dbmStYsO(rY02gREr0LtV2KCX1wM(wxuser)));
                    CustomItem customItem = (CustomItem)Nx1NogEHc4lIZ302qUa(customKey, userName);
                    if (customItem != null)
                    {
                        tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(28154), ahWO2JiDutGPshxqII0(customItem));
                    }
                    tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(27990), ahWO2JiDutGPshxqII0(rY02gREr0LtV2KCX1wM(wxuser)));
                    // Work orders are fetched with the context name and a user value joined by
                    // GetString(8274), with arguments 0 and 50.
                    List<WorkOrderItem> workOrderListByVisitorID = new WorkOrderData().GetWorkOrderListByVisitorID((string)Av8a9QRq9xQS2NyDYjZ(text, GetString(8274), fkGOh6EZyuTpHq9F6QP(wxuser)), 0, 50);
                    tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(28170), workOrderListByVisitorID == null ? null : ahWO2JiDutGPshxqII0(workOrderListByVisitorID));
                }
                else
                {
                    // Fallback: when the session is missing, null is still written under
                    // GetString(27990) and GetString(28170), and the method still dispatches.
                    SessionItem sessionItem = SessionCacheManager.GetCacheModel<SessionItem>((string)Do1aeTJQcpo9QumHKT5(GetString(8320), AppGlobal.CurrentSelected, GetString(584)), "");
                    if (sessionItem != null)
                    {
                        List<DictionaryItem> cacheList3 = SettingCacheManager.GetCacheList<DictionaryItem>((string)osDtNDiBKECkfti44DE(GetString(8670), 1), "");
                        tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(28114), cacheList3 == null ? null : ahWO2JiDutGPshxqII0(cacheList3));
                        List<DictionaryItem> cacheList4 = SettingCacheManager.GetCacheList<DictionaryItem>((string)osDtNDiBKECkfti44DE(GetString(8670), 2), "");
                        tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(28132), cacheList4 == null ? null : ahWO2JiDutGPshxqII0(cacheList4));
                        string text2 = (string)pqYYTwrYZKYcnhKbCeX(sessionItem);
                        // The custom item is only looked up when GoEGOnJZfAs2BeLnCid returns false
                        // for the value from pqYYTwrYZKYcnhKbCeX.
                        if (!GoEGOnJZfAs2BeLnCid(text2))
                        {
                            CustomItem customItem = (CustomItem)VMMfP1riy8BE46EQwV4(sessionItem);
                            if (customItem != null)
                            {
                                tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(28154), ahWO2JiDutGPshxqII0(customItem));
                            }
                        }
                        // Cloud tasks are loaded only when UWeMiUrvMsEtu3SkiGR gives 3 or 4.
                        if (UWeMiUrvMsEtu3SkiGR(sessionItem) == 3 || UWeMiUrvMsEtu3SkiGR(sessionItem) == 4)
                        {
                            List<DummyCloudTaskItem> list = null;
                            // The remote fetch runs when xFDqa2E7lMs0iSJhAPR holds for the
                            // session's value compared with one day before Ii2uDwEiHAiCXVCA7YQ().
                            // Otherwise the tasks come from SessionCacheManager, using a key built
                            // from five parts.
                            if (xFDqa2E7lMs0iSJhAPR(otauqNEdfq8IIWshZLl(sessionItem), Ii2uDwEiHAiCXVCA7YQ().AddDays(-1d)))
                            {
                                TokenItem mpaccessToken = SettingCacheManager.GetMPAccessToken(true);
                                if (mpaccessToken != null)
                                {
                                    bool validFlag = false;
                                    list = SynchCommonData.GetCloudTask((string)NvlFtQPJnqmYSWrjSEr(mpaccessToken), (string)nwJOxPPlYZRrKZawNpR(sessionItem), (string)jVDqO6E34RxmpxOunRy(sessionItem), 0, 2, ref validFlag);
                                    // Tasks are cached, and the session's GetString(28194) field
                                    // is set to Ii2uDwEiHAiCXVCA7YQ(), only when validFlag is set
                                    // and list is non-null. Whatever GetCloudTask returned is
                                    // written below either way.
                                    if (validFlag)
                                    {
                                        if (list != null)
                                        {
                                            foreach (DummyCloudTaskItem dummyCloudTaskItem in list)
                                            {
                                                SessionCacheManager.AddCacheModel<DummyCloudTaskItem>(dummyCloudTaskItem);
                                            }
                                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
                                            {
                                                { (string)GetString(28194), Ii2uDwEiHAiCXVCA7YQ() }
                                            }, (string)Do1aeTJQcpo9QumHKT5(GetString(8320), pqYYTwrYZKYcnhKbCeX(sessionItem), GetString(584)));
                                        }
                                    }
                                }
                            }
                            else
                            {
                                list = SessionCacheManager.GetCacheList<DummyCloudTaskItem>((string)p80CbuE58vKhgrPSNjb(new string[]
                                {
                                    (string)GetString(26732),
                                    (string)nwJOxPPlYZRrKZawNpR(sessionItem),
                                    (string)GetString(28232),
                                    (string)jVDqO6E34RxmpxOunRy(sessionItem),
                                    (string)GetString(28264)
                                }), "");
                            }
                            tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(28292), list == null ? null : ahWO2JiDutGPshxqII0(list));
                            // vr.data is passed by ref, so eHfZsxM1Vr may replace the JObject that
                            // vr.cgo later reads.
                            eHfZsxM1Vr(sessionItem, ref vr.data);
                        }
                    }
                    tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(27990), sessionItem == null ? null : ahWO2JiDutGPshxqII0(sessionItem));
                    List<WorkOrderItem> workOrderListByVisitorID2 = null;
                    if (sessionItem != null)
                    {
                        workOrderListByVisitorID2 = new WorkOrderData().GetWorkOrderListByVisitorID((string)pqYYTwrYZKYcnhKbCeX(sessionItem), 0, 50);
                    }
                    tk4rWkJBITM3Wh7Kmvr(vr.data, GetString(28170), workOrderListByVisitorID2 == null ? null : ahWO2JiDutGPshxqII0(workOrderListByVisitorID2));
                }
                // The same check as in LoadSelectedChat: the method returns without dispatching
                // when QFKtsLRzpKRjERhKaWB is false or O93GrmieHWVEgWvd1hU is true.
                if (!QFKtsLRzpKRjERhKaWB(this) || O93GrmieHWVEgWvd1hU(this))
                {
                    return;
                }
                N2EuTyihspLJOymUtTB(this, new Action(vr.cgo));
            }
            catch (Exception ex)
            {
                VMcXfiJNRjIHeNrsVKG(ConcatText(GetString(28316), ex.ToString()));
            }
        }

        /// <summary>
        /// Removes cached sessions older than server time minus a number of minutes, then
        /// dispatches vbt.cgu when at least one id was removed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveTimeoutSessions()
        {
            try
            {
                fv vbt = new fv();
                vbt.cgt = this;
                // A setting below 15 becomes 30 minutes; otherwise the setting is used. For
                // example, 10 gives 30, and 20 gives 20.
                int num = yAqjOvEKmCy0QvgopY7(GetSettings()) < 15 ? 30 : yAqjOvEKmCy0QvgopY7(GetSettings());
                int count = SessionCacheManager.GetCacheCount<SessionItem>("");
                // With more than 6000 cached sessions, the window is forced to 30 minutes and the
                // gHmy9YE414prc8W6Mn1 check is skipped. Otherwise the method returns unless that
                // setting equals 1.
                if (count > 6000)
                {
                    num = 30;
                }
                else
                {
                    if (gHmy9YE414prc8W6Mn1(GetSettings()) != 1)
                    {
                        return;
                    }
                    num = yAqjOvEKmCy0QvgopY7(GetSettings()) < 15 ? 30 : yAqjOvEKmCy0QvgopY7(GetSettings());
                }
                // The time comes from SynchData.ServerTicks. If the result matches
                // DateTime.MinValue under khpqNa9ij2rjkhb4akI (ticks 0 gives DateTime.MinValue),
                // nothing is cleared.
                DateTime serverTime = new DateTime(SynchData.ServerTicks);
                if (khpqNa9ij2rjkhb4akI(serverTime, DateTime.MinValue))
                {
                    return;
                }
                // The cutoff is serverTime minus num minutes. For example, 10:00 with num 30 gives
                // 09:30. The ids returned are kept in vbt.vids for vbt.cgu.
                vbt.vids = SessionCacheManager.ClearTimeoutSessions(serverTime.AddMinutes(-num));
                // If no session was removed, nothing is dispatched.
                if (AswZtiEb0eWflrXYlAS(vbt.vids) == 0)
                {
                    return;
                }
                if (!QFKtsLRzpKRjERhKaWB(this) || O93GrmieHWVEgWvd1hU(this))
                {
                    return;
                }
                N2EuTyihspLJOymUtTB(this, new Action(vbt.cgu));
            }
            catch (Exception ex)
            {
                // Exceptions are reported through VMcXfiJNRjIHeNrsVKG, prefixed with
                // GetString(28376).
                VMcXfiJNRjIHeNrsVKG(ConcatText(GetString(28376), ex.ToString()));
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeRuntime()
        {
            f51TEHmdq7IybraixWM.rp7A0Mm4cPcI1dQTUpQ.SSvpdFSzHq3XJ();
        }

        /// <summary>
        /// Returns the value for id as an object. Callers cast it to string or pass it to
        /// ConcatText, which casts it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetString(int id)
        {
            return pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(id);
        }

        /// <summary>
        /// Returns Settings.Default typed as object. The helpers that read settings receive it in
        /// that form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSettings()
        {
            return Settings.Default;
        }

        /// <summary>
        /// Casts the argument back to Settings, so any other type throws InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetLanguage(object settings) => ((Settings)settings).Language;

        /// <summary>
        /// Both arguments are cast to string before string.Concat, so a non-string throws
        /// InvalidCastException, and a null string adds nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatText(object a, object b)
        {
            return string.Concat((string)a, (string)b);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetResource()
        {
            return FJrFeYLPc50LqgL31F.G8vNOd6PQ5HDALjYsH.FTg4rgXhtm();
        }

        /// <summary>
        /// Casts form to System.Windows.Forms.Form and icon to System.Drawing.Icon before assigning
        /// the icon.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFormIcon(object form, object icon) => ((System.Windows.Forms.Form)form).Icon = (System.Drawing.Icon)icon;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetChromium(object formium) => ((Formium)formium).Chromium;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGlobalObject(object browser) => ((BrowserCore)browser).GlobalObject;

        /// <summary>
        /// Casts jsObject to JSObject, name to string and property to JSProperty before calling
        /// Add.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddJSProperty(object jsObject, object name, object property) => ((JSObject)jsObject).Add((string)name, (JSProperty)property);

        /// <summary>
        /// Casts browser to BrowserCore and frameName to string before calling
        /// GlobalObjectForFrame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGlobalObjectForFrame(object browser, object frameName) => ((BrowserCore)browser).GlobalObjectForFrame((string)frameName);

        /// <summary>
        /// Casts formium to Formium and returns its RequestHandler as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRequestHandler(object formium) => ((Formium)formium).RequestHandler;
    }
}
