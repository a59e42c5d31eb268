/*
 * Exposes media actions to page script. Each handler parses the first V8 argument as a JSON
 * object. Most handlers then pass that object to their own state object, whose Run method does the
 * work on a thread-pool thread, so the browser callback returns at once. Owner and data are both
 * assigned before Run is queued. SaveMediaToFile2 also asks the user for a target path before
 * queuing, while DownloadMediaToFile downloads and writes the file inline and then notifies
 * settingForm on its UI thread.
 */
using System;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.IO;
using System.Windows.Forms;
using System.Net;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : Chromium.WebBrowser.JSObject
    {
        /// <summary>
        /// Returns nothing to the page. A missing argument, a null parse result or an empty
        /// required value ends the call quietly, without a log entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SendMediaMessage(object sender, CfrV8HandlerExecuteEventArgs e) {
            try {
                // Only the first argument is read; any further ones are ignored.
                if (e.Arguments != null && e.Arguments.Length != 0) {
                    // Each call gets its own state object carrying the owner and the payload.
                    SendMediaState state = new SendMediaState();
                    state.Owner = this;
                    // The argument is stringified and parsed as JSON. The JSON text null yields
                    // null and is caught by the next check, while text that is not a JSON object
                    // throws and is logged below.
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) {
                        return;
                    }
                    // If the key is absent, the indexer returns null and ToString throws, so that
                    // case is logged by the catch. A JSON null or empty string value gives an
                    // empty string and returns quietly.
                    if (string.IsNullOrEmpty(state.data[GetString(8346)].ToString())) {
                        return;
                    }
                    // BeginInvoke queues Run on a thread-pool thread and EndInvoke is never
                    // called, so exceptions inside Run are not caught here and the page gets no
                    // result.
                    new Action(state.Run).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                // A per-handler prefix is followed by the full exception text.
                WriteLog(GetString(163140) + ex.ToString());
            }
        }

        /// <summary>
        /// Same validation and queuing path as SendMediaMessage; only the state type and log prefix
        /// differ.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShareMediaToSession(object sender, CfrV8HandlerExecuteEventArgs e) {
            try {
                if (e.Arguments != null && e.Arguments.Length != 0) {
                    ShareMediaState state = new ShareMediaState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[GetString(8346)].ToString())) {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                WriteLog(GetString(163210) + ex.ToString());
            }
        }

        /// <summary>
        /// Same path as SendMediaMessage, with ForwardMediaState doing the work.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ForwardMedia(object sender, CfrV8HandlerExecuteEventArgs e) {
            try {
                if (e.Arguments != null && e.Arguments.Length != 0) {
                    ForwardMediaState state = new ForwardMediaState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[GetString(8346)].ToString())) {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                WriteLog(GetString(163274) + ex.ToString());
            }
        }

        /// <summary>
        /// Same path as SendMediaMessage, with TimelineMediaState doing the work.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ShareMediaToTimeline(object sender, CfrV8HandlerExecuteEventArgs e) {
            try {
                if (e.Arguments != null && e.Arguments.Length != 0) {
                    TimelineMediaState state = new TimelineMediaState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[GetString(8346)].ToString())) {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                WriteLog(GetString(163344) + ex.ToString());
            }
        }

        /// <summary>
        /// Same path as SendMediaMessage, with FavoriteMediaState doing the work.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void FavoriteMedia(object sender, CfrV8HandlerExecuteEventArgs e) {
            try {
                if (e.Arguments != null && e.Arguments.Length != 0) {
                    FavoriteMediaState state = new FavoriteMediaState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[GetString(8346)].ToString())) {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                WriteLog(GetString(163408) + ex.ToString());
            }
        }

        /// <summary>
        /// Same path as SendMediaMessage, with UploadMediaState doing the work.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void UploadMedia(object sender, CfrV8HandlerExecuteEventArgs e) {
            try {
                if (e.Arguments != null && e.Arguments.Length != 0) {
                    UploadMediaState state = new UploadMediaState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[GetString(8346)].ToString())) {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                WriteLog(GetString(163408) + ex.ToString());
            }
        }

        /// <summary>
        /// The key only has to exist, so any value passes, even an empty one. The save path is
        /// chosen on the calling thread before anything is queued, and cancelling the dialog ends
        /// the call with no work started.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void SaveMediaToFile2(object sender, CfrV8HandlerExecuteEventArgs e) {
            try {
            if (e.Arguments == null || e.Arguments.Length == 0) {
                return;
            }
            SaveMediaState state = new SaveMediaState();
            state.Owner = this;
            state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
            // A missing key returns quietly here because the indexer result is compared with null
            // rather than dereferenced.
            if (state.data == null || state.data[GetString(163472)] == null) {
                return;
            }
            // The dialog is modal, so this handler waits until the user chooses a path or cancels.
            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Filter = GetMediaFileFilter();
            // The suggested name is the result of GetDefaultFileName followed by a fixed suffix.
            dialog.FileName = GetDefaultFileName() + GetString(35810);
            if (dialog.ShowDialog() != DialogResult.OK) {
                return;
            }
            // The path is stored before BeginInvoke so the state object is fully populated when
            // Run starts on the other thread.
            state.filename = dialog.FileName;
            new Action(state.Run).BeginInvoke(null, null);
            } catch (Exception ex) {
                // Logged without the prefix the other handlers add.
                WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// All the work happens synchronously on the calling thread: the dialog, the download and
        /// the file write finish before it returns. No required field is checked, so a missing URL
        /// key makes ToString throw, which is logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void DownloadMediaToFile(object sender, CfrV8HandlerExecuteEventArgs e) {
            try {
                if (e.Arguments != null && e.Arguments.Length != 0) {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) {
                        return;
                    }
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = GetString(119474);
                    dialog.FilterIndex = 0;
                    // RestoreDirectory puts the process's current directory back after the dialog
                    // closes.
                    dialog.RestoreDirectory = true;
                    dialog.Title = GetString(119528);
                    dialog.FileName = GetString(119548);
                    if (dialog.ShowDialog() != DialogResult.OK) {
                        return;
                    }
                    string fileName = dialog.FileName;
                    // The URL is taken from the payload. A failed request throws from GetResponse
                    // before the target file is created, so nothing is written.
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(data[GetString(50440)].ToString());
                    Stream responseStream = request.GetResponse().GetResponseStream();
                    byte[] buffer = new byte[512];
                    // The first chunk is read before File.Create, so an error on that first read
                    // leaves no file behind.
                    int count = responseStream.Read(buffer, 0, buffer.Length);
                    FileStream fileStream = File.Create(fileName);
                    // Read may return fewer bytes than asked for, so each write uses count, and
                    // the loop ends when Read returns 0 at end of stream. For example, a 1300-byte
                    // body may arrive as writes of 512, 512 and 276 bytes.
                    while (count > 0) {
                        fileStream.Write(buffer, 0, count);
                        count = responseStream.Read(buffer, 0, buffer.Length);
                    }
                    // The file is closed before the UI is notified, so it is complete when the
                    // report runs.
                    fileStream.Close();
                    responseStream.Close();
                    // Invoke needs a created, undisposed window handle, so the notification is
                    // skipped when settingForm is not ready or already disposed.
                    if (!settingForm.IsHandleCreated || settingForm.IsDisposed) {
                        return;
                    }
                    // Invoke runs ReportMediaVideoOutput on settingForm's UI thread and blocks
                    // this handler until it finishes.
                    settingForm.Invoke(new Action(ReportMediaVideoOutput));
                }
            } catch (Exception ex) {
                WriteLog(GetString(163502) + ex.ToString());
            }
        }

        /// <summary>
        /// Same path as SendMediaMessage, with PreviewMediaState doing the work.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void PreviewMedia(object sender, CfrV8HandlerExecuteEventArgs e) {
            try {
                if (e.Arguments != null && e.Arguments.Length != 0) {
                    PreviewMediaState state = new PreviewMediaState();
                    state.Owner = this;
                    state.data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (state.data == null) {
                        return;
                    }
                    if (string.IsNullOrEmpty(state.data[GetString(8346)].ToString())) {
                        return;
                    }
                    new Action(state.Run).BeginInvoke(null, null);
                }
            } catch (Exception ex) {
                WriteLog(GetString(163568) + ex.ToString());
            }
        }
    }
}
