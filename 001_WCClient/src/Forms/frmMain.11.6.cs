/*
 * Pushes the operator's current selection, with its related data, into the hosted HTML page of the
 * main form. LoadSelected and LoadSelectedDetail read AppGlobal.CurrentSelected and
 * CurrentSelectedKind and gather the matching records from the cache managers, chat contexts and
 * services into a JObject. They hand that object to a page function on the UI thread through
 * Invoke and InvokeAsyncScript. RefreshChatRecord and RefreshMessage only call page functions
 * whose names are held in fields. CleanupTimeoutSessions clears sessions past a cutoff taken from
 * server time and passes the returned visitor ids to the page.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Properties;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		/// <summary>
		/// Builds a script string that calls the page function named by ChatRecordRefreshFunction
		/// on window.frmMain, so the field must hold a bare function name.
		/// </summary>
		private void RefreshChatRecord()
		{
			ExecuteJavascript(string.Concat("window.frmMain.", ChatRecordRefreshFunction, "();"));
		}

		/// <summary>
		/// Same pattern as RefreshChatRecord, using the name in MessageRefreshFunction.
		/// </summary>
		private void RefreshMessage()
		{
			ExecuteJavascript(string.Concat("window.frmMain.", MessageRefreshFunction, "();"));
		}

		/// <summary>
		/// Sends the selection payload to a page function chosen by CurrentSelectedKind, with a
		/// different function for each kind. The final branch treats every other kind as a visitor
		/// session. Any early return means the page receives nothing.
		/// </summary>
		private void LoadSelected()
		{
			try
			{
				// The payload starts with the selected key and the kind as an integer, so the page
				// can tell which branch produced it.
				JObject data = new JObject();
				data.Add("selectedKeys", AppGlobal.CurrentSelected);
				data.Add("selectedKind", (int)AppGlobal.CurrentSelectedKind);
				if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
				{
					// The operator is looked up by a cache key made of a fixed prefix plus the
					// selected key. A cache miss sends currentSelect as null instead of skipping
					// the call.
					OperatorItem cacheModel = OperatorCacheManager.GetCacheModel<OperatorItem>(string.Concat("window.frmMain.OperationWay", AppGlobal.CurrentSelected), "");
					data.Add("currentSelect", cacheModel == null ? null : JToken.FromObject(cacheModel));
					// Returning when the form has no handle or is disposed keeps Invoke from
					// throwing after the form has closed.
					if (!IsHandleCreated || IsDisposed)
					{
						return;
					}
					Invoke(new Action(() =>
					{
						InvokeAsyncScript("window.frmMain.loadSelectedColleague", new object[] { data });
					}));
				}
				else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wuser)
				{
					WXUser wXUser = (WXUser)ChatContextCollection.GetFriend(AppGlobal.CurrentSelected);
					data.Add("currentSelect", wXUser == null ? null : JToken.FromObject(wXUser.GetUserInfo()));
					Invoke(new Action(() =>
					{
						InvokeAsyncScript("window.frmMain.loadSelectedWUser", new object[] { data });
					}));
				}
				else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
				{
					// For friends, CurrentSelected holds two parts joined by '|': the chat context
					// key, then the chat name within that context. For example, "a|b" gives
					// context "a" and chat "b". With fewer than two parts, or an unknown context,
					// currentSelect is sent as null.
					string[] array = AppGlobal.CurrentSelected.Split(new char[] { '|' });
					WXUser wXUser2 = null;
					if (array.Length > 1)
					{
						ChatContext chatContext = ChatContextCollection.GetChatContext(array[0]);
						if (chatContext != null)
						{
							wXUser2 = chatContext.GetChat(array[1]) as WXUser;
						}
					}
					data.Add("currentSelect", wXUser2 == null ? null : JToken.FromObject(wXUser2.GetUserInfo()));
					Invoke(new Action(() =>
					{
						InvokeAsyncScript("window.frmMain.loadSelectedWFriend", new object[] { data });
					}));
				}
				else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat)
				{
					string[] array2 = AppGlobal.CurrentSelected.Split(new char[] { '|' });
					// Uses the same two-part key as the friend branch, but returns without calling
					// the page if the key, context, user or service is missing.
					if (array2.Length < 2)
					{
						return;
					}
					string text = array2[0];
					string text2 = array2[1];
					ChatContext chatContext2 = ChatContextCollection.GetChatContext(text);
					if (chatContext2 == null)
					{
						return;
					}
					WXUser wXUser = chatContext2.GetChat(text2) as WXUser;
					if (wXUser == null)
					{
						return;
					}
					data.Add("currentSelect", JToken.FromObject(wXUser.GetChatInfo()));
					data.Add("currentOwner", JToken.FromObject(chatContext2.me.GetUserInfo()));
					// Messages are collected into a new list so that group messages can be
					// rewritten on clones while the stored messages stay unchanged.
					List<WXMsg> messages = wXUser.GetMsgFromAll();
					ChatService service = (ChatService)ServiceCollection.GetService(text);
					if (service == null)
					{
						return;
					}
					List<WXMsg> list = new List<WXMsg>();
					if (messages != null && messages.Count > 0)
					{
						int unreadCount = 0;
						foreach (WXMsg wXmsg in messages)
						{
							// Only messages with Status 1 that are unread are marked read locally
							// and counted. The count decides below whether the service is told.
							if (wXmsg.Status == 1 && !wXmsg.IsRead)
							{
								wXmsg.IsRead = true;
								unreadCount++;
							}
							// Group messages of type Actually are cloned. The regex's first
							// capture group becomes ActualUserName, matching tags are stripped
							// from the content, and "\|" is then turned into "<".
							if (wXmsg.TypeName == "Actually" && wXUser.GroupMembers.Count > 0)
							{
								WXMsg copy = (WXMsg)wXmsg.Clone();
								Match match = Regex.Match(copy.Content, "<(?:/?(?:[a-zA-Z]+)(?:/?))(?:(?=>))|<(?:[a-zA-Z]+)(?:(?<=/)>)|<(?:[a-zA-Z]+)(\\s+)(?:[^\\r\\n>][^>:]+?(\\s+))+(?:>|/>)", RegexOptions.IgnoreCase);
								if (match.Success)
								{
									copy.ActualUserName = match.Groups[1].Value;
									copy.Content = Regex.Replace(copy.Content, "<(?:/?(?:[a-zA-Z]+)(?:/?))(?:(?=>))|<(?:[a-zA-Z]+)(?:(?<=/)>)|<(?:[a-zA-Z]+)(\\s+)(?:[^\\r\\n>][^>:]+?(\\s+))+(?:>|/>)", "", RegexOptions.IgnoreCase);
									copy.Content = copy.Content.Replace("\\|", "<");
								}
								// When the sender name resolves to a group member, that member's
								// ShowName is attached; otherwise ActualNickName keeps the value
								// it was cloned with.
								if (!string.IsNullOrEmpty(copy.ActualUserName))
								{
									WXUser member = (WXUser)wXUser.GetGroupMember(copy.ActualUserName);
									if (member != null)
									{
										copy.ActualNickName = member.ShowName;
									}
								}
								list.Add(copy);
							}
							else
							{
								list.Add(wXmsg);
							}
						}
						// MarkAsRead is called once per load, and only when this pass marked at
						// least one message read.
						if (unreadCount > 0)
						{
							service.MarkAsRead(chatContext2.me.UserName, wXUser.UserName);
						}
					}
					data.Add("value", JToken.FromObject(list));
					Invoke(new Action(() =>
					{
						// This branch passes the payload as compact JSON text, while the other
						// branches pass the JObject itself.
						InvokeAsyncScript("window.frmMain.getMessage", new object[] { data.ToString(Formatting.None) });
					}));
				}
				else
				{
					// The session is read with a condition limiting Status to 0 or 1, so sessions
					// with any other status come back as null.
					SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>(string.Concat("window.frmMain.getSessionById", AppGlobal.CurrentSelected, " AND (Status=0 OR Status=1)"), "");
					if (!IsHandleCreated || IsDisposed)
					{
						return;
					}
					// Everything after the session lookup, including the cloud-task sync and the
					// work order query, runs on the UI thread inside Invoke.
					Invoke(new Action(() =>
					{
						if (currentsession != null)
						{
							List<DictionaryItem> dictionaryItemList = SettingCacheManager.GetCacheList<DictionaryItem>(string.Concat("window.frmMain.getSettingsList", "1"), "");
							data.Add("QuickQuestionList", dictionaryItemList == null ? null : JToken.FromObject(dictionaryItemList));
							List<DictionaryItem> dictionaryItemList2 = SettingCacheManager.GetCacheList<DictionaryItem>(string.Concat("window.frmMain.getSettingsList", "2"), "");
							data.Add("QuickReplyList", dictionaryItemList2 == null ? null : JToken.FromObject(dictionaryItemList2));
							string visitorId = currentsession.VisitorId;
							if (!string.IsNullOrEmpty(visitorId))
							{
								CustomItem customItem = CustomCacheManager.GetCacheModel<CustomItem>(currentsession);
								if (customItem != null)
								{
									data.Add("currentCustom", JToken.FromObject(customItem));
								}
							}
							// Cloud tasks and visitor history are added only when Settingw is 3 or
							// 4.
							if (currentsession.Settingw == 3 || currentsession.Settingw == 4)
							{
								List<DummyCloudTaskItem> list = null;
								// If UpdateTime is 24 hours or more in the past, tasks are fetched
								// remotely with an MP access token; otherwise cached tasks are
								// read. For example, an UpdateTime 25 hours ago triggers a fetch,
								// while one 23 hours ago reads the cache.
								if (DateTime.Now.Subtract(currentsession.UpdateTime) >= new TimeSpan(24, 0, 0))
								{
									TokenItem accessToken = SettingCacheManager.GetMPAccessToken(true);
									if (accessToken != null)
									{
										bool isReturn = false;
										list = SynchCommonData.GetCloudTask(accessToken.Taobju, currentsession.Maildangyi, currentsession.Telnum, 0, 2, ref isReturn);
										// Tasks are cached and UpdateTime reset only when isReturn
										// is set and a list came back, which restarts the 24-hour
										// window. Whatever GetCloudTask returned is still sent to
										// the page.
										if (isReturn)
										{
											if (list != null)
											{
												foreach (DummyCloudTaskItem current in list)
												{
													SessionCacheManager.AddCacheModel<DummyCloudTaskItem>(current);
												}
												SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
												{
													{
														"UpdateTime",
														DateTime.Now
													}
												}, string.Concat("window.frmMain.getSessionById", currentsession.VisitorId, " AND (Status=0 OR Status=1)"));
											}
										}
									}
								}
								else
								{
									list = SessionCacheManager.GetCacheList<DummyCloudTaskItem>(string.Concat(new string[]
									{
										"window.frmMain.clodeCodeTaskOwer",
										currentsession.Maildangyi,
										"\" AND ",
										currentsession.Telnum,
										"window.frmMain.clodeCodeTaskOwer"
									}), "");
								}
								data.Add("cloudTaskList", list == null ? null : JToken.FromObject(list));
								SetVisitorHistory(currentsession, ref data);
							}
						}
						data.Add("currentSelect", currentsession == null ? null : JToken.FromObject(currentsession));
						List<WorkOrderItem> workOrderList = null;
						if (currentsession != null)
						{
							workOrderList = new WorkOrderData().GetWorkOrderListByVisitorID(currentsession.VisitorId, 0, 50);
						}
						data.Add("workOrderList", workOrderList == null ? null : JToken.FromObject(workOrderList));
						InvokeAsyncScript("window.frmMain.from", new object[] { data });
					}));
				}
			}
			catch (Exception ex)
			{
				// Failures are logged under a fixed tag, and the page gets no update for that
				// selection.
				Log4NetHelper.LogError("window.frmMain.loadSelected" + ex.ToString());
			}
		}

		/// <summary>
		/// Gathers detail data for the current selection and always sends it to
		/// window.frmMain.from, unlike LoadSelected, which picks a function per kind. Colleagues
		/// get a null currentSelect, wchat and wfriend share one path, and every other kind uses
		/// the visitor session.
		/// </summary>
		private void LoadSelectedDetail()
		{
			try
			{
				int num = (int)AppGlobal.CurrentSelectedKind;
				JObject data = new JObject();
				data.Add("selectedKeys", AppGlobal.CurrentSelected);
				data.Add("selectedKind", num);
				if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.colleague)
				{
					data.Add("currentSelect", null);
				}
				else if (AppGlobal.CurrentSelectedKind == EnumSelectedKind.wchat || AppGlobal.CurrentSelectedKind == EnumSelectedKind.wfriend)
				{
					string[] array = AppGlobal.CurrentSelected.Split(new char[] { '|' });
					WXUser wXUser = null;
					if (array.Length < 2)
					{
						return;
					}
					string text2 = array[0];
					string cacheModel = array[1];
					ChatContext chatContext = ChatContextCollection.GetChatContext(text2);
					if (chatContext == null)
					{
						return;
					}
					wXUser = chatContext.GetChat(cacheModel) as WXUser;
					if (wXUser == null)
					{
						return;
					}
					List<DictionaryItem> dictionaryItemList = SettingCacheManager.GetCacheList<DictionaryItem>(string.Concat("window.frmMain.getSettingsList", 1), "");
					data.Add("QuickQuestionList", dictionaryItemList == null ? null : JToken.FromObject(dictionaryItemList));
					List<DictionaryItem> dictionaryItemList2 = SettingCacheManager.GetCacheList<DictionaryItem>(string.Concat("window.frmMain.getSettingsList", 2), "");
					data.Add("QuickReplyList", dictionaryItemList2 == null ? null : JToken.FromObject(dictionaryItemList2));
					// The custom-record key joins the chat's Owner, a fixed separator string and
					// the user name. The work order lookup below builds its visitor id the same
					// way, but from the context key and the chat's UserName.
					string text = string.Concat(wXUser.Owner, "window.frmMain.NoOwnerId", wXUser.GetUserInfo().UserName);
					CustomItem customItem = CustomCacheManager.GetCacheModel<CustomItem>(text, cacheModel);
					if (customItem != null)
					{
						data.Add("currentCustom", JToken.FromObject(customItem));
					}
					data.Add("currentSelect", JToken.FromObject(wXUser.GetUserInfo()));
					List<WorkOrderItem> workOrderList = new WorkOrderData().GetWorkOrderListByVisitorID(string.Concat(text2, "window.frmMain.NoOwnerId", wXUser.UserName), 0, 50);
					data.Add("workOrderList", workOrderList == null ? null : JToken.FromObject(workOrderList));
				}
				else
				{
					// Uses the same session handling as the last branch of LoadSelected, but runs
					// on the calling thread; only the final script call is marshalled with Invoke.
					SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>(string.Concat("window.frmMain.getSessionById", AppGlobal.CurrentSelected, " AND (Status=0 OR Status=1)"), "");
					List<WorkOrderItem> workOrderList;
					if (currentsession != null)
					{
						List<DictionaryItem> dictionaryItemList = SettingCacheManager.GetCacheList<DictionaryItem>(string.Concat("window.frmMain.getSettingsList", 1), "");
						data.Add("QuickQuestionList", dictionaryItemList == null ? null : JToken.FromObject(dictionaryItemList));
						List<DictionaryItem> dictionaryItemList2 = SettingCacheManager.GetCacheList<DictionaryItem>(string.Concat("window.frmMain.getSettingsList", 2), "");
						data.Add("QuickReplyList", dictionaryItemList2 == null ? null : JToken.FromObject(dictionaryItemList2));
						string text3 = currentsession.VisitorId;
						if (!string.IsNullOrEmpty(text3))
						{
							CustomItem customItem2 = CustomCacheManager.GetCacheModel<CustomItem>(currentsession);
							if (customItem2 != null)
							{
								data.Add("currentCustom", JToken.FromObject(customItem2));
							}
						}
						if (currentsession.Settingw == 3 || currentsession.Settingw == 4)
						{
							List<DummyCloudTaskItem> list = null;
							// Applies the same day rule written as a comparison: an UpdateTime
							// strictly earlier than now minus one day triggers the remote fetch.
							if (currentsession.UpdateTime < DateTime.Now.AddDays(-1d))
							{
								TokenItem accessToken = SettingCacheManager.GetMPAccessToken(true);
								if (accessToken != null)
								{
									bool isReturn = false;
									list = SynchCommonData.GetCloudTask(accessToken.Taobju, currentsession.Maildangyi, currentsession.Telnum, 0, 2, ref isReturn);
									if (isReturn)
									{
										if (list != null)
										{
											foreach (DummyCloudTaskItem dummyCloudTaskItem in list)
											{
												SessionCacheManager.AddCacheModel<DummyCloudTaskItem>(dummyCloudTaskItem);
											}
											SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
											{
												{
													"UpdateTime",
													DateTime.Now
												}
											}, string.Concat("window.frmMain.getSessionById", currentsession.VisitorId, " AND (Status=0 OR Status=1)"));
										}
									}
								}
							}
							else
							{
								list = SessionCacheManager.GetCacheList<DummyCloudTaskItem>(string.Concat(new string[]
								{
									"window.frmMain.clodeCodeTaskOwer",
									currentsession.Maildangyi,
									"\" AND ",
									currentsession.Telnum,
									"window.frmMain.clodeCodeTaskOwer"
								}), "");
							}
							data.Add("cloudTaskList", list == null ? null : JToken.FromObject(list));
							SetVisitorHistory(currentsession, ref data);
						}
					}
					data.Add("currentSelect", currentsession == null ? null : JToken.FromObject(currentsession));
					workOrderList = null;
					if (currentsession != null)
					{
						workOrderList = new WorkOrderData().GetWorkOrderListByVisitorID(currentsession.VisitorId, 0, 50);
					}
					data.Add("workOrderList", workOrderList == null ? null : JToken.FromObject(workOrderList));
				}
				// Checked only after the payload is built, so the data work still runs even if the
				// form closed in the meantime.
				if (!IsHandleCreated || IsDisposed)
				{
					return;
				}
				Invoke(new Action(() =>
				{
					InvokeAsyncScript("window.frmMain.from", new object[] { data });
				}));
			}
			catch (Exception ex)
			{
				Log4NetHelper.LogError("window.frmMain.loadSelectedDetail" + ex.ToString());
			}
		}

		/// <summary>
		/// Works out an idle timeout, then clears sessions against a cutoff measured from server
		/// time rather than local time.
		/// </summary>
		private void CleanupTimeoutSessions()
		{
			try
			{
				// Timeouts under 15 minutes become 30. For example, a setting of 10 gives 30 and a
				// setting of 20 stays 20.
				int timeout = Settings.Default.SessionTimeout < 15 ? 30 : Settings.Default.SessionTimeout;
				int count = SessionCacheManager.GetCacheCount<SessionItem>("");
				// Above 6000 cached sessions, cleanup runs even when AutoCloseSession is off, with
				// a fixed 30-minute timeout. Otherwise it runs only when AutoCloseSession is 1.
				if (count > 6000)
				{
					timeout = 30;
				}
				else
				{
					if (Settings.Default.AutoCloseSession != 1)
					{
						return;
					}
					timeout = Settings.Default.SessionTimeout < 15 ? 30 : Settings.Default.SessionTimeout;
				}
				// Zero ticks give DateTime.MinValue, meaning no server time is known yet, so
				// nothing is cleared.
				DateTime serverTime = new DateTime(SynchData.ServerTicks);
				if (serverTime == DateTime.MinValue)
				{
					return;
				}
				// The cutoff is server time minus the timeout; with a server time of 12:00 and a
				// timeout of 30, the cutoff passed is 11:30.
				var vids = SessionCacheManager.ClearTimeoutSessions(serverTime.AddMinutes(-timeout));
				// An empty result skips the page call entirely.
				if (vids.Length == 0)
				{
					return;
				}
				if (!IsHandleCreated || IsDisposed)
				{
					return;
				}
				Invoke(new Action(() =>
				{
					InvokeAsyncScript("window.frmMain.SessionsRefresh", new object[] { vids });
				}));
			}
			catch (Exception ex)
			{
				Log4NetHelper.LogError("window.frmMain.TimerSessionCleanup" + ex.ToString());
			}
		}
	}
}
