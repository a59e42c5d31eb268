/*
 * Sends an operator chat message and refreshes chat session state. Both requests follow one
 * pattern: build a form dictionary, call RequestCommon.HttpGetData on a URL ending in the current
 * tick count, and read the JSON reply. SyncMessages caches the message with state 1 first. It then
 * queues CacheUpdater.UpdateCache, which rewrites that cached state to 3 or 2. FetchSession makes
 * the same round trip for a session alone and queues RequestState.SyncSessionToBrowser. Exceptions
 * in either request method are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		private sealed partial class MaterialScope
		{
			internal void SyncMessages()
			{
				try
				{
					// The message is cached before the request is sent, so it sits with state 1
					// during the call. If anything below throws, UpdateCache is never queued and
					// that state stays.
					CacheUpdater updater = new CacheUpdater();
					updater.msg = new MessageItem();
					updater.msg.content = content;
					updater.msg.sessionid = session.sessionid;
					updater.msg.msgtype = 2;
					updater.msg.sender = Config.OperatorID.ToString();
					updater.msg.sendername = Config.OperatorName;
					updater.msg.contenttype = contenttype;
					updater.msg.state = 1;
					// Ticks are read from MessageCacheManager.GetMaxTicks for a key built from the
					// session id, not from the clock.
					updater.msg.ticks = MessageCacheManager.GetMaxTicks<MessageItem>(string.Concat(GetResourceString(23898), session.sessionid));
					MessageCacheManager.AddCacheModel<MessageItem>(updater.msg);

					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					dictionary.Add(GetResourceString(24762), updater.msg.clientmsgid);
					// Only content and appdata are URL-encoded; the other values are sent in their
					// ToString form.
					dictionary.Add(GetResourceString(8024), System.Web.HttpUtility.UrlEncode(updater.msg.content));
					dictionary.Add(GetResourceString(24806), updater.msg.contenttype.ToString());
					dictionary.Add(GetResourceString(244990), System.Web.HttpUtility.UrlEncode(appdata));
					dictionary.Add(GetResourceString(8346), updater.msg.sessionid.ToString());
					dictionary.Add(GetResourceString(8280), session.visitorid.ToString());
					dictionary.Add(GetResourceString(14328), session.accessway.ToString());

					// Appending DateTime.Now.Ticks makes each request URL different.
					string url = string.Concat(new object[]
					{
						Config.ServerURL,
						GetResourceString(87396),
						Config.AccountID,
						GetResourceString(10480),
						DateTime.Now.Ticks
					});
					string json = RequestCommon.HttpGetData(url, GetResourceString(376394), dictionary);
					// success stays false when the reply equals the fixed string checked below or
					// when its flag field is true. It turns true only when the reply parses and
					// that flag is false.
					updater.success = false;
					string text = string.Empty;
					if (string.Compare(GetResourceString(26566), json) != 0)
					{
						// If the reply is not a JSON object, jobject is null and the indexer below
						// throws into the catch.
						JObject jobject = JsonConvert.DeserializeObject(json) as JObject;
						if (CheckData.Check_Bool(jobject[GetResourceString(26592)]))
						{
							text = CheckData.Check_String(jobject[GetResourceString(26610)]);
							// Only these two returned values update the session cache and queue
							// LoadSessionAndNotify.
							if (string.Compare(GetResourceString(376208), text) == 0 || string.Compare(GetResourceString(376244), text) == 0)
							{
								cbx.UpdateSessionCache(session.sessionid, text);
								cbx.BeginInvoke(new Action(LoadSessionAndNotify));
							}
						}
						else
						{
							updater.success = true;
						}
					}
					// UpdateCache is queued only while cbx has a handle and is not disposed;
					// otherwise the cached message keeps state 1.
					if (cbx.IsHandleCreated && !cbx.IsDisposed)
					{
						cbx.BeginInvoke(new Action(updater.UpdateCache));
					}
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetResourceString(376428) + ex.ToString());
				}
			}

			internal void LoadSessionAndNotify()
			{
				// Replaces the session field with the cached copy looked up by visitor id, then
				// passes it as one-line JSON into a script run in a named browser frame.
				session = SessionCacheManager.GetCacheModel<SessionItem>(GetResourceString(8320) + session.visitorid + GetResourceString(584), "");
				cbx.Chromium.Browser.GetFrame(GetResourceString(18698)).ExecuteJavaScript(GetResourceString(376274) + JsonConvert.SerializeObject(session, Formatting.None) + GetResourceString(702));
			}

			/// <summary>
			/// Returns the string that Helpers.CacheKeyBuilder.DSxib30Tiuu yields for id; every
			/// key, field name and fixed text in this scope comes through it.
			/// </summary>
			private static string GetResourceString(int id)
			{
				return (string)Helpers.CacheKeyBuilder.DSxib30Tiuu(id);
			}
		}

		private sealed partial class CacheUpdater
		{
			internal void UpdateCache()
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>();
				// Writes 3 when success is set and 2 otherwise into one field of the cached
				// message matched by msgid.
				if (success)
				{
					dictionary.Add(GetLocalizedString(23792), 3);
				}
				else
				{
					dictionary.Add(GetLocalizedString(23792), 2);
				}
				MessageCacheManager.UpdateCacheModel<MessageItem>(dictionary, GetLocalizedString(19796) + msg.msgid + GetLocalizedString(584));
			}

			private static string GetLocalizedString(int id)
			{
				return (string)Helpers.CacheKeyBuilder.DSxib30Tiuu(id);
			}
		}

		private sealed partial class AcceptChatScope
		{
			internal void FetchSession()
			{
				try
				{
					RequestState state = new RequestState();
					// RequestState keeps a reference to this scope for the queued
					// SyncSessionToBrowser call.
					state.ccd = this;
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					dictionary.Add(GetStringResource(8346), session.sessionid.ToString());
					dictionary.Add(GetStringResource(8280), (string)session.visitorid);
					string url = string.Concat(new object[]
					{
						Config.ServerURL,
						GetStringResource(87396),
						Config.AccountID,
						GetStringResource(10480),
						DateTime.Now.Ticks
					});
					string json = RequestCommon.HttpGetData(url, GetStringResource(376480), dictionary);
					state.success = false;
					string text = string.Empty;
					if (string.Compare(GetStringResource(26566), json) != 0)
					{
						JObject jobject = JsonConvert.DeserializeObject(json) as JObject;
						if (CheckData.Check_Bool(jobject[GetStringResource(26592)]))
						{
							text = CheckData.Check_String(jobject[GetStringResource(26610)]);
							// Any returned value except one fixed string is written to the session
							// cache.
							if (string.Compare(GetStringResource(23026), text) != 0)
							{
								ccb.UpdateSessionCache(session.sessionid, text);
							}
						}
						else
						{
							state.success = true;
						}
					}
					// SyncSessionToBrowser is queued whether or not the request succeeded, but
					// only while ccb has a handle and is not disposed.
					if (ccb.IsHandleCreated && !ccb.IsDisposed)
					{
						ccb.BeginInvoke(new Action(state.SyncSessionToBrowser));
					}
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetStringResource(24920) + ex.ToString());
				}
			}
		}
	}
}
