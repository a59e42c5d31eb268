/*
 * Bridges the main dialogue's JavaScript object to the rest of the client. The five instance
 * methods build a script from entries of the resource string table, sometimes around a value from
 * another getter, and run it in the browser hosted by mainForm. The static members are one-line
 * adapters: each takes its arguments as object, casts them to the concrete type (forms, session
 * and message models, WXMsg, file dialogs, Json.NET tokens, regex results) and forwards one call
 * or property access, so passing the wrong type fails at run time with InvalidCastException. Most
 * state they reach lives in static singletons such as DialogProvider.AccountService, Config and
 * the form Instance properties.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web;
using System.Windows.Forms;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.WeiXin;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainDialogueObject : JSObject
    {
        /// <summary>
        /// NoInlining, set on every member here, stops the JIT from inlining the helper, so each
        /// one stays a separate frame in stack traces.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteScriptWithPrimaryArg()
        {
            // The script is table entry 20198, then GetPrimaryScriptArg's value, then entry 20186;
            // RunJavascript's bool result is not checked here.
            RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetPrimaryScriptArg(), ResolveString(20186)));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteScriptSimple()
        {
            // Runs a single table entry with nothing spliced in, unlike its siblings.
            RunJavascript(mainForm, ResolveString(152226));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteScriptWithSecondaryArg()
        {
            // Same prefix and suffix entries as the primary variant; only the middle value
            // differs.
            RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetSecondaryScriptArg(), ResolveString(20186)));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteScriptWithTertiaryArg()
        {
            // Closes with entry 7358 instead of 20186, so this argument gets a different suffix
            // than the primary and secondary ones.
            RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetTertiaryScriptArg(), ResolveString(7358)));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExecuteScriptWithQuaternaryArg()
        {
            // The middle value is the account service's GetServiceHost result, with the same
            // prefix and 7358 suffix as the tertiary variant; a null host becomes empty in
            // string.Concat, leaving prefix plus suffix.
            RunJavascript(mainForm, ConcatThreeStrings(ResolveString(20198), GetServiceHost(), ResolveString(7358)));
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void InitializeWebEngine()
        {
            // Static, so it can be called before any JsMainDialogueObject exists.
            InitHost.InitRunner.Initialize();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ResolveString(int id)
        {
            // Every script above is built from ids looked up here; the text comes back typed as
            // object, and ConcatThreeStrings casts it back to string.
            return StringTable.ResourceLookup.GetString(id);
        }
        /// <summary>
        /// Registers a named function on the JS object and returns it as object;
        /// SubscribeFunctionExecuted then attaches the handler that runs when page script calls it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object AddJsFunction(object jsObject, object name) => ((JSObject)jsObject).AddFunction((string)name);
        /// <summary>
        /// Uses +=, so subscribing the same function twice makes the handler run twice per call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SubscribeFunctionExecuted(object function, object handler) => ((JSFunction)function).Execute += (CfrV8HandlerExecuteEventHandler)handler;
        /// <summary>
        /// Returns a constant; no state is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysTrue() => true;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AlwaysFalse() => false;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowHistoryOnMain(object form) => ((frmMain)form).ShowHistory();
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object first, object second)
        {
            // string.Concat treats null as empty, so (null, "a") gives "a"; a non-string object
            // still fails at the cast.
            return string.Concat((string)first, (string)second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void LogMessage(object message)
        {
            LogHelper.Log((string)message);
        }
        /// <summary>
        /// Handlers attached with SubscribeFunctionExecuted read the page-supplied values through
        /// this arguments array.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEventArguments(object args) => ((CfrV8HandlerExecuteEventArgs)args).Arguments;
        /// <summary>
        /// The JObject indexer yields null rather than throwing when the key is absent, so the
        /// result needs a null check before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetJsonValue(object json, object key) => ((JObject)json)[(string)key];
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ValidateString(object value)
        {
            // Accepts any object, including null or a JToken; the conversion rules belong to
            // CheckData.Check_String, as with the long and int variants below.
            return CheckData.Check_String(value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long ValidateLong(object value)
        {
            return CheckData.Check_Long(value);
        }
        /// <summary>
        /// Delegate BeginInvoke runs the action asynchronously and passes state to the callback;
        /// the IAsyncResult is returned as object.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object BeginInvokeAction(object action, object callback, object state) => ((Action)action).BeginInvoke((AsyncCallback)callback, state);
        /// <summary>
        /// The message must really be a JObject, not just any JToken, or the cast throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void RePushMessage(object form, object message) => ((frmMain)form).RePushMsg((JObject)message);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int ValidateInt(object value)
        {
            return CheckData.Check_Int(value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            // Same null rule as ConcatStrings: ("x", null, "y") yields "xy".
            return string.Concat((string)first, (string)second, (string)third);
        }
        /// <summary>
        /// This and the other SessionItem readers below (sessionid, appid, openid, status) cast the
        /// session and return the raw field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetSessionAccessway(object session) => ((SessionItem)session).accessway;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMessageContentType(object message) => ((MessageItem)message).contenttype;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int CompareStrings(object first, object second)
        {
            // string.Compare is culture-sensitive and orders null before any string: (null, "a")
            // is negative, (null, null) is zero.
            return string.Compare((string)first, (string)second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMessageContent(object message) => ((MessageItem)message).content;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object UrlDecodeString(object value)
        {
            // UrlDecode also turns '+' into a space, so "a+b%21" becomes "a b!".
            return HttpUtility.UrlDecode((string)value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object HtmlToPlainText(object html)
        {
            return CheckData.HtmlToText((string)html);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetClipboardData(object data)
        {
            // Clipboard.SetDataObject needs an STA thread, so this must run on the UI thread or
            // another STA thread.
            Clipboard.SetDataObject(data);
        }
        /// <summary>
        /// StartsWith without a comparison argument is culture-sensitive, and a null value throws
        /// at the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringStartsWith(object value, object prefix) => ((string)value).StartsWith((string)prefix);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUploadUrl()
        {
            return Config.UploadURL;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPictureViewerInstance()
        {
            // ShowPictureInViewer casts this shared instance back to frmPictureViewer to display a
            // path.
            return frmPictureViewer.Instance;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ShowPictureInViewer(object viewer, object path) => ((frmPictureViewer)viewer).ShowPicture((string)path);
        /// <summary>
        /// The FileDialog setters (FileName, Filter, Title) with ShowCommonDialog and
        /// GetDialogFileName let a caller set up, show and read a file dialog through object
        /// references; Filter must be "label|pattern" pairs or FileDialog throws ArgumentException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogFileName(object dialog, object fileName) => ((FileDialog)dialog).FileName = (string)fileName;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAppContextObject()
        {
            // This and the other account-service getters go through DialogProvider.AccountService
            // and return its result typed as object.
            return DialogProvider.AccountService.GetAppContext();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogFilter(object dialog, object filter) => ((FileDialog)dialog).Filter = (string)filter;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetFileNameOnly(object path)
        {
            // Keeps the extension: C:\a\b.png gives b.png.
            return Path.GetFileName((string)path);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetHostContext()
        {
            return DialogProvider.AccountService.GetHostContext();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMessageOtherData(object message) => ((MessageItem)message).other;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEmptyString(object value)
        {
            // Null and "" both count as empty; " " does not.
            return string.IsNullOrEmpty((string)value);
        }
        /// <summary>
        /// With a null separators array, String.Split splits on white-space characters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SplitString(object value, object separators) => ((string)value).Split((char[])separators);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSettingsProvider()
        {
            return DialogProvider.AccountService.GetSettingsProvider();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDataStore()
        {
            return DialogProvider.AccountService.GetDataStore();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCacheService()
        {
            return DialogProvider.AccountService.GetCacheService();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDialogTitle(object dialog, object title) => ((FileDialog)dialog).Title = (string)title;
        /// <summary>
        /// Blocks until the dialog closes; FileName holds the user's choice after an OK result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowCommonDialog(object dialog) => ((CommonDialog)dialog).ShowDialog();
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetDialogFileName(object dialog) => ((FileDialog)dialog).FileName;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringNotEquals(object first, object second)
        {
            // The string != operator compares ordinally, and null equals only null, so (null, "")
            // returns true.
            return (string)first != (string)second;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object DeserializeJson(object json)
        {
            // With no target type, Json.NET returns a JObject, JArray or JValue depending on the
            // text; callers cast it, as GetJsonCount does to JContainer.
            return JsonConvert.DeserializeObject((string)json);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void OpenInBrowser(object url)
        {
            CheckData.OpenBrowser((string)url);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatFourStrings(object first, object second, object third, object fourth)
        {
            // Same null-as-empty rule as the other concatenation helpers.
            return string.Concat((string)first, (string)second, (string)third, (string)fourth);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetSessionId(object session) => ((SessionItem)session).sessionid;
        /// <summary>
        /// ResendMsg and UndoMsg take the numeric session id, as read by GetSessionId, plus the
        /// message id string.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void ResendMessage(object form, long sessionid, object msgId) => ((frmMain)form).ResendMsg(sessionid, (string)msgId);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void UndoMessage(object form, long sessionid, object msgId) => ((frmMain)form).UndoMsg(sessionid, (string)msgId);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ImageFromBase64(object base64)
        {
            // Decoding is left to CImageLibrary; SaveImage's Image.Save(path) does not choose the
            // format from the path's extension.
            return CImageLibrary.FromBase64((string)base64);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SaveImage(object image, object path) => ((Image)image).Save((string)path);
        /// <summary>
        /// Every script in this file reaches the browser through this cast to Formium;
        /// ExecuteJavascript's bool is passed back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool RunJavascript(object form, object script) => ((Net.HtmlUI.Formium)form).ExecuteJavascript((string)script);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSessionAppId(object session) => ((SessionItem)session).appid;
        /// <summary>
        /// These accessors let a caller fill frmMPTemplate's AppID and OpenID from a session, show
        /// it with ShowFormDialog and read AppData, Content and Contenttype back for
        /// SendMaterialMessage.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTemplateAppId(object form, object appId) => ((frmMPTemplate)form).AppID = (string)appId;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetSessionOpenId(object session) => ((SessionItem)session).openid;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetTemplateOpenId(object form, object openId) => ((frmMPTemplate)form).OpenID = (string)openId;
        /// <summary>
        /// Modal: returns only after the form closes, with the form's DialogResult.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DialogResult ShowFormDialog(object form) => ((Form)form).ShowDialog();
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetTemplateAppData(object form) => ((frmMPTemplate)form).AppData;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetTemplateContent(object form) => ((frmMPTemplate)form).Content;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetTemplateContentType(object form) => ((frmMPTemplate)form).Contenttype;
        /// <summary>
        /// The content type int is passed through unchanged; session must be a SessionItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SendMaterialMessage(object form, object content, int contenttype, object session, object appData) => ((frmMain)form).SendMaterialMsg((string)content, contenttype, (SessionItem)session, (string)appData);
        /// <summary>
        /// frmMPMaterial and frmWeAppMaterial get the same accessors as the template form, minus
        /// OpenID.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMaterialAppId(object form, object appId) => ((frmMPMaterial)form).AppID = (string)appId;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMaterialContent(object form) => ((frmMPMaterial)form).Content;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMaterialContentType(object form) => ((frmMPMaterial)form).Contenttype;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMaterialAppData(object form) => ((frmMPMaterial)form).AppData;
        /// <summary>
        /// Count is the number of child tokens: properties for a JObject, items for a JArray.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetJsonCount(object container) => ((JContainer)container).Count;
        /// <summary>
        /// Queues the delegate on the control's UI thread and returns at once; throws
        /// InvalidOperationException if the control's handle is not yet created.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object BeginInvokeOnControl(object control, object method) => ((Control)control).BeginInvoke((Delegate)method);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetWeAppAppId(object form, object appId) => ((frmWeAppMaterial)form).AppID = (string)appId;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetWeAppContent(object form) => ((frmWeAppMaterial)form).Content;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetWeAppContentType(object form) => ((frmWeAppMaterial)form).Contenttype;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetWeAppAppData(object form) => ((frmWeAppMaterial)form).AppData;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetVoiceCacheDir()
        {
            // CombinePath can join this directory with a file name.
            return Config.CacheVoiceDir;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMessageClientMsgId(object message) => ((MessageItem)message).clientmsgid;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CombinePath(object first, object second)
        {
            // Path.Combine drops the first part when the second is rooted, so ("cache",
            // "C:\x.amr") gives "C:\x.amr"; a null argument throws ArgumentNullException.
            return Path.Combine((string)first, (string)second);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetChatContextForUser(object userName)
        {
            // GetChatStatus and GetChatContact read from the context returned here.
            return GlobalContext.GetChatContext((string)userName);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static ChatStatus GetChatStatus(object context) => ((ChatContext)context).Status;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetGlobalState()
        {
            return DialogProvider.AccountService.GetGlobalState();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetChatContact(object context, object userName) => ((ChatContext)context).GetContactInAll((string)userName);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool FileExists(object path)
        {
            // File.Exists returns false instead of throwing for null, empty or inaccessible paths.
            return File.Exists((string)path);
        }
        /// <summary>
        /// Takes a FileInfo, not a path; Length throws FileNotFoundException if the file is
        /// missing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long GetFileLength(object fileInfo) => ((FileInfo)fileInfo).Length;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetServiceHost()
        {
            return DialogProvider.AccountService.GetServiceHost();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetWeiXinAppInstance()
        {
            return WeiXinApp.Instance;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAppCache()
        {
            return DialogProvider.AccountService.GetAppCache();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetSessionStatus(object session) => ((SessionItem)session).status;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetAddWorkOrderInstance()
        {
            return frmAddWorkOrder.Instance;
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetNamedService(object name)
        {
            // GetMediaUrl casts the looked-up service to ChatService, so the name it is given must
            // resolve to one.
            return GlobalService.GetService((string)name);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMediaUrl(object service, object first, object second, object third) => ((ChatService)service).GetMediaURL((string)first, (string)second, (string)third);
        /// <summary>
        /// This and the following WXMsg setters overwrite one field each, with no validation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetFromUserName(object message, object userName) => ((WXMsg)message).FromUserName = (string)userName;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetToUserName(object message, object userName) => ((WXMsg)message).ToUserName = (string)userName;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMessageContent(object message, object content) => ((WXMsg)message).Content = (string)content;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMessageType(object message, int value) => ((WXMsg)message).Type = value;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static DateTime ValidateDateTime(object value)
        {
            // Converts an arbitrary value through CheckData.Check_DateTime, giving the DateTime
            // that SetCreateTime takes.
            return CheckData.Check_DateTime(value);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetCreateTime(object message, DateTime value) => ((WXMsg)message).CreateTime = value;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMsgId(object message, object msgId) => ((WXMsg)message).MsgId = (string)msgId;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMessageStatus(object message, int value) => ((WXMsg)message).Status = value;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetWxMessageContent(object message) => ((WXMsg)message).Content;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRuntimeInstance()
        {
            // Returns whatever LocalizedText18 produces, typed as object.
            return Localization.StringResources.LocalizedText18();
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object FormatString(object format, object arg)
        {
            // With arg 5, "{0} ok" gives "5 ok"; a {1} placeholder throws FormatException.
            return string.Format((string)format, arg);
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetToUserName(object message) => ((WXMsg)message).ToUserName;
        /// <summary>
        /// Regex helpers chain: GetRegexMatches, GetMatchEnumerator, then MoveNext on the
        /// IEnumerator before each GetEnumeratorCurrent, and GetCaptureValue on each Match.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetRegexMatches(object regex, object input) => ((Regex)regex).Matches((string)input);
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMatchEnumerator(object matches) => ((MatchCollection)matches).GetEnumerator();
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetEnumeratorCurrent(object enumerator) => ((IEnumerator)enumerator).Current;
        /// <summary>
        /// Match derives from Capture, so Value is the whole matched text; for a failed match it is
        /// "".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetCaptureValue(object capture) => ((Capture)capture).Value;
        /// <summary>
        /// Regex.Match never returns null; a failed match has Success false.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object MatchRegex(object regex, object input) => ((Regex)regex).Match((string)input);
    }
}
