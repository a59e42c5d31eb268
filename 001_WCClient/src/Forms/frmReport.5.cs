/*
 * Handles the calls made by the report window's embedded browser page and sends results back to
 * that page. It exports report data to Excel, passes operator, configuration and cache data to the
 * page once the page loads, checks a requested date range, and starts a history sync for that
 * range. Each page call arrives as a V8 handler event whose first argument is a JSON object, and
 * each answer is a script run in the page. Exports show the save dialog on the calling thread and
 * do the work on a thread-pool thread. StartDownLoad and the three AppGlobal sync handlers share
 * HistoryStartTime, HistoryEndTime, CallBackJS and historyRangeSynced; the handlers are attached
 * after a sync starts and detached before the next one and when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Threading;
using Net.HtmlUI;
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using WCClient.Code;
using WCClient.Properties;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using WCClient.Code.Data.History;

namespace WCClient.Forms
{
    public partial class frmReport : WinFormium
    {
        /// <summary>
        /// Exports a table the page already holds, in one step. The JSON argument carries the table
        /// data under one key and the suggested file name under another. After the user confirms
        /// the save dialog, a pool thread deserializes the table and writes it with
        /// NPOIHelper.DataTableToExcel. The result is then posted to the UI thread with
        /// BeginInvoke, and a success or failure script runs there.
        /// </summary>
        private void JS_ExportToExcelNoPage(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject model = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    // If either key is missing, the method returns without showing a dialog and
                    // the page gets no reply.
                    if (model == null || model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("heRfp4dEDStLHuCjaJn/5wCHmp7XDhhkGYdvyHOqULY=", null)] == null || model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("InLVRRIHBHGlVNLYvPVBR6Gre2k9tzvbkNCGl0Z70YiXoTA=", null)] == null)
                    {
                        return;
                    }
                    string json = model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("heRfp4dEDStLHuCjaJn/5wCHmp7XDhhkGYdvyHOqULY=", null)].ToString();
                    string name = model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("InLVRRIHBHGlVNLYvPVBR6Gre2k9tzvbkNCGl0Z70YiXoTA=", null)].ToString();
                    // ShowDialog is modal on the calling thread. If the user cancels, nothing is
                    // queued and the page gets no reply.
                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("iKfw3iNnJRhddAilAsNP+fWdnQS5n8hzxONvvVnX3D2WfNvIigbrrWRhRxDs", null);
                    dialog.FileName = name;
                    if (dialog.ShowDialog() == DialogResult.OK)
                    {
                        // The chosen path is copied to a local variable before work is queued, so
                        // the worker closure never touches the dialog.
                        string filename = dialog.FileName;
                        ThreadPool.QueueUserWorkItem(delegate(object state)
                        {
                            try
                            {
                                // The deserialization runs inside the worker's own try. A
                                // malformed table is logged by the inner catch, because the outer
                                // catch cannot see exceptions thrown later on the pool thread.
                                DataTable outTable = JsonConvert.DeserializeObject<DataTable>(json);
                                bool success = NPOIHelper.DataTableToExcel(outTable, filename, true);
                                // The form can close while the file is being written. BeginInvoke
                                // needs a live handle, so in that case the result is dropped
                                // without a message.
                                if (this.IsHandleCreated && !this.IsDisposed)
                                {
                                    this.BeginInvoke(new Action(delegate()
                                    {
                                        if (success)
                                        {
                                            this.ExecuteJavascript(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("ZApXDXHhmVpuR/mwiqIEhK6k7GrkEputzmPR0Qczd/s1QMmmakckyg+N/tSN7jQ7N4dWyp+vm7XUwV4VKqRw7ueo9LV1+hc/", null) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("s70tIR2jfPsIi2Vn2pPj9qCiwI+JCMGG50DZEFrXSpFIdu+7yH/mRioh1rAA72u3", null));
                                            // The export action is reported to the action log only
                                            // when the write succeeded.
                                            SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("9NKUP+5O434uudCqT+kz3EaC0Zd+gl/w5Qdq9oCVT2kRhzHg1azMdw==", null), "");
                                        }
                                        else
                                        {
                                            // The failure message is built from LanguageHelper
                                            // text, so it follows the current language.
                                            this.ExecuteJavascript(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("ZApXDXHhmVpuR/mwiqIEhK6k7GrkEputzmPR0Qczd/t1DZtT2cAZ4Hu0WUitNF73", null) + LanguageHelper.getLanguageText(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("OjU0mYXcIOKi051cwG+sEQ==", null)) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("s70tIR2jfPsIi2Vn2pPj9qCiwI+JCMGG50DZEFrXSpFIdu+7yH/mRioh1rAA72u3", null));
                                        }
                                    }));
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("sldBZ0BTwDAU3ioKesJpko7n", null) + ex.ToString());
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("sldBZ0BTwDAU3ioKesJpko7n", null) + ex.ToString());
            }
        }
        /// <summary>
        /// Exports a paged report. The JSON argument gives the file name, comma-separated operator
        /// ids and group ids, a status list, the page size and a row count. Once the save dialog is
        /// confirmed, a pool thread fetches pages 1 to totalpage from
        /// HOperatorLogData.GetStateStatisticsDataTable for HistoryStartTime to HistoryEndTime. It
        /// adds display columns to each page and collects the rows into dataop. It then writes
        /// dataop with NPOIHelper.PageSaveToXls, using a header map, and reports progress and the
        /// result to the page.
        /// </summary>
        private void JS_ExportToExcel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject model = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    // Only the file-name key is required. The other fields are read through
                    // CheckData, so a missing field becomes that helper's default value.
                    if (model != null && model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("InLVRRIHBHGlVNLYvPVBR6Gre2k9tzvbkNCGl0Z70YiXoTA=", null)] != null)
                    {
                        string name = model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("InLVRRIHBHGlVNLYvPVBR6Gre2k9tzvbkNCGl0Z70YiXoTA=", null)].ToString();
                        string firstchatoid = (string)CheckData.Check_String(model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("20Je79lxvboCae2aenJ66GJjCMCNPP0ZKrDwTPp+rLw=", null)]);
                        string firstchatgid = (string)CheckData.Check_String(model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("vw35OJ0HUpnkvsiiqXcbOmTbnwxH79vt3fDZwBPqxT0=", null)]);
                        string status = (string)CheckData.Check_String(model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("+qyRFnd4KICqaDz9xZ1EEeO11EjUFZA0sPMn1DlGTek=", null)]);
                        // number is the 1-based index of the page to fetch next.
                        int number = 1;
                        int pagesize = CheckData.Check_Int(model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("VTwMkuiJVm6gmEqFRJ3bd82iseiFrqx3mQMPI6i1kFA=", null)]);
                        int count = CheckData.Check_Int(model[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("heRfp4dEDStLHuCjaJn/5wCHmp7XDhhkGYdvyHOqULY=", null)]);
                        // This first page count comes from the row count the page sent, and it is
                        // used only for the first progress message. For example, a count of 250
                        // and a page size of 100 give Math.Ceiling(2.5) = 3.
                        int totalpage = (int)Math.Ceiling((double)count / (double)pagesize);
                        SaveFileDialog dialog = new SaveFileDialog();
                        dialog.Filter = P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("iKfw3iNnJRhddAilAsNP+fWdnQS5n8hzxONvvVnX3D2WfNvIigbrrWRhRxDs", null);
                        dialog.FileName = name;
                        if (dialog.ShowDialog() == DialogResult.OK)
                        {
                            // Progress for page 1 of totalpage is shown before the worker starts,
                            // so the page responds at once.
                            this.ExecuteJavascript(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("PKvny7Fl1sFD/iWuB1IolJ8PI7Zv9SULQ4aL95WGSVQ=", null) + string.Format(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("c+1pJCgJXcSd2ZztTmArqRTcPvCT87wFRnoG8w3/ZiM=", null), 1, totalpage) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("s70tIR2jfPsIi2Vn2pPj9qCiwI+JCMGG50DZEFrXSpFIdu+7yH/mRioh1rAA72u3", null));
                            string filename = (string)dialog.FileName;
                            // dataop is the output table and has eight fixed string columns.
                            // ImportRow matches columns by name, so a column of a fetched page
                            // that has no match here is not carried into the file.
                            DataTable dataop = new DataTable();
                            dataop.Columns.Add(new DataColumn(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("kKdEL/4AJf2pfbzM/UCPsA==", null), typeof(System.String)));
                            dataop.Columns.Add(new DataColumn(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("NMlNwSPs2RzAkWuIZE3Q+tHoHxSHaIrk033SDKiJ8OI=", null), typeof(System.String)));
                            dataop.Columns.Add(new DataColumn(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("+qyRFnd4KICqaDz9xZ1EEeO11EjUFZA0sPMn1DlGTek=", null), typeof(System.String)));
                            dataop.Columns.Add(new DataColumn(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("InLVRRIHBHGlVNLYvPVBR6Gre2k9tzvbkNCGl0Z70YiXoTA=", null), typeof(System.String)));
                            dataop.Columns.Add(new DataColumn(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("1/B9WSdRncVyCpSJn2QAcw==", null), typeof(System.String)));
                            dataop.Columns.Add(new DataColumn(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6r2v+A3WqqfBxMFkl04/WCQ942H49RzySpq2E0XF38s=", null), typeof(System.String)));
                            dataop.Columns.Add(new DataColumn(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6QTOInXYLkrzDJYQ7yTwTgLpYmw5IabHs9+jUfK3aB0=", null), typeof(System.String)));
                            dataop.Columns.Add(new DataColumn(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("ECFhvKaVW+Zl3GlMAMIQyw==", null), typeof(System.String)));
                            ThreadPool.QueueUserWorkItem(delegate(object state)
                            {
                                try
                                {
                                    // The pool thread does not inherit the UI thread's culture.
                                    // The configured language is set here so that
                                    // culture-dependent text produced on this thread follows the
                                    // user's setting.
                                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(Config.GetLngFromKey(Settings.Default.Language));
                                    int total = 0;
                                    bool hasData = true;
                                    DataTable dt = null;
                                    HOperatorLogData data = new HOperatorLogData();
                                    // The loop runs at least once. Each pass rebuilds the filter
                                    // from the same inputs, fetches page number, converts and
                                    // copies its rows, and then decides whether another page
                                    // remains.
                                    do
                                    {
                                        hasData = false;
                                        string whereString = string.Empty;
                                        List<string> chatIDs = new List<string>();
                                        if (!string.IsNullOrEmpty(firstchatoid))
                                        {
                                            // Empty entries are dropped, so "3,,5," yields the ids
                                            // 3 and 5. An id that matches no cached operator adds
                                            // nothing.
                                            string[] OIds = firstchatoid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

                                            List<SimpleOperatorItem> operlist = OperatorCacheManager.GetOperators();
                                            foreach (string s in OIds)
                                            {
                                                // Each id string is converted with
                                                // CheckData.Check_Long and compared with every
                                                // cached operator id. Only the first match is taken.
                                                SimpleOperatorItem op = operlist.FirstOrDefault(x => (long)x.operatorid == CheckData.Check_Long(s));
                                                if (op != null)
                                                {
                                                    // Single quotes in the operator name are doubled
                                                    // before the name is placed between the two fixed
                                                    // fragments.
                                                    chatIDs.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("zrIt12GaXNowtWHO7C3MF2u5QsNKXQP2IzP/HkLncw0FNHyc", null) + (op.operatorname ?? string.Empty).Replace("'", "''") + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("xpytlHZb5Sq8gc3nbFCIlg==", null));
                                                }
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(firstchatgid))
                                        {
                                            string[] GIds = firstchatgid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            List<SimpleOperatorItem> list = OperatorCacheManager.GetOperators();
                                            foreach (string s in GIds)
                                            {
                                                // Every cached operator in each chosen group is
                                                // added. An operator picked both by id and by group
                                                // appears twice in chatIDs.
                                                List<SimpleOperatorItem> operlist = list.FindAll(x => (long)x.groupid == CheckData.Check_Long(s));
                                                foreach (SimpleOperatorItem op in operlist)
                                                {
                                                    chatIDs.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("zrIt12GaXNowtWHO7C3MF2u5QsNKXQP2IzP/HkLncw0FNHyc", null) + (op.operatorname ?? string.Empty).Replace("'", "''") + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("xpytlHZb5Sq8gc3nbFCIlg==", null));
                                                }
                                            }
                                        }
                                        if (chatIDs.Count > 0)
                                        {
                                            // The operator entries are joined with a fixed
                                            // separator and placed between an opening fragment and
                                            // a closing fragment to form the first filter
                                            // condition.
                                            whereString = P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("a54bINPKnUKTyqp3XWZlfFt//zucGfKnjhjpmYirwWs=", null) + string.Join(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("8N2U/szLhK7v5E744n35nA==", null), chatIDs) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("SAnqNTJlQQYQ3We0pHO5iA==", null);
                                        }
                                        if (!string.IsNullOrEmpty(status))
                                        {
                                            // Only digits and commas are kept from the status
                                            // list. For example, "1, 2;3" becomes "1,23".
                                            string statusList = new string(status.Where(ch => char.IsDigit(ch) || ch == ',').ToArray());
                                            // If an operator condition already exists, the status
                                            // condition is appended after a joining fragment.
                                            // Otherwise it becomes the whole filter.
                                            whereString = string.IsNullOrEmpty(whereString) ? P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("/YCc9hABYALOfr1kPnJpZiAqI13P20jy7WXh6WnjOIc=", null) + statusList + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("SAnqNTJlQQYQ3We0pHO5iA==", null) : whereString + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("wa7M/ZHVMVyZeS10xIDoX8Dvl/gUVoimXjyq3OwG3mM=", null) + statusList + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("SAnqNTJlQQYQ3We0pHO5iA==", null);
                                        }
                                        // total is returned by ref as the query's overall row
                                        // count. totalpage is recomputed from it on every pass, so
                                        // the loop follows the count the query reports rather than
                                        // the count the page sent.
                                        dt = data.GetStateStatisticsDataTable(this.HistoryStartTime, this.HistoryEndTime, number, pagesize, ref total, whereString);
                                        totalpage = (int)Math.Ceiling((double)total / (double)pagesize);
                                        // An empty or null page adds no rows, but the page index
                                        // still advances below.
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            dt.Columns.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6r2v+A3WqqfBxMFkl04/WCQ942H49RzySpq2E0XF38s=", null), typeof(System.String));
                                            dt.Columns.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6QTOInXYLkrzDJYQ7yTwTgLpYmw5IabHs9+jUfK3aB0=", null), typeof(System.String));
                                            // A row's status number is used as the position in
                                            // this array, so the order here must match the stored
                                            // status values. A status outside 0 to 4 throws, the
                                            // worker's catch logs the error, and no result message
                                            // reaches the page.
                                            string[] states = new string[] {LanguageHelper.getOperatorStateText(EnumOperatorState.None),
                                                                                                        LanguageHelper.getOperatorStateText(EnumOperatorState.Free),
                                                                                                        LanguageHelper.getOperatorStateText(EnumOperatorState.Busy),
                                                                                                        LanguageHelper.getOperatorStateText(EnumOperatorState.Unlink),
                                                                                                        LanguageHelper.getOperatorStateText(EnumOperatorState.Offline)};
                                            foreach (DataRow row in dt.Rows)
                                            {
                                                // Each row gets a readable status text, taken from
                                                // the states array by the row's status column value.
                                                row[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6r2v+A3WqqfBxMFkl04/WCQ942H49RzySpq2E0XF38s=", null)] = states[CheckData.Check_Long(row[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("+qyRFnd4KICqaDz9xZ1EEeO11EjUFZA0sPMn1DlGTek=", null)])];
                                                // A positive value in one numeric column selects one
                                                // language text, and zero or a missing value selects
                                                // the other.
                                                row[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6QTOInXYLkrzDJYQ7yTwTgLpYmw5IabHs9+jUfK3aB0=", null)] = CheckData.Check_Int(row[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("1/B9WSdRncVyCpSJn2QAcw==", null)]) > 0 ? LanguageHelper.getLanguageText(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6UKl1n2lEWpNG7fsIu4eKA==", null)) : LanguageHelper.getLanguageText(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("UNhxwUi8UKvCArlaSUsLLg==", null));
                                                // The name column is rewritten as the name, followed
                                                // by another column's value placed between two fixed
                                                // fragments.
                                                row[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("InLVRRIHBHGlVNLYvPVBR6Gre2k9tzvbkNCGl0Z70YiXoTA=", null)] = CheckData.Check_String(row[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("InLVRRIHBHGlVNLYvPVBR6Gre2k9tzvbkNCGl0Z70YiXoTA=", null)]) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("a54bINPKnUKTyqp3XWZlfFt//zucGfKnjhjpmYirwWs=", null) + CheckData.Check_String(row[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("vGRn+SMAx/gj4FEkD4NL/Je7yDRLsRGeKpCyscW5yIs=", null)]) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("SAnqNTJlQQYQ3We0pHO5iA==", null);
                                                dataop.ImportRow(row);
                                            }
                                        }
                                        // For example, with total 250 and pagesize 100, totalpage
                                        // is 3. After page 3, number becomes 4 and the loop ends.
                                        // With total 0, totalpage is 0 and only one fetch is made.
                                        number++;
                                        if (number <= totalpage)
                                        {
                                            hasData = true;
                                            // Progress for the next page is sent to the page
                                            // before that page is fetched.
                                            this.ExecuteJavascript(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("cA0+9X7BK0iC71K8oQO4BOu7KU/8Ek3f+HEV0gXC3tPkgoEyAeXKcg==", null) + string.Format(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("c+1pJCgJXcSd2ZztTmArqRTcPvCT87wFRnoG8w3/ZiM=", null), number, totalpage) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("s70tIR2jfPsIi2Vn2pPj9qCiwI+JCMGG50DZEFrXSpFIdu+7yH/mRioh1rAA72u3", null));
                                        }
                                    } while (hasData);

                                    // The header map links a column name to the header text passed
                                    // to PageSaveToXls. One entry uses the same fixed string as
                                    // both key and value, so that header is not translated.
                                    Dictionary<string, string> headers = new Dictionary<string, string>();
                                    headers.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("kKdEL/4AJf2pfbzM/UCPsA==", null), LanguageHelper.getLanguageText(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("ul2gM/CpqXmBMLVXdfreSg==", null)));
                                    headers.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("NMlNwSPs2RzAkWuIZE3Q+tHoHxSHaIrk033SDKiJ8OI=", null), LanguageHelper.getLanguageText(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("YP3os53kEiVdIMfO2nZt+Q==", null)));
                                    headers.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6r2v+A3WqqfBxMFkl04/WCQ942H49RzySpq2E0XF38s=", null), LanguageHelper.getLanguageText(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6r2v+A3WqqfBxMFkl04/WCQ942H49RzySpq2E0XF38s=", null)));
                                    headers.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("Qyzu4cqx0Tqq1XzIZZ3qAQAn4x9ydkvmbVJiM2CS4wQ=", null), P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("Qyzu4cqx0Tqq1XzIZZ3qAQAn4x9ydkvmbVJiM2CS4wQ=", null));
                                    headers.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("6QTOInXYLkrzDJYQ7yTwTgLpYmw5IabHs9+jUfK3aB0=", null), LanguageHelper.getLanguageText(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("9Byx4MSbXV+pMwxycGHLAA==", null)));
                                    headers.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("ECFhvKaVW+Zl3GlMAMIQyw==", null), LanguageHelper.getLanguageText(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("gua14Htha8+bHdcbKQ4bgA==", null)));
                                    bool success = false;
                                    // dt holds the table from the final pass of the loop. When it
                                    // is null or empty, nothing is written, success stays false
                                    // and the failure message is shown.
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        success = NPOIHelper.PageSaveToXls(filename, dataop, headers);
                                    }
                                    // This fixed script runs in both outcomes, before the result
                                    // message.
                                    this.ExecuteJavascript(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("IeCUfqLxdZmTirlssePKWg==", null));
                                    if (success)
                                    {
                                        this.ExecuteJavascript(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("ZApXDXHhmVpuR/mwiqIEhK6k7GrkEputzmPR0Qczd/s1QMmmakckyg+N/tSN7jQ7N4dWyp+vm7XUwV4VKqRw7ueo9LV1+hc/", null) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("s70tIR2jfPsIi2Vn2pPj9qCiwI+JCMGG50DZEFrXSpFIdu+7yH/mRioh1rAA72u3", null));
                                        SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("9NKUP+5O434uudCqT+kz3EaC0Zd+gl/w5Qdq9oCVT2kRhzHg1azMdw==", null), "");
                                    }
                                    else
                                    {
                                        this.ExecuteJavascript(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("ZApXDXHhmVpuR/mwiqIEhK6k7GrkEputzmPR0Qczd/t1DZtT2cAZ4Hu0WUitNF73", null) + LanguageHelper.getLanguageText(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("OjU0mYXcIOKi051cwG+sEQ==", null)) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("s70tIR2jfPsIi2Vn2pPj9qCiwI+JCMGG50DZEFrXSpFIdu+7yH/mRioh1rAA72u3", null));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.Log(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("sldBZ0BTwDAU3ioKesJpko7n", null) + ex.ToString());
                                }
                            });
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("sldBZ0BTwDAU3ioKesJpko7n", null) + ex.ToString());
            }
        }
        /// <summary>
        /// When the main frame finishes loading, builds one JSON object and passes it to a page
        /// function in a single script. The object holds the operator's id, name and group, the
        /// configured server, upload, face and avatar URLs, the avatar, role and account permission
        /// strings, a cached dictionary list, the operator groups and the operators. Loads of
        /// subframes are ignored.
        /// </summary>
        private void JS_OnDocumentLoad(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                if (e.Frame.IsMain)
                {
                    JObject jsonobj = new JObject();
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("T3aazMtiCsFPy8YysN01L1o1fQc8yIT/s93iD0VtK2U=", null), (long)Config.OperatorID);
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("YFXkAByxPnDM2VGWoc5tKQ==", null), Config.OperatorName);
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("264PsImElfRfkEH61pNLr04r5m0x+Ch+lKcEcuhNOAk=", null), (long)Config.GroupID);
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("nE5In4air6z/13Ugo/uM2w==", null), (string)Config.ServerURL);
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("2OGIKQYSCOkA32l4lVDhrA==", null), (string)Config.UploadURL);
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("z03llwqXeqy69MzPVWPFDA==", null), (string)Config.FaceURL);
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("oRObEt4cCV4w86e6dWt3Bg==", null), (string)Config.AvatarURL);
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("5OhQ5m2UaAH+MaGoJ3uwow==", null), Config.Avatar);
                    // The role is read from the operator cache under a key made from a fixed
                    // prefix and Config.RoleID. If no role is cached, an empty permission string
                    // is sent.
                    RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("pYyZ32Amiqo8WEzxr7716A==", null) + Config.RoleID, "");
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("N7g37xknOpL4ZefPrh9cJQ==", null), role == null ? "" : (string)PermissionHelper.GetOperatorPermissionString(role.permission));
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("yCkW3e0Udh8uoGW2Ihs++g==", null), PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                    // The dictionary list is read from the settings cache under a key made from a
                    // fixed prefix with 4 appended.
                    List<DictionaryItem> tag = SettingCacheManager.GetCacheList<DictionaryItem>(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("TzRA5V7C2K54PsqJsPLxzAz17b2H7+VDnGnIfY/pJmA=", null) + 4, "");
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("Wl7DjZL+5ETYhgUgc/vtzw==", null), tag == null ? null : JToken.FromObject(tag));
                    List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                    // A missing tag, group or operator list is sent as JSON null, so the page must
                    // handle null as well as an array.
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("pfI5TlimOJzpguBk6cWLHg==", null), groups == null ? null : JToken.FromObject(groups));
                    List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                    jsonobj.Add(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("wYVMpq3pO/Vl9/8syfvghw==", null), operators == null ? null : JToken.FromObject(operators));
                    // Formatting.None keeps the JSON on one line, so it can be spliced directly
                    // between the two script fragments.
                    this.ExecuteJavascript(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("9wj8k1CIHcSwwjsw+iXZunJ13MUqA+8HRczMKYnXQXf0AkPHC1KUnxWgXH1lU6uc", null) + JsonConvert.SerializeObject(jsonobj, Formatting.None) + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("s70tIR2jfPsIi2Vn2pPj9qCiwI+JCMGG50DZEFrXSpFIdu+7yH/mRioh1rAA72u3", null));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("sldBZ0BTwDAU3ioKesJpko7n", null) + ex.ToString());
            }
        }
        /// <summary>
        /// Opens the browser developer tools whenever the page calls this handler. The handler
        /// reads no arguments.
        /// </summary>
        private void JS_ShowDev(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools(null);
        }
        /// <summary>
        /// Turns a range code in data into beginTime and endTime. Both start at today's midnight
        /// and the current time. Code 0 reads custom dates. If either date is missing or unparsed
        /// (DateTime.MinValue), or the end is before the begin, the range becomes the whole of
        /// today. Code 2 is yesterday from 00:00:00 to 23:59:59, code 3 starts seven days before
        /// today's midnight, and code 4 starts thirty days before it. Codes 3 and 4 end now, and
        /// any other code keeps today up to now. The method returns false only when a valid custom
        /// range spans more than 90 days.
        /// </summary>
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            int range = CheckData.Check_Int(data[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("luagW8ZAt1sYZekbjkV/sQ==", null)]);
            DateTime now = DateTime.Now;
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = DateTime.Now;
            switch (range)
            {
                case 0:
                    beginTime = CheckData.Check_DateTime(data[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("e0e27JaZsx80qcbkvhsRiw==", null)]);
                    endTime = CheckData.Check_DateTime(data[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("xe9dFjf4Z5e52EL7/bsCyQ==", null)]);
                    if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                    {
                        beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else
                    {
                        TimeSpan ts = endTime - beginTime;
                        // TotalDays includes fractions. A span of exactly 90 days passes, and 90
                        // days plus one second returns false.
                        if (ts.TotalDays > 90)
                        {
                            return false;
                        }
                    }
                    break;
                case 2:
                    beginTime = beginTime.AddDays(-1);
                    // endTime is built from the beginTime already moved back one day. With that
                    // begin at yesterday's 00:00:00, adding one day and subtracting one second
                    // gives yesterday's 23:59:59.
                    endTime = beginTime.AddDays(1).AddSeconds(-1);
                    break;
                case 3:
                    beginTime = beginTime.AddDays(-7);
                    break;
                case 4:
                    beginTime = beginTime.AddDays(-30);
                    break;
            }
            return true;
        }
        /// <summary>
        /// Handles the page's request to sync history for a date range. If the range check fails,
        /// nothing is stored or started and the page gets no callback. Otherwise the callback
        /// script supplied by the page is stored, and StartDownLoad runs for the checked range.
        /// </summary>
        private void JS_StartDownLoad(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments != null && e.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    DateTime begin = DateTime.MinValue, end = DateTime.MinValue;
                    if (VerifyDateTime(data, ref begin, ref end))
                    {
                        // CallBackJS must be set before StartDownLoad, because every path that
                        // answers the page runs this stored script. That includes the immediate
                        // replies and the completion and failure handlers.
                        this.CallBackJS = data[P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("cA0+9X7BK0iC71K8oQO4BOu7KU/8Ek3f+HEV0gXC3tPkgoEyAeXKcg==", null)].ToString();
                        StartDownLoad(begin, end);
                    }
                }
            }
            catch(Exception ex)
            {
                LogHelper.Log(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("sldBZ0BTwDAU3ioKesJpko7n", null) + ex.ToString());
            }
        }
        // True only once the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;
        /// <summary>
        /// Starts a history sync for the range, or answers the page at once when no sync is needed.
        /// When SynchHistoryData.Start accepts the request, the three AppGlobal handlers are
        /// attached and the page is answered when the sync completes or fails. When Start refuses,
        /// the callback runs at once.
        /// </summary>
        public void StartDownLoad(DateTime begin, DateTime end)
        {
            // If the range is unchanged and its sync has completed, the sync is skipped and the
            // page is answered at once. Each range is therefore fetched only once per window.
            if (historyRangeSynced && begin == HistoryStartTime && end == HistoryEndTime)
            {
                this.Chromium.ExecuteJavascript(this.CallBackJS);
                return;
            }
            // The flag is cleared before the new range is stored, so the new range counts as
            // unsynced until its completion handler runs.
            historyRangeSynced = false;
            this.HistoryStartTime = begin;
            this.HistoryEndTime = end;
            // The handlers are removed before Start is called, so repeated requests do not stack
            // subscriptions and an earlier sync cannot report into the new one.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(AppGlobal_HistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(AppGlobal_HistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(AppGlobal_HistorySyncProgress);
            // The fixed key passed here is the same key that frmReport_FormClosing passes to
            // CancelDownload.
            if (SynchHistoryData.Start(begin, end, P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("gqUqkR3JhNoPCK1KDDkAXA==", null)))
            {
                AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(AppGlobal_HistorySyncCompleted);
                AppGlobal.HistorySyncFail += new HistorySyncFailHandler(AppGlobal_HistorySyncFail);
                AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(AppGlobal_HistorySyncProgress);
            }
            else
            {
                // The flag stays false on this path, so the next request for the same range calls
                // Start again.
                this.Chromium.ExecuteJavascript(this.CallBackJS);
            }
        }
        /// <summary>
        /// msg is placed unchanged between two fixed script fragments and shown in the page as
        /// progress.
        /// </summary>
        void AppGlobal_HistorySyncProgress(int show, string msg)
        {
            this.Chromium.ExecuteJavascript(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("PKvny7Fl1sFD/iWuB1IolJ8PI7Zv9SULQ4aL95WGSVQ=", null) + msg + P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("s70tIR2jfPsIi2Vn2pPj9qCiwI+JCMGG50DZEFrXSpFIdu+7yH/mRioh1rAA72u3", null));
        }
        /// <summary>
        /// A failed sync answers the page with the same callback as a successful one.
        /// historyRangeSynced stays false, so a repeat request for the range syncs again.
        /// </summary>
        void AppGlobal_HistorySyncFail(object source)
        {
            this.Chromium.ExecuteJavascript(this.CallBackJS);
        }
        /// <summary>
        /// The flag is set before the callback, so a request for the same range made from that
        /// callback is answered at once without a new sync.
        /// </summary>
        void AppGlobal_HistorySyncCompleted()
        {
            historyRangeSynced = true;
            this.Chromium.ExecuteJavascript(this.CallBackJS);
        }
        /// <summary>
        /// When AppGlobal.DevToolsEnabled() returns true, this passes the form to
        /// P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.BJ9OhU21Ys. Otherwise it does nothing.
        /// </summary>
        private void rb_ReportChartRefresh(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.BJ9OhU21Ys(this);
            }
        }
        
        /// <summary>
        /// The base class processes every message first. Developer tools open only when both the
        /// message number and its WParam equal the two constants read from
        /// P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.QLSOqtRHYJ && ((int)m.WParam) == P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.U4gO7kArSF)
            {
              this.Chromium.ShowDevTools(null);
            }
        }

        /// <summary>
        /// Detaches the sync handlers so a sync that ends after closing runs no script in this
        /// form, then cancels the download started under the same key that StartDownLoad uses.
        /// </summary>
        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(AppGlobal_HistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(AppGlobal_HistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(AppGlobal_HistorySyncProgress);
            SynchHistoryData.Instance.CancelDownload(P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("gqUqkR3JhNoPCK1KDDkAXA==", null));
        }
 
        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit dispose. base.Dispose runs in both cases
            // so the WinFormium base can release its own resources.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
