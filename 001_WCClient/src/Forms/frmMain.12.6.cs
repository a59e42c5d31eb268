/*
 * Builds one JSON object that describes the chat list and passes it to the embedded page's
 * onRefreshChatList function. The caller's index/text pairs go under "list" and the session cache
 * goes under "cache". When Config.TelsaRenBind is set, contacts from every online chat context are
 * merged under "list2". Any exception is logged, not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.HtmlUI;
using ChromeUI;
using ChromeUI.Services;
using ICSharpCode.SharpZipLib.Zip;
using WCClient.Code.Models;
using WCClient.Code.Service;
using System.Web;
using WCClient.Code.Helpers;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.Models;
using Newtonsoft.Json.Linq;
using WCClient.Code.WeiXin.Services;
using WCClient.Code;
using WCClient.Code.WeiXin;
using Newtonsoft.Json;
using WCClient.Properties;
using WCClient.Code.QR;
using Timer = ChromeUI.Timer;
using Chromium.Event;
using ThoughtWorks.QRCode.Codec;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        public void RefreshChatList(List<KeyValuePair<long, string>> dics = null)
        {
            try
            {
                JObject data = new JObject();

                // A null argument still adds a "list" key, set to JSON null.
                if (dics != null)
                {
                    JArray jlist = new JArray();
                    foreach (var item in dics)
                    {
                        JObject jitem = new JObject();
                        jitem.Add("index", item.Key);
                        jitem.Add("text", item.Value);
                        jlist.Add(jitem);
                    }
                    data.Add("list", jlist);
                }
                else
                {
                    data.Add("list", null);
                }

                string userName = "";

                // userName stays "" only when ChatListStyle is 1; any other style passes null to
                // GetCacheList.
                if (Settings.Default.ChatListStyle != 1)
                    userName = null;

                List<SessionItem> caches = SessionCacheManager.GetCacheList<SessionItem>(userName);

                data.Add("cache", caches == null ? null : JToken.FromObject(caches));

                if (Config.TelsaRenBind)
                {
                    List<ChatContext> chatContexts = GlobalContext.GetAllOnlineChatContexts();
                    List<object> contacts = new List<object>();

                    foreach (var item in chatContexts)
                    {
                        contacts.AddRange(item.GetLatestContacts().ToArray());
                    }

                    // Null entries are dropped, and the remaining contacts are sorted by
                    // ActiveTimeValue in ascending order.
                    var newContacts = contacts.Where(c => c != null).OrderBy(c => ((WXUser)c).ActiveTimeValue);

                    List<ChatWXUser> newList = new List<ChatWXUser>();

                    foreach (var item in newContacts)
                    {
                        WXUser c = item as WXUser;
                        if (c == null)
                            continue;
                        // Unless WeChatSyncChatlist is 1, contacts that are not flagged Chatting
                        // are skipped.
                        if (Config.UserSetting.WeChatSyncChatlist != 1 && !c.Chatting)
                            continue;
                        // Pinned contacts are inserted at the front, so their order is reversed.
                        // For example, pinned A(1) and B(2) give B, A. Unpinned contacts follow in
                        // ascending order.
                        if (c.isTop())
                            newList.Insert(0, c.ChatUser);
                        else
                            newList.Add(c.ChatUser);
                    }

                    data.Add("list2", JToken.FromObject(newList));
                }

                // BeginInvoke queues the script call onto the form's thread. The data is
                // serialized inside that queued action, after this method has returned.
                this.BeginInvoke(new Action(() =>
                {
                    this.Chromium.Browser.GetFrame("frmMain").ExecuteJavaScript("onRefreshChatList(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("RefreshChatList::" + ex.ToString());
            }
        }
    }
}
