/*
 * Builds grouped and searchable views of the shared contact list Contact_All for the chat UI. Each
 * method locks Contact_All and walks it, keeping only WXUser entries. Full views sort contacts
 * into buckets added in a fixed order: group chats (群), official accounts (公众号), the categories
 * from WeiXinApp.GetCategoryList, then ungrouped (未分组). Search views use recent chats, groups and
 * official accounts instead. Any exception is logged and the method returns what it holds at that
 * point, so callers get an empty or partial list rather than an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using ChromeUI;
using Microsoft.CSharp.RuntimeBinder;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.EXT;
using WCClient.Code.Properties;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.WebWX;
using WCClient.Code.WeiXin.WebWX.Message;
using WCClient.Code.WeiXin.XmppPro;
using WCClient.Forms;
using WCClient.Forms.Params;
using WCClient.UserControls;

namespace WCClient.Code.WeiXin.Services
{
    public partial class ChatContext
    {
        public string uin;
        public int seq;
        public WXUser me;
        /// <summary>
        /// Shared contact store that also serves as the lock object for every method below. Entries
        /// that are not WXUser are ignored. If it is null, the lock throws, the exception is
        /// logged, and each method returns its default result.
        /// </summary>
        public List<object> Contact_All;
        /// <summary>
        /// Cache for Get_Contact_All_Format. It is cleared and refilled in place, so a caller
        /// holding the returned reference sees later rebuilds.
        /// </summary>
        private List<object> contactAllFormat;
        public List<object> Contact_Latest;
        public bool RestoreChatList;
        private bool syncEnabled;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WXSyncEventHandler msgSyncHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WXChatListSyncEventHandler chatListSyncHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WXSyncStopEventHandler syncStopHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WXSyncUpdateEventHandler delContactSyncHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WXSyncUpdateEventHandler addContactSyncHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WXSyncUpdateEventHandler newContactSyncHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WXSyncLocalDataEventHandler syncLocalDataHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WXContactUpdateHandler contactUpdateHandler;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private WXTopChatEventHandler topChatHandler;
        private ChatStatus chatStatus;
        private Thread syncThread;
        private Thread chatListThread;
        private bool isRunning;
        public List<string> Recommends;
        public List<string> BatchGetContacts;
        public List<string> NotifiedUsers;
        private bool keepAlive;
        private Thread heartbeatThread;
        private bool isPaused;
        /// <summary>
        /// Returns the contact list grouped into ListGroupItem buckets, all collapsed. If rebuild
        /// is false and a cache exists, the cached instance is returned untouched. Otherwise the
        /// cache is cleared and refilled. Items are appended only at the very end, so an exception
        /// during grouping leaves the cache empty rather than half-built.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<object> Get_Contact_All_Format(bool rebuild)
        {
            try
            {
                lock (Contact_All)
                {
                    if (!rebuild && contactAllFormat != null) return contactAllFormat;
                    if (contactAllFormat != null) contactAllFormat.Clear();
                    else
                        contactAllFormat = new List<object>();
                    var list = new List<object>();
                    var categoryList = WeiXinApp.GetCategoryList();
                    var dictionary = new Dictionary<string, List<WXUser>>();
                    // Groups and official accounts get their buckets first, so they come before
                    // any user category.
                    if (!dictionary.ContainsKey("群"))
                    {
                        dictionary.Add("群", new List<WXUser>());
                    }
                    if (!dictionary.ContainsKey("公众号"))
                    {
                        dictionary.Add("公众号", new List<WXUser>());
                    }
                    // A category whose name already has a bucket, such as one called 群 or a
                    // repeated name, shares that bucket instead of throwing on a duplicate Add.
                    foreach (var text in categoryList)
                    {
                        if (!dictionary.ContainsKey(text))
                        {
                            dictionary.Add(text, new List<WXUser>());
                        }
                    }
                    // Added last as the catch-all. If a category is itself named 未分组, that
                    // existing bucket is reused.
                    if (!dictionary.ContainsKey("未分组"))
                    {
                        dictionary.Add("未分组", new List<WXUser>());
                    }
                    foreach (var obj in Contact_All)
                    {
                        var wxUser = obj as WXUser;
                        if (wxUser != null)
                        {
                            // The checks run in priority order: room, then brand, then category. A
                            // group chat that also has a Category still lands in 群. A brand
                            // contact with Category "Friends" lands in 公众号.
                            if (wxUser.isRoomContact() && dictionary.ContainsKey("群"))
                            {
                                dictionary["群"].Add(wxUser);
                            }
                            else if (wxUser.isBrandContact && dictionary.ContainsKey("公众号"))
                            {
                                dictionary["公众号"].Add(wxUser);
                            }
                            else if (!string.IsNullOrEmpty(wxUser.Category) && dictionary.ContainsKey(wxUser.Category))
                            {
                                dictionary[wxUser.Category].Add(wxUser);
                            }
                            else
                            {
                                dictionary["未分组"].Add(wxUser);
                            }
                        }
                    }
                    // Every bucket is emitted, including empty ones, so the UI always shows the
                    // same set of group headers.
                    foreach (var keyValuePair in dictionary)
                    {
                        var listGroupItem = new ListGroupItem();
                        listGroupItem.GroupName = keyValuePair.Key;
                        listGroupItem.Items.AddRange(keyValuePair.Value);
                        listGroupItem.Collapsed = true;
                        list.Add(listGroupItem);
                    }
                    contactAllFormat.AddRange(list.ToArray());
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Module_Chats->session_re_group_contact:" + ex);
            }
            return contactAllFormat;
        }

        /// <summary>
        /// Same bucketing as Get_Contact_All_Format, but it stores each contact's TmpUser in
        /// FriendGroupItem objects. It builds a fresh list on every call and uses no cache or
        /// collapsed flag. Empty buckets are still returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<FriendGroupItem> Get_GroupContacts()
        {
            var list = new List<FriendGroupItem>();
            try
            {
                lock (Contact_All)
                {
                    var dictionary = new Dictionary<string, List<TmpWXUser>>();
                    var categoryList = WeiXinApp.GetCategoryList();
                    if (!dictionary.ContainsKey("群"))
                    {
                        dictionary.Add("群", new List<TmpWXUser>());
                    }
                    if (!dictionary.ContainsKey("公众号"))
                    {
                        dictionary.Add("公众号", new List<TmpWXUser>());
                    }
                    foreach (var text in categoryList)
                    {
                        if (!dictionary.ContainsKey(text))
                        {
                            dictionary.Add(text, new List<TmpWXUser>());
                        }
                    }
                    if (!dictionary.ContainsKey("未分组"))
                    {
                        dictionary.Add("未分组", new List<TmpWXUser>());
                    }
                    foreach (var obj in Contact_All)
                    {
                        var wxUser = obj as WXUser;
                        if (wxUser != null)
                        {
                            if (wxUser.isRoomContact() && dictionary.ContainsKey("群"))
                            {
                                dictionary["群"].Add(wxUser.TmpUser);
                            }
                            else if (wxUser.isBrandContact && dictionary.ContainsKey("公众号"))
                            {
                                dictionary["公众号"].Add(wxUser.TmpUser);
                            }
                            else if (!string.IsNullOrEmpty(wxUser.Category) && dictionary.ContainsKey(wxUser.Category))
                            {
                                dictionary[wxUser.Category].Add(wxUser.TmpUser);
                            }
                            else
                            {
                                dictionary["未分组"].Add(wxUser.TmpUser);
                            }
                        }
                    }
                    foreach (var keyValuePair in dictionary)
                    {
                        var friendGroupItem = new FriendGroupItem();
                        friendGroupItem.GroupName = keyValuePair.Key;
                        friendGroupItem.Items.AddRange(keyValuePair.Value);
                        list.Add(friendGroupItem);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Module_Chats->session_re_ger_contacts:" + ex);
            }
            return list;
        }

        /// <summary>
        /// Searches contacts for key and returns only the non-empty buckets as FriendGroupItem
        /// objects holding TmpUser values. A null key makes IndexOf throw on the first checked
        /// contact, so the result is an empty list. An empty key matches any checked text that is
        /// non-empty, because IndexOf of an empty string returns 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<FriendGroupItem> Search_Contacts(string key)
        {
            var list = new List<FriendGroupItem>();
            try
            {
                lock (Contact_All)
                {
                    var dictionary = new Dictionary<string, List<TmpWXUser>>();
                    dictionary.Add("最近聊天", new List<TmpWXUser>());
                    dictionary.Add("群", new List<TmpWXUser>());
                    dictionary.Add("公众号", new List<TmpWXUser>());
                    foreach (var obj in Contact_All)
                    {
                        var wxUser = obj as WXUser;
                        if (wxUser != null)
                        {
                            // Room contacts match only on their HTML-stripped display name or on a
                            // member keyword search. They never reach the remark and tag tests
                            // below.
                            if (wxUser.isRoomContact())
                            {
                                if (CheckData.HtmlToText(wxUser.ShowName).IndexOf(key) > -1 ||
                                    wxUser.SearchGroupMemberByKeyword(key) != null)
                                {
                                    dictionary["群"].Add(wxUser.TmpUser);
                                }
                            }
                            else if (!string.IsNullOrEmpty(wxUser.ShowName) && CheckData.HtmlToText(wxUser.ShowName).IndexOf(key) > -1 ||
                                     !string.IsNullOrEmpty(wxUser.RemarkName) && wxUser.RemarkName.IndexOf(key) > -1 ||
                                     !string.IsNullOrEmpty(wxUser.Remark) && wxUser.Remark.IndexOf(key) > -1 ||
                                     !string.IsNullOrEmpty(wxUser.Tags) && wxUser.Tags.IndexOf(key) > -1)
                            {
                                // Matching non-brand contacts go into the 最近聊天 bucket whether or
                                // not a recent chat exists. Only the brand flag separates them.
                                if (wxUser.isBrandContact)
                                {
                                    dictionary["公众号"].Add(wxUser.TmpUser);
                                }
                                else
                                {
                                    dictionary["最近聊天"].Add(wxUser.TmpUser);
                                }
                            }
                        }
                    }
                    // Empty buckets are dropped, so a search with no hits returns an empty list.
                    foreach (var keyValuePair in dictionary)
                    {
                        if (keyValuePair.Value.Count != 0)
                        {
                            var friendGroupItem = new FriendGroupItem();
                            friendGroupItem.GroupName = keyValuePair.Key;
                            friendGroupItem.Items.AddRange(keyValuePair.Value);
                            list.Add(friendGroupItem);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Module_Chats->session_re_ger_contacts_2:" + ex);
            }
            return list;
        }

        /// <summary>
        /// Uses the same matching as Search_Contacts but returns a flat list. Each non-empty bucket
        /// contributes a SearchListGroupItem header followed directly by its WXUser objects. For
        /// example, a key matching one personal contact and two group chats yields five entries:
        /// the 最近聊天 header, that contact, the 群 header, then the two groups.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<object> Search_Contact_All_Format(string key)
        {
            var list = new List<object>();
            try
            {
                lock (Contact_All)
                {
                    var dictionary = new Dictionary<string, List<WXUser>>();
                    dictionary.Add("最近聊天", new List<WXUser>());
                    dictionary.Add("群", new List<WXUser>());
                    dictionary.Add("公众号", new List<WXUser>());
                    foreach (var obj in Contact_All)
                    {
                        var wxUser = obj as WXUser;
                        if (wxUser != null)
                        {
                            // Group chats are tested against their display name and members only,
                            // exactly as in Search_Contacts.
                            if (wxUser.isRoomContact())
                            {
                                if (CheckData.HtmlToText(wxUser.ShowName).IndexOf(key) > -1 ||
                                    wxUser.SearchGroupMemberByKeyword(key) != null)
                                {
                                    dictionary["群"].Add(wxUser);
                                }
                            }
                            else if (!string.IsNullOrEmpty(wxUser.ShowName) && CheckData.HtmlToText(wxUser.ShowName).IndexOf(key) > -1 ||
                                     !string.IsNullOrEmpty(wxUser.RemarkName) && wxUser.RemarkName.IndexOf(key) > -1 ||
                                     !string.IsNullOrEmpty(wxUser.Remark) && wxUser.Remark.IndexOf(key) > -1 ||
                                     !string.IsNullOrEmpty(wxUser.Tags) && wxUser.Tags.IndexOf(key) > -1)
                            {
                                if (wxUser.isBrandContact)
                                {
                                    dictionary["公众号"].Add(wxUser);
                                }
                                else
                                {
                                    dictionary["最近聊天"].Add(wxUser);
                                }
                            }
                        }
                    }
                    // A header is added only when its bucket has hits, so headers and users
                    // alternate in bucket order.
                    foreach (var keyValuePair in dictionary)
                    {
                        if (keyValuePair.Value.Count != 0)
                        {
                            var searchListGroupItem = new SearchListGroupItem();
                            searchListGroupItem.GroupName = keyValuePair.Key;
                            list.Add(searchListGroupItem);
                            list.AddRange(keyValuePair.Value.ToArray());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Module_Chats->Search_Contact_All_Format:" + ex);
            }
            return list;
        }

        /// <summary>
        /// Lists every group chat as a pair of UserName and ShowName, in the order the chats appear
        /// in Contact_All. Duplicate entries in Contact_All appear twice. An exception returns the
        /// pairs gathered before it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<KeyValuePair<string, string>> GetGroupList()
        {
            var list = new List<KeyValuePair<string, string>>();
            try
            {
                lock (Contact_All)
                {
                    foreach (var obj in Contact_All)
                    {
                        var wxUser = obj as WXUser;
                        if (wxUser != null)
                        {
                            if (wxUser.isRoomContact())
                            {
                                list.Add(new KeyValuePair<string, string>(wxUser.UserName, wxUser.ShowName));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Module_Chats->session_re_group_list:" + ex);
            }
            return list;
        }
    }
}
