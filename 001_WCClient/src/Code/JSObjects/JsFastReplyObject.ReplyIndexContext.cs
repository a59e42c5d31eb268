/*
 * Fetches the account's quick-reply list from the server and pushes it into the embedded Chromium
 * browser. ReplyIndexContext.FetchReply performs a blocking HTTP GET, stores the parsed content on
 * the owner and builds a payload tagged with its index. It then hands a UiReplyState to the
 * settings form's UI thread, where SendReplyToBrowser runs script in the "fastReplyPanel" frame on
 * success or script in the main browser on failure.
 */
namespace WCClient.Code.JSObjects
{
	using Chromium.WebBrowser;
	using Newtonsoft.Json;
	using Newtonsoft.Json.Linq;
	using System;
	using System.Web;
	using System.Windows.Forms;
	using WCClient.Code.Common;
	using WCClient.Code.Models;

	public partial class JsFastReplyObject : JSObject
	{
		/// <summary>
		/// Result holder whose SendReply reads the owner through Helpers, so Helpers must be set
		/// before SendReply runs.
		/// </summary>
		private sealed class ReplyTypeResultState
		{
			public bool success;
			public JObject jData;
			public JsFastReplyObject.ReplyFilterContext Helpers;

			/// <summary>
			/// On success, sends only one field of jData to the panel frame and then runs a second
			/// script in the main browser; otherwise only the failure script runs.
			/// </summary>
			internal void SendReply()
			{
				JsFastReplyObject owner = this.Helpers.Owner;
				if (this.success)
				{
					owner.settingForm.Chromium.Browser.GetFrame("fastReplyPanel").ExecuteJavaScript(string.Concat(new object[] { GetResourceText(433810), JsonConvert.SerializeObject(this.jData[GetResourceText(25868)], Formatting.None), ");" }));
					owner.settingForm.Chromium.ExecuteJavascript(string.Concat(GetResourceText(135962), global::AppContextProvider.RuntimeHelper.OEbGBLQAyb(), GetResourceText(7358)));
				}
				else
				{
					string config = global::AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
					owner.settingForm.Chromium.ExecuteJavascript(string.Concat(GetResourceText(40680), config, GetResourceText(7358)));
				}
			}

			private static string GetResourceText(int id)
			{
				return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
			}
		}

		private sealed class ReplyIndexContext
		{
			public int index;
			public JsFastReplyObject Owner;

			/// <summary>
			/// Blocking network call followed by UI marshalling, so it is meant to run off the UI
			/// thread.
			/// </summary>
			internal void FetchReply()
			{
				try
				{
					UiReplyState state = new UiReplyState();
					state.Fetcher = this;
					// Ticks changes on every call, so each request URL is distinct and a cached
					// response is not reused.
					string url = Config.ServerURL + "reply/list?account_id=" + Config.AccountID + "&r=" + DateTime.Now.Ticks;
					string result = RequestCommon.HttpGetData(url, "UTF - 8", null);
					state.success = false;
					JObject data = null;
					state.data = null;
					// A response equal to this resource string is treated as no data and leaves
					// success false.
					if (string.Compare(GetResourceText(25788), result) != 0)
					{
						data = JsonConvert.DeserializeObject(result) as JObject;
						// Content is read only when this flag in the response parses as false.
						if (!CheckData.Check_Bool(data[GetResourceText(25814)]))
						{
							this.Owner.currentReply = JsonConvert.DeserializeObject<ReplyContent>(data[GetResourceText(25868)].ToString());
							state.success = true;
							state.data = new JObject();
							state.data.Add(GetResourceText(433896), this.index);
							state.data.Add(GetResourceText(433912), JToken.FromObject(this.Owner.currentReply.ReplyTypeList));
							state.data.Add(GetResourceText(433942), JToken.FromObject(this.Owner.currentReply.ReplyItemList));
						}
					}
					// BeginInvoke needs a live window handle, so a form that is not yet shown or
					// is already disposed gets no callback.
					if (this.Owner.settingForm.IsHandleCreated
						&& !this.Owner.settingForm.IsDisposed)
					{
						this.Owner.settingForm.BeginInvoke(new Action(state.SendReplyToBrowser));
					}
				}
				catch (Exception ex)
				{
					// Any failure, including JSON parsing, is logged here and the browser is never
					// notified.
					LogHelper.Log(GetResourceText(433972) + ex.ToString());
				}
			}

			private static string GetResourceText(int id)
			{
				return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
			}
		}

		private sealed class UiReplyState
		{
			public bool success;
			public JObject data;
			public JsFastReplyObject.ReplyIndexContext Fetcher;

			/// <summary>
			/// Runs on the UI thread after BeginInvoke, so both branches may touch the Chromium
			/// control directly.
			/// </summary>
			internal void SendReplyToBrowser()
			{
				JsFastReplyObject owner = this.Fetcher.Owner;
				if (this.success)
				{
					owner.settingForm.Chromium.Browser.GetFrame("fastReplyPanel").ExecuteJavaScript(string.Concat(new object[] { GetResourceText(434030), JsonConvert.SerializeObject(this.data, Formatting.None), ");" }));
				}
				else
				{
					owner.settingForm.Chromium.ExecuteJavascript(string.Concat(GetResourceText(40680), global::AppContextProvider.RuntimeHelper.Ur7GXqiOax(), GetResourceText(7358)));
				}
			}

			private static string GetResourceText(int id)
			{
				return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
			}
		}
	}
}
