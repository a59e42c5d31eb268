/*
 * Runs a Chromium-hosted report window. Page script calls handlers here to export a table to an
 * .xlsx file, query history for a date range and open developer tools, and the window sends
 * operator info to the page after each main-frame load. A history query goes QueryHistory →
 * VerifyDateTime → StartDownLoad. StartDownLoad either runs the page callback stored in CallBackJS
 * at once or starts a SynchHistoryData sync, whose completed, fail and progress events come back
 * through AppGlobal. The callback must be stored before StartDownLoad runs, and closing the form
 * detaches the events and cancels the download.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;

using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Controls;

namespace WCClient.Forms
{
    public partial class frmReport : WinFormium
    {
        private void frmReport_Load(object sender, EventArgs e)
        {
            // 指定账号开启调试工具
            if (Config.AccountID == 100005 || Config.AccountID == 100000 || Config.AccountID == 100162)
            {
                ChromeDevelopTools.SetDefaultDebug(this);
            }
        }

        /// <summary>
        /// 导出表格数据到Excel
        /// </summary>
        private void ExportExcel(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // Page script passes one JSON string whose "json" member holds data that can be
                // deserialized into a DataTable and whose "filename" member holds the suggested
                // name without an extension; with no argument or either member missing, nothing
                // happens.
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null || data["json"] == null || data["filename"] == null)
                {
                    return;
                }
                string json = data["json"].ToString();
                string fileName = data["filename"].ToString();
                SaveFileDialog dialog = new SaveFileDialog();
                dialog.Filter = "Excel文件|*.xlsx";
                // A filename of report gives report.xlsx as the default name in the dialog.
                dialog.FileName = fileName + ".xlsx";
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // The path is read here on the UI thread, so the background export needs only the
                // captured path and JSON string.
                string savePath = dialog.FileName;
                // Deserializing and writing run off the UI thread through the delegate's
                // BeginInvoke, so the window stays responsive during large exports; the outer
                // catch does not cover this work, hence the inner one.
                Action export = () =>
                {
                    try
                    {
                        DataTable table = JsonConvert.DeserializeObject<DataTable>(json);
                        bool success = NPOIHelper.DataTableToExcel(table, savePath, true);
                        // The window may have closed while the file was being written; BeginInvoke
                        // needs a live handle, so in that case the result is dropped.
                        if (!this.IsHandleCreated || this.IsDisposed)
                        {
                            return;
                        }
                        this.BeginInvoke(new Action(() =>
                        {
                            if (success)
                            {
                                ExecuteJavascript("showSuccess('" + "导出成功" + "')");
                            }
                            else
                            {
                                ExecuteJavascript("showError('" + "导出失败" + "')");
                            }
                        }));
                    }
                    catch (Exception ex)
                    {
                        // Failures here are only logged; the page gets neither a success nor an
                        // error message.
                        LogHelper.Log("导出Excel异常" + ex.ToString());
                    }
                };
                export.BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("导出Excel异常" + ex.ToString());
            }
        }

        private void QueryHistory(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments == null || e.Arguments.Length == 0)
                {
                    return;
                }

                // The argument is a JSON object carrying btype, optional begin and end, and
                // callback, the script to run once data is ready.
                JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                if (data == null)
                {
                    return;
                }
                DateTime beginTime = DateTime.MinValue, endTime = DateTime.MinValue;
                bool success = VerifyDateTime(data, ref beginTime, ref endTime);
                // A range over 90 days returns here, with the error already shown by
                // VerifyDateTime.
                if (!success)
                {
                    return;
                }
                // This is stored before the download starts because every StartDownLoad branch and
                // every sync event handler runs this script.
                this.CallBackJS = data["callback"].ToString();
                StartDownLoad(beginTime, endTime);
            }
            catch (Exception ex)
            {
                LogHelper.Log("报表弹出异常" + ex.ToString());
            }
        }

        // True only once the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;
        // The range of the sync this window started; the cached bounds widen to it on completion.
        private DateTime syncBegin = DateTime.MinValue;
        private DateTime syncEnd = DateTime.MinValue;

        /// <summary>
        /// 下载本地历史数据
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        public void StartDownLoad(DateTime begin, DateTime end)
        {
            // Same range as the previous request, once its sync has completed: no new sync is
            // started and the page callback runs at once.
            if (historyRangeSynced && begin == HistoryStartTime && end == HistoryEndTime)
            {
                (this.Chromium.Browser.GetFrame("mainFrame")).ExecuteJavaScript(CallBackJS);
                return;
            }
            historyRangeSynced = false;
            HistoryStartTime = begin;
            HistoryEndTime = end;
            // Reuses earlier data when a range was recorded, its start is at or before begin, its
            // end is at or after end, and the last sync completed under 3 minutes ago. Completed at
            // 10:00, a request at 10:02 reuses it and one at 10:03 does not.
            if (AppGlobal.SyncHistoryMinTime != DateTime.MinValue && AppGlobal.SyncHistoryMaxTime != DateTime.MinValue
                && AppGlobal.SyncHistoryMinTime <= begin && AppGlobal.SyncHistoryMaxTime >= end
                && AppGlobal.LastSyncCompleteTime.AddMinutes(3) > DateTime.Now)
            {
                (this.Chromium.Browser.GetFrame("mainFrame")).ExecuteJavaScript(CallBackJS);
                return;
            }
            // Detaching first keeps a repeated query from adding a second copy of each handler,
            // which would run the callback twice per event.
            AppGlobal.HistorySyncCompleted -= OnHistorySyncCompleted;
            AppGlobal.HistorySyncFail -= OnHistorySyncFail;
            AppGlobal.HistorySyncProgress -= OnHistorySyncProgress;
            // When Start returns false no sync began, so the page callback runs right away instead
            // of waiting for events.
            if (SynchHistoryData.Start(begin, end, "正在查询本地历史数据"))
            {
                AppGlobal.HistorySyncCompleted += OnHistorySyncCompleted;/// 下载完成时回调
                AppGlobal.HistorySyncFail += OnHistorySyncFail;/// 下载失败时回调
                AppGlobal.HistorySyncProgress += OnHistorySyncProgress;/// 下载进度回调
                // These are recorded only for a started sync, so OnHistorySyncCompleted widens the
                // cached bounds to this request.
                syncBegin = begin;
                syncEnd = end;
            }
            else
            {
                (this.Chromium.Browser.GetFrame("mainFrame")).ExecuteJavaScript(CallBackJS);
            }
        }

        private void OnHistorySyncProgress(int progress, string message)
        {
            // Each progress message is shown through the page's loading function as a
            // single-quoted string.
            this.Chromium.ExecuteJavascript("loading('" + message + "')");
        }

        /// <summary>
        /// On failure the callback still runs so the page stops waiting; historyRangeSynced stays
        /// false, so the same range syncs again on the next request.
        /// </summary>
        private void OnHistorySyncFail(object error)
        {
            (this.Chromium.Browser.GetFrame("mainFrame")).ExecuteJavaScript(CallBackJS);
        }

        private void OnHistorySyncCompleted()
        {
            // Widens the recorded range only once a started sync has completed; MinValue means
            // nothing is recorded yet.
            if (AppGlobal.SyncHistoryMinTime == DateTime.MinValue || syncBegin < AppGlobal.SyncHistoryMinTime)
            {
                // Example: a recorded range of 08:00–12:00 and a completed sync of 06:00–10:00
                // give a recorded range of 06:00–12:00.
                AppGlobal.SyncHistoryMinTime = syncBegin;
            }
            if (AppGlobal.SyncHistoryMaxTime == DateTime.MinValue || syncEnd > AppGlobal.SyncHistoryMaxTime)
            {
                AppGlobal.SyncHistoryMaxTime = syncEnd;
            }
            historyRangeSynced = true;
            (this.Chromium.Browser.GetFrame("mainFrame")).ExecuteJavaScript(CallBackJS);
        }

        /// <summary>
        /// 自定义处理界面退出时的操作
        /// </summary>
        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detaching stops events from reaching a closed window, and the cancel uses the same
            // label that was passed to SynchHistoryData.Start.
            AppGlobal.HistorySyncFail -= OnHistorySyncFail;
            AppGlobal.HistorySyncCompleted -= OnHistorySyncCompleted;
            AppGlobal.HistorySyncProgress -= OnHistorySyncProgress;
            SynchHistoryData.Instance.CancelDownload("正在查询本地历史数据");
        }

        private void ShowDevToolsHandler(object sender, CfrV8HandlerExecuteEventArgs args)
        {
            // This is bound to page script so the page can open the developer tools itself.
            base.ShowDevTools();
        }

        private void Chromium_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframe loads are skipped so setInfo runs once per main page load.
                if (!e.Frame.IsMain)
                {
                    return;
                }
                JObject obj = new JObject();
                obj.Add("appTitle", WCClient.Code.AppGlobal.AppTitle);
                obj.Add("operatorid", Config.OperatorID);
                obj.Add("username", Config.OperatorName);
                obj.Add("groupid", Config.GroupID);
                obj.Add("serverURL", Config.ServerURL);
                obj.Add("uploadURL", Config.UploadURL);
                obj.Add("faceURL", WCClient.Code.Config.FaceURL);
                obj.Add("avatarURL", WCClient.Code.Config.AvatarURL);
                obj.Add("avatar", WCClient.Code.Config.Avatar);
                // Permission is an empty string when no role item is cached for the operator's
                // RoleID.
                RoleItem roleItem = WCClient.Code.OperatorCacheManager.GetCacheModel<RoleItem>("roleitem" + WCClient.Code.Config.RoleID, "");
                obj.Add("permission", roleItem == null ? "" : WCClient.Code.PermissionHelper.GetOperatorPermissionString(roleItem.permission));/// 操作员角色权限
                // Dictionary entries cached under the key wcdictionary4 go to the page as the
                // imalarmconfig array.
                List<DictionaryItem> listDict = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>("wcdictionary" + 4.ToString(), "");
                obj.Add("imalarmconfig", Newtonsoft.Json.Linq.JToken.FromObject(listDict));
                ExecuteJavascript("setInfo(" + JsonConvert.SerializeObject(obj, Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log("报表弹出异常 " + ex.ToString());
            }
        }

        /// <summary>
        /// 验证参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            //验证通过为true
            bool bValid = true;
            // btype picks the range: 0 is custom, 2 is yesterday, 3 is the last seven days and 4
            // is the last thirty days; any other value keeps the default of today from midnight to
            // now.
            int bType = CheckData.Check_Int(data["btype"]);
            DateTime now = DateTime.Now;
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = DateTime.Now;
            if (bType == 0)
            {
                beginTime = CheckData.Check_DateTime(data["begin"]);
                endTime = CheckData.Check_DateTime(data["end"]);
                // Custom bounds that come back as MinValue, or with the end before the begin, fall
                // back to all of today from 00:00:00 to 23:59:59, and the check passes.
                if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                {
                    beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                    endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                }
                else
                {
                    TimeSpan span = endTime - beginTime;
                    // Only a span strictly over 90 days fails: exactly 90 days passes, while 90
                    // days and one second shows the error and returns false with the bounds still
                    // set.
                    if (span.TotalDays > 90)
                    {
                        this.Chromium.ExecuteJavascript("showError('" + "查询时间段不能超过90天" + "')");
                        bValid = false;
                    }
                }
            }
            else if (bType == 2)
            {
                // At 15:20, begin becomes yesterday at 00:00:00 and end becomes yesterday at
                // 23:59:59.
                beginTime = beginTime.AddDays(-1);
                endTime = beginTime.AddDays(1).AddSeconds(-1);
            }
            else if (bType == 3)
            {
                // At 15:20, the range runs from midnight seven days back to 15:20 today; btype 4
                // does the same with thirty days.
                beginTime = beginTime.AddDays(-7);
            }
            else if (bType == 4)
            {
                beginTime = beginTime.AddDays(-30);
            }
            return bValid;
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // This runs after the base handler: a message whose id equals
            // ChromeDevelopTools.WM_MOUSEACTIVATE and whose WParam equals
            // ChromeDevelopTools.WM_KEYFIRST opens the developer tools.
            if (m.Msg == ChromeDevelopTools.WM_MOUSEACTIVATE && (int)m.WParam == ChromeDevelopTools.WM_KEYFIRST)
            {
                this.Chromium.ShowDevTools();
            }
        }

    }
}
