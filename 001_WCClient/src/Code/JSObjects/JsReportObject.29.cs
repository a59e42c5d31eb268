/*
 * Builds chart data for a report page by choosing per-day or per-hour chat statistics over the
 * shared startDate/endDate range. Each entry is turned into parallel JSON arrays, and the result
 * is sent to a browser frame as the argument of an 'initreport_' event on the UI thread. Any
 * exception is logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
	public partial class JsReportObject : JSObject
	{
		public void GetChartHomepage(int mode, string where, string parent)
		{
			try
			{
				JObject report = new JObject();

				Dictionary<string, StatisticsChatItem> dict;
				// Mode 0 selects day buckets, and any other value selects hour buckets.
				if (mode == 0)
					dict = statistics.StatisticChatByDay(startDate, endDate, where);
				else
					dict = statistics.StatisticChatByHour(startDate, endDate, where);

				// When dict is null, report stays empty and the event still fires with {}.
				if (dict != null)
				{
					JArray axis = new JArray();
					JArray chatrows = new JArray();
					JArray validrows = new JArray();
					JArray msgrows = new JArray();
					JArray chatrowratio = new JArray();
					JArray validrowratio = new JArray();

					// The i-th axis label matches the i-th value in every series, following
					// dictionary enumeration order.
					foreach (KeyValuePair<string, StatisticsChatItem> kvp in dict)
					{
						axis.Add((string)kvp.Key);
						chatrows.Add((int)kvp.Value.chatcount);
						validrows.Add((int)kvp.Value.validchat);
						msgrows.Add((int)kvp.Value.msgcount);
						chatrowratio.Add((string)kvp.Value.chatrate);
						validrowratio.Add((string)kvp.Value.validrate);
					}

					report.Add("行名", axis);
					report.Add("聊天成功人数", chatrows);
					report.Add("有效聊天人数", validrows);
					report.Add("发送消息数量", msgrows);
					report.Add("聊天人数占比", chatrowratio);
					report.Add("有效人数占比", validrowratio);
				}

				// BeginInvoke needs a live window handle, so nothing is sent before the form is
				// created or after it is disposed.
				if (hostForm.IsHandleCreated && !hostForm.IsDisposed)
				{
					hostForm.BeginInvoke(new Action(() =>
					{
						// The parent value is inserted as script text ahead of the serialized
						// report.
						hostForm.Chromium.Browser.GetFrame("parent.report_")
							.ExecuteJavaScript(parent + ".document.body).trigger('initreport_'," +
							                   JsonConvert.SerializeObject(report, Formatting.None) + ");");

					}));
				}
			}
			catch (Exception e)
			{
				LogHelper.Log("[JsReportObject_GetChartHomepage]:" + e.ToString());
			}
		}
	}
}
