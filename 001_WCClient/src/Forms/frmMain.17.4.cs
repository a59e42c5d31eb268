using System;
using System.Collections.Generic;
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
namespace WCClient.Forms;
public partial class frmMain : Formium
{
	private static string GetString(int id)
	{
		return (string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(id);
	}

	private sealed class VisitorScope
	{
		public frmMain form;

		public string visitorid;
	}

	private sealed class SessionRefreshTask
	{
		public VisitorScope scope;

		public SessionItem session;

		internal void Run()
		{
			SessionRefreshCallback callback = new SessionRefreshCallback();
			callback.task = this;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(GetString(8346), session.sessionid.ToString());
			dictionary.Add(GetString(8280), session.visitorid);
			string url = string.Concat(new object[5]
			{
				Config.ServerURL,
				GetString(88260),
				Config.AccountID,
				GetString(10480),
				DateTime.Now.Ticks
			});
			string data = RequestCommon.HttpGetData(url, GetString(379936), dictionary);
			callback.success = false;
			JObject json = null;
			string cmd = string.Empty;
			if (string.Compare(GetString(26806), data) != 0)
			{
				json = JsonConvert.DeserializeObject(data) as JObject;
				if (CheckData.Check_Bool(json[GetString(26832)]))
				{
					cmd = CheckData.Check_String(json[GetString(26850)]);
					if (string.Compare(GetString(23216), cmd) != 0)
					{
						scope.form.SstZS9ZDs6(session.sessionid, cmd);
					}
				}
				else
				{
					callback.success = true;
				}
			}
			if (scope.form.IsHandleCreated && !scope.form.IsDisposed)
			{
				scope.form.BeginInvoke(new Action(callback.Run));
			}
		}
	}

	private sealed class SessionRefreshCallback
	{
		public SessionRefreshTask task;

		public bool success;

		internal void Run()
		{
			if (success)
			{
				return;
			}
			task.session = SessionCacheManager.GetCacheModel<SessionItem>(GetString(8320) + task.scope.visitorid + GetString(584), "");
			task.scope.form.Chromium.Browser.GetFrame(GetString(18848)).ExecuteJavaScript(GetString(379366) + JsonConvert.SerializeObject(task.session, Formatting.None) + GetString(702));
		}
	}

	private sealed class SessionSyncTask
	{
		public VisitorScope scope;

		public SessionItem session;

		internal void Run()
		{
			SessionSyncCallback callback = new SessionSyncCallback();
			callback.task = this;
			Dictionary<string, string> dictionary = new Dictionary<string, string>();
			dictionary.Add(GetString(8346), session.sessionid.ToString());
			dictionary.Add(GetString(8280), session.visitorid);
			string url = string.Concat(new object[5]
			{
				Config.ServerURL,
				GetString(88260),
				Config.AccountID,
				GetString(10480),
				DateTime.Now.Ticks
			});
			string data = RequestCommon.HttpGetData(url, GetString(379960), dictionary);
			callback.success = false;
			JObject json = null;
			string cmd = string.Empty;
			if (string.Compare(GetString(26806), data) != 0)
			{
				json = JsonConvert.DeserializeObject(data) as JObject;
				if (CheckData.Check_Bool(json[GetString(26832)]))
				{
					cmd = CheckData.Check_String(json[GetString(26850)]);
					if (string.Compare(GetString(23216), cmd) != 0)
					{
						scope.form.SstZS9ZDs6(session.sessionid, cmd);
					}
				}
				else
				{
					callback.success = true;
				}
			}
			if (scope.form.IsHandleCreated && !scope.form.IsDisposed)
			{
				scope.form.BeginInvoke(new Action(callback.Run));
			}
		}
	}

	private sealed class SessionSyncCallback
	{
		public SessionSyncTask task;

		public bool success;

		internal void Run()
		{
			if (success)
			{
				return;
			}
			task.session = SessionCacheManager.GetCacheModel<SessionItem>(GetString(8320) + task.scope.visitorid + GetString(584), "");
			task.scope.form.Chromium.Browser.GetFrame(GetString(18848)).ExecuteJavaScript(GetString(379366) + JsonConvert.SerializeObject(task.session, Formatting.None) + GetString(702));
		}
	}
}
