/*
 * Handles the main window's tray icon and context menu, operator status changes, logout and exit,
 * and the outgoing side of chat messages. Tray and menu actions go through ShowMainWindow and
 * ChangeStatus, and UI work is marshalled onto the UI thread through UIThread. Message data from
 * the page arrives as a JObject. Send unpacks it, matches it to a cached SessionItem by visitor
 * id, stores it in MessageCacheManager and renders it through AddMessageToUi. RePushMsg finds a
 * cached message again by client message id and acts on it according to its status, while
 * OnSessionNotify updates session cache entries.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Properties;
using Newtonsoft.Json.Linq;
namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void notifyIcon_MouseClick(object sender, MouseEventArgs e)
		{
			// Right clicks do nothing here. Any other button shows the window without toggling.
			if (e.Button != MouseButtons.Right)
			{
				this.ShowMainWindow(false);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowMainWindow(bool toggle = false)
		{
			try
			{
				// With toggle set, a visible window is hidden and nothing else runs. Otherwise the
				// window is made visible, restored to lastWindowState, then shown and activated.
				if (toggle && this.Visible)
				{
					this.Visible = false;
					return;
				}
				if (!this.Visible)
				{
					this.Visible = true;
				}
				this.WindowState = this.lastWindowState;
				this.Show();
				this.Activate();
				this.ActivateWindow(true);
				this.BringToFront();
			}
			catch (Exception ex)
			{
				// Errors are reported through frmErr instead of being rethrown, so the calling
				// event handler never sees them.
				frmErr.Show(GetString(24854) + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Logout()
		{
			// Logout runs on the calling thread. Only the app restart is queued onto the UI
			// thread.
			HttpHelper.Logout();
			this.UIThread(delegate
			{
				Program.LogoutRestartApp();
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Exit()
		{
			try
			{
				Application.Exit();
			}
			catch (Exception ex)
			{
				frmErr.Show(GetString(24892) + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ChangeStatus(EnumOperatorStatus status)
		{
			// The HTML status update is queued onto the UI thread so this method can be called
			// from any thread.
			this.UIThread(delegate
			{
				this.ChangeStatusHtml(status);
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuOpen_Click(object sender, EventArgs e)
		{
			try
			{
				this.ShowMainWindow(false);
				this.ExecuteJavascript(GetString(24922));
			}
			catch (Exception ex)
			{
				frmErr.Show(GetString(24972) + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuOnline_Click(object sender, EventArgs e)
		{
			this.ChangeStatus(EnumOperatorStatus.online);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuLeave_Click(object sender, EventArgs e)
		{
			this.ChangeStatus(EnumOperatorStatus.leave);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuBusy_Click(object sender, EventArgs e)
		{
			this.ChangeStatus(EnumOperatorStatus.busy);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuHide_Click(object sender, EventArgs e)
		{
			this.ChangeStatus(EnumOperatorStatus.hide);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void menuShowWindow_Click(object sender, EventArgs e)
		{
			// Passes toggle as true, so this item hides a visible window or shows a hidden one,
			// matching the label set in contextMenu_Opening.
			this.ShowMainWindow(true);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void contextMenu_Opening(object sender, CancelEventArgs e)
		{
			this.menuShowWindow.Text = this.Visible ? Resources.HideWindow : Resources.ShowWindow;
			// Config.LoginStatus is cast to the enum, and the item for the current status is
			// disabled so only a different status can be picked. A value matching none of the four
			// leaves every item enabled.
			EnumOperatorStatus enumOperatorStatus = (EnumOperatorStatus)Config.LoginStatus;
			this.menuOnline.Enabled = enumOperatorStatus != EnumOperatorStatus.online;
			this.menuBusy.Enabled = enumOperatorStatus != EnumOperatorStatus.busy;
			this.menuLeave.Enabled = enumOperatorStatus != EnumOperatorStatus.leave;
			this.menuHide.Enabled = enumOperatorStatus != EnumOperatorStatus.hide;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSessionNotify(long sessionid, string type)
		{
			Dictionary<string, object> dictionary;
			// For the first type, a session found by SynchCommonData is cached as a
			// DummySessionItem and the method returns. If none is found, the cached SessionItem's
			// status is set to 0, as in the second branch. Other type strings are ignored.
			if (string.Compare(GetString(25026), type) == 0)
			{
				DummySessionItem dummySession = SynchCommonData.GetSession(sessionid, "");
				if (dummySession != null)
				{
					SessionCacheManager.AddCacheModel<DummySessionItem>(dummySession);
					return;
				}
				dictionary = new Dictionary<string, object>();
				dictionary.Add("status", 0);
				SessionCacheManager.UpdateCacheModel<SessionItem>(dictionary, GetString(24174) + sessionid + "");
			}
			else if (string.Compare(GetString(25054), type) == 0)
			{
				dictionary = new Dictionary<string, object>();
				dictionary.Add("status", 0);
				SessionCacheManager.UpdateCacheModel<SessionItem>(dictionary, GetString(24174) + sessionid + "");
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Send(JObject data)
		{
			try
			{
				if (data == null)
				{
					return;
				}
				// clientmsgid and visitorid are null if their keys are absent. msgtype defaults to
				// 2 and status to 0 when their keys are missing.
				string clientmsgid = (string)data[GetString(25088)];
				string visitorid = (string)data[GetString(8280)];
				int msgtype = 2;
				if (data[GetString(25114)] != null)
				{
					msgtype = (int)data[GetString(25114)];
				}
				int status = (data[GetString(25132)] != null) ? ((int)data[GetString(25132)]) : 0;
				// The content field is parsed with JsonHelper.ToObject and then converted back to
				// a string.
				string content = Convert.ToString(JsonHelper.ToObject((string)data[GetString(8024)]));
				SessionItem sessionItem = SessionCacheManager.GetCacheModel<SessionItem>(GetString(8320) + visitorid + "", "");
				// With no cached session for the visitor, a script with the escaped visitor id is
				// run in the named frame, and nothing is cached or sent.
				if (sessionItem == null)
				{
					this.Chromium.Browser.GetFrame(GetString(18934)).ExecuteJavascript(GetString(25158) + EncodeJsValue(visitorid) + GetString(702));
					return;
				}
				this.Send(content, clientmsgid, sessionItem, msgtype, status);
			}
			catch (Exception ex)
			{
				frmErr.Show(GetString(25216) + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void Send(string content, string clientmsgid, SessionItem session, int msgtype, int status = 0)
		{
			try
			{
				// Outgoing messages are marked with direction 1, and msgid is set to the same
				// value as clientmsgid.
				MessageItem obj = new MessageItem();
				obj.text = content;
				obj.sessionid = session.sessionid;
				obj.msgtype = msgtype;
				obj.status = status;
				obj.operatorid = Config.OperatorID.ToString();
				obj.opername = Config.OperatorName;
				obj.direction = 1;
				string text;
				obj.clientmsgid = (text = clientmsgid);
				obj.msgid = text;
				obj.visitorid = session.visitorid;
				// ticks is the value GetMaxTicks returns for this session's cached messages.
				obj.ticks = MessageCacheManager.GetMaxTicks<MessageItem>(GetString(24174) + session.sessionid);
				// The message is cached before it is appended to the UI, so RePushMsg can later
				// find it by client message id.
				MessageCacheManager.AddCacheModel<MessageItem>(obj);
				this.AddMessageToUi(session, obj, false);
			}
			catch (Exception ex)
			{
				frmErr.Show(GetString(25246) + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void AddMessageToUi(SessionItem session, MessageItem msg, bool isRePush = false)
		{
			// Rendering is queued to the UI thread so that callers on any thread can use this
			// method.
			this.UIThread(delegate
			{
				this.AppendMessageHtml(session, msg);
			});
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RePushMsg(JObject data)
		{
			if (data == null)
			{
				return;
			}
			string visitorid = (string)data[GetString(8280)];
			string clientmsgid = (string)data[GetString(25088)];
			// Only messages already in MessageCacheManager can be re-pushed. An unknown client
			// message id returns without doing anything.
			MessageItem messageItem = MessageCacheManager.GetCacheModel<MessageItem>(GetString(24082) + clientmsgid + "", "");
			if (messageItem == null)
			{
				return;
			}
			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(GetString(8320) + visitorid + "", "");
			if (session == null)
			{
				this.Chromium.Browser.GetFrame(GetString(18934)).ExecuteJavascript(GetString(22056) + EncodeJsValue(visitorid) + GetString(8204));
				return;
			}
			// Status 2 is handed to RePushMsgHtml on the UI thread, and status 3 is appended to
			// the UI again. Any other status does nothing.
			if (messageItem.status == 2)
			{
				this.UIThread(delegate
				{
					this.RePushMsgHtml(data, visitorid, clientmsgid, session);
				});
				return;
			}
			if (messageItem.status == 3)
			{
				this.AddMessageToUi(session, messageItem, true);
			}
		}

		private static string EncodeJsValue(string value)
		{
			// Null and empty strings are returned as given.
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			StringBuilder sb = new StringBuilder(value.Length);
			foreach (char c in value)
			{
				if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '_' || c == '-')
				{
					sb.Append(c);
				}
				else
				{
					sb.Append("\\u").Append(((int)c).ToString("x4"));
				}
			}
			return sb.ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SendMaterialMsg(string content, int contenttype, SessionItem session, string appdata)
		{
			// The material message is sent through SendMaterialMsgAuto on the UI thread.
			this.UIThread(delegate
			{
				this.SendMaterialMsgAuto(content, contenttype, session, appdata);
			});
		}
	}
}
