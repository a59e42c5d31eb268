/*
 * Builds JavaScript snippets from numbered text lookups and runtime settings, and runs them in the
 * form's embedded Chromium browser, either in the main frame or in a named sub-frame. Most
 * SendPage methods join the text for 111920, a setting value and the text for 7358; a few use a
 * different prefix (40680) or a different middle value. RequestWeChatToken reads a cached access
 * token, sends it over HTTP, parses the JSON reply and then queues one of three follow-ups onto
 * the form's UI thread with BeginInvoke. The static members below are thin wrappers that cast
 * object arguments to concrete types and pass each call through unchanged.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Newtonsoft.Json;
using WCClient.Code.Common;
using Newtonsoft.Json.Linq;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Net.HtmlUI;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
	public partial class JsMPCloudTaskObject : JSObject
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageAlpha()
		{
			// The script is three parts joined in order: a looked-up prefix, the app setting, and
			// a looked-up suffix. GetText returns object, so the first operand is cast to string
			// and the rest join by string concatenation.
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageBeta()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageGamma()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageDelta()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageEpsilon()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageZeta()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageEta()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RequestWeChatToken()
		{
			// If no cached token is available, the method returns without running any script, so
			// the page gets no notice of that case.
			TokenItem mPAccessToken = SettingCacheManager.GetMPAccessToken(true);
			if (mPAccessToken == null)
			{
				return;
			}
			JObject jObject = new JObject();
			// The token goes through Check_String before it is wrapped as a JToken under the
			// looked-up property name.
			jObject.Add((string)GetText(10740), (JToken)CheckData.Check_String(mPAccessToken.token));
			string text = formium.WeChat_Token_HttpRequest((string)GetText(130676), jObject, "");
			// string.Compare returns 0 only when the reply equals the looked-up text; that reply
			// ends the method before any parsing, and nothing is posted to the UI thread.
			if (string.Compare((string)GetText(25788), text) == 0)
			{
				return;
			}
			TaskContext context = new TaskContext();
			context.owner = this;
			// The "as" cast yields null when the reply parses to something other than a JSON
			// object, such as an array or a bare value; the null check below handles that case.
			context.jobj = JsonConvert.DeserializeObject(text) as JObject;
			// BeginInvoke on a control with no window handle, or one already disposed, throws.
			// This guard drops the result quietly instead, for example when the form closes while
			// the request is in flight.
			if (!formium.IsHandleCreated || formium.IsDisposed)
			{
				return;
			}
			if (context.jobj == null)
			{
				// Control goes to the UI thread for a reply that did not parse to an object; the
				// method returns at once without waiting for it to run.
				formium.BeginInvoke(new Action(NotifyTokenInvalid));
				return;
			}
			// When the key is missing, the indexer returns null and Convert.ToBoolean(null) is
			// false, so the flow falls through to ApplyResult. Only a value that converts to true
			// takes the failure branch.
			if (Convert.ToBoolean(context.jobj[(string)GetText(25814)]))
			{
				formium.BeginInvoke(new Action(NotifyTokenFailed));
				return;
			}
			// The context carries this object and the parsed reply, so ApplyResult can run later
			// on the UI thread without reading any shared field.
			formium.BeginInvoke(new Action(context.ApplyResult));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NotifyTokenInvalid()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void NotifyTokenFailed()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageTheta()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageIota()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageKappa()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageLambda()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageMu()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageNu()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageXi()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageOmicron()
		{
			// Same pattern as the other senders, but the middle value comes from GetPrimaryConfig
			// rather than the app setting.
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetPrimaryConfig() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPagePi()
		{
			// Uses the 40680 prefix instead of 111920; the suffix and the setting value are the
			// same as in most other senders.
			formium.Chromium.ExecuteJavascript((string)GetText(40680) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RunFrameScriptPrimary()
		{
			// The script runs inside the frame found by the looked-up name, not in the main frame
			// that ExecuteJavascript targets elsewhere.
			formium.Chromium.Browser.GetFrame((string)GetText(3724)).ExecuteJavaScript((string)GetText(132264));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageRho()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageSigma()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(111920) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RunFrameScriptSecondary()
		{
			// The main-frame script carrying the default config runs first, and the named-frame
			// script runs second, in that order.
			formium.Chromium.ExecuteJavascript((string)GetText(132092) + GetDefaultConfig() + GetText(7358));
			formium.Chromium.Browser.GetFrame((string)GetText(3724)).ExecuteJavaScript((string)GetText(132322));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageTau()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(40680) + GetAppSetting() + GetText(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SendPageUpsilon()
		{
			formium.Chromium.ExecuteJavascript((string)GetText(40680) + GetAppSetting() + GetText(7358));
		}

		/// <summary>
		/// Returns object, so every caller casts the result to string before using it in a script
		/// or as a key.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetText(int token)
		{
			return StringTable.ResourceLookup.GetString(token);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object AddJsFunction(object jsObject, object name)
		{
			return ((JSObject)jsObject).AddFunction((string)name);
		}

		/// <summary>
		/// Each call adds one more subscription with +=, so binding the same handler twice makes it
		/// run twice per call.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void BindExecuteHandler(object function, object handler)
		{
			((JSFunction)function).Execute += (CfrV8HandlerExecuteEventHandler)handler;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetEventArguments(object eventArgs)
		{
			return ((CfrV8HandlerExecuteEventArgs)eventArgs).Arguments;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetJsonValue(object json, object key)
		{
			return ((JObject)json)[(string)key];
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToCheckedString(object value)
		{
			return CheckData.Check_String(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetTemplateAppId(object form, object value)
		{
			((frmMPTemplate)form).AppID = (string)value;
		}

		/// <summary>
		/// Modal: blocks the calling thread until the form closes, then returns how it was closed.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DialogResult ShowFormDialog(object form)
		{
			return ((Form)form).ShowDialog();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsControlHandleCreated(object control)
		{
			return ((Control)control).IsHandleCreated;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsControlDisposed(object control)
		{
			return ((Control)control).IsDisposed;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object InvokeOnControlThread(object control, object method)
		{
			// Queues the delegate onto the control's UI thread and returns the IAsyncResult at
			// once, without waiting for the delegate to run.
			return ((Control)control).BeginInvoke((Delegate)method);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatStrings(object first, object second)
		{
			// A null operand joins as an empty string, so ("a", null) gives "a"; a non-string
			// argument throws InvalidCastException at the cast.
			return (string)first + (string)second;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void WriteLog(object message)
		{
			LogHelper.Log((string)message);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object BeginInvokeAction(object action, object callback, object state)
		{
			// Starts the action asynchronously; the callback receives an IAsyncResult whose
			// AsyncState is the state passed in here.
			return ((Action)action).BeginInvoke((AsyncCallback)callback, state);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsStringEmpty(object value)
		{
			// True for both null and "", so callers cannot tell the two apart from this result.
			return string.IsNullOrEmpty((string)value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetShareMaterialAppId(object form, object value)
		{
			((frmMPShareMaterial)form).AppID = (string)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int ToCheckedInt(object value)
		{
			return CheckData.Check_Int(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetMediaType(object form, int value)
		{
			((frmMPShareMaterial)form).Media_type = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetReplyType(object form, int value)
		{
			((frmMPShareMaterial)form).Replytype = value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSharedContextValue()
		{
			return DialogProvider.AccountService.GetSharedContextValue();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetFileFilter(object dialog, object filter)
		{
			((FileDialog)dialog).Filter = (string)filter;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static DialogResult ShowCommonDialog(object dialog)
		{
			return ((CommonDialog)dialog).ShowDialog();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSelectedFileName(object dialog)
		{
			return ((FileDialog)dialog).FileName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static long GetFileLength(object file)
		{
			// FileInfo.Length throws FileNotFoundException when the file does not exist.
			return ((FileInfo)file).Length;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetChromiumBrowser(object form)
		{
			return ((WinFormium)form).Chromium;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSharedState()
		{
			return DialogProvider.AccountService.GetSharedState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ConcatThreeStrings(object first, object second, object third)
		{
			return string.Concat((string)first, (string)second, (string)third);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool RunBrowserScript(object browser, object script)
		{
			// The bool result comes straight from ExecuteJavascript.
			return ((BrowserCore)browser).ExecuteJavascript((string)script);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetAppSetting()
		{
			return AppContextProvider.RuntimeHelper.GetAppSetting();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetSecondarySetting()
		{
			return AppContextProvider.RuntimeHelper.GetSecondarySetting();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetCfxBrowser(object browser)
		{
			return ((BrowserCore)browser).Browser;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetFrameByName(object browser, object name)
		{
			return ((CfxBrowser)browser).GetFrame((string)name);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ExecuteFrameScript(object frame, object script)
		{
			((CfxFrame)frame).ExecuteJavaScript((string)script);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetPrimaryConfig()
		{
			return AppContextProvider.RuntimeHelper.GetPrimaryConfig();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetRuntimeState()
		{
			return AppContextProvider.RuntimeHelper.GetRuntimeState();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetTokenValue(object item)
		{
			return ((TokenItem)item).token;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object ToJToken(object value)
		{
			// Goes through Json.NET's explicit string-to-JToken conversion, which produces a
			// string JValue.
			return (JToken)(string)value;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void AddJsonProperty(object json, object name, object value)
		{
			((JObject)json).Add((string)name, (JToken)value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static int CompareStrings(object first, object second)
		{
			// The comparison is culture-sensitive. It returns 0 only for equal strings, and a null
			// sorts before any non-null string.
			return string.Compare((string)first, (string)second);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object DeserializeJson(object json)
		{
			return JsonConvert.DeserializeObject((string)json);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool ToBooleanValue(object value)
		{
			// A null argument gives false rather than throwing; a value that cannot be converted
			// to a boolean throws.
			return Convert.ToBoolean(value);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetDefaultConfig()
		{
			return AppContextProvider.RuntimeHelper.GetDefaultConfig();
		}
	}
}
