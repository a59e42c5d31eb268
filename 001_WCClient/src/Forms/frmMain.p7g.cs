using ChatRoomControl;
using ChromeUI.Chat;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Chat;
using WCClient.Code.Common;
using WCClient.Code.EventDispatcher;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Forms.Controls;
using WCClient.Forms.Dialogs;
using WCClient.Properties;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		/// <summary>
		/// Looks up the chat context and sender for an incoming message and shows it on the UI
		/// thread. It returns quietly if either is unknown to this account.
		/// </summary>
		private void HandleNewMessage(WXMsg msg, string account)
		{
			try
			{
				WXUser user = null;
				bool chatting = false;
				ChatContext chatContext = (ChatContext)ChatContextManager.GetContext(account);
				bool flag = chatContext == null;
				if (flag)
				{
					return;
				}
				user = chatContext.GetContact(msg.FromUserName) as WXUser;
				bool flag2 = user == null;
				if (flag2)
				{
					return;
				}
				// The message counts as "chatting" only when the selected item key is exactly the
				// account, a separator and the sender's user name. Any other selection shows it as
				// a message from a chat that is not open.
				chatting = string.Compare(AppGlobal.CurrentSelected, account + StringDecoder.Decode(22396) + msg.FromUserName) == 0;
				// Invoke blocks this worker thread until the UI thread has shown the message.
				this.Invoke(new Action(delegate
				{
					this.ShowIncomingMessage(msg, user, chatting);
				}));
			}
			catch (Exception exception)
			{
				CustomerLogger.Error("HookWebControl_MsgListFresh" + exception.ToString());
			}
		}

		private void NotifyPage(string name)
		{
			try
			{
				this.Chromium.Browser.GetFrame(StringDecoder.Decode(19826)).CallFunctionNoRet(StringDecoder.Decode(22622) + EscapeScriptString(name) + StringDecoder.Decode(8204));
			}
			catch (Exception exception)
			{
				CustomerLogger.Error(StringDecoder.Decode(22666) + exception.ToString());
			}
		}

		private void ShowGroupContacts(string account)
		{
			try
			{
				// Group contacts are only pushed while a user or friend entry is selected. Other
				// selection kinds leave the page unchanged.
				bool flag = AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser || AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend;
				if (flag)
				{
					List<FriendGroupItem> list = null;
					ChatContext chatContext = (ChatContext)ChatContextManager.GetContext(account);
					bool flag2 = chatContext != null;
					if (flag2)
					{
						list = chatContext.Get_GroupContacts();
					}
					// A missing context and a context with no group list are treated alike:
					// nothing is rendered.
					if (list == null)
					{
						return;
					}
					JObject data = new JObject();
					data.Add(StringDecoder.Decode(22716), account);
					data.Add(StringDecoder.Decode(22726), JArray.FromObject(list));
					this.Invoke(new Action(delegate
					{
						this.RenderGroupContacts(data);
					}));
				}
			}
			catch (Exception exception)
			{
				CustomerLogger.Error(StringDecoder.Decode(22742) + exception.ToString());
			}
		}

		private void OnChatListChanged(string msg)
		{
			// The reload runs only when chat list sync is set to 1. It starts off the UI thread
			// and is posted back with BeginInvoke, so the caller never waits for it.
			if (Config.UserSetting.WeChatSyncChatlist == 1)
			{
				new Action(delegate
				{
					try
					{
						if (this.InvokeRequired)
						{
							this.BeginInvoke(new Action(this.ReloadChatListGroups));
						}
						else
						{
							this.ReloadChatListGroups();
						}
					}
					catch
					{
					}
				}).BeginInvoke(null, null);
			}
		}

		private void ShowUserProfile(string msg, WXUser refrenceUser, int retry = 0)
		{
			try
			{
				if (refrenceUser == null)
				{
					return;
				}
				ChatContext chatContext = (ChatContext)ChatContextManager.GetContext(msg);
				if (chatContext == null)
				{
					return;
				}
				// The first attempt sends the full contact info as JSON. Any retry sends only the
				// escaped user name.
				bool flag = retry == 0;
				if (flag)
				{
					this.Chromium.Browser.GetFrame(StringDecoder.Decode(19826)).CallFunctionNoRet(StringDecoder.Decode(22812) + JsonConvert.SerializeObject(refrenceUser.ToContactInfo(), Formatting.None) + StringDecoder.Decode(702));
				}
				else
				{
					this.Chromium.Browser.GetFrame(StringDecoder.Decode(19826)).CallFunctionNoRet(StringDecoder.Decode(22856) + EscapeScriptString(refrenceUser.UserName) + StringDecoder.Decode(8204));
				}
			}
			catch (Exception exception)
			{
				CustomerLogger.Error(StringDecoder.Decode(22916) + exception.ToString());
			}
		}

		private static string EscapeScriptString(string value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			// JsonConvert.ToString returns the value escaped and wrapped in double quotes.
			// Stripping the quotes and escaping single quotes lets it sit inside a single-quoted
			// script literal. For example, a"b'c becomes a\"b\'c.
			string encoded = JsonConvert.ToString(value, '"');
			return encoded.Substring(1, encoded.Length - 2).Replace("'", "\\'");
		}

		private void OnContactsLoaded()
		{
			try
			{
				this.Invoke(new Action(delegate
				{
					this.RefreshChatList();
				}));
			}
			catch (Exception exception)
			{
				CustomerLogger.Error(StringDecoder.Decode(22974) + exception.ToString());
			}
		}

		private void OnContactUpdated(string json)
		{
			try
			{
				this.Invoke(new Action(delegate
				{
					this.RefreshChatList();
				}));
			}
			catch (Exception exception)
			{
				CustomerLogger.Error(StringDecoder.Decode(23036) + exception.ToString());
			}
		}

		private void StartBackgroundRefresh()
		{
			new Action(this.BackgroundRefresh).BeginInvoke(null, null);
		}

		private void StartBackgroundSync()
		{
			new Action(this.BackgroundSync).BeginInvoke(null, null);
		}

		private void ReloadChatListGroups()
		{
			Dictionary<long, string> dictionary = this.GetChatListGroups();
			Action action = new Action(delegate
			{
				this.ClearChatList();
				this.LoadChatList(StringDecoder.Decode(21776), dictionary);
			});
			action.BeginInvoke(null, null);
		}

		private Dictionary<long, string> GetChatListGroups()
		{
			Dictionary<long, string> dictionary = null;
			bool flag = Settings.Default.ChatListStyle == 0;
			if (flag)
			{
				if (!string.IsNullOrEmpty(Config.UserSetting.FriendlyObjects) && PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k29))
				{
					string[] array = Config.UserSetting.FriendlyObjects.Split(new char[]
					{
						'|'
					}, StringSplitOptions.RemoveEmptyEntries);
					if (array.Length != 0)
					{
						dictionary = new Dictionary<long, string>();
						int num = 0;
						DummyOperatorItem dummyOperatorItem = null;
						// The operator's own entry goes in first. A friendly-object id equal to
						// the operator's id is then skipped by the ContainsKey check.
						dictionary.Add(Config.OperatorID, ChatListTitles.Mine());
						foreach (string text in array)
						{
							// Entries that do not parse to a positive number, and ids already
							// added, are ignored.
							num = CheckData.Check_Int(text);
							if (num > 0 && !dictionary.ContainsKey((long)num))
							{
								// The robot id is compared as text, so it matches only when
								// Config.RobotID is the exact decimal form.
								if (string.Compare(num.ToString(), Config.RobotID) == 0)
								{
									dictionary.Add((long)num, Config.RobotName);
								}
								else
								{
									// Colleagues missing from the operator cache are dropped
									// rather than listed without a name.
									dummyOperatorItem = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(StringDecoder.Decode(23092) + num, string.Empty);
									if (dummyOperatorItem == null)
									{
										continue;
									}
									dictionary.Add((long)num, dummyOperatorItem.operatorname);
								}
							}
						}
						// If only the operator's own entry remains, no colleague or bot was
						// resolved. Null then means the chat list shows no groups.
						bool flag7 = dictionary.Count <= 1;
						if (flag7)
						{
							dictionary = null;
						}
					}
				}
			}
			else
			{
				dictionary = new Dictionary<long, string>();
				int num2 = 0;
				DummyOperatorItem dummyOperatorItem2 = null;
				// Key 0 is the "all" group and always comes first in this style. Keys 1 and 2 are
				// appended after the operators.
				dictionary.Add(0L, ChatListTitles.All());
				dictionary.Add(Config.OperatorID, ChatListTitles.Mine());
				if (!string.IsNullOrEmpty(Config.UserSetting.FriendlyObjects) && PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k29))
				{
					string[] array2 = Config.UserSetting.FriendlyObjects.Split(new char[]
					{
						'|'
					}, StringSplitOptions.RemoveEmptyEntries);
					if (array2.Length != 0)
					{
						foreach (string text2 in array2)
						{
							num2 = CheckData.Check_Int(text2);
							if (num2 > 0 && !dictionary.ContainsKey((long)num2))
							{
								if (string.Compare(num2.ToString(), Config.RobotID) == 0)
								{
									dictionary.Add((long)num2, Config.RobotName);
								}
								else
								{
									dummyOperatorItem2 = OperatorCacheManager.GetCacheModel<DummyOperatorItem>(StringDecoder.Decode(23092) + num2, string.Empty);
									if (dummyOperatorItem2 == null)
									{
										continue;
									}
									dictionary.Add((long)num2, dummyOperatorItem2.operatorname);
								}
							}
						}
					}
				}
				if (!dictionary.ContainsKey(1L))
				{
					dictionary.Add(1L, ChatListTitles.First());
				}
				if (!dictionary.ContainsKey(2L))
				{
					dictionary.Add(2L, ChatListTitles.Second());
				}
			}
			return dictionary;
		}

		public void RefreshChatList()
		{
			// Groups are built on the calling thread. Binding happens on a pool thread that
			// marshals back to the UI when needed.
			Dictionary<long, string> dictionary = this.GetChatListGroups();
			Action action = new Action(delegate
			{
				if (base.InvokeRequired)
				{
					base.Invoke(new Action(delegate
					{
						this.BindChatList(dictionary);
					}));
				}
				else
				{
					this.BindChatList(dictionary);
				}
			});
			action.BeginInvoke(null, null);
		}
	}
}
