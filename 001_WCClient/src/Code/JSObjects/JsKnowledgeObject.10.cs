/*
 * Nested helper classes of JsKnowledgeObject run knowledge requests against the server and push
 * each outcome into the settings form's embedded browser. A context object holds the request
 * inputs and its owner. Its worker method builds a URL from Config.ServerURL, the account ID and
 * the current tick count, calls RequestCommon.HttpGetData, and records the outcome in a separate
 * state object. That state object is then queued onto the settings form's thread with BeginInvoke,
 * where it runs page JavaScript carrying either the returned data or a stored message. All literal
 * text comes from the string table by numeric id.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code.Common;
using Chromium.WebBrowser;
using WCClient.Code.Models;
using WCClient.Controls;
using Chromium;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsKnowledgeObject : JSObject
    {
        private sealed partial class SaveState
        {
            /// <summary>
            /// 保存结果回传页面
            /// </summary>
            internal void Run()
            {
                // On success the synced data is serialized without indentation and wrapped between
                // two string-table fragments to make a script for a named frame, then a second
                // script carries a runtime value. On failure only the stored message is sent.
                if (success)
                {
                    Context.Sync.Owner.settingsForm.Chromium.Browser.GetFrame(ResolveString(18260)).ExecuteJavaScript(ResolveString(436598) + JsonConvert.SerializeObject(Context.Sync.data, Formatting.None) + ResolveString(500));
                    Context.Sync.Owner.settingsForm.Chromium.ExecuteJavascript(ResolveString(135962) + AppContextProvider.RuntimeHelper.GetRuntimeValue() + ResolveString(7358));
                }
                else
                {
                    string message = AppContextProvider.RuntimeHelper.GetStoredValue();
                    Context.Sync.Owner.settingsForm.Chromium.ExecuteJavascript(ResolveString(40680) + message + ResolveString(7358));
                }
            }

            /// <summary>
            /// Each nested class keeps its own copy of this lookup, which maps a numeric id to text
            /// in the global string table.
            /// </summary>
            private static string ResolveString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }

        private sealed class NewEditFormContext
        {
            /// <summary>
            /// Each property of result becomes one request argument, so its shape decides the query
            /// sent.
            /// </summary>
            public JObject result;
            public JsKnowledgeObject Parent;

            /// <summary>
            /// 获取知识类型
            /// </summary>
            internal void FetchKnowledgeType()
            {
                try
                {
                    ApplyResultState state = new ApplyResultState();
                    state.Parent = this;
                    Dictionary<string, string> dictArgs = new Dictionary<string, string>();
                    // JObject property names are unique, so Add never meets a repeated key here. A
                    // nested object or array is passed as its JSON text.
                    foreach (JProperty p in result.Properties())
                    {
                        dictArgs.Add(p.Name, p.Value.ToString());
                    }
                    // The current tick count is appended, so consecutive request URLs differ.
                    string requestUrl = Config.ServerURL + ResolveString(68232) + Config.AccountID + ResolveString(9726) + DateTime.Now.Ticks;
                    string strJson = RequestCommon.HttpGetData(requestUrl, ResolveString(436658), dictArgs);
                    // The state starts as a failure with no data, so any path that misses the
                    // success branch reports the stored message.
                    state.success = false;
                    state.jData = null;
                    // The response is parsed only when it differs from one string-table value. A
                    // response that is not a JSON object leaves jData null, and the indexer below
                    // then throws into the catch, so the page gets nothing.
                    if (string.Compare(ResolveString(25788), strJson) != 0)
                    {
                        state.jData = JsonConvert.DeserializeObject(strJson) as JObject;
                        // The request counts as successful only when Check_Bool on this field
                        // returns false.
                        if ((!CheckData.Check_Bool(state.jData[ResolveString(25814)])))
                        {
                            state.success = true;
                            // The payload field is deserialized and added to the owner through
                            // AddType before the page update is queued.
                            KnowledgeTypeItem knowledgeData = JsonConvert.DeserializeObject<KnowledgeTypeItem>(state.jData[ResolveString(25868)].ToString());
                            Parent.AddType(knowledgeData);
                        }
                    }

                    // The result is dropped if the form has no handle or is disposed, since
                    // BeginInvoke cannot post to such a control.
                    if (!Parent.settingsForm.IsHandleCreated || Parent.settingsForm.IsDisposed) return;
                    // BeginInvoke queues the page update on the form's thread and returns without
                    // waiting for it.
                    Parent.settingsForm.BeginInvoke(new Action(state.ApplyKnowledgeType));
                }
                catch (Exception e)
                {
                    // Parse and request failures end here. They are logged only and never reported
                    // to the page.
                    LogHelper.Log(ResolveString(145582) + e.ToString());
                }
            }

            private static string ResolveString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }

        private sealed class ApplyResultState
        {
            public bool success;
            public JObject jData;
            public NewEditFormContext Parent;

            /// <summary>
            /// 知识类型结果回传页面
            /// </summary>
            internal void ApplyKnowledgeType()
            {
                if (success)
                {
                    // The same payload field that was handed to AddType is re-serialized compactly
                    // into the frame script.
                    Parent.Parent.settingsForm.Chromium.Browser.GetFrame(ResolveString(18260)).ExecuteJavaScript(ResolveString(436676) + JsonConvert.SerializeObject(jData[ResolveString(25868)], Formatting.None) + ResolveString(500));
                    Parent.Parent.settingsForm.Chromium.ExecuteJavascript(ResolveString(135962) + AppContextProvider.RuntimeHelper.GetCurrentValue() + ResolveString(7358));
                }
                else
                {
                    string message = AppContextProvider.RuntimeHelper.GetStoredValue();
                    Parent.Parent.settingsForm.Chromium.ExecuteJavascript(ResolveString(40680) + message + ResolveString(7358));
                }
            }

            private static string ResolveString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }

        private sealed partial class DateRangeContext
        {
            /// <summary>
            /// Both bounds are sent as 100-nanosecond tick counts in decimal text.
            /// </summary>
            public DateTime begin;
            public DateTime end;
            public JObject data;
            public JsKnowledgeObject Parent;

            /// <summary>
            /// 加载数据
            /// </summary>
            internal void LoadKnowledgeData()
            {
                try
                {
                    LoadResultState state = new LoadResultState();
                    state.Parent = this;
                    Dictionary<string, string> dictArgs = new Dictionary<string, string>();
                    dictArgs.Add(ResolveString(14208), begin.Ticks.ToString());
                    dictArgs.Add(ResolveString(14222), end.Ticks.ToString());
                    string requestUrl = Config.ServerURL + ResolveString(68232) + Config.AccountID + ResolveString(9726) + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(requestUrl, ResolveString(436734), dictArgs);
                    state.success = false;
                    JObject resultData = null;
                    if (string.Compare(ResolveString(25788), result) != 0)
                    {
                        resultData = JsonConvert.DeserializeObject(result) as JObject;
                        if ((!CheckData.Check_Bool(resultData[ResolveString(25814)])))
                        {
                            state.success = true;
                            // On success the payload is written into the caller's data object
                            // under a fixed key, so data is changed in place rather than copied
                            // into the state.
                            SetJsonValue(data, ResolveString(12926), resultData[ResolveString(25868)]);
                        }
                    }

                    // The same handle and disposal guard applies, through helper calls, before the
                    // update is queued.
                    if (!IsControlHandleCreated(Parent.settingsForm) || IsControlDisposed(Parent.settingsForm)) return;
                    BeginInvokeOnControl(Parent.settingsForm, new Action(state.ApplyLoadedData));
                }
                catch (Exception e)
                {
                    LogMessage(ConcatMessage(ResolveString(146550), e.ToString()));
                }
            }

            private static string ResolveString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }
        }
    }
}
