/*
 * Handles message actions that JavaScript in the embedded Chromium page invokes. Each handler
 * parses its first V8 argument as a JSON object and stores it, with a back-reference to this
 * object, in a new state instance for that call. It then starts one method on that state
 * asynchronously, so the handler returns to the page without waiting. Missing arguments or a JSON
 * null end the call silently. Parse and setup errors go to WCTool.ShowDebugView. Only the save
 * handler does UI work first, by showing a save dialog.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
	public partial class JsWeChatMessageObject : JSObject
	{
		/// <summary>
		/// Hands a send request from the page to a BridgeHelpers2 instance, which does the work off
		/// the calling thread.
		/// </summary>
		private void OnSendMessage(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				// Without at least one argument there is no payload, so the call is ignored rather
				// than raising an index error.
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				// A new state per call keeps each invocation's parsed data separate even when the
				// page fires several in a row.
				BridgeHelpers2 state = new BridgeHelpers2();
				state.Owner = this;
				// The JSON literal null yields a null JObject and reaches the check below, while
				// malformed JSON throws and lands in the catch.
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				// BeginInvoke returns at once, so the catch below covers only parsing and setup,
				// not ProcessSmsRequest itself.
				new Action(state.ProcessSmsRequest).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				// The exception's ToString carries type, message and stack trace after the
				// resource prefix.
				WCTool.ShowDebugView(GetResourceString(126952) + exc.ToString());
			}
		}
		private void OnForwardMessage(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				// This state type takes its back-reference through Parent rather than Owner.
				ForwardMessageState state = new ForwardMessageState();
				state.Parent = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				new Action(state.SendSmsRequest).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				WCTool.ShowDebugView(GetResourceString(127022) + exc.ToString());
			}
		}
		private void OnQuoteMessage(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				QuoteMessageState state = new QuoteMessageState();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				new Action(state.SendSms).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				// Shares resource 127022 with the forward handler, so failures from both show the
				// same prefix.
				WCTool.ShowDebugView(GetResourceString(127022) + exc.ToString());
			}
		}
		private void OnSaveFileAs(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				InteropHelpers2 state = new InteropHelpers2();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				// The dialog is built and shown modally on the handler's own thread before any
				// background work starts.
				state.SaveDialog = new SaveFileDialog();
				state.SaveDialog.Filter = (string)GetTokenValue();
				// The default file name is the config value followed directly by resource 35810,
				// with no separator added.
				state.SaveDialog.FileName = (string)GetConfigValue() + (string)GetResourceString(35810);
				// Cancel or closing the dialog ends the action without starting the save.
				if (state.SaveDialog.ShowDialog() != DialogResult.OK)
				{
					return;
				}
				// SaveFileAndSend runs after the dialog has closed and reads the chosen path from
				// state.SaveDialog.
				new Action(state.SaveFileAndSend).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				WCTool.ShowDebugView(GetResourceString(127092) + exc.ToString());
			}
		}
		private void OnRecallMessage(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				RecallMessageState state = new RecallMessageState();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				new Action(state.SendSms).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				WCTool.ShowDebugView(GetResourceString(127164) + exc.ToString());
			}
		}
		private void OnDownloadImage(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				DownloadImageState state = new DownloadImageState();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				// Starts DownloadImageState.SendMessage asynchronously, following the same pattern
				// as the other handlers.
				new Action(state.SendMessage).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				WCTool.ShowDebugView(GetResourceString(127234) + exc.ToString());
			}
		}
		private void OnShareLink(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				ChatRequestState state = new ChatRequestState();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				// Link sharing goes through ChatRequestState.SendRequest.
				new Action(state.SendRequest).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				WCTool.ShowDebugView(GetResourceString(127302) + exc.ToString());
			}
		}
		private void OnPlayVoice(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				PlayVoiceState state = new PlayVoiceState();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				// Playback work runs through PlayVoiceState.SendSms asynchronously.
				new Action(state.SendSms).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				WCTool.ShowDebugView(GetResourceString(127376) + exc.ToString());
			}
		}
		private void OnOpenContact(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				OpenContactState state = new OpenContactState();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				// OpenContactState.Send runs off the handler's thread.
				new Action(state.Send).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				WCTool.ShowDebugView(GetResourceString(127440) + exc.ToString());
			}
		}
		private void OnDeleteMessage(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				DeleteMessageState state = new DeleteMessageState();
				state.Owner = this;
				state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (state.data == null)
				{
					return;
				}
				// Deletion proceeds asynchronously through DeleteMessageState.Send with no result
				// returned to the page.
				new Action(state.Send).BeginInvoke(null, null);
			}
			catch (Exception exc)
			{
				WCTool.ShowDebugView(GetResourceString(127502) + exc.ToString());
			}
		}
	}
}
