using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.WeiXin;
using ChromeUI;
using WCClient.Code.WeiXin.Web;
using WCClient.Code.WeiXin.Services;
using Net.HtmlUI;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.IO;
using WCClient.Code.WeiXin.Faker;
using WCClient.Code.WeiXin.Protos;
using Newtonsoft.Json;
using WCClient.Code.WeiXin.Messages;
using WCClient.Code.WebChromeCef;
using WCClient.Code.WeiXin.Services.Sync;
using WCClient.Code.WeiXin.Xml;
using static WCClient.Code.WinApi;
using CefSharp;
using Capslock.NClipboard;
using System.Security.Cryptography;
using WCClient.Code.Checker;
using Newtonsoft.Json.Linq;
using WCClient.Code.Security;
using WCClient.Code.WeiXin.Messages.Datas;
using WCClient.Code.MessageDecode;
using SuperSocket.ClientEngine;
using WCClient.Code.WxData.Client;
using System.Speech.Synthesis;
using Message = WCClient.Code.WeiXin.Protos.Message;
using WCClient.Code.Api.Admin;
using WCClient.Code.Net.ApiClient.Admin;
using WCClient.Code.Net.ApiClient;

namespace WCClient.Forms
{
    /// <summary>
    /// 主窗口
    /// </summary>
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// 获取会话列表
        /// </summary>
        private void GetSessionList()
        {
            try
            {

                var data = new JObject();
                if (dics != null)
                {
                    var array = new JArray();
                    foreach (var item in dics)
                    {
                        var obj = new JObject();
                        obj.Add("UnreadChatMessageCount", item.Key);
                        obj.Add("Username", item.Value);
                        array.Add(obj);
                    }
                    data.Add("unreadlist", array);
                }
                else
                {
                    data.Add("unreadlist", null);
                }
                var chatListStyle = WCClient.Properties.Settings.Default.ChatListStyle.ToString();
                if (WCClient.Properties.Settings.Default.ChatListStyle == 1)
                {
                    chatListStyle = "";
                }
                var cacheList = SessionCacheManager
                    .GetCacheList<SessionItem>(chatListStyle,GlobalContext.CurrentContext.OwnerWXUser.UserName);
                data.Add("sessionList", cacheList == null ? null : JToken.FromObject(cacheList));
                if (Config.MiYunBind)
                {
                    var chats =   GlobalContext.GetAllOnlineChatContexts();
                    var myList = new List<object>();
                    foreach (var chat in chats)
                    {
                        myList.AddRange( chat.GetLatestContacts().ToArray());
                    }
                    var sort = myList.Where(row => row != null).OrderBy(row => (row as WXUser).LastMessage.Time);
                    List<ChatWXUser> result = new List<ChatWXUser>();
                    WXUser user;
                    foreach(var item in sort)
                    {
                        user = item as WXUser;
                        if (user == null)
                        {
                            continue;
                        }
                        if (Config.UserSetting.WeChatSyncChatlist != 1 && !user.Chatting)
                        {
                            continue;
                        }
                        if (user.isTop())
                        {
                            result.Insert(0, user.ChatUser);
                        }
                        else
                        {
                            result.Add(user.ChatUser);
                        }
                    }
                    data.Add("miYunList", JToken.FromObject(result));
                }
                BeginInvoke(new Action(() => {
                    JsExec($"getLatestChatSessions.callback({data.ToString(Formatting.None)})");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取会话列表出错：" + ex.ToString());
            }

        }
    }
}
