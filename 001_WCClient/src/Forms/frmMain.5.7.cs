using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web.Security;
using System.Windows.Forms;
using System.Xml;
using ChromeUI;
using Microsoft.DirectX.DirectSound;
using Net.HtmlUI;
using Newtonsoft.Json;
using ThoughtWorks.QRCode.Codec;
using WCClient;
using WCClient.Code;
using WCClient.Code.Controls;
using WCClient.Code.Models;
using WCClient.Forms;
using WCClient.Properties;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AcceptChat(string visitorid)
		{
			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session" + visitorid, "");
			if (session != null)
			{
				new Action(delegate()
				{
					this.ChildFormIframeControl1.ActiveBrowser.RefCount(session, true);
				}).BeginInvoke(null, null);
			}
			else
			{
				// When no cached session exists, the chat frame is told to drop the chat.
				this.Chromium.Browser.GetFrame("chat").ExecuteJavascript("clt.cbids.CBChatExit(" + ToScriptString(visitorid) + ")");
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void TransferChat(string visitorid, long targetoperatorid, string remark)
		{
			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session" + visitorid, "");
			if (session == null)
			{
				this.Chromium.Browser.GetFrame("chat").ExecuteJavascript("clt.cbids.CBChatExit(" + ToScriptString(visitorid) + ")");
				return;
			}
			// A target of 0 means no transfer, so nothing is cached or refreshed.
			if (targetoperatorid != 0L)
			{
				new Action(delegate()
				{
					session.targetoperatorid = targetoperatorid;
					session.remark = remark;
					SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
					{
						{
							"transferto",
							targetoperatorid.ToString()
						}
					}, "session" + visitorid);
					this.ChildFormIframeControl1.ActiveBrowser.RefCount(session, true);
				}).BeginInvoke(null, null);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void TransferOut(string visitorid, long targetoperatorid, string remark, string targeturl, long targetaccountid)
		{
			SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session" + visitorid, "");
			if (session == null)
			{
				this.Chromium.Browser.GetFrame("chat").ExecuteJavascript("clt.cbids.CBChatExit(" + ToScriptString(visitorid) + ")");
				return;
			}
			new Action(delegate()
			{
				// The transfer fields are written before DirectChat runs on this same thread.
				// DirectChat reads the session from the cache after this update.
				SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
				{
					{
						"transfer",
						targetoperatorid.ToString()
					},
					{
						"transferremark",
						remark
					},
					{
						"transferurl",
						targeturl
					},
					{
						"targetaccountid",
						targetaccountid.ToString()
					}
				}, "session" + visitorid);
				this.DirectChat(visitorid);
			}).BeginInvoke(null, null);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void AcceptTransferChat(string sessionids)
		{
			// This handler only covers starting the background work. Exceptions thrown inside the
			// delegate are not caught here.
			try
			{
				if (!string.IsNullOrEmpty(sessionids))
				{
					new Action(delegate()
					{
						int num = 0;
						// Walks a comma-separated list of session ids. For example, "12,34" looks
						// up the keys session12 and session34.
						string[] array = sessionids.Split(new char[]
						{
							','
						});
						for (int i = 0; i < array.Length; i++)
						{
							string text = array[i];
							SessionItem cacheModel = SessionCacheManager.GetCacheModel<SessionItem>("session" + text, null);
							// Only sessions with status 2 are dispatched. Each of types 1, 2 and 3
							// goes to its own browser callback, and other types are skipped.
							if (cacheModel != null && cacheModel.status == 2)
							{
								if (cacheModel.type == 1)
								{
									// This runs on a pool thread, so the browser call is posted
									// back to the form's thread.
									this.BeginInvoke(new Action(delegate()
									{
										this.ChildFormIframeControl1.ActiveBrowser.CBAcceptTransferChat(cacheModel);
									}));
								}
								else if (cacheModel.type == 2)
								{
									this.BeginInvoke(new Action(delegate()
									{
										this.ChildFormIframeControl1.ActiveBrowser.CBAcceptTransferChat2(cacheModel);
									}));
								}
								else if (cacheModel.type == 3)
								{
									this.BeginInvoke(new Action(delegate()
									{
										this.ChildFormIframeControl1.ActiveBrowser.CBAcceptTransferChat3(cacheModel);
									}));
								}
								continue;
							}
							// Sessions that are missing or skipped are counted. After every 50 of
							// them the loop pauses for one second before going on.
							num++;
							if (num >= 50)
							{
								Thread.Sleep(1000);
								num = 0;
							}
						}
					}).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog("处理转接会话出错：" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RejectTransferChat(string sessionids)
		{
			try
			{
				if (!string.IsNullOrEmpty(sessionids))
				{
					new Action(delegate()
					{
						int num = 0;
						// Every cached id is sent to the reject callback, whatever its status.
						string[] array = sessionids.Split(new char[]
						{
							','
						});
						for (int i = 0; i < array.Length; i++)
						{
							string text = array[i];
							SessionItem cacheModel = SessionCacheManager.GetCacheModel<SessionItem>("session" + text, null);
							if (cacheModel != null)
							{
								this.BeginInvoke(new Action(delegate()
								{
									this.ChildFormIframeControl1.ActiveBrowser.CBRejectTransferChat(cacheModel);
								}));
								continue;
							}
							num++;
							if (num >= 50)
							{
								Thread.Sleep(1000);
								num = 0;
							}
						}
					}).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog("处理转接会话出错：" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CloseChat(string visitorid)
		{
			try
			{
				SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session" + visitorid, "");
				if (session == null)
				{
					this.Chromium.Browser.GetFrame("chat").ExecuteJavascript("clt.cbids.CBChatExit(" + ToScriptString(visitorid) + ")");
					return;
				}
				// A type 1 session has its typing time cleared before any status branch runs, so
				// the reset also happens when status is 3 or 4.
				if (session.type == 1)
				{
					SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
					{
						{
							"typingtime",
							0
						}
					}, "session" + visitorid);
				}
				// For status 3, the close script is sent without a status argument, and the
				// history frame is not updated.
				if (session.status == 3)
				{
					this.Chromium.Browser.GetFrame("chat").ExecuteJavascript("clt.cbids.CBCloseChat(" + ToScriptString(session.visitorid) + ")");
					new Action(delegate()
					{
						this.ChildFormIframeControl1.ActiveBrowser.showLogMsg(string.Concat(new object[]
						{
							Resources.Session,
							":",
							session,
							Resources.Close
						}));
					}).BeginInvoke(null, null);
					return;
				}
				// For status 4, only the counts are refreshed. No close script is sent.
				if (session.status == 4)
				{
					this.RefreshSession(session);
					return;
				}
				if (session.type == 1)
				{
					new Action(delegate()
					{
						this.ChildFormIframeControl1.ActiveBrowser.showLogMsg(string.Concat(new object[]
						{
							Resources.Session,
							":",
							session,
							Resources.Close
						}));
					}).BeginInvoke(null, null);
				}
				this.Chromium.Browser.GetFrame("chat").ExecuteJavascript(string.Concat(new object[]
				{
					"clt.cbids.CBCloseChat(",
					ToScriptString(session.visitorid),
					",",
					session.status,
					")"
				}));
				// The session is read from the cache again so the history frame gets the stored
				// state, not the copy taken at entry.
				if (HasKFServiceRight(visitorid, AppGlobal.CurrentSelected.id) == 0)
				{
					session = SessionCacheManager.GetCacheModel<SessionItem>("session" + visitorid, "");
					this.Chromium.Browser.GetFrame("history").ExecuteJavascript("clt.cbids.CBUpdateAfterClose(" + JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ")");
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog("关闭(釋囖す謥)会话窗口出错：" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void RefuseChat(string visitorid)
		{
			try
			{
				SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session" + visitorid, "");
				if (session == null)
				{
					this.Chromium.Browser.GetFrame("chat").ExecuteJavascript("clt.cbids.CBChatExit(" + ToScriptString(visitorid) + ")");
					return;
				}
				// Refusing only applies to sessions with status 2. Other statuses are left as they
				// are.
				if (session.status == 2)
				{
					new Action(delegate()
					{
						SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
						{
							{
								"status",
								"5"
							},
							{
								"typingtime",
								"0"
							},
							{
								"kfiswork",
								"0"
							}
						}, "session" + visitorid);
						this.ChildFormIframeControl1.ActiveBrowser.showLogMsg(string.Concat(new object[]
						{
							Resources.Session,
							":",
							session,
							Resources.RefuseIt
						}));
					}).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog("Refuse拒绝出现异常：" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void InviteChat(string visitorid)
		{
			try
			{
				SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session" + visitorid, "");
				if (session == null)
				{
					this.Chromium.Browser.GetFrame("chat").ExecuteJavascript("clt.cbids.CBChatExit(" + ToScriptString(visitorid) + ")");
					return;
				}
				new Action(delegate()
				{
					this.ChildFormIframeControl1.ActiveBrowser.showLogMsg(string.Concat(new object[]
					{
						Resources.Session,
						":",
						session,
						Resources.Invite
					}));
				}).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog("InviteChat拒绝出现异常：" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void DirectChat(string visitorid)
		{
			try
			{
				SessionItem session = SessionCacheManager.GetCacheModel<SessionItem>("session" + visitorid, "");
				if (session == null)
				{
					this.Chromium.Browser.GetFrame("chat").ExecuteJavascript("clt.cbids.CBChatExit(" + ToScriptString(visitorid) + ")");
					return;
				}
				new Action(delegate()
				{
					this.ChildFormIframeControl1.ActiveBrowser.showLogMsg(string.Concat(new object[]
					{
						Resources.Session,
						":",
						session,
						Resources.Direct,
						" ",
						visitorid
					}));
					// kfiswork is 0 when the first entry of opUid comes back empty, otherwise 1.
					int kfiswork = this.util.NullValue(this.GetFirstIndex(session.opUid)) ? 0 : 1;
					// A new visitor id is written into the entry, and the old id is kept as
					// fromvisitorid. The cache key still uses the old id.
					SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
					{
						{
							"fromvisitorid",
							visitorid
						},
						{
							"visitorid",
							this.util.Guid()
						},
						{
							"kfiswork",
							kfiswork.ToString()
						},
						{
							"typingtime",
							"0"
						},
						{
							"opUid",
							session.opUid
						}
					}, "session" + visitorid);
					this.ChildFormIframeControl1.ActiveBrowser.ExecuteFunction("clt.cbids.CBDirectChat", new object[]
					{
						JsonConvert.SerializeObject(session),
						this.ChildFormIframeControl1.ActiveBrowser.uid
					});
				}).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog("接入(釓萛)会话出错：" + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RefreshSession(SessionItem session)
		{
			// The count refresh runs off the calling thread.
			new Action(delegate()
			{
				this.ChildFormIframeControl1.ActiveBrowser.RefCount(session, true);
			}).BeginInvoke(null, null);
		}

		/// <summary>
		/// Encodes the value as a JSON string literal, quoted and escaped, so it can be spliced
		/// into a script call. For example, a"b becomes "a\"b", and null becomes "".
		/// </summary>
		private static string ToScriptString(string value)
		{
			return JsonConvert.SerializeObject(value ?? string.Empty);
		}
	}
}
