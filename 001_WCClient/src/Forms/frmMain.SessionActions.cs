/*
 * Handles actions raised from the embedded chat page: transferred, closed, refused, invited and
 * direct chats, saved custom info, and downloads. Most visitor handlers load a cached SessionItem
 * by visitor id and answer the page by running `$KF.emit` script through Execute. Network and
 * script work runs on a pool thread through delegate BeginInvoke, and InvokeAction brings UI work
 * such as OpenChat back to the form. Exceptions thrown before the background work starts are
 * logged at Debug level and then swallowed.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;

namespace WCClient.Forms
{
	public partial class frmMain
	{
		#region 响应JavaScript方法

		/// <summary>
		/// 接受转接的会话
		/// </summary>
		public void AcceptTransferChat(string sessionids)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(sessionids))
				{
					// The accept call runs off the UI thread, and OpenChat is marshalled back only
					// after NetworkService.AcceptTransferChat returns, so the chat opens once the
					// transfer has been accepted.
					new Action(() =>
					{
						NetworkService.AcceptTransferChat(sessionids);
						this.InvokeAction(new Action(() =>
						{
							this.OpenChat();
						}));
					}).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				Log4NetHelper.Debug("接受转接会话(AcceptTransferChat)：" + ex.ToString());
			}
		}

		/// <summary>
		/// 拒接转接的会话
		/// </summary>
		public void RejectTransferChat(string sessionids)
		{
			try
			{
				if (!string.IsNullOrWhiteSpace(sessionids))
				{
					// This runs in the background with no UI follow-up, so the page gets no event
					// from this method.
					new Action(() =>
					{
						NetworkService.RejectTransferChat(sessionids);
					}).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				Log4NetHelper.Debug("拒接转接会话(RejectTransferChat)：" + ex.ToString());
			}
		}

		/// <summary>
		/// 关闭对话
		/// </summary>
		public void CloseChat(string visitorid)
		{
			try
			{
				// The cache key is the prefix, then the visitor id, then the file extension. A
				// missing entry is reported to the page as a refused chat with false.
				var session = SessionCacheManager.GetCacheModel<SessionItem>(CacheConfig.SessionItemCacheKey + visitorid + CacheConfig.CacheFileExt);
				if (session == null)
				{
					this.Execute("$KF.emit('client.chat_refused', '" + visitorid + "', false)");
					return;
				}
				// Only the in-chat and completed statuses do anything here; a session in any other
				// status is left unchanged.
				if (session.status == (int)SessionStatus.对话中)
				{
					this.Execute("$KF.emit('client.chat_closed', '" + session.visitorid + "', true)");
					// SetScreenMsg runs on a worker thread after the closed event has been
					// emitted.
					new Action(() =>
					{
						this.SetScreenMsg();
					}).BeginInvoke(null, null);
				}
				else if (session.status == (int)SessionStatus.已完成)
				{
					// A completed session is closed by its numeric session id rather than by its
					// visitor id.
					this.CloseSessionById(session.sessionid);
				}
			}
			catch (Exception ex)
			{
				Log4NetHelper.Debug("关闭对话(CloseChat)：" + ex.ToString());
			}
		}

		/// <summary>
		/// 拒绝接待会话
		/// </summary>
		public void RefuseChat(string visitorid)
		{
			try
			{
				var session = SessionCacheManager.GetCacheModel<SessionItem>(CacheConfig.SessionItemCacheKey + visitorid + CacheConfig.CacheFileExt);
				if (session == null)
				{
					this.Execute("$KF.emit('client.chat_refused', '" + visitorid + "', false)");
					return;
				}
				// Only a queued session sends the refusal event back; any other status returns
				// without effect.
				if (session.status == (int)SessionStatus.排队中)
				{
					new Action(() =>
					{
						this.InvokeAction(new Action(() =>
						{
							this.Execute("$KF.emit('client.chat_refused', '" + visitorid + "', false)");
						}));
					}).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				Log4NetHelper.Debug("拒绝对话(RefuseChat)：" + ex.ToString());
			}
		}

		/// <summary>
		/// 邀请对话
		/// </summary>
		public void InviteChat(string visitorid)
		{
			try
			{
				var session = SessionCacheManager.GetCacheModel<SessionItem>(CacheConfig.SessionItemCacheKey + visitorid + CacheConfig.CacheFileExt);
				if (session == null)
				{
					this.Execute("$KF.emit('client.chat_refused', '" + visitorid + "', false)");
					return;
				}
				// The invite event is emitted whatever the session status, as long as the cache
				// entry exists.
				new Action(() =>
				{
					this.InvokeAction(new Action(() =>
					{
						this.Execute("$KF.emit('client.chat_invited', '" + session.visitorid + "')");
					}));
				}).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				Log4NetHelper.Debug("邀请(InviteChat)：" + ex.ToString());
			}
		}

		/// <summary>
		/// 直接会话
		/// </summary>
		public void DirectChat(string visitorid)
		{
			try
			{
				var session = SessionCacheManager.GetCacheModel<SessionItem>(CacheConfig.SessionItemCacheKey + visitorid + CacheConfig.CacheFileExt);
				if (session == null)
				{
					this.Execute("$KF.emit('client.chat_refused', '" + visitorid + "', false)");
					return;
				}
				new Action(() =>
				{
					// ChatClient.DirectChat finishes before OpenChat is queued onto the UI thread.
					WCClient.Code.ChatClient.DirectChat(session);
					this.InvokeAction(new Action(() =>
					{
						this.OpenChat();
					}));
				}).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				Log4NetHelper.Debug("直接会话(DirectChat)：" + ex.ToString());
			}
		}

		/// <summary>
		/// 按会话ID关闭会话
		/// </summary>
		private void CloseSessionById(long sessionId)
		{
			new Action(() =>
			{
				// The session id fills the argument slot that the other emits use for a visitor
				// id.
				this.Execute("$KF.emit('client.chat_closed', '" + sessionId + "', true);");
			}).BeginInvoke(null, null);
		}

		/// <summary>
		/// 保存自定义信息JSON
		/// </summary>
		public void SaveCustomInfo(JObject data)
		{
			try
			{
				if (data == null)
				{
					return;
				}
				var visitorid = (string)data[VisitKeys.visitorid.ToString()];
				var tagact = string.Empty;
				long tagid = 0;
				// When tagact is absent it stays empty and tagid stays 0.
				if (data[VisitKeys.tagact.ToString()] != null)
				{
					tagact = (string)data[VisitKeys.tagact.ToString()];
					tagid = (long)data[VisitKeys.tagid.ToString()];
				}
				// ToString accepts any JSON token type. The value is JavaScript-string-encoded
				// because it is free text placed inside quotes.
				var value = data[VisitKeys.value.ToString()].ToString();
				// The JSON number is cast to the enum and sent back to the page as an integer.
				var enumkind = (EnumSelectedKind)(int)data[VisitKeys.enumkind.ToString()];
				var column = (string)data[VisitKeys.column.ToString()];
				new Action(() =>
				{
					this.Execute("$KF.emit('client.customer_info_saved', '" + visitorid + "', '" + tagact + "', '" + HttpUtility.JavaScriptStringEncode(value) + "', " + (int)enumkind + ");");
				}).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				Log4NetHelper.Debug("保存自定义信息(SaveCustomInfo)：" + ex.ToString());
			}
		}

		/// <summary>
		/// 保存微信客户自定义信息
		/// </summary>
		public void SaveWeChatCustomInfo(JObject data)
		{
			try
			{
				if (data == null)
				{
					return;
				}
				string userkey = data[VisitKeys.visitorid.ToString()].ToString();
				// The id takes the form "referer|wxid", so "abc|wx_1" gives referer "abc" and wxid
				// "wx_1". Without a '|', keys[1] throws, and the exception is logged.
				string[] keys = userkey.Split('|');
				string referer = keys[0];
				string wxid = keys[1];
				ChatContext context = WeiXinHelper.FindChatContext(referer);
				if (context == null)
				{
					return;
				}
				// The `as` cast yields null for a talker that is not a WXUser, and the method then
				// returns silently.
				var wx = context.Talker.FirstOrDefault(t => t.UserName == wxid) as WXUser;
				if (wx == null)
				{
					return;
				}
				var column = (string)data[VisitKeys.column.ToString()];
				var value = data[VisitKeys.value.ToString()].ToString();
				var tagact = string.Empty;
				long tagid = 0;
				if (data[VisitKeys.tagact.ToString()] != null)
				{
					tagact = (string)data[VisitKeys.tagact.ToString()];
					tagid = (long)data[VisitKeys.tagid.ToString()];
				}
				new Action(() =>
				{
					// The page receives the user's UserKey instead of the incoming id, and no enum
					// kind is sent.
					this.Execute("$KF.emit('client.customer_info_saved', '" + wx.UserKey + "', '" + tagact + "', '" + HttpUtility.JavaScriptStringEncode(value) + "');");
				}).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				Log4NetHelper.Debug("保存微信自定义信息(SaveWeChatCustomInfo)：" + ex.ToString());
			}
		}

		/// <summary>
		/// 下载
		/// </summary>
		public void Download(string url, string name, int accessway)
		{
			try
			{
				// Three URL forms are handled: absolute http or https, relative chat-view paths,
				// and anything else, which is treated as an upload path.
				if (url.StartsWith("http", StringComparison.OrdinalIgnoreCase))
				{
					Uri uri;
					if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps))
					{
						return;
					}
				}
				else if (url.StartsWith("online/chat_view", StringComparison.OrdinalIgnoreCase))
				{
					if (ContainsParentSegment(url))
					{
						return;
					}
				}
				else
				{
					// Only the name is URL-encoded here; the path is appended as given.
					url = Config.FileUploadPath + "?path=" + url + "&callback=" + HttpUtility.UrlEncode(name) + "&agentid=" + WCClient.Code.Config.AccountID + "&sid=" + WCClient.Code.Config.SID + "&date=" + WCClient.Code.Config.OperatorID;
				}
				// Process.Start on a URL hands it to the shell's default handler.
				Process.Start(url);
			}
			catch (Exception ex)
			{
				Log4NetHelper.Debug("下载(Download)：" + ex.ToString());
			}
		}

		/// <summary>
		/// 路径部分是否包含上级目录段
		/// </summary>
		private static bool ContainsParentSegment(string path)
		{
			// The query and fragment are cut off first, so "a/b?x=.." is not rejected.
			var end = path.IndexOfAny(new[] { '?', '#' });
			var p = end >= 0 ? path.Substring(0, end) : path;
			return p.Split('/', '\\').Any(s =>
			{
				var t = s.Trim();
				// A segment matches when, after trimming, it is longer than one character and made
				// only of dots. ".." and "..." match, while "." and "a..b" do not.
				return t.Length > 1 && t.Trim('.').Length == 0;
			});
		}
		#endregion
	}
}
