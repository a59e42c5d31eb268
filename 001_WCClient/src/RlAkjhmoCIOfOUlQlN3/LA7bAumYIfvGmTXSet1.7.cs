/*
 * Nested helper classes hold the state for two server calls made through the form's
 * WeChat_Token_WbHttpRequest. SubmitRequestScope posts a JObject and parses the reply. It hands
 * the result to the UI thread with BeginInvoke, where SubmitResultScope runs one of two JavaScript
 * calls. ReplyRuleLoadScope fetches reply rules and splits them by replytype. It keeps type 2 on
 * the owner in yuDJs9y10ai and sends a first page of ten, with paging numbers and three account
 * fields, to a named browser frame. Each scope reaches the form only through owner.X3OJsK8Xiux,
 * cast to frmSetting, Control or WinFormium as needed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using WCClient.Code.Common;
using WCClient.Forms;

namespace RlAkjhmoCIOfOUlQlN3
{
    partial class LA7bAumYIfvGmTXSet1 : JSObject
    {
        /// <summary>
        /// Carries the payload and owning object for one submit, so Send can run as a parameterless
        /// Action.
        /// </summary>
        private sealed class SubmitRequestScope
        {
            public JObject data;

            public LA7bAumYIfvGmTXSet1 owner;

            internal void Send()
            {
                try
                {
                    string jsonStr = ((frmSetting)this.owner.X3OJsK8Xiux).WeChat_Token_WbHttpRequest(GetText(148524), data, "");
                    // A reply equal to the text for id 26806 ends the call with no UI update and
                    // no log entry.
                    bool isSucc = string.Compare(GetText(26806), jsonStr) != 0;
                    if (!isSucc)
                    {
                        return;
                    }
                    SubmitResultScope result = new SubmitResultScope();
                    result.request = this;
                    // A reply that parses to something other than a JSON object gives null here,
                    // while text that is not JSON makes DeserializeObject throw, which the catch
                    // below logs.
                    result.jobj = JsonConvert.DeserializeObject(jsonStr) as JObject;
                    Control form = (Control)this.owner.X3OJsK8Xiux;
                    // BeginInvoke throws if the window handle does not exist yet, and a disposed
                    // form must not receive posted work, so both cases quietly drop the result.
                    if (!form.IsHandleCreated || form.IsDisposed)
                    {
                        return;
                    }
                    if (result.jobj == null)
                    {
                        // An unusable reply is reported by running the owner's AktJsUEIAbm on the
                        // UI thread instead of Show.
                        form.BeginInvoke(new Action(this.owner.AktJsUEIAbm));
                        return;
                    }
                    form.BeginInvoke(new Action(result.Show));
                }
                catch (Exception ex)
                {
                    // Failures are logged with a fixed prefix and the full exception text, and
                    // nothing is shown to the user.
                    LogHelper.Log(GetText(149874) + ex.ToString());
                }
            }

            /// <summary>
            /// Looks up a text by numeric id through l6GJufBFqxU and casts it to string.
            /// </summary>
            private static string GetText(int id)
            {
                return (string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(id);
            }
        }

        /// <summary>
        /// Holds the parsed reply plus the request, whose owner gives access to the browser for
        /// Show.
        /// </summary>
        private sealed class SubmitResultScope
        {
            public JObject jobj;

            public SubmitRequestScope request;

            internal void Show()
            {
                // Check_Bool reads the flag field, and its value selects which script runs.
                bool success = CheckData.Check_Bool(this.jobj[GetText(26832)]);
                // Each script is built as a prefix text, a value from
                // VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F, and the closing text for id 8204.
                if (success)
                {
                    ((WinFormium)this.request.owner.X3OJsK8Xiux).Chromium.ExecuteJavascript(GetText(42166) + (string)VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.Wt6CUMSOhR() + GetText(8204));
                }
                else
                {
                    ((WinFormium)this.request.owner.X3OJsK8Xiux).Chromium.ExecuteJavascript(GetText(116458) + (string)VqwWgWK82D76ENPcB0.R1cPw8DkVrkJupQj4F.lUw2AE5ohy() + GetText(8204));
                }
            }

            private static string GetText(int id)
            {
                return (string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(id);
            }
        }

        /// <summary>
        /// Same request pattern as SubmitRequestScope, but the reply is rendered as reply-rule
        /// lists.
        /// </summary>
        private sealed class ReplyRuleLoadScope
        {
            public JObject data;

            public LA7bAumYIfvGmTXSet1 owner;

            internal void Load()
            {
                try
                {
                    string jsonStr = ((frmSetting)this.owner.X3OJsK8Xiux).WeChat_Token_WbHttpRequest(GetText(148494), this.data, "");
                    bool success = false;
                    JObject jobj = null;
                    string msg = string.Empty;
                    if (string.Compare(GetText(26806), jsonStr) != 0)
                    {
                        jobj = JsonConvert.DeserializeObject(jsonStr) as JObject;
                        Control form = (Control)this.owner.X3OJsK8Xiux;
                        if (jobj == null)
                        {
                            // A non-object reply runs the owner's fK1JsXOAcLm on the UI thread and
                            // ends the load.
                            form.BeginInvoke(new Action(this.owner.fK1JsXOAcLm));
                            return;
                        }
                        if (!CheckData.Check_Bool(jobj[GetText(26832)]))
                        {
                            success = true;
                        }
                        else
                        {
                            msg = (string)CheckData.Check_String(jobj[GetText(26850)]);
                        }

                        if (!form.IsHandleCreated || form.IsDisposed)
                        {
                            return;
                        }
                        if (success)
                        {
                            JObject jData = new JObject();
                            // The nested field is turned back into text and parsed again, and if
                            // the field is absent the ToString call throws and the catch logs it.
                            jData = JsonConvert.DeserializeObject(jobj[GetText(157278)].ToString()) as JObject;
                            if (jData != null)
                            {
                                // These three values go into the script as JavaScriptStringEncode
                                // output, so quotes or backslashes in them cannot end the
                                // JavaScript string early.
                                string wxid = (string)CheckData.Check_String(jData[GetText(187404)]);
                                string wxNumber = (string)CheckData.Check_String(jData[GetText(154466)]);
                                string wxLogo = (string)CheckData.Check_String(jData[GetText(410562)]);
                                JObject jobjData = new JObject();
                                List<ReplyRuleItem> listAll = new List<ReplyRuleItem>();
                                // The owner's list is replaced on every load, so type-2 rules from
                                // an earlier load do not pile up, and it keeps the full type-2 set
                                // beyond the first page.
                                this.owner.yuDJs9y10ai = new List<ReplyRuleItem>();
                                List<ReplyRuleItem> list3 = new List<ReplyRuleItem>();
                                List<ReplyRuleItem> allItems = JsonConvert.DeserializeObject<List<ReplyRuleItem>>(jobj[GetText(26886)].ToString());
                                foreach (ReplyRuleItem item in allItems)
                                {
                                    // Only replytype 1, 2 and 3 are kept; any other value is
                                    // dropped.
                                    switch (item.replytype)
                                    {
                                        case 1:
                                            listAll.Add(item);
                                            break;
                                        case 2:
                                            this.owner.yuDJs9y10ai.Add(item);
                                            break;
                                        case 3:
                                            list3.Add(item);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                // First page only, at most ten items, and JToken.FromObject below
                                // copies them into JSON right away.
                                IEnumerable<ReplyRuleItem> list2 = this.owner.yuDJs9y10ai.Skip(0).Take(10);
                                jobjData.Add(GetText(410590), JToken.FromObject(listAll));
                                jobjData.Add(GetText(409622), JToken.FromObject(list2));
                                jobjData.Add(GetText(410604), JToken.FromObject(list3));
                                int sceneCount = this.owner.yuDJs9y10ai.Count;
                                // Page count rounds up, for example 23 rules give 2.3 and then 3
                                // pages, while 0 rules give 0 pages.
                                int scenePageNum = (int)Math.Ceiling(sceneCount / 10d);
                                // Paging fields are current page 1, page size 10, page count and
                                // total count, and the whole object is put into the frame script
                                // as its JSON text.
                                jobjData.Add(GetText(12400), (JToken)1);
                                jobjData.Add(GetText(12420), (JToken)10);
                                jobjData.Add(GetText(12456), (JToken)scenePageNum);
                                jobjData.Add(GetText(12478), (JToken)sceneCount);
                                ((WinFormium)this.owner.X3OJsK8Xiux).Chromium.Browser.GetFrame(GetText(18808)).ExecuteJavaScript(string.Concat(new object[] { GetText(410618), jobjData, GetText(391870), HttpUtility.JavaScriptStringEncode(wxid), GetText(9352), HttpUtility.JavaScriptStringEncode(wxNumber), GetText(9352), HttpUtility.JavaScriptStringEncode(wxLogo), GetText(8204) }));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logs load failures with a separate prefix and the full exception.
                    LogHelper.Log(GetText(149950) + ex.ToString());
                }
            }

            private static string GetText(int id)
            {
                return (string)pxZJWPmTMEfAcjLiHpZ.YVqewgmWMdhZpSnWcIJ.l6GJufBFqxU(id);
            }
        }

        private sealed partial class ResponseScope
        {
            /// <summary>
            /// Groups a success flag, parsed data and owner for one response.
            /// </summary>
            public bool success;

            public JObject jData;

            public LA7bAumYIfvGmTXSet1 owner;
        }
    }
}
