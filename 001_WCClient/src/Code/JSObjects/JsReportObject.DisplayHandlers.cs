/*
 * Turns JavaScript calls from the embedded Chromium page into background report builds. Each
 * handler parses its first argument as a JSON object and, except in HandleNavigate, checks the
 * date range through reportForm.VerifyDateTime, which gets the shared startDate and endDate fields
 * by reference. It then copies request values into a worker object or into this instance's
 * ResultCode and reportName fields, and starts the build with BeginInvoke so the JavaScript call
 * returns at once. Exceptions raised while the JSON is parsed or read are logged with a
 * handler-specific prefix. Exceptions raised inside the started build are not logged here.
 */
using Chromium;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Data.SQLite;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        /// <summary>
        /// NoInlining keeps the JIT from inlining this handler, so it always runs as its own stack
        /// frame.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDisplay(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        // The worker is created before the JSON is parsed and holds a reference
                        // back to this instance. If the handler returns early, the worker is
                        // simply dropped.
                        ReportDisplayContext context = new ReportDisplayContext();
                        context.Owner = this;
                        // The first argument's string form must be a JSON object. Text that is not
                        // JSON throws and reaches the catch below, while a JSON null literal
                        // yields null and is handled by the next check.
                        JObject hubParams = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                        if (hubParams == null) return;
                        // When the dates fail validation, the handler stops before ResultCode and
                        // reportName are changed, so the previous request's values remain.
                        if (!reportForm.VerifyDateTime(hubParams, ref startDate, ref endDate))
                        {
                            return;
                        }
                        // The explicit int cast throws when resultCode is missing, and the catch
                        // logs that failure. A missing scid or where only gives null, because the
                        // string cast of a missing token returns null. For example,
                        // {"resultCode":2,"scid":"a1","where":"x"} sets ResultCode to 2 and
                        // reportName to "a1".
                        ResultCode = (int)hubParams["resultCode"];
                        reportName = (string)hubParams["scid"];
                        context.where = (string)hubParams["where"];
                        // BeginInvoke runs BuildReport on a thread-pool thread with no callback
                        // and no EndInvoke. This try block therefore cannot catch an exception
                        // thrown inside BuildReport.
                        new Action(context.BuildReport).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PublicClass.LogErrorMessage("checkbox-Grafana:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleRefresh(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        // This handler follows the same path as HandleDisplay, but the worker's
                        // back-reference is set through Host instead of Owner.
                        ReportRefreshContext3 context = new ReportRefreshContext3();
                        context.Host = this;
                        JObject hubParams = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                        if (hubParams == null) return;
                        if (!reportForm.VerifyDateTime(hubParams, ref startDate, ref endDate))
                        {
                            return;
                        }
                        // These values are written to fields shared by every handler on this
                        // instance. A later request overwrites them, possibly while an earlier
                        // background build is still running.
                        ResultCode = (int)hubParams["resultCode"];
                        reportName = (string)hubParams["scid"];
                        context.where = (string)hubParams["where"];
                        new Action(context.BuildReport).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PublicClass.LogErrorMessage("GTY-Grafana:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleAppraise(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        // The appraise path validates the dates and passes only the where value to
                        // its worker. ResultCode and reportName keep whatever an earlier request
                        // set.
                        AppraiseReportWorker context = new AppraiseReportWorker();
                        context.Host = this;
                        JObject hubParams = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                        if (hubParams == null) return;
                        if (!reportForm.VerifyDateTime(hubParams, ref startDate, ref endDate))
                        {
                            return;
                        }
                        context.where = (string)hubParams["where"];
                        new Action(context.BuildAppraiseReport).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PublicClass.LogErrorMessage("search-Grafana:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleDelete(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        ReportDeleteContext2 context = new ReportDeleteContext2();
                        context.Owner = this;
                        JObject hubParams = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                        if (hubParams == null) return;
                        if (!reportForm.VerifyDateTime(hubParams, ref startDate, ref endDate))
                        {
                            return;
                        }
                        context.where = (string)hubParams["where"];
                        // The where value is the only request data this worker receives. Dates
                        // reach it only through the startDate and endDate fields that the
                        // validation step may have updated.
                        new Action(context.BuildServiceReport).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PublicClass.LogErrorMessage("GetClassResult-Grafana:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleExport(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        ControlInvokeHelpers context = new ControlInvokeHelpers();
                        context.Owner = this;
                        JObject hubParams = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                        if (hubParams == null) return;
                        if (!reportForm.VerifyDateTime(hubParams, ref startDate, ref endDate))
                        {
                            return;
                        }
                        context.where = (string)hubParams["where"];
                        // This handler only ever parses the payload, validates the dates, copies
                        // where into the worker and starts BuildStateReport in the background. It
                        // reads no other keys from the request.
                        new Action(context.BuildStateReport).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PublicClass.LogErrorMessage("_dropdown:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleRename(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        ReportRenameContext context = new ReportRenameContext();
                        context.Owner = this;
                        JObject hubParams = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                        if (hubParams == null) return;
                        if (!reportForm.VerifyDateTime(hubParams, ref startDate, ref endDate))
                        {
                            return;
                        }
                        context.where = (string)hubParams["where"];
                        // The name key is read only by this handler. If it is absent, context.name
                        // is null and BuildStateDetailReport still starts.
                        context.name = (string)hubParams["name"];
                        new Action(context.BuildStateDetailReport).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PublicClass.LogErrorMessage("selectRegion:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleModeChange(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        ReportModeContext context = new ReportModeContext();
                        context.Owner = this;
                        JObject hubParams = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                        if(hubParams == null) return;
                        // Unlike the other handlers, this one reads mode and where before the date
                        // check. A missing mode throws here, so in that case the dates are never
                        // validated.
                        context.mode = (int)hubParams["mode"];
                        context.where = (string)hubParams["where"];
                        if (!reportForm.VerifyDateTime(hubParams, ref startDate, ref endDate))
                        {
                            return;
                        }
                        new Action(context.BuildStatisticsReport).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PublicClass.LogErrorMessage("选择时间:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleResultUpdate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        // This handler creates no worker object. It sets ResultCode on this
                        // instance and then starts this instance's own
                        // BuildChannelStatisticsReport method.
                        JObject hubParams = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                        if(hubParams == null) return;
                        if (!reportForm.VerifyDateTime(hubParams, ref startDate, ref endDate))
                        {
                            return;
                        }
                        ResultCode = (int)hubParams["resultCode"];
                        // The build reads from this instance, so a request that arrives before the
                        // build finishes can overwrite ResultCode while the build is running.
                        new Action(BuildChannelStatisticsReport).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PublicClass.LogErrorMessage("GetKnowledgeSchoolGTY--" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HandleNavigate(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        ReportNavigateContext context = new ReportNavigateContext();
                        // This worker exposes its back-reference as the lower-case owner member.
                        context.owner = this;
                        JObject hubParams = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                        // This is the only handler that skips reportForm.VerifyDateTime, so
                        // startDate and endDate keep the values from the last request that went
                        // through validation.
                        if (hubParams == null) return;
                        // A missing mode throws on the int cast and is logged below. A missing
                        // parent or where becomes null.
                        context.mode = (int)hubParams["mode"];
                        context.parent = (string)hubParams["parent"];
                        context.where = (string)hubParams["where"];
                        // BuildVisitReport starts in the background without any date check.
                        new Action(context.BuildVisitReport).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                PublicClass.LogErrorMessage("GetKnowledgeSchoolGTY--" + ex.ToString());
            }
        }
    }
}
