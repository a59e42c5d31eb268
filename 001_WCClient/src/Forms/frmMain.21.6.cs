/*
 * Nested helpers of the main form that ask the server about one chat message and show the result
 * in the form's browser view. ResendMsgContext.FetchPageData and ChatSyncTask.FetchChatData each
 * call RequestCommon.HttpGetData with a URL built from the server URL, account ID and current tick
 * count, plus session, visitor and client message IDs as parameters. Each reads one field from the
 * JSON reply and stores the outcome in a new result object. That object goes to the form's UI
 * thread with BeginInvoke, where StatusNotifier or StatusReporter runs a JavaScript string only
 * when the outcome is not a success. Each result object keeps a back-reference to its context, so
 * the callback reaches the same form.
 */
#pragma warning disable 1591

namespace WCClient.Forms
{

    using Chromium;
    using Chromium.WebBrowser;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using Net.HtmlUI;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Windows.Forms;
    using WCClient.Code;
    using WCClient.Code.Common;
    using WCClient.Code.Models;
    using WCClient.Code.WeiXin.Models;
    
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Static wrappers that cast their object arguments and forward each call to a single
        /// member: Chromium browser and frame access, Json.NET serialization, three-string
        /// concatenation and running JavaScript in a frame.
        /// </summary>
        private sealed class BrowserHelpers
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool AlwaysTrue() => true;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool AlwaysFalse() => false;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetFormiumChromium(object a) => ((Formium) a).Chromium;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetBrowserCoreBrowser(object a) => ((BrowserCore) a).Browser;


            /// <summary>
            /// Returns the string stored under the integer id through the shared resource helper.
            /// The id is only a lookup key.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetResourceText(int a)
            {
                return Helpers.CacheKeyBuilder.DSxib30Tiuu(a);
            }


            /// <summary>
            /// Looks up a frame of the browser by the name passed in b.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetFrame7(object a, object b) => ((CfxBrowser) a).GetFrame((string) b);


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetChatUser(object a) => ((WXUser) a).ChatUser;


            /// <summary>
            /// b chooses indented or single-line JSON. A null a serializes to the text null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object SerializeToJson(object a, Newtonsoft.Json.Formatting b)
            {
                return JsonConvert.SerializeObject(a, b);
            }


            /// <summary>
            /// String.Concat treats any null part as empty, so the result is never null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatStrings(object a, object b, object c)
            {
                return String.Concat((string) a, (string) b, (string) c);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static void ExecuteJavaScript2(object a, object b) => ((CfxFrame) a).ExecuteJavaScript((string) b);
        }


