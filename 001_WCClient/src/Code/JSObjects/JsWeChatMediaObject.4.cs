/*
 * Receives calls from page JavaScript through Chromium V8 handler events and turns each call into
 * background work on a nested request object. Each handler reads only the first argument, parses
 * its text as a JSON object and returns silently if the input fails a check. Otherwise it stores
 * this instance and the parsed data on a fresh request object and queues one of that object's
 * methods through Action.BeginInvoke, so the handler returns without waiting. All handlers except
 * ShowSaveMediaDialog catch exceptions and pass a prefixed message to IvHN2gdR3hMSnqTOniZx.
 * ShowSaveMediaDialog also asks the user for a target path before it queues its work.
 */
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
	public partial class JsWeChatMediaObject : JSObject
	{
		/// <summary>
		/// Shows a save dialog, records the chosen path on a SaveMediaRequest, and then queues ebd.
		/// It runs only when the parsed data contains its required field and the user confirms the
		/// dialog.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ShowSaveMediaDialog(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			// A new request object is created for each call, so one call's data, file name and
			// owner stay separate from another's.
			JsWeChatMediaObject.SaveMediaRequest request = new JsWeChatMediaObject.SaveMediaRequest();
			request.ebc = this;
			request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
			// Returns before any dialog appears when the argument text parses to null, for example
			// the JSON literal null, or when the required key is absent.
			if (request.data == null || request.data["HqVsGrButrzuKncE"] == null)
			{
				return;
			}
			// ShowDialog is modal, so this handler blocks on the calling thread until the user
			// closes the dialog.
			SaveFileDialog saveFileDialog = new SaveFileDialog();
			JsWeChatMediaObject.y8uyYvdRJtRW73uLdNy2(saveFileDialog, JsWeChatMediaObject.rDja93dRoyHseskGghH0());
			// The filter joins the string returned by EdHS5sdR1DZRXnyk2ADP with a literal suffix.
			saveFileDialog.Filter = string.Concat(JsWeChatMediaObject.EdHS5sdR1DZRXnyk2ADP(), "QX2iAIXeBmiSqzKv");
			// If the user cancels or closes the dialog, the call ends without running the request.
			if (saveFileDialog.ShowDialog() != DialogResult.OK)
			{
				return;
			}
			// The chosen path is stored on the request before the background method is queued.
			request.filename = saveFileDialog.FileName;
			// The IAsyncResult from BeginInvoke is discarded and EndInvoke is never called, so no
			// result or exception from ebd comes back here.
			new Action(request.ebd).BeginInvoke(null, null);
		}

		/// <summary>
		/// Queues ebh only when there is at least one argument, it parses to a JSON object, and the
		/// key field holds a non-empty value.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ValidateMediaArgs(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				// A null or empty argument list returns at once, before any JSON parsing.
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaQueryRequest request = new JsWeChatMediaObject.MediaQueryRequest();
				request.ebg = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				// A missing key converts to an empty string, so absent and empty values are both
				// rejected. A numeric value such as 0 converts to "0" and passes.
				if (string.IsNullOrEmpty(Convert.ToString(request.data["e7cszS8FwFMlUOu6"])))
				{
					return;
				}
				new Action(request.ebh).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				// Exceptions from parsing or dispatch are logged through IvHN2gdR3hMSnqTOniZx as a
				// literal prefix plus ex.ToString(). They are not rethrown, so the browser
				// callback never sees them.
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}

		/// <summary>
		/// Applies the same three checks as ValidateMediaArgs, then queues ebn on a
		/// MediaInfoRequest.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMediaSaveAsync(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaInfoRequest request = new JsWeChatMediaObject.MediaInfoRequest();
				request.ebm = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				if (string.IsNullOrEmpty(Convert.ToString(request.data["e7cszS8FwFMlUOu6"])))
				{
					return;
				}
				// Returns as soon as ebn is queued; its completion is not awaited.
				new Action(request.ebn).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}

		/// <summary>
		/// Applies the same checks, then queues ebp on a MediaPreviewRequest.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMediaPreview4(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaPreviewRequest request = new JsWeChatMediaObject.MediaPreviewRequest();
				request.ebo = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				if (string.IsNullOrEmpty(Convert.ToString(request.data["e7cszS8FwFMlUOu6"])))
				{
					return;
				}
				new Action(request.ebp).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}

		/// <summary>
		/// Applies the same checks, then queues ebr on a MediaLoadRequest.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMediaLoad(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaLoadRequest request = new JsWeChatMediaObject.MediaLoadRequest();
				request.ebq = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				if (string.IsNullOrEmpty(Convert.ToString(request.data["e7cszS8FwFMlUOu6"])))
				{
					return;
				}
				new Action(request.ebr).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}

		/// <summary>
		/// Applies the same checks, then queues ebv on a MediaUploadRequest.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMediaUpload4(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaUploadRequest request = new JsWeChatMediaObject.MediaUploadRequest();
				request.ebu = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				if (string.IsNullOrEmpty(Convert.ToString(request.data["e7cszS8FwFMlUOu6"])))
				{
					return;
				}
				new Action(request.ebv).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}

		/// <summary>
		/// Applies the same checks, then queues ebx on a MediaDownloadRequest.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMediaDownload2(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaDownloadRequest request = new JsWeChatMediaObject.MediaDownloadRequest();
				request.ebw = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				if (string.IsNullOrEmpty(Convert.ToString(request.data["e7cszS8FwFMlUOu6"])))
				{
					return;
				}
				new Action(request.ebx).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}

		/// <summary>
		/// Applies the same checks, then queues ebz on a MediaShareRequest.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMediaShare(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaShareRequest request = new JsWeChatMediaObject.MediaShareRequest();
				request.eby = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				if (string.IsNullOrEmpty(Convert.ToString(request.data["e7cszS8FwFMlUOu6"])))
				{
					return;
				}
				new Action(request.ebz).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}

		/// <summary>
		/// Applies the same checks, then queues ecb on a MediaCropRequest.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMediaCrop(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaCropRequest request = new JsWeChatMediaObject.MediaCropRequest();
				request.eca = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				if (string.IsNullOrEmpty(Convert.ToString(request.data["e7cszS8FwFMlUOu6"])))
				{
					return;
				}
				new Action(request.ecb).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}

		/// <summary>
		/// Unlike the other handlers in this file, this one rejects only a missing argument or a
		/// null parse result. It does not check the key field, so ech is queued for any JSON
		/// object.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMediaRotate(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaRotateRequest request = new JsWeChatMediaObject.MediaRotateRequest();
				request.ecg = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				// The data reaches ech without any field having been checked.
				new Action(request.ech).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}

		/// <summary>
		/// Applies the same three checks, then queues ecl on a MediaCompressRequest.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void HandleMediaCompress(object sender, CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments == null || e.Arguments.Length == 0)
				{
					return;
				}
				JsWeChatMediaObject.MediaCompressRequest request = new JsWeChatMediaObject.MediaCompressRequest();
				request.eck = this;
				request.data = JsonConvert.DeserializeObject<JObject>(((object[])e.Arguments)[0].ToString());
				if (request.data == null)
				{
					return;
				}
				// As in the other handlers, an empty or missing key field stops the call before
				// any work is queued.
				if (string.IsNullOrEmpty(Convert.ToString(request.data["e7cszS8FwFMlUOu6"])))
				{
					return;
				}
				new Action(request.ecl).BeginInvoke(null, null);
			}
			catch (Exception ex)
			{
				JsWeChatMediaObject.IvHN2gdR3hMSnqTOniZx(string.Concat("OuQB80cpuQNGO2y1", ex.ToString()));
			}
		}
	}
}
