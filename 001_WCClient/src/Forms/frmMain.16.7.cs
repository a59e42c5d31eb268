/*
 * Adds nested helper classes to the main form that send chat-session requests to the server and
 * push cached session data into the embedded browser. RequestState.SyncSessionToBrowser does
 * nothing if success is already set. Otherwise it reloads the session from SessionCacheManager
 * under a key built around the visitor id, then runs a script in a named Chromium frame with that
 * session as JSON. ServerRequestTask and TargetRequestTask each fill a parameter dictionary from
 * their own fields and call RequestCommon.HttpGetData with a URL built from Config.ServerURL, the
 * account id and the current tick count. Each then posts a cached callback to a form or control
 * through BeginInvoke, but only if its handle exists and it is not disposed. Every fixed text
 * value comes from CacheKeyBuilder by integer index.
 */
using WCClient.Code.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.SubControl;
using WCClient.Code.Business;
using System.Timers;
using MSScriptControl;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using System.Runtime.CompilerServices;
using System.Web;
using Newtonsoft.Json.Linq;
using Chromium.Event;
using System.Drawing.Drawing2D;
using ThoughtWorks.QRCode.Codec;
using Microsoft.DirectX.DirectSound;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		/// <summary>
		/// Holds only static one-line wrappers that cast their object arguments to concrete types
		/// and forward to framework or project calls. It keeps no state, and its members match the
		/// wrappers inside the sibling classes.
		/// </summary>
		private sealed class AcceptChatScope
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeDependencies()
			{
				global::RuntimeBootstrap.RuntimeBootstrap.qJI1bpdzbPDC3();
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ReturnTrue()
			{
				return true;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ReturnFalse()
			{
				return false;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetStringResource(int a)
			{
				// Returns a text value looked up by integer index. The result is typed object, so
				// callers cast it to string before use.
				return global::Helpers.CacheKeyBuilder.DSxib30Tiuu(a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static long GetSessionId(object a)
			{
				// Throws InvalidCastException for anything other than a SessionItem, and
				// NullReferenceException for null.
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
			internal static object ConcatObjects(object a)
			{
				// string.Concat over an object array turns each element into text with ToString
				// and treats null elements as empty. That is why a long value such as a tick count
				// can go in without converting it first.
				return string.Concat((object[])a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareStrings(object a, object b)
			{
				// Returns zero only when both strings are equal under culture-sensitive
				// comparison; null sorts before any non-null string.
				return string.Compare((string)a, (string)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object DeserializeJson(object a)
			{
				// With no type argument, DeserializeObject returns a JToken subtype, such as a
				// JObject for a JSON object or a JArray for an array. Callers therefore use "as
				// JObject" to handle other shapes.
				return JsonConvert.DeserializeObject((string)a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetJsonValue(object a, object b)
			{
				// The JObject indexer returns null for a missing property instead of throwing.
				return ((JObject)a)[(string)b];
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool CheckBool(object a)
			{
				return CheckData.Check_Bool(a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object CheckString(object a)
			{
				return CheckData.Check_String(a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlHandleCreated(object a)
			{
				return ((Control)a).IsHandleCreated;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlDisposed(object a)
			{
				return ((Control)a).IsDisposed;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object InvokeOnControl(object a, object b)
			{
				// BeginInvoke queues the delegate on the control's UI thread and returns at once.
				// It throws if the handle has not been created, which is why callers check
				// IsHandleCreated and IsDisposed first.
				return ((Control)a).BeginInvoke((Delegate)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatStrings(object a, object b)
			{
				return string.Concat((string)a, (string)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void LogMessage(object a)
			{
				LogHelper.Log((string)a);
			}
		}

		private sealed partial class RequestState
		{
			/// <summary>
			/// Runs the RuntimeBootstrap call first, then a second setup call that receives the new
			/// instance.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public RequestState()
			{
				InitializeDependencies();
				JwyNmZfZNfm2hnbu0YU2(this);
			}
			/// <summary>
			/// Returns at once when success is true; otherwise it overwrites ccd.session from the
			/// cache and hands it to the page.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void SyncSessionToBrowser()
			{
				if (success)
				{
					return;
				}
				// The cache key is one text value, ccd.visitorid and another text value joined
				// together. string.Concat treats a null visitorid as empty, leaving nothing
				// between the two parts. The result replaces ccd.session, so the script below
				// always sees the cache contents at call time.
				ccd.session = SessionCacheManager.GetCacheModel<SessionItem>((string)ConcatThreeStrings(GetResourceText(8320), ccd.visitorid, GetResourceText(584)), "");
				// Walks the form's Chromium core to its CfxBrowser and picks a frame by name. It
				// then executes a script made of a text prefix, the session serialized with
				// Formatting.None and a text suffix. Formatting.None keeps the JSON compact with
				// no line breaks.
				ExecuteScript(GetFrameByName(GetBrowser(GetChromium(ccd.ccb)), GetResourceText(18698)), ConcatThreeStrings(GetResourceText(376274), SerializeToJson(ccd.session, Formatting.None), GetResourceText(702)));
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeDependencies()
			{
				global::RuntimeBootstrap.RuntimeBootstrap.qJI1bpdzbPDC3();
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ReturnTrue()
			{
				return true;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ReturnFalse()
			{
				return false;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetResourceText(int a)
			{
				return global::Helpers.CacheKeyBuilder.DSxib30Tiuu(a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatThreeStrings(object a, object b, object c)
			{
				return string.Concat((string)a, (string)b, (string)c);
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
			internal static object GetFrameByName(object a, object b)
			{
				return ((CfxBrowser)a).GetFrame((string)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object SerializeToJson(object a, Formatting b)
			{
				return JsonConvert.SerializeObject(a, b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ExecuteScript(object a, object b)
			{
				((CfxFrame)a).ExecuteJavaScript((string)b);
			}
		}

		private sealed partial class ServerRequestTask
		{
			/// <summary>
			/// Runs the RuntimeBootstrap call through InitializeState, then a second setup call on
			/// the new instance.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public ServerRequestTask()
			{
				InitializeState();
				x1IyGUfZBJI6RCk6iksQ(this);
			}
			/// <summary>
			/// Sends the session id, visitor id, target operator id and remark to the server, then
			/// notifies ccf. Any exception is caught and logged with its full text, so a failed
			/// request never reaches the caller.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void BuildAndSendRequest()
			{
				try
				{
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					// The session field is cast to SessionItem here; a null or wrong-typed session
					// throws and ends up in the catch block.
					dictionary.Add((string)GetRequestText(8346), GetSessionItemId(session).ToString());
					dictionary.Add((string)GetRequestText(8280), visitorid);
					dictionary.Add((string)GetRequestText(376504), targetoperatorid.ToString());
					dictionary.Add((string)GetRequestText(55770), remark);
					// The URL ends with DateTime.Now.Ticks, so it changes from call to call. One
					// tick is 100 ns, so two calls made 1 ms apart end in numbers 10,000 apart.
					string text = (string)ConcatParts(new object[]
					{
						Config.ServerURL,
						GetRequestText(87396),
						(object)Config.AccountID,
						GetRequestText(10480),
						(object)GetCurrentTime().Ticks
					});
					// HttpGetData takes the URL, a fixed text value and the parameter dictionary,
					// and returns the reply as text.
					string arg = RequestCommon.HttpGetData(text, (string)GetRequestText(376540), dictionary);
					JObject val = null;
					// The reply is parsed only when it differs from one fixed text value. A reply
					// that is JSON but not an object leaves val null after the "as JObject" cast.
					if (CompareValues(GetRequestText(26566), arg) != 0)
					{
						val = ParseJsonObject(arg) as JObject;
						bool requestFailed = !IsTrueValue(GetJsonProperty(val, GetRequestText(26592)));
					}
					// The callback is created on first use and cached in
					// ContactOrderingHelper.bya, so later calls reuse the same Action instance.
					if (IsFormHandleCreated(ccf) && !IsFormDisposed(ccf))
					{
						InvokeOnForm(ccf, ContactOrderingHelper.bya ?? (ContactOrderingHelper.bya = new Action(ContactOrderingHelper.bxs.byk)));
					}
				}
				catch (Exception ex)
				{
					// The log entry is a fixed text prefix followed by ex.ToString(), which
					// includes the stack trace.
					WriteLog(ConcatMessage(GetRequestText(376568), ex.ToString()));
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeState()
			{
				global::RuntimeBootstrap.RuntimeBootstrap.qJI1bpdzbPDC3();
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ReturnTrue()
			{
				return true;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ReturnFalse()
			{
				return false;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetRequestText(int a)
			{
				return global::Helpers.CacheKeyBuilder.DSxib30Tiuu(a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static long GetSessionItemId(object a)
			{
				return ((SessionItem)a).sessionid;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static DateTime GetCurrentTime()
			{
				return DateTime.Now;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatParts(object a)
			{
				return string.Concat((object[])a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareValues(object a, object b)
			{
				return string.Compare((string)a, (string)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ParseJsonObject(object a)
			{
				return JsonConvert.DeserializeObject((string)a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetJsonProperty(object a, object b)
			{
				return ((JObject)a)[(string)b];
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsTrueValue(object a)
			{
				return CheckData.Check_Bool(a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsFormHandleCreated(object a)
			{
				return ((Control)a).IsHandleCreated;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsFormDisposed(object a)
			{
				return ((Control)a).IsDisposed;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object InvokeOnForm(object a, object b)
			{
				return ((Control)a).BeginInvoke((Delegate)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatMessage(object a, object b)
			{
				return string.Concat((string)a, (string)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void WriteLog(object a)
			{
				LogHelper.Log((string)a);
			}
		}

		private sealed partial class TargetRequestTask
		{
			/// <summary>
			/// Runs the RuntimeBootstrap call through InitializeTargetState, then a second setup
			/// call on the new instance.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public TargetRequestTask()
			{
				InitializeTargetState();
				DKW5RBfcrnd6BwnohC6Y(this);
			}
			/// <summary>
			/// Follows the same steps as ServerRequestTask.BuildAndSendRequest, with a different
			/// parameter set and request text. It sends no session id but adds the target URL and
			/// target account id, and it notifies cch instead of ccf.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void BuildAndSendTargetRequest()
			{
				try
				{
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					dictionary.Add((string)GetTextResource(8280), visitorid);
					dictionary.Add((string)GetTextResource(376504), targetoperatorid.ToString());
					dictionary.Add((string)GetTextResource(55770), remark);
					// Dictionary.Add throws ArgumentException on a repeated key, and the catch
					// block below would log it.
					dictionary.Add((string)GetTextResource(164834), targeturl);
					dictionary.Add((string)GetTextResource(376614), targetaccountid.ToString());
					string text = (string)ConcatValues(new object[]
					{
						Config.ServerURL,
						GetTextResource(87396),
						(object)Config.AccountID,
						GetTextResource(10480),
						(object)GetCurrentTime().Ticks
					});
					// Uses the same URL shape as ServerRequestTask but passes a different fixed
					// text value to HttpGetData.
					string arg = RequestCommon.HttpGetData(text, (string)GetTextResource(376648), dictionary);
					JObject val = null;
					// Same check as in ServerRequestTask: parsing is skipped when the reply equals
					// the fixed text value at index 26566.
					if (CompareTexts(GetTextResource(26566), arg) != 0)
					{
						val = ParseJsonResponse(arg) as JObject;
						bool requestFailed = !CheckBoolValue(GetJsonField(val, GetTextResource(26592)));
					}
					// Queues the callback only when cch has a live handle; the delegate is built
					// once and cached in ContactOrderingHelper.byb.
					if (IsControlReady(cch) && !IsControlGone(cch))
					{
						InvokeOnControl(cch, ContactOrderingHelper.byb ?? (ContactOrderingHelper.byb = new Action(ContactOrderingHelper.bxs.byl)));
					}
				}
				catch (Exception ex)
				{
					// Logs with a prefix different from ServerRequestTask's, so the two request
					// paths can be told apart in the log.
					LogError(ConcatStrings(GetTextResource(376674), ex.ToString()));
				}
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeTargetState()
			{
				global::RuntimeBootstrap.RuntimeBootstrap.qJI1bpdzbPDC3();
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ReturnTrue()
			{
				return true;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ReturnFalse()
			{
				return false;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetTextResource(int a)
			{
				return global::Helpers.CacheKeyBuilder.DSxib30Tiuu(a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static DateTime GetCurrentTime()
			{
				return DateTime.Now;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatValues(object a)
			{
				return string.Concat((object[])a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareTexts(object a, object b)
			{
				return string.Compare((string)a, (string)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ParseJsonResponse(object a)
			{
				return JsonConvert.DeserializeObject((string)a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetJsonField(object a, object b)
			{
				return ((JObject)a)[(string)b];
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool CheckBoolValue(object a)
			{
				return CheckData.Check_Bool(a);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlReady(object a)
			{
				return ((Control)a).IsHandleCreated;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlGone(object a)
			{
				return ((Control)a).IsDisposed;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object InvokeOnControl(object a, object b)
			{
				return ((Control)a).BeginInvoke((Delegate)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatStrings(object a, object b)
			{
				return string.Concat((string)a, (string)b);
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void LogError(object a)
			{
				LogHelper.Log((string)a);
			}
		}

		private sealed partial class AcceptTransferScope
		{
			/// <summary>
			/// Runs two setup calls in order, the second taking the new instance.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public AcceptTransferScope()
			{
				BdpHvbfcd9t7cTtuqSp3();
				UiY9ROfcFNdCiesTorAc(this);
			}
		}
	}
}
