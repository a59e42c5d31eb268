/*
 * Serves a report page hosted in an embedded Chromium browser: once the main frame loads it pushes
 * settings, permissions, dictionary entries, groups and operators into the page through setData.
 * It also answers calls made by the page's script. The date-range call stores the page's callback
 * script in CallBackJS, validates the range with VerifyDateTime and passes it to StartDownLoad.
 * StartDownLoad either re-runs that callback at once or starts a history sync and attaches
 * handlers that report progress and run the callback when the sync ends. The two export calls show
 * a save dialog on the calling thread, then build and write the Excel file in a delegate run
 * through BeginInvoke. The paged export reads HistoryStartTime and HistoryEndTime, so it covers
 * whatever range StartDownLoad last stored.
 */
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data.History;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmReport : WinFormium
    {
        /// <summary>
        /// Load-end fires for every frame, including subframes, so only the main frame triggers
        /// setData; any exception is logged and the page gets no data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmReport_LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                if (e.Frame.IsMain)
                {
                    JObject data = new JObject();

                    data.Add("version", Properties.Resources.AppTitle);
                    data.Add("operatorid", Config.OperatorID);
                    data.Add("operatorname", Config.OperatorName);
                    data.Add("groupid", Config.GroupID);
                    data.Add("serverurl", Config.ServerURL);
                    data.Add("uploadurl", Config.UploadURL);
                    data.Add("phototurl", Config.FaceURL);
                    data.Add("avatarurl", Config.AvatarURL);
                    data.Add("avatar", Config.Avatar);
                    // The cache key is built by concatenation, so a RoleID of 3 gives "roleid=3";
                    // a missing role sends an empty role string instead of a permission string.
                    RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("roleid=" + Config.RoleID, "");
                    data.Add("role", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                    data.Add("accountpermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));

                    // The integer is concatenated into the key text, so the filter passed is
                    // "type=4".
                    List<DictionaryItem> dictionaries = SettingCacheManager.GetCacheList<DictionaryItem>("type=" + 4, "");
                    data.Add("dictionary", JToken.FromObject(dictionaries));

                    List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                    // A null group or operator list is sent as JSON null rather than an empty
                    // array, so the page script must accept both.
                    data.Add("groups", groups == null ? null : JToken.FromObject(groups));

                    List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                    data.Add("operator", operators == null ? null : JToken.FromObject(operators));
                    // Formatting.None gives one-line JSON, and a JSON object is also a valid
                    // script literal, so it can be passed straight as the setData argument.
                    ExecuteJavascript("setData(" + JsonConvert.SerializeObject(data,Formatting.None) + ")");
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Form Report LoadEnd:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmReport_DragHandler_OnDragEnter(object sender, CfxOnDragEnterEventArgs e)
        {
            // In CEF, returning true from the drag-enter handler cancels the drag, so nothing
            // dragged onto the page is taken by the browser.
            e.SetReturnValue(true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmReport_ChromeUIShowDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmReport_ChromeUIReportRestTimes(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The page passes one argument: a JSON string with cycle, beginTime, endTime and
                // funName; a call without it is ignored.
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null)
                {
                    return;
                }
                DateTime begin = System.DateTime.MinValue; DateTime end = System.DateTime.MinValue;
                // VerifyDateTime returns false only for a custom range longer than 90 days, and it
                // has already told the page to stop loading, so returning here needs no further
                // message.
                bool flg = VerifyDateTime(data, ref begin, ref end);
                if (!flg)
                {
                    return;
                }
                // The stored text is later run verbatim as script by StartDownLoad and the sync
                // handlers. A missing funName throws here, and the catch below logs it.
                CallBackJS = data["funName"].ToString();
                StartDownLoad(begin, end);
            }
            catch (Exception ex)
            {
                LogHelper.Log("Form Report ChromeUIReportRestTimes:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmReport_ChromeUIReportExportExcel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                // The page must send both the table JSON and a default file name; without either
                // the call does nothing.
                if (data == null || data["json"] == null || data["filename"] == null)
                {
                    return;
                }
                string json = data["json"].ToString();
                string defaultName = data["filename"].ToString();

                // The dialog is modal on the calling thread and runs before any background work,
                // so cancelling it returns before anything is written.
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = ChromeUI.Resources.ChatData.GetExcelFilter();
                // The extension is always appended, so "report" becomes "report.xls".
                dialog.FileName = defaultName + ".xls";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string filename = dialog.FileName;

                // Deserializing and writing run on a thread-pool thread through the delegate's
                // BeginInvoke, which keeps the form responsive; json and filename are captured by
                // the closure.
                new Action(() =>
                {
                    try
                    {
                        // Newtonsoft builds the DataTable from a JSON array of objects, taking the
                        // column names from the property names.
                        DataTable table = JsonConvert.DeserializeObject<DataTable>(json);
                        bool success = NPOIHelper.DataTableToExcel(table, filename, true);
                        // The form may have been closed while the file was being written, so
                        // results are marshalled back only while its handle still exists.
                        if (IsHandleCreated && !IsDisposed)
                        {
                            BeginInvoke(new Action(() =>
                            {
                                if (success)
                                {
                                    // The prompt resource supplies the opening of a script call,
                                    // and "','5')" closes it after the message text.
                                    ExecuteJavascript(
                               ChromeUI.Resources.ChatData.GetGlobalPromptStr() + ChromeUI.Resources.ChatData.GetExportSuccess() + "','5')");
                                    // The export is written to the action log only when the file
                                    // was saved.
                                    SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, ChromeUI.Resources.ChatData.GetReportActionDetail(), "");
                                }
                                else
                                {
                                    ExecuteJavascript(
                              ChromeUI.Resources.ChatData.GetGlobalPromptStr() + ChromeUI.Resources.ChatData.GetExportFail() + "','5')");
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("Form Report ExportHistoryAllDirect:" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("Form Report ExportHistoryAllDirect:" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmReport_ChromeUIReportExportHistoryAllDirect(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null || data["filename"] == null)
                {
                    return;
                }
                string defaultName = data["filename"].ToString();
                // Operator ids and group ids arrive as comma-separated strings, and either one may
                // be empty.
                string firstchatoid = CheckData.Check_String(data["firstchatoid"]);
                string firstchatgid = CheckData.Check_String(data["firstchatgid"]);
                string status = CheckData.Check_String(data["state"]);
                int number = 1;
                int pagesize = CheckData.Check_Int(data["pagesize"]);
                int total = CheckData.Check_Int(data["total"]);
                // This first estimate only sizes the first progress message. For example, total 45
                // with pagesize 20 gives Math.Ceiling(2.25) = 3 pages. It is recomputed from the
                // server count inside the loop.
                int totalpage = (int)Math.Ceiling(total * 1.0 / pagesize);

                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = ChromeUI.Resources.ChatData.GetExcelFilter();
                dialog.FileName = defaultName + ".xls";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // Progress shows page 1 of totalpage before the first fetch starts.
                ExecuteJavascript(
                    "showProgress('" + string.Format(ChromeUI.Resources.ChatData.GetExportStr(), 1, totalpage) + "','5')");
                string filename = dialog.FileName;

                // Rows from every fetched page are imported into this table, so it holds the
                // combined export; the rows each page returns are imported into it.
                DataTable dataop = new DataTable();
                dataop.Columns.Add(new DataColumn("operatorname", typeof(string)));
                dataop.Columns.Add(new DataColumn("num", typeof(string)));
                dataop.Columns.Add(new DataColumn("state", typeof(string)));
                dataop.Columns.Add(new DataColumn("姓名", typeof(string)));
                dataop.Columns.Add(new DataColumn("score", typeof(string)));
                dataop.Columns.Add(new DataColumn("status", typeof(string)));
                dataop.Columns.Add(new DataColumn("相似度", typeof(string)));
                dataop.Columns.Add(new DataColumn("chatdate", typeof(string)));

                new Action(() =>
                {
                    try
                    {
                        // Resource strings are looked up on this background thread, so its UI
                        // culture is set to the configured language first.
                        Thread.CurrentThread.CurrentUICulture =
                          new System.Globalization.CultureInfo(Config.GetLngFromKey(WCClient.Properties.Settings.Default.Language));
                        int totalcount = 0;
                        bool isCont = true;
                        DataTable result = null;
                        HOperatorLogData todData = new HOperatorLogData();
                        // Each pass fetches one page, adds its rows to dataop, and loops while the
                        // next page number is within totalpage.
                        do
                        {
                            isCont = false;
                            string oarstrs = string.Empty;
                            List<string> sqlOars = new List<string>();
                            // Each operator id is matched against the cached operator list, and
                            // only names that are found are added; unknown ids are skipped.
                            if (!string.IsNullOrEmpty(firstchatoid))
                            {
                                string[] oids = firstchatoid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();

                                foreach (string s in oids)
                                {
                                    var op = operators.FirstOrDefault(p => p.operatorid == CheckData.Check_Long(s));
                                    if (op != null)
                                    {
                                        sqlOars.Add(QuoteSqlText(op.operatorname));
                                    }
                                }
                            }
                            if (!string.IsNullOrEmpty(firstchatgid))
                            {
                                string[] gids = firstchatgid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();

                                foreach (string s in gids)
                                {
                                    // Every operator in a selected group is added, so a name
                                    // chosen both directly and through its group appears twice,
                                    // which an IN list still matches once.
                                    var opGroup = operators.FindAll(op => op.groupid == CheckData.Check_Long(s));
                                    foreach (SimpleOperatorItem op in opGroup)
                                    {
                                        sqlOars.Add(QuoteSqlText(op.operatorname));
                                    }
                                }
                            }
                            if (sqlOars.Count > 0)
                            {
                                // This gives an operator filter such as operatorname in ('Ann','Bob'). A status then
                                // appends " and Status='1'", or the filter is the status alone
                                // when no operators are given.
                                oarstrs = "operatorname in (" + string.Join(",", sqlOars) + ")";
                            }

                            // The status is quoted in the same way as the names, with any single
                            // quote doubled.
                            if (!string.IsNullOrEmpty(status))
                            {
                                oarstrs = string.IsNullOrEmpty(oarstrs) ? "Status=" + QuoteSqlText(status) : oarstrs + " and Status=" + QuoteSqlText(status);
                            }
                            // The query covers HistoryStartTime..HistoryEndTime, the range last
                            // stored by StartDownLoad, and totalcount returns the number of rows
                            // that match the filter.
                            result = todData.GetStateStatisticsDataTable(HistoryStartTime, HistoryEndTime, number, pagesize, ref totalcount, oarstrs);
                            // The page count follows the server's count, so for example 45 rows at
                            // 20 per page gives 3 pages, whatever total the page sent.
                            totalpage = (int)Math.Ceiling(totalcount * 1.0 / pagesize);
                            if (result != null && result.Rows.Count > 0)
                            {
                                // Each page's table is a new result, so the two derived columns
                                // are added to it before its rows are filled and imported.
                                result.Columns.Add("status", typeof(string));
                                result.Columns.Add("相似度", typeof(string));
                                string[] stugguests = { ChromeUI.Resources.ChatData.GetGuestString(), ChromeUI.Resources.ChatData.GetStuString(), ChromeUI.Resources.ChatData.GetGroupString(), ChromeUI.Resources.ChatData.GetOperatorString(), ChromeUI.Resources.ChatData.GetBlacklistString() };

                                foreach (DataRow dr in result.Rows)
                                {
                                    // The state value indexes the five labels, so only states 0 to
                                    // 4 map; any other value throws, and the outer catch logs it
                                    // and ends the export.
                                    dr["status"] = stugguests[CheckData.Check_Long(dr["state"])];
                                    // A score above zero gets one label and zero or below gets the
                                    // other.
                                    dr["相似度"] = CheckData.Check_Int(dr["score"]) > 0 ? ChromeUI.Resources.ChatData.GetChatHistory() : ChromeUI.Resources.ChatData.NotUploadString();
                                    // The name gets the operator id in brackets, so "Ann" with id
                                    // 12 becomes "Ann(12)".
                                    dr["姓名"] = CheckData.Check_String(dr["姓名"]) + "(" + CheckData.Check_String(dr["operatorid"]) + ")";
                                    dataop.ImportRow(dr);
                                }
                            }
                            // With totalpage 3, pages 1, 2 and 3 are fetched; after the third,
                            // number is 4, and the loop ends.
                            number++;
                            if (number <= totalpage)
                            {
                                isCont = true;

                                ExecuteJavascript(
                                    "showProgress('" + string.Format(ChromeUI.Resources.ChatData.GetExportStr(), number, totalpage) + "','5')");
                            }
                        }
                        while (isCont);

                        // This map is passed with the rows to PageSaveToXls, pairing column names
                        // with header labels.
                        var columnsV = new Dictionary<string, string>
                        {
                            { "operatorname", ChromeUI.Resources.ChatData.GetOperatorColumn()},
                            { "num", ChromeUI.Resources.ChatData.GetMCount()},
                            { "status", ChromeUI.Resources.ChatData.GetMClass()},
                            { "duration", "duration"},
                            { "相似度", ChromeUI.Resources.ChatData.GetSColumn() },
                            { "chatdate", ChromeUI.Resources.ChatData.GetMTime()}
                        };
                        bool success = false;
                        // The file is written only when the last fetched page had rows; otherwise
                        // the outcome is reported as a failure.
                        if (result != null && result.Rows.Count > 0)
                        {
                            success = NPOIHelper.PageSaveToXls(filename, dataop, columnsV);
                        }
                        // The finish script runs before the success or failure prompt, whatever
                        // the outcome.
                        ExecuteJavascript(ChromeUI.Resources.ChatData.GetExportFinishStr());
                        if (success)
                        {
                            ExecuteJavascript(
                       ChromeUI.Resources.ChatData.GetGlobalPromptStr() + ChromeUI.Resources.ChatData.GetExportSuccess() + "','5')");
                            SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, ChromeUI.Resources.ChatData.GetReportActionDetail(), "");
                        }
                        else
                        {
                            ExecuteJavascript(
                      ChromeUI.Resources.ChatData.GetGlobalPromptStr() + ChromeUI.Resources.ChatData.GetExportFail() + "','5')");
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("Form Report ExportHistoryAllDirect:" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("Form Report ExportHistoryAllDirect:" + ex.ToString());
            }
        }

        private static string QuoteSqlText(string value)
        {
            // Quotes are doubled inside the literal, so O'Neil becomes 'O''Neil', and null becomes
            // ''.
            return "'" + (value ?? string.Empty).Replace("'", "''") + "'";
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HistorySyncProgress_Handler(int progress, string message)
        {
            // The progress number is not used; only the message is placed into the page's
            // showProgress call.
            Chromium.ExecuteJavascript("showProgress('" + message + "','5')");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HistorySyncFail_Handler(object sender)
        {
            // On failure the page callback still runs so the page can leave its loading state, but
            // historyRangeSynced stays false, so the next request syncs again.
            Chromium.ExecuteJavascript(CallBackJS);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void HistorySyncCompleted_Handler()
        {
            // The flag is set before the callback runs, so a repeat request for the same range
            // made from the callback skips the sync.
            historyRangeSynced = true;
            Chromium.ExecuteJavascript(CallBackJS);
        }

        #region 交互方法-外调-主要是私有方法
        /// <summary>
        /// 校验时间
        /// </summary>
        /// <param name="data"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            // Cycle 0 takes the page's own range. Cycles 2, 3 and 4 shift back from today's
            // midnight. Any other value, 1 included, keeps the default of midnight today up to
            // now.
            int type = CheckData.Check_Int(data["cycle"]);
            DateTime now = DateTime.Now;
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = DateTime.Now;
            if (type == 0)
            {
                beginTime = CheckData.Check_DateTime(data["beginTime"]);
                endTime = CheckData.Check_DateTime(data["endTime"]);
                // A missing or reversed custom range is replaced by the whole of today, 00:00:00
                // to 23:59:59, with no error shown.
                if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                {
                    beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                    endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                }
                else if ((endTime - beginTime).TotalDays > 90)
                {
                    // A custom span over 90 days is rejected: the page is told to stop loading and
                    // false is returned, so no sync starts.
                    Chromium.ExecuteJavascript("StatisticsOperator.stopLoading('" + ChromeUI.Resources.ChatData.GetTimeParamerterWrongString() + "','5')");
                    return false;
                }
            }
            else if (type == 2)
            {
                // Type 2 gives the whole previous day: begin moves to yesterday's midnight, and
                // end is that midnight plus one day minus one second, yesterday at 23:59:59.
                beginTime = beginTime.AddDays(-1);
                endTime = beginTime.AddDays(1.0).AddSeconds(-1.0);
            }
            else if (type == 3)
            {
                // Type 3 starts seven days before today's midnight, while end stays at the current
                // time.
                beginTime = beginTime.AddDays(-7.0);
            }
            else if (type == 4)
            {
                // Type 4 works like type 3 but goes back 30 days.
                beginTime = beginTime.AddDays(-30.0);
            }
            return true;
        }

        // True only once the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;

        /// <summary>
        /// 获取图表数据
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void StartDownLoad(DateTime begin, DateTime end)
        {
            // Asking again for the range already held, once its sync has completed, skips the sync
            // and refreshes the page straight away.
            if (historyRangeSynced && begin == HistoryStartTime && end == HistoryEndTime)
            {
                Chromium.ExecuteJavascript(CallBackJS);
                return;
            }

            // The flag is cleared and the new range stored before the sync starts, so a sync that
            // fails or is still running is never taken as complete.
            historyRangeSynced = false;
            HistoryStartTime = begin;
            HistoryEndTime = end;
            // Detaching before attaching keeps at most one subscription from this form when the
            // range is requested several times.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(HistorySyncCompleted_Handler);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(HistorySyncFail_Handler);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(HistorySyncProgress_Handler);

            // Start reports whether a sync actually began; handlers are attached only in that
            // case.
            bool isDownload = SynchHistoryData.Start(begin, end, "frmReport");
            if (isDownload)
            {
                // The handlers are attached after Start returns and stay attached after the sync
                // ends, until the next call detaches them.
                AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(HistorySyncCompleted_Handler);
                AppGlobal.HistorySyncFail += new HistorySyncFailHandler(HistorySyncFail_Handler);
                AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(HistorySyncProgress_Handler);
            }
            else
            {
                // No sync began, so the page callback runs straight away; historyRangeSynced stays
                // false, so the same range is requested again next time.
                Chromium.ExecuteJavascript(CallBackJS);
            }
        }
        #endregion
    }
}
