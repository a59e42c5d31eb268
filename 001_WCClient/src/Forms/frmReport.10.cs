/*
 * Handles calls from the report page's JavaScript and sends results back into it. The export
 * handler asks for a save path, writes the JSON-supplied table to an Excel file on a background
 * delegate, and reports the outcome on the form's thread. On the main frame's load end, operator,
 * server and permission settings and a cached dictionary list are passed to Report.Init. The
 * history-sync handler turns the page's date choice into a begin and end range. StartDownLoad then
 * either runs the page's callback script at once or starts a shared sync and subscribes to its
 * progress, fail and complete events, and the fail and complete handlers run that callback.
 * Closing the form unsubscribes those events and cancels this form's download.
 */
using System;
using System.Collections.Generic; 
using System.Drawing;
using System.Windows.Forms;
using WCClient.Code;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json; 
using Chromium;
using Net.HtmlUI;
using Chromium.Event;
using Chromium.Remote.Event;
using System.Data;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmReport : WinFormium
    {
        /// <summary>
        /// Expects a first argument holding a JSON object with "param" (a serialized DataTable) and
        /// "filename" (the default name shown in the save dialog). A missing key, a null parse
        /// result or a cancelled dialog returns without exporting or notifying the page.
        /// </summary>
        private void ExportExcel_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    // The form is captured so the background delegate can marshal its result back
                    // to the form's thread.
                    frmReport bon = this;
                    string filename = null;
                    string param = null;
                    JObject json = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (json == null || json["param"] == null || json["filename"] == null)
                    {
                        return;
                    }
                    param = json["param"].ToString();
                    string defaultName = json["filename"].ToString();
                    SaveFileDialog sfd = new SaveFileDialog();
                    sfd.Filter = ExportText.GetExcelFilter();
                    sfd.FileName = defaultName;
                    if (sfd.ShowDialog() != DialogResult.OK)
                    {
                        return;
                    }
                    filename = (string)sfd.FileName;
                    // The delegate's BeginInvoke runs the deserialization and file write on a pool
                    // thread, so the dialog's thread is not blocked. Nothing waits on that call,
                    // so exceptions are caught and logged inside the delegate.
                    new Action(delegate
                    {
                        try
                        {
                            DataTable dt = JsonConvert.DeserializeObject<DataTable>(param);
                            bool success = NPOIHelper.DataTableToExcel(dt, filename, true);
                            Action a = delegate
                            {
                                if (success)
                                {
                                    bon.ExecuteJavascript("Report.ShowSuccess('" + ExportResultText.GetSuccess() + "')");
                                }
                                else
                                {
                                    bon.ExecuteJavascript("Report.ShowError('" + ExportResultText.GetFail() + "')");
                                }
                            };
                            // Control.BeginInvoke throws when the handle is missing, so if the
                            // form has no handle or is disposed, the result message is dropped.
                            if (!bon.IsHandleCreated || bon.IsDisposed)
                                return;
                            bon.BeginInvoke(a);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("Report出错：" + ex.ToString());
                        }
                    }).BeginInvoke(null, null);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Report出错：" + ex.ToString());
            }
        }

        private void Frame_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframes raise load end too. Only the main frame's load sends Report.Init, so
                // each main-frame load initializes the page once.
                if (!e.Frame.IsMain)
                {
                    return;
                }
                JObject json = new JObject();
                json.Add("appTitle", global::WCClient.Forms.Properties.Resources.AppTitle);
                json.Add("operatorID", Config.OperatorID);
                json.Add("operatorName", Config.OperatorName);
                json.Add("groupID", Config.GroupID);
                json.Add("serverURL", Config.ServerURL);
                json.Add("uploadURL", Config.UploadURL);
                json.Add("faceURL", Config.FaceURL);
                json.Add("avatarURL", Config.AvatarURL);
                json.Add("avatar", Config.Avatar);
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("Role_" + Config.RoleID, "");
                // When no role is cached for Config.RoleID, an empty permission string is sent.
                json.Add("permission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                List<DictionaryItem> dictionary = SettingCacheManager.GetCacheList<DictionaryItem>("Dictionary_" + 4, "");
                json.Add("dictionary", JToken.FromObject(dictionary));
                ExecuteJavascript("Report.Init(" + JsonConvert.SerializeObject(json, Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log("Report加载出错：" + ex.ToString());
            }
        }

        private void ShowDevTools_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools();
        }

        /// <summary>
        /// Defaults are today at 00:00:00 to now, and these are kept for any dateType other than 0,
        /// 2, 3 or 4. Returns false only when a custom range exceeds 90 days, after showing the
        /// page an error.
        /// </summary>
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            int dateType = CheckData.Check_Int(data["dateType"]);
            var dt = DateTime.Now;
            beginTime = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
            endTime = DateTime.Now;
            switch (dateType)
            {
                case 0:
                    beginTime = CheckData.Check_DateTime(data["beginTime"]);
                    endTime = CheckData.Check_DateTime(data["endTime"]);
                    // An unset, unparsable or reversed custom range is not rejected; it falls back
                    // to the whole of today, from 00:00:00 to 23:59:59.
                    if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                    {
                        beginTime = new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0);
                        endTime = new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59);
                    }
                    else
                    {
                        TimeSpan ts = endTime - beginTime;
                        // A range from 00:00 one day to 00:00 ninety-one days later is 91 days and
                        // is rejected, while exactly 90 days passes.
                        if (ts.TotalDays > 90)
                        {
                            Chromium.ExecuteJavascript("Report.ShowError('" + DateRangeText.GetOverLimit() + "')");
                            return false;
                        }
                    }
                    break;
                case 2:
                    beginTime = beginTime.AddDays(-1);
                    // beginTime has already moved back a day, so adding one day and subtracting
                    // one second gives 23:59:59 of that previous day.
                    endTime = beginTime.AddDays(1).AddSeconds(-1);
                    break;
                case 3:
                    // Cases 3 and 4 keep endTime as now, so the range runs from midnight 7 or 30
                    // days back up to the current moment.
                    beginTime = beginTime.AddDays(-7);
                    break;
                case 4:
                    beginTime = beginTime.AddDays(-30);
                    break;
            }
            return true;
        }

        /// <summary>
        /// The argument carries the date fields read by VerifyDateTime plus "halfCallBack", a
        /// script kept in CallBackJS and run in reportFrame when the request finishes. A missing
        /// "halfCallBack" throws and is logged before any sync starts. When VerifyDateTime rejects
        /// the range, no callback runs, since the page has already shown the error.
        /// </summary>
        private void SynchHistory_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                if (e.Arguments?.Length > 0)
                {
                    JObject data = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString());
                    if (data == null)
                    {
                        return;
                    }
                    DateTime beginTime = DateTime.MinValue, endTime = DateTime.MinValue;
                    if (!VerifyDateTime(data, ref beginTime, ref endTime))
                    {
                        return;
                    }
                    CallBackJS = data["halfCallBack"].ToString();
                    StartDownLoad(beginTime, endTime);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SynchHistory出错:" + ex.ToString());
            }
        }

        #region 历史消息下载
        // True only once the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;
        // The range of the sync this window started; the stored bounds widen to it on completion.
        private DateTime syncBegin = DateTime.MinValue;
        private DateTime syncEnd = DateTime.MinValue;

        public void StartDownLoad(DateTime begin, DateTime end)
        {
            // Asking again for exactly the range last requested from this window, once its sync
            // has completed, skips the sync and answers at once.
            if (historyRangeSynced && begin == HistoryStartTime && end == HistoryEndTime)//同步过这个时间，不再重新同步
            {
                Chromium.Browser.GetFrame("reportFrame").ExecuteJavaScript(CallBackJS);
                return;
            }
            // The flag is cleared before the new range is stored. It only turns true again through
            // AppGlobal_SyncHistoryCompleted.
            historyRangeSynced = false;
            HistoryStartTime = begin;
            HistoryEndTime = end;
            // The shared-bounds shortcut is considered only once both stored bounds have been set
            // by an earlier completion.
            if (AppGlobal.SyncHistoryMinTime != DateTime.MinValue && AppGlobal.SyncHistoryMaxTime != DateTime.MinValue)
            {
                // A fresh sync is skipped when the stored bounds already reach back to begin and
                // forward to end, and the last sync finished less than 3 minutes ago.
                if (AppGlobal.SyncHistoryMinTime <= begin && AppGlobal.SyncHistoryMaxTime >= end && AppGlobal.LastSyncCompleteTime.AddMinutes(3) > DateTime.Now)//同步过这个时间，不再重新同步
                {
                    Chromium.Browser.GetFrame("reportFrame").ExecuteJavaScript(CallBackJS);
                    return;
                }
            }
            // Handlers are removed before starting so a repeated request never subscribes twice.
            // Removing a delegate that is not subscribed has no effect.
            AppGlobal.HistorySyncCompleted -= new WCClient.Code.HistorySyncCompletedHandler(AppGlobal_SyncHistoryCompleted);
            AppGlobal.HistorySyncFail -= new WCClient.Code.HistorySyncFailHandler(AppGlobal_SyncHistoryFail);
            AppGlobal.HistorySyncProgress -= new WCClient.Code.HistorySyncProgressHandler(AppGlobal_SyncHistoryProgress);
            // Handlers are attached and the requested range recorded only when Start reports the
            // sync began. Otherwise the callback runs at once so the page is not left waiting.
            bool result = SynchHistoryData.Start(begin, end, "frmReport");
            if (result)
            {
                AppGlobal.HistorySyncCompleted += new WCClient.Code.HistorySyncCompletedHandler(AppGlobal_SyncHistoryCompleted);
                AppGlobal.HistorySyncFail += new WCClient.Code.HistorySyncFailHandler(AppGlobal_SyncHistoryFail);
                AppGlobal.HistorySyncProgress += new WCClient.Code.HistorySyncProgressHandler(AppGlobal_SyncHistoryProgress);
                syncBegin = begin;
                syncEnd = end;
            }
            else
            {
                Chromium.Browser.GetFrame("reportFrame").ExecuteJavaScript(CallBackJS);
            }
        }
        #endregion

        private void frmReport_Load(object sender, EventArgs e)
        {
            // Only these three account IDs run FormHelper.AppInit when the form loads.
            if (Config.AccountID == 100000 || Config.AccountID == 100005 || Config.AccountID == 100162)
            {
                FormHelper.AppInit(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Messages are first handled by the base form. A message whose number and wParam match
            // FormHelper's dev-tools values then opens the browser's developer tools.
            if (m.Msg == FormHelper.DevToolsMessage && (int)m.WParam == FormHelper.DevToolsWParam)
            {
                ((BrowserCore)Chromium).ShowDevTools();
            }
        }

        private void AppGlobal_SyncHistoryProgress(int progress, string txt)
        {
            // Only the text is embedded, inside single quotes, into Report.SyncProgress; the
            // numeric progress is not passed to the page.
            Chromium.ExecuteJavascript("Report.SyncProgress('" + txt + "')");
        }

        private void AppGlobal_SyncHistoryFail(object obj)
        {
            // On failure the callback still runs, but the stored bounds and historyRangeSynced
            // stay unchanged, so the next request for the same range syncs again.
            Chromium.Browser.GetFrame("reportFrame").ExecuteJavaScript(CallBackJS);
        }

        /// <summary>
        /// 消息同步完成
        /// </summary>
        private void AppGlobal_SyncHistoryCompleted()
        {
            // The stored min/max bounds widen only once a started sync has completed.
            if (AppGlobal.SyncHistoryMinTime == DateTime.MinValue || syncBegin < AppGlobal.SyncHistoryMinTime)
            {
                // For example, with a stored minimum of ten days ago and a completed sync from
                // thirty days ago, the minimum moves to thirty days ago. An earlier minimum is
                // never narrowed.
                AppGlobal.SyncHistoryMinTime = syncBegin;
            }
            if (AppGlobal.SyncHistoryMaxTime == DateTime.MinValue || syncEnd > AppGlobal.SyncHistoryMaxTime)
            {
                AppGlobal.SyncHistoryMaxTime = syncEnd;
            }
            // Set before the callback runs, so a repeat request for
            // HistoryStartTime..HistoryEndTime from the page is answered without syncing.
            historyRangeSynced = true;
            Chromium.Browser.GetFrame("reportFrame").ExecuteJavaScript(CallBackJS);
        }

        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Unsubscribing stops the shared AppGlobal events from calling into a closed form.
            // CancelDownload uses the same "frmReport" name that StartDownLoad passes to Start.
            AppGlobal.HistorySyncCompleted -= new WCClient.Code.HistorySyncCompletedHandler(AppGlobal_SyncHistoryCompleted);
            AppGlobal.HistorySyncFail -= new WCClient.Code.HistorySyncFailHandler(AppGlobal_SyncHistoryFail);
            AppGlobal.HistorySyncProgress -= new WCClient.Code.HistorySyncProgressHandler(AppGlobal_SyncHistoryProgress);
            SynchHistoryData.Instance.CancelDownload("frmReport");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码
        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = "frmReport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmReport";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmReport_FormClosing);
            this.Load += new System.EventHandler(this.frmReport_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
