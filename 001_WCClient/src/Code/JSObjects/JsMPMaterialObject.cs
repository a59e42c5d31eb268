/*
 * Exposes three JavaScript functions to the page in a frmMPMaterial form's embedded Chromium
 * browser and answers them. Two of them take a JSON object from the page and hand the work to a
 * thread-pool thread through small context objects. That work sends an HTTP request through the
 * form with an access token from SettingCacheManager, then marshals the outcome back to the form's
 * UI thread, where a script assembled from string-table text runs in the page. The third copies
 * the chosen item's fields onto the form and closes it with DialogResult.OK. The form reference
 * set in the constructor is the state that every path reads.
 */
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using WCClient.Code.Common;

namespace WCClient.Code.JSObjects
{
    public class JsMPMaterialObject : JSObject
    {
        /// <summary>
        /// Set once by the constructor. It supplies AppID, the HTTP request method and the browser,
        /// and receives the selection results; nested contexts reach it through their Owner links.
        /// </summary>
        private WCClient.Forms.frmMPMaterial form;

        internal JsMPMaterialObject(WCClient.Forms.frmMPMaterial frm)
        {
            form = frm;
            // Each AddJsFunction adds a function, named by a string-table entry, to this JS
            // object, and the handler is attached to its Execute event, so a page call lands in
            // the matching method.
            BindExecuteHandler(AddJsFunction(this, LookupResourceText(132376)), new CfrV8HandlerExecuteEventHandler(OnQueryMaterialPage));
            BindExecuteHandler(AddJsFunction(this, LookupResourceText(132396)), new CfrV8HandlerExecuteEventHandler(OnRequestMaterial));
            BindExecuteHandler(AddJsFunction(this, LookupResourceText(132418)), new CfrV8HandlerExecuteEventHandler(OnMaterialSelected));
        }

        private void OnRequestMaterial(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                // Arguments is cast to Array only to test its Length; a call with no arguments
                // returns without sending anything back to the page.
                if (GetEventArguments(args) == null || ((Array)GetEventArguments(args)).Length == 0)
                {
                    return;
                }
                TokenRequestContext context = new TokenRequestContext();
                context.Owner = this;
                // The first argument is turned into text with ToString and parsed as a JSON
                // object. Text that is not JSON throws and ends in the catch below, while a JSON
                // null gives null, which is checked next.
                context.data = JsonConvert.DeserializeObject<JObject>(((object[])GetEventArguments(args))[0].ToString());
                if (context.data == null)
                {
                    return;
                }
                // A form with an empty AppID gets no request and no reply script.
                if (StringEquals(GetAppId(form), ""))
                {
                    return;
                }
                // Action.BeginInvoke runs FetchMaterialData on a thread-pool thread with no
                // callback, so the blocking request does not hold the browser callback. Exceptions
                // thrown there are not caught by this method's catch block.
                InvokeAsync(new Action(context.FetchMaterialData), null, null);
            }
            catch (Exception ex)
            {
                // Errors are logged as a string-table prefix followed by the exception text, and
                // the page is not told.
                LogMessage(ConcatStrings(LookupResourceText(134602), ex.ToString()));
            }
        }

