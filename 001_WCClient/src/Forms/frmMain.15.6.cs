/*
 * Sends session transfers, visitor transfers and session loads to the server as HTTP requests,
 * each built from a parameter dictionary and a URL assembled from the configured server address
 * and account ID. Each worker makes its request on the thread that calls it, then queues a
 * follow-up on a form control's UI thread with BeginInvoke. LoadSessions hands its outcome to that
 * follow-up through a dn instance holding success and jData, which ShowResult reads on the UI
 * thread.
 */
using System;
using System.Collections.Generic;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		/// <summary>
		/// Looks up a string by numeric id; every parameter name, URL part, request argument and
		/// log prefix in these methods comes from it.
		/// </summary>
		private static string GetText(int id)
		{
			return (string)mjeLm5oh1uTCDAMHdRb.GApNEGoBLdaXiMr7N4c.znZTgQ5dIV7(id);
		}

		private sealed partial class dj
		{
			internal void TransferSession()
			{
				try
				{
					// Keys come from GetText, so Dictionary.Add throws if two ids resolve to the
					// same string.
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					dictionary.Add(GetText(8346), session.sessionid.ToString());
					dictionary.Add(GetText(8280), visitorid);
					dictionary.Add(GetText(379262), targetoperatorid.ToString());
					dictionary.Add(GetText(55960), remark);
					// Joins the server URL, two fixed parts, the account ID and the current tick
					// count, so the URL changes between calls.
					object[] array = new object[5];
					array[0] = Config.ServerURL;
					array[1] = GetText(88192);
					array[2] = Config.AccountID;
					array[3] = GetText(10480);
					array[4] = DateTime.Now.Ticks;
					string text = string.Concat(array);
					string text2 = RequestCommon.HttpGetData(text, GetText(379298), dictionary);
					// The response is parsed as JSON only when it differs from this fixed string;
					// when they are equal, no parsing happens.
					if (string.Compare(GetText(26806), text2) != 0)
					{
						JObject jObject = JsonConvert.DeserializeObject(text2) as JObject;
						bool failed = !Common.CheckData.Check_Bool(jObject[GetText(26832)]);
					}
					// BeginInvoke needs a created window handle, so the callback is skipped when
					// the control has none or has been disposed.
					if (ccs.IsHandleCreated && !ccs.IsDisposed)
					{
						ccs.BeginInvoke(new Action(frmMain.bb.byd.byv));
					}
				}
				catch (Exception ex)
				{
					// An exception from the request or the parsing ends up here, so the UI
					// callback is not queued and only a log entry is written.
					Common.LogHelper.Log(GetText(379326) + ex.ToString());
				}
			}
		}

		private sealed partial class dk
		{
			internal void TransferVisitor()
			{
				try
				{
					Dictionary<string, string> dictionary = new Dictionary<string, string>();
					dictionary.Add(GetText(8280), visitorid);
					dictionary.Add(GetText(379262), targetoperatorid.ToString());
					dictionary.Add(GetText(55960), remark);
					dictionary.Add(GetText(165592), targeturl);
					dictionary.Add(GetText(379372), targetaccountid.ToString());
					object[] array = new object[5];
					array[0] = Config.ServerURL;
					array[1] = GetText(88192);
					array[2] = Config.AccountID;
					array[3] = GetText(10480);
					array[4] = DateTime.Now.Ticks;
					string text = string.Concat(array);
					string text2 = RequestCommon.HttpGetData(text, GetText(379406), dictionary);
					if (string.Compare(GetText(26806), text2) != 0)
					{
						JObject jObject = JsonConvert.DeserializeObject(text2) as JObject;
						bool failed = !Common.CheckData.Check_Bool(jObject[GetText(26832)]);
					}
					if (ccu.IsHandleCreated && !ccu.IsDisposed)
					{
						ccu.BeginInvoke(new Action(frmMain.bb.byd.byw));
					}
				}
				catch (Exception ex)
				{
					Common.LogHelper.Log(GetText(379432) + ex.ToString());
				}
			}
		}

		private sealed partial class dl
		{
			internal void LoadSessions()
			{
				// result is shared with the UI thread, where ShowResult reads it after this method
				// queues it.
				dn result = new dn();
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				dictionary.Add(GetText(379476), sessionids);
				object[] array = new object[5];
				array[0] = Config.ServerURL;
				array[1] = GetText(88192);
				array[2] = Config.AccountID;
				array[3] = GetText(10480);
				array[4] = DateTime.Now.Ticks;
				string text = string.Concat(array);
				string text2 = RequestCommon.HttpGetData(text, GetText(379500), dictionary);
				// With these defaults, a response equal to the fixed string leaves success false
				// and jData null.
				result.success = false;
				result.jData = null;
				if (string.Compare(GetText(26806), text2) != 0)
				{
					result.jData = JsonConvert.DeserializeObject(text2) as JObject;
					// success becomes true only when Check_Bool returns false for the flag field.
					if (!Common.CheckData.Check_Bool(result.jData[GetText(26832)]))
					{
						result.success = true;
					}
				}
				// This method has no try/catch, so a request or parse error propagates to the
				// caller and ShowResult is never queued.
				if (ccw.IsHandleCreated && !ccw.IsDisposed)
				{
					ccw.BeginInvoke(new Action(result.ShowResult));
				}
			}
		}

		private sealed partial class dn
		{
			internal void ShowResult()
			{
				if (!success)
				{
					return;
				}
				// Reached only when success is true, which means jData was parsed.
				JObject data = jData[GetText(26886)] as JObject;
				bool hasData = data.Count > 0;
			}
		}
	}
}
