/*
 * Keeps the in-memory list of chat sessions (SessionItems), filled either from the server's
 * session list or from the sessions of a WeChat ChatContext, and offers lookups, adds and removes
 * on it. The list is null until InitSessionItems creates it (the ChatContext overload only when
 * given a context) and null again after Dispose. While it is null, lookups return null,
 * AddSessionItem and DeleteSessionItem return false, and MergeSessionItems stores nothing.
 * InitSessionItems replaces the list, whereas MergeSessionItems updates it in place and keeps
 * per-visitor fields from entries already present. The lookups and the merge lock on the list
 * object itself, and each lookup returns the first match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Code.Data
{
    public partial class SessionManager
    {
        /// <summary>
        /// Shared list that every method here reads or changes; it also serves as the lock object
        /// for lookups and the merge.
        /// </summary>
        public List<SessionItem> SessionItems = null;

        public int InitSessionItems()
        {
            // Stays int.MaxValue when the server returns no sessions; otherwise it ends as 1,
            // because the first session always goes into the freshly created list.
            int retVal = int.MaxValue;

            {
                // The old list is dropped before the request, so a failed or empty response leaves
                // an empty list rather than the previous sessions.
                SessionItems = new List<SessionItem>();
            }

            Dictionary<string, string> input = new Dictionary<string, string>();
            input.Add("AccountID", Config.AccountID.ToString());
            input.Add("OperatorID", Config.OperatorID.ToString());
            input.Add("Cmd", "GetSessionList");
            input.Add("PageIndex", "0");
            input.Add("Timestamp", RequestCommon.getTimeStamp());
            // Sign is computed from the dictionary as built so far, so it is added after the other
            // five entries.
            input.Add("Sign", RequestCommon.getSign(input));

            string url = Config.ServerURL + URL_API + "ashx";
            string json = RequestCommon.HttpGetData(url, URL_API, input);

            // Deserializes straight into SessionItem; a JSON null gives null and keeps the
            // int.MaxValue result.
            var data = Newtonsoft.Json.JsonConvert.DeserializeObject<SessionItem[]>(json);

            if (data != null && data.Length > 0)
            {
                retVal = 0;

                foreach (SessionItem item in data)
                {
                    // AddSessionItem drops any later item whose sessionid matches one already
                    // added.
                    if (AddSessionItem(item))
                    {
                        retVal = 1;
                    }
                }
            }

            return retVal;
        }

        public int InitSessionItems(ChatContext chatContext)
        {
            if (chatContext != null)
            {
                {
                    SessionItems = new List<SessionItem>();
                }

                // Walks the sessions from last to first, so the list receives them in reverse
                // order of wxSessions.
                for (int i = chatContext.wxSessions.Count - 1; i >= 0; i--)
                {
                    WXSession wxSession = chatContext.wxSessions[i];

                    string wechat_account = wxSession.UserName;
                    if (string.IsNullOrEmpty(wechat_account))
                    {
                        continue;
                    }

                    // Skips names starting with '@', names starting with 'gh_', and names
                    // containing '@chatroom' after the first character.
                    int j = wechat_account.IndexOf("@");
                    if (j == 0)
                    {
                        continue;
                    }

                    if (wechat_account.IndexOf("gh_") == 0 || wechat_account.IndexOf("@chatroom") > 0)
                    {
                        continue;
                    }

                    SessionItem item = new SessionItem();
                    item.sessionid = 0;
                    item.groupid = 0;
                    // The session's Seq becomes visitorid as text; GetSessionItem(long) compares
                    // visitorID.ToString(), so Seq 42 matches visitorID 42.
                    item.visitorid = wxSession.Seq.ToString();
                    item.clientid = "";
                    item.openid = wxSession.UserName;
                    item.nickname = wxSession.DisplayName;
                    item.nicknameRemark = wxSession.RemarkName;
                    item.groupsendti = "0";
                    item.sex = 0;
                    item.headimgurl = "";
                    item.remark = "";
                    item.dept = "";
                    item.tags = "";
                    item.priority = 0;
                    item.status = 1;
                    item.street = "";
                    item.streeturl = "";
                    item.origin = "";
                    item.refer = "";
                    item.keyword = "";
                    item.visittimes = 0;
                    item.onlinetimes = 0;
                    item.comefrom = 0;
                    item.accessway = AppGlobal.ChennelToAccessWay(GlobalContext.eChannelType.WeChat);
                    item.inTime = DateTime.Now;
                    item.outTime = DateTime.Now;
                    item.visitorOperatorID = "";
                    item.talkNum = 0;

                    // List.Contains uses SessionItem's equality; items built here all have
                    // sessionid 0, so they are not screened by AddSessionItem's sessionid rule.
                    if (!SessionItems.Contains(item))
                    {
                        {
                            SessionItems.Add(item);
                        }
                    }
                }
            }

            // Returns 0 in every case; a null context leaves SessionItems as it was.
            return 0;
        }

        /// <summary>
        /// Updates the list from the chat context, using the same filters as InitSessionItems.
        /// Per-visitor state (visitorid, visitorOperatorID, talkNum) is carried over from the entry
        /// GetSessionItemByWeChatAccount finds; everything else is rebuilt from the WeChat session. It
        /// always returns 0.
        /// </summary>
        public int MergeSessionItems(ChatContext chatContext)
        {
            if (chatContext != null)
            {
                for (int i = chatContext.wxSessions.Count - 1; i >= 0; i--)
                {
                    WXSession wxSession = chatContext.wxSessions[i];

                    string wechat_account = wxSession.UserName;
                    if (string.IsNullOrEmpty(wechat_account))
                    {
                        continue;
                    }

                    int j = wechat_account.IndexOf("@");
                    if (j == 0)
                    {
                        continue;
                    }

                    if (wechat_account.IndexOf("gh_") == 0 || wechat_account.IndexOf("@chatroom") > 0)
                    {
                        continue;
                    }

                    SessionItem item = new SessionItem();

                    // GetSessionItemByWeChatAccount compares against the openid field.
                    SessionItem itemOld = GetSessionItemByWeChatAccount(wechat_account);
                    if (itemOld != null)
                    {
                        item.visitorid = itemOld.visitorid;
                        item.visitorOperatorID = itemOld.visitorOperatorID;
                        item.talkNum = itemOld.talkNum;
                    } 
                    else
                    {
                        item.visitorid = wxSession.Seq.ToString();
                        item.visitorOperatorID = "";
                        item.talkNum = 0;
                    }

                    item.sessionid = 0;
                    item.groupid = 0;
                    item.clientid = "";
                    item.openid = wxSession.UserName;
                    item.nickname = wxSession.DisplayName;
                    item.nicknameRemark = wxSession.RemarkName;
                    item.groupsendti = "0";
                    item.sex = 0;
                    item.headimgurl = "";
                    item.remark = "";
                    item.dept = "";
                    item.tags = "";
                    item.priority = 0;
                    item.status = 1;
                    item.street = "";
                    item.streeturl = "";
                    item.origin = "";
                    item.refer = "";
                    item.keyword = "";
                    item.visittimes = 0;
                    item.onlinetimes = 0;
                    item.comefrom = 0;
                    item.accessway = AppGlobal.ChennelToAccessWay(GlobalContext.eChannelType.WeChat);
                    // Times come from the WeChat session's TalkTime, whereas InitSessionItems
                    // stamps DateTime.Now.
                    item.inTime = wxSession.TalkTime;
                    item.outTime = wxSession.TalkTime;

                    bool bFind = false;

                    if (SessionItems != null)
                    {
                        // Replacement removes the first entry with this openid and appends the new
                        // one, so updated sessions move to the end of the list; any further
                        // entries with the same openid stay.
                        lock (SessionItems)
                        {
                            List<SessionItem> list = (from ii in SessionItems
                                                      where ii.openid == item.openid
                                                      select ii).ToList();

                            if (list.Count > 0)
                            {
                                bFind = true;
                                SessionItems.Remove(list[0]);
                                SessionItems.Add(item);
                            }
                        }
                    }

                    // New accounts are appended; when SessionItems is null nothing is stored, so
                    // the merge relies on an earlier InitSessionItems.
                    if(!bFind && SessionItems != null)
                    {
                        {
                            SessionItems.Add(item);
                        }
                    }
                }
            }

            return 0;
        }

        public SessionItem GetSessionItem(int sessionID)
        {
            SessionItem retVal = null;

            if (SessionItems != null)
            {
                lock (SessionItems)
                {
                    // Items built from a chat context all carry sessionid 0, so a lookup for 0
                    // returns the first of them.
                    List<SessionItem> list = (from item in SessionItems
                                              where item.sessionid == sessionID
                                              select item).ToList();

                    if (list.Count > 0)
                    {
                        retVal = list[0];
                    }
                }
            }

            return retVal;
        }

        public SessionItem GetSessionItem(string nickname)
        {
            SessionItem retVal = null;

            if (SessionItems != null)
            {
                lock (SessionItems)
                {
                    // The nickname match is exact and case-sensitive, and the first match wins.
                    List<SessionItem> list = (from item in SessionItems
                                              where item.nickname == nickname
                                              select item).ToList();

                    if (list.Count > 0)
                    {
                        retVal = list[0];
                    }
                }
            }

            return retVal;
        }

        public SessionItem GetSessionItemByWeChatAccount(string wechat_account)
        {
            SessionItem retVal = null;

            if (SessionItems != null)
            {
                lock (SessionItems)
                {
                    List<SessionItem> list = (from item in SessionItems
                                              where item.openid == wechat_account
                                              select item).ToList();

                    if (list.Count > 0)
                    {
                        retVal = list[0];
                    }
                }
            }

            return retVal;
        }


        public SessionItem GetSessionItem(long visitorID)
        {
            SessionItem retVal = null;

            if (SessionItems != null)
            {
                lock (SessionItems)
                {
                    // visitorid is a string, so the number is compared by its decimal text: 42
                    // matches '42' but not '042'.
                    List<SessionItem> list = (from item in SessionItems
                                              where item.visitorid == visitorID.ToString()
                                              select item).ToList();

                    if (list.Count > 0)
                    {
                        retVal = list[0];
                    }
                }
            }

            return retVal;
        }

        public string getWeChatAccountByNickname(string nickname)
        {
            // Falls back to the nickname itself when no session has that nickname.
            string retVal = nickname;

            SessionItem item = GetSessionItem(nickname);
            if (item != null)
            {
                retVal = item.cur_wechat_account;
            }

            return retVal;
        }

        public bool DeleteSessionItem(SessionItem item)
        {
            // Removes by equality and reports whether anything was removed; returns false when the
            // list is null or holds no equal item.
            bool retVal = false;

            if (SessionItems != null)
            {
                if (SessionItems.Contains(item))
                {
                    retVal = SessionItems.Remove(item);
                }
            }

            return retVal;
        }

        public bool AddSessionItem(SessionItem item)
        {
            bool retVal = false;

            if (SessionItems != null)
            {
                // Duplicates are judged by sessionid alone: a second item with sessionid 7 is
                // rejected and the method returns false.
                List<SessionItem> list = (from i in SessionItems
                                            where i.sessionid == item.sessionid
                                            select i).ToList();

                if (list.Count == 0)
                {
                    {
                        SessionItems.Add(item);
                    }

                    retVal = true;
                }
            }

            return retVal;
        }

        public void Dispose()
        {
            // Afterwards lookups return null and adds fail until InitSessionItems creates a new
            // list.
            if(SessionItems != null)
            {
                SessionItems.Clear();
                SessionItems = null;
            }
        }
    }
}
