/*
 * Connects requests from the browser page to work on the host side. Small state classes carry a
 * request's data and a reference back to the owning BrowserBridge2. They run a token request
 * through the browser host, then return the outcome in one of two ways: as script run in a browser
 * frame, or as a status method posted to the host control's UI thread with BeginInvoke.
 * PayloadState keeps the last payload in its owner's lastRequest, so a later call whose two
 * numeric fields are both zero can replay it without a new request. File names, names, request ids
 * and data values go through EscapeScriptText before being put into generated script.
 */
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Forms;

namespace BrowserBridge {

    internal partial class BrowserBridge2 : JSObject {

        private sealed partial class FileUploadState {
            /// <summary>
            /// These are thin typed wrappers: each one casts its object arguments to the concrete
            /// type and forwards the call. A wrong runtime type therefore throws
            /// InvalidCastException at the cast.
            /// </summary>
            internal static bool AlwaysTrue() {
                return true;
            }

            internal static bool AlwaysFalse() {
                return false;
            }

            internal static object LookupValue(int id) {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            /// <summary>
            /// The JObject string indexer returns null for a missing key instead of throwing.
            /// </summary>
            internal static object GetJsonProperty(object obj, object key) {
                return ((JObject)obj)[(string)key];
            }

            internal static object ValidateString(object value) {
                return CheckData.Check_String(value);
            }

            internal static object GetSafeFileName(object dialog) {
                return ((OpenFileDialog)dialog).SafeFileName;
            }

            /// <summary>
            /// Returns -1 when the character is absent, and passing that to Slice as a start throws
            /// ArgumentOutOfRangeException.
            /// </summary>
            internal static int FindLastIndex(object text, char value) {
                return ((string)text).LastIndexOf(value);
            }

            internal static object Slice(object text, int start, int length) {
                return ((string)text).Substring(start, length);
            }

            internal static object ToJToken(object value) {
                return (JToken)(string)value;
            }

            internal static void AddJsonProperty(object obj, object name, object value) {
                ((JObject)obj).Add((string)name, (JToken)value);
            }

            /// <summary>
            /// This comparison is culture-sensitive. A result of 0 means equal, and null sorts
            /// before any string.
            /// </summary>
            internal static int CompareStrings(object first, object second) {
                return string.Compare((string)first, (string)second);
            }

            /// <summary>
            /// Without a target type, Json.NET returns a JObject, a JArray or a primitive value, so
            /// callers use 'as JObject' to turn non-object responses into null.
            /// </summary>
            internal static object ParseJson(object text) {
                return JsonConvert.DeserializeObject((string)text);
            }

            internal static bool HasHandle(object control) {
                return ((Control)control).IsHandleCreated;
            }

            internal static bool IsControlDisposed(object control) {
                return ((Control)control).IsDisposed;
            }

            /// <summary>
            /// BeginInvoke queues the delegate on the control's thread and returns at once. It
            /// throws if the control's handle has not been created.
            /// </summary>
            internal static object InvokeOnControl(object control, object method) {
                return ((Control)control).BeginInvoke((Delegate)method);
            }

            /// <summary>
            /// Convert.ToBoolean maps null to false and parses "True" or "False" without regard to
            /// case. Any other string throws FormatException.
            /// </summary>
            internal static bool ToBool(object value) {
                return Convert.ToBoolean(value);
            }
        }

        /// <summary>
        /// Holds the per-request values that ScriptSender reads, and reaches the owning bridge
        /// through Context.Owner.
        /// </summary>
        private sealed class RequestContext {
            public string method;
            public string RequestId;
            public FileUploadState Context;
        }

        private sealed class ScriptSender {
            public string file;
            public string name;
            public RequestContext RequestInfo;

            /// <summary>
            /// Concatenates method, the escaped file, name and request id, and looked-up fragments
            /// between them into one script. It then runs that script in the frame found by a
            /// looked-up name.
            /// </summary>
            internal void SendFrameScript() {
                RequestInfo.Context.Owner.browserHost.Chromium.Browser.GetFrame(LookupText(18260)).ExecuteJavaScript(string.Concat(new string[] {
                    RequestInfo.method,
                    LookupText(421982),
                    EscapeScriptText(file),
                    LookupText(8610),
                    EscapeScriptText(name),
                    LookupText(8610),
                    EscapeScriptText(RequestInfo.RequestId),
                    LookupText(7358)
                }));
            }

