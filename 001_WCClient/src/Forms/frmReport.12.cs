/*
 * Hosts a browser page for history report documents and ties it to a shared history sync. When the
 * main frame loads, the form pushes operator details into the page. The page then calls back with
 * a date filter, which VerifyDateTime turns into a whole-day range; StartDownLoad either answers
 * it at once or hands it to SynchHistoryData. Progress, failure and completion arrive through
 * AppGlobal events that are subscribed on Load and removed on FormClosing, and both failure and
 * completion rerun the page's callback script in the "form" frame. A completed download widens the
 * AppGlobal SyncHistoryMinTime/MaxTime window, which later requests check before downloading.
 */
using System;
using System.Windows.Forms;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;

using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser.Event;

using Net.HtmlUI;

using WCClient.Code.Common;

namespace WCClient.Forms
{
    public partial class frmReport : WinFormium
    {
      
        
    #region ---------事件------------


        private void frmReport_Load(object sender, EventArgs e)
        {            
            // These AppGlobal events are static, so the form must remove its handlers when it
            // closes; frmReport_FormClosing does this with matching delegates.
            AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(OnHistorySyncProgress);
            AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(OnHistorySyncCompleted);
            AppGlobal.HistorySyncFail += new HistorySyncFailHandler(OnHistorySyncFail);
            // Only the three listed account IDs get the system menu entry, which WndProc answers
            // by opening the developer tools.
            if (Config.AccountID == 100000 || Config.AccountID == 100162 || Config.AccountID == 100005)
            {
                WindowMessages.WindowMessageIds.AddMenuItem(this);
            }
        }

