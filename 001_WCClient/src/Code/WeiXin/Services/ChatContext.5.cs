/*
 * Pulls contact details from the chat service in batches and merges them into this session's
 * contact store. SyncContacts takes up to 50 pending user names off the BatchGetContacts list and
 * requests those contacts, trying up to three times. It builds a WXUser for each returned contact,
 * including group members, and adds new contacts through AddToAll. When a non-empty reply leaves
 * the pending list empty, it starts the local sync and notifies syncLocalDataHandler.
 * ProcessSyncMessages pages through SyncLocalData using the seq field, adds every returned member
 * as a contact and returns how many it added, or zero on failure.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Code.WeiXin.Services
{
    public partial class ChatContext
    {
        /// <summary>
        /// 批量获取联系人(每50个一组)
        /// </summary>
        private void SyncContacts()
        {
            try
            {
                // With nothing queued, no request is sent and the completion step at the end is
                // never reached.
                if (BatchGetContacts.Count == 0)
                {
                    return;
                }
                bool bMore = false;

                string[] arrayContacts = null;
                // Copying and removing happen inside one lock on the list, so the names sent are
                // exactly the names taken off it.
                lock (BatchGetContacts)
                {
                    //大于50个的 每次只取50个（微信的限制）
                    bMore = BatchGetContacts.Count > 50;

                    // With 120 names queued, bMore is true, so 50 are copied and removed and 70
                    // stay for later calls; with 30 queued, all 30 are taken and the list becomes
                    // empty.
                    arrayContacts = new string[bMore ? 50 : BatchGetContacts.Count];

                    BatchGetContacts.CopyTo(0, arrayContacts, 0, bMore ? 50 : BatchGetContacts.Count);

                    //移除 取到的部分
                    BatchGetContacts.RemoveRange(0, bMore ? 50 : BatchGetContacts.Count);
                }
                ChatService cs = Global.Wcbc.arrayChatServices[uin];

                // Up to three attempts are made, 100 ms apart. If the third reply is still null,
                // joRec stays null and the names already removed are not put back on the list.
                int nRery = 0;
                JObject joRec = null;
                while (true)
                {
                    joRec = cs.BatchGetContact(arrayContacts);
                    if (joRec != null)
                    {
                        break;
                    }
                    nRery++;
                    if (nRery >= 3)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(100);
                }

                int nCount = 0;
                int nChatRoomMemberCount = 0;
                string userNames = string.Empty;
                // nCount is assigned only when a reply arrived, so a failed request leaves it at
                // 0, which later blocks the completion step.
                if (joRec != null && (nCount = int.Parse(joRec["Count"].ToString())) > 0)
                {
                    string strUserName = string.Empty;
                    foreach (JObject ContactItem in (IEnumerable<JToken>)joRec["ContactList"])
                    {
                        strUserName = ContactItem["UserName"].ToString();

                        WXUser wXUser = new WXUser();

                        wXUser.Owner = uin;

                        wXUser.Init(strUserName);

                        wXUser.City = ContactItem["City"].ToString();

                        wXUser.HeadImgUrl = string.Empty;

                        wXUser.NickName = ContactItem["NickName"].ToString();

                        if (ContactItem["EncryChatRoomId"] != null)
                            wXUser.EncryChatRoomId = ContactItem["EncryChatRoomId"].ToString();

                        // Entries with neither a chat room id nor a nickname are dropped before
                        // their remaining fields are read.
                        if (string.IsNullOrWhiteSpace(wXUser.EncryChatRoomId)
                            && string.IsNullOrWhiteSpace(wXUser.NickName))
                        {
                            continue;
                        }

                        wXUser.Province = ContactItem["Province"].ToString();

                        wXUser.QuanPin = ContactItem["QuanPin"].ToString();

                        wXUser.RemarkName = ContactItem["RemarkName"].ToString();

                        wXUser.RemarkQuanPin = ContactItem["RemarkQuanPin"].ToString();

                        wXUser.Sex = ContactItem["Sex"].ToString();

                        wXUser.Signature = ContactItem["Signature"].ToString();

                        wXUser.Alias = ContactItem["Alias"].ToString();

                        wXUser.ContactFlag = int.Parse(ContactItem["ContactFlag"].ToString());

                        wXUser.Statues = int.Parse(ContactItem["Statues"].ToString());

                        wXUser.VerifyFlag = int.Parse(ContactItem["VerifyFlag"].ToString());

                        // SnsFlag is stamped with the local time in ticks, not with a value from
                        // the reply.
                        wXUser.SnsFlag = DateTime.Now.Ticks;

                        //头像
                        if (ContactItem["HeadImgUrl"] != null)
                            wXUser.Seq = ReadHeadImgUrlSeq(ContactItem["HeadImgUrl"].ToString());

                        //成员信息
                        if (int.Parse(ContactItem["MemberCount"].ToString()) > 0)
                        {
                            // The counters are reset for each group, so the fallback name is built
                            // only from this group's members.
                            nChatRoomMemberCount = 0;

                            userNames = string.Empty;

                            wXUser.IsOwner = int.Parse(ContactItem["ChatRoomOwner"].ToString());

                            foreach (JObject MemberItem in (IEnumerable<JToken>)ContactItem["MemberList"])
                            {
                                WXUser wXMemberUser = new WXUser();

                                wXMemberUser.Init(MemberItem["UserName"].ToString());

                                wXMemberUser.NickName = MemberItem["NickName"].ToString();

                                wXMemberUser.DisplayName = MemberItem["DisplayName"].ToString();

                                wXMemberUser.AttrStatus = int.Parse(MemberItem["AttrStatus"].ToString());

                                // A repeated member user name keeps the first entry that was read.
                                if (!wXUser.GroupMembers.ContainsKey(wXMemberUser.UserName))
                                {
                                    wXUser.GroupMembers.Add(wXMemberUser.UserName, wXMemberUser);
                                }

                                //群名称为空时,取前三个成员的昵称
                                if (!string.IsNullOrWhiteSpace(wXMemberUser.NickName)
                                    && nChatRoomMemberCount < 3)
                                {
                                    // For members with nicknames A, empty, B, C and D, userNames
                                    // becomes "A,B,C,", and the trim below turns it into "A,B,C".
                                    userNames = userNames + wXMemberUser.NickName + ",";
                                    nChatRoomMemberCount++;
                                }
                            }
                            if (string.IsNullOrWhiteSpace(wXUser.NickName))
                            {
                                wXUser.NickName = userNames.TrimEnd(new char[]
                                {
                                    ','
                                });
                            }
                        }

                        // If the contact is already known, the new wXUser is discarded. Only when
                        // its nickname is still blank are this reply's members copied into the
                        // stored entry, and names that entry already holds are skipped.
                        WXUser contactInAll = GetContactInAll(strUserName);
                        if (contactInAll == null)
                        {
                            AddToAll(wXUser);
                        }
                        else if (string.IsNullOrWhiteSpace(wXUser.NickName))
                        {
                            foreach (JObject MemberItem2 in (IEnumerable<JToken>)ContactItem["MemberList"])
                            {
                                WXUser wXUser2 = new WXUser();

                                wXUser2.Init(MemberItem2["UserName"].ToString());

                                wXUser2.NickName = MemberItem2["NickName"].ToString();

                                wXUser2.DisplayName = MemberItem2["DisplayName"].ToString();

                                wXUser2.AttrStatus = int.Parse(MemberItem2["AttrStatus"].ToString());

                                if (contactInAll.GroupMembers.ContainsKey(wXUser2.UserName))
                                {
                                    continue;
                                }

                                contactInAll.GroupMembers.Add(wXUser2.UserName, wXUser2);
                            }
                        }
                    }
                }

                // This runs only when the reply had contacts and the pending list is now drained.
                // StartSyncLocal runs before the handler receives the uin.
                if (nCount > 0 && BatchGetContacts.Count == 0)
                {
                    StartSyncLocal();

                    if (syncLocalDataHandler != null)
                        syncLocalDataHandler(uin);
                }

                // Each batch that gets this far ends with a 400 ms pause; the early return above
                // skips it.
                System.Threading.Thread.Sleep(400);
            }
            catch (System.Threading.ThreadAbortException ex)
            {

            }
            catch (System.Exception e)
            {
                // Any other failure, such as a missing field or a parse error in one contact,
                // abandons the rest of the batch and is only logged.
                Global.TraceWXMessage(ctString.TXT_ERROR_INOF.Lang("获取联系失败信息:") + e);
            }
        }

        /// <summary>
        /// Returns the number of contacts added across all pages. Both catch blocks reset it to 0,
        /// even when some contacts were already added.
        /// </summary>
        private int ProcessSyncMessages()
        {
            int nCount = 0;

            try
            {
                ChatService cs = Global.Wcbc.arrayChatServices[uin];

                int nRery = 0;

                // The loop runs while seq is non-zero, for at most 10 requests. A null reply still
                // counts toward the cap and leaves seq unchanged, so the same seq is requested
                // again. For example, replies with Continueflag 5 and then 0 end the loop after
                // two requests.
                while (seq != 0 && nRery < 10)
                {
                    JObject joRec = cs.SyncLocalData(seq);
                    if (joRec != null)
                    {
                        // Unlike SyncContacts, this path reads no group member lists and skips no
                        // entries, so every returned member is added.
                        foreach (JObject ContactItem in (IEnumerable<JToken>)joRec["MemberList"])
                        {
                            WXUser wXUser = new WXUser();

                            wXUser.Owner = uin;

                            wXUser.Init(ContactItem["UserName"].ToString());

                            wXUser.City = ContactItem["City"].ToString();

                            wXUser.HeadImgUrl = string.Empty;

                            wXUser.NickName = ContactItem["NickName"].ToString();

                            wXUser.Province = ContactItem["Province"].ToString();

                            wXUser.QuanPin = ContactItem["QuanPin"].ToString();

                            wXUser.RemarkName = ContactItem["RemarkName"].ToString();

                            wXUser.RemarkQuanPin = ContactItem["RemarkQuanPin"].ToString();

                            wXUser.Sex = ContactItem["Sex"].ToString();

                            wXUser.Signature = ContactItem["Signature"].ToString();

                            wXUser.Alias = ContactItem["Alias"].ToString();

                            wXUser.ContactFlag = int.Parse(ContactItem["ContactFlag"].ToString());

                            wXUser.Statues = int.Parse(ContactItem["Statues"].ToString());

                            wXUser.VerifyFlag = int.Parse(ContactItem["VerifyFlag"].ToString());

                            wXUser.SnsFlag = DateTime.Now.Ticks; //用当前时间,方便判断朋友圈红色提示

                            if (ContactItem["HeadImgUrl"] != null)
                                wXUser.Seq = ReadHeadImgUrlSeq(ContactItem["HeadImgUrl"].ToString());

                            // AddToAll is called without first checking GetContactInAll, so how
                            // known contacts are treated is up to AddToAll.
                            AddToAll(wXUser);
                            nCount++;
                        }
                        // The reply's Continueflag overwrites the seq field, which controls both
                        // this loop and the position any later call starts from.
                        seq = int.Parse(joRec["Continueflag"].ToString());
                    }
                    nRery++;
                }
            }
            catch (System.Threading.ThreadAbortException ex)
            {
                nCount = 0;
            }
            catch (System.Exception ex)
            {
                Global.TraceWXMessage(ctString.TXT_ERROR_INOF.Lang() + ex);
                nCount = 0;
            }

            return nCount;
        }
    }
}
