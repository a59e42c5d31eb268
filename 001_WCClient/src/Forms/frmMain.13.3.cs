/*
 * Fetches contacts and recent chats from the server and hands the results back to the UI thread.
 * GetContact sends its request on a new thread and checks the JSON reply for a success flag.
 * GetRecentChat sends its request on the calling thread, then either stores a returned time in the
 * session cache or shows the server's error. After that, on the UI thread, it re-reads the cached
 * session and passes it to the embedded browser as JSON.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		/// <summary>
		/// 刷新通讯录
		/// </summary>
		public void GetContact(string sessionids)
		{
			System.Threading.Thread thread = new System.Threading.Thread(delegate
			{
				Dictionary<string, string> paramlist = new Dictionary<string, string>();
				paramlist.Add("sessionids", sessionids);
				// Appending the current ticks makes each request URL different.
				string url = Config.ServerURL + "api/getContacts?t=" + Config.AccountID + "" + DateTime.Now.Ticks;
				string result = RequestCommon.HttpGetData(url, "fetchcontacts", paramlist);
				bool success = false;
				JObject webRequest = null;
				// An empty reply skips parsing, so success stays false.
				if (string.Compare("", result) != 0)
				{
					try
					{
						webRequest = JsonConvert.DeserializeObject(result) as JObject;
						if (webRequest != null && CheckData.Check_Bool(webRequest["success"]))
						{
							success = true;
						}
					}
					catch (Exception)
					{
						success = false;
					}
				}
				Action checkContact = delegate
				{
					if (!success)
					{
					}
				};
				// BeginInvoke needs a live window handle, so the result is dropped if the form is
				// not shown yet or is already disposed.
				if (this.IsHandleCreated && !this.IsDisposed)
				{
					this.BeginInvoke(checkContact);
				}
			});
			thread.Start();
		}

		/// <summary>
		/// 刷新最近聊天
		/// </summary>
		private void GetRecentChat(string visitorid, SessionItem session)
		{
			Dictionary<string, string> paramList = new Dictionary<string, string>();
			paramList.Add("sessionid", session.sessionid.ToString());
			paramList.Add("", session.visitorid.ToString());
			string url = Config.ServerURL + "api/getRecentChats?t=" + Config.AccountID + "" + DateTime.Now.Ticks;
			string webRequest = RequestCommon.HttpGetData(url, "getRecentChats", paramList);
			bool success = false;
			JObject webobj = null;
			string msg = string.Empty;
			if (string.Compare("", webRequest) != 0)
			{
				// There is no try block here, so a reply that is not JSON throws to the caller.
				webobj = JsonConvert.DeserializeObject(webRequest) as JObject;
				if (CheckData.Check_Bool(webobj["success"]))
				{
					success = true;
					if (webobj[""] != null)
					{
						SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
						{
							{
								"recenttime",
								CheckData.Check_Int(webobj[""])
							}
						}, string.Concat("", visitorid, "_"));
					}
				}
				else
				{
					msg = CheckData.Check_String(webobj["msg"]);
					// The error is shown only when the server sent a non-empty message.
					if (string.Compare("", msg) != 0)
					{
						this.ShowSessionError(session.sessionid, msg);
					}
				}
			}
			if (this.IsHandleCreated && !this.IsDisposed)
			{
				this.BeginInvoke(new Action(delegate ()
				{
					// Re-reading from the cache gives the browser the session with any recenttime
					// update.
					session = SessionCacheManager.GetCacheModel<SessionItem>(string.Concat("", visitorid, "_"), "");
					this.Chromium.Browser.GetFrame("").ExecuteJavaScript("" + JsonConvert.SerializeObject(session, Formatting.None) + "");
					// This second script runs only for the visitor currently selected.
					if (string.Compare(session.visitorid, CheckData.Check_String(AppGlobal.CurrentSelected)) == 0)
					{
						this.Chromium.Browser.GetFrame("").ExecuteJavaScript("" + JsonConvert.SerializeObject(session, Formatting.None) + "");
					}
					if (!success)
					{
						this.ExecuteJavascript("" + ClientTip.GetText() + "");
					}
				}));
			}
		}

		/// <summary>
		/// 结束最近聊天
		/// </summary>
		private void RecentChatEnd(SessionItem session)
		{
			SynchCommonData.SetRecentChatEnd(session.visitorid);
		}
	}
}
