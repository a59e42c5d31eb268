/*
 * Builds a JSON snapshot of the chat list and pushes it into the browser frame "session_session_"
 * as chatListVue.ChatList. It gathers the dics entries as Uin/Html items and the cached session
 * items. When Config.TelsaRenBind is set, it also adds WXUser contacts from every online chat
 * context. The script runs through BeginInvoke, and any exception is logged rather than rethrown.
 */
using Chromium;
using Chromium.Event;
using Code;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Management;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Utilities;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Controls;
using WCClient.Properties;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using NPOI.HSSF.Util;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		private void TriggerListRefresh()
		{
			try
			{
				JObject data = new JObject();
				// When dics is null, Items is still added as a JSON null, so the page always
				// receives the key.
				if (this.dics != null)
				{
					JArray items = new JArray();
					foreach (KeyValuePair<long, string> k in this.dics)
					{
						JObject item = new JObject();
						item.Add("Uin", k.Key);
						item.Add("Html", k.Value);
						items.Add(item);
					}
					data.Add("Items", items);
				}
				else
				{
					data.Add("Items", null);
				}

				string id = "";

				if (Settings.Default.ChatListStyle == 1)
				{
					id = "";
				}

				List<SessionItem> sessionList = SessionCacheManager.GetCacheList<SessionItem>(id, "SessionCache");

				// Sessions is likewise set to null rather than omitted when the cache returns
				// nothing.
				data.Add("Sessions", sessionList == null ? null : JToken.FromObject(sessionList));

				if (Config.TelsaRenBind)
				{
					List<ChatContext> list = GlobalContext.GetAllOnlineChatContexts();

					List<object> chatList = new List<object>();

					foreach (ChatContext b in list)
					{
						chatList.AddRange(b.GetLatestContacts().ToArray());
					}

					// Only WXUser entries are kept, ordered by LastNewMessageTime ascending.
					var QryChatList = chatList.Where(a => a is WXUser).OrderBy(a => ((WXUser)a).LastNewMessageTime);

					List<ChatWXUser> texts = new List<ChatWXUser>();

					foreach (var item in QryChatList)
					{
						WXUser wu = (item as WXUser);

						if (wu != null)
						{
							if (Config.UserSetting.WeChatSyncChatlist == 1 || wu.Chatting)
							{
								// Each pinned user is inserted at the front, so pinned A then B
								// yields B, A, followed by the unpinned users.
								if (wu.isTop())
								{
									texts.Insert(0, wu.ChatUser);
								}
								else
								{
									texts.Add(wu.ChatUser);
								}
							}
						}
					}

					data.Add("ChattingList", JToken.FromObject(texts));
				}

				// BeginInvoke queues the script on the form's thread, so this method can be called
				// from other threads.
				this.BeginInvoke(new Action(() =>
				{
					Chromium.Browser.GetFrame("session_session_").ExecuteJavaScript(string.Concat("chatListVue.ChatList=", Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None), ";autoScrollToend('session_session_');"));
				}
				));
			}
			catch (Exception ex)
			{
				LogHelper.Log(("调用表情时异常：") + ex.ToString());
			}
		}

		
	}
}
