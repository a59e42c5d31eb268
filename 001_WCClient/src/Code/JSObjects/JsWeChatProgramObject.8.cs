/*
 * Nested helper classes hold the state for background requests and post their results back to the
 * UI thread. ScanState turns the incoming query into a paged request that carries an access token
 * and sends it through settingForm. If the form still has a live handle, it queues
 * PageState.RequestPage, which parses the reply, works out the page totals and pushes a JSON
 * object into a named browser frame as script. FirstCallState follows the same fetch, request and
 * post sequence through a TokenContext. ScriptExecutor runs two scripts after a successful parse,
 * and ShareState wraps Control calls in object-typed parameters.
 */
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System;
using System.Linq;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsWeChatProgramObject : JSObject
    {
        private sealed partial class ShareState
        {
            /// <summary>
            /// Each wrapper casts its argument directly, so passing anything other than a Control
            /// throws InvalidCastException.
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
            /// Queues the delegate on the control's thread and returns the IAsyncResult without
            /// waiting for it to finish.
            /// </summary>
            internal static object BeginControlInvoke(object control, object method)
            {
                return ((Control)control).BeginInvoke((Delegate)method);
            }

            internal static object ConcatStrings(object first, object second)
            {
                // string.Concat treats a null argument as an empty string.
                return string.Concat((string)first, (string)second);
            }

            internal static void LogMessage(object message)
            {
                LogHelper.Log((string)message);
            }
        }

        private sealed class ScriptExecutor
        {
            public string result;
            public ShareState Program;

            internal void ExecuteScript()
            {
                // Both scripts run only when the parsed response reports success; otherwise the
                // method returns without doing anything.
                JObject response = Program.fea.ParseWeAppMessage(result);
                if (!CheckData.Check_Bool(response[LookupString(7436)]))
                    return;
                // The main view runs its script before the named frame receives the response's
                // data field embedded in script text.
                Program.fea.settingForm.Chromium.ExecuteJavascript(LookupString(135962) + global::AppContextProvider.RuntimeHelper.OEbGBLQAyb() + LookupString(7358));
                Program.fea.settingForm.Chromium.Browser.GetFrame(LookupString(18260)).ExecuteJavaScript(LookupString(457414) + response[LookupString(25868)].ToString() + LookupString(500));
            }

            private static string LookupString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class ScanState
        {
            public JObject data;
            public JsWeChatProgramObject Program;

            internal void BuildRequest()
            {
                PageState page = new PageState();
                page.Owner = this;
                // With no token, the method returns before any request is sent and nothing is
                // posted to the form.
                TokenItem token = SettingCacheManager.GetMPAccessToken(true);
                if (token == null)
                    return;
                string condition1 = (string)CheckData.Check_String(data[GetString(8346)]);
                page.pagecount = CheckData.Check_Int(data[GetString(415738)]);
                // A missing or zero page size falls back to 20, which also keeps the later
                // page-total division away from zero.
                page.pagecount = page.pagecount == 0 ? 20 : page.pagecount;
                page.pageindex = CheckData.Check_Int(data[GetString(415760)]);
                string condition2 = (string)CheckData.Check_String(data[GetString(61008)]);
                string condition3 = (string)CheckData.Check_String(data[GetString(423376)]);

                JObject requstData = new JObject();
                // Converts the 1-based page index into an item offset: page 3 with size 20 gives
                // offset 40, and page 1 gives 0.
                requstData.Add(GetString(415760), (page.pageindex - 1) * page.pagecount);
                requstData.Add(GetString(2002), page.pagecount);
                requstData.Add(GetString(8346), condition1);
                requstData.Add(GetString(10740), token.token);
                requstData.Add(GetString(61008), condition2);
                requstData.Add(GetString(423376), condition3);
                // The HTTP call blocks the calling thread, and its raw text is stored on the
                // PageState before the UI callback is queued.
                page.Ret = Program.settingForm.WeChatProgramClientHttpRequest(GetString(186650), requstData, "");

                // BeginInvoke throws on a form without a handle, so a closed or disposed form
                // makes the reply silently dropped.
                if (!Program.settingForm.IsHandleCreated || Program.settingForm.IsDisposed)
                    return;
                Program.settingForm.BeginInvoke(new Action(page.RequestPage));
            }

            private static string GetString(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed class PageState
        {
            public string Ret;
            public int pagecount;
            public int pageindex;
            public ScanState Owner;

            /// <summary>
            /// Runs on the form's thread and reads Ret, pagecount and pageindex as ScanState left
            /// them.
            /// </summary>
            internal void RequestPage()
            {
                JObject results = Owner.Program.ParseWeAppMessage(Ret);
                bool bRet = CheckData.Check_Bool(results[GetStringValue(7436)]);
                if (!bRet)
                    return;

                JObject pageData = new JObject();
                int totalCount = 0;
                int pageTotal = 0;
                // The data field is serialized to text and parsed again; when this yields null,
                // the list is sent as null and both counts stay 0.
                JObject resultData = JsonConvert.DeserializeObject<JObject>(results[GetStringValue(25868)].ToString());
                if (resultData != null)
                {
                    totalCount = CheckData.Check_Int(resultData[GetStringValue(415838)]);
                    // Rounds the page count up: 45 items at 20 per page gives 3 pages.
                    pageTotal = (int)Math.Ceiling((double)totalCount / (double)pagecount);
                    pageData.Add(GetStringValue(413994), resultData[GetStringValue(10728)]);
                }
                else
                {
                    pageData.Add(GetStringValue(413994), (JToken)null);
                }
                pageData.Add(GetStringValue(147810), pageindex);
                pageData.Add(GetStringValue(415858), pageTotal);
                pageData.Add(GetStringValue(175550), totalCount);
                // Echoes the caller's original query object back to the script alongside the page
                // figures.
                pageData.Add(GetStringValue(415880), Owner.data);

                // JObject's ToString writes indented JSON, which is placed between the prefix and
                // suffix strings.
                Owner.Program.settingForm.Chromium.Browser.GetFrame(GetStringValue(18260)).ExecuteJavaScript(GetStringValue(457474) + pageData + GetStringValue(500));
            }

            private static string GetStringValue(int id)
            {
                return (string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(id);
            }
        }

        private sealed partial class FirstCallState
        {
            public JObject data;
            public JsWeChatProgramObject Program;

            internal void Execute()
            {
                // Any exception from the token fetch, the request or BeginInvoke is logged here,
                // and nothing is posted to the form.
                try
                {
                    TokenContext context = new TokenContext();
                    context.fek = this;
                    TokenItem a = SettingCacheManager.GetMPAccessToken(true);
                    if (a == null)
                        return;
                    // JObject.Add throws if data already holds this key, which sends a repeated
                    // call into the catch.
                    data.Add((string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(10740), a.token);
                    context.result = Program.settingForm.WeChatProgramClientHttpRequest((string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(70204), data, "");
                    if (!Program.settingForm.IsHandleCreated || Program.settingForm.IsDisposed)
                        return;
                    Program.settingForm.BeginInvoke(new Action(context.fel));
                }
                catch (Exception err)
                {
                    LogHelper.Log((string)global::StringTable.ResourceLookup.GDW0hjWIw4Y(189140) + err.ToString());
                }
            }
        }
    }
}
