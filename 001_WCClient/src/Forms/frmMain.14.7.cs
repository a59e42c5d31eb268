/*
 * Three private frmMain methods each post a parameter dictionary to the server's requestapi.aspx
 * endpoint through RequestCommon.HttpGetData, on a new background thread. A reply that is not
 * exactly "[DOCTYPE" is parsed as JSON and its success field is passed to CheckData.Check_Bool.
 * The first two methods then queue RefreshSessionTable on the UI thread, but only while the form's
 * handle exists and the form is not disposed. Any exception on the thread is logged, so callers
 * get no result back.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Threading;
using System.Drawing.Imaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		private void RefreshSession(SessionItem session, string visitorid, long targetoperatorid, string remark)
		{
			// Each call starts its own thread, so the blocking request stays off the UI thread,
			// and two calls may finish in either order.
			new System.Threading.Thread(() =>
			{
				try
				{
					var arrParam = new Dictionary<string, string>();
					//需被认领的会话ID
					arrParam.Add("sessionid", session.sessionid.ToString());
					arrParam.Add("visitorid", visitorid);
					arrParam.Add("targetaccountid", targetoperatorid.ToString());
					arrParam.Add("remark", remark);
					// visitnum uses DateTime.Now.Ticks so every URL differs; two calls one second
					// apart differ by 10,000,000 ticks.
					var url = Config.ServerURL + "/requestapi.aspx?action=post&accountid=" + Config.AccountID + "&visitnum=" + DateTime.Now.Ticks;

					var content = RequestCommon.HttpGetData(url, "负责人转接会话(/requestapi.aspx?action=loadmonitorkefusession", arrParam);

					if (string.Compare("[DOCTYPE", content) != 0)
					{
						var jData = JsonConvert.DeserializeObject(content) as JObject;
						CheckData.Check_Bool(jData["success"]);
					}

					// BeginInvoke throws if the form has no handle, so without this check a reply
					// arriving after the form closes would end in the catch block instead of a
					// refresh.
					if (this.IsHandleCreated && !this.IsDisposed)
						this.BeginInvoke(new Action(this.RefreshSessionTable));
				}
				catch (Exception ex)
				{
					// The full exception text is logged, and the thread then ends without any
					// refresh.
					LogHelper.Log("更新会话状态异常:" + ex.ToString());
				}
			}).Start();
		}

		private void RefreshTraderUrl(string visitorid, long targetoperatorid, long targetaccountid, string remark, string targeturl)
		{
			new System.Threading.Thread(() =>
			{
				try
				{
					var arrParam = new Dictionary<string, string>();
					arrParam.Add("visitorid", visitorid);
					// The target operator id is sent under targetaccountid, while targetaccountid
					// itself goes under the accountid key.
					arrParam.Add("targetaccountid", targetoperatorid.ToString());
					arrParam.Add("remark", remark);
					arrParam.Add("targeturl", targeturl);
					arrParam.Add("accountid", targetaccountid.ToString());
					var url = Config.ServerURL + "/requestapi.aspx?action=post&accountid=" + Config.AccountID + "&visitnum=" + DateTime.Now.Ticks;

					var content = RequestCommon.HttpGetData(url, "负责人转接会话 :", arrParam);

					if (string.Compare("[DOCTYPE", content) != 0)
					{
						var jData = JsonConvert.DeserializeObject(content) as JObject;
						CheckData.Check_Bool(jData["success"]);
					}

					if (this.IsHandleCreated && !this.IsDisposed)
						this.BeginInvoke(new Action(this.RefreshSessionTable));
				}
				catch (Exception ex)
				{
					LogHelper.Log("更新会话状态异常:" + ex.ToString());
				}
			}).Start();
		}

		private void ClaimOutsideSessions(string sessionids)
		{
			new System.Threading.Thread(() =>
			{
				try
				{
				var arrParam = new Dictionary<string, string>();
				//租外线id
				arrParam.Add("sessionids", sessionids);
				var url = Config.ServerURL + "/requestapi.aspx?action=post&accountid=" + Config.AccountID + "&visitnum=" + DateTime.Now.Ticks;
				//租外线认领会话
				var content = RequestCommon.HttpGetData(url, "租外线认领会话", arrParam);

				// The UI-thread lambda captures success and jData, so both are set before
				// BeginInvoke queues it.
				bool success = false;
				JObject jData = null;
				if (string.Compare("[DOCTYPE", content) != 0)
				{
					jData = JsonConvert.DeserializeObject(content) as JObject;
					if (!CheckData.Check_Bool(jData["success"]))
					{
						success = true;
					}
				}

				if (this.IsHandleCreated && !this.IsDisposed)
				{
					this.BeginInvoke(new Action(() =>
					{
						if (success)
						{
							var data = jData["data"] as JObject;
							if (data.Count > 0)
							{
							}
						}
					}));
				}
				}
				catch (Exception ex)
				{
					LogHelper.Log("租外线认领会话异常:" + ex.ToString());
				}
			}).Start();
		}
	}
}
