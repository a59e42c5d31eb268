/*
 * Asks a server for a visitor's block status and mirrors the reply into the session cache, then
 * returns to the form's UI thread to run follow-up script. CheckBlockStatus and SyncSessionState
 * each build a URL from the configured server address, account id and current tick count, send it
 * with RequestCommon.HttpGetData, and count the call as successful when the reply differs from a
 * fixed string and CheckData.Check_Bool is false for one reply field. On success, CheckBlockStatus
 * copies the returned block value and expiry into the cached SessionItem, while SyncSessionState
 * writes zero and DateTime.MinValue to the same two fields. Each then queues its result object
 * with BeginInvoke, but only while the owner form has a handle and is not disposed.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public partial class frmMain : Net.HtmlUI.Formium
	{
		private sealed partial class BlockCheckContext
		{
			/// <summary>
			/// Reads the session and Runner fields of this context and hands its outcome to a
			/// ScriptCallback that runs later on the UI thread.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void CheckBlockStatus()
			{
				// The callback keeps this context as Parent so RunPendingScript can reach
				// Runner.Owner after this method has returned.
				ScriptCallback callback = new ScriptCallback();
				callback.Parent = this;
				// Pairs passed to HttpGetData with the URL: the session id as decimal text, the
				// visitor id, the visitor name and one fixed pair.
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add((string)LookupString(7618), GetSessionId(session).ToString());
				dictionary.Add((string)LookupString(7552), (string)GetVisitorId(session));
				dictionary.Add((string)LookupString(147464), (string)GetVisitorName(session));
				dictionary.Add((string)LookupString(110840), (string)LookupString(2790));
				// string.Concat writes the current DateTime.Now tick count into the URL as decimal
				// digits, so successive calls produce different URLs.
				string url = (string)ConcatParts(new object[]
				{
					Config.ServerURL,
					LookupString(90868),
					Config.AccountID,
					LookupString(9726),
					GetNow().Ticks
				});
				string text = RequestCommon.HttpGetData(url, (string)LookupString(411980), dictionary);
				// Starts false, so a reply equal to the fixed string, or one whose flag field is
				// true, leaves the callback to run its script.
				callback.success = false;
				JObject jObject = null;
				// string.Compare returns 0 only when the two strings are equal, and in that case
				// the reply is not parsed.
				if (CompareStrings(LookupString(25788), text) != 0)
				{
					jObject = ParseJson(text) as JObject;
					if (!CheckBool(GetJsonValue(jObject, LookupString(25814))))
					{
						// Success is set before the payload field is checked, so a reply without
						// that field still counts as success and suppresses the script.
						callback.success = true;
						if (GetJsonValue(jObject, LookupString(25868)) != null)
						{
							// The payload token is turned back into JSON text and then
							// deserialized as a BlockStatusMsg.
							BlockStatusMsg blockStatusMsg = JsonConvert.DeserializeObject<BlockStatusMsg>(GetJsonValue(jObject, LookupString(25868)).ToString());
							if (blockStatusMsg != null)
							{
								// Only the two listed fields change. The cache key is a fixed
								// prefix, Runner.visitorid and a fixed suffix, not the session's
								// own visitor id.
								SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
								{
									{
										(string)LookupString(23230),
										GetBlock(blockStatusMsg)
									},
									{
										(string)LookupString(23244),
										GetExpireTime(blockStatusMsg)
									}
								}, (string)JoinThree(LookupString(7592), Runner.visitorid, LookupString(382)));
							}
						}
					}
				}
				// BeginInvoke needs a created window handle, and a disposed form must not receive
				// the call, so either state skips the UI step.
				bool closed = !IsFormReady(Runner.Owner) || IsFormDisposed(Runner.Owner);
				if (!closed)
				{
					// BeginInvoke does not wait for the delegate to run. The returned IAsyncResult
					// is discarded.
					InvokeAsync(Runner.Owner, new Action(callback.RunPendingScript));
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object LookupString(int a)
			{
				// Each caller casts the result to string, so the looked-up value must be a string
				// or null.
				return StringTable.ResourceLookup.GetString(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static long GetSessionId(object a)
			{
				// Throws InvalidCastException if the argument is not a SessionItem. The same holds
				// for the other accessors below.
				return ((SessionItem)a).sessionid;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetVisitorId(object a)
			{
				return ((SessionItem)a).visitorid;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetVisitorName(object a)
			{
				return ((SessionItem)a).visitorname;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static DateTime GetNow()
			{
				return DateTime.Now;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatParts(object a)
			{
				// string.Concat(object[]) calls ToString on each element and treats null elements
				// as empty.
				return string.Concat((object[])a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareStrings(object a, object b)
			{
				// This is a culture-sensitive comparison, and a null string sorts before any other
				// string.
				return string.Compare((string)a, (string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ParseJson(object a)
			{
				// Without a target type, a JSON object comes back as a JObject, which is why the
				// caller uses "as JObject".
				return JsonConvert.DeserializeObject((string)a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetJsonValue(object a, object b)
			{
				// The JObject indexer returns null when the property is absent, which is what the
				// payload check in CheckBlockStatus relies on.
				return ((JObject)a)[(string)b];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool CheckBool(object a)
			{
				return CheckData.Check_Bool(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int GetBlock(object a)
			{
				return ((BlockStatusMsg)a).block;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static DateTime GetExpireTime(object a)
			{
				return ((BlockStatusMsg)a).expiretime;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object JoinThree(object a, object b, object c)
			{
				// Null arguments become empty text, so a null visitor id yields the prefix joined
				// directly to the suffix.
				return string.Concat((string)a, (string)b, (string)c);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsFormReady(object a)
			{
				return ((Control)a).IsHandleCreated;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsFormDisposed(object a)
			{
				return ((Control)a).IsDisposed;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object InvokeAsync(object a, object b)
			{
				return ((Control)a).BeginInvoke((Delegate)b);
			}
		}

		/// <summary>
		/// Holds the visitor id and the owning form as public fields.
		/// </summary>
		private sealed class ScriptRunner
		{
			public string visitorid;

			public frmMain Owner;
		}

		/// <summary>
		/// Carries the success flag of CheckBlockStatus to the UI thread, where RunPendingScript
		/// reads it.
		/// </summary>
		private sealed class ScriptCallback
		{
			public bool success;

			public frmMain.BlockCheckContext Parent;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void RunPendingScript()
			{
				// The script runs only when the check did not succeed.
				if (!this.success)
				{
					// The script is a fixed prefix, a localized text and a fixed suffix, executed
					// in the main browser of the owning form.
					RunScript(this.Parent.Runner.Owner, JoinThree(LookupString(20198), GetSessionToken(), LookupString(7358)));
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object LookupString(int a)
			{
				return StringTable.ResourceLookup.GetString(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetSessionToken()
			{
				return Localization.StringResources.LocalizedText53();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object JoinThree(object a, object b, object c)
			{
				return string.Concat((string)a, (string)b, (string)c);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool RunScript(object a, object b)
			{
				// Returns the bool from Formium.ExecuteJavascript, which RunPendingScript ignores.
				return ((Formium)a).ExecuteJavascript((string)b);
			}
		}

		private sealed class FrameScriptContext
		{
			public string visitorid;

			public frmMain Owner;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void SendVisitorScript()
			{
				// Walks from the form's Chromium control to its browser, picks a frame by a fixed
				// name, and runs in it a script of a fixed prefix, this.visitorid and a fixed
				// suffix.
				ExecuteFrameScript(FindFrame(GetBrowser(GetChromium(this.Owner)), LookupString(18300)), JoinThree(LookupString(412014), this.visitorid, LookupString(7358)));
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetChromium(object a)
			{
				return ((Formium)a).Chromium;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetBrowser(object a)
			{
				return ((BrowserCore)a).Browser;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object LookupString(int a)
			{
				return StringTable.ResourceLookup.GetString(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object FindFrame(object a, object b)
			{
				return ((CfxBrowser)a).GetFrame((string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object JoinThree(object a, object b, object c)
			{
				return string.Concat((string)a, (string)b, (string)c);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ExecuteFrameScript(object a, object b)
			{
				((CfxFrame)a).ExecuteJavaScript((string)b);
			}
		}

		/// <summary>
		/// Runs the sync request for one session and passes its outcome to a SyncResult for the UI
		/// thread.
		/// </summary>
		private sealed class SessionSyncWorker
		{
			public SessionItem session;

			public frmMain.VisitorSyncContext Parent;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void SyncSessionState()
			{
				SyncResult result = new SyncResult();
				result.Parent = this;
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				// Unlike CheckBlockStatus, only the session id and visitor id are sent, with no
				// visitor name.
				dictionary.Add((string)LookupString(7618), GetSessionId(this.session).ToString());
				dictionary.Add((string)LookupString(7552), (string)GetVisitorId(this.session));
				string url = (string)ConcatParts(new object[]
				{
					Config.ServerURL,
					LookupString(90868),
					Config.AccountID,
					LookupString(9726),
					GetNow().Ticks
				});
				// Same URL shape as CheckBlockStatus, but with a different second argument to
				// HttpGetData.
				string text = RequestCommon.HttpGetData(url, (string)LookupString(412066), dictionary);
				result.success = false;
				JObject jObject = null;
				if (CompareStrings(LookupString(25788), text) != 0)
				{
					jObject = ParseJson(text) as JObject;
					if (!CheckBool(GetJsonValue(jObject, LookupString(25814))))
					{
						result.success = true;
						// On success the block value is reset to 0 and the expiry to
						// DateTime.MinValue, regardless of the reply's content.
						SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>
						{
							{
								(string)LookupString(23230),
								0
							},
							{
								(string)LookupString(23244),
								DateTime.MinValue
							}
						}, (string)JoinThree(LookupString(7592), this.Parent.visitorid, LookupString(382)));
					}
				}
				// This is the same handle and disposal guard as in CheckBlockStatus, applied to
				// Parent.Owner.
				bool closed = !IsFormReady(this.Parent.Owner) || IsFormDisposed(this.Parent.Owner);
				if (!closed)
				{
					InvokeAsync(this.Parent.Owner, new Action(result.FinishOnUiThread));
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object LookupString(int a)
			{
				return StringTable.ResourceLookup.GetString(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static long GetSessionId(object a)
			{
				return ((SessionItem)a).sessionid;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetVisitorId(object a)
			{
				return ((SessionItem)a).visitorid;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static DateTime GetNow()
			{
				return DateTime.Now;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatParts(object a)
			{
				return string.Concat((object[])a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareStrings(object a, object b)
			{
				return string.Compare((string)a, (string)b);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ParseJson(object a)
			{
				return JsonConvert.DeserializeObject((string)a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetJsonValue(object a, object b)
			{
				return ((JObject)a)[(string)b];
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool CheckBool(object a)
			{
				return CheckData.Check_Bool(a);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object JoinThree(object a, object b, object c)
			{
				return string.Concat((string)a, (string)b, (string)c);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsFormReady(object a)
			{
				return ((Control)a).IsHandleCreated;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsFormDisposed(object a)
			{
				return ((Control)a).IsDisposed;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object InvokeAsync(object a, object b)
			{
				return ((Control)a).BeginInvoke((Delegate)b);
			}
		}

		/// <summary>
		/// visitorid supplies the cache key for SyncSessionState, and Owner is the form that
		/// receives the UI-thread call.
		/// </summary>
		private sealed class VisitorSyncContext
		{
			public string visitorid;

			public frmMain Owner;
		}

		private sealed partial class SyncResult
		{
			/// <summary>
			/// Set by SyncSessionState before the result is queued, and read once it runs on the UI
			/// thread.
			/// </summary>
			public bool success;

			public frmMain.SessionSyncWorker Parent;
		}
	}
}
