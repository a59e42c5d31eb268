/*
 * Exposes a JavaScript-callable object to a Chromium page, binding a set of named functions to C#
 * handlers when it is constructed. Function names and every fixed text fragment come from
 * LookupString by numeric key rather than from literals. Each report handler here parses the first
 * script argument as a JSON object and copies a few fields onto a new builder or range object that
 * refers back to this instance. It then starts that object's build method asynchronously, so the
 * page gets control back at once. ResolvePageList merges the ResultCode and reportName filters
 * into an optional caller-supplied where string.
 */
using System;
using System.Collections.Generic;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Data;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    public partial class JsReportObject : JSObject
    {
        private DateTime startDate;
        private DateTime endDate;
        /// <summary>
        /// The value -1 means no result-code filter, because ResolvePageList adds a result-code
        /// condition only when this is greater than -1.
        /// </summary>
        private int ResultCode;
        /// <summary>
        /// Comma-separated list of names, where empty means no name filter in ResolvePageList.
        /// </summary>
        private string reportName;
        private HistoryData history;

        internal JsReportObject(frmReport frm)
        {
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;
            ResultCode = -1;
            reportName = string.Empty;
            history = null;
            reportForm = frm;
            history = new HistoryData();
            // Each AddFunction call registers a function under a looked-up name and subscribes a
            // handler to its Execute event, so the handler runs whenever page script calls that
            // function.
            AddFunction(LookupString(170858)).Execute += new CfrV8HandlerExecuteEventHandler(HandleRefreshReport2);
            AddFunction(LookupString(170896)).Execute += new CfrV8HandlerExecuteEventHandler(HandleFilterReport);
            AddFunction(LookupString(170930)).Execute += new CfrV8HandlerExecuteEventHandler(OnSetReportMode);
            AddFunction(LookupString(170964)).Execute += new CfrV8HandlerExecuteEventHandler(OnHideReport);
            AddFunction(LookupString(170996)).Execute += new CfrV8HandlerExecuteEventHandler(OnShowReport);
            AddFunction(LookupString(171030)).Execute += new CfrV8HandlerExecuteEventHandler(HandleReportMode);
            AddFunction(LookupString(171068)).Execute += new CfrV8HandlerExecuteEventHandler(HandlePrintReport);
            AddFunction(LookupString(171114)).Execute += new CfrV8HandlerExecuteEventHandler(HandleExportReport);
            AddFunction(LookupString(171172)).Execute += new CfrV8HandlerExecuteEventHandler(HandleRefreshReport);
            AddFunction(LookupString(171230)).Execute += new CfrV8HandlerExecuteEventHandler(HandleShareReport2);
            AddFunction(LookupString(171300)).Execute += new CfrV8HandlerExecuteEventHandler(HandleDisplay);
            AddFunction(LookupString(171354)).Execute += new CfrV8HandlerExecuteEventHandler(HandleRefresh);
            AddFunction(LookupString(171420)).Execute += new CfrV8HandlerExecuteEventHandler(HandleLoadReport);
            AddFunction(LookupString(171458)).Execute += new CfrV8HandlerExecuteEventHandler(HandleDeleteReport);
            AddFunction(LookupString(171508)).Execute += new CfrV8HandlerExecuteEventHandler(OnReportRefresh);
            AddFunction(LookupString(171546)).Execute += new CfrV8HandlerExecuteEventHandler(HandleSaveReport2);
            AddFunction(LookupString(171596)).Execute += new CfrV8HandlerExecuteEventHandler(HandleReportEnd);
            AddFunction(LookupString(171646)).Execute += new CfrV8HandlerExecuteEventHandler(HandleReportStart);
            AddFunction(LookupString(171688)).Execute += new CfrV8HandlerExecuteEventHandler(OnReportExport);
            AddFunction(LookupString(171730)).Execute += new CfrV8HandlerExecuteEventHandler(OnReportPrint);
            AddFunction(LookupString(171784)).Execute += new CfrV8HandlerExecuteEventHandler(OnReportDateRange);
            AddFunction(LookupString(171830)).Execute += new CfrV8HandlerExecuteEventHandler(OnReportUpdate);
            AddFunction(LookupString(171888)).Execute += new CfrV8HandlerExecuteEventHandler(HandleAppraise);
            AddFunction(LookupString(171926)).Execute += new CfrV8HandlerExecuteEventHandler(OnReportPosition);
            AddFunction(LookupString(171966)).Execute += new CfrV8HandlerExecuteEventHandler(HandleDelete);
            AddFunction(LookupString(172002)).Execute += new CfrV8HandlerExecuteEventHandler(HandleExport);
            AddFunction(LookupString(172034)).Execute += new CfrV8HandlerExecuteEventHandler(HandleRename);
            AddFunction(LookupString(172078)).Execute += new CfrV8HandlerExecuteEventHandler(HandleModeChange);
            AddFunction(LookupString(172126)).Execute += new CfrV8HandlerExecuteEventHandler(HandleResultUpdate);
            AddFunction(LookupString(172162)).Execute += new CfrV8HandlerExecuteEventHandler(HandleNavigate);
            AddFunction(LookupString(172210)).Execute += new CfrV8HandlerExecuteEventHandler(HandleChatReport);
            AddFunction(LookupString(172256)).Execute += new CfrV8HandlerExecuteEventHandler(HandleSaveReport);
            AddFunction(LookupString(172306)).Execute += new CfrV8HandlerExecuteEventHandler(HandlePrintReport2);
            AddFunction(LookupString(172368)).Execute += new CfrV8HandlerExecuteEventHandler(HandleDeleteReport2);
            AddFunction(LookupString(172422)).Execute += new CfrV8HandlerExecuteEventHandler(HandleExportReport2);
            AddFunction(LookupString(172474)).Execute += new CfrV8HandlerExecuteEventHandler(HandleShareReport);
            AddFunction(LookupString(172522)).Execute += new CfrV8HandlerExecuteEventHandler(HandleEmailReport);
            AddFunction(LookupString(172582)).Execute += new CfrV8HandlerExecuteEventHandler(HandleArchiveReport);
            AddFunction(LookupString(172622)).Execute += new CfrV8HandlerExecuteEventHandler(HandleRenameReport);
        }

        private void HandleReportStart(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // A call with no arguments is ignored without logging.
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    ReportBuilder builder = new ReportBuilder();
                    builder.Host = this;
                    // The first argument is parsed as JSON. A literal null yields null, which is
                    // handled on the next line, while malformed text throws into the catch below.
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) { return; }
                    // A missing times key gives null rather than throwing. The begin and end times
                    // and ename are reset to empty, so only times drives this build.
                    builder.times = (string)data["times"];
                    builder.begintime = string.Empty;
                    builder.endtime = string.Empty;
                    builder.ename = string.Empty;
                    // BeginInvoke runs Build on a thread-pool thread, and the handler returns
                    // without waiting. No callback or EndInvoke is used, so failures inside Build
                    // never reach this catch, which covers only parsing and setup.
                    new Action(builder.Build).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // The full exception text is logged after a looked-up prefix, and the script call
                // still returns normally.
                LogMessage(LookupString(172684) + ex.ToString());
            }
        }

        private void HandleReportEnd(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // Same pattern as HandleReportStart, but it fills a ReportRange that points
                    // back through Owner and runs its BuildReport in the background.
                    ReportRange range = new ReportRange();
                    range.Owner = this;
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) { return; }
                    range.times = (string)data["times"];
                    range.begintime = string.Empty;
                    range.endtime = string.Empty;
                    new Action(range.BuildReport).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogMessage(LookupString(172764) + ex.ToString());
            }
        }

        /// <summary>
        /// Appends filter conditions to where, built only from looked-up fragments and field
        /// values. For example, with ResultCode 3 and reportName "a,b", the result is a result-code
        /// clause holding 3, then a joiner, then a wrapped group of two name items joined by a
        /// separator. That whole condition is returned alone when where is empty, or appended after
        /// where with another looked-up joiner.
        /// </summary>
        private string ResolvePageList(string where)
        {
            // With neither filter set, the input is returned unchanged, null included.
            if (ResultCode == -1 && string.IsNullOrEmpty(reportName))
            {
                return where;
            }
            string condition = string.Empty;
            if (ResultCode > -1)
            {
                condition = LookupString(172832) + ResultCode + LookupString(19108);
            }
            if (!string.IsNullOrEmpty(reportName))
            {
                // RemoveEmptyEntries drops blanks, so "a,,b," yields two names. Names are not
                // trimmed, so " b" keeps its leading space.
                string[] names = reportName.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                List<string> items = new List<string>();
                foreach (string name in names)
                {
                    items.Add(LookupString(172858) + name + LookupString(14870));
                }
                // With no result-code clause, the name group gets its own opening fragment.
                // Otherwise it is attached after the result-code clause, and both branches close
                // with the same suffix.
                if (string.IsNullOrEmpty(condition))
                {
                    condition = LookupString(438) + string.Join(LookupString(14742), items) + LookupString(19108);
                }
                else
                {
                    condition = condition + LookupString(172898) + string.Join(LookupString(14742), items) + LookupString(19108);
                }
            }
            // This is reached when reportName held only commas and ResultCode is -1, which leaves
            // nothing to add.
            if (string.IsNullOrEmpty(condition))
            {
                return where;
            }
            where = string.IsNullOrEmpty(where) ? condition : where + LookupString(85512) + condition;
            return where;
        }

        private void HandleReportMode(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    // Mode-based variant, where the page supplies mode, parent and its own where
                    // text for QualityReportBuilder.
                    QualityReportBuilder builder = new QualityReportBuilder();
                    builder.Host = this;
                    var data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null) { return; }
                    // Casting a missing or null mode to int throws, and the catch logs it. A
                    // missing parent or where simply becomes null.
                    builder.mode = (int)data["mode"];
                    builder.parent = (string)data["parent"];
                    builder.where = (string)data["where"];
                    // Runs on a thread-pool thread like the other builders, so this handler
                    // finishes before the report is built.
                    new Action(builder.BuildQualityReport).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                // Only parsing and setup errors arrive here, each logged with its own looked-up
                // prefix.
                LogMessage(LookupString(172956) + ex.ToString());
            }
        }
    }
}