        private void OnMaterialSelected(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            JObject data = null;
            try
            {
                if (GetEventArguments(args) == null || ((Array)GetEventArguments(args)).Length == 0)
                {
                    return;
                }
                data = JsonConvert.DeserializeObject<JObject>(((object[])GetEventArguments(args))[0].ToString());
                if (data == null)
                {
                    return;
                }
                // CheckString and CheckInt normalize each JSON value, including the null the
                // indexer returns for a missing key. The values are stored before the form closes,
                // so code reading AppData, Content and Contenttype afterwards finds them set.
                SetAppData(form, CheckString(GetJsonValue(data, LookupResourceText(133140))));
                SetContent(form, CheckString(GetJsonValue(data, LookupResourceText(8026))));
                SetContentType(form, CheckInt(GetJsonValue(data, LookupResourceText(134576))));
                // DialogResult is set before Close, so the form ends with OK as its result.
                SetDialogResult(form, DialogResult.OK);
                CloseForm(form);
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(LookupResourceText(132548), ex.ToString()));
            }
        }

        /// <summary>
        /// Uses the same argument checks as OnRequestMaterial, but here an AppID that is null stops
        /// the query as well as an empty one; BuildPageQuery then runs on a thread-pool thread.
        /// </summary>
        private void OnQueryMaterialPage(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (GetEventArguments(args) == null || ((Array)GetEventArguments(args)).Length == 0)
                {
                    return;
                }
                PageQueryContext context = new PageQueryContext();
                context.Owner = this;
                context.data = JsonConvert.DeserializeObject<JObject>(((object[])GetEventArguments(args))[0].ToString());
                if (context.data == null)
                {
                    return;
                }
                if (StringEquals(GetAppId(form), "") || GetAppId(form) == null)
                {
                    return;
                }
                InvokeAsync(new Action(context.BuildPageQuery), null, null);
            }
            catch (Exception ex)
            {
                LogMessage(ConcatStrings(LookupResourceText(134662), ex.ToString()));
            }
        }

        /// <summary>
        /// The Notify methods are queued to the form's UI thread with BeginInvoke, and each runs a
        /// script of the same shape: a fixed prefix, a token string, then a fixed suffix.
        /// </summary>
        private void NotifyEmptyResponse()
        {
            RunScript(GetChromium(form), ConcatThreeStrings(LookupResourceText(132712), GetCurrentToken(), LookupResourceText(7358)));
        }

        private void NotifyFetchFailed()
        {
            RunScript(GetChromium(form), ConcatThreeStrings(LookupResourceText(132712), GetCurrentToken(), LookupResourceText(7358)));
        }

        private void NotifyPageEmptyResponse()
        {
            RunScript(GetChromium(form), ConcatThreeStrings(LookupResourceText(132712), GetCurrentToken(), LookupResourceText(7358)));
        }

        private void NotifyTokenExpired()
        {
            // Runs after ResetAccessToken has been called, and splices in GetAlternateToken's
            // value instead of GetCurrentToken's; this is the only difference from the other
            // Notify methods.
            RunScript(GetChromium(form), ConcatThreeStrings(LookupResourceText(132712), GetAlternateToken(), LookupResourceText(7358)));
        }

        private void NotifyPageFailed()
        {
            RunScript(GetChromium(form), ConcatThreeStrings(LookupResourceText(132712), GetCurrentToken(), LookupResourceText(7358)));
        }

        /// <summary>
        /// Returns the string-table entry for a number as an object that callers cast to string. JS
        /// function names, JSON keys, addresses and script fragments in this class all come from
        /// here, and each nested class repeats the same lookup.
        /// </summary>
        internal static object LookupResourceText(int a)
        {
            return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
        }

        /// <summary>
        /// The wrappers from here down only cast their object arguments and forward one call, so a
        /// wrong type surfaces as InvalidCastException at the call site.
        /// </summary>
        internal static object AddJsFunction(object a, object b) => ((JSObject)a).AddFunction((string)b);

        internal static void BindExecuteHandler(object a, object b) => ((JSFunction)a).Execute += (CfrV8HandlerExecuteEventHandler)b;

        internal static object GetEventArguments(object a) => ((CfrV8HandlerExecuteEventArgs)a).Arguments;

        internal static object GetAppId(object a) => ((WCClient.Forms.frmMPMaterial)a).AppID;

        /// <summary>
        /// Ordinal equality: two nulls are equal, but null and the empty string are not.
        /// </summary>
        internal static bool StringEquals(object a, object b)
        {
            return (string)a == (string)b;
        }

        internal static object InvokeAsync(object a, object b, object c) => ((Action)a).BeginInvoke((AsyncCallback)b, c);

        internal static object ConcatStrings(object a, object b)
        {
            return string.Concat((string)a, (string)b);
        }

        internal static void LogMessage(object a)
        {
            LogHelper.Log((string)a);
        }

        /// <summary>
        /// Returns null for a missing key, and that null is passed on to CheckString or CheckInt.
        /// </summary>
        internal static object GetJsonValue(object a, object b) => ((JObject)a)[(string)b];

        internal static object CheckString(object a)
        {
            return CheckData.Check_String(a);
        }

        internal static void SetAppData(object a, object b) => ((WCClient.Forms.frmMPMaterial)a).AppData = (string)b;

        internal static void SetContent(object a, object b) => ((WCClient.Forms.frmMPMaterial)a).Content = (string)b;

        internal static int CheckInt(object a)
        {
            return CheckData.Check_Int(a);
        }

        internal static void SetContentType(object a, int value) => ((WCClient.Forms.frmMPMaterial)a).Contenttype = value;

        internal static void SetDialogResult(object a, DialogResult b) => ((Form)a).DialogResult = b;

        internal static void CloseForm(object a) => ((Form)a).Close();

        internal static object GetChromium(object a) => ((Net.HtmlUI.WinFormium)a).Chromium;

        internal static object GetCurrentToken()
        {
            return AppContextProvider.RuntimeHelper.vXSGGJoHLZ();
        }

        internal static object ConcatThreeStrings(object a, object b, object c)
        {
            return string.Concat((string)a, (string)b, (string)c);
        }

        /// <summary>
        /// Runs the script in the given browser; the bool result is ignored by every caller in this
        /// class.
        /// </summary>
        internal static bool RunScript(object a, object b) => ((BrowserCore)a).ExecuteJavascript((string)b);

        internal static object GetAlternateToken()
        {
            return AppContextProvider.RuntimeHelper.Ur7GXqiOax();
        }

        /// <summary>
        /// Carries the page's JSON object and the owner across to the background thread for a
        /// single OnRequestMaterial call.
        /// </summary>
        private sealed class TokenRequestContext
        {
            internal JObject data;

            internal JsMPMaterialObject Owner;

            internal void FetchMaterialData()
            {
                // publish is created first and linked back to this context, so PublishResult,
                // which runs later on the UI thread, can read both the response and the page's
                // original data.
                PublishContext publish = new PublishContext();
                publish.ParentContext = this;
                // A null token ends the call silently: the page gets no reply script.
                WCClient.Code.Models.TokenItem token = SettingCacheManager.GetMPAccessToken(true);
                if (token == null)
                {
                    return;
                }
                // The token and AppID are added to the page's own object, which then serves as the
                // request body. JObject.Add throws ArgumentException if the page already supplied
                // a property with either name.
                AddJsonProperty(data, LookupResourceText(10740), ToJsonToken(GetTokenValue(token)));
                AddJsonProperty(data, LookupResourceText(8346), ToJsonToken(GetAppId(Owner.form)));
                // This HTTP call blocks, and it runs on the background thread rather than the UI
                // thread, using a fixed address from the string table.
                string text = Owner.form.WeChat_Token_HttpRequest((string)LookupResourceText(186368), data, "");
                publish.jobj = null;
                // string.Compare returns 0 only for equal strings, so the response is parsed only
                // when it differs from one fixed text. A JSON value that is not an object becomes
                // null through the as cast, and text that is not JSON throws.
                if (CompareStrings(LookupResourceText(25788), text) != 0)
                {
                    publish.jobj = DeserializeJson(text) as JObject;
                }
                // Control.BeginInvoke needs a live window handle, so a form that was closed, or
                // never shown, while the request ran gets no reply at all.
                if (!IsHandleCreated(Owner.form) || IsDisposedControl(Owner.form))
                {
                    return;
                }
                if (publish.jobj == null)
                {
                    BeginInvokeOnControl(Owner.form, new Action(Owner.NotifyEmptyResponse));
                    return;
                }
                // For a missing key the indexer gives null and Convert.ToBoolean(null) returns
                // false, so only a value that converts to true takes this failure path.
                if (ToBooleanValue(GetJsonProperty(publish.jobj, LookupResourceText(25814))))
                {
                    BeginInvokeOnControl(Owner.form, new Action(Owner.NotifyFetchFailed));
                    return;
                }
                // Success path: the reply script is built on the UI thread from publish.jobj and
                // the page data.
                BeginInvokeOnControl(Owner.form, new Action(publish.PublishResult));
            }

            internal static object LookupResourceText(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetTokenValue(object a) => ((WCClient.Code.Models.TokenItem)a).token;

            internal static object ToJsonToken(object a)
            {
                return (JToken)(string)a;
            }

            /// <summary>
            /// Throws on a duplicate property name rather than replacing the value.
            /// </summary>
            internal static void AddJsonProperty(object a, object b, object c) => ((JObject)a).Add((string)b, (JToken)c);

            internal static object GetAppId(object a) => ((WCClient.Forms.frmMPMaterial)a).AppID;

            internal static int CompareStrings(object a, object b)
            {
                return string.Compare((string)a, (string)b);
            }

            internal static object DeserializeJson(object a)
            {
                return JsonConvert.DeserializeObject((string)a);
            }

            internal static bool IsHandleCreated(object a) => ((Control)a).IsHandleCreated;

            internal static bool IsDisposedControl(object a) => ((Control)a).IsDisposed;

            internal static object BeginInvokeOnControl(object a, object b) => ((Control)a).BeginInvoke((Delegate)b);

            internal static object GetJsonProperty(object a, object b) => ((JObject)a)[(string)b];

            internal static bool ToBooleanValue(object a)
            {
                return Convert.ToBoolean(a);
            }
        }

        /// <summary>
        /// Holds the parsed response for the UI-thread step and links back to the request context
        /// for the page data and the form.
        /// </summary>
        private sealed class PublishContext
        {
            internal JObject jobj;

            internal TokenRequestContext ParentContext;

            internal void PublishResult()
            {
                // The script is a prefix, the response property as text, a separator, a value read
                // back from the page's request object, then a suffix. The response property must
                // be present, because ToString on the null returned for a missing key throws. A
                // JSON string gives its raw text without quotes.
                string result = ((string)ConcatStringArray(new string[] { (string)LookupResourceText(426626), GetJsonProperty(jobj, LookupResourceText(25868)).ToString(), (string)LookupResourceText(11664), (string)CheckStringValue(GetJsonProperty(ParentContext.data, LookupResourceText(12740))), (string)LookupResourceText(7358) }));
                RunScript(GetChromium(ParentContext.Owner.form), result);
            }

            internal static object LookupResourceText(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetJsonProperty(object a, object b) => ((JObject)a)[(string)b];

            internal static object CheckStringValue(object a)
            {
                return CheckData.Check_String(a);
            }

            internal static object ConcatStringArray(object a)
            {
                return string.Concat((string[])a);
            }

            internal static object GetChromium(object a) => ((Net.HtmlUI.WinFormium)a).Chromium;

            internal static bool RunScript(object a, object b) => ((BrowserCore)a).ExecuteJavascript((string)b);
        }

        /// <summary>
        /// Background worker for OnQueryMaterialPage. BuildPageQuery hands its result through
        /// PageQueryParams, PageResponseContext and PageSummaryContext to the UI thread.
        /// </summary>
        private sealed class PageQueryContext
        {
            internal JObject data;

            internal JsMPMaterialObject Owner;

            internal void BuildPageQuery()
            {
                // query keeps a back link to this context, so the UI step reaches the form through
                // Response.Query.Owner.Owner.form.
                PageQueryParams query = new PageQueryParams();
                query.Owner = this;
                string appId = (string)GetAppId(Owner.form);
                query.pagecount = ToIntValue(GetJsonProperty(data, LookupResourceText(415738)));
                // A page size of 0 falls back to 15. The same value later divides the total, so
                // the fallback also keeps that division from using zero.
                query.pagecount = query.pagecount == 0 ? 15 : query.pagecount;
                query.pageindex = ToIntValue(GetJsonProperty(data, LookupResourceText(415760)));
                query.media_type = (string)CheckStringValue(GetJsonProperty(data, LookupResourceText(8360)));
                string searchValue = (string)CheckStringValue(GetJsonProperty(data, LookupResourceText(41170)));
                string extraValue = (string)CheckStringValue(GetJsonProperty(data, LookupResourceText(95352)));

                JObject request = new JObject();
                // The page number becomes a zero-based item offset stored under the same key it
                // was read from. For example, pageindex 3 with pagecount 15 sends (3 - 1) * 15 =
                // 30, and page 1 starts at 0.
                AddJsonProperty(request, LookupResourceText(415760), ToJsonInt((query.pageindex - 1) * query.pagecount));
                AddJsonProperty(request, LookupResourceText(2002), ToJsonInt(query.pagecount));
                AddJsonProperty(request, LookupResourceText(8346), ToJsonString(appId));
                AddJsonProperty(request, LookupResourceText(8360), ToJsonString(query.media_type));
                AddJsonProperty(request, LookupResourceText(41170), ToJsonString(searchValue));
                AddJsonProperty(request, LookupResourceText(95352), ToJsonString(extraValue));

                // The token is fetched after the body is built; a null token ends the query with
                // no reply to the page.
                WCClient.Code.Models.TokenItem token = SettingCacheManager.GetMPAccessToken(true);
                if (token == null)
                {
                    return;
                }
                AddJsonProperty(request, LookupResourceText(10740), ToJsonString(CheckStringValue(GetTokenValue(token))));

                // One media_type value selects a second address, and every other type uses the
                // default one.
                string url = (string)LookupResourceText(426684);
                if (StringEquals(query.media_type, LookupResourceText(426716)))
                {
                    url = (string)LookupResourceText(426722);
                }
                string text = Owner.form.WeChat_Token_HttpRequest(url, request, "");
                // A response equal to this fixed text ends the query without any reply to the
                // page.
                if (CompareStrings(LookupResourceText(88128), text) == 0)
                {
                    return;
                }

                PageResponseContext response = new PageResponseContext();
                response.Query = query;
                JObject result = DeserializeJson(text) as JObject;
                // Same handle check as in FetchMaterialData: BeginInvoke cannot be used on a form
                // without a live handle.
                if (!IsHandleCreated(Owner.form) || IsDisposedControl(Owner.form))
                {
                    return;
                }
                if (result == null)
                {
                    BeginInvokeOnControl(Owner.form, new Action(Owner.NotifyPageEmptyResponse));
                    return;
                }
                // When the flag is true, one specific code value leads to ResetAccessToken
                // followed by the token-expired reply, and any other code gets the plain failure
                // reply.
                if (ToBooleanValue(GetJsonProperty(result, LookupResourceText(25814))))
                {
                    if (StringEquals(GetJsonProperty(result, LookupResourceText(25832)).ToString(), LookupResourceText(25842)))
                    {
                        ResetAccessToken();
                        BeginInvokeOnControl(Owner.form, new Action(Owner.NotifyTokenExpired));
                        return;
                    }
                    BeginInvokeOnControl(Owner.form, new Action(Owner.NotifyPageFailed));
                    return;
                }

                // The inner data arrives as a JSON string and is parsed a second time. A value
                // that is not a JSON object ends the query silently.
                response.obj_data = DeserializeJson(CheckStringValue(GetJsonProperty(result, LookupResourceText(25868)))) as JObject;
                if (response.obj_data == null)
                {
                    return;
                }
                PageSummaryContext summary = new PageSummaryContext();
                summary.Response = response;
                summary.total = ToIntValue(GetJsonProperty(summary.Response.obj_data, LookupResourceText(415838)));
                // Both operands are cast to double before dividing, so a partial last page is
                // counted. For example, total 31 with pagecount 15 gives 2.07, which rounds up to
                // 3 pages, where int division would give 2.
                summary.totalpage = (int)CeilingValue((double)summary.total / (double)summary.Response.Query.pagecount);
                // Only this path sends the query results back to the page, with the summary object
                // carrying the numbers to the UI thread.
                BeginInvokeOnControl(Owner.form, new Action(summary.ReportPageSummary));
            }

            internal static object GetAppId(object a) => ((WCClient.Forms.frmMPMaterial)a).AppID;

            internal static object LookupResourceText(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetJsonProperty(object a, object b) => ((JObject)a)[(string)b];

            internal static int ToIntValue(object a)
            {
                return CheckData.Check_Int(a);
            }

            internal static object CheckStringValue(object a)
            {
                return CheckData.Check_String(a);
            }

            internal static object ToJsonInt(int a)
            {
                return (JToken)a;
            }

            internal static void AddJsonProperty(object a, object b, object c) => ((JObject)a).Add((string)b, (JToken)c);

            internal static object ToJsonString(object a)
            {
                return (JToken)(string)a;
            }

            internal static object GetTokenValue(object a) => ((WCClient.Code.Models.TokenItem)a).token;

            internal static bool StringEquals(object a, object b)
            {
                return (string)a == (string)b;
            }

            internal static int CompareStrings(object a, object b)
            {
                return string.Compare((string)a, (string)b);
            }

            internal static object DeserializeJson(object a)
            {
                return JsonConvert.DeserializeObject((string)a);
            }

            internal static bool IsHandleCreated(object a) => ((Control)a).IsHandleCreated;

            internal static bool IsDisposedControl(object a) => ((Control)a).IsDisposed;

            internal static object BeginInvokeOnControl(object a, object b) => ((Control)a).BeginInvoke((Delegate)b);

            internal static bool ToBooleanValue(object a)
            {
                return Convert.ToBoolean(a);
            }

            internal static bool ResetAccessToken()
            {
                return SettingCacheManager.ResetMPAccessToken();
            }

            internal static double CeilingValue(double a)
            {
                return Math.Ceiling(a);
            }
        }

        /// <summary>
        /// Links the parsed inner data object to the query parameters that produced it.
        /// </summary>
        private sealed class PageResponseContext
        {
            public JObject obj_data;

            public PageQueryParams Query;
        }

        /// <summary>
        /// Request values reused by the UI step. pageindex is the page's 1-based number, not the
        /// offset sent with the request.
        /// </summary>
        private sealed class PageQueryParams
        {
            public int pageindex;

            public string media_type;

            public int pagecount;

            public PageQueryContext Owner;
        }

        /// <summary>
        /// Carries the computed totals, together with the response, to the UI thread.
        /// </summary>
        private sealed class PageSummaryContext
        {
            public int totalpage;

            public int total;

            public PageResponseContext Response;

            internal void ReportPageSummary()
            {
                // string.Concat(object[]) turns the ints into text and treats null items as empty.
                // The array order fixes the order in which the script receives pageindex,
                // totalpage and total, each preceded by the same separator entry.
                RunScript(GetChromium(Response.Query.Owner.Owner.form), ConcatObjects(new object[]
                {
                    LookupResourceText(426742),
                    CheckStringValue(GetJsonProperty(Response.obj_data, LookupResourceText(10728))),
                    LookupResourceText(444),
                    Response.Query.pageindex,
                    LookupResourceText(444),
                    totalpage,
                    LookupResourceText(444),
                    total,
                    LookupResourceText(11664),
                    Response.Query.media_type,
                    LookupResourceText(8610),
                    Response.Query.pagecount,
                    LookupResourceText(7358)
                }));
            }

            internal static object GetChromium(object a)
            {
                return ((Net.HtmlUI.WinFormium)a).Chromium;
            }

            internal static object LookupResourceText(int a)
            {
                return global::StringTable.ResourceLookup.GDW0hjWIw4Y(a);
            }

            internal static object GetJsonProperty(object a, object b) => ((JObject)a)[(string)b];

            internal static object CheckStringValue(object a)
            {
                return CheckData.Check_String(a);
            }

            internal static object ConcatObjects(object a)
            {
                return string.Concat((object[])a);
            }

            internal static bool RunScript(object a, object b) => ((BrowserCore)a).ExecuteJavascript((string)b);
        }
    }
}
