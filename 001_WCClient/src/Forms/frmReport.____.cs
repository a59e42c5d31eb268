/*
 * Exports report data from the page to an .xls file chosen in a save dialog. JsExportData takes
 * rows the page already holds as JSON. JsExportStatistics queries operator-state statistics page
 * by page for the stored HistoryStartTime/HistoryEndTime range, building a filter from operator
 * ids, group ids and status codes. In both, the dialog runs on the calling thread and the file
 * work runs on a thread-pool delegate, with results reported to the page through its exportsuccess
 * and exportfail functions. QuoteSqlText doubles single quotes in names placed inside the filter's
 * quoted literals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data.History;
using WCClient.Code.Models;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmReport
    {
        private static string QuoteSqlText(string value)
        {
            // Example: O'Neil becomes O''Neil; null becomes an empty string.
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        /// <summary>
        /// 日志导出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void JsExportData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject param = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    // Both json and filename are required; a missing field returns silently
                    // without telling the page.
                    if (param == null || param["json"] == null || param["filename"] == null)
                    {
                        return;
                    }
                    string json = param["json"].ToString();
                    string fileName = param["filename"].ToString();

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = Resource.str_filterExcel;
                    saveFileDialog.FileName = fileName + ".xls";
                    // Cancelling the dialog ends the export with no message.
                    bool success = (saveFileDialog.ShowDialog() == DialogResult.OK);
                    if (!success)
                    {
                        return;
                    }
                    string filename = saveFileDialog.FileName;

                    Action export = () =>
                    {
                        try
                        {
                            // The JSON is expected to be an array of objects, which Json.NET turns
                            // into a DataTable with one column per property.
                            DataTable table = JsonConvert.DeserializeObject<DataTable>(json);
                            bool saved = NPOIHelper.DataTableToExcel(table, filename, true);
                            // The worker may finish after the form closes, so results go back
                            // through BeginInvoke only while the window handle exists; otherwise
                            // they are dropped.
                            if (IsHandleCreated && !IsDisposed)
                            {
                                BeginInvoke(new Action(() =>
                                {
                                    if (saved)
                                    {
                                        ExecuteJavascript("exportsuccess('" + Resource.str_exportSuccess + "')");
                                        SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, "导出统计报表", "");
                                    }
                                    else
                                    {
                                        ExecuteJavascript("exportfail('" + Resource.str_exportFail + "')");
                                    }
                                }));
                            }
                        }
                        catch (Exception exId)
                        {
                            LogHelper.Log("导出失败：" + exId.ToString());
                        }
                    };
                    // Delegate BeginInvoke queues the work on the thread pool and returns at once.
                    // With no callback the result is never collected, so failures show up only in
                    // the log.
                    export.BeginInvoke(null, null);
                }
            }
            catch (Exception exId)
            {
                LogHelper.Log("导出失败：" + exId.ToString());
            }
        }

        private void JsExportStatistics(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject param = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (param == null || param["filename"] == null)
                    {
                        return;
                    }
                    // firstchatoid and firstchatgid hold comma-separated operator ids and group
                    // ids, and status holds comma-separated status codes.
                    string fileName = param["filename"].ToString();
                    string firstchatoid = CheckData.Check_String(param["firstchatoid"]);
                    string firstchatgid = CheckData.Check_String(param["firstchatgid"]);
                    string status = CheckData.Check_String(param["status"]);
                    int number = 1;
                    int pagesize = CheckData.Check_Int(param["pagesize"]);
                    int totalcount = CheckData.Check_Int(param["totalcount"]);
                    // This first page count only feeds the opening progress message; each query
                    // recomputes it from the real record count. Example: totalcount 45 and
                    // pagesize 20 give Math.Ceiling(2.25) = 3 pages.
                    int totalpage = (int)Math.Ceiling((double)totalcount / (double)pagesize);

                    SaveFileDialog saveFileDialog = new SaveFileDialog();
                    saveFileDialog.Filter = Resource.str_filterExcel;
                    saveFileDialog.FileName = fileName + ".xls";
                    if (saveFileDialog.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    ExecuteJavascript("updateprogress('" + string.Format(Resource.str_exportProgress, 1, totalpage) + "')");
                    string filename = saveFileDialog.FileName;

                    // dataop collects rows from every page and holds the seven columns written to
                    // the sheet.
                    DataTable dataop = new DataTable();
                    dataop.Columns.Add(new DataColumn("starttime", typeof(string)));
                    dataop.Columns.Add(new DataColumn("endtime", typeof(string)));
                    dataop.Columns.Add(new DataColumn("status", typeof(string)));
                    dataop.Columns.Add(new DataColumn("operatorname", typeof(string)));
                    dataop.Columns.Add(new DataColumn("firstchat", typeof(string)));
                    dataop.Columns.Add(new DataColumn("statusname", typeof(string)));
                    dataop.Columns.Add(new DataColumn("firstchatname", typeof(string)));

                    Action export = () =>
                    {
                        try
                        {
                            // The worker thread gets the UI culture of the chosen language, so
                            // resource strings used in the file and messages match it.
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Config.GetLngFromKey(Settings.Default.Language));
                            int recordCount = 0;
                            bool hasNext = true;
                            DataTable table = null;
                            HOperatorLogData logData = new HOperatorLogData();
                            do
                            {
                                hasNext = false;
                                string where = string.Empty;
                                List<string> conditions = new List<string>();
                                // Each operator id is looked up in the operator cache and turned
                                // into a name condition; ids with no match are skipped.
                                if (!string.IsNullOrEmpty(firstchatoid))
                                {
                                    string[] ids = firstchatoid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                                    foreach (string id in ids)
                                    {
                                        SimpleOperatorItem item = operators.FirstOrDefault(op => op.operatorid == CheckData.Check_Long(id));
                                        if (item != null)
                                        {
                                            conditions.Add("operatorname='" + QuoteSqlText(item.operatorname) + "'");
                                        }
                                    }
                                }
                                if (!string.IsNullOrEmpty(firstchatgid))
                                {
                                    string[] ids = firstchatgid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                    List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                                    foreach (string id in ids)
                                    {
                                        // A group id expands to every cached operator whose
                                        // groupid matches, one condition each.
                                        List<SimpleOperatorItem> items = operators.FindAll(op => op.groupid == CheckData.Check_Long(id));
                                        foreach (SimpleOperatorItem item in items)
                                        {
                                            conditions.Add("operatorname='" + QuoteSqlText(item.operatorname) + "'");
                                        }
                                    }
                                }
                                // Operator and group conditions are joined with or inside
                                // parentheses, so the later status clause applies to all of them.
                                if (conditions.Count > 0)
                                {
                                    where = "(" + string.Join(" or ", conditions) + ")";
                                }
                                if (!string.IsNullOrEmpty(status))
                                {
                                    List<string> statusValues = new List<string>();
                                    foreach (string s in status.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                                    {
                                        int statusValue;
                                        // Codes are parsed as integers and written back in
                                        // invariant form, so only digits enter the clause;
                                        // non-numeric entries are dropped. Example: status "1,
                                        // 3,x" gives "status in (1,3)", and with operators A and B
                                        // the filter is "(operatorname='A' or operatorname='B')
                                        // and status in (1,3)".
                                        if (int.TryParse(s.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out statusValue))
                                        {
                                            statusValues.Add(statusValue.ToString(CultureInfo.InvariantCulture));
                                        }
                                    }
                                    if (statusValues.Count > 0)
                                    {
                                        string statusList = string.Join(",", statusValues);
                                        where = string.IsNullOrEmpty(where) ? "status in (" + statusList + ")" : where + " and status in (" + statusList + ")";
                                    }
                                }
                                // The same filter is rebuilt on each pass and only the page number
                                // changes; the query fills in recordCount.
                                table = logData.GetStateStatisticsDataTable(HistoryStartTime, HistoryEndTime, number, pagesize, ref recordCount, where);
                                totalpage = (int)Math.Ceiling((double)recordCount / (double)pagesize);
                                if (table != null && table.Rows.Count > 0)
                                {
                                    table.Columns.Add("statusname", typeof(string));
                                    table.Columns.Add("firstchatname", typeof(string));
                                    string[] statusNames = new string[] { Resource.str_status0, Resource.str_status1, Resource.str_status2, Resource.str_status3, Resource.str_status4 };
                                    foreach (DataRow row in table.Rows)
                                    {
                                        // The status value indexes the five localized names, so it
                                        // is expected to be 0 to 4.
                                        row["statusname"] = statusNames[CheckData.Check_Long(row["status"])];
                                        row["firstchatname"] = CheckData.Check_Int(row["firstchat"]) > 0 ? Resource.str_yes : Resource.str_no;
                                        // The operator column becomes name(account) before the row
                                        // is copied into dataop.
                                        row["operatorname"] = CheckData.Check_String(row["operatorname"]) + "(" + CheckData.Check_String(row["operatoraccount"]) + ")";
                                        dataop.ImportRow(row);
                                    }
                                }
                                number++;
                                // The loop continues while the incremented page number is within
                                // totalpage, and the progress message shows the page about to be
                                // fetched. Example: with 3 pages, passes fetch pages 1, 2 and 3,
                                // and the loop stops when number reaches 4.
                                if (!(number > totalpage))
                                {
                                    hasNext = true;
                                    ExecuteJavascript("updateexportprogress('" + string.Format(Resource.str_exportProgress, number, totalpage) + "')");
                                }
                                // Each pass, including the last, waits one second before going on.
                                Thread.Sleep(1000);
                            } while (hasNext);

                            // Header captions are keyed by column name and passed with dataop to
                            // PageSaveToXls.
                            Dictionary<string, string> headers = new Dictionary<string, string>();
                            headers.Add("starttime", Resource.str_colStartTime);
                            headers.Add("endtime", Resource.str_colEndTime);
                            headers.Add("statusname", Resource.str_colStatus);
                            headers.Add("Sheet1", "Sheet1");
                            headers.Add("firstchatname", Resource.str_colFirstChat);

                            bool saved = false;
                            // The file is written only when the last fetched page returned rows;
                            // otherwise saved stays false and the fail message is shown.
                            if (table != null && table.Rows.Count > 0)
                            {
                                saved = NPOIHelper.PageSaveToXls(filename, dataop, headers);
                            }
                            // The progress display is closed before either result message.
                            ExecuteJavascript("closeprogress()");
                            if (saved)
                            {
                                ExecuteJavascript("exportsuccess('" + Resource.str_exportSuccess + "')");
                                SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, "导出统计报表", "");
                            }
                            else
                            {
                                ExecuteJavascript("exportfail('" + Resource.str_exportFail + "')");
                            }
                        }
                        catch (Exception exId)
                        {
                            LogHelper.Log("导出失败：" + exId.ToString());
                        }
                    };
                    // As in JsExportData, the query loop runs on the thread pool and the handler
                    // returns at once.
                    export.BeginInvoke(null, null);
                }
            }
            catch (Exception exId)
            {
                LogHelper.Log("导出失败：" + exId.ToString());
            }
        }
    }
}
