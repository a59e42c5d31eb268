/*
 * Handles report actions that page JavaScript invokes through the Chromium V8 bridge. Each handler
 * reads a JSON object from its first argument and lets reportForm.VerifyDateTime check it and
 * update the shared startDate and endDate fields. It then stores the result code and report name
 * in shared instance fields and queues the follow-up work through BeginInvokeAction instead of
 * running it inside the V8 callback. Most handlers queue an EventCallback that forwards the
 * request's "where" value, while HandleFilterReport queues BuildStatisticsReport. Any exception is
 * caught and logged with a handler-specific prefix, so a call always returns normally to
 * JavaScript.
 */
using System;
using System.Runtime.CompilerServices;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// Save handler. The steps below are the same ones the load, delete, print, export, refresh
        /// and share handlers follow, so a change to one usually applies to all.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleSaveReport2(Object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call from JavaScript with no arguments does nothing and logs nothing.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // A first argument that is not valid JSON, or is a JSON array, makes
                    // DeserializeObject throw, and the catch below logs it; the JSON literal null
                    // deserializes to null instead, which the next check handles.
                    JObject Params = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (Params == null)
                        return;

                    // Runs before any field is assigned, so a rejected date range leaves
                    // ResultCode and reportName as they were; startDate and endDate are passed by
                    // ref, so VerifyDateTime decides what happens to them.
                    if (!reportForm.VerifyDateTime(Params, ref startDate, ref endDate))
                        return;

                    // With Newtonsoft's explicit conversions, a missing or non-numeric key makes
                    // the int cast throw, which is caught and logged, while a missing string key
                    // just yields null.
                    ResultCode = (int)(Params[LookupString(14878)]);
                    reportName = (string)(Params[LookupString(14492)]);
                    // Kept in a local so the queued delegate captures this call's own value;
                    // ResultCode and reportName are shared fields that a later call could
                    // overwrite before the queued work runs.
                    string where = (string)(Params[LookupString(172942)]);

                    {Action callback = delegate
                    {
                        // The same lookup key both names the event and selects "where" from the
                        // JSON, so the event carries the value that arrived under that key.
                        EventCallback(LookupString(172942), where);
                    }; BeginInvokeAction(callback, null, null); };
                }

            }
            catch (Exception ex)
            {
                // The prefix differs per handler, which tells the log entries of the individual
                // actions apart.
                LogMessage(ConcatTwoStrings(LookupString(173692), ex.ToString()));
            }
        }

        /// <summary>
        /// Load handler; its parsing, validation and queued EventCallback are the same as the save
        /// handler's, and only the log prefix differs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleLoadReport(Object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject Params = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (Params == null)
                        return;

                    if (!reportForm.VerifyDateTime(Params, ref startDate, ref endDate))
                        return;

                    ResultCode = (int)(Params[LookupString(14878)]);
                    reportName = (string)(Params[LookupString(14492)]);
                    string where = (string)(Params[LookupString(172942)]);

                    {Action callback = delegate
                    {
                        EventCallback(LookupString(172942), where);
                    }; BeginInvokeAction(callback, null, null); };
                }

            }
            catch (Exception ex)
            {
                LogMessage(ConcatTwoStrings(LookupString(173774), ex.ToString()));
            }
        }

        /// <summary>
        /// Delete handler, same flow as the save handler with its own log prefix.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleDeleteReport(Object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject Params = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (Params == null)
                        return;

                    if (!reportForm.VerifyDateTime(Params, ref startDate, ref endDate))
                        return;

                    ResultCode = (int)(Params[LookupString(14878)]);
                    reportName = (string)(Params[LookupString(14492)]);
                    string where = (string)(Params[LookupString(172942)]);

                    {Action callback = delegate
                    {
                        EventCallback(LookupString(172942), where);
                    }; BeginInvokeAction(callback, null, null); };
                }

            }
            catch (Exception ex)
            {
                LogMessage(ConcatTwoStrings(LookupString(173844), ex.ToString()));
            }
        }

        /// <summary>
        /// Filter handler: unlike the others it reads no "where" value and queues report building
        /// instead of raising an event.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleFilterReport(Object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject Params = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (Params == null)
                        return;

                    if (!reportForm.VerifyDateTime(Params, ref startDate, ref endDate))
                        return;

                    ResultCode = (int)(Params[LookupString(14878)]);
                    reportName = (string)(Params[LookupString(14492)]);

                    // BuildStatisticsReport takes no parameters, so nothing from this request
                    // reaches it except through the fields just set.
                    BeginInvokeAction(new Action(BuildStatisticsReport), null, null);
                }

            }
            catch (Exception ex)
            {
                LogMessage(ConcatTwoStrings(LookupString(173926), ex.ToString()));
            }
        }

        /// <summary>
        /// Print handler, same flow as the save handler; its log prefix is the same one used by the
        /// export and share handlers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandlePrintReport(Object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject Params = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (Params == null)
                        return;

                    if (!reportForm.VerifyDateTime(Params, ref startDate, ref endDate))
                        return;

                    ResultCode = (int)(Params[LookupString(14878)]);
                    reportName = (string)(Params[LookupString(14492)]);
                    string where = (string)(Params[LookupString(172942)]);

                    {Action callback = delegate
                    {
                        EventCallback(LookupString(172942), where);
                    }; BeginInvokeAction(callback, null, null); };
                }

            }
            catch (Exception ex)
            {
                LogMessage(ConcatTwoStrings(LookupString(173992), ex.ToString()));
            }
        }

        /// <summary>
        /// Export handler, same parse, validate, store and queue sequence as the save handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleExportReport(Object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject Params = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (Params == null)
                        return;

                    if (!reportForm.VerifyDateTime(Params, ref startDate, ref endDate))
                        return;

                    ResultCode = (int)(Params[LookupString(14878)]);
                    reportName = (string)(Params[LookupString(14492)]);
                    string where = (string)(Params[LookupString(172942)]);

                    {Action callback = delegate
                    {
                        EventCallback(LookupString(172942), where);
                    }; BeginInvokeAction(callback, null, null); };
                }

            }
            catch (Exception ex)
            {
                LogMessage(ConcatTwoStrings(LookupString(173992), ex.ToString()));
            }
        }

        /// <summary>
        /// Refresh handler, same flow as the save handler with its own log prefix.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleRefreshReport(Object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject Params = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (Params == null)
                        return;

                    if (!reportForm.VerifyDateTime(Params, ref startDate, ref endDate))
                        return;

                    ResultCode = (int)(Params[LookupString(14878)]);
                    reportName = (string)(Params[LookupString(14492)]);
                    string where = (string)(Params[LookupString(172942)]);

                    {Action callback = delegate
                    {
                        EventCallback(LookupString(172942), where);
                    }; BeginInvokeAction(callback, null, null); };
                }
            }
            catch (Exception ex)
            {
                LogMessage(ConcatTwoStrings(LookupString(174070), ex.ToString()));
            }

        }

        /// <summary>
        /// Share handler, same flow as the save handler; as with the others, failures are logged
        /// and the V8 call still returns normally.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void HandleShareReport2(Object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject Params = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                    if (Params == null)
                        return;

                    if (!reportForm.VerifyDateTime(Params, ref startDate, ref endDate))
                        return;

                    ResultCode = (int)(Params[LookupString(14878)]);
                    reportName = (string)(Params[LookupString(14492)]);
                    string where = (string)(Params[LookupString(172942)]);

                    {Action callback = delegate
                    {
                        EventCallback(LookupString(172942), where);
                    }; BeginInvokeAction(callback, null, null); };
                }

            }
            catch (Exception ex)
            {
                LogMessage(ConcatTwoStrings(LookupString(173992), ex.ToString()));
            }
        }

    }
}
