using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
	public partial class frmMain : Formium
	{
		private void btnQuickScripts_Click()
		{
			try
			{
				JObject data = new JObject();
				List<DummyOperatorItem> lst = OperatorCacheManager.GetCacheList<DummyOperatorItem>(null, "");
				List<OperatorGroupItem> lstGroup = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
				data.Add(StringTable.Get(39454), JToken.FromObject(lst));
				data.Add(StringTable.Get(22726), JToken.FromObject(lstGroup));
				if (dics != null)
				{
					// Each dictionary entry becomes its own object with two named fields,
					// preserving dictionary enumeration order.
					JArray arr = new JArray();
					foreach (KeyValuePair<long, string> kv in dics)
					{
						JObject obj = new JObject();
						obj.Add(StringTable.Get(36186), kv.Key);
						obj.Add(StringTable.Get(37716), kv.Value);
						arr.Add(obj);
					}
					data.Add(StringTable.Get(382192), arr);
				}
				else
				{
					// Keep the key even without a dictionary so the page always receives it, with
					// a null value.
					data.Add(StringTable.Get(382192), null);
				}
				// Marshal the script call onto the UI thread; the exception handler below does not
				// cover the script call, which runs later.
				this.BeginInvoke(new Action(delegate ()
				{
					this.Chromium.Browser.GetFrame(StringTable.Get(19826)).ExecuteJavaScript(StringTable.Get(382270) + JsonConvert.SerializeObject(data, Formatting.None) + StringTable.Get(702));
				}));
			}
			catch (Exception ex) 
			{
				LogHelper.Log(StringTable.Get(382216) + ex.ToString());
			}
		}

		private void btnloginWx_Click()
		{
			// Unlike the quick-scripts handler, this calls the frame directly on the current
			// thread and has no exception handling.
			this.Chromium.Browser.GetFrame(StringTable.Get(19826)).ExecuteJavaScript(StringTable.Get(382042) + JsonConvert.SerializeObject(this.wsessions, Formatting.None) + StringTable.Get(702));
		}
	}
}
