/*
 * Keeps the state for background marketing-page work and sends results back into the embedded
 * Chromium page by running JavaScript built from looked-up string resources. PageResult turns a
 * request's paging fields and a data array into a JSON object holding the data, page index, page
 * count and total count. FileUploadState collects fields from the page's request JSON and the
 * chosen file's name, and posts them through the marketing form's HTTP request method. It then
 * moves the outcome to the UI thread with BeginInvoke, where JsHelpers writes the script. Each
 * nested class keeps its own small static wrappers around casts and library calls.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.JSObjects;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsMarketingObject : Chromium.WebBrowser.JSObject
    {
        private sealed partial class MarketingRequestState
        {
            /// <summary>
            /// Casts the form to frmMarketing and the key to string, so any other argument type
            /// throws InvalidCastException.
            /// </summary>
            internal static object GetMarketingValue(object form, object key) => ((WCClient.Forms.frmMarketing)form).Get((string)key);

            internal static int CompareStrings(object left, object right)
            {
                // Culture-sensitive compare that returns 0 only when both strings are equal;
                // callers test for 0.
                return string.Compare((string)left, (string)right);
            }

            internal static object ParseJson(object json)
            {
                // Untyped deserialization gives a JObject for JSON object text, so callers use
                // "as" to detect any other shape.
                return Newtonsoft.Json.JsonConvert.DeserializeObject((string)json);
            }

            internal static bool IsControlHandleCreated(object control) => ((System.Windows.Forms.Control)control).IsHandleCreated;

            internal static bool IsControlDisposed(object control) => ((System.Windows.Forms.Control)control).IsDisposed;

            /// <summary>
            /// BeginInvoke queues the delegate on the control's UI thread and returns at once; it
            /// needs a created handle, which is why callers check IsHandleCreated and IsDisposed
            /// first.
            /// </summary>
            internal static object InvokeOnControl(object control, object method) => ((System.Windows.Forms.Control)control).BeginInvoke((System.Delegate)method);

            internal static int ToInt(object value)
            {
                // Convert.ToInt32 returns 0 for null and rounds a fractional number to the nearest
                // even integer.
                return System.Convert.ToInt32(value);
            }

            internal static object GetTokenByKey(object token, object key) => ((Newtonsoft.Json.Linq.JToken)token)[key];
        }

        /// <summary>
        /// Holds one paging reply: the incoming request JSON, the rows for the current page, and
        /// the page settings that decide the counts.
        /// </summary>
        private sealed class PageResult
        {
            public Newtonsoft.Json.Linq.JObject RequestJson;
            public Newtonsoft.Json.Linq.JArray obj_data;
            public JsMarketingObject.PageRequest Paging;

            internal void BuildPagedResponse()
            {
                // The total row count is read from a nested property of the request JSON and
                // normalized through Check_Int before the page math.
                int count = ToCheckedInt(GetTokenItem(GetObjectProperty(RequestJson, GetStringResource(10728)), GetStringResource(421906)));
                // Double division followed by a ceiling counts a partial last page. For example,
                // count 45 with pagesize 20 gives 2.25, which becomes 3, and count 0 gives 0
                // pages. pagesize must be positive for the result to mean anything.
                int pageCount = (int)CeilingValue((double)count / (double)Paging.pagesize);
                Newtonsoft.Json.Linq.JObject result = new Newtonsoft.Json.Linq.JObject();
                // When there is no array, null is passed instead of calling FromObject, so the
                // data property is still written.
                AddJsonProperty(result, GetStringResource(10728), obj_data == null ? null : ToJsonToken(obj_data));
                // JObject.Add throws on a duplicate name, so each of the four resource keys must
                // differ.
                AddJsonProperty(result, GetStringResource(12970), ToJsonInt(Paging.pageindex));
                AddJsonProperty(result, GetStringResource(13026), ToJsonInt(pageCount));
                AddJsonProperty(result, GetStringResource(13048), ToJsonInt(count));
                // The JSON is compact and uses Consts.DateTimeConverter for dates. It is wrapped
                // between a prefix and a suffix resource to form a single script call on the page.
                RunJavascript(GetChromiumBrowser(Paging.Helpers.Owner.marketingForm), ConcatStrings(GetStringResource(421930), SerializeToJson(result, Newtonsoft.Json.Formatting.None, new Newtonsoft.Json.JsonConverter[] { Consts.DateTimeConverter }), GetStringResource(500)));
            }

            /// <summary>
            /// The same integer-keyed string lookup is repeated in each nested class.
            /// </summary>
            internal static object GetStringResource(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            internal static object GetObjectProperty(object jsonObject, object name) => ((Newtonsoft.Json.Linq.JObject)jsonObject)[(string)name];

            internal static object GetTokenItem(object token, object key) => ((Newtonsoft.Json.Linq.JToken)token)[key];

            internal static int ToCheckedInt(object value)
            {
                return WCClient.Code.Common.CheckData.Check_Int(value);
            }

            internal static double CeilingValue(double value)
            {
                return System.Math.Ceiling(value);
            }

            internal static object ToJsonToken(object value)
            {
                return Newtonsoft.Json.Linq.JToken.FromObject(value);
            }

            internal static void AddJsonProperty(object jsonObject, object name, object value) => ((Newtonsoft.Json.Linq.JObject)jsonObject).Add((string)name, (Newtonsoft.Json.Linq.JToken)value);

            /// <summary>
            /// The implicit int-to-JToken conversion produces a JValue holding the number.
            /// </summary>
            internal static object ToJsonInt(int value)
            {
                return (Newtonsoft.Json.Linq.JToken)value;
            }

            /// <summary>
            /// Reaches the Chromium browser instance hosted by the WinFormium form.
            /// </summary>
            internal static object GetChromiumBrowser(object form) => ((Net.HtmlUI.WinFormium)form).Chromium;

            internal static object SerializeToJson(object value, Newtonsoft.Json.Formatting formatting, object converters)
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(value, formatting, (Newtonsoft.Json.JsonConverter[])converters);
            }

            internal static object ConcatStrings(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }

            internal static bool RunJavascript(object browser, object script) => ((Chromium.WebBrowser.BrowserCore)browser).ExecuteJavascript((string)script);
        }

        /// <summary>
        /// Paging settings from the page; Helpers links back through its Owner to the marketing
        /// form whose browser receives the reply.
        /// </summary>
        private sealed class PageRequest
        {
            public int pagesize;
            public int pageindex;
            public JsMarketingObject.MarketingRequestState Helpers;
        }

        private sealed partial class ShareMaterialState
        {
            public Newtonsoft.Json.Linq.JObject data;
            public JsMarketingObject Owner;
            public WCClient.Forms.frmMPShareMaterial frmmp;

            /// <summary>
            /// The script is made of a name taken from the request data, a resource separator, the
            /// share form's MediaContent and a closing resource. string.Concat turns any null part
            /// into an empty string.
            /// </summary>
            internal void SendShareContent()
            {
                RunJavascript(GetChromiumBrowser(Owner.marketingForm), ConcatFourStrings(CheckString(GetObjectProperty(data, GetStringResource(139544))), GetStringResource(415708), GetMediaContent(frmmp), GetStringResource(500)));
            }

            internal static object GetChromiumBrowser(object form) => ((Net.HtmlUI.WinFormium)form).Chromium;

            internal static object GetStringResource(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            internal static object GetObjectProperty(object jsonObject, object name) => ((Newtonsoft.Json.Linq.JObject)jsonObject)[(string)name];

            internal static object CheckString(object value)
            {
                return WCClient.Code.Common.CheckData.Check_String(value);
            }

            internal static object GetMediaContent(object form) => ((WCClient.Forms.frmMPShareMaterial)form).MediaContent;

            internal static object ConcatFourStrings(object first, object second, object third, object fourth)
            {
                return string.Concat((string)first, (string)second, (string)third, (string)fourth);
            }

            internal static bool RunJavascript(object browser, object script) => ((Chromium.WebBrowser.BrowserCore)browser).ExecuteJavascript((string)script);
        }

        /// <summary>
        /// Holds one upload: the page's request JSON, the dialog the file was chosen in, the full
        /// path sent with the request, and the owning JS object.
        /// </summary>
        private sealed class FileUploadState
        {
            public Newtonsoft.Json.Linq.JObject data;
            public System.Windows.Forms.OpenFileDialog FileDialog;
            public string filename;
            public JsMarketingObject Owner;

            internal void RunUpload()
            {
                // Five request fields are normalized with Check_String and then copied, under the
                // same keys, into the outgoing form.
                string firstField = (string)CheckString(GetObjectProperty(data, GetStringResource(8346)));
                string secondField = (string)CheckString(GetObjectProperty(data, GetStringResource(128458)));
                string thirdField = (string)CheckString(GetObjectProperty(data, GetStringResource(41170)));
                string fourthField = (string)CheckString(GetObjectProperty(data, GetStringResource(8360)));
                string fifthField = (string)CheckString(GetObjectProperty(data, GetStringResource(12740)));
                string baseName = string.Empty;
                // The base name is everything before the last dot. For example, "report.final.pdf"
                // has its last dot at index 12, which gives "report.final". A name with no dot
                // leaves the base name empty rather than using the whole name, and ".profile" also
                // gives an empty string.
                if (LastIndexOfChar(GetSafeFileName(FileDialog), '.') > -1)
                {
                    baseName = (string)Substring(GetSafeFileName(FileDialog), 0, LastIndexOfChar(GetSafeFileName(FileDialog), '.'));
                }

                // The outgoing form adds the dialog's file name and the computed base name to the
                // five copied fields.
                Newtonsoft.Json.Linq.JObject form = new Newtonsoft.Json.Linq.JObject();
                AddJsonProperty(form, GetStringResource(8346), ToJsonString(firstField));
                AddJsonProperty(form, GetStringResource(128458), ToJsonString(secondField));
                AddJsonProperty(form, GetStringResource(95352), ToJsonString(GetSafeFileName(FileDialog)));
                AddJsonProperty(form, GetStringResource(63552), ToJsonString(baseName));
                AddJsonProperty(form, GetStringResource(41170), ToJsonString(thirdField));
                AddJsonProperty(form, GetStringResource(8360), ToJsonString(fourthField));
                AddJsonProperty(form, GetStringResource(12740), ToJsonString(fifthField));

                // Posts the form together with the file at the stored path. The response text
                // drives every branch below.
                string response = Owner.marketingForm.WeChatHttpRequest((string)GetStringResource(128476), form, filename);
                // A response equal to this resource string ends the upload without touching the
                // page.
                if (CompareStrings(GetStringResource(25788), response) == 0)
                {
                    return;
                }

                JsMarketingObject.JsHelpers helper = new JsMarketingObject.JsHelpers();
                helper.Parent = this;
                // "as" leaves result null for a JSON array or scalar, which leads to the
                // account-sync branch below.
                Newtonsoft.Json.Linq.JObject result = ParseJson(response) as Newtonsoft.Json.Linq.JObject;
                // Stops before any BeginInvoke once the form has no handle or has been disposed,
                // because BeginInvoke could not run then.
                if (!IsControlHandleCreated(Owner.marketingForm) || IsControlDisposed(Owner.marketingForm))
                {
                    return;
                }

                if (result == null)
                {
                    // A response that is not a JSON object makes the page resync account data
                    // instead of showing a result.
                    InvokeOnControl(Owner.marketingForm, new System.Action(Owner.SyncAccountToPage));
                    return;
                }

                // Convert.ToBoolean on the property's JValue; a missing property gives null and
                // therefore false, so processing continues.
                if (ToBool(GetObjectProperty(result, GetStringResource(25814))))
                {
                    InvokeOnControl(Owner.marketingForm, new System.Action(Owner.SyncProfileToPage));
                    return;
                }

                // Three resource substrings are removed from the result's text property, in this
                // order, before it is embedded in the script.
                helper.m_data = (string)ReplaceString(ReplaceString(ReplaceString(CheckString(GetObjectProperty(result, GetStringResource(25868))), GetStringResource(826), ""), GetStringResource(421976), ""), GetStringResource(360572), "");
                // The page update is queued on the UI thread, because the browser script is run
                // from the form's thread.
                InvokeOnControl(Owner.marketingForm, new System.Action(helper.SendUploadResult));
            }

            internal static object GetStringResource(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }

            internal static object GetObjectProperty(object jsonObject, object name) => ((Newtonsoft.Json.Linq.JObject)jsonObject)[(string)name];

            internal static object CheckString(object value)
            {
                return WCClient.Code.Common.CheckData.Check_String(value);
            }

            internal static object GetSafeFileName(object dialog) => ((System.Windows.Forms.OpenFileDialog)dialog).SafeFileName;

            internal static int LastIndexOfChar(object text, char value) => ((string)text).LastIndexOf(value);

            internal static object Substring(object text, int startIndex, int length) => ((string)text).Substring(startIndex, length);

            internal static object ToJsonString(object value)
            {
                // The explicit string-to-JToken conversion wraps the text in a JValue, and a null
                // string becomes a JSON null.
                return (Newtonsoft.Json.Linq.JToken)(string)value;
            }

            internal static void AddJsonProperty(object jsonObject, object name, object value) => ((Newtonsoft.Json.Linq.JObject)jsonObject).Add((string)name, (Newtonsoft.Json.Linq.JToken)value);

            internal static int CompareStrings(object left, object right)
            {
                return string.Compare((string)left, (string)right);
            }

            internal static object ParseJson(object json)
            {
                return Newtonsoft.Json.JsonConvert.DeserializeObject((string)json);
            }

            internal static bool IsControlHandleCreated(object control) => ((System.Windows.Forms.Control)control).IsHandleCreated;

            internal static bool IsControlDisposed(object control) => ((System.Windows.Forms.Control)control).IsDisposed;

            internal static object InvokeOnControl(object control, object method) => ((System.Windows.Forms.Control)control).BeginInvoke((System.Delegate)method);

            /// <summary>
            /// Convert.ToBoolean accepts any IConvertible, which JValue is; a non-boolean string
            /// value throws FormatException.
            /// </summary>
            internal static bool ToBool(object value)
            {
                return System.Convert.ToBoolean(value);
            }

            /// <summary>
            /// string.Replace removes every occurrence of the old value, and throws if that value
            /// is empty.
            /// </summary>
            internal static object ReplaceString(object text, object oldValue, object newValue) => ((string)text).Replace((string)oldValue, (string)newValue);
        }

        private sealed partial class JsHelpers
        {
            /// <summary>
            /// The cleaned response text that SendUploadResult places in the script.
            /// </summary>
            public string m_data;
            public JsMarketingObject.FileUploadState Parent;

            internal void SendUploadResult()
            {
                // Uses the same request-data name property as the share reply, followed by a
                // different separator and closing resource around the cleaned result text.
                RunScript(GetChromiumBrowser(Parent.Owner.marketingForm), ConcatFour(CheckString(GetJsonValue(Parent.data, GetStringResource(139544))), GetStringResource(421982), m_data, GetStringResource(7358)));
            }

            internal static object GetChromiumBrowser(object form) => ((Net.HtmlUI.WinFormium)form).Chromium;

            internal static object GetStringResource(int id)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }
    }
}
