/*
 * Keeps the recent-chat list (Contact_Latest) and the full contact list (Contact_All), both
 * holding WXUser objects typed as object, and exposes the top-chat event and chat status. The
 * adding paths into the recent list drop group contacts and brand contacts when the matching
 * shield setting equals 1. Removal and AddToAll ignore those settings. Contacts are matched by
 * string.Compare on UserName, and every method except InitLatest locks the list it reads or
 * changes. GetLatestContacts returns a new sorted list, so callers can walk it while other threads
 * keep changing Contact_Latest.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Code.WeiXin.Services
{
    public partial class ChatContext
    {
        /// <summary>
        /// Subscriptions are forwarded to the topChatHandler delegate field kept elsewhere in this
        /// partial class.
        /// </summary>
        public event WXTopChatEventHandler WXTopChat
        {
            add { topChatHandler += value; }
            remove { topChatHandler -= value; }
        }

        public ChatStatus Status
        {
            get { return chatStatus; }
            set { chatStatus = value; }
        }

        public void InitLatest(List<WXUser> list)
        {
            // Replaces the list object outright, so a null or empty input leaves an empty recent
            // list rather than the old contents.
            Contact_Latest = new List<object>();
            if (list != null && list.Count > 0)
            {
                foreach (var item in list)
                {
                    if (item.isRoomContact() && Config.UserSetting.WeChatShieldGroupMsg == 1)
                    {
                        continue;
                    }

                    if (item.isBrandContact && Config.UserSetting.WeChatShieldBrandMsg == 1)
                    {
                        continue;
                    }
                    Contact_Latest.Add(item);
                }
            }
        }

        public List<object> GetLatestContacts()
        {
            List<object> ret = new List<object>();
            lock (Contact_Latest)
            {
                // Newest message first; pinned contacts are then pulled to the front in the loop
                // below.
                var tmp = Contact_Latest.OrderByDescending(r => (r as WXUser).lastMsgTime);
                foreach (object obj in tmp)
                {
                    WXUser item = obj as WXUser;
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.isTop())
                    {
                        // Each pinned contact goes to index 0, which reverses their order: pinned
                        // A (time 30) and B (time 20) come out of the sort as A, B, and end as B,
                        // A at the top, followed by unpinned contacts newest first.
                        ret.Insert(0, item);
                    }
                    else
                    {
                        ret.Add(item);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Appends the user at the end and returns true only when the user is not shielded and no
        /// entry with the same UserName exists; an existing entry is left untouched.
        /// </summary>
        public bool AddToLatest(WXUser user)
        {
            bool ret = false;
            lock (Contact_Latest)
            {
                //如果开启屏蔽群,群聊不写入最近聊天框
                if (Config.UserSetting.WeChatShieldGroupMsg == 1)
                {
                    if (user.isRoomContact())
                    {
                        //直接return
                        return false;
                    }
                }
                if (Config.UserSetting.WeChatShieldBrandMsg == 1)
                {
                    if (user.isBrandContact)
                    {
                        return false;
                    }
                }
                // Any match means the user is already listed, so nothing is added.
                for (int i = Contact_Latest.Count - 1; i >= 0; i--)
                {
                    WXUser item = Contact_Latest[i] as WXUser;
                    if (item == null)
                        continue;
                    bool f = (string.Compare(item.UserName, user.UserName) == 0);

                    if (f)
                        return false;
                }
                Contact_Latest.Add(user);
                ret = true;
            }
            return ret;
        }



        /// <summary>
        /// Moves the user to the front: every entry with the same UserName is removed first, then
        /// the user is inserted at index 0. It returns true whenever the user is not shielded.
        /// </summary>
        public bool InsertToLatest(int index, WXUser user)
        {
            bool ret = false;
            lock (Contact_Latest)
            {
                //如果开启屏蔽群,群聊不写入最近聊天框
                if (Config.UserSetting.WeChatShieldGroupMsg == 1)
                {
                    if (user.isRoomContact())
                    {
                        //直接return
                        return false;
                    }
                }
                if (Config.UserSetting.WeChatShieldBrandMsg == 1)
                {
                    if (user.isBrandContact)
                    {
                        return false;
                    }
                }
                // Walking backwards lets RemoveAt run inside the loop without shifting entries
                // that have not yet been checked, so duplicates are all removed.
                for (int i = Contact_Latest.Count - 1; i >= 0; i--)
                {
                    WXUser item = Contact_Latest[i] as WXUser;
                    if (item == null)
                        continue;

                    bool f = (string.Compare(item.UserName, user.UserName) == 0);

                    if (f)
                        Contact_Latest.RemoveAt(i);
                }
                Contact_Latest.Insert(0, user);
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// Like AddToLatest, but on a match the existing entry takes the new lastMsgTime, which
        /// moves it in the next GetLatestContacts sort. A false result therefore does not mean
        /// nothing changed.
        /// </summary>
        public bool AddToLatestUpdateLastMsgTime(WXUser user)
        {
            bool ret = false;
            lock (Contact_Latest)
            {
                if (Config.UserSetting.WeChatShieldGroupMsg == 1)
                {
                    if (user.isRoomContact())
                    {
                        return false;
                    }
                }
                if (Config.UserSetting.WeChatShieldBrandMsg == 1)
                {
                    if (user.isBrandContact)
                    {
                        return false;
                    }
                }
                for (int i = Contact_Latest.Count - 1; i >= 0; i--)
                {
                    WXUser item = Contact_Latest[i] as WXUser;
                    if (item == null)
                        continue;

                    bool f = (string.Compare(item.UserName, user.UserName) == 0);

                    if (f)
                    {
                        // The stored object is updated, not replaced, so any other references to
                        // it see the new time as well.
                        item.lastMsgTime = user.lastMsgTime;
                        return false;
                    }
                }
                Contact_Latest.Add(user);
                ret = true;
            }
            return ret;
        }


        /// <summary>
        /// Adds to the full contact list unless the user is the logged-in account (me) or already
        /// listed. The shield settings are not applied here.
        /// </summary>
        public void AddToAll(WXUser user)
        {
            lock (Contact_All)  //防止并发读写问题..
            {
                if (string.Compare(user.UserName, me.UserName) == 0)
                    return;
                // Counts matching UserName entries; only zero matches allow the add.
                if (Contact_All.Count(r => string.Compare((r as WXUser).UserName, user.UserName) == 0) == 0)
                    Contact_All.Add(user);
            }
        }

        /// <summary>
        /// Removes every entry with this user's UserName, walking backwards so index shifts from
        /// RemoveAt do not skip entries.
        /// </summary>
        public void RemoveFromLatest(WXUser user)
        {
            lock (Contact_Latest)
            {
                //查找到该联系人并删除
                for (int i = Contact_Latest.Count - 1; i >= 0; i--)
                {
                    WXUser item = Contact_Latest[i] as WXUser;
                    if (item == null)
                        continue;
                    bool f = (string.Compare(item.UserName, user.UserName) == 0);

                    if (f)
                    {
                        Contact_Latest.RemoveAt(i);
                    }
                }
            }
        }

        /// <summary>
        /// Same removal as the overload above, keyed by a bare user name instead of a WXUser.
        /// </summary>
        public void RemoveFromLatest(string username)
        {
            lock (Contact_Latest)
            {
                //查找到该联系人并删除
                for (int i = Contact_Latest.Count - 1; i >= 0; i--)
                {
                    WXUser item = Contact_Latest[i] as WXUser;
                    if (item == null)
                        continue;
                    bool f = (string.Compare(item.UserName, username) == 0);

                    if (f)
                    {
                        Contact_Latest.RemoveAt(i);
                    }
                }
            }
        }
    }
}
