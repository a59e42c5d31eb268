/*
 * Receives JavaScript calls from the embedded Chromium page and turns each one's first argument, a
 * JSON object, into a state object that performs the media work. Each handler sets the state's
 * Owner to this object and its data to the parsed JSON. Most handlers then hand state.Run to a
 * thread-pool thread and return at once. The two material handlers first show a modal
 * frmMPShareMaterial and, only if it closes with OK, run the state synchronously on settingForm's
 * UI thread.
 */
using System;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
	public partial class JsWeChatMediaObject: JSObject
	{
		/// <summary>
		/// Calls with no arguments are ignored; the try covers only parsing and scheduling, so an
		/// exception thrown later inside Run is not logged here.
		/// </summary>
		private void HandleShareMedia(object sender, CfrV8HandlerExecuteEventArgs e) {
			try {
				if (e.Arguments != null && e.Arguments.Length > 0) {
					MediaShareState2 state = new MediaShareState2();
					state.Owner = this;
					// The argument is rendered as text and parsed. A JSON literal null yields a
					// null JObject and an early return, while a JSON array or scalar makes the
					// deserializer throw, which lands in the catch below.
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null) return;
					// A missing file-name key makes the indexer return null, so ToString throws
					// and the call ends in the log rather than in this return. Only a present but
					// empty name is skipped silently.
					if (string.IsNullOrEmpty(state.data[c.keyFileName].ToString())) return;
					// The delegate's BeginInvoke queues Run on a pool thread and is never paired
					// with EndInvoke, so this handler returns before the media work finishes.
					new Action(state.Run).BeginInvoke(null, null);
				}
			} catch (Exception ex) {
				log.Error("JsWeChatMediaObject.HandleShareMedia: " + ex.ToString());
			}
		}

		/// <summary>
		/// Uses the same parse, validate and schedule sequence as HandleShareMedia, but with
		/// MediaUploadState2.
		/// </summary>
		private void HandleUploadMedia2(object sender, CfrV8HandlerExecuteEventArgs e) {
			try {
				if (e.Arguments != null && e.Arguments.Length > 0) {
					MediaUploadState2 state = new MediaUploadState2();
					state.Owner = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null) return;
					if (string.IsNullOrEmpty(state.data[c.keyFileName].ToString())) return;
					new Action(state.Run).BeginInvoke(null, null);
				}
			} catch (Exception ex) {
				log.Error("JsWeChatMediaObject.HandleUploadMedia2: " + ex.ToString());
			}
		}

		private void HandlePreviewMedia(object sender, CfrV8HandlerExecuteEventArgs e) {
			try {
				if (e.Arguments != null && e.Arguments.Length > 0) {
					MediaPreviewState2 state = new MediaPreviewState2();
					state.Owner = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null) return;
					if (string.IsNullOrEmpty(state.data[c.keyFileName].ToString())) return;
					new Action(state.Run).BeginInvoke(null, null);
				}
			} catch (Exception ex) {
				log.Error("JsWeChatMediaObject.HandlePreviewMedia: " + ex.ToString());
			}
		}

		private void HandlePickMedia(object sender, CfrV8HandlerExecuteEventArgs e) {
			try {
				if (e.Arguments != null && e.Arguments.Length > 0) {
					MediaPickState state = new MediaPickState();
					state.Owner = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null) return;
					if (string.IsNullOrEmpty(state.data[c.keyFileName].ToString())) return;
					new Action(state.Run).BeginInvoke(null, null);
				}
			} catch (Exception ex) {
				log.Error("JsWeChatMediaObject.HandlePickMedia: " + ex.ToString());
			}
		}

		private void HandleSaveMedia(object sender, CfrV8HandlerExecuteEventArgs e) {
			try {
				if (e.Arguments != null && e.Arguments.Length > 0) {
					MediaSaveState2 state = new MediaSaveState2();
					state.Owner = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null) return;
					if (string.IsNullOrEmpty(state.data[c.keyFileName].ToString())) return;
					new Action(state.Run).BeginInvoke(null, null);
				}
			} catch (Exception ex) {
				log.Error("JsWeChatMediaObject.HandleSaveMedia: " + ex.ToString());
			}
		}

		/// <summary>
		/// Has no empty file-name check; the dialog opens even for an empty name.
		/// </summary>
		private void HandleMaterialDialog(object sender, CfrV8HandlerExecuteEventArgs e) {
			try {
				if (e.Arguments != null && e.Arguments.Length > 0) {
					MediaFormState state = new MediaFormState();
					state.Owner = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null) return;
					state.frmmp = new frmMPShareMaterial();
					state.frmmp.SetFileName(state.data[c.keyFileName].ToString());
					// The explicit string conversion gives null for a missing key instead of
					// throwing, so content and send-to may be null, unlike the file name.
					state.frmmp.SetContent((string)state.data[c.keyContent]);
					state.frmmp.SetSendTo((string)state.data[c.keySendTo]);
					// Cancelling or closing the dialog any way other than OK drops the request
					// without running the state.
					if (state.frmmp.ShowDialog() != DialogResult.OK) {
						return;
					}
					// Invoke needs a live window handle. This guard skips the work instead of
					// letting Invoke throw when the settings form was never shown or has been
					// closed.
					if (!settingForm.IsHandleCreated || settingForm.IsDisposed) return;
					// Invoke blocks this handler until Run completes on the form's thread, so
					// state.frmmp, already closed, is still reachable from Run.
					settingForm.Invoke(new Action(state.Run));
				}
			} catch (Exception ex) {
				log.Error("JsWeChatMediaObject.HandleMaterialDialog: " + ex.ToString());
			}
		}

		/// <summary>
		/// Follows the same dialog flow as HandleMaterialDialog, but its state object is a
		/// MediaSendState.
		/// </summary>
		private void HandleMaterialSend(object sender, CfrV8HandlerExecuteEventArgs e) {
			try {
				if (e.Arguments != null && e.Arguments.Length > 0) {
					MediaSendState state = new MediaSendState();
					state.Owner = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null) return;
					state.frmmp = new frmMPShareMaterial();
					state.frmmp.SetFileName(state.data[c.keyFileName].ToString());
					state.frmmp.SetContent((string)state.data[c.keyContent]);
					state.frmmp.SetSendTo((string)state.data[c.keySendTo]);
					if (state.frmmp.ShowDialog() != DialogResult.OK) {
						return;
					}
					if (!settingForm.IsHandleCreated || settingForm.IsDisposed) return;
					settingForm.Invoke(new Action(state.Run));
				}
			} catch (Exception ex) {
				log.Error("JsWeChatMediaObject.HandleMaterialSend: " + ex.ToString());
			}
		}

		/// <summary>
		/// Follows the asynchronous pattern, with MediaQueryState receiving the parsed data.
		/// </summary>
		private void HandleMediaQuery(object sender, CfrV8HandlerExecuteEventArgs e) {
			try {
				if (e.Arguments != null && e.Arguments.Length > 0) {
					MediaQueryState state = new MediaQueryState();
					state.Owner = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null) return;
					if (string.IsNullOrEmpty(state.data[c.keyFileName].ToString())) return;
					new Action(state.Run).BeginInvoke(null, null);
				}
			} catch (Exception ex) {
				log.Error("JsWeChatMediaObject.HandleMediaQuery: " + ex.ToString());
			}
		}

		/// <summary>
		/// Follows the asynchronous pattern, with MediaNotifyState; a failure inside Run surfaces
		/// on the pool thread, not in this catch.
		/// </summary>
		private void HandleMediaNotify(object sender, CfrV8HandlerExecuteEventArgs e) {
			try {
				if (e.Arguments != null && e.Arguments.Length > 0) {
					MediaNotifyState state = new MediaNotifyState();
					state.Owner = this;
					state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
					if (state.data == null) return;
					if (string.IsNullOrEmpty(state.data[c.keyFileName].ToString())) return;
					new Action(state.Run).BeginInvoke(null, null);
				}
			} catch (Exception ex) {
				log.Error("JsWeChatMediaObject.HandleMediaNotify: " + ex.ToString());
			}
		}
	}
}
