/*
 * Passes page calls for chat actions on to the web IM controller. Most methods build a session
 * cache key from the session pattern, the visitor id and the suffix. When no session is cached
 * they log a line and return early; otherwise they queue the controller call through the
 * delegate's BeginInvoke, so the page call returns before the controller finishes. CloseChat and
 * RefuseChat choose their action from the session's close reason.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Utilities;
using WCClient.Controls;

namespace WCClient.Forms
{
	/// <summary>
	/// 页面主程序用来实现data方法 begin
	/// </summary>
	public partial class frmMain
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void SendMaterialMsg(string content, int contenttype, SessionItem session, string appdata)
		{
			// There is no session lookup or argument check here; the arguments go straight to the
			// controller on an asynchronous call.
			new Action(delegate()
			{
				this._webIMController.SendMaterialMsg(content, contenttype, session, appdata);
			}).BeginInvoke(null, null);
		}

		/// <summary>
		/// 接受对话
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AcceptChat(string visitorid)
		{
			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(this.m_SessionPattern + visitorid + _suffix, "");

			if (session == null)
			{
				LogUtil.Info(this.GetType().FullName + " <o>", "未找到会话 visitorid=" + visitorid + "。");
				return;
			}

			// The log entry and the controller call both run inside the queued delegate, after
			// AcceptChat has already returned.
			new Action(delegate()
			{
				LogUtil.Info(this.GetType().FullName + " <o>", new { visitorid = visitorid });
				this._webIMController.AcceptChat(session);
			}).BeginInvoke(null, null);
		}

		/// <summary>
		/// 转移对话
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void TransferChat(string visitorid, long targetoperatorid, string remark)
		{
			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(this.m_SessionPattern + visitorid + _suffix, "");
			if (session == null)
			{
				LogUtil.Info(this.GetType().FullName + " <o>", "未找到会话 visitorid=" + visitorid + "。");
				return;
			}

			// A zero target id ends the call after the session check and without a log entry, so
			// no transfer is queued.
			if (targetoperatorid == 0L)
			{
				return;
			}

			new Action(delegate()
			{
				LogUtil.Info(this.GetType().FullName + " <o>", new { visitorid = visitorid, targetoperatorid = targetoperatorid });
				this._webIMController.TransferChat(session, targetoperatorid, remark);
			}).BeginInvoke(null, null);
		}

		/// <summary>
		/// 转移到别家客服
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void TransferOut(string visitorid, long targetoperatorid, string remark, string targeturl, long targetaccountid)
		{
			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(this.m_SessionPattern + visitorid + _suffix, "");
			if (session == null)
			{
				LogUtil.Info(this.GetType().FullName + " <o>", "未找到会话 visitorid=" + visitorid + "。");
				return;
			}

			// Unlike TransferChat, this does not filter out a zero target id, and it passes the
			// visitor id rather than the session to the controller; the cached session only gates
			// the call.
			new Action(delegate()
			{
				LogUtil.Info(this.GetType().FullName + " <o>", new { visitorid = visitorid, targetoperatorid = targetoperatorid });
				this._webIMController.TransferOut(visitorid, targetoperatorid, remark, targeturl, targetaccountid);
			}).BeginInvoke(null, null);
		}

		/// <summary>
		/// 接受转移过来的会话
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AcceptTransferChat(string sessionids)
		{
			try
			{
				if (string.IsNullOrEmpty(sessionids))
				{
					return;
				}

				// The id list is split inside the delegate, so the catch below covers only the
				// empty check and the queuing, not the split or the controller call.
				new Action(delegate()
				{
					string[] ids = StringUtil.GetArray(sessionids);
					LogUtil.Info(this.GetType().FullName + " <o>", new { sessionids = sessionids });
					this._webIMController.AcceptTransferChat(ids);
				}).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogUtil.Error(string.Format("主页面.处理转移会话出现异常：错误信息：{0}", ex.ToString()));
			}
		}

		/// <summary>
		/// 拒绝转移过来的会话
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RejectTransferChat(string sessionids)
		{
			try
			{
				if (string.IsNullOrEmpty(sessionids))
				{
					return;
				}

				// This uses the same split and queuing as AcceptTransferChat, but sends the ids to
				// RejectTransferChat.
				new Action(delegate()
				{
					string[] ids = StringUtil.GetArray(sessionids);
					LogUtil.Info(this.GetType().FullName + " <o>", new { sessionids = sessionids });
					this._webIMController.RejectTransferChat(ids);
				}).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogUtil.Error(string.Format("主页面.处理转移会话出现异常：错误信息：{0}", ex.ToString()));
			}
		}

		/// <summary>
		/// 关闭会话
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseChat(string visitorid)
		{
			try
			{
				SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(this.m_SessionPattern + visitorid + _suffix, "");
				if (session == null)
				{
					LogUtil.Info(this.GetType().FullName + " <o>", "未找到会话 visitorid=" + visitorid + "。");
					return;
				}

				// The cached status is set to 0 before branching, but the later checks read the
				// session object fetched above.
				if (session.sessionstatus == 1)
				{
					SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>() { { "sessionstatus", 0 } }, this.m_SessionPattern + visitorid + _suffix);
				}

				// Close reason 3 records the reason and closes the chat through the controller,
				// and close reason 4 stores the session. Any other value falls through to the
				// alert and logging path.
				if (session.closereason == 3)
				{
					LogUtil.Info(this.GetType().FullName + " <o>", string.Format(" - 拒绝{0} 会话结束的原因:3(之前有客服与客户发生会话，现在该用户和你重新发起会话，你是最后一个跟他发生过会话的客服，为了更好的服务应该由你继续提供服务，否则客服掐线后，该用户再次发生会话会直接跳转到这个客服)", session.visitorid));
					new Action(delegate()
					{
						this._webIMController.SetSessionCloseReason(session);
						this._webIMController.CloseChat(session);
					}).BeginInvoke(null, null);
				}
				else if (session.closereason == 4)
				{
					this.StoreSession(session);
				}
				else
				{
					if (session.sessionstatus == 1)
					{
						// The alert and the reset of the local status to 0 run on a background
						// call, so CloseChat does not wait on them.
						new Action(delegate()
						{
							Msg.Alert(this, Program.SysLang.info_reject_session);
							session.sessionstatus = 0;
						}).BeginInvoke(null, null);
					}

					LogUtil.Info(this.GetType().FullName + " <o>", string.Format(" - {0} 会话结束的原因:{1}", session.visitorid, session.closereason));

					// Only when the closed visitor is the currently selected one is the session
					// read again from the cache and logged in full as JSON. string.Compare here is
					// culture-sensitive and case-sensitive.
					if (string.Compare(visitorid, (string)AppGlobal.CurrentSelected) == 0)
					{
						session = SessionCacheManager.GetCacheModel<SessionItem>(this.m_SessionPattern + visitorid + _suffix, "");
						LogUtil.Info(this.GetType().FullName + " <s>", "会话数据: " + JsonConvert.SerializeObject(session, Formatting.None));
					}
				}
			}
			catch (Exception ex)
			{
				LogUtil.Error(string.Format("主页面CloseChat出现异常! 错误信息：{0}", ex.ToString()));
			}
		}

		/// <summary>
		/// 拒绝对话
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefuseChat(string visitorid)
		{
			try
			{
				SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>(this.m_SessionPattern + visitorid + _suffix, "");
				if (session == null)
				{
					LogUtil.Info(this.GetType().FullName + " <o>", "未找到会话 visitorid=" + visitorid + "。");
					return;
				}

				// Only close reason 2 triggers the refusal; any other value returns with no log
				// entry and no controller call.
				if (session.closereason == 2)
				{
					new Action(delegate()
					{
						this._webIMController.SetSessionCloseReason(session);
						this._webIMController.RefuseChat(session);
					}).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.Error(string.Format("主页面RefuseChat出现异常! 拒绝客户服务. 错误信息：{0}", ex.ToString()));
			}
		}
	}
}