        private sealed partial class ResendMsgContext
        {
            /// <summary>
            /// Runs the request on the calling thread and hands only the outcome to the UI thread,
            /// through the notifier created first.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void FetchPageData()
            {
                // Made before the request so that its success flag and back-reference are set
                // before the queued callback reads them.
                frmMain.StatusNotifier notifier = new frmMain.StatusNotifier();
                notifier.ceq = this;

                // Three request parameters, keyed by resource strings: the session's numeric id as
                // text, its visitor id, and the client message id.
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add((string) GetLocalizedString(8346), GetSessionId(session).ToString());
                parameters.Add((string) GetLocalizedString(8280), (string) GetVisitorId(session));
                parameters.Add((string) GetLocalizedString(24762), clientmsgid.ToString());

                // The five parts are joined with no separator. The last part is the tick count of
                // local time, for example 638000000000000000, so two calls made at different times
                // produce different URLs.
                object[] urlParts = new object[5];
                urlParts[0] = WCClient.Code.Config.ServerURL;
                urlParts[1] = GetLocalizedString(87396);
                urlParts[2] = Config.AccountID;
                urlParts[3] = GetLocalizedString(10480);
                DateTime now = GetCurrentTime();
                urlParts[4] = now.Ticks;
                string url = (string) ConcatObjects(urlParts);

                string response = WCClient.Code.RequestCommon.HttpGetData(url, (string) GetLocalizedString(377468), parameters);
                // Starts as failure. Only the branch below can set it to true.
                notifier.success = false;

                // A reply equal to this resource string counts as failure and is not parsed.
                // String.Compare is culture- and case-sensitive and returns 0 only on a match.
                if (CompareStrings(GetLocalizedString(26566), response) != 0)
                {
                    // The "as" cast gives null when the reply parses to an array or a plain value
                    // instead of an object.
                    JObject json = ParseJson(response) as JObject;
                    // Success is recorded when the named field does not pass CheckData.Check_Bool.
                    // For example, a reply whose field fails that check sets success to true.
                    if (!CheckBool(GetJsonValue(json, GetLocalizedString(26592))))
                    {
                        notifier.success = true;
                    }
                }

                // BeginInvoke needs a live window handle and throws without one. If the form has
                // no handle or is disposed, the outcome is dropped and no script runs.
                if (IsHandleCreated(ceo) && !IsDisposed(ceo))
                {
                    // Queues RunStatusScript on the thread that owns ceo and returns without
                    // waiting for it.
                    BeginInvokeOnControl(ceo, new System.Action(notifier.RunStatusScript));
                }
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetLocalizedString(int a)
            {
                return Helpers.CacheKeyBuilder.DSxib30Tiuu(a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static long GetSessionId(object a) => ((SessionItem) a).sessionid;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetVisitorId(object a) => ((SessionItem) a).visitorid;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static System.DateTime GetCurrentTime()
            {
                // Local time, used only for its tick count in the URL.
                return DateTime.Now;
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatObjects(object a)
            {
                // Calls ToString on each element and treats null elements as empty strings.
                return String.Concat((object[]) a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int CompareStrings(object a, object b)
            {
                return String.Compare((string) a, (string) b);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ParseJson(object a)
            {
                // Called without a target type, so Json.NET returns a JToken tree. Text that is
                // not valid JSON throws instead.
                return JsonConvert.DeserializeObject((string) a);
            }


            /// <summary>
            /// The JObject indexer returns null when the property is missing.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetJsonValue(object a, object b) => ((JObject) a)[(string) b];


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool CheckBool(object a)
            {
                return CheckData.Check_Bool(a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object CheckString(object a)
            {
                return CheckData.Check_String(a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsHandleCreated(object a) => ((Control) a).IsHandleCreated;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsDisposed(object a) => ((Control) a).IsDisposed;


            /// <summary>
            /// Returns the IAsyncResult, which FetchPageData ignores.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object BeginInvokeOnControl(object a, object b) => ((Control) a).BeginInvoke((System.Delegate) b);
        }


        private sealed partial class StatusNotifier
        {
            /// <summary>
            /// Runs on the UI thread. The script runs when the reply matched the comparison string
            /// or when the field passed Check_Bool.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void RunStatusScript()
            {
                if (!success)
                {
                    // The script is a resource string, then a LabelProvider token, then a second
                    // resource string, run in the form that ceq's request used.
                    RunFormiumScript(ceq.ceo,
                        ConcatTexts(GetResourceString(20752), GetTimestampToken(),
                            GetResourceString(8204)));
                }
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetResourceString(int a)
            {
                return Helpers.CacheKeyBuilder.DSxib30Tiuu(a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetTimestampToken()
            {
                // StatusReporter fills the same position with a different LabelProvider call.
                return AccountService.LabelProvider.u4EaJHX37J();
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatTexts(object a, object b, object c)
            {
                return String.Concat((string) a, (string) b, (string) c);
            }


            /// <summary>
            /// Returns ExecuteJavascript's bool, which RunStatusScript ignores.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool RunFormiumScript(object a, object b) => ((Formium) a).ExecuteJavascript((string) b);
        }


        private sealed partial class ChatSyncTask
        {
            /// <summary>
            /// Follows the same steps as ResendMsgContext.FetchPageData. It differs only in the
            /// second HttpGetData argument and in posting a StatusReporter, which reads ces through
            /// ceu.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void FetchChatData()
            {
                // Created before the request so its fields are set before the queued ReportStatus
                // reads them.
                frmMain.StatusReporter reporter = new frmMain.StatusReporter();
                reporter.ceu = this;

                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add((string) GetLocalizedText(8346), GetSessionIdValue(session).ToString());
                parameters.Add((string) GetLocalizedText(8280), (string) GetVisitorIdValue(session));
                parameters.Add((string) GetLocalizedText(24762), clientmsgid.ToString());

                object[] urlParts = new object[5];
                urlParts[0] = WCClient.Code.Config.ServerURL;
                urlParts[1] = GetLocalizedText(87396);
                urlParts[2] = Config.AccountID;
                urlParts[3] = GetLocalizedText(10480);
                DateTime now = GetCurrentDateTime();
                urlParts[4] = now.Ticks;
                string url = (string) ConcatObjectArray(urlParts);

                // The only request argument that differs from FetchPageData: a different resource
                // id in the second position.
                string response = WCClient.Code.RequestCommon.HttpGetData(url, (string) GetLocalizedText(377490), parameters);
                // Starts as failure. Only the parsed-reply branch can set it to true.
                reporter.success = false;

                if (CompareTexts(GetLocalizedText(26566), response) != 0)
                {
                    JObject json = ParseJsonObject(response) as JObject;
                    // As in FetchPageData, success means the field failed Check_Bool.
                    if (!CheckBoolValue(GetJsonProperty(json, GetLocalizedText(26592))))
                    {
                        reporter.success = true;
                    }
                }

                // Skips posting when the control has no handle or is disposed, because BeginInvoke
                // would throw.
                if (IsControlHandleCreated(ces) && !IsControlDisposed(ces))
                {
                    BeginInvokeControl(ces, new System.Action(reporter.ReportStatus));
                }
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetLocalizedText(int a)
            {
                return Helpers.CacheKeyBuilder.DSxib30Tiuu(a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static long GetSessionIdValue(object a) => ((SessionItem) a).sessionid;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetVisitorIdValue(object a) => ((SessionItem) a).visitorid;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static System.DateTime GetCurrentDateTime()
            {
                return DateTime.Now;
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatObjectArray(object a)
            {
                // Null elements become empty strings, so the joined URL is never null.
                return String.Concat((object[]) a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static int CompareTexts(object a, object b)
            {
                // Returns 0 only when the reply equals the comparison string exactly under the
                // current culture.
                return String.Compare((string) a, (string) b);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ParseJsonObject(object a)
            {
                return JsonConvert.DeserializeObject((string) a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetJsonProperty(object a, object b) => ((JObject) a)[(string) b];


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool CheckBoolValue(object a)
            {
                return CheckData.Check_Bool(a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object CheckStringValue(object a)
            {
                return CheckData.Check_String(a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlHandleCreated(object a) => ((Control) a).IsHandleCreated;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool IsControlDisposed(object a) => ((Control) a).IsDisposed;


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object BeginInvokeControl(object a, object b) => ((Control) a).BeginInvoke((System.Delegate) b);
        }


        private sealed partial class StatusReporter
        {
            /// <summary>
            /// Runs on the UI thread after FetchChatData. It does nothing on success.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void ReportStatus()
            {
                if (!success)
                {
                    // The script is a resource string, then a token from the second LabelProvider
                    // call, then a second resource string, run in ces.
                    ExecuteFormiumScript(ceu.ces,
                        ConcatTokenText(GetResourceTextValue(20752), GetClientToken(),
                            GetResourceTextValue(8204)));
                }
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetResourceTextValue(int a)
            {
                return Helpers.CacheKeyBuilder.DSxib30Tiuu(a);
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object GetClientToken()
            {
                return AccountService.LabelProvider.e8SaCpDV4P();
            }


            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static object ConcatTokenText(object a, object b, object c)
            {
                return String.Concat((string) a, (string) b, (string) c);
            }


            /// <summary>
            /// Returns ExecuteJavascript's bool, which ReportStatus ignores.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal static bool ExecuteFormiumScript(object a, object b) => ((Formium) a).ExecuteJavascript((string) b);
        }


        /// <summary>
        /// Declared without partial and with no members, so instances carry no state.
        /// </summary>
        private sealed class EvaluateChatWorker
        {
        }
    }
}
