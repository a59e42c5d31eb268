/*
 * Handles media work requested from script for the settings form's embedded Chromium browser: it
 * injects scripts into the page and a named frame, uploads a chosen file, and reports the uploaded
 * file back to that frame. SaveFileContext2.UploadMedia builds a JSON request from the caller's
 * data and the dialog's file name, posts it with the file path, and parses the reply. On success
 * it fills a MediaMessageSender and queues one of its four send methods on the form's UI thread
 * through BeginInvoke, choosing by media type. The sender reaches the original data and the form
 * through its back reference to the uploader. Every fixed string is looked up by numeric id from a
 * shared resource table.
 */
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// JS调用的媒体功能函数集
    /// </summary>
    public partial class JsWeChatMediaObject : JSObject
    {
        #region 辅助函数
        private sealed partial class ShareContext
        {
            /// <summary>
            /// Each argument must be a string or null, or the cast throws InvalidCastException;
            /// null parts concatenate as empty.
            /// </summary>
            internal static object ConcatStrings(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }

            /// <summary>
            /// The browser argument must be a BrowserCore; its boolean result is passed back
            /// unchanged.
            /// </summary>
            internal static bool RunBrowserScript(object browser, object script)
            {
                return ((BrowserCore)browser).ExecuteJavascript((string)script);
            }

            internal static object ToJsonToken(object value)
            {
                // The string cast followed by Json.NET's implicit conversion yields a
                // string-valued JValue.
                return (JToken)(string)value;
            }

            /// <summary>
            /// JObject.Add throws if a property with the same name already exists.
            /// </summary>
            internal static void AddJsonProperty(object target, object name, object value)
            {
                ((JObject)target).Add((string)name, (JToken)value);
            }

            /// <summary>
            /// Returns -1 when the character is absent.
            /// </summary>
            internal static int LastIndexOfChar(object text, char value)
            {
                return ((string)text).LastIndexOf(value);
            }

            internal static object SubstringAt(object text, int startIndex, int length)
            {
                // Throws ArgumentOutOfRangeException when startIndex plus length runs past the end
                // of the text.
                return ((string)text).Substring(startIndex, length);
            }

            internal static object LongToJsonToken(long value)
            {
                return (JToken)value;
            }

            /// <summary>
            /// Uses a culture-sensitive comparison and returns 0 only when the two strings compare
            /// equal.
            /// </summary>
            internal static int CompareStrings(object first, object second)
            {
                return string.Compare((string)first, (string)second);
            }

            internal static object DeserializeJson(object json)
            {
                // The result may be a JObject, JArray or JValue depending on the JSON, so callers
                // test its type.
                return JsonConvert.DeserializeObject((string)json);
            }

            internal static bool ControlHandleCreated(object control)
            {
                return ((Control)control).IsHandleCreated;
            }

            internal static bool ControlIsDisposed(object control)
            {
                return ((Control)control).IsDisposed;
            }

            internal static object InvokeOnControl(object control, object method)
            {
                // BeginInvoke queues the delegate on the thread owning the control's handle and
                // returns at once; it needs a created handle.
                return ((Control)control).BeginInvoke((Delegate)method);
            }

            internal static bool ToBool(object value)
            {
                // Convert.ToBoolean gives false for null, so an absent value reads as false.
                return Convert.ToBoolean(value);
            }
        }
        #endregion

        #region 注入脚本
        /// <summary>
        /// Both jobj and Helpers must be set before InjectScripts runs, since it reads the form
        /// through Helpers.Owner.
        /// </summary>
        private sealed class FrameScriptInjector
        {
            public JObject jobj;
            public ShareContext Helpers;

            internal void InjectScripts()
            {
                // Runs first on the main browser, wrapping the session value between two fixed
                // fragments, before the frame script below.
                Helpers.Owner.settingForm.Chromium.ExecuteJavascript(GetResourceString(135962) + AppContextProvider.RuntimeHelper.GetSessionValue() + GetResourceString(7358));

                // Reads one field of jobj as a string and removes three fixed substrings by
                // replacing each with an empty string.
                string text = CheckData.Check_String(jobj[GetResourceString(25868)])
                    .Replace(GetResourceString(826), "")
                    .Replace(GetResourceString(421976), "")
                    .Replace(GetResourceString(360572), "");

                // The cleaned text is spliced between fixed fragments as it stands and run inside
                // the named child frame.
                Helpers.Owner.settingForm.Chromium.Browser.GetFrame(GetResourceString(18260)).ExecuteJavaScript(GetResourceString(446160) + text + GetResourceString(7358));
            }

            private static string GetResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }
        #endregion

        #region 上传文件
        /// <summary>
        /// Holds the state of one upload; all four fields must be set before UploadMedia is called.
        /// </summary>
        private sealed class SaveFileContext2
        {
            public JObject data;
            public OpenFileDialog ofd;
            public string filename;
            public JsWeChatMediaObject Owner;

            /// <summary>
            /// Runs the upload and hands every UI-facing result to the form through BeginInvoke.
            /// </summary>
            internal void UploadMedia()
            {
                // These four values are copied into the request under the same keys they were read
                // from.
                string a = CheckData.Check_String(data[GetResourceString(8346)]);
                string b = CheckData.Check_String(data[GetResourceString(128458)]);
                string c = CheckData.Check_String(data[GetResourceString(406264)]);
                string d = CheckData.Check_String(data[GetResourceString(406278)]);

                //不带后缀的文件名
                string e = string.Empty;
                // For "photo.final.jpg" the last dot is at index 11, giving "photo.final"; for
                // "README" no dot is found and the name stays empty.
                if (ofd.SafeFileName.LastIndexOf('.') > -1)
                {
                    e = ofd.SafeFileName.Substring(0, ofd.SafeFileName.LastIndexOf('.'));
                }

                var request = new JObject();
                request.Add(GetResourceString(8346), a);
                request.Add(GetResourceString(128458), b);
                request.Add(GetResourceString(95352), ofd.SafeFileName);
                request.Add(GetResourceString(63552), e);
                request.Add(GetResourceString(406264), c);
                request.Add(GetResourceString(406278), d);

                // Posts the request together with the file path; the reply comes back as a string.
                var ret = Owner.settingForm.WeChatHttpRequest(GetResourceString(128476), request, filename);
                // A reply equal to this fixed string ends the upload quietly, with no message
                // shown.
                if (string.Compare(GetResourceString(25788), ret) == 0)
                {
                    return;
                }

                MediaMessageSender sender = new MediaMessageSender();
                sender.Uploader = this;
                // The as cast yields null when the reply parses to an array or a plain value
                // rather than an object.
                JObject fileInfo = JsonConvert.DeserializeObject(ret) as JObject;

                // Checked before any BeginInvoke call, which needs a created handle; if the form
                // is gone, even failure messages are dropped.
                if (!Owner.settingForm.IsHandleCreated || Owner.settingForm.IsDisposed)
                {
                    return;
                }

                if (fileInfo == null)
                {
                    Owner.settingForm.BeginInvoke(new Action(Owner.ShowUploadFailed));
                    return;
                }

                // A true flag in the reply means the server reported an error; a missing flag
                // reads as false and counts as success.
                if (Convert.ToBoolean(fileInfo[GetResourceString(25814)]))
                {
                    Owner.settingForm.BeginInvoke(new Action(Owner.ShowUploadError));
                    return;
                }

                // Filled only after every check has passed, so a queued send method always sees
                // both values set.
                sender.file = CheckData.Check_String(fileInfo[GetResourceString(25868)]);
                sender.name = CheckData.Check_String(fileInfo[GetResourceString(25832)]);

                //按媒体类型发送
                string mediaType = CheckData.Check_String(data[GetResourceString(107008)]);
                // Four media types map to four send methods; any other type ends the upload
                // without sending or reporting anything.
                if (mediaType == GetResourceString(2790))
                {
                    Owner.settingForm.BeginInvoke(new Action(sender.SendMediaMessageOne));
                }
                else if (mediaType == GetResourceString(47788))
                {
                    Owner.settingForm.BeginInvoke(new Action(sender.SendMediaMessageTwo));
                }
                else if (mediaType == GetResourceString(104166))
                {
                    Owner.settingForm.BeginInvoke(new Action(sender.SendMediaMessageThree));
                }
                else if (mediaType == GetResourceString(142142))
                {
                    Owner.settingForm.BeginInvoke(new Action(sender.SendMediaMessageFour));
                }
            }

            private static string GetResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }
        #endregion

        #region 发送媒体消息
        private sealed partial class MediaMessageSender
        {
            public string file;
            public string name;
            public SaveFileContext2 Uploader;

            private static string EncodeScriptString(string value)
            {
                var sb = new StringBuilder();
                foreach (char ch in value ?? string.Empty)
                {
                    if (ch < 0x20 || ch == '\\' || ch == '\'' || ch == '"' || ch == '\u2028' || ch == '\u2029')
                    {
                        sb.AppendFormat("\\u{0:x4}", (int)ch);
                    }
                    else
                    {
                        sb.Append(ch);
                    }
                }
                return sb.ToString();
            }

            internal void SendMediaMessageOne()
            {
                // Builds the script as a prefix taken from the caller's data, a type-specific
                // fragment, the escaped file, a separator, the escaped name and a closing
                // fragment; only file and name are escaped.
                Uploader.Owner.settingForm.Chromium.Browser.GetFrame(global::StringTable.ResourceLookup.GetString(18260)).ExecuteJavaScript(string.Concat(new string[]
                {
                    CheckData.Check_String(Uploader.data[global::StringTable.ResourceLookup.GetString(139544)]),
                    global::StringTable.ResourceLookup.GetString(446224),
                    EncodeScriptString(file),
                    global::StringTable.ResourceLookup.GetString(8610),
                    EncodeScriptString(name),
                    global::StringTable.ResourceLookup.GetString(7358)
                }));
            }

            internal void SendMediaMessageTwo()
            {
                // Same layout as SendMediaMessageOne; only the type-specific fragment id differs.
                Uploader.Owner.settingForm.Chromium.Browser.GetFrame(global::StringTable.ResourceLookup.GetString(18260)).ExecuteJavaScript(string.Concat(new string[]
                {
                    CheckData.Check_String(Uploader.data[global::StringTable.ResourceLookup.GetString(139544)]),
                    global::StringTable.ResourceLookup.GetString(446268),
                    EncodeScriptString(file),
                    global::StringTable.ResourceLookup.GetString(8610),
                    EncodeScriptString(name),
                    global::StringTable.ResourceLookup.GetString(7358)
                }));
            }

            internal void SendMediaMessageThree()
            {
                // Same layout as SendMediaMessageOne; only the type-specific fragment id differs.
                Uploader.Owner.settingForm.Chromium.Browser.GetFrame(global::StringTable.ResourceLookup.GetString(18260)).ExecuteJavaScript(string.Concat(new string[]
                {
                    CheckData.Check_String(Uploader.data[global::StringTable.ResourceLookup.GetString(139544)]),
                    global::StringTable.ResourceLookup.GetString(446320),
                    EncodeScriptString(file),
                    global::StringTable.ResourceLookup.GetString(8610),
                    EncodeScriptString(name),
                    global::StringTable.ResourceLookup.GetString(7358)
                }));
            }

            internal void SendMediaMessageFour()
            {
                // Same layout as SendMediaMessageOne; only the type-specific fragment id differs.
                Uploader.Owner.settingForm.Chromium.Browser.GetFrame(global::StringTable.ResourceLookup.GetString(18260)).ExecuteJavaScript(string.Concat(new string[]
                {
                    CheckData.Check_String(Uploader.data[global::StringTable.ResourceLookup.GetString(139544)]),
                    global::StringTable.ResourceLookup.GetString(446374),
                    EncodeScriptString(file),
                    global::StringTable.ResourceLookup.GetString(8610),
                    EncodeScriptString(name),
                    global::StringTable.ResourceLookup.GetString(7358)
                }));
            }
        }
        #endregion
    }
}
