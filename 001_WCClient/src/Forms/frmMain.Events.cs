using Newtonsoft.Json;

namespace WCClient.Forms
{
	partial class frmMain
	{
		/// <summary>
		/// Single-line JSON is spliced between a script prefix and suffix, so the data arrives as a
		/// literal argument.
		/// </summary>
		private void SendDataToMainFrame(object data)
		{
			this.Chromium.Browser.GetFrame(StringTable.ResourceLookup.Get(19826)).ExecuteJavaScript(StringTable.ResourceLookup.Get(381976) + JsonConvert.SerializeObject(data, Formatting.None) + StringTable.ResourceLookup.Get(702));
		}

		private void SendDataToPage(object data)
		{
			this.ExecuteJavascript(StringTable.ResourceLookup.Get(382094) + JsonConvert.SerializeObject(data, Formatting.None) + StringTable.ResourceLookup.Get(702));
		}

		/// <summary>
		/// Targets a different named frame than the main-frame sender, with its own script prefix.
		/// </summary>
		private void SendDataToSubFrame(object data)
		{
			this.Chromium.Browser.GetFrame(StringTable.ResourceLookup.Get(19930)).ExecuteJavaScript(StringTable.ResourceLookup.Get(382146) + JsonConvert.SerializeObject(data, Formatting.None) + StringTable.ResourceLookup.Get(702));
		}
	}
}
