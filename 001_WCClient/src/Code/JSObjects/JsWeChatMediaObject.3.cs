/*
 * Handles JavaScript calls from the embedded Chromium page by parsing the first argument as a JSON
 * object and routing it one of three ways. Template and poster handlers show a modal editor loaded
 * from the "content" field and, on OK, marshal the result onto settingForm's thread through
 * Invoke. Request, preview and action handlers need a non-empty "content" and pass the parsed
 * object to a worker method on a thread-pool thread. Save handlers need their media key, ask for a
 * path with a SaveFileDialog and write on a pool thread.
 */
using System;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
	public partial class JsWeChatMediaObject : Chromium.WebBrowser.JSObject
	{
		/// <summary>
		/// Parses the argument, opens frmMPTemplate with the "content" text and, when the user
		/// confirms, applies the edited template through ApplyTemplateEditorResult; cancelling
		/// changes nothing.
		/// </summary>
		private void OpenTemplateEditor(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					// Arguments[0] is expected to be a JSON object string such as
					// {"content":"..."}; text that is not a JSON object throws into the catch
					// below, while the JSON literal null yields a null object.
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (data == null)
						return;

					frmMPTemplate frmmp = new frmMPTemplate();
					frmmp.LoadJsonData((string)data["content"]);

					if(frmmp.ShowDialog() == DialogResult.OK) {
						// Invoke needs a live window handle, so the result is dropped when
						// settingForm has no handle yet or is disposed; Invoke blocks until
						// ApplyTemplateEditorResult finishes on settingForm's thread.
						if (settingForm.IsHandleCreated && !settingForm.IsDisposed)
						{
							settingForm.Invoke(new Action(() => ApplyTemplateEditorResult(frmmp, data)));
						}
					}
				}
			}
			catch (Exception ex)
			{
				// Shows the full exception text, stack trace included, through the localized
				// template.
				MessageBox.Show(I18N.GetNLSTemplate("发生错误，{0}。", ex.ToString()));
			}
		}

		/// <summary>
		/// Same flow as OpenTemplateEditor, but a confirmed dialog is applied by
		/// ApplyTemplateDialogResult.
		/// </summary>
		private void ShowTemplateDialog(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (data == null)
						return;

					frmMPTemplate frmmp = new frmMPTemplate();
					frmmp.LoadJsonData((string)data["content"]);

					if (frmmp.ShowDialog() == DialogResult.OK)
					{
						if (settingForm.IsHandleCreated && !settingForm.IsDisposed)
						{
							settingForm.Invoke(new Action(() => ApplyTemplateDialogResult(frmmp, data)));
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(I18N.GetNLSTemplate("发生错误，{0}。", ex.ToString()));
			}
		}

		/// <summary>
		/// Validates the request on the calling thread and leaves the work to ProcessMediaRequest2
		/// without waiting for it.
		/// </summary>
		private void HandleMediaRequest2(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (data == null)
						return;

					// A missing "content" casts to null, so both absent and empty values stop here
					// before any background work starts.
					if (string.IsNullOrEmpty((string)data["content"]))
						return;

					// Delegate BeginInvoke runs ProcessMediaRequest2 on a thread-pool thread and
					// returns at once; exceptions thrown there fall outside this catch.
					new Action(() => ProcessMediaRequest2(data)).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(I18N.GetNLSTemplate("发生错误，{0}。", ex.ToString()));
			}
		}

		private void SaveMediaToFile(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
			// Returns early only when the parsed object or its MediaFileKey entry is null.
			if (data == null || data[MediaFileKey] == null)
				return;

			SaveFileDialog dialog = new SaveFileDialog();
			dialog.InitialDirectory = GetSaveDirectory();
			// The suggested name joins GetMediaFileName with MediaFileExtension, inside the folder
			// from GetSaveDirectory.
			dialog.FileName = GetMediaFileName() + MediaFileExtension;

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				// The chosen path is copied to a local before the background write, so the worker
				// uses the value read on this thread.
				string filename = dialog.FileName;
				new Action(() => WriteMediaToFile(data, filename)).BeginInvoke(null, null);
			}
		}

		/// <summary>
		/// Mirrors SaveMediaToFile, keyed by MediaFileAsKey, naming the file with
		/// GetMediaFileNameAs and writing through WriteMediaFileAs.
		/// </summary>
		private void SaveMediaFileAs(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
			if (data == null || data[MediaFileAsKey] == null)
				return;

			SaveFileDialog dialog = new SaveFileDialog();
			dialog.InitialDirectory = GetSaveDirectory();
			dialog.FileName = GetMediaFileNameAs() + MediaFileExtension;

			if (dialog.ShowDialog() == DialogResult.OK)
			{
				string filename = dialog.FileName;
				new Action(() => WriteMediaFileAs(data, filename)).BeginInvoke(null, null);
			}
		}

		/// <summary>
		/// Poster counterpart of the template handlers: frmMPPoster edits "content", and
		/// ApplyPosterResult receives the form and the original data on settingForm's thread.
		/// </summary>
		private void ShowPosterDialog(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (data == null)
						return;

					frmMPPoster frmmp = new frmMPPoster();
					frmmp.LoadJsonData((string)data["content"]);

					if (frmmp.ShowDialog() == DialogResult.OK)
					{
						if (settingForm.IsHandleCreated && !settingForm.IsDisposed)
						{
							settingForm.Invoke(new Action(() => ApplyPosterResult(frmmp, data)));
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(I18N.GetNLSTemplate("发生错误，{0}。", ex.ToString()));
			}
		}

		/// <summary>
		/// After the same content check, ProcessMediaPreview runs on a pool thread and this handler
		/// returns without waiting.
		/// </summary>
		private void RequestMediaPreview(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (data == null)
						return;

					if (string.IsNullOrEmpty((string)data["content"]))
						return;

					new Action(() => ProcessMediaPreview(data)).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(I18N.GetNLSTemplate("发生错误，{0}。", ex.ToString()));
			}
		}

		/// <summary>
		/// Third frmMPTemplate entry point; it differs only in applying the result through
		/// ApplyTemplateWithDataResult.
		/// </summary>
		private void ShowTemplateWithData(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (data == null)
						return;

					frmMPTemplate frmmp = new frmMPTemplate();
					frmmp.LoadJsonData((string)data["content"]);

					if (frmmp.ShowDialog() == DialogResult.OK)
					{
						if (settingForm.IsHandleCreated && !settingForm.IsDisposed)
						{
							settingForm.Invoke(new Action(() => ApplyTemplateWithDataResult(frmmp, data)));
						}
					}
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(I18N.GetNLSTemplate("发生错误，{0}。", ex.ToString()));
			}
		}

		/// <summary>
		/// Dispatches ProcessMediaAction in the background once "content" is non-empty and sets no
		/// return value on e.
		/// </summary>
		private void RunMediaAction(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
		{
			try
			{
				if (e.Arguments != null && e.Arguments.Length > 0)
				{
					JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (data == null)
						return;

					if (string.IsNullOrEmpty((string)data["content"]))
						return;

					new Action(() => ProcessMediaAction(data)).BeginInvoke(null, null);
				}
			}
			catch (Exception ex)
			{
				MessageBox.Show(I18N.GetNLSTemplate("发生错误，{0}。", ex.ToString()));
			}
		}
	}
}
