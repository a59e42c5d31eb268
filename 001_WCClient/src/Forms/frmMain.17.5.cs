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
		private void LoadSessionInfo(string visitorid, SessionItem session)
		{
			RequestSession(visitorid, session, "STR_379602");
		}

		private void LoadSessionDetail(string visitorid, SessionItem session)
		{
			RequestSession(visitorid, session, "STR_379626");
		}

		private void RequestSession(string visitorid, SessionItem session, string action)
		{
			bool success;
			Dictionary<string, string> parameters = new Dictionary<string, string>();
			parameters.Add("STR_8346", session.sessionid.ToString());
			parameters.Add("STR_8280", session.visitorid);
			// The current tick count makes each request URL distinct.
			string url = string.Concat(new object[]
			{
				Config.ServerURL,
				"STR_88192",
				Config.AccountID,
				"STR_10480",
				DateTime.Now.Ticks
			});
			string data = RequestCommon.HttpGetData(url, action, parameters);
			success = false;
			JObject result = null;
			string value = string.Empty;
			if (string.Compare("STR_26806", data) != 0)
			{
				result = JsonConvert.DeserializeObject(data) as JObject;
				if (CheckData.Check_Bool(result["STR_26832"]))
				{
					value = CheckData.Check_String(result["STR_26850"]);
					if (string.Compare("STR_23216", value) != 0)
					{
						ApplySessionValue(session.sessionid, value);
					}
				}
				else
				{
					success = true;
				}
			}
			// BeginInvoke throws if the window handle is missing or the form is disposed, so the
			// UI step is dropped in those cases.
			if (!IsHandleCreated || IsDisposed)
			{
				return;
			}
			// The network call above runs on the calling thread; the browser frame is touched only
			// on the UI thread.
			BeginInvoke(new Action(delegate
			{
				if (success)
				{
					return;
				}
				// The cache reload runs whenever success stays false: a matching reply in data, or
				// a true check result, whether or not a value was applied.
				session = SessionCacheManager.GetCacheModel<SessionItem>("STR_8320" + visitorid + "STR_584", "");
				Chromium.Browser.GetFrame("STR_18848").ExecuteJavaScript("STR_379032" + JsonConvert.SerializeObject(session, Formatting.None) + "STR_702");
			}));
		}
	}
}
