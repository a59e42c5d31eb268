/*
 * Replays a cached message by looking up the message and its visitor's session in the caches. If
 * the message has status 2, it closes the chat on a background call; if it has status 3, it
 * dispatches the message again.
 */
using System;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Utilities;

namespace WCClient.Forms
{
	public partial class frmMain : Net.HtmlUI.Formium
	{
		/// <summary>
		/// 重放协议
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RePushMsg(JObject data)
		{
			if (data == null)
			{
				return;
			}

			string visitorid = (string)data["visitorid"];
			string clientmsgid = (string)data["clientmsgid"];
			// Cache keys are the pattern field, then the id, then the suffix. A missing message
			// ends the replay silently, while a missing session is logged.
			MessageItem message = MessageCacheManager.GetCacheModel<MessageItem>(this.m_MessagePattern + clientmsgid + this._suffix, "");
			if (message == null)
			{
				return;
			}

			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(this.m_SessionPattern + visitorid + this._suffix, "");
			if (session == null)
			{
				LogUtil.Info(this.GetType().FullName + " <o>", "未找到会话 visitorid=" + visitorid + "。");
				return;
			}

			if (message.MsgStatus == 2)
			{
				new Action(delegate()
				{
					LogUtil.Info(this.GetType().FullName + " <o>", new { visitorid = visitorid, clientmsgid = clientmsgid });
					this._webIMController.SetSessionCloseReason(session);
					this._webIMController.CloseChat(session);
				}).BeginInvoke(null, null);
				return;
			}

			if (message.MsgStatus == 3)
			{
				// Any status other than 2 or 3 leaves the message untouched.
				this.DispatchMessage(session, message, true);
			}
		}
	}
}
