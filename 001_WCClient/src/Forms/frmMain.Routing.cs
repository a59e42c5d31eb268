/*
 * Answers a JavaScript message from a browser frame by gathering the client's chat state into one
 * JSON object and pushing it into the "chatlist_miyun" frame. Pending entries from dics, cached
 * session history and, when the account is bound, contacts from every online chat context are
 * added under fixed keys. The script call is queued onto the UI thread with BeginInvoke. Any
 * exception raised while building the object is logged with a MIYUN_CRASH prefix.
 */
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.FaceWechat;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Manager;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Controls;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmMain
    {
        #region 路由

        /// <summary>
        /// The message content in e is not read, so any received message triggers the same full
        /// reload of initial chat data.
        /// </summary>
        void CfrFrame_JavascriptMessageReceived(object sender, OnJavascriptMessageReceivedEventArgs e)
        {
            try
            {
                var data = new JObject();
                if (this.dics != null)
                {
                    // Each entry becomes {ts: key, message: value} in the dictionary's enumeration
                    // order; a null dictionary still sends the key, with a null value.
                    JArray array = new JArray();
                    foreach (var item in this.dics)
                    {
                        JObject json = new JObject();
                        json.Add("ts", item.Key);
                        json.Add("message", item.Value);
                        array.Add(json);
                    }
                    data.Add("cepin_msg", array);
                }
                else
                {
                    data.Add("cepin_msg", null);
                }

                // Sessions are read from the "default" cache key unless ChatListStyle is 1, in
                // which case an empty uin is used.
                string uin = "default";
                if (Settings.Default.ChatListStyle == 1)
                {
                    uin = "";
                }
                var sessionItemList = Code.SessionCacheManager.GetCacheList<SessionItem>(uin, "session");
                data.Add("message_history", sessionItemList == null ? null : JToken.FromObject(sessionItemList));
                if (Config.MiYunBind)
                {
                    List<ChatContext> chatContexts = GlobalContext.GetAllOnlineChatContexts();
                    //排序
                    List<object> contactsObject = new List<object>();
                    foreach (var item in chatContexts)
                    {
                        var contacts = item.GetLatestContacts();
                        contactsObject.AddRange(contacts.ToArray());
                    }
                    // Null entries are dropped, and the rest are ordered ascending by
                    // HeadIame.RTime before the filtering and pinning rules below.
                    var orderContactsObject = contactsObject.Where(r => r != null).OrderBy(r => ((WXUser)r).HeadIame.RTime);
                    List<ChatWXUser> contactsList = new List<ChatWXUser>();
                    foreach (var item in orderContactsObject)
                    {
                        WXUser user = item as WXUser;
                        if (user != null)
                        {
                            // Unless chat-list sync is set to 1, only users who are currently
                            // chatting are sent.
                            if (Config.UserSetting.WeChatSyncChatlist != 1 && !user.Chatting)
                            {
                                continue;
                            }
                            // Each pinned user is inserted at the front, so pinned users A then B
                            // in time order end up as B, A, followed by unpinned users in time
                            // order.
                            if (user.isTop() == true)
                            {
                                contactsList.Insert(0, user.ChatUser);
                            }
                            else
                            {
                                contactsList.Add(user.ChatUser);
                            }
                        }
                    }
                    data.Add("wx_contacts", JToken.FromObject(contactsList));
                }
                // The script runs later on the UI thread, so a failure inside this delegate falls
                // outside the surrounding catch.
                this.BeginInvoke(new Action(() =>
                {
                    this.Chromium.Browser.GetFrame("chatlist_miyun").ExecuteJavaScript("SPY.loadInitialChatData(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("MIYUN_CRASH:" + ex.ToString());
            }
        }

        #endregion
    }
}
