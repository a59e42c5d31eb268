/*
 * Lets a Chromium page hosted in the share-material form call three .NET functions: one to page
 * through a material list, one to send a request, and one to pick a material and close the form
 * with DialogResult.OK. Both request handlers parse the page's first argument as JSON and check
 * the form's AppID. They then run the HTTP work on a thread-pool thread through
 * Action.BeginInvoke. The worker adds the cached MP access token and the AppID, calls the form's
 * WeChatProgramClientHttpRequest, and marshals the result back with Form.BeginInvoke, where
 * ExecuteJavascript hands it to the page.
 */
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
	public partial class JsWeAppShareMaterialObject : JSObject
	{
		/// <summary>
		/// Binds each page-callable function name, taken from the string table, to its handler; the
		/// page invokes them by those names.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal JsWeAppShareMaterialObject(frmWeAppShareMaterial frm)
		{
			RunStartupHook(this);
			this.shareMaterialForm = frm;
			this.AddFunction(LookupString(132376)).Execute += new CfrV8HandlerExecuteEventHandler(this.OnGetMaterialList);
			this.AddFunction(LookupString(132396)).Execute += new CfrV8HandlerExecuteEventHandler(this.OnSendRequest);
			this.AddFunction(LookupString(132418)).Execute += new CfrV8HandlerExecuteEventHandler(this.OnSelectMaterial);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSendRequest(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				// Only the first argument is read, and it must be a JSON object string; anything
				// else returns silently or is logged by the catch.
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				TokenRequestContext context = new TokenRequestContext();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data == null)
				{
					return;
				}
				// Only an empty string stops the call here; a null AppID passes this check.
				if (this.shareMaterialForm.AppID == "")
				{
					return;
				}
				// Delegate.BeginInvoke queues the work on the thread pool, so this handler returns
				// to the page at once and the reply arrives later as script.
				new Action(context.RunTokenRequest).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogHelper.Log(LookupString(134228) + ex.ToString());
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnGetMaterialList(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				MaterialRequestContext context = new MaterialRequestContext();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data == null)
				{
					return;
				}
				if (this.shareMaterialForm.AppID == "")
				{
					return;
				}
				new Action(context.BuildMaterialRequest).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogHelper.Log(LookupString(134294) + ex.ToString());
			}
		}

		/// <summary>
		/// Parses a raw reply and appends a boolean under LookupString(7436). It is true only when
		/// the reply differs from the LookupString(25788) string and its error flag reads false. A
		/// reply equal to that string yields an empty JObject with false and runs no script.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private JObject CheckResponse(string response)
		{
			bool success = false;
			JObject result = null;
			string errorMessage = string.Empty;
			if (string.Compare(LookupString(25788), response) != 0)
			{
				result = JsonConvert.DeserializeObject(response) as JObject;
				if (!CheckData.Check_Bool(result[LookupString(25814)]))
				{
					success = true;
				}
				else
				{
					errorMessage = CheckData.Check_String(result[LookupString(25832)]);
					// Fetched before the branch but used only by the final else, as the fallback
					// message.
					string sessionValue = AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
					if (result[LookupString(25832)].ToString() == LookupString(47788))
					{
						this.shareMaterialForm.Chromium.ExecuteJavascript(LookupString(134370) + AppContextProvider.RuntimeHelper.Bi2GjVPKF4() + LookupString(7358));
					}
					else if (result[LookupString(25832)].ToString() == LookupString(104166))
					{
						this.shareMaterialForm.Chromium.ExecuteJavascript(LookupString(134370) + AppContextProvider.RuntimeHelper.HtS81wVE48() + LookupString(7358));
					}
					else if (result[LookupString(25832)].ToString() == LookupString(112966))
					{
						this.shareMaterialForm.Chromium.ExecuteJavascript(LookupString(134370) + AppContextProvider.RuntimeHelper.oxs8QnRQ6Z() + LookupString(7358));
					}
					else if (result[LookupString(25832)].ToString() == LookupString(113066))
					{
						// For this error code the cached MP access token is also reset before the
						// message is shown.
						SettingCacheManager.ResetMPAccessToken();
						this.shareMaterialForm.Chromium.ExecuteJavascript(LookupString(134370) + AppContextProvider.RuntimeHelper.Ur7GXqiOax() + LookupString(7358));
					}
					else
					{
						this.shareMaterialForm.Chromium.ExecuteJavascript(LookupString(134370) + sessionValue + LookupString(7358));
					}
					LogHelper.Log(LookupString(134444) + errorMessage);
				}
			}
			if (result == null)
			{
				result = new JObject();
			}
			// JObject.Add throws if the parsed reply already carries this key.
			result.Add(LookupString(7436), success);
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnSelectMaterial(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JObject material = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (material == null)
				{
					return;
				}
				// MediaContent is set before DialogResult and Close so that whoever opened the
				// dialog can read it once it returns OK.
				this.shareMaterialForm.MediaContent = CheckData.Check_String(material[LookupString(132520)]);
				this.shareMaterialForm.DialogResult = DialogResult.OK;
				this.shareMaterialForm.Close();
			}
			catch (Exception ex)
			{
				LogHelper.Log(LookupString(132548) + ex.ToString());
			}
		}

		/// <summary>
		/// ShowRequestFailed and ShowRequestError run the same script; both are queued with
		/// Form.BeginInvoke so they touch the browser on the UI thread.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowRequestFailed()
		{
			this.shareMaterialForm.Chromium.ExecuteJavascript(LookupString(134370) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowRequestError()
		{
			this.shareMaterialForm.Chromium.ExecuteJavascript(LookupString(134370) + AppContextProvider.RuntimeHelper.vXSGGJoHLZ() + LookupString(7358));
		}

		/// <summary>
		/// Every key, script fragment and message in this class is fetched through this index
		/// lookup.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string LookupString(int index)
		{
			return global::StringTable.ResourceLookup.GDW0hjWIw4Y(index);
		}

		/// <summary>
		/// Carries the parsed page JSON and its owner onto the worker thread for the send request.
		/// </summary>
		private sealed class TokenRequestContext
		{
			public JObject data;

			public JsWeAppShareMaterialObject Owner;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void RunTokenRequest()
			{
				ResponseContext response = new ResponseContext();
				response.TokenState = this;
				TokenItem mpAccessToken = SettingCacheManager.GetMPAccessToken(true);
				if (mpAccessToken == null)
				{
					return;
				}
				// The token and AppID are added into the page's own JSON object, so a page that
				// already sent these keys makes Add throw on the worker thread.
				this.data.Add(LookupString(10740), mpAccessToken.token);
				this.data.Add(LookupString(8346), this.Owner.shareMaterialForm.AppID);
				string result = this.Owner.shareMaterialForm.WeChatProgramClientHttpRequest(LookupString(186368), this.data, "");
				response.ResponseJson = null;
				if (string.Compare(LookupString(25788), result) != 0)
				{
					response.ResponseJson = JsonConvert.DeserializeObject(result) as JObject;
				}
				// Checked after the blocking HTTP call because the form may have closed meanwhile,
				// and BeginInvoke on a disposed or handleless form throws.
				if (!this.Owner.shareMaterialForm.IsHandleCreated || this.Owner.shareMaterialForm.IsDisposed)
				{
					return;
				}
				if (response.ResponseJson == null)
				{
					this.Owner.shareMaterialForm.BeginInvoke(new Action(this.Owner.ShowRequestFailed));
					return;
				}
				// A missing error flag reads as null, which Convert.ToBoolean turns into false, so
				// the reply is treated as a success.
				if (Convert.ToBoolean(response.ResponseJson[LookupString(25814)]))
				{
					this.Owner.shareMaterialForm.BeginInvoke(new Action(this.Owner.ShowRequestError));
				}
				else
				{
					this.Owner.shareMaterialForm.BeginInvoke(new Action(response.SendShareResult));
				}
			}
		}

		/// <summary>
		/// Holds the parsed reply alongside the request state so SendShareResult can run later on
		/// the UI thread.
		/// </summary>
		private sealed class ResponseContext
		{
			public JObject ResponseJson;

			public TokenRequestContext TokenState;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void SendShareResult()
			{
				// The script receives the reply's LookupString(25868) field and the
				// LookupString(12740) value from the original page request.
				this.TokenState.Owner.shareMaterialForm.Chromium.ExecuteJavascript(LookupString(427520) + this.ResponseJson[LookupString(25868)].ToString() + LookupString(11664) + CheckData.Check_String(this.TokenState.data[LookupString(12740)]) + LookupString(7358));
			}
		}

		/// <summary>
		/// Carries the page's paging request and owner onto the worker thread for the list call.
		/// </summary>
		private sealed class MaterialRequestContext
		{
			public JObject data;

			public JsWeAppShareMaterialObject Owner;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void BuildMaterialRequest()
			{
				MaterialPageContext page = new MaterialPageContext();
				page.RequestState = this;
				TokenItem mpAccessToken = SettingCacheManager.GetMPAccessToken(true);
				if (mpAccessToken == null)
				{
					return;
				}
				string appId = this.Owner.shareMaterialForm.AppID;
				page.media_type = CheckData.Check_String(this.data[LookupString(8360)]);
				string queryValue = CheckData.Check_String(this.data[LookupString(41170)]);
				page.pagecount = CheckData.Check_Int(this.data[LookupString(415738)]);
				// A missing or zero page size falls back to 15.
				page.pagecount = page.pagecount == 0 ? 15 : page.pagecount;
				page.pageindex = CheckData.Check_Int(this.data[LookupString(415760)]);
				string extraValue = CheckData.Check_String(this.data[LookupString(95352)]);
				JObject request = new JObject();
				// Sends a zero-based offset rather than the page number, e.g. pageindex 3 with
				// pagecount 15 gives 30; pageindex 1 gives 0, and pageindex 0 gives -15.
				request.Add(LookupString(415760), (page.pageindex - 1) * page.pagecount);
				request.Add(LookupString(2002), page.pagecount);
				request.Add(LookupString(8346), appId);
				request.Add(LookupString(10740), mpAccessToken.token);
				request.Add(LookupString(8360), page.media_type);
				request.Add(LookupString(41170), queryValue);
				request.Add(LookupString(95352), extraValue);
				page.RawResponse = this.Owner.shareMaterialForm.WeChatProgramClientHttpRequest(LookupString(426722), request, "");
				// Same check as in RunTokenRequest: no UI marshal once the form has closed or has
				// no handle.
				if (!this.Owner.shareMaterialForm.IsHandleCreated || this.Owner.shareMaterialForm.IsDisposed)
				{
					return;
				}
				this.Owner.shareMaterialForm.BeginInvoke(new Action(page.SendMaterialPage));
			}
		}

		/// <summary>
		/// Keeps the paging values so the page can be told which page it received and how many
		/// exist.
		/// </summary>
		private sealed class MaterialPageContext
		{
			public string RawResponse;

			public int pagecount;

			public int pageindex;

			public string media_type;

			public MaterialRequestContext RequestState;

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal void SendMaterialPage()
			{
				// Runs on the UI thread, so any error script CheckResponse runs reaches the
				// browser directly; on failure nothing more is sent.
				JObject response = this.RequestState.Owner.CheckResponse(this.RawResponse);
				bool success = CheckData.Check_Bool(response[LookupString(7436)]);
				if (!success)
				{
					return;
				}
				JObject content = JsonConvert.DeserializeObject<JObject>(response[LookupString(25868)].ToString());
				int total = CheckData.Check_Int(content[LookupString(415838)]);
				// Rounds up so a partial last page counts, e.g. total 31 with pagecount 15 gives
				// 2.07, then 3; a total of 0 gives 0.
				int pageTotal = (int)Math.Ceiling((double)total / (double)this.pagecount);
				// Passes the raw content, current page, page total, item total, media type and
				// page size to the page script in that order.
				this.RequestState.Owner.shareMaterialForm.Chromium.ExecuteJavascript(LookupString(427594) + response[LookupString(25868)].ToString() + LookupString(444) + this.pageindex + LookupString(444) + pageTotal + LookupString(444) + total + LookupString(444) + this.media_type + LookupString(11664) + this.pagecount + LookupString(7358));
			}
		}
	}
}
