using System;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace BrowserBridge
{
	internal partial class BrowserBridge2 : Chromium.WebBrowser.JSObject
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncAccountOne()
		{
			// Builds a script as prefix + account id + suffix and runs it in the page. The value
			// goes in as is, so the prefix and suffix must form valid script around whatever the
			// id contains.
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetAccountId(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncAccountTwo()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetAccountId(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncAccountThree()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetAccountId(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncAccountFour()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetAccountId(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncAccountFive()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetAccountId(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncAccountSix()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetAccountId(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionOne()
		{
			// Same prefix and suffix as the account methods, but the session name goes in the
			// middle.
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncDeviceOne()
		{
			// Uses a different prefix from the account and session methods, with the device id in
			// the middle.
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(135962), GetDeviceId(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionTwo()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionThree()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncDeviceTwo()
		{
			// Uses the device prefix, but the value comes from GetSessionValue rather than
			// GetDeviceId.
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(135962), GetSessionValue(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionFour()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncAccountSeven()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetAccountId(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncAccountEight()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetAccountId(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionFive()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionSix()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionSeven()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionEight()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionNine()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionTen()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		/// <summary>
		/// Asks the host form for a token and reports the result to the page on the UI thread.
		/// Nothing is reported if the reply is not a JSON object or if an exception is thrown; an
		/// exception is only logged.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ProcessTokenRequest()
		{
			try
			{
				BrowserBridge2.RequestState requestState = new BrowserBridge2.RequestState();
				// The state object carries the result to SendResultToPage, which runs later on the
				// UI thread, so it holds its own reference to the bridge.
				requestState.Owner = this;
				// Starts as failure, so any path that does not reach the check below reports
				// false.
				requestState.success = false;
				Newtonsoft.Json.Linq.JObject content = new Newtonsoft.Json.Linq.JObject();
				string jsonData = this.browserHost.WeChat_Token_WbHttpRequest((string)LookupString(140078), content, "");
				// DeserializeObject returns a JArray or JValue for non-object JSON, so "as" turns
				// those into null, as well as a null reply.
				requestState.jData = ParseJson(jsonData) as Newtonsoft.Json.Linq.JObject;
				if (requestState.jData == null)
				{
					// An unusable reply ends the call without queuing anything, so the page gets
					// no result either way.
					return;
				}
				// Success is set when this field checks as false, not true, so the field reads as
				// an error flag.
				if (!CheckBool(GetJsonValue(requestState.jData, LookupString(25814))))
				{
					requestState.success = true;
				}
				// Control.BeginInvoke throws if the handle does not exist or the form is disposed,
				// so the result is dropped in those cases rather than raising an exception.
				if (IsHandleCreated(this.browserHost) && !IsControlDisposed(this.browserHost))
				{
					// BeginInvoke queues the callback and returns at once; SendResultToPage runs
					// later on the thread that owns the form.
					InvokeOnControl(this.browserHost, new Action(requestState.SendResultToPage));
				}
			}
			catch (Exception ex)
			{
				// Failures are only logged; the page is not told about them.
				LogMessage(ConcatStrings(LookupString(141602), ex.ToString()));
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionEleven()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SyncSessionTwelve()
		{
			ExecuteScript(GetBrowserCore(this.browserHost), ConcatThreeStrings(LookupString(40680), GetSessionName(), LookupString(7358)));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void InitializeModule()
		{
			Bootstrap.StartupInitializer.Initialize();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object LookupString(int a)
		{
			return StringTable.ResourceLookup.GDW0hjWIw4Y(a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object AddJsFunction(object a, object b)
		{
			return ((Chromium.WebBrowser.JSObject)a).AddFunction((string)b);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void BindFunctionExecute(object a, object b)
		{
			((Chromium.WebBrowser.JSFunction)a).Execute += (Chromium.Remote.Event.CfrV8HandlerExecuteEventHandler)b;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AlwaysTrue()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AlwaysFalse()
		{
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetArguments(object a)
		{
			return ((Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs)a).Arguments;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object BeginInvokeAction(object a, object b, object c)
		{
			// Delegate.BeginInvoke runs the action on a thread-pool thread in .NET Framework, so
			// the action must not touch controls directly.
			return ((Action)a).BeginInvoke((AsyncCallback)b, c);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStrings(object a, object b)
		{
			return (string)a + (string)b;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void LogMessage(object a)
		{
			WCClient.Code.Common.LogHelper.Log((string)a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetJsonValue(object a, object b)
		{
			// The JObject indexer returns null for a missing key, so callers get null rather than
			// an exception.
			return ((Newtonsoft.Json.Linq.JObject)a)[(string)b];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object CheckString(object a)
		{
			return WCClient.Code.Common.CheckData.Check_String(a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsNullOrEmptyString(object a)
		{
			return string.IsNullOrEmpty((string)a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDefaultSettings()
		{
			return DialogProvider.AccountService.KsDwFPGer6();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetDialogFilter(object a, object b)
		{
			((FileDialog)a).Filter = (string)b;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DialogResult ShowFileDialog(object a)
		{
			return ((System.Windows.Forms.CommonDialog)a).ShowDialog();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSelectedFileName(object a)
		{
			return ((FileDialog)a).FileName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long GetFileLength(object a)
		{
			return ((System.IO.FileInfo)a).Length;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBrowserCore(object a)
		{
			return ((Net.HtmlUI.WinFormium)a).Chromium;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetBrowserSetting()
		{
			return DialogProvider.AccountService.b3k3vZRVvx();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatThreeStrings(object a, object b, object c)
		{
			// A null argument concatenates as an empty string, so a missing value still yields a
			// script, just with nothing between the prefix and suffix.
			return (string)a + (string)b + (string)c;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ExecuteScript(object a, object b)
		{
			// Returns what ExecuteJavascript reports; every caller in this file ignores that
			// result.
			return ((Chromium.WebBrowser.BrowserCore)a).ExecuteJavascript((string)b);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool AreStringsEqual(object a, object b)
		{
			return (string)a == (string)b;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetAppConfig()
		{
			return DialogProvider.AccountService.iY33z4JygE();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSessionName()
		{
			return AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSessionValue()
		{
			return AppContextProvider.RuntimeHelper.ASsGqCsYWT();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetAccountId()
		{
			return AppContextProvider.RuntimeHelper.Ur7GXqiOax();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDeviceId()
		{
			return AppContextProvider.RuntimeHelper.DfeJKmVs6p();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ParseJson(object a)
		{
			// With no type given, the result is a JToken subtype chosen by the JSON shape, or null
			// for empty input.
			return JsonConvert.DeserializeObject((string)a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool CheckBool(object a)
		{
			return WCClient.Code.Common.CheckData.Check_Bool(a);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsHandleCreated(object a)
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
			// Queues the delegate on the control's UI thread without waiting. It throws if the
			// handle has not been created.
			return ((Control)a).BeginInvoke((Delegate)b);
		}

		private sealed partial class JsonLoadState
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public JsonLoadState()
			{
				PrepareRuntime();
				CallBaseConstructor(this);
			}

			public Newtonsoft.Json.Linq.JObject data;

			public BrowserBridge2 Bridge;
		}
	}
}
