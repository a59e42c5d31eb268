using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using ChromiumWebBrowser;
using ICSharpCode.SharpZipLib.Zip;
using Microsoft.DirectX.DirectSound;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Forms.CommunCtrl;
using WCClient.Forms.UpdateCtrl;
using WCClient.Properties;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnAvatarChanged(WXMsg msg, string id)
		{
			AvatarChangeClosure closure = new AvatarChangeClosure();
			closure.form = this;
			closure.msg = msg;
			try
			{
				AvatarChangeState state = new AvatarChangeState();
				state.outer = closure;
				ChatContext chatContext = (ChatContext)ChatContext.AllInstance.Get(id);
				if (chatContext == null)
				{
					return;
				}
				state.user = (chatContext.dicContacts.Get(state.outer.msg.FromUserName) as WXUser);
				if (state.user == null)
				{
					return;
				}
				state.chatting = false;
				// The selection key is the chat ID, "usignal" and the sender's user name joined
				// together; a match means this contact's chat is open.
				if (string.Compare(AppGlobal.CurrentSelected, id + "usignal" + state.outer.msg.FromUserName) == 0)
				{
					state.chatting = true;
				}
				// The state is filled in here and then handed to the UI thread; exceptions thrown
				// there are not caught by this handler.
				base.BeginInvoke(new Action(state.Run));
			}
			catch (Exception arg)
			{
				UI_Helper.ShowErrMsg("AppAvatarChangeAction:" + arg);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnLoginSuccess(string loginUserId)
		{
			try
			{
				// Serializing the ID produces a quoted, escaped JavaScript string literal; null is
				// sent as an empty string.
				webView.ExecuteScript("AppLoginSuccess(" + JsonConvert.SerializeObject(loginUserId ?? string.Empty) + ")");
			}
			catch (Exception arg)
			{
				UI_Helper.ShowErrMsg("AppLoginSuccessAction:" + arg);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnRefreshPickList(string id)
		{
			try
			{
				// The pick list is only pushed while a user or friend is selected.
				if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser || AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
				{
					PickListClosure closure = new PickListClosure();
					closure.form = this;
					List<FriendGroupItem> value = null;
					ChatContext chatContext = (ChatContext)ChatContext.AllInstance.Get(id);
					if (chatContext != null)
					{
						value = chatContext.Get_GroupContacts();
					}
					if (value == null)
					{
						return;
					}
					closure.data = new JObject();
					closure.data["id"] = id;
					closure.data["picklist"] = JArray.FromObject(value);
					base.BeginInvoke(new Action(closure.Run));
				}
			}
			catch (Exception arg)
			{
				UI_Helper.ShowErrMsg("AppCurrentRefreshPickListAction:" + arg);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSyncChatList(string oper)
		{
			if (Config.UserSetting.WeChatSyncChatlist == 1)
			{
				// Runs on a thread-pool thread. EndInvoke is never called, so exceptions from the
				// sync are not observed.
				new Action(SyncChatList).BeginInvoke(null, null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnContactChanged(string oper, WXUser user, int operator_type = 0)
		{
			try
			{
				if (user == null)
				{
					return;
				}
				ChatContext chatContext = (ChatContext)ChatContext.AllInstance.Get(oper);
				if (chatContext == null)
				{
					return;
				}
				// Type 0 sends the whole user object; any other type sends only the user name.
				if (operator_type == 0)
				{
					webView.ExecuteScript("AppAvatarChangeAction(" + JsonConvert.SerializeObject(user, Formatting.None) + ")");
				}
				else
				{
					webView.ExecuteScript("AppContactChange(" + JsonConvert.SerializeObject(user.UserName ?? string.Empty) + ")");
				}
			}
			catch (Exception arg)
			{
				UI_Helper.ShowErrMsg("AppContactChangeAction:" + arg);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnModuleRefreshContact()
		{
			try
			{
				base.BeginInvoke(new Action(RefreshContactModule));
			}
			catch (Exception arg)
			{
				UI_Helper.ShowErrMsg("AppModuleRefreshContactAction:" + arg);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnEditGroupName(string id)
		{
			try
			{
				base.BeginInvoke(new Action(RefreshGroupNames));
			}
			catch (Exception arg)
			{
				UI_Helper.ShowErrMsg("AppEditGroupNameAction:" + arg);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BeginBackgroundRefresh()
		{
			new Action(BackgroundRefresh).BeginInvoke(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BeginBackgroundSync()
		{
			new Action(BackgroundSync).BeginInvoke(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnRefreshChatFilter()
		{
			ChatFilterClosure closure = new ChatFilterClosure();
			closure.form = this;
			// The filter is built on the calling thread before the background work starts.
			closure.dics = GetChatFilterObjects();
			new Action(closure.Run).BeginInvoke(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<long, string> GetChatFilterObjects()
		{
			Dictionary<long, string> dictionary = null;
			Dictionary<long, string> dictionary2;
			if (Settings.Default.ChatListStyle == 0)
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
						DummyOperatorItem cacheModel = null;
						dictionary.Add(Config.OperatorID, "我自己");
						string[] array2 = array;
						// Example: "12|0|12|7" gives own ID, 12 and 7. 0 is skipped as not
						// positive, the second 12 as a duplicate, and 7 only if the operator cache
						// has it.
						for (int i = 0; i < array2.Length; i++)
						{
							string text = array2[i];
							num = CheckData.Check_Int(text);
							bool flag = num <= 0;
							if (!flag)
							{
								bool flag2 = !dictionary.ContainsKey((long)num);
								if (flag2)
								{
									// The robot's ID is compared as text and named from config
									// rather than looked up in the operator cache.
									bool flag3 = string.Compare(num.ToString(), Config.RobotID) == 0;
									if (flag3)
									{
										dictionary.Add((long)num, Config.RobotName);
									}
									else
									{
										// Operators missing from the cache are left out of the
										// filter instead of being listed without a name.
										cacheModel = OperatorCacheManager.GetCacheModel<DummyOperatorItem>("operator|" + num, "");
										bool flag4 = cacheModel == null;
										if (!flag4)
										{
											dictionary.Add((long)num, cacheModel.operatorname);
										}
									}
								}
							}
						}
						// Only the user's own entry means there is nothing to filter by, so no
						// filter is returned.
						bool flag5 = dictionary.Count <= 1;
						if (flag5)
						{
							dictionary = null;
						}
					}
				}
				dictionary2 = dictionary;
			}
			else
			{
				dictionary = new Dictionary<long, string>();
				int num2 = 0;
				DummyOperatorItem cacheModel2 = null;
				dictionary.Add(0L, "全部客服");
				dictionary.Add(Config.OperatorID, "我自己");
				bool flag6 = !string.IsNullOrEmpty(Config.UserSetting.FriendlyObjects) && PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k29);
				if (flag6)
				{
					string[] array3 = Config.UserSetting.FriendlyObjects.Split(new char[]
					{
						'|'
					}, StringSplitOptions.RemoveEmptyEntries);
					if (array3.Length != 0)
					{
						string[] array2 = array3;
						for (int j = 0; j < array2.Length; j++)
						{
							string text2 = array2[j];
							num2 = CheckData.Check_Int(text2);
							bool flag7 = num2 <= 0;
							if (!flag7)
							{
								bool flag8 = !dictionary.ContainsKey((long)num2);
								if (flag8)
								{
									bool flag9 = string.Compare(num2.ToString(), Config.RobotID) == 0;
									if (flag9)
									{
										dictionary.Add((long)num2, Config.RobotName);
									}
									else
									{
										cacheModel2 = OperatorCacheManager.GetCacheModel<DummyOperatorItem>("operator|" + num2, "");
										bool flag10 = cacheModel2 == null;
										if (!flag10)
										{
											dictionary.Add((long)num2, cacheModel2.operatorname);
										}
									}
								}
							}
						}
					}
				}
				dictionary[1L] = "手机登录用户";
				dictionary[2L] = "电脑监控用户";
				dictionary2 = dictionary;
			}
			return dictionary2;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshChatList()
		{
			ChatListClosure closure = new ChatListClosure();
			closure.form = this;
			closure.dics = GetChatFilterObjects();
			new Action(closure.Run).BeginInvoke(null, null);
		}
	}
}
