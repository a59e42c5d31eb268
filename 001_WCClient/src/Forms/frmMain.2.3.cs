/*
 * Turns lists of new chats, messages, waits and visitors into reminders: a tray balloon, a sound,
 * popping the form up, or flashing it. Each kind's reminders follow its own UserSetting flags,
 * where 1 means on. It also applies server events for block status, message state and transfers to
 * the session and message caches, then runs their UI updates on the form's thread through Invoke.
 * ShowMainWindow is the shared path that brings the form forward, and it stands back when the form
 * or another named window already has focus. Exceptions are caught and logged, not rethrown.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Localization;
using ProductInfo;
using StringProtection;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using static WCClient.Code.Config;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		/// <summary>
		/// Builds one balloon text covering every kind whose Remind and Tip flags are both 1, then
		/// handles sound and pop-or-flash for each kind separately. For example, 3 new chats and 2
		/// new messages with both tips on give two formatted entries in a single balloon. When all
		/// four lists are empty nothing happens; a null list throws and the exception is logged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NotifyNewItems(List<string> newChats, List<string> newMessages, List<string> newVisitors, List<string> newWaits)
		{
			try
			{
				if (newChats.Count == 0 && newMessages.Count == 0 && newVisitors.Count == 0 && newWaits.Count == 0)
				{
					return;
				}
				StringBuilder stringBuilder = new StringBuilder();
				if (UserSetting.NewChatRemind == 1 && newChats.Count > 0 && UserSetting.NewChatTip == 1)
				{
					stringBuilder.Append(string.Format(RemindTexts.NewChatFormat(), newChats.Count) + StringTable.Get(24686));
					// Each branch passes its own list first, followed by the lists of the kinds
					// checked after it, and pads the remaining arguments with null.
					RefreshRemindLists(newChats, newMessages, newWaits, newVisitors);
				}
				if (UserSetting.NewMsgRemind == 1 && newMessages.Count > 0 && UserSetting.NewMsgTip == 1)
				{
					stringBuilder.Append(string.Format(RemindTexts.NewMessageFormat(), newMessages.Count) + StringTable.Get(24686));
					RefreshRemindLists(newMessages, newWaits, newVisitors, null);
				}
				if (UserSetting.NewWaitRemind == 1 && newWaits.Count > 0 && UserSetting.NewWaitTip == 1)
				{
					stringBuilder.Append(string.Format(RemindTexts.NewWaitFormat(), newWaits.Count) + StringTable.Get(24686));
					RefreshRemindLists(newWaits, newVisitors, null, null);
				}
				if (UserSetting.NewVisitorRemind == 1 && newVisitors.Count > 0 && UserSetting.NewVisitorTip == 1)
				{
					stringBuilder.Append(string.Format(RemindTexts.NewVisitorFormat(), newVisitors.Count) + StringTable.Get(24686));
				}
				if (stringBuilder.Length > 0)
				{
					// The balloon timeout is in milliseconds.
					int timeout = 1000;
					string appTitle = AppConstants.AppTitle;
					notifyIcon.ShowBalloonTip(timeout, appTitle, stringBuilder.ToString(), ToolTipIcon.Info);
				}
				// filename is reused across the kinds. A sound plays only when the configured file
				// exists, so a missing file just skips the sound for that kind.
				string filename = string.Empty;
				if (UserSetting.NewChatRemind == 1 && newChats.Count > 0)
				{
					if (UserSetting.NewChatSound == 1)
					{
						filename = Config.GetSoundFile(RemindKind.NewChat);
						if (File.Exists(filename))
						{
							SoundPlayer.PlaySoundFile(filename);
						}
					}
					// Popping the window takes precedence over flashing; flashing happens only
					// when Tip is on and Pop is off.
					if (UserSetting.NewChatPop == 1)
					{
						ShowMainWindow();
					}
					else if (UserSetting.NewChatTip == 1)
					{
						WinAPI.FlashWindow(base.Handle, invert: true);
					}
				}
				if (UserSetting.NewMsgRemind == 1 && newMessages.Count > 0)
				{
					if (UserSetting.NewMsgSound == 1)
					{
						filename = Config.GetSoundFile(RemindKind.NewMsg);
						if (File.Exists(filename))
						{
							SoundPlayer.PlaySoundFile(filename);
						}
					}
					if (UserSetting.NewMsgPop == 1)
					{
						ShowMainWindow();
					}
					else if (UserSetting.NewMsgTip == 1)
					{
						WinAPI.FlashWindow(base.Handle, invert: true);
					}
				}
				if (UserSetting.NewWaitRemind == 1 && newWaits.Count > 0)
				{
					if (UserSetting.NewWaitSound == 1)
					{
						filename = Config.GetSoundFile(RemindKind.NewWait);
						if (File.Exists(filename))
						{
							SoundPlayer.PlaySoundFile(filename);
						}
					}
					if (UserSetting.NewWaitPop == 1)
					{
						ShowMainWindow();
					}
					else if (UserSetting.NewWaitTip == 1)
					{
						WinAPI.FlashWindow(base.Handle, invert: true);
					}
				}
				if (UserSetting.NewVisitorRemind == 1 && newVisitors.Count > 0)
				{
					if (UserSetting.NewVisitorSound == 1)
					{
						filename = Config.GetSoundFile(RemindKind.NewVisitor);
						if (File.Exists(filename))
						{
							SoundPlayer.PlaySoundFile(filename);
						}
					}
					if (UserSetting.NewVisitorPop == 1)
					{
						ShowMainWindow();
					}
					else if (UserSetting.NewVisitorTip == 1)
					{
						WinAPI.FlashWindow(base.Handle, invert: true);
					}
				}
				// Marks the tray icon when chats, messages or waits arrive while the app is not
				// active; new visitors alone never set this mark.
				if ((newChats.Count > 0 || newMessages.Count > 0 || newWaits.Count > 0) && !IsAppActive())
				{
					this.notifyIcon.Tag = 1;
				}
				// The condition reduces to "any chats, messages or waits". The visible form
				// flashes here whatever the settings say, even if a branch above has already
				// flashed it.
				if (base.Visible && (!(newChats.Count <= 0 && newMessages.Count <= 0) || newWaits.Count > 0))
				{
					WinAPI.FlashWindow(base.Handle, invert: true);
				}
			}
			catch (Exception exception)
			{
				LogHelper.Log(StringTable.Get(24694) + exception.ToString());
			}
		}

		/// <summary>
		/// A message-only version of NotifyNewItems. Here the tray mark and the extra flash happen
		/// only inside the NewMsgRemind branch, and the mark is set without checking IsAppActive.
		/// An empty list reaches no branch, so it does nothing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NotifyNewMessages(List<string> newMessages)
		{
			try
			{
				StringBuilder stringBuilder = new StringBuilder();
				if (UserSetting.NewMsgRemind == 1 && newMessages.Count > 0 && UserSetting.NewMsgTip == 1)
				{
					stringBuilder.Append(string.Format(RemindTexts.NewMessageFormat(), newMessages.Count) + StringTable.Get(24686));
				}
				if (stringBuilder.Length > 0)
				{
					int timeout = 1000;
					string appTitle = AppConstants.AppTitle;
					notifyIcon.ShowBalloonTip(timeout, appTitle, stringBuilder.ToString(), ToolTipIcon.Info);
				}
				string filename = string.Empty;
				if (UserSetting.NewMsgRemind == 1 && newMessages.Count > 0)
				{
					if (UserSetting.NewMsgSound == 1)
					{
						filename = Config.GetSoundFile(RemindKind.NewMsg);
						if (File.Exists(filename))
						{
							SoundPlayer.PlaySoundFile(filename);
						}
					}
					if (UserSetting.NewMsgPop == 1)
					{
						ShowMainWindow();
					}
					else if (UserSetting.NewMsgTip == 1)
					{
						WinAPI.FlashWindow(base.Handle, invert: true);
					}
					this.notifyIcon.Tag = 1;
					if (base.Visible)
					{
						WinAPI.FlashWindow(base.Handle, invert: true);
					}
				}
			}
			catch (Exception exception)
			{
				LogHelper.Log(StringTable.Get(24694) + exception.ToString());
			}
		}

		/// <summary>
		/// Starts ShowUnreadMessageTip on a thread-pool thread only when UnreadMsgTip is 1. The
		/// catch covers only the scheduling of that call, because the tip itself runs on the other
		/// thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RemindUnreadMessages()
		{
			try
			{
				bool flag = UserSetting.UnreadMsgTip != 1;
				if (!flag)
				{
					new Action(ShowUnreadMessageTip).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log(StringTable.Get(24732) + ex.ToString());
			}
		}

		/// <summary>
		/// Finds the first open form whose Name matches either of two table strings and reports
		/// whether it is the active window. If no such form is open, the result is false.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsOtherWindowActive()
		{
			int index = -1;
			for (int i = 0; i < Application.OpenForms.Count; i++)
			{
				if (Application.OpenForms[i].Name == StringTable.Get(16122) || Application.OpenForms[i].Name == StringTable.Get(24792))
				{
					index = i;
					break;
				}
			}
			if (index == -1)
			{
				return false;
			}
			return WinAPI.GetActiveWindow() == Application.OpenForms[index].Handle;
		}

		/// <summary>
		/// Searches the form and its owned forms depth-first, stopping at the first one that is
		/// focused.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool IsFormOrOwnedActive(Form form)
		{
			if (IsFormFocused(form))
			{
				return true;
			}
			bool result = false;
			if (form.OwnedForms.Length != 0)
			{
				for (int i = 0; i < form.OwnedForms.Length; i++)
				{
					result = IsFormOrOwnedActive(form.OwnedForms[i]);
					if (result)
					{
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Marks the popup state first, then returns early if the form is already on screen, active
		/// and in the foreground. After SetShown, it also stops when the form is still not on
		/// screen or when the other window checked by IsOtherWindowActive is active, so focus is
		/// not taken from it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowMainWindow()
		{
			SetPopupState(true);
			if (IsShownOnScreen() && IsFormOrOwnedActive(this) && IsInForeground())
			{
				return;
			}
			SetShown(true);
			if (!IsShownOnScreen())
			{
				return;
			}
			if (IsOtherWindowActive())
			{
				return;
			}
			ApplyWindowState(savedWindowState);
			ShowWindowNow();
			try
			{
				// Looks up the top-level window by its formatted title; FindWindow gives 0 when
				// nothing matches. Any failure here is ignored so the remaining steps still run.
				int handle = WinAPI.FindWindow(null, string.Format(GetTitleFormat(), GetTitlePrefix(), Config.AccountID, Config.OperatorName));
				if (handle != 0)
				{
					WinAPI.SetForegroundWindow(handle);
				}
			}
			catch
			{
			}
			if (!IsTopMostSet())
			{
				ActivateWindow();
			}
			BringWindowToFront();
			FocusWindow();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void StartRemindAsync()
		{
			// Runs RemindWork on a thread-pool thread and returns at once, without waiting for a
			// result.
			new Action(RemindWork).BeginInvoke(null, null);
		}

		/// <summary>
		/// Parses mitem.data as a JSON BlockStatusMsg and writes its status and blockTime into the
		/// cached session whose key is built from sessionId. If data is not a string the cast
		/// throws, and the exception is logged. The scope objects carry the form and session into
		/// ApplyBlock, which runs on the UI thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleBlockStatus(MessageItem mitem, SessionItem session)
		{
			BlockSessionScope sessionScope = new BlockSessionScope();
			sessionScope.owner = this;
			sessionScope.session = session;
			try
			{
				BlockScope blockScope = new BlockScope();
				blockScope.sessionScope = sessionScope;
				blockScope.block = JsonConvert.DeserializeObject<BlockStatusMsg>((string)mitem.data);
				if (blockScope.block == null)
				{
					// A JSON body that deserializes to null leaves both the cache and the UI
					// untouched.
					return;
				}
				SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
				{
					{
						StringTable.Get(24814),
						blockScope.block.status
					},
					{
						StringTable.Get(24828),
						blockScope.block.blockTime
					}
				}, StringTable.Get(8320) + blockScope.sessionScope.session.sessionId + StringTable.Get(584));
				// Invoke needs a created, undisposed handle, so in that case only the cache is
				// updated.
				if (!IsHandleCreated || IsDisposed)
				{
					return;
				}
				Invoke(new Action(blockScope.ApplyBlock));
			}
			catch (Exception exception)
			{
				LogHelper.Log(StringTable.Get(24852) + exception.ToString());
			}
		}

		/// <summary>
		/// Maps chatType 58 to state 2 and every other value to 0; for example, chatType 1 stores
		/// 0. The state is written to the cached message matched by clientmsgid before ApplyState
		/// runs on the UI thread. Unlike HandleBlockStatus there is no handle check, so a failing
		/// Invoke ends up in the log.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UpdateMessageState(string clientmsgid, int chatType, SessionItem session)
		{
			MessageStateScope messageScope = new MessageStateScope();
			messageScope.owner = this;
			messageScope.session = session;
			messageScope.clientmsgid = clientmsgid;
			try
			{
				StateScope stateScope = new StateScope();
				stateScope.messageScope = messageScope;
				stateScope.state = ((chatType == 58) ? 2 : 0);
				MessageCacheManager.UpdateCacheModel<MessageItem>(new Dictionary<string, object>
				{
					{
						StringTable.Get(24912),
						stateScope.state
					}
				}, StringTable.Get(24926) + stateScope.messageScope.clientmsgid + StringTable.Get(584));
				Invoke(new Action(stateScope.ApplyState));
			}
			catch (Exception exception)
			{
				LogHelper.Log(StringTable.Get(24956) + exception.ToString());
			}
		}

		/// <summary>
		/// Handles only transfers addressed to this operator and only for visitors that have a
		/// cached session; anything else is ignored. A toID that Convert.ToInt32 cannot parse
		/// throws, and the exception is logged. Message and session fields are copied into a new
		/// TransferItem before OnTransferAdded runs on the UI thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleTransferMessage(MessageItem mitem)
		{
			try
			{
				bool flag = Convert.ToInt32(mitem.toID) != Config.OperatorID;
				if (flag)
				{
					return;
				}
				SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(StringTable.Get(25018) + mitem.visitorId, "");
				bool flag2 = session == null;
				if (flag2)
				{
					return;
				}
				TransferItem model = new TransferItem
				{
					visitorId = mitem.visitorId,
					fromID = Convert.ToInt32(mitem.fromID),
					content = mitem.content,
					clientmsgid = mitem.clientmsgid,
					sessionId = session.sessionId,
					sessionName = session.sessionName,
					messageTime = mitem.messageTime
				};
				SessionCacheManager.AddCacheModel<TransferItem>(model);
				Invoke(new Action(OnTransferAdded));
			}
			catch (Exception exception)
			{
				LogHelper.Log(StringTable.Get(25042) + exception.ToString());
			}
		}

		/// <summary>
		/// Counts every cached TransferItem, since a null filter applies no condition, and writes
		/// the count between two table strings into one page element. For example, 3 transfers give
		/// the prefix, then "3", then the suffix.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void UpdateTransferCount()
		{
			int cacheCount = SessionCacheManager.GetCacheCount<TransferItem>(null);
			SetElementContent(FindElement(GetPage(GetHostBrowser()), StringTable.Get(19826)), string.Concat(StringTable.Get(25090), cacheCount, StringTable.Get(702)));
		}
	}
}
