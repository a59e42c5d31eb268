using ICSharpCode.SharpZipLib.Zip;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Commands;
using WCClient.Code.Common;
using WCClient.Code.DAL;
using WCClient.Code.DAL.SQLite;
using WCClient.Code.DAL.SQLite.SQLiteHelper;
using WCClient.Code.Engins;
using WCClient.Code.IPC;
using WCClient.Code.IPC.Client;
using WCClient.Code.IPC.Host;
using WCClient.Code.JsonExtendMethod;
using WCClient.Code.Models;
using WCClient.Code.Msg;
using WCClient.Code.Service;
using WCClient.Code.UI;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Api;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WrapMessage;
using WCClient.Forms.Itforms;
using WCClient.Properties;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMsg_Message(WXMsg msg, string entryName)
		{
			try
			{
				// Messages for an unknown entry or a contact not held in its context are dropped.
				ChatContext chatContext = (ChatContext)ChatContextManager.GetById(entryName);
				if (chatContext == null)
				{
					return;
				}
				WXUser user = chatContext.Get(msg.Wxid) as WXUser;
				if (user == null)
				{
					return;
				}
				bool chatting = false;
				// The selection key is entryName and wxid joined by an underscore, for example
				// "acc1_wxid_abc"; only an exact ordinal match marks the chat as active.
				bool selected = string.Compare(AppGlobal.CurrentSelected, entryName + "_" + msg.Wxid) == 0;
				if (selected)
				{
					chatting = true;
				}
				// OnChatMessage runs on the UI thread through Invoke, and this handler waits for
				// it to finish.
				this.Invoke(new Action(() => this.OnChatMessage(msg, user, chatting)));
			}
			catch (Exception ex)
			{
				CrashLog.LogError("HandleMsg_Message" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMsg_App_SyncChatList(string entryName)
		{
			try
			{
				this.Browser.GlobalObject.Object("Global").InvokeVoid("Apps.refreshChatList", entryName);
			}
			catch (Exception ex)
			{
				CrashLog.LogError("HandleMsg_App_SyncChatList" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMsg_App_SyncMMTls(string entryName)
		{
			try
			{
				// Group contacts are pushed to the page only while the selection kind is wuser or
				// wfriend.
				bool flag = AppGlobal.CurrentSelectedKind != EnumSelectedKind.wuser && AppGlobal.CurrentSelectedKind != EnumSelectedKind.wfriend;
				if (!flag)
				{
					List<FriendGroupItem> list = null;
					ChatContext chatContext = (ChatContext)ChatContextManager.GetById(entryName);
					if (chatContext != null)
					{
						list = chatContext.Get_GroupContacts();
					}
					// A missing context and a null group list both end here without touching the
					// page.
					bool flag2 = list == null;
					if (!flag2)
					{
						JObject data = new JObject();
						data.Set("entryName", entryName);
						data.Set("groups", list.ToJArr());
						this.Invoke(new Action(() => this.OnGroupContactsSynced(data)));
					}
				}
			}
			catch (Exception ex)
			{
				CrashLog.LogError("HandleMsg_App_SyncMMTls" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMsg_App_SyncFriendList(string entryName)
		{
			// Friend list sync runs only when WeChatSyncChatlist is exactly 1, and then runs off
			// the UI thread.
			bool flag = !(Config.UserSetting.WeChatSyncChatlist == 1);
			if (!flag)
			{
				new Action(this.SyncFriendList).BeginInvoke(null, null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMsg_App_AddFriendContact(string entryName, WXUser user, int tt = 0)
		{
			try
			{
				bool flag = user == null;
				if (!flag)
				{
					ChatContext chatContext = (ChatContext)ChatContextManager.GetById(entryName);
					bool flag2 = chatContext == null;
					if (!flag2)
					{
						// A tt of 0 updates the single chat item from the user; any other value
						// refreshes the chat list keyed by the user's wxid.
						if (tt == 0)
						{
							this.Browser.GlobalObject.Object("Global").InvokeVoid("Apps.modifyChatItem", JsonConvert.SerializeObject(user.ToChatItem(), Formatting.None));
						}
						else
						{
							this.Browser.GlobalObject.Object("Global").InvokeVoid("Apps.refreshChatList", user.Wxid);
						}
					}
				}
			}
			catch (Exception ex)
			{
				CrashLog.LogError("HandleMsg_App_AddFriendContact" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMsg_App_ReInit()
		{
			try
			{
				this.Invoke(new Action(ReInit));
			}
			catch (Exception ex)
			{
				CrashLog.LogError("HandleMsg_App_ReInit" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NewMsgIDEventCallback_Message(string entryName)
		{
			try
			{
				this.Invoke(new Action(this.DoUnreadMsgCheck));
			}
			catch (Exception ex)
			{
				CrashLog.LogError("NewMsgIDEventCallback_Message" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMsg_Robot_SyncMsg()
		{
			// Robot counts are refreshed on a thread-pool thread so the event source is not
			// blocked.
			new Action(RefreshRobotMsgCount).BeginInvoke(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMsg_Robot_SyncLog()
		{
			new Action(RefreshRobotErrorCount).BeginInvoke(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMsg_App_QueueChanged(string entryName)
		{
			// The map is built on the calling thread, and the background LoadChatList receives
			// that instance.
			Dictionary<long, string> dics = this.RefreshFriendlyObjects();
			new Action(() => this.LoadChatList(dics)).BeginInvoke(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Dictionary<long, string> RefreshFriendlyObjects()
		{
			Dictionary<long, string> result = null;
			bool flag = Settings.Default.ChatListStyle == 0;
			if (flag)
			{
				// Staff beyond the operator's own are listed only when FriendlyObjects is set and
				// the operator holds permission k29.
				bool flag2 = !string.IsNullOrEmpty(Config.UserSetting.FriendlyObjects) && PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k29);
				if (flag2)
				{
					// FriendlyObjects is a '|'-separated id list; "12||30|" yields "12" and "30".
					string[] array = Config.UserSetting.FriendlyObjects.Split(new char[]
					{
						'|'
					}, StringSplitOptions.RemoveEmptyEntries);
					bool flag3 = array.Length != 0;
					if (flag3)
					{
						result = new Dictionary<long, string>();
						int num = 0;
						DummyOperatorItem dummyOperatorItem = null;
						result.Add(Config.OperatorID, "客服小秘书");
						string[] array2 = array;
						for (int i = 0; i < array2.Length; i++)
						{
							string s = array2[i];
							num = CheckData.Check_Int(s);
							// Zero, negative or unparsable ids, repeats and the operator's own id
							// (added first) are skipped, so each key is added once.
							bool flag4 = num > 0 && !result.ContainsKey((long)num);
							if (flag4)
							{
								// The robot account is matched by its id as text and named from
								// Config rather than looked up in the operator cache.
								bool flag5 = string.Compare(num.ToString(), Config.RobotID) == 0;
								if (flag5)
								{
									result.Add((long)num, Config.RobotName);
								}
								else
								{
									// Staff missing from the operator cache are left out silently
									// instead of showing a bare id.
									dummyOperatorItem = OperatorCacheManager.GetCacheModel<DummyOperatorItem>("operator_" + num, "");
									bool flag6 = dummyOperatorItem == null;
									if (flag6)
									{
										continue;
									}

									result.Add((long)num, dummyOperatorItem.operatorname);
								}
							}
						}
						// With only the operator's own entry left, no listed staff resolved, so
						// null is returned rather than a one-entry map.
						bool flag7 = result.Count <= 1;
						if (flag7)
						{
							result = null;
						}
					}
				}
			}
			else
			{
				// In this style the map always has at least the fixed entries: 0 for all
				// customers, the operator's own id, then 1 and 2 added last.
				result = new Dictionary<long, string>();
				int num2 = 0;
				DummyOperatorItem dummyOperatorItem2 = null;
				result.Add(0L, "全部客户");
				result.Add(Config.OperatorID, "我的客户");
				bool flag8 = !string.IsNullOrEmpty(Config.UserSetting.FriendlyObjects) && PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k29);
				if (flag8)
				{
					string[] array3 = Config.UserSetting.FriendlyObjects.Split(new char[]
					{
						'|'
					}, StringSplitOptions.RemoveEmptyEntries);
					bool flag9 = array3.Length != 0;
					if (flag9)
					{
						string[] array4 = array3;
						for (int j = 0; j < array4.Length; j++)
						{
							string s2 = array4[j];
							num2 = CheckData.Check_Int(s2);
							bool flag10 = num2 > 0 && !result.ContainsKey((long)num2);
							if (flag10)
							{
								bool flag11 = string.Compare(num2.ToString(), Config.RobotID) == 0;
								if (flag11)
								{
									result.Add((long)num2, Config.RobotName);
								}
								else
								{
									dummyOperatorItem2 = OperatorCacheManager.GetCacheModel<DummyOperatorItem>("operator_" + num2, "");
									bool flag12 = dummyOperatorItem2 == null;
									if (flag12)
									{
										continue;
									}

									result.Add((long)num2, dummyOperatorItem2.operatorname);
								}
							}
						}
					}
				}
				result[1L] = "我自己的";
				result[2L] = "最近的";
			}
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefreshChatList()
		{
			Dictionary<long, string> dics = this.RefreshFriendlyObjects();
			new Action(() => this.LoadChatList(dics)).BeginInvoke(null, null);
		}
	}
}
