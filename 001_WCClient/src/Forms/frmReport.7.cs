/*
 * Hosts a Chromium report page and exposes a "report" JavaScript object whose export, query,
 * showDevTools and startDownload functions call back into this form. When the main frame finishes
 * loading, the form pushes configuration, permissions and cached operator and group lists to the
 * page's initPage function. startDownload turns the page's date choice into a range, stores it in
 * HistoryStartTime and HistoryEndTime, and keeps the page's callback script in CallBackJS. It then
 * starts a history sync and runs that callback when the sync completes or fails, or at once if no
 * sync starts. query later reads that stored range, pages through operator state statistics on a
 * background delegate and writes every page into one .xls file, reporting progress to the page.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data.History;
using Net.HtmlUI;
using WCClient.Code.Models;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    /// <summary>
    /// 务工助手统计
    /// </summary>
    public partial class frmReport : WinFormium
    {
        /// <summary>
        /// Container for designer components; it is disposed in Dispose when disposing is true.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        //报表开始时间
        public DateTime HistoryStartTime { get; set; }

        //报表结束时间
        public DateTime HistoryEndTime { get; set; }

        //定义回调方法 执行方法
        string CallBackJS;

        /// <summary>
        /// Name and Text are translated before InitializeComponent runs. Every JS-facing function
        /// is registered here, so the page can call them as soon as it loads.
        /// </summary>
        public frmReport()
        {
            this.Icon = Properties.Resources.WCClient;
            this.Name = Language.T(this.Name);
            this.Text = Language.T(this.Text);
            InitializeComponent();

            //绑定JS调用回调
            LoadHandler.OnLoadEnd += Report_OnLoadEnd;
            // Emptying the menu model means right-clicking the page shows no context menu.
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += (s, e) =>
            {
                e.Model.Clear(); //清除右键菜单
            };

            // Returning true from OnDragEnter tells CEF to cancel the drag, so dropping files or
            // links onto the page does nothing.
            this.DragHandler.OnDragEnter += (s, args) => { args.SetReturnValue(true); };

            // Registers a global "report" object, so page script calls report.export(...),
            // report.query(...) and the others below.
            JSObject remote = this.Chromium.GlobalObject.AddObject("report");
            JSFunction handler1 = remote.AddFunction("export");     //导出
            handler1.Execute += ExportExcel;
            JSFunction handler2 = remote.AddFunction("query");      //查询
            handler2.Execute += QueryExport;
            JSFunction handler3 = remote.AddFunction("showDevTools");
            handler3.Execute += ShowDevToolsHandler;

            JSFunction handler9 = remote.AddFunction("startDownload");
            handler9.Execute += StartDownloadHandler;

            // A second global, JsReportObject, is registered alongside and receives this form.
            this.Chromium.GlobalObject.Add("JsReportObject", new WCClient.Code.JSObjects.JsReportObject(this));
        }

        /// <summary>
        /// Exports a table supplied by the page. The first argument is JSON text with "data" (the
        /// rows) and "filename" (the suggested name without extension).
        /// </summary>
        private void ExportExcel(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    // Missing keys or unparsable JSON end the call silently, with no message sent
                    // to the page.
                    if (data == null || data["data"] == null || data["filename"] == null)
                        return;

                    string json = data["data"].ToString();
                    string name = data["filename"].ToString();

                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = ReportText.ExcelFilter;
                    // ".xls" is appended, so a filename of "Report" is offered as "Report.xls".
                    dialog.FileName = name + ".xls";
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return;

                    string filename = dialog.FileName;
                    // The save dialog runs on the calling thread, but deserializing and writing
                    // the file run asynchronously on a thread-pool thread so the form stays
                    // responsive.
                    new Action(() =>
                    {
                        try
                        {
                            // Newtonsoft builds the DataTable from a JSON array of row objects, so
                            // "data" must have that shape.
                            DataTable table = JsonConvert.DeserializeObject<DataTable>(json);
                            bool success = NPOIHelper.DataTableToExcel(table, filename, true);
                            // The form may have been closed while the file was written, and
                            // BeginInvoke on a disposed form would throw.
                            if (this.IsHandleCreated && !this.IsDisposed)
                            {
                                // Results are marshalled back to the form's UI thread before
                                // script runs.
                                this.BeginInvoke(new Action(() =>
                                {
                                    if (success)
                                    {
                                        ExecuteJavascript("exportSuccess(" + AppGlobal.DI("导出EXCEL报表成功，可以进入系统设置页面查找统计文件位置.") + ")");
                                        WCClient.Code.SynchCommonData.ReportActionLog(WCClient.Code.EnumActionModule.tjbb, WCClient.Code.EnumActionKind.none, WCClient.Code.EnumActionSub.export, "导出EXCEL报表成功，可以进入系统设置页面查找统计文件位置.", "");
                                    }
                                    else
                                    {
                                        ExecuteJavascript("exportFail(" + AppGlobal.DI("未发现新数据") + ")");
                                    }
                                }));
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure on the worker is only logged, so the page receives neither
                            // exportSuccess nor exportFail.
                            LogHelper.Log("report.js::export " + ex.ToString());
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("report.js::export " + ex.ToString());
            }
        }

        /// <summary>
        /// Builds a paged export from stored statistics. It reads filename, operator ids
        /// (firstchatoid), group ids (firstchatgid), State, pagesize and total from the first
        /// argument. It uses the range stored by the last StartDownLoad call.
        /// </summary>
        private void QueryExport(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (data == null || data["filename"] == null)
                        return;

                    string name = data["filename"].ToString();
                    string firstchatoid = CheckData.Check_String(data["firstchatoid"]);
                    string firstchatgid = CheckData.Check_String(data["firstchatgid"]);
                    string status = CheckData.Check_String(data["State"]);
                    // Page index is 1-based.
                    int number = 1;
                    int pagesize = CheckData.Check_Int(data["pagesize"]);
                    int total = CheckData.Check_Int(data["total"]);
                    // Initial page count from the page's own total, e.g. total 45 and pagesize 20
                    // give ceil(2.25) = 3. It is replaced by the stored row count after the first
                    // query.
                    int totalpage = (int)Math.Ceiling((double)total / (double)pagesize);

                    SaveFileDialog dialog = new SaveFileDialog();
                    dialog.Filter = ReportText.ExcelFilter;
                    dialog.FileName = name + ".xls";
                    if (dialog.ShowDialog() != DialogResult.OK)
                        return;

                    // Progress shows page 1 of the estimated count before any data is fetched.
                    ExecuteJavascript("showprogress(" + string.Format(ReportText.PageProgressFormat, 1, totalpage) + ")");
                    string filename = dialog.FileName;

                    // Accumulates rows from every page. ImportRow matches columns by name, so only
                    // these seven columns survive from each fetched row.
                    DataTable dataop = new DataTable();
                    dataop.Columns.Add(new DataColumn("att1", typeof(string)));
                    dataop.Columns.Add(new DataColumn("att2", typeof(string)));
                    dataop.Columns.Add(new DataColumn("State", typeof(string)));
                    dataop.Columns.Add(new DataColumn("caption", typeof(string)));
                    dataop.Columns.Add(new DataColumn("speakcount", typeof(string)));
                    dataop.Columns.Add(new DataColumn("number", typeof(string)));
                    dataop.Columns.Add(new DataColumn("result", typeof(string)));

                    new Action(() =>
                    {
                        try
                        {
                            // The worker thread gets the UI culture of the saved language setting,
                            // so culture-dependent text produced on it matches the chosen
                            // language.
                            Thread.CurrentThread.CurrentUICulture = new CultureInfo(Config.GetLngFromKey(Properties.Settings.Default.Language));

                            int seachTotal = 0;
                            bool flag = true;
                            DataTable dt = null;
                            HOperatorLogData hlop = new HOperatorLogData();
                            // Each pass rebuilds the same filter, fetches one page, relabels its
                            // rows and copies them into dataop, then decides whether another page
                            // follows.
                            do
                            {
                                flag = false;
                                string where = string.Empty;
                                List<string> list = new List<string>();
                                //1.添加接待员
                                if (!string.IsNullOrEmpty(firstchatoid))
                                {
                                    // RemoveEmptyEntries drops blanks, so "3,,7," yields the ids 3
                                    // and 7.
                                    string[] op = firstchatoid.Split(new char[] { Convert.ToChar(',') }, StringSplitOptions.RemoveEmptyEntries);
                                    var user = OperatorCacheManager.GetOperators();
                                    foreach (string s in op)
                                    {
                                        // Only ids found in the cached operator list become filter
                                        // terms, and unknown ids are skipped.
                                        var a = user.FirstOrDefault(item => item.operatorid == CheckData.Check_Long(s));
                                        if (a != null)
                                            list.Add(" (pt.srcoperatorid = " + a.operatorid + ")");
                                    }
                                }

                                //2.添加所属群
                                if (!string.IsNullOrEmpty(firstchatgid))
                                {
                                    string[] g = firstchatgid.Split(new char[] { Convert.ToChar(',') }, StringSplitOptions.RemoveEmptyEntries);
                                    var operators = OperatorCacheManager.GetOperators();
                                    foreach (string s in g)
                                    {
                                        // A group id expands to one term per cached operator in
                                        // that group, so a group of four operators adds four
                                        // terms.
                                        var a = operators.FindAll(item => item.groupid == CheckData.Check_Long(s));
                                        foreach (var i in a)
                                            list.Add(" (pt.srcoperatorid = " + i.operatorid + ")");
                                    }
                                }

                                // All operator terms are joined with " or " into a single clause.
                                if (list.Count > 0)
                                    where = (" - (" + string.Join(" or ", list) + ")");

                                //3.添加状态
                                if (!string.IsNullOrEmpty(status))
                                {
                                    // The state filter is converted to a number before it is
                                    // placed in the clause text.
                                    long state = CheckData.Check_Long(status);
                                    where = string.IsNullOrEmpty(where)
                                        ? " (pt.State = " + state + ")"
                                        : where + " - (pt.State = " + state + ")";
                                }

                                // seachTotal is filled by reference with the row count for the
                                // filter and range, and drives the page count below.
                                dt = hlop.GetStateStatisticsDataTable(HistoryStartTime, HistoryEndTime, number, pagesize, ref seachTotal, where);
                                // Recomputed each pass from the count returned for the stored
                                // data, replacing the page's estimate.
                                totalpage = (int)Math.Ceiling((double)seachTotal / (double)pagesize);

                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    dt.Columns.Add("number", typeof(string));
                                    dt.Columns.Add("result", typeof(string));

                                    // Labels are indexed by the numeric State value 0 to 4, e.g.
                                    // State 2 becomes the translated "助手相关".
                                    string[] att = new string[] { Language.T("上班"), Language.T("下班"), Language.T("助手相关"), Language.T("讨论"), Language.T("机器人") };

                                    foreach (DataRow dr in dt.Rows)//循环统计内容
                                    {
                                        dr["number"] = att[CheckData.Check_Long(dr["State"])];
                                        // A row counts as "成功" when speakcount is above zero, and
                                        // as "失败" otherwise.
                                        dr["result"] = CheckData.Check_Int(dr["speakcount"]) > 0 ? Language.T("成功") : Language.T("失败");
                                        // The message source is appended, so caption "A" with
                                        // MsgSrc "B" becomes "A - (B)".
                                        dr["caption"] = CheckData.Check_String(dr["caption"]) + " - (" + CheckData.Check_String(dr["MsgSrc"]) + ")";
                                        dataop.ImportRow(dr);
                                    }
                                }

                                number++;
                                // The loop continues while the next page is within the count, e.g.
                                // with 3 pages it fetches pages 1, 2 and 3 and stops when number
                                // reaches 4.
                                if (number <= totalpage)
                                {
                                    flag = true;
                                    ExecuteJavascript("loadresult(" + string.Format(ReportText.PageProgressFormat, number, totalpage) + ")");

                                }

                                // Waits one second after every page, including the last.
                                System.Threading.Thread.Sleep(1000);

                            } while (flag);

                            // Maps data column names to header text for the written file.
                            Dictionary<string, string> d = new Dictionary<string, string>();
                            d.Add("att1", ReportText.HeaderColumn1);
                            d.Add("att2", ReportText.HeaderColumn2);
                            d.Add("number", ReportText.HeaderState);
                            d.Add("att5", "att5");
                            d.Add("result", ReportText.HeaderResult);

                            //导出到excel文件
                            bool isSucc = false;
                            if (dt != null && dt.Rows.Count > 0)
                                isSucc = NPOIHelper.PageSaveToXls(filename, dataop, d);

                            // The page's download control is disabled before the outcome is
                            // reported, whichever outcome it is.
                            ExecuteJavascript("disabledDownload();");
                            //向JS发送导出结果
                            if (isSucc)
                            {
                                ExecuteJavascript("exportSuccess(" + (AppGlobal.DI("导出EXCEL报表成功，可以进入系统设置页面查找统计文件位置.")) + ")");
                                SynchCommonData.ReportActionLog(Code.EnumActionModule.tjbb, Code.EnumActionKind.none, Code.EnumActionSub.export, "导出EXCEL报表成功，可以进入系统设置页面查找统计文件位置.", "");
                            }
                            else
                            {
                                // Also reached when nothing was written or the save returned
                                // false.
                                ExecuteJavascript("exportFail(" + (AppGlobal.DI("未发现新数据")) + ")");
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("report.js::export " + ex.ToString());
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("report.js::export " + ex.ToString());
            }
        }

        /// <summary>
        /// Initializes the page once its main frame finishes loading. Sub-frame loads return early,
        /// so initPage runs once per page load.
        /// </summary>
        private void Report_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                if (!e.Frame.IsMain)
                    return;

                JObject data = new JObject();
                data.Add("apptitle", Properties.Resources.AppTitle);
                data.Add("operatorid", Config.OperatorID);
                data.Add("operatorname", Config.OperatorName);
                data.Add("groupid", Config.GroupID);
                data.Add("serverurl", Config.ServerURL);
                data.Add("uploadurl", Config.UploadURL);
                data.Add("faceurl", Config.FaceURL);
                data.Add("avatarurl", Config.AvatarURL);
                data.Add("avatar", Config.Avatar);

                // Role lookup key is "role_" plus the configured role id. A missing role sends an
                // empty permission string.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("role_" + Config.RoleID, "");
                data.Add("permission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));

                // Reads the dictionary list cached under "dictionary_4".
                List<DictionaryItem> dictionary = SettingCacheManager.GetCacheList<DictionaryItem>("dictionary_" + 4, "");
                data.Add("dictionary", JToken.FromObject(dictionary));

                List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                // Null cache results are sent as JSON null rather than an empty array.
                data.Add("groups", groups == null ? null : JToken.FromObject(groups));

                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                data.Add("operators", operators == null ? null : JToken.FromObject(operators));

                // The serialized JSON object is a valid JavaScript object literal, so it can be
                // passed straight into the call.
                ExecuteJavascript("initPage(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("report.js::OnLoadEnd " + ex.ToString());
            }
        }

        private void ShowDevToolsHandler(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            ShowDevTools();
        }

        /// <summary>
        /// The keyboard hook is installed only when dev tools are enabled.
        /// </summary>
        private void frmReport_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
                Win32.HookKeyboard(this);
        }

        /// <summary>
        /// The base handler runs first; afterwards a key-down of F12 opens the Chromium developer
        /// tools.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);
            //响应F12 加载调试工具
            if (m.Msg == (int)Win32.WM.WM_KEYDOWN && (int)m.WParam == (int)Win32.VK.VK_F12)
                this.Chromium.ShowDevTools();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);

        }

        /// <summary>
        /// info is inserted into the script text unchanged, so it must already be a valid
        /// JavaScript argument.
        /// </summary>
        private void OnHistorySyncProgress(int type, string info)
        {
            this.Chromium.ExecuteJavascript("showprogress(" + info + ")");
        }

        /// <summary>
        /// Failure runs the same stored callback as success, so the page continues either way.
        /// </summary>
        private void OnHistorySyncFail(object info)
        {
            this.Chromium.ExecuteJavascript(CallBackJS);
        }

        /// <summary>
        /// The static sync events would otherwise keep calling handlers on this closed form. Any
        /// download started under this form's name is cancelled as well.
        /// </summary>
        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            WCClient.Code.AppGlobal.HistorySyncCompleted -= new Code.HistorySyncCompletedHandler(OnHistorySyncCompleted);
            WCClient.Code.AppGlobal.HistorySyncFail -= new Code.HistorySyncFailHandler(OnHistorySyncFail);
            WCClient.Code.AppGlobal.HistorySyncProgress -= new Code.HistorySyncProgressHandler(OnHistorySyncProgress);
            WCClient.Code.SynchHistoryData.Instance.CancelDownload("务工助手-报表");
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "务工助手-报表";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmReport_FormClosing);
            this.Load += new System.EventHandler(this.frmReport_Load);
            this.Text = "务工助手-报表";
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Handles report.startDownload. Its JSON carries datetype, optional dtbegin and dtend, and
        /// cbf, which is script text run when the sync ends.
        /// </summary>
        private void StartDownloadHandler(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                if (args.Arguments != null && args.Arguments.Length > 0)
                {
                    //根据类型获得开始结束时间
                    JObject args2 = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (args2 == null)
                    {
                        return;
                    }

                    DateTime beginTime = DateTime.MinValue;
                    DateTime endTime = DateTime.MinValue;
                    // A false result means the range was refused, and VerifyDateTime has already
                    // alerted the page.
                    if (!VerifyDateTime(args2, ref beginTime, ref endTime))
                    {
                        return;
                    }

                    // The callback is stored before the sync starts, because every completion path
                    // executes CallBackJS.
                    CallBackJS = args2["cbf"].ToString();
                    //开始下载历史记录
                    StartDownLoad(beginTime, endTime);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("report.js::StartDownload " + ex.ToString());
            }
        }

        //记录的时间段同步完成后才不再重新同步
        private bool historyRangeSynced;

        /// <summary>
        /// Syncs history for a range, then runs CallBackJS. Repeating a range that already
        /// completed skips the sync and runs the callback at once.
        /// </summary>
        public void StartDownLoad(DateTime begin, DateTime end)
        {
            if (historyRangeSynced && begin == this.HistoryStartTime && end == this.HistoryEndTime)
            {
                this.Chromium.ExecuteJavascript(CallBackJS);
                return;
            }
            // The flag is cleared before a new sync, so a failed or cancelled sync is retried on
            // the next call.
            historyRangeSynced = false;
            this.HistoryStartTime = begin;
            this.HistoryEndTime = end;
            // Removing handlers first prevents double subscription on repeat calls; removing a
            // handler that was never added is a no-op.
            WCClient.Code.AppGlobal.HistorySyncCompleted -= new Code.HistorySyncCompletedHandler(OnHistorySyncCompleted);
            WCClient.Code.AppGlobal.HistorySyncFail -= new Code.HistorySyncFailHandler(OnHistorySyncFail);
            WCClient.Code.AppGlobal.HistorySyncProgress -= new Code.HistorySyncProgressHandler(OnHistorySyncProgress);

            // When Start returns false, no events are subscribed and the callback runs
            // immediately.
            if (WCClient.Code.SynchHistoryData.Start(begin, end, "务工助手-报表"))
            {
                WCClient.Code.AppGlobal.HistorySyncCompleted += new Code.HistorySyncCompletedHandler(OnHistorySyncCompleted);
                WCClient.Code.AppGlobal.HistorySyncFail += new Code.HistorySyncFailHandler(OnHistorySyncFail);
                WCClient.Code.AppGlobal.HistorySyncProgress += new Code.HistorySyncProgressHandler(OnHistorySyncProgress);
            }
            else
            {
                this.Chromium.ExecuteJavascript(CallBackJS);
            }
        }
        /// <summary>
        /// Only a completed sync marks the range as synced.
        /// </summary>
        private void OnHistorySyncCompleted()
        {
            historyRangeSynced = true;
            this.Chromium.ExecuteJavascript(CallBackJS);
        }
        /// <summary>
        /// 效验时间
        /// </summary>
        /// <returns></returns>
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            // datetype selects the range: 0 custom, 2 yesterday, 3 last 7 days, 4 last 30 days,
            // and any other value today. The default range is today 00:00 to now.
            int type = CheckData.Check_Int(data["datetype"]);
            DateTime now = DateTime.Now;
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = DateTime.Now;
            //自定义时间
            if (type == 0)
            {
                beginTime = CheckData.Check_DateTime(data["dtbegin"]);
                endTime = CheckData.Check_DateTime(data["dtend"]);
                // A missing, unparsable or reversed custom range falls back to all of today,
                // 00:00:00 to 23:59:59.
                if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                {
                    //时间无效时取今天
                    beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                    endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                }
                else if ((endTime - beginTime).TotalDays > 90)
                {
                    // Ranges over 90 days are refused, e.g. Jan 2 00:00 to Apr 3 00:00 in a
                    // non-leap year spans 91 days.
                    this.Chromium.ExecuteJavascript("alertMessage(" + ReportText.DateRangeTooLong + ")");
                    return false;
                }
                return true;
            }
            else if (type == 2) //昨天 0点到24
            {
                // Yesterday runs from 00:00:00 to 23:59:59, since the end is computed from the
                // shifted beginTime.
                beginTime = beginTime.AddDays(-1);
                endTime = beginTime.AddDays(1).AddSeconds(-1);
                return true;
            }
            else if (type == 3) //最近7天,从7天前的0点到现在
            {
                // Starts at 00:00 seven days before today and ends now, so it covers seven full
                // days plus today so far.
                beginTime = beginTime.AddDays(-7);
                return true;
            }
            else if (type == 4)//最近30天
            {
                // Starts at 00:00 thirty days before today and ends now.
                beginTime = beginTime.AddDays(-30);
                return true;
            }
            //今天
            return true;
        }
    }
}
