/*
 * Turns JSON strings sent from the embedded browser's V8 calls into queued report work. Each
 * handler parses its first argument into a JObject and copies selected fields into a fresh builder
 * object or into fields shared on this instance. It then hands a build or load method to
 * BeginInvokeAction. Most handlers first pass the JObject to reportForm.VerifyDateTime, which
 * receives the shared startDate and endDate by reference and can stop the call. Every handler
 * wraps its work in a catch-all that logs a handler-specific prefix plus the exception text, so no
 * exception from the parsing or setup reaches the V8 caller.
 */
using Chromium;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// Fills a ChatReportBuilder with mode, parent and where from the JSON and queues its
        /// BuildChatReport. Unlike the save and print handlers, it does no date-range check.
        /// </summary>
        private void HandleChatReport(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // With no arguments there is nothing to parse, so the handler returns silently and
                // logs nothing.
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                ChatReportBuilder builder = new ChatReportBuilder();
                // Gives the builder a reference to this object, set before the build method is
                // queued so the builder already has it when that method runs.
                builder.owner = this;
                // Only the first argument is used, through its string form. Malformed JSON throws
                // and is logged by the catch below. A literal JSON null deserializes to a null
                // JObject instead.
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                // The cast to object makes this a plain reference test for the null result of
                // parsing "null".
                if ((object)jobj == null)
                {
                    return;
                }
                // CheckIntValue and CheckStringValue convert what GetJObjectValue finds under each
                // looked-up key. The key used for where is the same in every handler that reads
                // it.
                builder.mode = CheckIntValue(GetJObjectValue(jobj, LookupString(172914)));
                builder.parent = CheckStringValue(GetJObjectValue(jobj, LookupString(172926)));
                builder.where = CheckStringValue(GetJObjectValue(jobj, LookupString(172942)));
                // The builder is not run here. Its method is handed to BeginInvokeAction with two
                // null arguments, and the handler then returns.
                BeginInvokeAction(new Action(builder.BuildChatReport), null, null);
            }
            catch (Exception ex3)
            {
                // Each handler logs with a different looked-up prefix, so a log entry shows which
                // entry point failed.
                LogMessage(LookupString(174634) + ex3.ToString());
            }
        }

        /// <summary>
        /// Validates the date range, stores ResultCode on this instance, and queues
        /// BuildChannelReport on a ChannelReportBuilder that carries where.
        /// </summary>
        private void HandleSaveReport(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                ChannelReportBuilder builder = new ChannelReportBuilder();
                builder.Owner = this;
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((object)jobj == null)
                {
                    return;
                }
                // VerifyDateTime may write the shared startDate and endDate through ref. A false
                // result ends the call before ResultCode is touched or anything is queued.
                if (!reportForm.VerifyDateTime(jobj, ref startDate, ref endDate))
                {
                    return;
                }
                // ResultCode lives on this object rather than on the builder, so any later handler
                // that sets it replaces the value.
                ResultCode = CheckIntValue(GetJObjectValue(jobj, LookupString(14878)));
                builder.where = CheckStringValue(GetJObjectValue(jobj, LookupString(172942)));
                BeginInvokeAction(new Action(builder.BuildChannelReport), null, null);
            }
            catch (Exception ex3)
            {
                LogMessage(LookupString(174712) + ex3.ToString());
            }
        }

        /// <summary>
        /// Follows the same steps as HandleSaveReport: date check, then ResultCode, then where. The
        /// difference is that it fills a DomainReportBuilder and queues BuildDomainReport.
        /// </summary>
        private void HandlePrintReport2(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                DomainReportBuilder builder = new DomainReportBuilder();
                builder.Owner = this;
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((object)jobj == null)
                {
                    return;
                }
                if (!reportForm.VerifyDateTime(jobj, ref startDate, ref endDate))
                {
                    return;
                }
                ResultCode = CheckIntValue(GetJObjectValue(jobj, LookupString(14878)));
                builder.where = CheckStringValue(GetJObjectValue(jobj, LookupString(172942)));
                BeginInvokeAction(new Action(builder.BuildDomainReport), null, null);
            }
            catch (Exception ex3)
            {
                LogMessage(LookupString(174794) + ex3.ToString());
            }
        }

        /// <summary>
        /// Uses no builder object. After the date check it queues this instance's own
        /// BuildChannelMobileReport, which relies on the shared date fields.
        /// </summary>
        private void HandleShareReport(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((object)jobj == null)
                {
                    return;
                }
                if (!reportForm.VerifyDateTime(jobj, ref startDate, ref endDate))
                {
                    return;
                }
                // The where value is read into a local only and is not passed to the queued
                // method.
                string where1 = CheckStringValue(GetJObjectValue(jobj, LookupString(172942)));
                BeginInvokeAction(new Action(BuildChannelMobileReport), null, null);
            }
            catch (Exception ex3)
            {
                LogMessage(LookupString(174888) + ex3.ToString());
            }
        }

        /// <summary>
        /// Same sequence as HandleShareReport, but after the date check it queues
        /// BuildChannelMobileDomainReport on this instance.
        /// </summary>
        private void HandleEmailReport(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((object)jobj == null)
                {
                    return;
                }
                if (!reportForm.VerifyDateTime(jobj, ref startDate, ref endDate))
                {
                    return;
                }
                string where1 = CheckStringValue(GetJObjectValue(jobj, LookupString(172942)));
                BeginInvokeAction(new Action(BuildChannelMobileDomainReport), null, null);
            }
            catch (Exception ex3)
            {
                LogMessage(LookupString(174968) + ex3.ToString());
            }
        }

        /// <summary>
        /// Same sequence as HandleShareReport, but after the date check it queues
        /// LoadChannelPageStatistics on this instance.
        /// </summary>
        private void HandleArchiveReport(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((object)jobj == null)
                {
                    return;
                }
                if (!reportForm.VerifyDateTime(jobj, ref startDate, ref endDate))
                {
                    return;
                }
                string where1 = CheckStringValue(GetJObjectValue(jobj, LookupString(172942)));
                BeginInvokeAction(new Action(LoadChannelPageStatistics), null, null);
            }
            catch (Exception ex3)
            {
                LogMessage(LookupString(175060) + ex3.ToString());
            }
        }

        /// <summary>
        /// Same sequence as HandleShareReport, but after the date check it queues
        /// LoadChannelAppletStatistics on this instance.
        /// </summary>
        private void HandleRenameReport(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((object)jobj == null)
                {
                    return;
                }
                if (!reportForm.VerifyDateTime(jobj, ref startDate, ref endDate))
                {
                    return;
                }
                string where1 = CheckStringValue(GetJObjectValue(jobj, LookupString(172942)));
                BeginInvokeAction(new Action(LoadChannelAppletStatistics), null, null);
            }
            catch (Exception ex3)
            {
                LogMessage(LookupString(175132) + ex3.ToString());
            }
        }

        /// <summary>
        /// Mirrors HandleChatReport with no date check. It fills a ReportExportArgs with mode,
        /// parent and where and queues its BuildStatisticsReport.
        /// </summary>
        private void HandleExportReport2(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                ReportExportArgs builder = new ReportExportArgs();
                builder.Owner = this;
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((object)jobj == null)
                {
                    return;
                }
                builder.mode = CheckIntValue(GetJObjectValue(jobj, LookupString(172914)));
                builder.parent = CheckStringValue(GetJObjectValue(jobj, LookupString(172926)));
                builder.where = CheckStringValue(GetJObjectValue(jobj, LookupString(172942)));
                BeginInvokeAction(new Action(builder.BuildStatisticsReport), null, null);
            }
            catch (Exception ex3)
            {
                LogMessage(LookupString(175212) + ex3.ToString());
            }
        }

        /// <summary>
        /// Also mirrors HandleChatReport with no date check. It fills a ReportDeleteArgs with the
        /// same three fields and queues its BuildVisitStatistics.
        /// </summary>
        private void HandleDeleteReport2(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                ReportDeleteArgs builder = new ReportDeleteArgs();
                builder.Owner = this;
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((object)jobj == null)
                {
                    return;
                }
                builder.mode = CheckIntValue(GetJObjectValue(jobj, LookupString(172914)));
                builder.parent = CheckStringValue(GetJObjectValue(jobj, LookupString(172926)));
                builder.where = CheckStringValue(GetJObjectValue(jobj, LookupString(172942)));
                BeginInvokeAction(new Action(builder.BuildVisitStatistics), null, null);
            }
            catch (Exception ex3)
            {
                LogMessage(LookupString(175296) + ex3.ToString());
            }
        }

        /// <summary>
        /// Reads no named fields at all. The JSON only feeds the date check before
        /// LoadOverviewStatistics is queued.
        /// </summary>
        private void HandleRefreshReport2(object _, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if ((e.Arguments == null || e.Arguments.Length == 0))
                {
                    return;
                }
                JObject jobj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if ((object)jobj == null)
                {
                    return;
                }
                // The dates written here through ref are the only input carried forward to
                // LoadOverviewStatistics. A false result leaves nothing queued.
                if (!reportForm.VerifyDateTime(jobj, ref startDate, ref endDate))
                {
                    return;
                }
                BeginInvokeAction(new Action(LoadOverviewStatistics), null, null);
            }
            catch (Exception ex3)
            {
                LogMessage(LookupString(175382) + ex3.ToString());
            }
        }
    }
}