            private static string LookupText(int id) {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class ConfigState {
            public JObject data;
            public BrowserBridge2 Owner;

            internal void ProcessWeChatToken() {
                try {
                    string response = Owner.browserHost.WeChat_Token_WbHttpRequest(LookupKey(140498), data, "");
                    // A response equal to this looked-up text ends the call, and the UI is not
                    // updated.
                    if (string.Compare(LookupKey(25788), response) == 0) {
                        return;
                    }
                    JObject result = JsonConvert.DeserializeObject(response) as JObject;
                    if (result == null) {
                        // A response that does not parse to a JSON object is reported through
                        // ReportUploadStatus on the UI thread.
                        Owner.browserHost.BeginInvoke(new Action(Owner.ReportUploadStatus));
                        return;
                    }
                    bool failed = !CheckData.Check_Bool(result[LookupKey(25814)]);
                    Control host = Owner.browserHost;
                    // Posting to a control that has no handle or is disposed would throw, so the
                    // outcome is dropped instead.
                    if (!host.IsHandleCreated || host.IsDisposed) {
                        return;
                    }
                    // The looked-up flag chooses the status: false posts ReportErrorMessage and
                    // true posts ReportConnectionStatus.
                    if (failed) {
                        host.BeginInvoke(new Action(Owner.ReportErrorMessage));
                    } else {
                        host.BeginInvoke(new Action(Owner.ReportConnectionStatus));
                    }
                } catch (Exception ex) {
                    // Exceptions from the request, from parsing or from posting are only logged,
                    // and no status reaches the UI.
                    LogHelper.Log(LookupKey(140714) + ex.ToString());
                }
            }

            private static string LookupKey(int id) {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class PayloadState {
            public JObject data;
            public BrowserBridge2 Owner;

            internal void RunPipeline() {
                try {
                    Owner.browserHost.Chromium.Browser.GetFrame(ResolveText(18260)).ExecuteJavaScript(ResolveText(431118));
                    // This is the replay path. If a payload is cached and both numeric fields are
                    // zero, the cached payload is sent again on the UI thread and no request is
                    // made. For example, fields 0 and 0L with lastRequest set go to PostPayload,
                    // while 0 and 5 fall through to a new request.
                    if (Owner.lastRequest != null && CheckData.Check_Int(data[ResolveText(431170)]) == 0 && AsLong(data[ResolveText(431206)]) == 0L) {
                        InvokeOnControl(Owner.browserHost, new Action(PostPayload));
                        return;
                    }
                    string response = Owner.browserHost.WeChat_Token_WbHttpRequest(ResolveText(140464), data, "");
                    if (CompareStrings(ResolveText(25788), response) == 0) {
                        return;
                    }
                    JObject result = ParseJson(response) as JObject;
                    if (result == null) {
                        InvokeOnControl(Owner.browserHost, new Action(Owner.SyncAccountOne));
                        return;
                    }
                    bool failed = !AsBool(result[ResolveText(25814)]);
                    if (!IsControlHandleCreated(Owner.browserHost) || IsControlDisposed(Owner.browserHost)) {
                        return;
                    }
                    // A true flag runs SyncAccountTwo and sends nothing to the page, so only a
                    // false flag reaches the payload handling below.
                    if (!failed) {
                        InvokeOnControl(Owner.browserHost, new Action(Owner.SyncAccountTwo));
                        return;
                    }
                    // The nested field holds JSON text, so it is parsed a second time. A
                    // non-object value ends the call quietly, while a missing field makes ToString
                    // throw, and the catch logs that.
                    JObject payload = ParseJson(result[ResolveText(25868)].ToString()) as JObject;
                    if (payload == null) {
                        return;
                    }
                    // Only a request with both fields zero refreshes the cache, so a replay serves
                    // the payload from the last such request.
                    if (CheckData.Check_Int(data[ResolveText(431170)]) == 0 && AsLong(data[ResolveText(431206)]) == 0L) {
                        Owner.lastRequest = payload;
                    }
                    // The payload is serialized compactly with the project's date converter and
                    // sent together with the escaped data value.
                    Owner.browserHost.Chromium.Browser.GetFrame(ResolveText(18260)).ExecuteJavaScript((string)ConcatObjectArray(new object[] {
                        ResolveText(431222),
                        SerializeJson(payload, Formatting.None, new JsonConverter[] { WCClient.Code.Consts.DateTimeConverter }),
                        ResolveText(11664),
                        EscapeScriptText(Convert.ToString(data[ResolveText(431288)])),
                        ResolveText(7358)
                    }));
                } catch (Exception ex) {
                    LogMessage(ConcatTexts(ResolveText(140786), ex.ToString()));
                }
            }

            /// <summary>
            /// Builds the same script as the end of RunPipeline, but from the cached lastRequest.
            /// RunPipeline queues it with BeginInvoke, so it runs on the host's UI thread.
            /// </summary>
            internal void PostPayload() {
                Owner.browserHost.Chromium.Browser.GetFrame(ResolveText(18260)).ExecuteJavaScript((string)ConcatObjectArray(new object[] {
                    ResolveText(431222),
                    SerializeJson(Owner.lastRequest, Formatting.None, new JsonConverter[] { WCClient.Code.Consts.DateTimeConverter }),
                    ResolveText(11664),
                    EscapeScriptText(Convert.ToString(data[ResolveText(431288)])),
                    ResolveText(7358)
                }));
            }

            private static string ResolveText(int id) {
                return StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private static string EscapeScriptText(string value) {
            if (value == null) {
                return null;
            }
            string quoted = JsonConvert.ToString(value, '"', StringEscapeHandling.EscapeHtml);
            return quoted.Substring(1, quoted.Length - 2);
        }
    }
}
