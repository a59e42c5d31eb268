/*
 * Hosts a report page in an embedded Chromium browser and handles three kinds of page request:
 * initial session data, Excel export of table data, and history sync for a date range. When the
 * main frame finishes loading, the form passes operator settings, permissions and the material
 * list to the page's init function. An export request shows a save dialog, writes the file on a
 * background thread and reports the result back on the UI thread. A sync request becomes a date
 * range in VerifyDateTime; StartDownLoad then either runs the stored callback script at once or
 * starts SynchHistoryData and subscribes to the global progress, failure and completion events,
 * which FrmClosing removes again. CallBackJS, the range fields and AppGlobal's synced range are
 * the state these steps share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using Chromium;
using Chromium.WebBrowser;
using WCClient.Code;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.Remote.Event;
using Models = WCClient.Code.Models;
using Common = WCClient.Code.Common;

namespace WCClient.Forms
{
    /// <summary>
    /// 数据统计窗体
    /// </summary>
    public class frmReport : Net.HtmlUI.WinFormium
    {
        #region 窗体样式
        /// <summary>
        /// Container that Dispose releases when it is non-null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds a maximized, centered form and wires the FormClosing and Load handlers, with
        /// layout suspended while the properties are set.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmReport
            // 
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "frmReport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmReport";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmClosing);
            this.Load += new EventHandler(this.Form_Load);
            this.ResumeLayout(false);
        }

        //窗体加载
        private void Form_Load(object sender, EventArgs e)
        {
            // Only these three account IDs get the system-menu entry that WndProc answers by
            // opening DevTools.
            if ((Config.AccountID == 100000) || (Config.AccountID == 100005) || (Config.AccountID == 100162))
            {
                SystemMenuTools.SystemMenuNative.AddSystemMenuItems(this);
            }
        }

        /// <summary>
        /// 窗口即将被关闭时发生
        /// </summary>
        private void FrmClosing(object sender, FormClosingEventArgs e)
        {
            // Detaches the same three handlers that StartDownLoad attaches, so the global events
            // stop calling into this closing form, then cancels the sync under the key that was
            // passed to SynchHistoryData.Start.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(HistorySyncFinish);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(HistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(HistorySyncProgress);
            SynchHistoryData.Instance.CancelDownload("frmReport");
        }
        #endregion
        #region 参数
        /// <summary>
        /// 系统菜单命令消息
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        /// <summary>
        /// 回调函数
        /// </summary>
        private string CallBackJS = "";
        /// <summary>
        /// 记录下载开始时间
        /// </summary>
        public DateTime HistoryStartTime = new DateTime();
        /// <summary>
        /// 记录下载结束时间
        /// </summary>
        public DateTime HistoryEndTime = new DateTime();
        /// <summary>
        /// True only once the sync for HistoryStartTime..HistoryEndTime has completed
        /// </summary>
        private bool historyRangeSynced;
        /// <summary>
        /// The range of the sync this window started; the recorded range widens to it on completion
        /// </summary>
        private DateTime syncBegin = DateTime.MinValue;
        /// <summary>
        /// End of the sync range; syncEnd and syncBegin are set only when SynchHistoryData.Start
        /// succeeds, and HistorySyncFinish reads them.
        /// </summary>
        private DateTime syncEnd = DateTime.MinValue;

        #endregion
        #region 重写方法
        /// <summary>
        /// 自定义窗体消息处理
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            // Base processing runs first so normal system commands still work; the check below
            // only adds DevTools for the custom menu item id.
            base.WndProc(ref m);

            if (m.Msg == WM_SYSCOMMAND && m.WParam.ToInt32() == SystemMenuTools.SystemMenuNative.MenuItemId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        /// <summary>
        /// 窗口关闭
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Opens the form's developer tools when the page calls this handler.
        /// </summary>
        private void handleShowDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools();
        }

        /// <summary>
        /// 加载完成事件，传输数据
        /// </summary>
        private void handleLoadOver(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Loads in subframes are ignored, so the init call runs once for each main-page
                // load and not once for each iframe.
                if (e.Frame.IsMain == false) return;

                JObject data = new JObject();

                data.Add("appID", global::AppContext.AppSettings.AppTitle);
                data.Add("operatorId", Config.OperatorID);
                data.Add("operator", Config.OperatorName);
                data.Add("groupId", Config.GroupID);
                data.Add("serverUrl", Config.ServerURL);
                data.Add("uploadUrl", Config.UploadURL);
                data.Add("faceUrl", Config.FaceURL);
                data.Add("avatarUrl", Config.AvatarURL);
                data.Add("avatar", Config.Avatar);

                // The role is looked up in the operator cache under the role code plus
                // Config.RoleID; if nothing is cached, permissionCode is sent as an empty string.
                Models.RoleItem role = OperatorCacheManager.GetCacheModel<Models.RoleItem>(CacheCode.operatorData_role.ToString() + Config.RoleID, "");
                data.Add("permissionCode", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));

                List<Models.DictionaryItem> materials = SettingCacheManager.GetCacheList<Models.DictionaryItem>(SettingCode.DataType.material.ToString(), "");
                data.Add("materielInfo", JToken.FromObject(materials));
                // The object is serialized without indentation and placed in the script as the
                // only argument of the page's init function, so the page receives it as an object
                // literal.
                this.ExecuteJavascript(ExcuteMethod.REPORT_INIT_METHOD_NAME + "(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                // Any failure, such as a cache read or serialization error, is only logged, and
                // the page then gets no init call.
                Common.LogHelper.Log("交互数据给JS失败。" + ex.ToString());
            }
        }

        /// <summary>
        /// 导出数据
        /// </summary>
        private void handleGetReportData(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The page passes one JSON string; without it, or without both the json and
                // filename keys, the request ends with no message.
                if (e.Arguments == null || e.Arguments.Length == 0) return;

                JObject data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (data == null || data["json"] == null || data["filename"] == null) return;

                string json = data["json"].ToString();
                string filename = data["filename"].ToString();
                SaveFileDialog dFiile = new SaveFileDialog();
                dFiile.Filter = "Excel文件(*.xlsx)|*.xlsx";
                dFiile.FileName = filename + ".xlsx";
                // result is true when the user cancels, so the export stops there; otherwise
                // filename becomes the full path chosen in the dialog.
                bool result = !(dFiile.ShowDialog() == System.Windows.Forms.DialogResult.OK);
                if (result) return;
                filename = dFiile.FileName;

                // Converting the JSON to a DataTable and writing the file run off the UI thread,
                // and the captured json and filename are their only inputs.
                Action export = new Action(delegate () {
                    try
                    {
                        DataTable dt = JsonConvert.DeserializeObject<DataTable>(json);
                        bool success = Common.NPOIHelper.DataTableToExcel(dt, filename, true);
                        // The outcome is marshalled to the UI thread with BeginInvoke, and it is
                        // skipped if the form was closed or lost its handle during the export.
                        if (this.IsHandleCreated && !this.IsDisposed) {
                            this.BeginInvoke(new Action(delegate () {
                                if (success)
                                {
                                    this.ExecuteJavascript(ExcuteMethod.REPORT_EXPORT_METHOD_NAME + "('导出成功');");
                                }
                                else
                                {
                                    this.ExecuteJavascript("alert('导出失败');");
                                }
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        Common.LogHelper.Log("导出数据失败：" + ex.ToString());
                    }
                });
                // Starts the delegate on a thread-pool thread and returns without waiting; errors
                // inside the delegate are caught and logged there.
                export.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                Common.LogHelper.Log("导出数据失败：" + ex.ToString());
            }
        }

        /// <summary>
        /// 同步历史数据
        /// </summary>
        private void handleSysnHistory(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0) return;

                JObject data = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());

                if (data == null) return;
                DateTime startTime = DateTime.MinValue;
                DateTime endTime = DateTime.MinValue;

                // False means a custom range longer than 90 days, for which an alert has already
                // been shown, so no sync starts and no callback runs.
                if (!(this.VerifyDateTime(data, ref startTime, ref endTime)))
                {
                    return;
                }
                // The callback script is stored before the download starts because every path
                // through StartDownLoad, and later the failure and completion handlers, runs it;
                // if the key is missing, ToString throws and the catch below logs it.
                this.CallBackJS = data[AppDelegate.CALLBACK_METHOD_NAME].ToString();
                this.StartDownLoad(startTime, endTime);
            }
            catch (Exception ex)
            {
                Common.LogHelper.Log("同步历史数据失败：" + ex.ToString());
            }
        }

        /// <summary>
        /// 验证开始时间和结束时间的有效性
        /// </summary>
        /// <param name="data">参数内容</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>验证时间结果</returns>
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            // downLoad stays true for every type except a custom range longer than 90 days.
            bool downLoad = true;
            int type = Common.CheckData.Check_Int(data["type"]);
            DateTime now = DateTime.Now;
            // These defaults cover types with no case below, such as 1: from today's midnight to
            // the current moment.
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = DateTime.Now;
            switch (type)
            {
                case 0:          //自定义日期
                    beginTime = Common.CheckData.Check_DateTime(data[ReportKey.beginTime]);
                    endTime = Common.CheckData.Check_DateTime(data[ReportKey.endTime]);
                    /*日期无效时默认取当天*/
                    if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                    {
                        beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else
                    {
                        // For example, a start at midnight and an end 91 days later give a
                        // TotalDays of 91, which is over the limit; exactly 90 days is still
                        // allowed.
                        TimeSpan timeing = endTime - beginTime;
                        if (timeing.TotalDays > 90)
                        {
                            this.Chromium.ExecuteJavascript("alert('最多只能下载90天的数据');");
                            downLoad = false;
                        }
                    }
                    break;
                case 2:               //昨天
                    beginTime = beginTime.AddDays(-1);
                    // Traced: begin becomes yesterday at 00:00:00, and end is begin plus one day
                    // minus one second, which is yesterday at 23:59:59.
                    endTime = beginTime.AddDays(1).AddSeconds(-1);
                    break;
                case 3:       //近七天
                    // Goes back seven days from today's midnight while end stays at the current
                    // moment, so the range covers seven full days plus today so far.
                    beginTime = beginTime.AddDays(-7);
                    break;
                case 4:         //近三十天
                    // Goes back thirty days from today's midnight, and end again stays at the
                    // current moment.
                    beginTime = beginTime.AddDays(-30);
                    break;
                default:
                    break;
            }

            return downLoad;
        }

        /// <summary>
        /// 检查需要下载的统计数据
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        public void StartDownLoad(DateTime begin, DateTime end)
        {
            //与当前下载的开始时间和结束时间一样时直接回调
            if (historyRangeSynced && begin == this.HistoryStartTime && end == this.HistoryEndTime)
            {
                // The range matches this form's last completed sync, so the callback runs at once
                // and SynchHistoryData is not called.
                this.Chromium.Browser.GetFrame("").ExecuteJavaScript(CallBackJS);
                return;
            }
            // The range is recorded before the sync starts. A later request for the same range
            // gets its callback at once only after this sync has completed.
            historyRangeSynced = false;
            this.HistoryStartTime = begin;
            this.HistoryEndTime = end;

            //已下载过且距上次同步完成不足三分钟，不再重新下载
            if (AppGlobal.SyncHistoryMinTime != DateTime.MinValue && AppGlobal.SyncHistoryMaxTime != DateTime.MinValue
                && AppGlobal.SyncHistoryMinTime <= begin && end <= AppGlobal.SyncHistoryMaxTime
                && AppGlobal.LastSyncCompleteTime.AddMinutes(3) > DateTime.Now)
            {
                // For example, if the last sync finished at 10:00, a request at 10:02 whose start
                // is not earlier than SyncHistoryMinTime and whose end is not later than
                // SyncHistoryMaxTime is answered from the existing data. At
                // 10:03 it downloads again.
                this.Chromium.Browser.GetFrame("").ExecuteJavaScript(CallBackJS);
                return;
            }

            // The handlers are removed before Start so a repeated request never subscribes them
            // twice, and they are added again only when a download actually starts.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(HistorySyncFinish);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(HistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(HistorySyncProgress);
            bool IsSuceed = SynchHistoryData.Start(begin, end, "frmReport");
            if (IsSuceed)
            {
                AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(HistorySyncFinish);
                AppGlobal.HistorySyncFail += new HistorySyncFailHandler(HistorySyncFail);
                AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(HistorySyncProgress);
                syncBegin = begin;
                syncEnd = end;
            }
            else
            {
                // When Start returns false, no events will arrive, so the callback runs at once
                // and the page is not left waiting.
                this.Chromium.Browser.GetFrame("").ExecuteJavaScript(CallBackJS);
            }
        }

        /// <summary>
        /// 统计历史数据进度
        /// </summary>
        /// <param name="index">当前下载页</param>
        private void HistorySyncProgress(int index,string HistoryDate)
        {
            // HistoryDate is put between single quotes in the script, so each progress event
            // passes it to the page's download function as a string.
            this.Chromium.ExecuteJavascript(ExcuteMethod.REPORT_DOWNLOAD_METHOD_NAME + "('" + HistoryDate + "');");
        }

        /// <summary>
        /// 统计历史数据失败
        /// </summary>
        private void HistorySyncFail(object isSuceed)
        {
            // A failed sync runs the same callback as success but leaves the recorded range and
            // historyRangeSynced unchanged, so the first shortcut in StartDownLoad does not answer
            // a repeat of this range.
            this.Chromium.Browser.GetFrame("").ExecuteJavaScript(CallBackJS);
        }

        /// <summary>
        /// 历史数据完成
        /// </summary>
        private void HistorySyncFinish()
        {
            // The recorded range only ever widens, and only to a range whose sync has completed.
            // For example, a stored minimum of the 5th and a sync from the 3rd give a new minimum
            // of the 3rd.
            if (AppGlobal.SyncHistoryMinTime == DateTime.MinValue || syncBegin < AppGlobal.SyncHistoryMinTime)
            {
                AppGlobal.SyncHistoryMinTime = syncBegin;
            }
            if (AppGlobal.SyncHistoryMaxTime == DateTime.MinValue || syncEnd > AppGlobal.SyncHistoryMaxTime)
            {
                AppGlobal.SyncHistoryMaxTime = syncEnd;
            }
            // Set only here, after the global range has widened, so the first shortcut in
            // StartDownLoad answers only for a range whose sync has finished.
            historyRangeSynced = true;
            this.Chromium.Browser.GetFrame("").ExecuteJavaScript(CallBackJS);
        }
    }
}
