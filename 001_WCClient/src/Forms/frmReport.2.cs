/*
 * Handles the report page's calls from its embedded browser: exporting page-supplied or paged
 * server data to .xls files, syncing chat history for a chosen date range, and opening developer
 * tools. Requests arrive as JSON in the first script argument and are parsed before any work
 * starts. Results go back by running page functions such as getInfo, the stored callback script or
 * progress updates. ExecuteChatHistoryData validates a range, stores the page callback, then hands
 * off to StartDownLoad. That method records HistoryStartTime/HistoryEndTime, which the paged state
 * export later queries, so a history query must come first for the export to use the intended
 * range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Net.HtmlUI;
using Chromium.Remote.Event;
using System.Data;
using Newtonsoft.Json.Linq;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Data.History;
using Newtonsoft.Json;

namespace WCClient.Forms
{
    public partial class frmReport : WinFormium
    {
        private void ExecuteAdvertising(object sender, CfrV8HandlerExecuteEventArgs args)//报表-统计机器人广告数
        {
            try
            {
                // The page passes one JSON string, so anything other than a non-empty argument
                // list is ignored without a reply to the page.
                if(args.Arguments != null && args.Arguments.Length != 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    // Both keys are required; if either is missing nothing happens and the page
                    // gets no message.
                    if(data != null && data["json"] != null && data["filename"] != null)
                    {
                        var json = data["json"].ToString();
                        var name = data["filename"].ToString();

                        // The dialog runs on the calling thread and blocks until the user picks a
                        // path; cancelling ends the request silently.
                        SaveFileDialog dlg = new SaveFileDialog();
                        dlg.Filter = "Microsoft Excel 2003文档(*.xls)|*.xls";
                        dlg.FileName = name + ".xls";
                        if (dlg.ShowDialog() == DialogResult.OK)
                        {
                            // The chosen path is read into a local before the background work
                            // starts, so the worker does not touch the dialog.
                            var filename = dlg.FileName;
                            // Deserializing the table and writing the workbook run on a
                            // thread-pool thread through the delegate's BeginInvoke, keeping the
                            // UI free during large exports.
                            new Action(() =>
                            {
                                try
                                {
                                    DataTable table = JsonConvert.DeserializeObject<DataTable>(json);
                                    bool success = NPOIHelper.DataTableToExcel(table, filename, true);
                                    // The form may have closed while the file was written;
                                    // marshalling back to a disposed or handle-less form would
                                    // throw, so the result is dropped instead.
                                    if (this.IsHandleCreated && !this.IsDisposed)
                                    {
                                        this.BeginInvoke(new Action(() =>
                                        {
                                            if (success)
                                            {
                                                // The success message is wrapped in single quotes
                                                // inside the script, so a quote inside the resource
                                                // text would break the call.
                                                this.ExecuteJavascript("getInfo('" + Properties.Resources.map_WriteSucceed + "')");
                                                WCClient.Code.SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, Properties.Resources.map_ExportUserDate, "");
                                            }
                                            else
                                            {
                                                this.ExecuteJavascript("getInfo('" + Properties.Resources.map_WriteFailed + "')");
                                            }
                                        }));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Failures on the worker thread are only logged; the page is
                                    // not told, so it shows no message in that case.
                                    LogHelper.Log("frmReport.ExecuteAdvertising excepion =>" + ex.ToString());
                                }
                            }).BeginInvoke(null, null);

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmReport.ExecuteAdvertising excepion =>" + ex.ToString());
            }

        }

        /// <summary>
        /// 导出客服状态统计数据.
        /// </summary>
        private void ExecuteExportUserData(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                // Reads filters, page size and the server's row total from the page request, then
                // queues a paged export of the status statistics.
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (data != null && data["filename"] != null)
                    {
                        var name = data["filename"].ToString();
                        string firstchatoid = CheckData.Check_String(data["firstchatoid"]);
                        string firstchatgid = CheckData.Check_String(data["firstchatgid"]);
                        string status = CheckData.Check_String(data["state"]);
                        // Export always starts at page 1; the worker advances the page number
                        // itself.
                        int number = 1;
                        int pagesize = CheckData.Check_Int(data["pagesize"]);
                        int total = CheckData.Check_Int(data["total"]);
                        // This is used only for the first progress text. For example, total 45 and
                        // pagesize 20 give ceil(2.25) = 3, so the page shows page 1 of 3. The
                        // worker recomputes the page count from each query's own total.
                        int totalpage = (int)Math.Ceiling((double)total / (double)pagesize);

                        SaveFileDialog dlg = new SaveFileDialog();
                        dlg.Filter = "Microsoft Excel 2003文档(*.xls)|*.xls";
                        dlg.FileName = name + ".xls";
                        if (dlg.ShowDialog() != DialogResult.OK)
                        {
                            return;
                        }
                        // Progress is shown only after the user confirms the file, so cancelling
                        // leaves the page's progress display untouched.
                        this.ExecuteJavascript("javascript:SyncScrollPallel('" + string.Format(Properties.Resources.map_ExportProgress, 1, totalpage) + "')");
                        string filename = dlg.FileName;

                        // dataop collects rows from every page. It holds the eight columns the
                        // export writes, including status and TrueName, which are filled in per
                        // row during the export.
                        DataTable dataop = new DataTable();
                        dataop.Columns.Add(new DataColumn("requesttime", typeof(string)));
                        dataop.Columns.Add(new DataColumn("responsetime", typeof(string)));
                        dataop.Columns.Add(new DataColumn("state", typeof(string)));
                        dataop.Columns.Add(new DataColumn("operatorname", typeof(string)));
                        dataop.Columns.Add(new DataColumn("ismember", typeof(string)));
                        dataop.Columns.Add(new DataColumn("status", typeof(string)));
                        dataop.Columns.Add(new DataColumn("TrueName", typeof(string)));
                        dataop.Columns.Add(new DataColumn("checkevalmemo", typeof(string)));

                        // The query loop and file write run off the UI thread. Filters, page size,
                        // target table and path are passed in, but the date range is read from the
                        // form's HistoryStartTime/HistoryEndTime.
                        new Action(() => ExportStateStatistics(firstchatoid, firstchatgid, status, number, pagesize, dataop, filename)).BeginInvoke(null, null);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmReport.ExecuteAdvertising excepion =>" + ex.ToString());
            }
        }

        /// <summary>
        /// 页面加载完成后，把当前客服的配置传给网页.
        /// </summary>
        private void frmReport_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Sub-frames also raise load-end. Only the main frame is initialised, so init runs
                // once per page load.
                if (!e.Frame.IsMain)
                {
                    return;
                }
                JObject model = new JObject();
                model.Add("apptitle", Properties.Resources.AppTitle);
                model.Add("operatorid", Config.OperatorID);
                model.Add("operatorname", Config.OperatorName);
                model.Add("groupid", Config.GroupID);
                model.Add("serverurl", Config.ServerURL);
                model.Add("uploadurl", Config.UploadURL);
                model.Add("faceurl", Config.FaceURL);
                model.Add("avatarurl", Config.AvatarURL);
                model.Add("avatar", Config.Avatar);
                // The role is looked up in the operator cache by its "role_" key. If it is absent,
                // the page receives an empty permission string instead of failing.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("role_" + Config.RoleID, "");
                model.Add("permission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                model.Add("accountpermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                // Dictionary entries are read from the settings cache key "dictionary_4", built by
                // appending 4 to the prefix.
                List<DictionaryItem> dictionary = SettingCacheManager.GetCacheList<DictionaryItem>("dictionary_" + 4, "");
                model.Add("dictionary", JToken.FromObject(dictionary));
                List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                // Missing groups or operators are sent as JSON null rather than an empty array, so
                // the page must handle both.
                model.Add("groups", groups == null ? null : JToken.FromObject(groups));
                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                model.Add("operators", operators == null ? null : JToken.FromObject(operators));
                // The whole model is serialized as one compact JSON literal and passed directly as
                // the argument to the page's init function.
                this.ExecuteJavascript("init(" + JsonConvert.SerializeObject(model, Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmReport.frmReport_LoadEnd excepion =>" + ex.ToString());
            }
        }

        /// <summary>
        /// Opens the browser's developer tools when the page asks for them.
        /// </summary>
        private void ExecuteShowDevTools(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            ShowDevTools(null);
        }

        /// <summary>
        /// 私聊查询的一个线程处理，重置．
        /// </summary>
        private void ExecuteChatHistoryData(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            try
            {
                // If the date range fails validation, the stored callback is neither changed nor
                // invoked, so the page waits on its earlier state.
                if (args.Arguments != null && args.Arguments.Length != 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(args.Arguments[0].ToString());
                    if (data != null)
                    {
                        DateTime beginTime = DateTime.MinValue,
                            endTime = DateTime.MinValue;
                        if (VerifyDateTime(data, ref beginTime, ref endTime))
                        {
                            // The callback script is stored before the sync starts, because
                            // completion, failure and the reuse path all run CallBackJS later.
                            CallBackJS = data["callback"].ToString();
                            StartDownLoad(beginTime, endTime);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmReport.ExecuteChatHistoryData excepion =>" + ex.ToString());
            }
        }
        // True only once the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;
        /// <summary>
        /// 开始查询机器人聊天记录.
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public void StartDownLoad(DateTime begin, DateTime end)
        {
            // A new sync runs unless the previous one finished for exactly the same begin and end.
            // A repeated query for a completed range only re-runs the callback.
            if (!historyRangeSynced || begin != HistoryStartTime || end != HistoryEndTime)
            {
                // The flag is cleared first, so a sync that later fails leaves the range marked
                // unsynced and the next identical request starts again.
                historyRangeSynced = false;
                HistoryStartTime = begin;

                HistoryEndTime = end;
                // Handlers are removed before Start and added back only on success. Repeated
                // queries therefore never leave duplicate subscriptions, and removing an absent
                // handler is a no-op.
                AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(MySyncCompleted);
                AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(MySyncFail);
                AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(CallSyncProgress);
                // The sync is keyed by the page name "ChatHistoryData.html", the same key used to
                // cancel it when the form closes.
                bool success = SynchHistoryData.Start(begin, end, "ChatHistoryData.html");
                if (!success)
                {
                    // If the sync could not be started, the page callback runs at once so the page
                    // is not left waiting.
                    Chromium.ExecuteJavascript(CallBackJS);
                    return;
                }
                AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(MySyncCompleted);
                AppGlobal.HistorySyncFail += new HistorySyncFailHandler(MySyncFail);
                AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(CallSyncProgress);
            }
            else
            {
                Chromium.ExecuteJavascript(CallBackJS);
            }
        }
        /// <summary>
        /// Forwards the sync's progress text to the page's progress display. The total count
        /// argument is not used here.
        /// </summary>
        private void CallSyncProgress(int total, string ratekey)
        {
            Chromium.ExecuteJavascript("javascript:SyncScrollPallel('" + ratekey + "')");

        }


        private void frmReport_Load(object sender, EventArgs e)
        {
            // The developer-tools hotkey is registered only when AppGlobal allows dev tools, so
            // WndProc sees that hotkey message only in that case.
            if (AppGlobal.DevToolsEnabled())
            {
                HotKeyHelper.RegisterDevToolsHotKey(this);
            }
        }
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so normal window processing is unaffected. The hotkey
            // check then acts only on the registered dev-tools id.
            base.WndProc(ref m);

            if (m.Msg == HotKeyHelper.WM_HOTKEY && (int)m.WParam == HotKeyHelper.DevToolsHotKeyId)
            {
                Chromium.ShowDevTools(null);
            }
        }
        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The form unsubscribes from AppGlobal's sync events and cancels its own download, so
            // later sync events no longer call into the closed form.
            AppGlobal.HistorySyncCompleted -= this.MySyncCompleted;
            AppGlobal.HistorySyncFail -= this.MySyncFail;
            AppGlobal.HistorySyncProgress -= this.CallSyncProgress;
            SynchHistoryData.Instance.CancelDownload("ChatHistoryData.html");

        }
        /// <summary>
        /// Only a completed sync marks the range as synced; both completion and failure run the
        /// stored page callback.
        /// </summary>
        private void MySyncCompleted() { historyRangeSynced = true; Chromium.ExecuteJavascript(CallBackJS); }
        private void MySyncFail(object result) { Chromium.ExecuteJavascript(CallBackJS); }

        /// <summary>
        /// 分页查询客服状态统计数据，并导出到Excel文件.
        /// </summary>
        private void ExportStateStatistics(string firstchatoid, string firstchatgid, string status, int number, int pagesize, DataTable dataop, string filename)
        {
            try
            {
                // Resource strings are read on this worker thread, so its UI culture is set from
                // the saved language setting to match the interface.
                System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(Config.GetLngFromKey(Properties.Settings.Default.Language));
                int total = 0;
                int totalpage = 0;
                bool isFirstChatPart = true;
                DataTable result = null;
                HOperatorLogData logdata = new HOperatorLogData();
                // The loop runs once per result page. The flag is cleared at the top and set again
                // only when another page remains.
                while (isFirstChatPart)
                {
                    isFirstChatPart = false;
                    string operatorws = string.Empty;
                    List<string> lNames = new List<string>();

                    // Operator ids are split on commas and matched against the cached operator
                    // list. Each match contributes its name prefixed with "D"; unknown ids are
                    // skipped.
                    if (!string.IsNullOrEmpty(firstchatoid))
                    {
                        string[] names = firstchatoid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        var lst = OperatorCacheManager.GetOperators();
                        foreach (var s in names)
                        {
                            var oper = lst.FirstOrDefault(op => op.operatorid == CheckData.Check_Long(s));
                            if (oper != null)
                            {
                                lNames.Add("D" + oper.operatorname);
                            }
                        }
                    }
                    if (!string.IsNullOrEmpty(firstchatgid))
                    {
                        string[] names = firstchatgid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        var lst = OperatorCacheManager.GetOperators();
                        foreach (var s in names)
                        {
                            // Each group id expands to every cached operator in that group, so an
                            // operator picked both directly and through a group appears twice in
                            // the list.
                            var lop = lst.FindAll(op => op.groupid == CheckData.Check_Long(s));
                            foreach (var oper in lop)
                            {
                                lNames.Add("D" + oper.operatorname);
                            }
                        }
                    }

                    if (lNames.Count > 0)
                    {
                        // Names are joined into one parenthesised list. For example, op1 and op2
                        // give "(Dop1,Dop2)"; with status s the filter becomes "(Dop1,Dop2) and (
                        // s)". With no names it is " ( s)", and with neither it stays empty.
                        operatorws = "(" + string.Join(",", lNames) + ")";
                    }

                    if (!string.IsNullOrEmpty(status))
                    {
                        operatorws = (string.IsNullOrEmpty(operatorws) ? " ( " + status + ")" : operatorws + " and ( " + status + ")");
                    }

                    // Fetches page `number` and receives the overall row total through `total`.
                    // That total drives the page count for the loop.
                    result = logdata.GetStateStatisticsDataTable(this.HistoryStartTime, this.HistoryEndTime, number, pagesize, ref total, operatorws);
                    // With 45 rows and pagesize 20, totalpage is 3. Pages 1, 2 and 3 are fetched,
                    // then number reaches 4 and the loop stops.
                    totalpage = (int)Math.Ceiling((double)total / (double)pagesize);//设置总页数
                    if (result != null && result.Rows.Count > 0)
                    {
                        result.Columns.Add("status", typeof(string));
                        result.Columns.Add("TrueName", typeof(string));
                        // The numeric state value indexes this five-entry label array, so states 0
                        // through 4 map to the five labels in this order.
                        string[] states = new string[] { Properties.Resources.map_UnAnswer, Properties.Resources.map_Answered, Properties.Resources.map_ChatEnded, Properties.Resources.map_AlreadyMessage, Properties.Resources.map_NoComment };
                        foreach (DataRow row in result.Rows)
                        {
                            row["status"] = states[CheckData.Check_Long(row["state"])];
                            row["TrueName"] = CheckData.Check_Int(row["ismember"]) > 0 ? Properties.Resources.map_Yes : Properties.Resources.map_No;
                            // The real name is appended to the operator name in parentheses, so a
                            // row reads like "name(real name)" in the export.
                            row["operatorname"] = CheckData.Check_String(row["operatorname"]) + "(" + CheckData.Check_String(row["realname"]) + ")";
                            // ImportRow copies the row into dataop, which accumulates rows across
                            // all pages for the single final write.
                            dataop.ImportRow(row);
                        }
                    }
                    // The counter is advanced before the check, so the progress text shows the
                    // page about to be fetched against the total.
                    if (++number <= totalpage) //表示还需要加载多次，如果只一次的话就不用再加载了;
                    {
                        isFirstChatPart = true;
                        this.ExecuteJavascript("getValue('" + string.Format(Properties.Resources.map_ExportProgress, number, totalpage) + "')");
                    }
                }
                //参数处理．
                Dictionary<string, string> dic = new Dictionary<string, string>();
                // These entries pair exported column names with the header text from resources.
                // The file is written from dataop together with this map.
                dic.Add("requesttime", Properties.Resources.map_RequestTime);
                dic.Add("responsetime", Properties.Resources.map_ResponseTime);
                dic.Add("status", Properties.Resources.map_state);
                dic.Add("col3", "col3");
                dic.Add("TrueName", Properties.Resources.map_Member);
                dic.Add("checkevalmemo", Properties.Resources.map_Score);
                bool flag = false;
                // The write is attempted only when the last query returned rows; otherwise flag
                // stays false and the page shows the failure message.
                if (result != null && result.Rows.Count > 0)
                {
                    flag = NPOIHelper.PageSaveToXls(filename, dataop, dic);
                }
                // valueEnd always runs, on success and on failure, so the page can close its
                // progress display either way.
                this.ExecuteJavascript("valueEnd()");
                if (flag)
                {
                    this.ExecuteJavascript("getInfo('" + Properties.Resources.map_WriteSucceed + "')");
                    WCClient.Code.SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, Properties.Resources.map_ExportUserDate, "");
                }
                else
                {
                    this.ExecuteJavascript("getInfo('" + Properties.Resources.map_WriteFailed + "')");
                }

            }
            catch (Exception ex)
            {
                // An exception in a query or the write is only logged; valueEnd and the result
                // message are skipped in that case.
                LogHelper.Log("frmReport.ExecuteAdvertising excepion =>" + ex.ToString());
            }

        }
        /// <summary>
        /// 验证网页输入的日期时间.
        /// 1.自定义时间要在90天内.
        /// 2.自定义时间无效时,默认查询当天.
        /// </summary>
        /// <param name="data">JS内容</param>
        /// <param name="beginTime">起始日期时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>true:日期正常;false:错误</returns>
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            // Before any checks, both outputs default to today from midnight to the current
            // moment. Types not handled below, such as 1, keep that range.
            bool flag = true;
            int type = CheckData.Check_Int(data["flag"]);
            DateTime now = DateTime.Now;
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = DateTime.Now;
            bool check1 = type == 0,
                check2 = type == 2,
                check3 = type == 3,
                check4 = type == 4;
            if (check1)//0表示自定义时间查询
            {
                beginTime = CheckData.Check_DateTime(data["starttime"]);
                endTime = CheckData.Check_DateTime(data["endtime"]);
                // A missing or reversed custom range falls back to the whole of today, 00:00:00 to
                // 23:59:59, and still counts as valid.
                if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                {
                    beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                    endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                }
                else if ((endTime - beginTime).TotalDays > 90)
                {
                    Chromium.ExecuteJavascript("alert('" + Properties.Resources.map_DateHistoryError + "')");
                    flag = false;
                }
            }
            else if (check2)//2表示查询昨天
            {
                // For yesterday, begin moves to the previous midnight and end becomes one second
                // before today's midnight, which is 23:59:59 of yesterday.
                beginTime = beginTime.AddDays(-1);
                endTime = beginTime.AddDays(1).AddSeconds(-1);
            }
            else if (check3)//3表示查询最近7天
            {
                // The last 7 days start at midnight seven days back and end at the current time,
                // so today is included in the range.
                beginTime = beginTime.AddDays(-7);
            }
            else if (check4)//4表示查询最近30天
            {
                beginTime = beginTime.AddDays(-30);
            }
            return flag;
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only during an explicit dispose. The base form then releases
            // its own resources.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the form's size and position, opens it maximised, and connects the Load and
        /// FormClosing handlers defined in this class.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "ChatHistoryData.html";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "ChatHistoryData.html";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmReport_FormClosing);
            this.Load += new System.EventHandler(this.frmReport_Load);
            this.ResumeLayout(false);
        }
    }
}
