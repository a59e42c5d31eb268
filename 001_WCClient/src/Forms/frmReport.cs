/*
 * Code-behind for a Chromium-hosted report window, called from page JavaScript through V8
 * handlers. btnDownload_Click turns the page's date selection into a range through VerifyDateTime
 * and hands it to StartDownLoad. StartDownLoad either reuses history already synced or starts a
 * shared sync under the key "frmMain". The AppGlobal sync events report progress, failure or
 * completion, and each of them ends by running the stored CallBackJS in the "HideReportExport"
 * frame. btnExcel_Click saves page-supplied table JSON as an Excel file on a background delegate.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Chromium.WebBrowser;
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using App.SystemMenu;
using Common = WCClient.Code.Common;
using Config = WCClient.Code.Config;

namespace WCClient.Forms
{
    public partial class frmReport : Net.HtmlUI.WinFormium
    {
        private void btnExcel_Click(object sender, CfrV8HandlerExecuteEventArgs e1)
        {
            try
            {
                if (e1.Arguments == null || e1.Arguments.Length == 0)
                    return;
                // The first argument must be a JSON object carrying both "json" (the table rows)
                // and "filename" (the suggested name). The method returns silently if either is
                // missing.
                JObject data = JsonConvert.DeserializeObject<JObject>(e1.Arguments[0].ToString());
                if (data == null)
                    return;
                if (data["json"] == null || data["filename"] == null)
                    return;
                string json = data["json"].ToString();
                string name = data["filename"].ToString();
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.Filter = DialogProvider.AccountService.ujgwhHdRMF();
                saveFileDialog.FileName = name + ".xls";
                if (saveFileDialog.ShowDialog() != DialogResult.OK)
                    return;
                string filename = saveFileDialog.FileName;
                // The conversion and write run on a thread-pool delegate so the UI stays
                // responsive. Any exception there is caught and logged, because nothing else
                // observes the asynchronous call.
                new Action(delegate()
                {
                    try
                    {
                        DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);
                        bool success = Common.NPOIHelper.DataTableToExcel(dt, filename, true);
                        // The form may have closed while the file was being written. Without this
                        // check, BeginInvoke would throw on a destroyed handle.
                        if (!this.IsHandleCreated || this.IsDisposed)
                            return;
                        // The notice is marshalled back to the UI thread before the page's
                        // JavaScript is called.
                        this.BeginInvoke(new Action(delegate()
                        {
                            if (success)
                                this.ExecuteJavascript("showNoticeInfo('" + AppContextProvider.RuntimeHelper.dQwJjg0pmQ() + "','success')");
                            else
                                this.ExecuteJavascript("showNoticeInfo('" + AppContextProvider.RuntimeHelper.mlTG10Q3OU() + "','error')");
                        }));
                    }
                    catch (Exception ex)
                    {
                        Common.LogHelper.Log("报表导出出错：" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                Common.LogHelper.Log("报表导出出错：" + ex.ToString());
            }
        }

        private void btnDevTools_Click(object sender, CfrV8HandlerExecuteEventArgs e1)
        {
            this.ShowDevTools();
        }

        /// <summary>
        /// Returns false only when a custom range spans more than 90 days. In that case the page
        /// gets an error notice and the caller abandons the download. Every other path returns true
        /// with a usable range.
        /// </summary>
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            bool result = true;
            int selectindex = Common.CheckData.Check_Int(data["selectindex"]);
            DateTime nowTime = DateTime.Now;
            // The default applies to any index not matched below, such as 1: today's midnight up
            // to the current moment.
            beginTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, 0, 0, 0);
            endTime = DateTime.Now;
            bool isCustom = selectindex == 0;
            bool isYesterday = selectindex == 2;
            bool isWeek = selectindex == 3;
            bool isMonth = selectindex == 4;
            if (isCustom)
            {
                beginTime = Common.CheckData.Check_DateTime(data["startTime"]);
                endTime = Common.CheckData.Check_DateTime(data["endTime"]);
                // A missing or unparsable date, or an end before the start, falls back silently to
                // the whole of today (00:00:00 to 23:59:59) instead of failing.
                if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                {
                    beginTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, 0, 0, 0);
                    endTime = new DateTime(nowTime.Year, nowTime.Month, nowTime.Day, 23, 59, 59);
                }
                else
                {
                    TimeSpan result2 = endTime - beginTime;
                    // The limit is measured in fractional days. Day 1 00:00 to day 91 00:00 is
                    // exactly 90 days and passes, while one second more is rejected.
                    bool result1 = result2.TotalDays > 90;
                    if (result1)
                    {
                        this.Chromium.ExecuteJavascript("showNoticeInfo('" + Session.SessionProvider.fq67vDhW7t() + "','error')");
                        result = false;
                    }
                }
            }
            else if (isYesterday)
            {
                beginTime = beginTime.AddDays(-1);
                // Yesterday covers one whole day. If today starts at midnight on day 10, the range
                // is day 9 00:00:00 to day 9 23:59:59.
                endTime = beginTime.AddDays(1).AddSeconds(-1);
            }
            else if (isWeek)
                beginTime = beginTime.AddDays(-7);
            else if (isMonth)
                beginTime = beginTime.AddDays(-30);
            return result;
        }
        /// <summary>
        /// The JavaScript the page asked to run once data is ready. Every outcome of StartDownLoad
        /// and of the sync events executes it.
        /// </summary>
        string CallBackJS = "";
        /// <summary>
        /// These hold the range of the sync actually started, so that completion widens the cached
        /// bounds with that range and not with a later request.
        /// </summary>
        private DateTime syncBegin = DateTime.MinValue;
        private DateTime syncEnd = DateTime.MinValue;
        // True only once the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;
        private void btnDownload_Click(object sender, CfrV8HandlerExecuteEventArgs e1)
        {
            try
            {
                if (e1.Arguments == null || e1.Arguments.Length == 0)
                    return;
                JObject data = JsonConvert.DeserializeObject<JObject>(e1.Arguments[0].ToString());
                bool result = data == null;
                if (result)
                    return;
                DateTime beginTime = DateTime.MinValue;
                DateTime endTime = DateTime.MinValue;
                bool result1 = !this.VerifyDateTime(data, ref beginTime, ref endTime);
                if (result1)
                    return;
                // The callback is stored only after the range passes validation. A rejected
                // request therefore leaves the previous callback in place.
                CallBackJS = data["callback"].ToString();
                StartDownLoad(beginTime, endTime);
            }
            catch (Exception ex)
            {
                Common.LogHelper.Log("下载报表出错：" + ex.ToString());
            }
        }

        public void StartDownLoad(DateTime begin, DateTime end)
        {
            // The callback runs at once if the same range was requested before and its sync
            // completed.
            if (historyRangeSynced && begin == HistoryStartTime && end == HistoryEndTime)
            {
                this.Chromium.Browser.GetFrame("HideReportExport").ExecuteJavaScript(CallBackJS);
                return;
            }
            // The flag is cleared before the new range is recorded, so a completion of an earlier
            // sync cannot mark this range as done until AppGlobal_SyncHistoryCompleted runs.
            historyRangeSynced = false;
            HistoryStartTime = begin;
            HistoryEndTime = end;
            // Data already synced is reused when the cached start covers the requested start and
            // the cached end covers the requested end and the last sync finished under 3 minutes ago.
            if (WCClient.Code.AppGlobal.SyncHistoryMinTime != DateTime.MinValue && WCClient.Code.AppGlobal.SyncHistoryMaxTime != DateTime.MinValue &&
                WCClient.Code.AppGlobal.SyncHistoryMinTime <= begin && WCClient.Code.AppGlobal.SyncHistoryMaxTime >= end &&
                WCClient.Code.AppGlobal.LastSyncCompleteTime.AddMinutes(3) > DateTime.Now)
            {
                this.Chromium.Browser.GetFrame("HideReportExport").ExecuteJavaScript(CallBackJS);
                return;
            }
            // Handlers are removed before Start so that repeated downloads never stack duplicate
            // subscriptions on the static events.
            WCClient.Code.AppGlobal.HistorySyncCompleted -= new WCClient.Code.HistorySyncCompletedHandler(AppGlobal_SyncHistoryCompleted);
            WCClient.Code.AppGlobal.HistorySyncFail -= new WCClient.Code.HistorySyncFailHandler(AppGlobal_SyncHistorySyncFail);
            WCClient.Code.AppGlobal.HistorySyncProgress -= new WCClient.Code.HistorySyncProgressHandler(AppGlobal_SyncHistorySyncProgress);
            // "frmMain" is the key that frmMain_FormClosing passes to CancelDownload. Because
            // InitializeComponent also names the form "frmMain", both uses must stay in step.
            bool result = WCClient.Code.SynchHistoryData.Start(begin, end, "frmMain");
            if (result)
            {
                WCClient.Code.AppGlobal.HistorySyncCompleted += new WCClient.Code.HistorySyncCompletedHandler(AppGlobal_SyncHistoryCompleted);
                WCClient.Code.AppGlobal.HistorySyncFail += new WCClient.Code.HistorySyncFailHandler(AppGlobal_SyncHistorySyncFail);
                WCClient.Code.AppGlobal.HistorySyncProgress += new WCClient.Code.HistorySyncProgressHandler(AppGlobal_SyncHistorySyncProgress);
                syncBegin = begin;
                syncEnd = end;
            }
            else
            {
                // When no sync is started, the page callback still runs, so the page never waits
                // forever.
                this.Chromium.Browser.GetFrame("HideReportExport").ExecuteJavaScript(CallBackJS);
            }
        }
        private void AppGlobal_SyncHistorySyncProgress(int value, string progress)
        {
            // The progress text is inserted inside single quotes in the JavaScript call.
            this.Chromium.ExecuteJavascript("SetReportProgress('" + progress + "')");
        }

        private void AppGlobal_SyncHistorySyncFail(object value)
        {
            this.Chromium.Browser.GetFrame("HideReportExport").ExecuteJavaScript(CallBackJS);
        }

        private void AppGlobal_SyncHistoryCompleted()
        {
            // The cached bounds only ever widen, and only once a started sync has completed.
            if (syncBegin != DateTime.MinValue && (WCClient.Code.AppGlobal.SyncHistoryMinTime == DateTime.MinValue || syncBegin < WCClient.Code.AppGlobal.SyncHistoryMinTime))
                WCClient.Code.AppGlobal.SyncHistoryMinTime = syncBegin;
            // Example: cached days 1..10 plus a synced range 5..15 gives 1..15. The minimum stays
            // at 1 because 5 is not earlier than it.
            if (syncEnd != DateTime.MinValue && (WCClient.Code.AppGlobal.SyncHistoryMaxTime == DateTime.MinValue || syncEnd > WCClient.Code.AppGlobal.SyncHistoryMaxTime))
                WCClient.Code.AppGlobal.SyncHistoryMaxTime = syncEnd;
            historyRangeSynced = true;
            this.Chromium.Browser.GetFrame("HideReportExport").ExecuteJavaScript(CallBackJS);
        }

        private void frmReport_Load(object sender, EventArgs e)
        {
            // The extra system-menu item is added only for these three account IDs.
            if (Config.AccountID != 100000 && Config.AccountID != 100005 && Config.AccountID != 100162)
                return;
            SystemMenuHelper.AddMenuItems(this);
        }
        /// <summary>
		/// 接收到Windows消息
		/// </summary>
		protected override void WndProc(ref Message m)
        {
            // Normal message handling runs first. Afterwards, only the custom system-menu command
            // opens the developer tools.
            base.WndProc(ref m);
            if (m.Msg == SystemMenuHelper.WmSysCommand && (int)m.WParam == SystemMenuHelper.CustomItemId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        private void webBrowser1_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Sub-frames such as "HideReportExport" also raise LoadEnd. The configuration is
                // pushed only once the main page has loaded.
                if (!e.Frame.IsMain)
                    return;
                JObject config = new JObject();
                config.Add("AppTitle", AppSettingsHost.IconProvider.AppTitle);
                config.Add("OperatorName", Config.OperatorName);
                config.Add("groyd", Config.OperatorID);
                config.Add("Avatar", Config.Avatar);
                config.Add("GroupId", Config.GroupID);
                WCClient.Code.Models.RoleItem roleItem = WCClient.Code.OperatorCacheManager.GetCacheModel<WCClient.Code.Models.RoleItem>("RoleItem" + Config.RoleID, "");
                // The role name is sent as an empty string when no cached role matches
                // Config.RoleID.
                config.Add("RoleName", roleItem == null ? "" : WCClient.Code.PermissionHelper.GetOperatorPermissionString(roleItem.permission));
                config.Add("SerUrl", Config.ServerURL);
                config.Add("UploadUrl", Config.UploadURL);
                config.Add("FaceURL", Config.FaceURL);
                config.Add("AvatarURL", Config.AvatarURL);

                List<WCClient.Code.Models.DictionaryItem> list = WCClient.Code.SettingCacheManager.GetCacheList<WCClient.Code.Models.DictionaryItem>("DictionaryItem" + 4, "");
                // The dictionary list cached under "DictionaryItem4" is exposed to the page as
                // "Table5".
                config.Add("Table5", JToken.FromObject(list));
                this.ExecuteJavascript("setConfig(" + Newtonsoft.Json.JsonConvert.SerializeObject(config, Newtonsoft.Json.Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                Common.LogHelper.Log("报表页面加载结束调用出错：" + ex.ToString());
            }
        }

        private void frmMain_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detaching from the static events stops them from calling into this closed form. Any
            // running download registered under "frmMain" is then cancelled.
            WCClient.Code.AppGlobal.HistorySyncCompleted -= new WCClient.Code.HistorySyncCompletedHandler(AppGlobal_SyncHistoryCompleted);
            WCClient.Code.AppGlobal.HistorySyncFail -= new WCClient.Code.HistorySyncFailHandler(AppGlobal_SyncHistorySyncFail);
            WCClient.Code.AppGlobal.HistorySyncProgress -= new WCClient.Code.HistorySyncProgressHandler(AppGlobal_SyncHistorySyncProgress);
            WCClient.Code.SynchHistoryData.Instance.CancelDownload("frmMain");
        }
        protected override void Dispose(bool disposing)
        {
            // ResourceHolder is disposed only on an explicit Dispose call, not when the finalizer
            // runs, and only if it was created.
            if (disposing && ResourceHolder != null)
            {
                ResourceHolder.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Only Load and FormClosing are wired here. The V8 button handlers and webBrowser1_LoadEnd
        /// are bound elsewhere.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "frmMain";
            this.Text = "防伪追溯检测平台";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmReport_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmMain_FormClosing);
            this.ResumeLayout(false);
        }
    }
}
