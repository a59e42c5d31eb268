/*
 * Collects a visitor's history, rank and tag lists and CRM custom item into one JSON object, then
 * hands it to the form's UI thread to be pushed into the embedded Chromium page as a script.
 * VisitorHistoryExporter builds the payload on whatever thread calls ExportHistory and queues
 * PayloadSender.SendPayload through BeginInvoke; the finished JObject is the only state the two
 * share. PageDataSender pushes either client info alone or browser info followed by serialized
 * data. MarketingRequestState requests one page of remote data and, depending on the parsed
 * response, invokes one of three owner or result actions on the form.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsMarketingObject : JSObject
    {
        private sealed partial class EvaluateState
        {
            /// <summary>
            /// Every helper in these classes takes loosely typed object arguments and casts them to
            /// the concrete type, so passing the wrong type throws InvalidCastException at run time
            /// rather than failing to compile.
            /// </summary>
            internal static bool IsControlDisposed(object control)
            {
                return ((Control)control).IsDisposed;
            }

            /// <summary>
            /// BeginInvoke queues the delegate on the control's UI thread and returns immediately;
            /// it throws InvalidOperationException if the control's handle has not been created.
            /// </summary>
            internal static object BeginInvokeOnControl(object control, object method)
            {
                return ((Control)control).BeginInvoke((Delegate)method);
            }

            /// <summary>
            /// Script fragments and JSON keys come from this numeric resource lookup, so changing
            /// an id changes the text the page receives.
            /// </summary>
            internal static object GetResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }

            internal static object ConcatStrings(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            internal static void LogMessage(object message)
            {
                LogHelper.Log((string)message);
            }
        }

        private sealed class PageDataSender
        {
            public bool success;
            public EvaluateState Helpers;

            /// <summary>
            /// With success false only one script runs: client info placed between two resource
            /// strings. With success true two scripts run in order, browser info first and then
            /// Helpers.data, so the page sees the browser info before the data.
            /// </summary>
            internal void SendPageData()
            {
                if (!success)
                {
                    RunJavascript(GetChromium(Helpers.Owner.marketingForm), ConcatThreeStrings(GetResourceString(123920), GetClientInfo(), GetResourceString(7358)));
                    return;
                }
                RunJavascript(GetChromium(Helpers.Owner.marketingForm), ConcatThreeStrings(GetResourceString(124662), GetBrowserInfo(), GetResourceString(7358)));
                // Formatting.None keeps the JSON on one line inside the script; default settings
                // are used here, unlike PayloadSender, which adds Consts.DateTimeConverter.
                RunJavascript(GetChromium(Helpers.Owner.marketingForm), ConcatThreeStrings(GetResourceString(421542), SerializeToJson(Helpers.data, Formatting.None), GetResourceString(500)));
            }

            internal static object GetChromium(object form)
            {
                return ((WinFormium)form).Chromium;
            }

            internal static object GetResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }

            internal static object GetClientInfo()
            {
                return global::SessionServices.SessionProvider.GetClientInfo();
            }

            internal static object ConcatThreeStrings(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }

            /// <summary>
            /// Callers ignore the bool that ExecuteJavascript returns.
            /// </summary>
            internal static bool RunJavascript(object browser, object code)
            {
                return ((BrowserCore)browser).ExecuteJavascript((string)code);
            }

            internal static object GetBrowserInfo()
            {
                return global::SessionServices.SessionProvider.GetBrowserInfo();
            }

            internal static object SerializeToJson(object value, Formatting formatting)
            {
                return JsonConvert.SerializeObject(value, formatting);
            }
        }

        /// <summary>
        /// Holds the visitor id and the owning object that ExportHistory needs to build and
        /// dispatch the history payload.
        /// </summary>
        private sealed class VisitorHistoryExporter
        {
            public string visitorid;
            public JsMarketingObject Owner;

            internal void ExportHistory()
            {
                try
                {
                    PayloadSender sender = new PayloadSender();
                    sender.Parent = this;
                    HistoryData historyData = new HistoryData();
                    sender.data = new JObject();
                    // HistoryData is queried first; when it returns null or an empty list, TmpData
                    // is queried with the same visitorid and zero arguments as a fallback.
                    List<TmpSessionData> historyList = historyData.GetHistoryData(visitorid, 0L, 0L);
                    // The null test must come first, because GetListCount on a null list would
                    // throw NullReferenceException.
                    if (historyList == null || GetListCount(historyList) == 0)
                    {
                        TmpData tmpData = new TmpData();
                        historyList = tmpData.GetHistoryData(visitorid, 0L, 0L);
                    }
                    JArray sessions = null;
                    if (historyList != null && GetListCount(historyList) > 0)
                    {
                        // The header item is always loaded through HistoryData, using the session
                        // id of the first list entry, even when the list itself came from TmpData.
                        HSessionItem sessionItem = (HSessionItem)LoadSessionItem(historyData, GetSessionId(GetSession(historyList[0])));
                        AddToJObject(sender.data, GetResourceString(50928), ToJToken(sessionItem));
                        sessions = new JArray();
                        // Each history entry becomes one object holding its session, msgs and
                        // tracks, appended in the list's order.
                        foreach (TmpSessionData sessionData in historyList)
                        {
                            JObject entry = new JObject();
                            AddToJObject(entry, GetResourceString(50928), ToJToken(GetSession(sessionData)));
                            AddToJObject(entry, GetResourceString(27368), ToJToken(sessionData.msgs));
                            AddToJObject(entry, GetResourceString(421610), ToJToken(sessionData.tracks));
                            AddToJArray(sessions, entry);
                        }
                    }
                    AddToJObject(sender.data, GetResourceString(1962), sessions);
                    List<DictionaryItem> rankList = SettingCacheManager.GetCacheList<DictionaryItem>((string)ConcatObjects(GetResourceString(7942), 1), "");
                    AddToJObject(sender.data, GetResourceString(27426), rankList == null ? null : ToJToken(rankList));
                    List<DictionaryItem> tagList = SettingCacheManager.GetCacheList<DictionaryItem>((string)ConcatObjects(GetResourceString(7942), 2), "");
                    AddToJObject(sender.data, GetResourceString(27444), tagList == null ? null : ToJToken(tagList));
                    // The CRM lookup runs only for a non-empty visitorid, and its item is added
                    // only when found, unlike the rank and tag keys.
                    if (!IsNullOrEmptyString(visitorid))
                    {
                        CRMData crmData = new CRMData();
                        CustomItem customItem = crmData.GetCustomItem((string)BuildCrmKey(GetResourceString(27466), visitorid, GetResourceString(382)), true);
                        if (customItem != null)
                        {
                            AddToJObject(sender.data, GetResourceString(27490), ToJToken(customItem));
                        }
                    }
                    // BeginInvoke would throw without a handle, so when the form has no handle or
                    // is disposed the payload is silently dropped.
                    if (!IsControlHandleCreated(Owner.marketingForm) || IsControlDisposed(Owner.marketingForm))
                    {
                        return;
                    }
                    // SendPayload runs later on the UI thread, after sender.data has been fully
                    // built here.
                    BeginInvokeOnControl(Owner.marketingForm, new Action(sender.SendPayload));
                }
                catch (Exception exception)
                {
                    // Any exception while building the payload is logged with its full text, and
                    // nothing is sent to the page.
                    LogMessage(ConcatStrings(GetResourceString(124358), exception.ToString()));
                }
            }

            internal static int GetListCount(object list)
            {
                return ((List<TmpSessionData>)list).Count;
            }

            internal static object GetSession(object sessionData)
            {
                return ((TmpSessionData)sessionData).session;
            }

            internal static long GetSessionId(object session)
            {
                return ((TmpSessionItem)session).sessionid;
            }

            internal static object LoadSessionItem(object historyData, long sessionid)
            {
                return ((HistoryData)historyData).GetHSessionItem(sessionid);
            }

            internal static object GetResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }

            /// <summary>
            /// FromObject copies the object graph into tokens now, so later changes to the source
            /// objects do not alter the payload.
            /// </summary>
            internal static object ToJToken(object value)
            {
                return JToken.FromObject(value);
            }

            /// <summary>
            /// JObject.Add throws ArgumentException on a duplicate name, so each key may appear
            /// only once per object.
            /// </summary>
            internal static void AddToJObject(object target, object name, object value)
            {
                ((JObject)target).Add((string)name, (JToken)value);
            }

            internal static void AddToJArray(object target, object value)
            {
                ((JArray)target).Add((JToken)value);
            }

            /// <summary>
            /// string.Concat(object, object) calls ToString on each argument and treats null as
            /// empty, which is how the integer suffix becomes text.
            /// </summary>
            internal static object ConcatObjects(object first, object second)
            {
                return string.Concat(first, second);
            }

            internal static bool IsNullOrEmptyString(object value)
            {
                return string.IsNullOrEmpty((string)value);
            }

            internal static object BuildCrmKey(object prefix, object id, object suffix)
            {
                return string.Concat((string)prefix, (string)id, (string)suffix);
            }

            /// <summary>
            /// IsHandleCreated is false before the form's window exists, so a form that has not yet
            /// been shown is treated like a closed one.
            /// </summary>
            internal static bool IsControlHandleCreated(object control)
            {
                return ((Control)control).IsHandleCreated;
            }

            internal static bool IsControlDisposed(object control)
            {
                return ((Control)control).IsDisposed;
            }

            internal static object BeginInvokeOnControl(object control, object method)
            {
                return ((Control)control).BeginInvoke((Delegate)method);
            }

            internal static object ConcatStrings(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            internal static void LogMessage(object message)
            {
                LogHelper.Log((string)message);
            }
        }

        private sealed class PayloadSender
        {
            public JObject data;
            public VisitorHistoryExporter Parent;

            /// <summary>
            /// Runs on the UI thread and wraps the payload between a resource prefix and the same
            /// resource suffix that PageDataSender uses; Consts.DateTimeConverter is applied when
            /// the JSON is written.
            /// </summary>
            internal void SendPayload()
            {
                RunJavascript(GetChromium(Parent.Owner.marketingForm), ConcatThreeStrings(GetResourceString(421626), SerializeToJsonWithConverters(data, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }), GetResourceString(500)));
            }

            internal static object GetChromium(object form)
            {
                return ((WinFormium)form).Chromium;
            }

            internal static object GetResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }

            internal static object SerializeToJsonWithConverters(object value, Formatting formatting, object converters)
            {
                return JsonConvert.SerializeObject(value, formatting, (JsonConverter[])converters);
            }

            internal static object ConcatThreeStrings(object first, object second, object third)
            {
                return string.Concat((string)first, (string)second, (string)third);
            }

            internal static bool RunJavascript(object browser, object code)
            {
                return ((BrowserCore)browser).ExecuteJavascript((string)code);
            }
        }

        private sealed partial class MarketingRequestState
        {
            public JObject data;
            public JsMarketingObject Owner;

            /// <summary>
            /// A script runs first, then mobile, page size and page index are read from data
            /// through CheckData before the URL is built and the request is made.
            /// </summary>
            internal void LoadPagedData()
            {
                PageRequest request = new PageRequest();
                request.Helpers = this;
                RunJavascript(GetChromium(Owner.marketingForm), GetResourceString(421676));
                string mobile = (string)CheckString(GetJsonProperty(data, GetResourceString(69528)));
                request.pagesize = CheckInt(GetJsonProperty(data, GetResourceString(122944)));
                request.pageindex = CheckInt(GetJsonProperty(data, GetResourceString(147810)));
                // The format arguments are positional: 0 is OperatorID, 1 AccountID, 2 mobile, 3
                // pagesize and 4 pageindex, matching the placeholders in the resource format
                // string.
                string url = (string)FormatString(ConcatStrings(Owner.ResolveTargetUrl(), GetResourceString(421732)), new object[] { Config.OperatorID, Config.AccountID, mobile, request.pagesize, request.pageindex });
                string response = (string)GetMarketingValue(Owner.marketingForm, url);
                // An empty response ends the method without running any further script.
                if (CompareStrings("", response) == 0)
                {
                    return;
                }
                PageResult result = new PageResult();
                result.Paging = request;
                // The `as` cast leaves RequestJson null when the parsed value is not a JSON
                // object.
                result.RequestJson = ParseJson(response) as JObject;
                // The form is checked after the request, so a form closed while waiting gets
                // nothing invoked.
                if (!IsControlHandleCreated(Owner.marketingForm) || IsControlDisposed(Owner.marketingForm))
                {
                    return;
                }
                // Three outcomes: no object invokes SyncTokenToPage, a non-zero status invokes
                // SyncSessionToPage, and status 0 goes on to parse the list.
                if (result.RequestJson == null)
                {
                    InvokeOnControl(Owner.marketingForm, new Action(Owner.SyncTokenToPage));
                    return;
                }
                if (ToInt(GetJsonProperty(result.RequestJson, GetResourceString(2892))) != 0)
                {
                    InvokeOnControl(Owner.marketingForm, new Action(Owner.SyncSessionToPage));
                    return;
                }
                // The list is JSON text nested inside a string property, so it is parsed a second
                // time; if that yields anything but an array, nothing is invoked.
                result.obj_data = ParseJson(CheckString(GetTokenByKey(GetJsonProperty(result.RequestJson, GetResourceString(10728)), GetResourceString(413994)))) as JArray;
                if (result.obj_data != null)
                {
                    InvokeOnControl(Owner.marketingForm, new Action(result.BuildPagedResponse));
                }
            }

            internal static object GetChromium(object form)
            {
                return ((WinFormium)form).Chromium;
            }

            internal static object GetResourceString(int id)
            {
                return global::StringTable.ResourceLookup.GetString(id);
            }

            internal static bool RunJavascript(object browser, object code)
            {
                return ((BrowserCore)browser).ExecuteJavascript((string)code);
            }

            /// <summary>
            /// The JObject indexer returns null for a missing property, which then reaches
            /// CheckData or ToInt.
            /// </summary>
            internal static object GetJsonProperty(object json, object name)
            {
                return ((JObject)json)[(string)name];
            }

            internal static object CheckString(object value)
            {
                return CheckData.Check_String(value);
            }

            internal static int CheckInt(object value)
            {
                return CheckData.Check_Int(value);
            }

            internal static object ConcatStrings(object first, object second)
            {
                return string.Concat((string)first, (string)second);
            }

            /// <summary>
            /// string.Format throws FormatException if the format string uses a placeholder index
            /// above 4, since five arguments are passed.
            /// </summary>
            internal static object FormatString(object format, object args)
            {
                return string.Format((string)format, (object[])args);
            }
        }
    }
}
