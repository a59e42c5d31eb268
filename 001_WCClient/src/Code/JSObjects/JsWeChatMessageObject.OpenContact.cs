/*
 * Runs a contact-opening request and a message-deletion request for a browser-hosted JavaScript
 * object, then shows the outcome in the browser. OpenContactState.Send and DeleteMessageState.Send
 * each post to settingForm.ClientSmsHttpRequest and parse the reply into a JObject with a success
 * flag. They then hand the result to settingForm.BeginInvoke so that it is used on the form's
 * thread. There, ScriptRunner.RunScript runs JavaScript in settingForm.Chromium, and
 * FormResult.Execute is queued for the delete path. Both state objects need data and Owner set
 * before Send is called. Any exception is caught and logged with a prefix string.
 */
namespace WCClient.Code.JSObjects
{
	using Chromium;
	using Chromium.WebBrowser;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Collections.Generic;
	using System.Web;
	using System.Windows.Forms;
	using WCClient.Code.Common;

	/// <summary>
	/// JS回调 -发送微信好友消息
	/// </summary>
	public partial class JsWeChatMessageObject : JSObject
	{
		private sealed partial class CallbackState
		{
			internal static object GetHostValue()
			{
				return AppSession.AppDataProvider.PimvErJbMx();
			}

			internal static object CheckString(object value)
			{
				return CheckData.Check_String(value);
			}

			internal static int CompareStrings(object first, object second)
			{
				// string.Compare returns 0 only for equal strings, and a null sorts before any
				// string; a non-string argument throws InvalidCastException at the cast.
				return string.Compare((string)first, (string)second);
			}

			internal static object GetSecondaryValue()
			{
				return AppSession.AppDataProvider.Q4yveHa1G6();
			}

			internal static object GetTertiaryValue()
			{
				return AppSession.AppDataProvider.Oy2vowKvkk();
			}

			internal static object ConcatThree(object first, object second, object third)
			{
				return string.Concat((string)first, (string)second, (string)third);
			}

			/// <summary>
			/// Both arguments are cast directly, so passing anything other than a BrowserCore and a
			/// string throws InvalidCastException.
			/// </summary>
			internal static bool ExecuteScript(object browser, object script)
			{
				return ((BrowserCore)browser).ExecuteJavascript((string)script);
			}
		}

		private sealed class OpenContactState
		{
			/// <summary>
			/// Two values are read from data by key and passed through Check_String before they
			/// become request parameters.
			/// </summary>
			public JObject data;
			public JsWeChatMessageObject Owner;

			internal void Send()
			{
				try
				{
					// The runner keeps a reference back to this state so RunScript can reach
					// Owner.settingForm on the form's thread.
					ScriptRunner runner = new ScriptRunner();
					runner.Worker = this;

					Dictionary<string, string> parameters = new Dictionary<string, string>();
					parameters[GetString(424178)] = CheckData.Check_String(data[GetString(424178)]);
					parameters[GetString(424610)] = CheckData.Check_String(data[GetString(424610)]);

					string response = Owner.settingForm.ClientSmsHttpRequest(GetString(117736), GetString(424624), parameters, "");
					// These are reset first so that a reply equal to the sentinel string leaves
					// success false and jData null, and RunScript then falls back to its default
					// script.
					runner.success = false;
					runner.jData = null;

					if (string.Compare(GetString(25788), response) != 0)
					{
						runner.jData = JsonConvert.DeserializeObject(response) as JObject;
						// Success needs the flag read from the reply to be false. A reply that
						// does not deserialize to a JObject leaves jData null, so indexing it ends
						// in the catch below and no script runs.
						if (!CheckData.Check_Bool(runner.jData[GetString(25814)]))
						{
							runner.success = true;
						}
					}

					// If the form has no handle or has been disposed, BeginInvoke cannot be used,
					// so the result is dropped without running a script.
					if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
					{
						return;
					}
					// This queues RunScript and returns at once, without waiting for the script to
					// run.
					Owner.settingForm.BeginInvoke(new Action(runner.RunScript));
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetString(127440) + ex.ToString());
				}
			}

			internal static string GetString(int id)
			{
				return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
			}
		}

		private sealed class ScriptRunner
		{
			public bool success;
			public JObject jData;
			public OpenContactState Worker;

			internal void RunScript()
			{
				if (success)
				{
					// On success, one script built around the Ab4v9wj6Ci value runs in the main
					// frame, and a fixed script runs in the frame looked up by name.
					Worker.Owner.settingForm.Chromium.ExecuteJavascript(GetString(135962) + AppSession.AppDataProvider.Ab4v9wj6Ci() + GetString(7358));
					Worker.Owner.settingForm.Chromium.Browser.GetFrame(GetString(18260)).ExecuteJavaScript(GetString(424656));
					return;
				}

				// This is the fallback when no code matches or jData is null. The three checks
				// below are separate ifs, so a later match replaces an earlier one.
				string script = AppSession.AppDataProvider.MEfvWk1I7m();
				if (jData != null)
				{
					string code = CheckData.Check_String(jData[GetString(25832)]);
					if (string.Compare(code, GetString(423502)) == 0)
					{
						script = AppSession.AppDataProvider.Q4yveHa1G6();
					}
					if (string.Compare(code, GetString(137098)) == 0)
					{
						script = AppSession.AppDataProvider.PimvErJbMx();
					}
					if (string.Compare(code, GetString(22664)) == 0)
					{
						script = AppSession.AppDataProvider.Oy2vowKvkk();
					}
				}
				Worker.Owner.settingForm.Chromium.ExecuteJavascript(GetString(40680) + script + GetString(7358));
			}

			internal static string GetString(int id)
			{
				return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
			}
		}

		private sealed class DeleteMessageState
		{
			public JObject data;
			public JsWeChatMessageObject Owner;

			internal void Send()
			{
				try
				{
					FormResult result = new FormResult();
					result.Owner = this;

					Dictionary<string, string> parameters = new Dictionary<string, string>();
					// The whole data object is serialized without indentation and URL-encoded into
					// one parameter.
					parameters.Add(GetString(9636), HttpUtility.UrlEncode(JsonConvert.SerializeObject(data, Formatting.None)));

					string response = Owner.settingForm.ClientSmsHttpRequest(GetString(117736), GetString(424704), parameters, "");
					result.success = false;
					result.jData = null;

					if (string.Compare(GetString(25788), response) != 0)
					{
						result.jData = JsonConvert.DeserializeObject(response) as JObject;
						if (!CheckData.Check_Bool(result.jData[GetString(25814)]))
						{
							result.success = true;
						}
					}

					if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
					{
						return;
					}
					Owner.settingForm.BeginInvoke(new Action(result.Execute));
				}
				catch (Exception ex)
				{
					LogHelper.Log(GetString(127502) + ex.ToString());
				}
			}

			internal static string GetString(int id)
			{
				return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
			}
		}

		private sealed partial class FormResult
		{
			public bool success;
			public JObject jData;
			public DeleteMessageState Owner;
		}
	}
}
