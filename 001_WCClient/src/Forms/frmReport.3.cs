/*
 * Handles the JavaScript callbacks of a report page hosted in an embedded Chromium browser:
 * exporting table data to .xls files, running a paged state-statistics export, and starting a
 * history sync for a chosen date range before the page's callback runs. Exports ask for a path on
 * the calling thread, then do their work in a delegate started with BeginInvoke and report back by
 * running page script. The statistics callback checks the range with VerifyDateTime, stores the
 * page callback in CallBackJS and calls StartDownLoad, which either runs the callback at once or
 * subscribes to the AppGlobal sync events. HistoryStartTime, HistoryEndTime and historyRangeSynced
 * link the sync handlers to the later paged query, and FormClosing removes the subscriptions and
 * cancels any download.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Net.HtmlUI;
using WCClient.Code.Common;
using System.Threading;
using System.Globalization;
using WCClient.Code.Models;
using WCClient.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Web;
using WCClient.Code.Data.History;
using System.Data;


namespace WCClient.Forms
{
    public partial class frmReport : WinFormium
    {
        #region cef 回调
        //导出
        private void CfrOutputExcell_CallBack(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments == null || args.Arguments.Length == 0)
                {
                    return;
                }
                // The first argument is a JSON string with 'body' (the rows, deserialized as a
                // DataTable) and 'filename' (the suggested name without extension); if either is
                // missing, the call does nothing.
                JObject data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (data == null || data["body"] == null || data["filename"] == null)
                {
                    return;
                }
                string json = data["body"].ToString();
                string name = data["filename"].ToString();
                SaveFileDialog fd = new SaveFileDialog();
                fd.Filter = "EXECLfile | *.xls";
                fd.FileName = name + ".xls";
                // The dialog runs before any work starts, so cancelling leaves nothing to undo and
                // sends no message to the page.
                if (fd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                string filename = fd.FileName;
                // Deserializing and writing the workbook run in a delegate started with
                // BeginInvoke, so the browser callback returns at once; exceptions there are only
                // logged.
                new Action(() =>
                {
                    try
                    {
                        bool success = false;
                        DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);
                        success = WCClient.Code.Common.NPOIHelper.DataTableToExcel(dt, filename, true);
                        // The result goes back to the form's thread through BeginInvoke; the
                        // handle and disposed checks skip it if the form has closed in the
                        // meantime, and then the page gets no message.
                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new Action(() =>
                            {
                                if (success)
                                {
                                    ExecuteJavascript(@"page.alertOK('" + (Properties.Settings.Default.Language == "CHN" ? "导出成功！" : "導出成功！") + "');");
                                    // Only a successful export is written to the action log, under
                                    // the statistics-report module with the export sub-action.
                                    WCClient.Code.SynchCommonData.ReportActionLog(WCClient.Code.EnumActionModule.tjbb, WCClient.Code.EnumActionKind.none, WCClient.Code.EnumActionSub.export, "导出统计报告", "");
                                }
                                else
                                {
                                    ExecuteJavascript(@"page.alertFail('" + (Properties.Settings.Default.Language == "CHN" ? "导出失败！" : "導出失敗！") + "');");
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        WCClient.Code.Common.LogHelper.Log("cef2count" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception e)
            {
                WCClient.Code.Common.LogHelper.Log("cef2count" + e.ToString());
            }
        }
        //统计报告并生成文件
        private void CfrReport_CallBack(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments == null || args.Arguments.Length == 0)
                {
                    return;
                }
                // Expects filename plus optional firstchatoid (comma-separated operator ids),
                // firstchatgid (comma-separated group ids), status, pagesize and total.
                JObject json = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (json == null || json["filename"] == null)
                {
                    return;
                }
                string name = json["filename"].ToString();
                string firstchatoid = CheckData.Check_String(json["firstchatoid"]);
                string firstchatgid = CheckData.Check_String(json["firstchatgid"]);
                string status = CheckData.Check_String(json["status"]);
                // number is the 1-based page being fetched; it advances once per loop pass.
                int number = 1;
                int pagesize = CheckData.Check_Int(json["pagesize"]);
                int count = CheckData.Check_Int(json["total"]);
                // This first page count comes from the page's own total and is used only for the
                // first progress message; e.g. total 45 with pagesize 20 gives Ceiling(2.25) = 3
                // pages.
                int totalpage = (int)Math.Ceiling((double)count / (double)pagesize);

                SaveFileDialog fd = new SaveFileDialog();
                fd.Filter = "EXECLfile | *.xls";
                fd.FileName = name + ".xls";
                if (fd.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // The loading overlay shows page 1 of N before the worker starts; the worker later
                // updates and hides it.
                ExecuteJavascript("loadingWindow.showLoading('" + string.Format(Properties.Settings.Default.Language == "CHN" ? "正在导出第{0}/{1}页..." : "正在導出第{0}/{1}頁...", 1, totalpage) + "');");
                string filename = fd.FileName;

                // dataop gathers the rows of every page under one fixed column set; ImportRow
                // fills only the columns that dataop has, so extra fetched columns such as alias
                // are not carried over.
                DataTable dataop = new DataTable();
                dataop.Columns.Add(new DataColumn("operator", typeof(string)));
                dataop.Columns.Add(new DataColumn("chatgroup", typeof(string)));
                dataop.Columns.Add(new DataColumn("status", typeof(string)));
                dataop.Columns.Add(new DataColumn("webchatname", typeof(string)));
                dataop.Columns.Add(new DataColumn("exstate", typeof(string)));
                dataop.Columns.Add(new DataColumn("statusname", typeof(string)));
                dataop.Columns.Add(new DataColumn("exstatename", typeof(string)));
                dataop.Columns.Add(new DataColumn("remark", typeof(string)));

                new Action(() =>
                {
                    try
                    {
                        // Culture-dependent work on this worker thread follows the Language
                        // setting.
                        System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(WCClient.Code.Config.GetLngFromKey(Properties.Settings.Default.Language));
                        int total = 0;
                        bool nextpage = true;
                        DataTable dtstate = null;
                        HOperatorLogData hybase = new HOperatorLogData();
                        do
                        {
                            // Each pass clears nextpage first, and only a further page sets it
                            // again, so the loop ends after the last page or after an empty
                            // result.
                            nextpage = false;
                            // The filter is rebuilt on every pass from the same inputs, so every
                            // page is queried with the same where-clause.
                            string sqlwhere = string.Empty;
                            List<string> operatorwhere = new List<string>();
                            // Each operator id is looked up in the cached operator list and
                            // becomes a name equality test; ids with no cached operator add
                            // nothing. Single quotes in names are doubled for the SQL literal.
                            if (!string.IsNullOrEmpty(firstchatoid))
                            {
                                string[] splitachatoids = firstchatoid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                List<SimpleOperatorItem> temp = WCClient.Code.OperatorCacheManager.GetOperators();
                                foreach (string s in splitachatoids)
                                {
                                    SimpleOperatorItem op = temp.FirstOrDefault(t => t.operatorid == WCClient.Code.Common.CheckData.Check_Long(s));
                                    if (op != null)
                                    {
                                        operatorwhere.Add("operatorname = '" + (op.operatorname ?? "").Replace("'", "''") + "'");
                                    }
                                }
                            }
                            // Each group id expands to all cached operators in that group, so an
                            // operator chosen directly and also through its group appears twice;
                            // repeating a term inside the OR does not change the rows matched.
                            if (!string.IsNullOrEmpty(firstchatgid))
                            {
                                string[] splitgchatgids = firstchatgid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                List<SimpleOperatorItem> temp = WCClient.Code.OperatorCacheManager.GetOperators();
                                foreach (string s in splitgchatgids)
                                {
                                    List<SimpleOperatorItem> group = temp.FindAll(t => t.groupid == WCClient.Code.Common.CheckData.Check_Long(s));
                                    foreach (var item in group)
                                    {
                                        operatorwhere.Add("operatorname = '" + (item.operatorname ?? "").Replace("'", "''") + "'");
                                    }
                                }
                            }
                            if (operatorwhere.Count > 0)
                            {
                                // The name tests are OR-ed inside parentheses so the status test
                                // added next is AND-ed with the whole set, e.g. (operatorname =
                                // 'a' or operatorname = 'b') and status = '1'.
                                sqlwhere = "(" + string.Join(" or ", operatorwhere) + ")";
                            }
                            if (!string.IsNullOrEmpty(status))
                            {
                                sqlwhere = string.IsNullOrEmpty(sqlwhere) ? "status = '" + status.Replace("'", "''") + "'" : sqlwhere + " and status = '" + status.Replace("'", "''") + "'";
                            }
                            // Fetches one page for the synced history range; total is filled by
                            // reference with the full match count, and the page count is
                            // recomputed from it, so progress and the loop follow the store rather
                            // than the page's figure.
                            dtstate = hybase.GetStateStatisticsDataTable(HistoryStartTime, HistoryEndTime, number, pagesize, ref total, sqlwhere);
                            totalpage = (int)Math.Ceiling((double)total / (double)pagesize);
                            if (dtstate != null && dtstate.Rows.Count > 0)
                            {
                                dtstate.Columns.Add("statusname", typeof(string));
                                dtstate.Columns.Add("exstatename", typeof(string));
                                // Status codes are used directly as indexes into these five
                                // labels: code 0 takes the first label and code 4 the last.
                                string[] msgstate = new string[] { "正常", "异常", "繁忙", "掉线", "离线" };
                                foreach (DataRow row in dtstate.Rows)
                                {
                                    row["statusname"] = msgstate[CheckData.Check_Long(row["status"])];
                                    // exstate values above zero get one label, and zero or
                                    // negative values get the other.
                                    row["exstatename"] = CheckData.Check_Int(row["exstate"]) > 0 ? "是" : "否";
                                    // The display name is rewritten in place as name(alias) before
                                    // the row is copied into dataop.
                                    row["webchatname"] = CheckData.Check_String(row["webchatname"]) + "(" + CheckData.Check_String(row["alias"]) + ")";
                                    dataop.ImportRow(row);
                                }
                            }

                            number++;
                            // Example: with 3 pages, number becomes 4 after page 3, nextpage stays
                            // false and the loop exits; an empty store gives total 0 and totalpage
                            // 0, so there is a single pass.
                            if (number <= totalpage)
                            {
                                nextpage = true;
                                ExecuteJavascript("loadingWindow.updateLoading('" + string.Format(Properties.Settings.Default.Language == "CHN" ? "正在导出第{0}/{1}页..." : "正在導出第{0}/{1}頁...", number, totalpage) + "');");
                            }
                        } while (nextpage);

                        // Header captions for the exported columns, keyed by dataop column name
                        // and chosen by the Language setting; only webchatname has a fixed
                        // caption.
                        Dictionary<string, string> pairs = new Dictionary<string, string>();
                        pairs.Add("operator", Properties.Settings.Default.Language == "CHN" ? "操作员" : "操作員");
                        pairs.Add("chatgroup", Properties.Settings.Default.Language == "CHN" ? "分组" : "分組");
                        pairs.Add("statusname", Properties.Settings.Default.Language == "CHN" ? "状态" : "狀態");
                        pairs.Add("webchatname", "QQ");
                        pairs.Add("exstatename", Properties.Settings.Default.Language == "CHN" ? "异常" : "異常");
                        pairs.Add("remark", Properties.Settings.Default.Language == "CHN" ? "备注" : "備註");

                        bool bok = false;
                        // The file is written only when the last fetched page had rows; if it had
                        // none, the export reports failure.
                        if (dtstate != null && dtstate.Rows.Count > 0)
                        {
                            bok = WCClient.Code.Common.NPOIHelper.PageSaveToXls(filename, dataop, pairs);
                        }
                        ExecuteJavascript("loadingWindow.hideLoading();");
                        if (bok)
                        {
                            ExecuteJavascript(@"page.alertOK('" + (Properties.Settings.Default.Language == "CHN" ? "导出成功！" : "導出成功！") + "');");
                            WCClient.Code.SynchCommonData.ReportActionLog(WCClient.Code.EnumActionModule.tjbb, WCClient.Code.EnumActionKind.none, WCClient.Code.EnumActionSub.export, "导出统计报告", "");
                        }
                        else
                        {
                            ExecuteJavascript(@"page.alertFail('" + (Properties.Settings.Default.Language == "CHN" ? "导出失败！" : "導出失敗！") + "');");
                        }
                    }
                    catch (Exception ex)
                    {
                        WCClient.Code.Common.LogHelper.Log("cef2count" + ex.ToString());
                    }
                }).BeginInvoke(null, null);

            }
            catch (Exception e)
            {
                WCClient.Code.Common.LogHelper.Log("cef2count" + e.ToString());
            }
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Loads in subframes are ignored, so page.init runs once for each load of the main
                // document, reloads included.
                if (!e.Frame.IsMain)
                {
                    return;
                }
                // Collects the session's configuration, the role's permission string, dictionary
                // 4, operator groups and operators into one object for page.init; a missing role
                // gives an empty permission string, and missing group or operator lists are sent
                // as null.
                JObject json = new JObject();
                json.Add("appTitle", Properties.Resources.AppTitle);
                json.Add("operatorId", WCClient.Code.Config.OperatorID);
                json.Add("operatorName", WCClient.Code.Config.OperatorName);
                json.Add("groupId", WCClient.Code.Config.GroupID);
                json.Add("serverUrl", WCClient.Code.Config.ServerURL);
                json.Add("uploadUrl", WCClient.Code.Config.UploadURL);
                json.Add("faceUrl", WCClient.Code.Config.FaceURL);
                json.Add("avatarUrl", WCClient.Code.Config.AvatarURL);
                json.Add("avatar", WCClient.Code.Config.Avatar);
                RoleItem role = WCClient.Code.OperatorCacheManager.GetCacheModel<RoleItem>("role_" + WCClient.Code.Config.RoleID, "");
                json.Add("permission", role == null ? "" : WCClient.Code.PermissionHelper.GetOperatorPermissionString(role.permission));
                json.Add("accountPermission", WCClient.Code.PermissionHelper.GetAccountPermissionString(WCClient.Code.Config.AccountPermission));
                List<DictionaryItem> dictionary = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>("dict_" + 4, "");
                json.Add("dictionary", JToken.FromObject(dictionary));
                List<OperatorGroupItem> groups = WCClient.Code.OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                json.Add("groups", groups == null ? null : JToken.FromObject(groups));
                List<SimpleOperatorItem> operators = WCClient.Code.OperatorCacheManager.GetOperators();
                json.Add("operators", operators == null ? null : JToken.FromObject(operators));
                ExecuteJavascript("page.init(" + JsonConvert.SerializeObject(json, Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("cef0count" + ex.ToString());
            }
        }

        private void CfrShowDevTools_CallBack(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            ShowDevTools();
        }

        /// <summary>
        /// Each progress report replaces the loading text; the progress number is not passed to the
        /// page.
        /// </summary>
        private void OnHistorySyncProgress(int progress, string message)
        {
            Chromium.ExecuteJavascript("loadingWindow.showLoading('" + message + "');");
        }

        /// <summary>
        /// A failed sync still runs the stored page callback but leaves historyRangeSynced false,
        /// so the next request for the same range downloads again.
        /// </summary>
        private void OnHistorySyncFail(object sender)
        {
            Chromium.ExecuteJavascript(CallBackJS);
        }

        /// <summary>
        /// Marks the current range as synced before running the callback, which lets StartDownLoad
        /// skip a repeat download for the same range.
        /// </summary>
        private void OnHistorySyncCompleted()
        {
            historyRangeSynced = true;
            Chromium.ExecuteJavascript(CallBackJS);
        }
        /// <summary>
        /// Removes this form's sync handlers so a sync that finishes after closing does not call
        /// into this form, then cancels any download in progress.
        /// </summary>
        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(OnHistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(OnHistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(OnHistorySyncProgress);
            SynchHistoryData.Instance.CancelDownload("");
        }
        #endregion

        #region 验证报告参数

        /// <summary>
        /// Turns timeType into a range: 0 is custom, 2 is yesterday, 3 runs from midnight seven
        /// days ago to now, 4 from midnight thirty days ago to now, and any other value from
        /// today's midnight to now. Returns false only when a valid custom range spans more than 90
        /// days, after showing a message.
        /// </summary>
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            var type = CheckData.Check_Int(data["timeType"]);

            DateTime now = DateTime.Now;
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = DateTime.Now;

            if (type == 0)
            {
                beginTime = CheckData.Check_DateTime(data["beginTime"]);
                endTime = CheckData.Check_DateTime(data["endTime"]);
                // A custom range whose begin or end is DateTime.MinValue, or whose end is before
                // its begin, falls back to the whole current day instead of failing; e.g. a
                // reversed range gives today 00:00:00 to 23:59:59.
                if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                {
                    beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                    endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                }
                else
                {
                    TimeSpan ts = endTime - beginTime;
                    // The limit uses fractional days, so a range of exactly 90 days passes and one
                    // of 90 days plus one second is rejected.
                    if (ts.TotalDays > 90)
                    {
                        Chromium.ExecuteJavascript("$.messageBox({ message: 'must less than 90 days!' });");
                        return false;
                    }
                }
            }
            else if (type == 2)
            {
                beginTime = beginTime.AddDays(-1);
                // Example: called on the 10th, begin becomes the 9th at 00:00:00 and end the 9th
                // at 23:59:59.
                endTime = beginTime.AddDays(1).AddSeconds(-1);
            }
            else if (type == 3)
            {
                beginTime = beginTime.AddDays(-7);
            }
            else if (type == 4)
            {
                beginTime = beginTime.AddDays(-30);
            }

            return true;
        }

        #endregion

        #region 统计报告

        private void CfrStatistics_CallBack(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments == null || args.Arguments.Length == 0)
                {
                    return;
                }
                JObject data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                if (data == null)
                {
                    return;
                }
                DateTime begin = DateTime.MinValue;
                DateTime end = DateTime.MinValue;

                // Only a valid range stores the callback and starts the sync; on false the page
                // has already been shown a message and no callback runs.
                if (VerifyDateTime(data, ref begin, ref end))
                {
                    // The callback is script text, run later by StartDownLoad or by the sync
                    // handlers through CallBackJS.
                    CallBackJS = data["callback"].ToString();
                    StartDownLoad(begin, end);
                }

            }
            catch (Exception e)
            {
                WCClient.Code.Common.LogHelper.Log("cef1count" + e.ToString());
            }
        }

        // True only after the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;

        public void StartDownLoad(DateTime begin, DateTime end)
        {
            // The same range as the last completed sync already has its history, so the page
            // callback runs at once without downloading again.
            if (historyRangeSynced && begin == HistoryStartTime && end == HistoryEndTime)
            {
                Chromium.ExecuteJavascript(CallBackJS);
                return;
            }
            // The flag is cleared before the range changes, so a failed or cancelled sync never
            // leaves the new range marked as synced.
            historyRangeSynced = false;
            HistoryStartTime = begin;
            HistoryEndTime = end;
            // Handlers are removed before they may be added again, so repeated requests never
            // leave duplicate subscriptions that would run the callback more than once.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(OnHistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(OnHistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(OnHistorySyncProgress);
            // When Start returns false, no sync events are awaited, so the page callback runs at
            // once.
            if (SynchHistoryData.Start(begin, end, ""))
            {
                AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(OnHistorySyncCompleted);
                AppGlobal.HistorySyncFail += new HistorySyncFailHandler(OnHistorySyncFail);
                AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(OnHistorySyncProgress);
            }
            else
            {
                Chromium.ExecuteJavascript(CallBackJS);
            }
        }
        #endregion

        /// <summary>
        /// The developer-tools hot key is registered only when AppGlobal allows it; WndProc opens
        /// the tools when that key is pressed.
        /// </summary>
        private void frmReport_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                HotKeyHelper.RegisterDevToolsHotKey(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Base processing runs first; the hot-key message is matched by its id, so other
            // registered keys are ignored.
            base.WndProc(ref m);
            if (m.Msg == HotKeyHelper.WM_HOTKEY && m.WParam.ToInt32() == HotKeyHelper.DevToolsHotKeyId)
            {
                Chromium.ShowDevTools();
            }
        }

        /// <summary>
        /// Disposes the designer components before the base class disposal runs.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up a maximized, centered window and wires FormClosing and Load to the handlers
        /// above.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmReport_FormClosing);
            this.Load += new System.EventHandler(this.frmReport_Load);
            this.ResumeLayout(false);
        }
    }
}
