/*
 * Exposes a set of named functions to JavaScript in the marketing form's Chromium page and routes
 * each call to a handler here. The constructor registers the object and binds each function name,
 * taken from localized text, to one handler. Most handlers check for a first argument, parse it as
 * a JSON object or a decoded string, copy fields into a small state object that points back to
 * this one, and pass that object's method to BeginInvokeAction. The link and URL handlers open a
 * browser instead, and most failures are logged rather than returned to the page.
 */
using System;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
	public partial class JsMarketingObject : Chromium.WebBrowser.JSObject
	{
		/// <summary>
		/// Set from a localized value in the constructor; ResolveTargetUrl may overwrite it, and
		/// the change stays for later reads.
		/// </summary>
		private string targetUrl;

		internal JsMarketingObject(WCClient.Forms.frmMarketing frmMarketing)
		{
			InitializeBridge();
			targetUrl = (string)GetLocalizedText(123652);
			RegisterJsObject(this);
			// marketingForm is assigned before any function is bound; the error path in
			// HandlePageLoad reads it to find the browser that receives its reply script.
			marketingForm = frmMarketing;
			// Each JavaScript function name comes from localized text and maps to exactly one
			// handler, so adding a function means binding a new name here.
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(123696)), new CfrV8HandlerExecuteEventHandler(OnUploadShareFile));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(8248)), new CfrV8HandlerExecuteEventHandler(OnAddShareMaterial));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(123718)), new CfrV8HandlerExecuteEventHandler(OnFbAccountMsg));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(117826)), new CfrV8HandlerExecuteEventHandler(HandleVisitorLookup));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(123736)), new CfrV8HandlerExecuteEventHandler(HandleEvaluateResult));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(117972)), new CfrV8HandlerExecuteEventHandler(HandleOpenLink));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(31192)), new CfrV8HandlerExecuteEventHandler(HandleSessionEvent));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(50236)), new CfrV8HandlerExecuteEventHandler(HandleOpenUrl));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(50262)), new CfrV8HandlerExecuteEventHandler(HandleScriptResult));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(123764)), new CfrV8HandlerExecuteEventHandler(HandlePageLoad));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(117850)), new CfrV8HandlerExecuteEventHandler(HandleVisitorIdUpdate));
			BindFunctionExecute(AddJsFunction(this, GetLocalizedText(123788)), new CfrV8HandlerExecuteEventHandler(OnUploadSharePicture));
		}

		/// <summary>
		/// Returns the stored URL, except that for two specific account IDs it first replaces the
		/// field with another localized value, so later reads of targetUrl also see the
		/// replacement.
		/// </summary>
		private string ResolveTargetUrl()
		{
			if (Config.AccountID == 104586L || Config.AccountID == 105899L)
			{
				targetUrl = (string)GetLocalizedText(123804);
			}
			return targetUrl;
		}

		private static bool IsWebUrl(string url)
		{
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri)
				&& (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
		}

		/// <summary>
		/// Parses the first argument as a JSON object and hands it to
		/// MarketingRequestState2.SendMarketingRequest through BeginInvokeAction. Unlike the other
		/// handlers, on failure it also runs a script in the form's browser, built from two
		/// localized fragments around GetAccountInfo, so the page gets a reply.
		/// </summary>
		private void HandlePageLoad(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				MarketingRequestState2 state = new MarketingRequestState2();
				state.owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				// The JSON text "null" deserializes to null, so this stops before any request is
				// queued.
				if (state.data == null)
				{
					return;
				}
				BeginInvokeAction(new System.Action(state.SendMarketingRequest), null, null);
			}
			catch (Exception ex)
			{
				LogMessage(ConcatStrings(GetLocalizedText(123858), ex.ToString()));
				ExecuteScript(GetChromiumBrowser(marketingForm), ConcatThreeStrings(GetLocalizedText(123920), GetAccountInfo(), GetLocalizedText(7358)));
			}
		}

		/// <summary>
		/// Follows the same pattern as HandlePageLoad, but pulls the visitor id out here so
		/// VisitorContext.Execute receives it ready; errors are only logged.
		/// </summary>
		private void HandleVisitorIdUpdate(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				VisitorContext context = new VisitorContext();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data == null)
				{
					return;
				}
				context.visitorid = (string)CheckString(GetJsonValue(context.data, GetLocalizedText(7552)));
				BeginInvokeAction(new System.Action(context.Execute), null, null);
			}
			catch (Exception ex)
			{
				LogMessage(ConcatStrings(GetLocalizedText(123976), ex.ToString()));
			}
		}

		private void HandleScriptResult(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				// The argument is URL-decoded first, so the page sends it encoded; the result goes
				// to the picture viewer without the scheme check that HandleOpenUrl applies.
				string pictureUrl = (string)UrlDecodeString(e.Arguments[0].ToString());
				ShowPicture(GetPictureViewer(), pictureUrl);
			}
			catch (Exception ex)
			{
				LogMessage(ConcatStrings(GetLocalizedText(124046), ex.ToString()));
			}
		}

		private void HandleOpenUrl(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				string url = (string)UrlDecodeString(e.Arguments[0].ToString());
				// Only a non-empty absolute http or https URL reaches OpenBrowser; anything else
				// is dropped without a log entry.
				if (!IsNullOrEmptyString(url) && IsWebUrl(url))
				{
					OpenBrowser(url);
				}
			}
			catch (Exception ex)
			{
				LogMessage(ConcatStrings(GetLocalizedText(124110), ex.ToString()));
			}
		}

		private void HandleSessionEvent(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				SessionState state = new SessionState();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				BeginInvokeAction(new System.Action(state.Execute), null, null);
			}
			catch (Exception ex)
			{
				LogMessage(ConcatStrings(GetLocalizedText(124174), ex.ToString()));
			}
		}

		private void HandleOpenLink(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			// These parsing steps sit outside the try, so a malformed JSON argument throws out of
			// this handler instead of being logged.
			if (e.Arguments == null || e.Arguments.Length == 0)
			{
				return;
			}
			JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
			if (data == null)
			{
				return;
			}
			string url = (string)CheckString(GetJsonValue(data, GetLocalizedText(50440)));
			string title = (string)CheckString(GetJsonValue(data, GetLocalizedText(158)));
			CheckInt(GetJsonValue(data, GetLocalizedText(14878)));
			if (IsNullOrEmptyString(url))
			{
				return;
			}
			try
			{
				// A URL starting with either localized prefix, compared ignoring case, is opened
				// as it is. Any other value is wrapped into a download URL that also carries the
				// title, account ID, SID and operator ID.
				if (!StartsWithComparison(url, GetLocalizedText(24854), StringComparison.OrdinalIgnoreCase)
					&& !StartsWithComparison(url, GetLocalizedText(9738), StringComparison.OrdinalIgnoreCase))
				{
					url = (string)ConcatObjects(new object[] { GetDownloadUrl(), GetLocalizedText(24874), url, GetLocalizedText(24928), title, GetLocalizedText(24940), Config.AccountID, GetLocalizedText(24966), Config.SID, GetLocalizedText(16674), Config.OperatorID });
				}
				OpenBrowser(url);
			}
			catch (Exception ex)
			{
				LogMessage(ConcatStrings(GetLocalizedText(124234), ex.ToString()));
			}
		}

		private void HandleEvaluateResult(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				EvaluateState state = new EvaluateState();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				state.visitorid = (string)CheckString(GetJsonValue(state.data, GetLocalizedText(7552)));
				// The session id is read as a long and the evaluate id as an int; the remark is
				// URL-decoded after extraction, so the page sends it encoded.
				state.sessionid = CheckLong(GetJsonValue(state.data, GetLocalizedText(7618)));
				state.evaluateid = CheckInt(GetJsonValue(state.data, GetLocalizedText(14548)));
				state.evaluateremark = (string)UrlDecodeString(CheckString(GetJsonValue(state.data, GetLocalizedText(14602))));
				BeginInvokeAction(new System.Action(state.Execute), null, null);
			}
			catch (Exception ex)
			{
				LogMessage(ConcatStrings(GetLocalizedText(124292), ex.ToString()));
			}
		}

		private void HandleVisitorLookup(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				VisitorHistoryExporter exporter = new VisitorHistoryExporter();
				exporter.Owner = this;
				// Unlike the JSON handlers, this takes the first argument directly as the visitor
				// id, and an empty id queues nothing.
				exporter.visitorid = (string)CheckString(e.Arguments[0]);
				if (IsNullOrEmptyString(exporter.visitorid))
				{
					return;
				}
				BeginInvokeAction(new System.Action(exporter.ExportHistory), null, null);
			}
			catch (Exception ex)
			{
				LogMessage(ConcatStrings(GetLocalizedText(124358), ex.ToString()));
			}
		}
	}
}