        private void OnBrowserLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Load end fires for every frame, so skipping sub-frames sends the operator info
                // once per page load.
                if (!e.Frame.IsMain) return;
                JObject json = new JObject();
                json.Add("appTitle", AppConfiguration.AppSettings.AppTitle);
                json.Add("operatorid", Config.OperatorID);
                json.Add("opName", Config.OperatorName);
                json.Add("servic", Config.ServerURL);
                json.Add("avatar", Config.Avatar);
                json.Add("face", Config.UploadURL);
                json.Add("faceUrl", Config.FaceURL);
                json.Add("projavatar", Config.AvatarURL);
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(Config.RoleID.ToString(),"");
                // When the role is not in the operator cache, the value is an empty string, so the
                // page still receives the key.
                json.Add("proportion", role==null?"":PermissionHelper.GetOperatorPermissionString(role.permission));
                json.Add("groupName", Config.GroupID);
                // The JSON is escaped so that it fits inside a single-quoted literal, which means
                // getOperatorInfo receives a string rather than an object.
                this.ExecuteJavascript(@"getOperatorInfo('" + HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(json, Newtonsoft.Json.Formatting.None)) + "')");
                return;
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so the page simply gets no operator info.
                LogHelper.Log(@"frmTjFxReportX_OnLoad" + ex.ToString());
            }
        }

        private void OnGetOperatorInfoCallback(object sender, CfrV8HandlerExecuteEventArgs e)
        {

            try
            {
                if (e.Arguments != null)
                {
                    if (e.Arguments.Length > 0)
                    {
                        // The page sends a JSON string: TimeType, beginTime and endTime feed
                        // VerifyDateTime, and callback holds script text to run later in the form
                        // frame.
                        JObject obj = JsonConvert.DeserializeObject<JObject>(e.Arguments[0].ToString()); //参数
                        if (obj == null) return;
                        DateTime beginTime = DateTime.MinValue, endTime = DateTime.MinValue;
                        if (VerifyDateTime(obj, ref beginTime, ref endTime))
                        {
                            // The callback is read only after the range passes, so a rejected
                            // range keeps the previous one; a missing callback key throws and is
                            // logged by the catch below.
                            CallBackJS = obj["callback"].ToString();
                            StartDownLoad(beginTime,endTime);
                        }
                        return;
                    }
                }                
            }
            catch (Exception ex)
            {
                LogHelper.Log("toSetReportNum" + ex.ToString());
            }
        }

        private void OnShowDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools();
        }

        /// <summary>
        /// 检查日期和日期类型
        /// </summary>
        /// <param name="data"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public bool VerifyDateTime(JObject data, ref DateTime beginTime, ref DateTime endTime)
        {
            bool result = true;
            // Any value other than 0, 2, 3 or 4 keeps the default set below, today from 00:00:00
            // to 23:59:59.
            int dateType = CheckData.Check_Int(data["TimeType"]);   //日期类型
            DateTime sysTime = DateTime.Now;  //系统时间
            beginTime = new DateTime(sysTime.Year, sysTime.Month, sysTime.Day, 0, 0, 0);
            endTime = new DateTime(sysTime.Year, sysTime.Month, sysTime.Day, 23, 59, 59);
            if (dateType == 0)      //自选时间
            {
                beginTime = CheckData.Check_DateTime(data["beginTime"]);
                endTime = CheckData.Check_DateTime(data["endTime"]);
                // A MinValue date, or an end before the begin, falls back to today instead of
                // failing.
                if (endTime == DateTime.MinValue || beginTime == DateTime.MinValue || endTime < beginTime)
                {
                    beginTime = new DateTime(sysTime.Year, sysTime.Month, sysTime.Day, 0, 0, 0);
                    endTime = new DateTime(sysTime.Year, sysTime.Month, sysTime.Day, 23, 59, 59);
                }
                else
                {
                    beginTime = new DateTime(beginTime.Year, beginTime.Month, beginTime.Day, 0, 0, 0);
                    endTime = new DateTime(endTime.Year, endTime.Month, endTime.Day, 23, 59, 59);
                    TimeSpan ts = endTime - beginTime;
                    // Both ends are widened to whole days, so ts is n days plus 23:59:59. Jan 1 to
                    // Mar 31 gives 89.99 days and passes, while Jan 1 to Apr 1 gives 90.99 and
                    // fails, so at most 90 calendar days are allowed.
                    if (ts.TotalDays > 90)
                    {
                        result = false;
                    }
                }
            }
            else if (dateType == 2) //昨天
            {
                beginTime = beginTime.AddDays(-1);
                endTime = endTime.AddDays(-1);
            }
            else if (dateType == 3) //最近一周
            {
                // Only the begin moves back, so this covers 8 calendar days: on the 10th, it runs
                // from the 3rd 00:00:00 to the 10th 23:59:59.
                beginTime = beginTime.AddDays(-7);
            }
            else if (dateType == 4) //最近30天
            {
                // As with the week, the end stays today, so this spans 31 calendar days.
                beginTime = beginTime.AddDays(-30);
            }
            if (!result)
            {
                // On rejection the page shows a dialog and the caller skips StartDownLoad, even
                // though beginTime and endTime are already set.
                this.Chromium.ExecuteJavascript(@"openDialogMsg('系统提示：','" + ReportMessages.GetDateRangeTip() + @"')");
            }
               
            return result;
        }

        // True only once the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;
        // The range of the sync this window started, MinValue when Start refused or the sync failed.
        private DateTime syncBegin = DateTime.MinValue;
        private DateTime syncEnd = DateTime.MinValue;

        /// <summary>
        /// Reruns the page callback without fetching again when the range matches the last request
        /// and its sync has completed. Otherwise it records the range, and serves from the shared
        /// sync window when that window starts on the same day as begin and its max reaches within
        /// 10 minutes of end. Example:
        /// end 23:59:59 against max 23:50:00 gives 23:49:59 &lt;= 23:50:00, so no download.
        /// </summary>
        public void StartDownLoad(DateTime begin,DateTime end)
        {
            if(historyRangeSynced && begin==HistoryStartTime && end == HistoryEndTime)
            {
                this.Chromium.Browser.GetFrame("form").ExecuteJavaScript(CallBackJS);
                return;
            }

            // The flag is cleared before the new range is stored, so a completion only marks it
            // synced if its recorded bounds equal this range.
            historyRangeSynced = false;
            this.HistoryStartTime = begin;
            this.HistoryEndTime = end;            
            // Only the calendar day of the shared minimum has to equal begin's day, and the
            // 10-minute margin lets a maximum just before end still count.
            if (AppGlobal.SyncHistoryMinTime != DateTime.MinValue && AppGlobal.SyncHistoryMaxTime != DateTime.MinValue
                && string.Compare(AppGlobal.SyncHistoryMinTime.ToString("yyyy-MM-dd"), begin.ToString("yyyy-MM-dd")) == 0
                && end.AddMinutes(-10) <= AppGlobal.SyncHistoryMaxTime)
            {
                this.Chromium.Browser.GetFrame("form").ExecuteJavaScript(CallBackJS);
                return;
            }

            //从远程下载
            bool started = SynchHistoryData.Start(begin, end, "报告历史单据");
            // MinValue tells OnHistorySyncCompleted that this window has no download of its own to
            // record.
            syncBegin = started ? begin : DateTime.MinValue;
            syncEnd = started ? end : DateTime.MinValue;
        }
        #endregion

        #region ---------下载线程处理事件------------


        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Base handling runs first; the system command whose WParam matches the menu item
            // added on Load opens the developer tools.
            if (m.Msg == WindowMessages.WindowMessageIds.SysCommand && (int)m.WParam == WindowMessages.WindowMessageIds.MenuItemId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        private void OnHistorySyncProgress(int progress, string strMsg)
        {
            // The progress text is escaped for the single-quoted literal, and the progress value
            // itself is not passed to the page.
            this.Chromium.ExecuteJavascript(@"TitleMsg('" + HttpUtility.JavaScriptStringEncode(strMsg) + @"')");
        }

        private void OnHistorySyncFail(Object sender)
        {
            // Clearing syncBegin alone is enough, because OnHistorySyncCompleted tests only that
            // field; the callback still runs so the page is not left waiting.
            syncBegin = DateTime.MinValue;
            this.Chromium.Browser.GetFrame("form").ExecuteJavaScript(CallBackJS);
        }

        private void OnHistorySyncCompleted()
        {
            // Widens the shared window only once this window's download completes. The handler runs
            // for every window's sync; syncBegin is MinValue unless this window's last Start was
            // accepted and its sync has not failed.
            if(syncBegin != DateTime.MinValue)
            {
                // For example, a shared window of 1–5 Mar and a sync of 3–8 Mar keep the minimum
                // at 1 Mar, while the next check raises the maximum to 8 Mar 23:59:59.
                if(AppGlobal.SyncHistoryMinTime == DateTime.MinValue || syncBegin < AppGlobal.SyncHistoryMinTime)
                {
                    AppGlobal.SyncHistoryMinTime = syncBegin;
                }
                if(AppGlobal.SyncHistoryMaxTime == DateTime.MinValue || syncEnd > AppGlobal.SyncHistoryMaxTime)
                {
                    AppGlobal.SyncHistoryMaxTime = syncEnd;
                }
                // This is true only if no other range was requested since Start, because a newer
                // request changes HistoryStartTime and HistoryEndTime.
                historyRangeSynced = syncBegin == HistoryStartTime && syncEnd == HistoryEndTime;
            }
            // The callback runs on every completion, whether or not this window recorded a range.
            this.Chromium.Browser.GetFrame("form").ExecuteJavaScript(CallBackJS);
        }

        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(OnHistorySyncProgress);
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(OnHistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(OnHistorySyncFail);
            // Cancellation is requested under the same name that StartDownLoad passed to
            // SynchHistoryData.Start.
            SynchHistoryData.Instance.CancelDownload("报告历史单据");
        }


        #endregion

        #region ---------重写Dispose------------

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


        #endregion

        #region ---------UIDesigner------------
        /// <summary>
        /// Wires up Load and FormClosing, which add and remove the AppGlobal subscriptions, and
        /// opens the form maximized.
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
            this.Load += new System.EventHandler(frmReport_Load);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "报告历史单据";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(frmReport_FormClosing);
            this.ResumeLayout(false);
            this.Text = "报告历史单据";
        }
        #endregion
    }
}
