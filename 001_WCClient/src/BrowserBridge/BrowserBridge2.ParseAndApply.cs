using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Forms;

namespace BrowserBridge
{
	internal partial class BrowserBridge2 : JSObject
	{
		private sealed partial class JsCallHelpers
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetConfigValue() => AppContextProvider.RuntimeHelper.vXSGGJoHLZ();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatThree(object a, object b, object c) => string.Concat((string)a, (string)b, (string)c);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ExecuteScript(object a, object b) => ((BrowserCore)a).ExecuteJavascript((string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetUserInfo() => AppContextProvider.RuntimeHelper.ASsGqCsYWT();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetBrowser(object a) => ((BrowserCore)a).Browser;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetFrameByName(object a, object b) => ((CfxBrowser)a).GetFrame((string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ExecuteFrameScript(object a, object b) => ((CfxFrame)a).ExecuteJavaScript((string)b);
		}

		/// <summary>
		/// Holds one token request: the JSON payload to send and the bridge whose host form makes
		/// the request and shows the outcome.
		/// </summary>
		private sealed class ParseCallContext
		{
			public JObject data;

			public BrowserBridge2 Owner;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ParseCallContext()
			{
				InitializeStartup();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void RequestToken()
			{
				try
				{
					string result = Owner.browserHost.WeChat_Token_WbHttpRequest((string)GetStringResource(140220), data, "");
					// When the response equals this resource string, the method ends with no page
					// update and no log entry. A null response is not equal, so it reaches
					// ParseJson, throws, and is logged below.
					if (CompareStrings(GetStringResource(25788), result) != 0)
					{
						PageNotifyState state = new PageNotifyState();
						state.Owner = this;
						// "as" turns valid JSON that is not an object (an array or a bare value)
						// into null. That null is what selects the fallback path below.
						state.Response = ParseJson(result) as JObject;
						// BeginInvoke needs a live window handle. If the form has no handle yet or
						// is disposed, the result is dropped silently. If the form is disposed
						// after this check, BeginInvoke throws and the catch logs it.
						if (IsControlReady(Owner.browserHost) && !IsControlDisposed(Owner.browserHost))
						{
							if (state.Response != null)
							{
								// The page is updated later on the form's UI thread. An exception
								// there is not caught by this try block.
								BeginInvokeOnControl(Owner.browserHost, new Action(state.SendPageMessage));
							}
							else
							{
								BeginInvokeOnControl(Owner.browserHost, new Action(Owner.SyncSessionSix));
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Only failures up to the BeginInvoke call reach this handler: the request,
					// the parse and the marshalling.
					LogError(ConcatTwo(GetStringResource(141256), ex.ToString()));
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeStartup() => Bootstrap.StartupInitializer.Initialize();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetStringResource(int a) => StringTable.ResourceLookup.GDW0hjWIw4Y(a);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareStrings(object a, object b) => string.Compare((string)a, (string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ParseJson(object a) => JsonConvert.DeserializeObject((string)a);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlReady(object a) => ((Control)a).IsHandleCreated;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlDisposed(object a) => ((Control)a).IsDisposed;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object BeginInvokeOnControl(object a, object b) => ((Control)a).BeginInvoke((Delegate)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatTwo(object a, object b) => string.Concat((string)a, (string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void LogError(object a) => LogHelper.Log((string)a);
		}

		/// <summary>
		/// Carries the parsed object response from ParseCallContext to the UI thread.
		/// SendPageMessage runs only when Response is non-null.
		/// </summary>
		private sealed class PageNotifyState
		{
			public JObject Response;

			public ParseCallContext Owner;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public PageNotifyState()
			{
				InitializeStartup();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void SendPageMessage()
			{
				// When this flag is true, only the first script runs and the frame is never
				// touched. Otherwise a page script runs first and then a frame script carries the
				// returned value.
				if (CheckBool(GetJsonValue(Response, GetStringResource(25814))))
				{
					ExecuteScript(GetChromium(Owner.Owner.browserHost), ConcatThree(GetStringResource(40680), GetDefaultConfig(), GetStringResource(7358)));
					return;
				}
				ExecuteScript(GetChromium(Owner.Owner.browserHost), ConcatThree(GetStringResource(135962), GetUserAgent(), GetStringResource(7358)));
				// The value under this key must be present, because ToString on a missing key
				// fails on the UI thread. The escaped text goes between the two resource strings,
				// so it must land inside a double-quoted script literal.
				ExecuteFrameScript(GetFrameByName(GetBrowser(GetChromium(Owner.Owner.browserHost)), GetStringResource(18260)), ConcatThree(GetStringResource(431642), EscapeScriptText(GetJsonValue(Response, GetStringResource(25868)).ToString()), GetStringResource(500)));
			}

			private static string EscapeScriptText(string value)
			{
				string quoted = JsonConvert.ToString(value, '"', StringEscapeHandling.EscapeHtml);
				return quoted.Substring(1, quoted.Length - 2);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeStartup() => Bootstrap.StartupInitializer.Initialize();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetStringResource(int a) => StringTable.ResourceLookup.GDW0hjWIw4Y(a);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool CheckBool(object a) => CheckData.Check_Bool(a);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetChromium(object a) => ((WinFormium)a).Chromium;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetDefaultConfig() => AppContextProvider.RuntimeHelper.vXSGGJoHLZ();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatThree(object a, object b, object c) => string.Concat((string)a, (string)b, (string)c);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ExecuteScript(object a, object b) => ((BrowserCore)a).ExecuteJavascript((string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetUserAgent() => AppContextProvider.RuntimeHelper.WE68tYN8QQ();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetBrowser(object a) => ((BrowserCore)a).Browser;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetFrameByName(object a, object b) => ((CfxBrowser)a).GetFrame((string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ExecuteFrameScript(object a, object b) => ((CfxFrame)a).ExecuteJavaScript((string)b);
		}

		/// <summary>
		/// Follows the same flow as ParseCallContext but posts to another request resource. It also
		/// uses its own log prefix and falls back to SyncSessionSeven.
		/// </summary>
		private sealed class ApplyCallContext
		{
			public JObject data;

			public BrowserBridge2 Owner;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ApplyCallContext()
			{
				InitializeStartup();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void RequestTokenAndReport()
			{
				try
				{
					string result = Owner.browserHost.WeChat_Token_WbHttpRequest((string)GetStringResource(140194), data, "");
					// As in RequestToken, a response equal to this resource string ends the call
					// silently.
					if (CompareStrings(GetStringResource(25788), result) != 0)
					{
						ReportNotifyState state = new ReportNotifyState();
						state.Owner = this;
						// JSON that is not an object gives null here and so selects
						// SyncSessionSeven.
						state.Response = ParseJson(result) as JObject;
						// If the form is closed or has no handle, the outcome is discarded without
						// notice.
						if (IsControlReady(Owner.browserHost) && !IsControlDisposed(Owner.browserHost))
						{
							if (state.Response != null)
							{
								BeginInvokeOnControl(Owner.browserHost, new Action(state.NotifyPageState));
							}
							else
							{
								BeginInvokeOnControl(Owner.browserHost, new Action(Owner.SyncSessionSeven));
							}
						}
					}
				}
				catch (Exception ex)
				{
					// Exceptions raised later inside NotifyPageState run on the UI thread and are
					// not logged here.
					LogError(ConcatTwo(GetStringResource(141324), ex.ToString()));
				}
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeStartup() => Bootstrap.StartupInitializer.Initialize();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetStringResource(int a) => StringTable.ResourceLookup.GDW0hjWIw4Y(a);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static int CompareStrings(object a, object b) => string.Compare((string)a, (string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ParseJson(object a) => JsonConvert.DeserializeObject((string)a);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlReady(object a) => ((Control)a).IsHandleCreated;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool IsControlDisposed(object a) => ((Control)a).IsDisposed;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object BeginInvokeOnControl(object a, object b) => ((Control)a).BeginInvoke((Delegate)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatTwo(object a, object b) => string.Concat((string)a, (string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void LogError(object a) => LogHelper.Log((string)a);
		}

		/// <summary>
		/// Has the same shape as PageNotifyState. It differs in the frame-script prefix resource,
		/// and its second page script takes its value from DfeJKmVs6p instead of WE68tYN8QQ.
		/// </summary>
		private sealed class ReportNotifyState
		{
			public JObject Response;

			public ApplyCallContext Owner;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ReportNotifyState()
			{
				InitializeStartup();
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void NotifyPageState()
			{
				// A true flag runs only the first script and returns before the frame is used.
				if (CheckBool(GetJsonValue(Response, GetStringResource(25814))))
				{
					ExecuteScript(GetChromium(Owner.Owner.browserHost), ConcatThree(GetStringResource(40680), GetDefaultConfig(), GetStringResource(7358)));
					return;
				}
				ExecuteScript(GetChromium(Owner.Owner.browserHost), ConcatThree(GetStringResource(135962), GetUserAgent(), GetStringResource(7358)));
				// The key must exist in Response, because a missing value fails at ToString. The
				// escaped text must sit inside a double-quoted literal of the surrounding script.
				ExecuteFrameScript(GetFrameByName(GetBrowser(GetChromium(Owner.Owner.browserHost)), GetStringResource(18260)), ConcatThree(GetStringResource(431710), EscapeScriptText(GetJsonValue(Response, GetStringResource(25868)).ToString()), GetStringResource(500)));
			}

			/// <summary>
			/// Strips the surrounding quotes that JsonConvert.ToString adds, so the caller supplies
			/// them. For example, x"y becomes x\"y.
			/// </summary>
			private static string EscapeScriptText(string value)
			{
				string quoted = JsonConvert.ToString(value, '"', StringEscapeHandling.EscapeHtml);
				return quoted.Substring(1, quoted.Length - 2);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void InitializeStartup() => Bootstrap.StartupInitializer.Initialize();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetStringResource(int a) => StringTable.ResourceLookup.GDW0hjWIw4Y(a);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool CheckBool(object a) => CheckData.Check_Bool(a);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetChromium(object a) => ((WinFormium)a).Chromium;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetDefaultConfig() => AppContextProvider.RuntimeHelper.vXSGGJoHLZ();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object ConcatThree(object a, object b, object c) => string.Concat((string)a, (string)b, (string)c);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static bool ExecuteScript(object a, object b) => ((BrowserCore)a).ExecuteJavascript((string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetUserAgent() => AppContextProvider.RuntimeHelper.DfeJKmVs6p();

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetBrowser(object a) => ((BrowserCore)a).Browser;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static object GetFrameByName(object a, object b) => ((CfxBrowser)a).GetFrame((string)b);

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal static void ExecuteFrameScript(object a, object b) => ((CfxFrame)a).ExecuteJavaScript((string)b);
		}

		private sealed partial class DataRequestState
		{
			/// <summary>
			/// The payload for this request. It is kept with its owning bridge so the work can run
			/// away from the caller.
			/// </summary>
			public JObject data;

			public BrowserBridge2 Owner;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public DataRequestState()
			{
				EnsureInitialized();
			}
		}
	}
}
