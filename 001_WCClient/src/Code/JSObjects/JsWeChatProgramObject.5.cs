/*
 * Gets an access token, adds it and the operator id to a JSON request, sends it through the
 * settings form's HTTP helper, and passes the outcome to the form's UI thread. LoginWorkflow does
 * the request on its calling thread and queues the follow-up with BeginInvoke. PostLoginContext
 * then builds a script from resource strings and runs it in the form's browser. Set data and Owner
 * before calling RunAuthWorkflow.
 */
using System;
using System.Text;
using WCClient.Code.Public;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using WCClient.Forms;
using System.Runtime.Remoting.Messaging;
using System.Web;
using System.Security.Cryptography;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
	public partial class JsWeChatProgramObject : Chromium.WebBrowser.JSObject
	{
		private sealed class LoginWorkflow
		{
			public JObject data;
			public JsWeChatProgramObject Owner;

			internal void RunAuthWorkflow()
			{
				// With no token the workflow stops silently and nothing reaches the page.
				TokenItem token = SettingCacheManager.GetMPAccessToken(true);
				if (token == null)
				{
					return;
				}

				// JObject.Add throws if the key already exists, so reusing the same data object
				// for a second run fails here.
				data.Add(GetResourceString(10740), CheckData.Check_String(token.token));
				data.Add(GetResourceString(26562), Config.OperatorID);

				string result = "";
				if (string.IsNullOrEmpty(CheckData.Check_String(data[GetResourceString(188434)])))
				{
					result = Owner.settingForm.WeChatProgramClientHttpRequest(GetResourceString(157996), data, "");
				}
				else
				{
					string payload = CheckData.Check_String(data[GetResourceString(415132)]);
					// The payload is stored as base64 and sent as UTF-8 text; invalid base64
					// throws FormatException.
					payload = Encoding.UTF8.GetString(Convert.FromBase64String(payload));
					result = Owner.settingForm.WeChatProgramClientHttpRequest(GetResourceString(157996), data, payload);
				}

				if (string.Compare(GetResourceString(25788), result) == 0)
				{
					return;
				}

				PostLoginContext context = new PostLoginContext();
				context.Parent = this;
				context.JsonBody = JsonConvert.DeserializeObject(result) as JObject;

				// BeginInvoke needs a live window handle, so a closed or unshown form ends the
				// workflow here.
				if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
				{
					return;
				}

				// A reply that is valid JSON but not an object gives null here, and the page gets
				// a status notice.
				if (context.JsonBody == null)
				{
					Owner.settingForm.BeginInvoke(new Action(Owner.NotifyPageStatus));
					return;
				}

				// A missing flag converts from null to false, so it takes the error path.
				if (Convert.ToBoolean(context.JsonBody[GetResourceString(25814)]))
				{
					Owner.settingForm.BeginInvoke(new Action(context.RunPostLogin));
				}
				else
				{
					Owner.settingForm.BeginInvoke(new Action(Owner.NotifyPageError));
				}
			}

			private static string GetResourceString(int id)
			{
				return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
			}
		}

		private sealed class PostLoginContext
		{
			public JObject JsonBody;
			public LoginWorkflow Parent;

			internal void RunPostLogin()
			{
				string script;
				// Both branches use the same prefix and suffix; only the middle value depends on
				// this response field.
				if (CheckData.Check_String(JsonBody[GetResourceString(25832)]) == GetResourceString(113002))
				{
					script = GetResourceString(40680) + AppContextProvider.RuntimeHelper.pu1qf6hOia() + GetResourceString(7358);
				}
				else
				{
					script = GetResourceString(40680) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + GetResourceString(7358);
				}
				Parent.Owner.settingForm.Chromium.ExecuteJavascript(script);
			}

			private static string GetResourceString(int id)
			{
				return (string)StringTable.ResourceLookup.GDW0hjWIw4Y(id);
			}
		}

		private sealed partial class SessionContext
		{
			public JObject data;
			public JsWeChatProgramObject Owner;
		}
	}
}
