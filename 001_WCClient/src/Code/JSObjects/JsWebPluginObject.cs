/*
 * Bridges calls from page script in the embedded Chromium browser to native work: each handler
 * reads the first script argument, parses it as JSON (or takes it as a plain string), and copies
 * the fields it needs into a per-call context object with Owner set to this instance. The
 * context's Run is then started on a thread-pool thread through delegate BeginInvoke, so the
 * browser callback returns without waiting for that work. Parse or field errors are caught and
 * logged, and in that case Run is never started. Exceptions thrown inside Run happen after these
 * try blocks have exited, so they do not reach these catch blocks.
 */
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Web;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
	public partial class JsWebPluginObject : JSObject
	{
		private void OnAppInfoSubmitted(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				AppInfoContext context = new AppInfoContext();
				context.Owner = this;
				// A JSON null literal deserializes to null, which skips the work below; text that
				// is not JSON throws and is logged.
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data != null)
				{
					// Indexing a missing key returns null, so ToString throws here; the catch logs
					// it and nothing is started.
					context.appkey = context.data["appkey"].ToString();
					context.appname = context.data["appname"].ToString();
					context.appurl = context.data["appurl"].ToString();
					// BeginInvoke is called with no callback and EndInvoke is never called, so the
					// result of Run is not observed here.
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.OnAppInfoSubmitted" + ex.ToString());
			}
		}

		private void OnAppNameAndUrlSubmitted(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				AppNameContext context = new AppNameContext();
				context.Owner = this;
				// Unlike the handler above, the parsed object is kept local and only the two
				// strings are handed over.
				JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (data != null)
				{
					context.appname = data["appname"].ToString();
					context.appurl = data["appurl"].ToString();
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.OnAppNameAndUrlSubmitted" + ex.ToString());
			}
		}

		private void OnAppKeySubmitted(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				AppKeyContext context = new AppKeyContext();
				context.Owner = this;
				JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (data != null)
				{
					context.appkey = data["appkey"].ToString();
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.OnAppKeySubmitted" + ex.ToString());
			}
		}

		private void OnDeferredActionRequested(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			// The script arguments are ignored, and this is the only handler with no try/catch
			// around its body.
			new Action(LoadPageData).BeginInvoke(null, null);
		}

		private void OnPayloadReceivedFirst(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				DataContextOne context = new DataContextOne();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data != null)
				{
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsCheckWebPlugin" + ex.ToString());
			}
		}

		private void OnPayloadReceivedSecond(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				DataContextTwo context = new DataContextTwo();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data != null)
				{
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsUpdateWebPlugin" + ex.ToString());
			}
		}

		private void OnPayloadReceivedThird(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				DataContextThree context = new DataContextThree();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data != null)
				{
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsDelWebPlugin" + ex.ToString());
			}
		}

		private void OnParamListReceived(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				ParamListContext context = new ParamListContext();
				context.Owner = this;
				// Expects a JSON array; a JSON object here fails to convert, and the failure is
				// logged.
				context.paramlist = JsonConvert.DeserializeObject<JArray>(e.Arguments[0].ToString());
				if (context.paramlist != null)
				{
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsInvokeNativePlugin" + ex.ToString());
			}
		}

		private void OnPayloadReceivedFourth(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				DataContextFour context = new DataContextFour();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data != null)
				{
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsInvokeNativePlugin" + ex.ToString());
			}
		}

		private void OnPayloadReceivedFifth(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				DataContextFive context = new DataContextFive();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data != null)
				{
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsInvokeNativePlugin" + ex.ToString());
			}
		}

		private void ShowSaveFileDialog(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				SaveFileContext context = new SaveFileContext();
				context.Owner = this;
				context.url = e.Arguments[0].ToString();
				// An empty first argument ends the call before any dialog is shown.
				if (string.IsNullOrEmpty(context.url))
					return;
				// The URL arrives percent-encoded, for example "a%20b" becomes "a b" before it is
				// stored.
				context.url = HttpUtility.UrlDecode(context.url);
				SaveFileDialog saveDialog = new SaveFileDialog();
				saveDialog.Filter = "All files|*.*";
				saveDialog.InitialDirectory = Config.Get_LocalFolder;
				// The dialog is modal on the calling thread, and Run starts only after the user
				// confirms a file name.
				if (saveDialog.ShowDialog() != DialogResult.OK)
					return;
				// FilterIndex is 1-based, so with the single filter above it is 1.
				context.index = saveDialog.FilterIndex;
				context.savefile = saveDialog.FileName;
				new Action(context.Run).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsGetJsFile" + ex.ToString());
			}
		}

		private void ShowOpenFileDialog(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				OpenFileContext context = new OpenFileContext();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				// The "act" key is checked before the dialog opens, so a bad request never shows
				// the picker.
				if (context.data == null || context.data["act"] == null)
					return;
				OpenFileDialog openDialog = new OpenFileDialog();
				openDialog.Filter = Config.Style_Pic_Filter;
				if (openDialog.ShowDialog() != DialogResult.OK)
					return;
				context.filename = openDialog.FileName;
				context.fi = new FileInfo(context.filename);
				// The size check rejects only files strictly larger than the limit; a file exactly
				// at the limit passes.
				if (context.fi.Length > Config.Style_Pic_Size_Max)
				{
					// The message box is shown on the calling thread and the call ends, so Run is
					// not started for an oversized file.
					MessageBox.Show(InvokeHost.FindForm(), "The picture may not be larger than " + Config.Style_Pic_Size_Max_Text + ".");
					return;
				}
				// The action value is read only after the file has passed the size check.
				context.act = context.data["act"].ToString();
				new Action(context.Run).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsOpenFileDialog" + ex.ToString());
			}
		}

		private void OnSettingsPairReceived(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				// Unlike the other handlers, this one works synchronously on the calling thread
				// and starts no background work.
				JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				// Both "type" and "data" must be present; if either is missing, the call is
				// silently ignored without logging.
				if (data != null && data["type"] != null && data["data"] != null)
					DictUtil.UpadteDict(data["type"].ToString(), data["data"].ToString());
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsStylePicCallback" + ex.ToString());
			}
		}

		private void OnPayloadReceivedSixth(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				DataContextSix context = new DataContextSix();
				context.Owner = this;
				context.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
				if (context.data != null)
				{
					new Action(context.Run).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				LogUtil.WriteLog("JsWebPluginObject.JsUpdateWebPlugin" + ex.ToString());
			}
		}
	}
}
