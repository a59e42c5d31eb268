/*
 * Worker objects pair a JSON request with the owning JSObject, and each Run sends that request
 * through the owning settings form's token HTTP call and reports the outcome. CachedQueryRequest
 * first runs a script in a named browser frame, then either replays the owner's cached result or
 * fetches fresh data. It writes the items into the page together with one field copied from the
 * request. SaveRequest posts its data and queues a success or failure handler of the owner onto
 * the form's thread with BeginInvoke. Both Run methods log any exception instead of throwing it.
 */
using System;
using System.Windows.Forms;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Forms;
using HKCommon.BaseClass;
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using HKCommon.Entity;
using WCClient.Code.Consts;
using System.Runtime.CompilerServices;

namespace RlAkjhmoCIOfOUlQlN3
{
	partial class LA7bAumYIfvGmTXSet1 : JSObject
	{
		private static class Texts
		{
			internal static string Get(int id)
			{
				// Every literal string below (frame name, scripts, JSON keys, endpoints, log
				// prefixes) comes from this lookup by numeric id.
				return (string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(id);
			}
		}

		private sealed class CachedQueryRequest
		{
			public JObject data;
			public LA7bAumYIfvGmTXSet1 owner;

			private Control Form
			{
				get { return (Control)owner.X3OJsK8Xiux; }
			}

			private CfxFrame Frame()
			{
				return ((WinFormium)owner.X3OJsK8Xiux).Chromium.Browser.GetFrame(Texts.Get(18808));
			}

			internal void Run()
			{
				try
				{
					Frame().ExecuteJavaScript(Texts.Get(410106));

					// The cache is used only when it exists and both request fields are zero; for
					// example, values 0 and 0 with a cache replay it, while 0 and 7 fetch again.
					bool reload = owner.MMWJsFkVgCs == null
						|| CheckData.Check_Int(data[Texts.Get(409892)]) != 0
						|| CheckData.Check_Long(data[Texts.Get(409928)]) != 0L;
					if (!reload)
					{
						Form.BeginInvoke(new Action(ShowCached));
						return;
					}

					string response = ((frmSetting)owner.X3OJsK8Xiux).WeChat_Token_WbHttpRequest(Texts.Get(148798), data, "");
					bool succeeded = false;
					// A response equal to this particular text ends Run with no callback and no
					// log entry.
					if (string.Compare(Texts.Get(26806), response) == 0)
						return;

					JObject result = JsonConvert.DeserializeObject(response) as JObject;
					if (result == null)
					{
						Form.BeginInvoke(new Action(owner.A9uJsJdE3f2));
						return;
					}

					// Success means the result's flag reads false.
					if (!CheckData.Check_Bool(result[Texts.Get(26832)]))
						succeeded = true;

					// BeginInvoke needs a live window handle, so callbacks are skipped once the
					// form is gone.
					if (!Form.IsHandleCreated || Form.IsDisposed)
						return;

					if (!succeeded)
					{
						Form.BeginInvoke(new Action(owner.iSmJs4DYlSJ));
						return;
					}

					JObject items = JsonConvert.DeserializeObject(result[Texts.Get(26886)].ToString()) as JObject;
					if (items == null)
						return;

					// Only the zero and zero request is cached, which matches the reload test
					// above, so later identical requests reuse it.
					if (CheckData.Check_Int(data[Texts.Get(409892)]) == 0 && CheckData.Check_Long(data[Texts.Get(409928)]) == 0L)
						owner.MMWJsFkVgCs = items;

					Frame().ExecuteJavaScript(Texts.Get(410152)
						+ JsonConvert.SerializeObject(items, Formatting.None, new JsonConverter[] { WCClient.Code.Consts.DateTimeConverter })
						+ Texts.Get(391870)
						+ data[Texts.Get(410010)]
						+ Texts.Get(8204));
				}
				catch (Exception ex)
				{
					LogHelper.Log(Texts.Get(149358) + ex.ToString());
				}
			}

			/// <summary>
			/// This is queued onto the form thread and uses the same script layout as the fresh
			/// path in Run.
			/// </summary>
			internal void ShowCached()
			{
				Frame().ExecuteJavaScript(Texts.Get(410152)
					+ JsonConvert.SerializeObject(owner.MMWJsFkVgCs, Formatting.None, new JsonConverter[] { WCClient.Code.Consts.DateTimeConverter })
					+ Texts.Get(391870)
					+ data[Texts.Get(410010)]
					+ Texts.Get(8204));
			}
		}

		private sealed class SaveRequest
		{
			public JObject data;
			public LA7bAumYIfvGmTXSet1 owner;

			private Control Form
			{
				get { return (Control)owner.X3OJsK8Xiux; }
			}

			internal void Run()
			{
				try
				{
					string response = ((frmSetting)owner.X3OJsK8Xiux).WeChat_Token_WbHttpRequest(Texts.Get(148764), data, "");
					bool succeeded = false;
					if (string.Compare(Texts.Get(26806), response) == 0)
						return;

					JObject result = JsonConvert.DeserializeObject(response) as JObject;
					if (result == null)
					{
						Form.BeginInvoke(new Action(owner.nFhJsvJTYbA));
						return;
					}

					if (!CheckData.Check_Bool(result[Texts.Get(26832)]))
						succeeded = true;

					if (!Form.IsHandleCreated || Form.IsDisposed)
						return;

					if (succeeded)
						Form.BeginInvoke(new Action(owner.gnnJsNXqZ5g));
					else
						Form.BeginInvoke(new Action(owner.vH3JsarunM2));
				}
				catch (Exception ex)
				{
					LogHelper.Log(Texts.Get(149442) + ex.ToString());
				}
			}
		}

		private sealed partial class ExtraRequest
		{
			public JObject data;
			public LA7bAumYIfvGmTXSet1 owner;
		}
	}
}
