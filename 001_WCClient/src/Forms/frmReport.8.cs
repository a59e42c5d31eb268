/*
 * Hosts the history-statistics page in an embedded Chromium view and answers the page's script
 * calls. When the main frame loads, operator, configuration and cached lookup data are pushed into
 * the page as one JSON argument. Script handlers export a table the page supplies, or page through
 * local statistics into an Excel file on a worker thread. A download request first checks the
 * chosen date range, then starts a history sync whose progress, failure and completion events
 * drive the stored script callback. HistoryStartTime and HistoryEndTime are shared: StartDownLoad
 * sets them and the statistics export later queries with them.
 */
using Chromium.Event;
using Chromium.Remote.Event;
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Data.History;
using WCClient.Code.Common;
namespace WCClient.Forms
{
    /// <summary>
    /// 历史记录
    /// </summary>
    public partial class frmReport : Net.HtmlUI.WinFormium
    {
        #region 窗口

        /// <summary>
        /// Sets up the window in code: it opens maximized and centred, takes its Name and Text from
        /// the same localized id that also keys the history sync, and wires the Load and
        /// FormClosing handlers.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = GetLocalizedText(23672);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = GetLocalizedText(23672);
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmReport_FormClosing);
            this.Load += new System.EventHandler(this.frmReport_Load);
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            // components is disposed only on an explicit Dispose, not when called from a
            // finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void frmReport_Load(object sender, EventArgs e)
        {
            // The form is handed to the dev-tools hook only when AppGlobal allows dev tools.
            if (AppGlobal.DevToolsEnabled())
            {
                global::WindowMessage.pA236lFeZAuo16aZG0.qDF7mjcEHE(this);
            }
        }

        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // AppGlobal's events are static, so they hold a reference to this form; removing the
            // handlers stops a running sync from calling scripts on a closed form.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(this.AppGlobal_HistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(this.AppGlobal_HistrySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(this.AppGlobal_HistorySyncProgress);
            // Cancels with the same localized text that StartDownLoad passes to
            // SynchHistoryData.Start.
            SynchHistoryData.Instance.CancelDownload(GetLocalizedText(23672));
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal message processing is unchanged; the check
            // below only adds behaviour.
            base.WndProc(ref m);
            // Dev tools open only when both the message id and its WParam match the values defined
            // on pA236lFeZAuo16aZG0.
            if (m.Msg == global::WindowMessage.pA236lFeZAuo16aZG0.F1N73Nkk16 && (int)m.WParam == global::WindowMessage.pA236lFeZAuo16aZG0.Dgv7bhAi3j)
            {
                //表示开发者模式开启
                Chromium.ShowDevTools(null);
            }
        }

        internal static string GetLocalizedText(int id)
        {
            // Every key, script fragment and label in this form is fetched through this lookup by
            // integer id, so changing an id changes the text the page or the export receives.
            return (string)global::Helpers.CacheKeyBuilder.DSxib30Tiuu(id);
        }
        #endregion

        #region js

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Sub-frames also raise load-end; only the main frame gets the initial data, so it
                // is injected once per page load.
                if (!e.Frame.IsMain)
                {
                    return;
                }
                JObject data = new JObject();
                data.Add(GetLocalizedText(4586), (string)global::PeeUYownYcmnCR7Gwe.TCdxE95pw1IxSnP2XH.AppTitle);
                data.Add(GetLocalizedText(3900), Config.OperatorID);
                data.Add(GetLocalizedText(3872), (string)Config.OperatorName);
                data.Add(GetLocalizedText(8544), Config.GroupID);
                data.Add(GetLocalizedText(8562), (string)Config.ServerURL);
                data.Add(GetLocalizedText(8584), (string)Config.UploadURL);
                data.Add(GetLocalizedText(8606), (string)Config.FaceURL);
                data.Add(GetLocalizedText(8624), (string)Config.AvatarURL);
                data.Add(GetLocalizedText(8646), (string)Config.Avatar);
                // The role is read from the operator cache under a key built from a prefix plus
                // Config.RoleID; a role that is not cached yields an empty permission string
                // instead of an error.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(GetLocalizedText(11712) + Config.RoleID, "");
                data.Add(GetLocalizedText(11730), role == null ? "" : (string)PermissionHelper.GetOperatorPermissionString(role.permission));
                List<DictionaryItem> dictionary = SettingCacheManager.GetCacheList<DictionaryItem>(GetLocalizedText(8670) + 4, "");
                data.Add(GetLocalizedText(11802), JToken.FromObject(dictionary));
                // Groups and operators are sent as JSON null when the cache returns nothing, so
                // the page must handle a missing list.
                List<OperatorGroupItem> groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                data.Add(GetLocalizedText(36668), groups == null ? null : JToken.FromObject(groups));
                List<SimpleOperatorItem> operators = OperatorCacheManager.GetOperators();
                data.Add(GetLocalizedText(8716), operators == null ? null : JToken.FromObject(operators));
                // The whole object is serialized on one line and wrapped between two script
                // fragments, so the page receives it as a single JSON argument.
                this.ExecuteJavascript(GetLocalizedText(36700) + JsonConvert.SerializeObject(data, Formatting.None) + GetLocalizedText(702));
            }
            catch (Exception ex)
            {
                // Any failure while gathering or sending the data is logged only; the page then
                // gets no initial data.
                LogHelper.Log(GetLocalizedText(36734) + ex.ToString());
            }
        }

        private void ShowDevToolsHandler(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools(null);
        }

        /// <summary>
        /// 下载
        /// </summary>
        private void ExportTable(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The page must pass one JSON string argument; without it, or without both the
                // data key and "filename", nothing happens.
                if (e.Arguments?.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data != null && data[GetLocalizedText(36348)] != null && data["filename"] != null)
                    {
                        string json = data[GetLocalizedText(36348)].ToString();
                        string filename = data["filename"].ToString();

                        // The save dialog is shown on the calling thread, before any work is
                        // started, so cancelling it ends the request with no side effects.
                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = (string)global::SessionStore.gfNwqOOKSLnSKFoWTT.j5FoYysjCB();
                        saveFileDialog.FileName = filename + GetLocalizedText(36362);
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            string savePath = saveFileDialog.FileName;
                            // Turning the JSON into a DataTable and writing the workbook run
                            // through the delegate's asynchronous invoke on a thread-pool thread,
                            // keeping the UI responsive for large tables.
                            new Action(delegate
                            {
                                try
                                {
                                    DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);
                                    bool success = NPOIHelper.DataTableToExcel(dt, savePath, true);
                                    // The result is marshalled back with BeginInvoke only while
                                    // the form still has a live handle; if it was closed during
                                    // the write, the outcome is dropped silently.
                                    if (this.IsHandleCreated && !this.IsDisposed)
                                    {
                                        this.BeginInvoke(new Action(delegate
                                        {
                                            if (success)
                                            {
                                                this.ExecuteJavascript(GetLocalizedText(378826) + (string)global::vt8GGg77CnG5VY2j2L.BkWjmihiHD6XdZBDbY.mX1Uw423Qi() + GetLocalizedText(8204));
                                                // Only a successful export is recorded in the action
                                                // log.
                                                WCClient.Code.SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, GetLocalizedText(378880), "");
                                            }
                                            else
                                            {
                                                this.ExecuteJavascript(GetLocalizedText(378898) + (string)global::vt8GGg77CnG5VY2j2L.BkWjmihiHD6XdZBDbY.Mb4UqaLf4k() + GetLocalizedText(8204));
                                            }
                                        }));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Exceptions on the worker thread are caught here, because
                                    // nothing else observes them; the page then gets neither
                                    // message.
                                    LogHelper.Log(GetLocalizedText(36374) + ex.ToString());
                                }
                            }).BeginInvoke(null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetLocalizedText(36374) + ex.ToString());
            }
        }

        /// <summary>
        /// 历史记录统计
        /// </summary>
        private void LishiTjReport(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data != null && data["filename"] != null)
                    {
                        string filename = data["filename"].ToString();
                        string firstchatoid = CheckData.Check_String(data[GetLocalizedText(36420)]);
                        string firstchatgid = CheckData.Check_String(data[GetLocalizedText(36448)]);
                        string status = CheckData.Check_String(data[GetLocalizedText(24140)]);
                        // number is the 1-based page to fetch next.
                        int number = 1;
                        int pagesize = CheckData.Check_Int(data["pagesize"]);
                        int totalcount = CheckData.Check_Int(data[GetLocalizedText(36496)]);
                        // The first page count comes from the page's own total; for example
                        // totalcount 45 with pagesize 20 gives Math.Ceiling(2.25) = 3.
                        int totalpage = (int)Math.Ceiling(totalcount / (double)pagesize);

                        SaveFileDialog saveFileDialog = new SaveFileDialog();
                        saveFileDialog.Filter = (string)global::SessionStore.gfNwqOOKSLnSKFoWTT.j5FoYysjCB();
                        saveFileDialog.FileName = filename + GetLocalizedText(36362);
                        if (saveFileDialog.ShowDialog() == DialogResult.OK)
                        {
                            // The progress text shows page 1 of the first estimated page count as
                            // soon as a path is chosen.
                            this.ExecuteJavascript(GetLocalizedText(36516) + string.Format((string)global::qjrEMXV1Q6NESqbFHU.PAYlij9aAoZU8RI1uH.QVUWgEhLd9(), 1, totalpage) + GetLocalizedText(8204));
                            string savePath = saveFileDialog.FileName;
                            // dataop sets the export's columns and their order; rows from each
                            // page are copied into it.
                            DataTable dataop = new DataTable();
                            dataop.Columns.Add(GetLocalizedText(36564), typeof(System.String));
                            dataop.Columns.Add(GetLocalizedText(36592), typeof(System.String));
                            dataop.Columns.Add(GetLocalizedText(24140), typeof(System.String));
                            dataop.Columns.Add(GetLocalizedText(15044), typeof(System.String));
                            dataop.Columns.Add(GetLocalizedText(36610), typeof(System.String));
                            dataop.Columns.Add(GetLocalizedText(36626), typeof(System.String));
                            dataop.Columns.Add(GetLocalizedText(36646), typeof(System.String));

                            new Action(delegate
                            {
                                try
                                {
                                    // The worker thread starts with the process default culture,
                                    // so its UI culture is set from the configured language before
                                    // any text is produced.
                                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(Config.GetLngFromKey(WCClient.Properties.Settings.Default.Language));
                                    int rowcount = 0;
                                    bool hasNextPage = true;
                                    DataTable dt = null;
                                    HOperatorLogData logData = new HOperatorLogData();
                                    do
                                    {
                                        // Cleared on each pass so the loop ends unless a later
                                        // page is confirmed below.
                                        hasNextPage = false;
                                        string filter = string.Empty;
                                        List<string> opList = new List<string>();
                                        // firstchatoid is a comma list of operator ids; each id
                                        // that matches a cached operator adds that operator's
                                        // name, wrapped in fixed text, to the filter, and unknown
                                        // ids are skipped.
                                        if (!string.IsNullOrEmpty(firstchatoid))
                                        {
                                            string[] arr2 = firstchatoid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            List<SimpleOperatorItem> sti2 = OperatorCacheManager.GetOperators();
                                            foreach (string s in arr2)
                                            {
                                                SimpleOperatorItem si = sti2.FirstOrDefault(op => op.operatorid == CheckData.Check_Long(s));
                                                if (si != null)
                                                {
                                                    opList.Add(GetLocalizedText(216786) + si.operatorname + GetLocalizedText(584));
                                                }
                                            }
                                        }

                                        // firstchatgid is a comma list of group ids; every cached
                                        // operator in each group is added the same way.
                                        if (!string.IsNullOrEmpty(firstchatgid))
                                        {
                                            string[] arr = firstchatgid.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                                            List<SimpleOperatorItem> sti = OperatorCacheManager.GetOperators();
                                            foreach (string s in arr)
                                            {
                                                List<SimpleOperatorItem> ops = sti.FindAll(op => op.groupid == CheckData.Check_Long(s));
                                                foreach (SimpleOperatorItem item in ops)
                                                {
                                                    opList.Add(GetLocalizedText(216786) + item.operatorname + GetLocalizedText(584));
                                                }
                                            }
                                        }
                                        if (opList.Count > 0)
                                        {
                                            // Operator clauses are joined with one separator and
                                            // wrapped once, giving a single combined condition.
                                            filter = GetLocalizedText(640) + string.Join(GetLocalizedText(14192), opList) + GetLocalizedText(19506);
                                        }
                                        if (!string.IsNullOrEmpty(status))
                                        {
                                            // Status becomes the whole filter when there is no
                                            // operator part, and is otherwise appended with a
                                            // joining fragment.
                                            filter = string.IsNullOrEmpty(filter) ? GetLocalizedText(378984) + status + GetLocalizedText(19626) : filter + GetLocalizedText(378948) + status + GetLocalizedText(19626);
                                        }
                                        // The query uses the range set by the last StartDownLoad,
                                        // not values from this request, and reports the total
                                        // matching row count through rowcount.
                                        dt = logData.GetStateStatisticsDataTable(HistoryStartTime, HistoryEndTime, number, pagesize, ref rowcount, filter);
                                        // The page count is recomputed from the query's own count,
                                        // so the loop follows the stored data; for example
                                        // rowcount 45 with pagesize 20 gives 3 pages.
                                        totalpage = (int)Math.Ceiling(rowcount / (double)pagesize);
                                        if (dt != null && dt.Rows.Count > 0)
                                        {
                                            // The two derived columns are added to each page's
                                            // table so its rows can carry the same column names as
                                            // dataop.
                                            dt.Columns.Add(GetLocalizedText(36626), typeof(System.String));
                                            dt.Columns.Add(GetLocalizedText(36646), typeof(System.String));

                                            // The status value picks one of these five labels by
                                            // position, so it is read as an index from 0 to 4.
                                            string[] op_group = new string[]{
                                            (string)global::AccountService.LabelProvider.UsdAVysNIu(),
                                            (string)global::AccountService.LabelProvider.Xx2cr8e8lK(),
                                            (string)global::AccountService.LabelProvider.HWrc5VILga(),
                                            (string)global::AccountService.LabelProvider.hKAcdR16Zy(),
                                            (string)global::AccountService.LabelProvider.tS7cTScAxr()};
                                            foreach (DataRow dr in dt.Rows)
                                            {
                                                dr[GetLocalizedText(36626)] = op_group[CheckData.Check_Long(dr[GetLocalizedText(24140)])];
                                                // The flag column holds one of two labels depending
                                                // on whether the count column is above zero.
                                                dr[GetLocalizedText(36646)] = CheckData.Check_Int(dr[GetLocalizedText(36610)]) > 0 ? (string)global::AccountService.LabelProvider.OKLcp40siU() : (string)global::AccountService.LabelProvider.z5KcP2UBqv();
                                                // The column is rewritten in place as its own text
                                                // followed by a second column's value between two
                                                // fixed fragments.
                                                dr[GetLocalizedText(15044)] = CheckData.Check_String(dr[GetLocalizedText(15044)]) + GetLocalizedText(640) + CheckData.Check_String(dr[GetLocalizedText(201314)]) + GetLocalizedText(19506);
                                                // ImportRow copies values into dataop by column
                                                // name; columns that dataop lacks are not carried
                                                // over.
                                                dataop.ImportRow(dr);
                                            }
                                        }
                                        number++;
                                        // For example with 3 pages, pages 1, 2 and 3 are fetched;
                                        // after page 3 number becomes 4, which exceeds 3, and the
                                        // loop ends.
                                        if (number <= totalpage)
                                        {
                                            hasNextPage = true;
                                            this.ExecuteJavascript(GetLocalizedText(379010) + string.Format((string)global::qjrEMXV1Q6NESqbFHU.PAYlij9aAoZU8RI1uH.QVUWgEhLd9(), number, totalpage) + GetLocalizedText(8204));
                                        }
                                        // Pauses one second after each page, the last one
                                        // included.
                                        Thread.Sleep(1000);
                                    } while (hasNextPage);

                                    // Maps column names to the header text used in the workbook;
                                    // one entry maps a name to itself.
                                    Dictionary<string, string> replaceCells = new Dictionary<string, string>();
                                    replaceCells.Add(GetLocalizedText(36564), (string)global::jnNJ3ZmWpNfQ5ty4Fx.p5hNsAQ5xC6W3G8s54.QbZ5RbCZ3f());
                                    replaceCells.Add(GetLocalizedText(36592), (string)global::jnNJ3ZmWpNfQ5ty4Fx.p5hNsAQ5xC6W3G8s54.qS35Gs6Del());
                                    replaceCells.Add(GetLocalizedText(36626), (string)global::jnNJ3ZmWpNfQ5ty4Fx.p5hNsAQ5xC6W3G8s54.yLH5QjnCnE());
                                    replaceCells.Add(GetLocalizedText(379068), GetLocalizedText(379068));
                                    replaceCells.Add(GetLocalizedText(36646), (string)global::jnNJ3ZmWpNfQ5ty4Fx.p5hNsAQ5xC6W3G8s54.MXZ5gBuhlN());
                                    bool b = false;
                                    if (dt != null && dt.Rows.Count > 0)
                                    {
                                        b = WCClient.Code.Common.NPOIHelper.PageSaveToXls(savePath, dataop, replaceCells);
                                    }
                                    // This fixed script always runs once the loop finishes, before
                                    // the success or failure message.
                                    this.ExecuteJavascript(GetLocalizedText(379076));
                                    if (b)
                                    {
                                        this.ExecuteJavascript(GetLocalizedText(378826) + (string)global::vt8GGg77CnG5VY2j2L.BkWjmihiHD6XdZBDbY.mX1Uw423Qi() + GetLocalizedText(8204));
                                        WCClient.Code.SynchCommonData.ReportActionLog(EnumActionModule.tjbb, EnumActionKind.none, EnumActionSub.export, GetLocalizedText(378880), "");
                                    }
                                    else
                                    {
                                        this.ExecuteJavascript(GetLocalizedText(378898) + (string)global::vt8GGg77CnG5VY2j2L.BkWjmihiHD6XdZBDbY.Mb4UqaLf4k() + GetLocalizedText(8204));
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.Log(GetLocalizedText(36374) + ex.ToString());
                                }
                            }).BeginInvoke(null, null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetLocalizedText(36374) + ex.ToString());
            }
        }

        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            // searchtype selects the range: 0 is a custom range, 2 is yesterday, 3 and 4 go back 7
            // and 30 days, and any other value keeps the default of today from midnight until now.
            int _type = CheckData.Check_Int(data["searchtype"]);
            DateTime now = DateTime.Now;
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = DateTime.Now;

            if (_type == 0)
            {
                beginTime = CheckData.Check_DateTime(data["begindate"]);
                endTime = CheckData.Check_DateTime(data["enddate"]);
                // A missing, unparsable or reversed custom range falls back to all of today, from
                // 00:00:00 to 23:59:59, rather than being rejected.
                if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                {
                    beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                    endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                }
                else
                {
                    TimeSpan ts = endTime - beginTime;
                    // A custom range over 90 days is refused: the page shows a message and false
                    // tells the caller not to start a sync.
                    if (ts.TotalDays > 90)
                    {
                        this.Chromium.ExecuteJavascript(GetLocalizedText(36802) + (string)global::iUfmqH8PdpP6PZWsjU.T3LOisZIEpHDQM2S2d.ptiFVxDEIx() + GetLocalizedText(8204));
                        return false;
                    }
                }
            }
            else if (_type == 2)
            {
                // If today starts at midnight D, this gives D-1 00:00:00 through D-1 23:59:59.
                beginTime = beginTime.AddDays(-1);
                endTime = beginTime.AddDays(1).AddSeconds(-1);
            }
            else if (_type == 3)
            {
                // Starts at midnight seven days ago and runs until now.
                beginTime = beginTime.AddDays(-7);
            }
            else if (_type == 4)
            {
                // Starts at midnight thirty days ago and runs until now.
                beginTime = beginTime.AddDays(-30);
            }

            return true;
        }

        /// <summary>
        /// 下载
        /// </summary>
        private void Download(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data != null)
                    {
                        DateTime beginTime = DateTime.MinValue, endTime = DateTime.MinValue;
                        // When the range is refused the page already shows a message, so this
                        // returns without a sync or callback.
                        if (VerifyDateTime(data, ref beginTime, ref endTime) == false)
                        {
                            return;
                        }
                        // The page sends the script to run when the sync ends; it is stored for
                        // the event handlers and for the early-return paths of StartDownLoad.
                        CallBackJS = data[GetLocalizedText(36852)].ToString();
                        StartDownLoad(beginTime, endTime);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(GetLocalizedText(36872) + ex.ToString());
            }
        }

        // True only once the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;

        public void StartDownLoad(DateTime begin, DateTime end)
        {
            // The same range as the last completed sync skips the sync and only runs the
            // callback.
            if (historyRangeSynced && HistoryStartTime == begin && HistoryEndTime == end)
            {
                this.Chromium.ExecuteJavascript(CallBackJS);
                return;
            }
            // The range is stored before Start, as the export reads it as its query range, but
            // counts as synced only on completion, so a repeated request after a refused or failed
            // sync runs the sync again.
            historyRangeSynced = false;
            this.HistoryStartTime = begin;
            this.HistoryEndTime = end;
            // Handlers are removed before they are added again below, so repeated downloads never
            // call them more than once per event.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(this.AppGlobal_HistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(this.AppGlobal_HistrySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(this.AppGlobal_HistorySyncProgress);
            bool b = SynchHistoryData.Start(begin, end, GetLocalizedText(23672));
            // When Start refuses, the callback still runs so the page can leave its waiting state;
            // the handlers stay detached.
            if (!b)
            {
                this.Chromium.ExecuteJavascript(CallBackJS);
                return;
            }
            AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(this.AppGlobal_HistorySyncCompleted);
            AppGlobal.HistorySyncFail += new HistorySyncFailHandler(this.AppGlobal_HistrySyncFail);
            AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(this.AppGlobal_HistorySyncProgress);
        }

        private void AppGlobal_HistorySyncProgress(int value, string message)
        {
            // Each progress message is forwarded to the page between the same fragments used for
            // the export progress text; the numeric value is not used.
            this.Chromium.ExecuteJavascript(GetLocalizedText(36516) + message + GetLocalizedText(8204));
        }

        private void AppGlobal_HistrySyncFail(object sender)
        {
            // A failed sync still runs the callback but leaves historyRangeSynced false, so asking
            // again for the same range starts a new sync.
            this.Chromium.ExecuteJavascript(CallBackJS);
        }

        private void AppGlobal_HistorySyncCompleted()
        {
            // Set before the callback runs, so a request for the same range made from the callback
            // is answered without syncing again.
            historyRangeSynced = true;
            this.Chromium.ExecuteJavascript(CallBackJS);
        }
        #endregion
    }
}
