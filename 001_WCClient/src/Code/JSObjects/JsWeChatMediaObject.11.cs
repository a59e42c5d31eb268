/*
 * Runs generated JavaScript in the Chromium view owned by `settingForm`, and provides static
 * helpers that each cast `object` arguments to one type and forward a single framework or
 * application call. Each `ExecutePageScript` method casts `settingForm` to `WinFormium` and builds
 * its script in three parts: an opening string-table entry, a body from a builder method, and
 * closing entry 7358. It then runs that script in the browser. The two frame variants then run a
 * second stored script inside a named frame. A helper given the wrong argument type throws
 * `InvalidCastException` at its cast, before any work is done.
 */
using System;
using System.Linq;
using System.IO;
using System.Web;
using System.Text;
using System.Windows.Forms;

using Chromium;
using Chromium.WebBrowser;

using Chromium.Event;
using Chromium.WebBrowser.Event;
using Chromium.Remote;
using Chromium.Remote.Event;

using WCClient.Code.Common;
using WCClient.Code;
using WCClient.Forms;
using Newtonsoft.Json.Linq;
using System.Net;

using Net.HtmlUI;
namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatMediaObject : JSObject
    {
        /// <summary>
        /// Wraps the `GetPageScript()` output between entries 40680 and 7358 and runs it. Methods
        /// 02 to 05, 07, 08, 10, 11, 13 to 18, 20, 21 and 23 to 26 repeat exactly these steps, so a
        /// change to this wrapping must be copied into each of them.
        /// </summary>
        private void ExecutePageScript01()
        {
            // A null `settingForm` casts to null and then fails with `NullReferenceException` on
            // `.Chromium`. A form of another type fails at the cast.
            var browser = ((WinFormium)settingForm).Chromium;
            // The three parts must stay in this order. The table returns `object`, so each entry
            // is cast back to `string`, and a non-string entry throws here.
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript02()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript03()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript04()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript05()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript06()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            // Differs from `ExecutePageScript01` in two ways: it opens with entry 135962 instead
            // of 40680, and its body comes from `GetFramePageScript()`. The closing entry 7358 is
            // the same.
            string script = (string)LookupStringById(135962) + GetFramePageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript07()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript08()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript09()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            // Same wrapping as `ExecutePageScript01`, but the body comes from
            // `GetPageScriptAlt()`.
            string script = (string)LookupStringById(40680) + GetPageScriptAlt() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript10()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript11()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript12()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            // The body is assembled by `ConcatScript` from `GetScriptPrefix()` and entry 8994.
            // That entry is passed on as the `object` returned by `LookupStringById`, without the
            // string cast used on the outer parts.
            string script = (string)LookupStringById(40680) + ConcatScript(GetScriptPrefix(), LookupStringById(8994)) + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript13()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript14()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript15()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript16()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript17()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript18()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        /// <summary>
        /// Runs two scripts in sequence. The first is the 135962/7358 wrapper around
        /// `GetFramePageScript2()`, run through the main browser view. The second is stored entry
        /// 168598, run inside the frame whose name is entry 18260.
        /// </summary>
        private void ExecutePageScriptWithFrame01()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(135962) + GetFramePageScript2() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
            // This call is made after the main-view script has been issued. It targets only the
            // named frame, so a change of frame name in the table redirects where entry 168598
            // runs.
            browser.Browser.GetFrame((string)LookupStringById(18260)).ExecuteJavaScript((string)LookupStringById(168598));
        }

        private void ExecutePageScript20()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript21()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        /// <summary>
        /// Same two-step sequence as `ExecutePageScriptWithFrame01`, but the body comes from
        /// `GetFramePageScript()`, matching the wrapper that `ExecutePageScript06` uses.
        /// </summary>
        private void ExecutePageScriptWithFrame02()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(135962) + GetFramePageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
            browser.Browser.GetFrame((string)LookupStringById(18260)).ExecuteJavaScript((string)LookupStringById(168598));
        }

        private void ExecutePageScript23()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript24()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript25()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        private void ExecutePageScript26()
        {
            var browser = ((WinFormium)settingForm).Chromium;
            string script = (string)LookupStringById(40680) + GetPageScript() + (string)LookupStringById(7358);
            browser.ExecuteJavascript(script);
        }

        /// <summary>
        /// Returns the table entry for `id` typed as `object`. Callers cast it to `string`, so an
        /// entry of another type throws at their cast rather than here.
        /// </summary>
        internal static object LookupStringById(int id)
        {
            return global::StringTable.ResourceLookup.GetString(id);
        }

        /// <summary>
        /// Registers a function called `name` on the `JSObject` and returns it. Pair it with
        /// `BindFunctionExecute` so that page JavaScript calling the function reaches a .NET
        /// handler.
        /// </summary>
        internal static object AddJsFunction(object jsObject, object name)
        {
            return ((JSObject)jsObject).AddFunction((string)name);
        }

        /// <summary>
        /// The handler is added with `+=`, so binding twice attaches a second handler and both run
        /// on every call from the page.
        /// </summary>
        internal static void BindFunctionExecute(object function, object handler)
        {
            ((JSFunction)function).Execute += (CfrV8HandlerExecuteEventHandler)handler;
        }

        /// <summary>
        /// Returns the values page JavaScript passed to a bound function, read inside its `Execute`
        /// handler.
        /// </summary>
        internal static object GetExecuteArguments(object e)
        {
            return ((CfrV8HandlerExecuteEventArgs)e).Arguments;
        }

        internal static object GetUserInfo()
        {
            return DialogProvider.AccountService.GetUserInfo();
        }

        /// <summary>
        /// The dialog setters cast to `FileDialog`, so they accept open and save dialogs alike. Set
        /// them before `ShowCommonDialog`, because values set afterwards do not affect the dialog
        /// already shown.
        /// </summary>
        internal static void SetFileDialogFilter(object dialog, object filter)
        {
            ((FileDialog)dialog).Filter = (string)filter;
        }

        /// <summary>
        /// `FilterIndex` is one-based. With the filter `"Images|*.png|All|*.*"`, index 2 preselects
        /// the `All` pair.
        /// </summary>
        internal static void SetFileDialogFilterIndex(object dialog, int index)
        {
            ((FileDialog)dialog).FilterIndex = index;
        }

        internal static void SetFileDialogRestoreDirectory(object dialog, bool restore)
        {
            ((FileDialog)dialog).RestoreDirectory = restore;
        }

        internal static void SetFileDialogTitle(object dialog, object title)
        {
            ((FileDialog)dialog).Title = (string)title;
        }

        internal static void SetFileDialogFileName(object dialog, object fileName)
        {
            ((FileDialog)dialog).FileName = (string)fileName;
        }

        /// <summary>
        /// Blocks until the user closes the dialog. Only read `GetFileDialogFileName` as a chosen
        /// file when the result is `DialogResult.OK`.
        /// </summary>
        internal static DialogResult ShowCommonDialog(object dialog)
        {
            return ((CommonDialog)dialog).ShowDialog();
        }

        /// <summary>
        /// Returns the full path. For `C:\a\b.txt` this gives `C:\a\b.txt`, while `GetSafeFileName`
        /// gives `b.txt`.
        /// </summary>
        internal static object GetFileDialogFileName(object dialog)
        {
            return ((FileDialog)dialog).FileName;
        }

        /// <summary>
        /// The `JObject` indexer returns null for a missing key instead of throwing, so callers
        /// must handle a null token.
        /// </summary>
        internal static object GetJsonValue(object json, object key)
        {
            return ((JObject)json)[(string)key];
        }

        internal static object CheckStringValue(object value)
        {
            return CheckData.Check_String(value);
        }

        /// <summary>
        /// `WebRequest.Create` chooses the request type from the URL scheme. It throws
        /// `UriFormatException` for a malformed URL and `NotSupportedException` for an unregistered
        /// scheme.
        /// </summary>
        internal static object CreateWebRequest(object url)
        {
            return WebRequest.Create((string)url);
        }

        /// <summary>
        /// For HTTP requests an error status code surfaces as a `WebException` thrown here, not as
        /// a returned response.
        /// </summary>
        internal static object GetWebResponse(object request)
        {
            return ((WebRequest)request).GetResponse();
        }

        internal static object GetResponseStream4(object response)
        {
            return ((WebResponse)response).GetResponseStream();
        }

        /// <summary>
        /// `Read` may return fewer than `count` bytes, and 0 means end of stream. A copy must
        /// therefore loop until 0, writing only the returned number of bytes each time.
        /// </summary>
        internal static int ReadStreamBytes(object stream, object buffer, int offset, int count)
        {
            return ((Stream)stream).Read((byte[])buffer, offset, count);
        }

        /// <summary>
        /// `File.OpenWrite` creates the file or opens it without truncating. Writing 10 bytes into
        /// an existing 100-byte file leaves the old bytes 10 to 99 in place.
        /// </summary>
        internal static object OpenFileForWrite(object path)
        {
            return File.OpenWrite((string)path);
        }

        internal static void WriteStreamBytes(object stream, object buffer, int offset, int count)
        {
            ((Stream)stream).Write((byte[])buffer, offset, count);
        }

        /// <summary>
        /// `Close` flushes and releases the underlying handle, and the stream cannot be read or
        /// written afterwards.
        /// </summary>
        internal static void CloseStream(object stream)
        {
            ((Stream)stream).Close();
        }

        /// <summary>
        /// Check this together with `IsControlDisposed` before `BeginInvokeOnControl`.
        /// `BeginInvoke` throws `InvalidOperationException` when the control has no window handle
        /// yet.
        /// </summary>
        internal static bool IsControlHandleCreated(object control)
        {
            return ((Control)control).IsHandleCreated;
        }

        internal static bool IsControlDisposed(object control)
        {
            return ((Control)control).IsDisposed;
        }

        /// <summary>
        /// Returns an `IAsyncResult` immediately. The delegate runs later on the thread that owns
        /// the control.
        /// </summary>
        internal static object BeginInvokeOnControl(object control, object method)
        {
            return ((Control)control).BeginInvoke((Delegate)method);
        }

        /// <summary>
        /// `string.Concat` treats null as empty, so `("a", null)` yields `"a"`.
        /// </summary>
        internal static object ConcatTwoStrings(object first, object second)
        {
            return string.Concat((string)first, (string)second);
        }

        internal static void LogMessage(object message)
        {
            LogHelper.Log((string)message);
        }

        /// <summary>
        /// `FileInfo.Length` throws `FileNotFoundException` when the file does not exist, and a
        /// directory path also fails here.
        /// </summary>
        internal static long GetFileLength(object fileInfo)
        {
            return ((FileInfo)fileInfo).Length;
        }

        internal static object GetChromiumBrowser(object form)
        {
            return ((WinFormium)form).Chromium;
        }

        internal static object GetConfigValue()
        {
            return DialogProvider.AccountService.GetConfigValue();
        }

        /// <summary>
        /// Null parts are skipped as empty, for example `("a", null, "c")` gives `"ac"`.
        /// </summary>
        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            return string.Concat((string)first, (string)second, (string)third);
        }

        /// <summary>
        /// Returns the `bool` from `ExecuteJavascript`, whereas the instance methods above ignore
        /// it.
        /// </summary>
        internal static bool ExecuteBrowserScript(object browser, object script)
        {
            return ((BrowserCore)browser).ExecuteJavascript((string)script);
        }

        internal static object GetUtf8Encoding()
        {
            return Encoding.UTF8;
        }

        /// <summary>
        /// `GetBytes` returns only the encoded characters, without a byte-order mark. `"é"` becomes
        /// the two bytes `C3 A9`.
        /// </summary>
        internal static object GetEncodedBytes(object encoding, object text)
        {
            return ((Encoding)encoding).GetBytes((string)text);
        }

        /// <summary>
        /// Encodes the bytes with padding. The bytes `C3 A9` give `"w6k="`, so `GetUtf8Encoding`,
        /// `GetEncodedBytes` and this helper chained turn text into Base64 of its UTF-8 form.
        /// </summary>
        internal static object ToBase64Text(object bytes)
        {
            return Convert.ToBase64String((byte[])bytes);
        }

        internal static object GetBrowser(object browser)
        {
            return ((BrowserCore)browser).Browser;
        }

        /// <summary>
        /// Looks the frame up by its name on the underlying CEF browser returned by `GetBrowser`,
        /// the same lookup the frame variants above perform inline.
        /// </summary>
        internal static object GetFrameByName(object browser, object name)
        {
            return ((CfxBrowser)browser).GetFrame((string)name);
        }

        /// <summary>
        /// Requires an `OpenFileDialog` specifically; passing a `SaveFileDialog` fails at the cast.
        /// The result holds the name and extension without any directory.
        /// </summary>
        internal static object GetSafeFileName(object dialog)
        {
            return ((OpenFileDialog)dialog).SafeFileName;
        }

        /// <summary>
        /// Joins every element in order, treating null elements as empty.
        /// </summary>
        internal static object ConcatStringArray(object values)
        {
            return string.Concat((string[])values);
        }

        internal static void ExecuteFrameScript(object frame, object script)
        {
            ((CfxFrame)frame).ExecuteJavaScript((string)script);
        }

        /// <summary>
        /// True for both null and `""`. Whitespace-only text such as `" "` returns false.
        /// </summary>
        internal static bool IsNullOrEmptyText(object text)
        {
            return string.IsNullOrEmpty((string)text);
        }

        /// <summary>
        /// Starts the `Action` asynchronously on a thread-pool thread and returns at once. When the
        /// action finishes, `callback` receives an `IAsyncResult` carrying `state`.
        /// </summary>
        internal static object BeginInvokeAction(object action, object callback, object state)
        {
            return ((Action)action).BeginInvoke((AsyncCallback)callback, state);
        }

        /// <summary>
        /// Each AppID setter casts to its own form type, so handing it a different form throws
        /// `InvalidCastException`.
        /// </summary>
        internal static void SetMassLabelAppId(object form, object appId)
        {
            ((frmMassLabel)form).AppID = (string)appId;
        }

        /// <summary>
        /// Shows the form modally and blocks the calling thread until it closes, then returns how
        /// it was closed.
        /// </summary>
        internal static DialogResult ShowFormDialog(object form)
        {
            return ((Form)form).ShowDialog();
        }

        internal static object GetLoginInfo()
        {
            return DialogProvider.AccountService.GetLoginInfo();
        }

        internal static object GetCurrentAccount()
        {
            return SessionServices.SessionProvider.GetCurrentAccount();
        }

        /// <summary>
        /// Decodes percent escapes and turns `+` into a space, so `"a%20b+c"` becomes `"a b c"`.
        /// </summary>
        internal static object UrlDecodeText(object text)
        {
            return HttpUtility.UrlDecode((string)text);
        }

        internal static void OpenBrowserUrl(object url)
        {
            CheckData.OpenBrowser((string)url);
        }

        internal static void SetTemplateAppId(object form, object appId)
        {
            ((frmMPTemplate)form).AppID = (string)appId;
        }

        internal static object GetCachedSetting()
        {
            return AppContextProvider.RuntimeHelper.GetCachedSetting();
        }

        internal static object GetCachedState()
        {
            return AppContextProvider.RuntimeHelper.GetCachedState();
        }

        internal static void SetPosterAppId(object form, object appId)
        {
            ((frmMPPoster)form).AppID = (string)appId;
        }

        internal static void SetSessionItemAppId(object form, object appId)
        {
            ((frmSessionItem)form).AppID = (string)appId;
        }

        internal static int CheckIntValue(object value)
        {
            return CheckData.Check_Int(value);
        }

        /// <summary>
        /// Unlike the AppID setters, this takes the value as an `int`, so a caller holding an
        /// `object` would first pass it through `CheckIntValue`.
        /// </summary>
        internal static void SetSessionItemAppType(object form, int value)
        {
            ((frmSessionItem)form).AppType = value;
        }
    }
}
