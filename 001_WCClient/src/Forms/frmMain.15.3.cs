using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		private void postSessionRequest(string visitorid, SessionItem session)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic.Add("STR_8346", session.sessionid.ToString());
			dic.Add("STR_8280", session.visitorid);
			string url = string.Concat(new object[]
			{
				Config.ServerURL,
				"STR_88672",
				Config.AccountID,
				"STR_10480",
				DateTime.Now.Ticks
			});
			string result = RequestCommon.HttpGetData(url, "STR_383522", dic);
			bool success = false;
			JObject json = null;
			string msg = string.Empty;
			if (string.Compare("STR_26892", result) != 0)
			{
				json = JsonConvert.DeserializeObject(result) as JObject;
				bool flag = !CheckData.Check_Bool(json["STR_26918"]);
				if (flag)
				{
					success = true;
				}
				else
				{
					msg = CheckData.Check_String(json["STR_26936"]);
					if (string.Compare("STR_23302", msg) != 0)
					{
						this.showSessionError(session.sessionid, msg);
					}
				}
			}
			if (this.IsHandleCreated && !this.IsDisposed)
			{
				this.BeginInvoke(new Action(delegate
				{
					if (!success)
					{
						session = SessionCacheManager.GetCacheModel<SessionItem>("STR_8320" + visitorid + "STR_584", "");
						this.Chromium.Browser.GetFrame("STR_18934").ExecuteJavaScript("STR_382904" + JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + "STR_702");
					}
				}));
			}
		}

		private void postSessionNotice(SessionItem session)
		{
			Dictionary<string, string> dic = new Dictionary<string, string>();
			dic.Add("STR_8346", session.sessionid.ToString());
			dic.Add("STR_8280", session.visitorid);
			string url = string.Concat(new object[]
			{
				Config.ServerURL,
				"STR_88672",
				Config.AccountID,
				"STR_10480",
				DateTime.Now.Ticks
			});
			string result = RequestCommon.HttpGetData(url, "STR_383546", dic);
			bool success = false;
			JObject json = null;
			if (string.Compare("STR_26892", result) != 0)
			{
				json = JsonConvert.DeserializeObject(result) as JObject;
				bool flag = !CheckData.Check_Bool(json["STR_26918"]);
				if (flag)
				{
					success = true;
				}
			}
			if (this.IsHandleCreated && !this.IsDisposed)
			{
				this.BeginInvoke(new Action(delegate
				{
				}));
			}
		}
	}
}
