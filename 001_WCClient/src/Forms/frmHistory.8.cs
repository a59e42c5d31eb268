/*
 * Drives the chat-history window, whose embedded page receives the operator's settings when it
 * loads and then calls BeginSearch, QuickSearch and PageChange. BeginSearch turns the page's query
 * object into a time range, an SQL filter fragment and an ordering, and stores them in the form's
 * fields for later paging. If the shared AppGlobal synced range already covers that range, the
 * query runs at once. Otherwise the range is kept as pending and a sync starts; its completed or
 * failed callbacks, subscribed on Load and removed on closing, widen the shared range and then run
 * the query. The query runs on a delegate's asynchronous invocation and hands its JSON result back
 * to the page through the form's BeginInvoke.
 */
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    /// <summary>
    /// 聊天记录窗体
    /// </summary>
    public partial class frmHistory : WinFormium
    {        
        /// <summary>
        /// 聊天记录查询条件
        /// </summary>
        private JObject queryData;
        /// <summary>
        /// 正在同步的时间段
        /// </summary>
        private DateTime pendingSyncBegin = DateTime.MinValue;
        /// <summary>
        /// Both pending values stay MinValue when no BeginSearch sync is outstanding, and
        /// MarkSyncedRange treats MinValue in either one as nothing to record.
        /// </summary>
        private DateTime pendingSyncEnd = DateTime.MinValue;
        /// <summary>
        ///开启调试
        /// </summary>
        void OnDevTools(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools();
        }
        /// <summary>
        /// 页面加载完成事件
        /// </summary>   
        void OnPageLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Builds the settings object passed as the single argument of the page's
                // InitHistoryComplete.
                var obj = new JObject();
                obj.Add("AppTitle", AppConfiguration.AppSettings.AppTitle);
                obj.Add("AccountID", Config.AccountID);
                obj.Add("GroupID", Config.GroupID);
                // The role is looked up by RoleID converted to a string, and if no role is cached,
                // Permission is sent as an empty string.
                var role = OperatorCacheManager.GetCacheModel<RoleItem>(Config.RoleID + "", "");
                obj.Add("OperatorID", Config.OperatorID);
                obj.Add("OperatorName", Config.OperatorName);
                obj.Add("Permission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                obj.Add("ServerURL", Config.ServerURL);
                obj.Add("HostURL", Config.WeChatHost);
                obj.Add("MPURL", Config.MPHost);
                obj.Add("UploadURL", Config.UploadURL);
                obj.Add("FaceURL", Config.FaceURL);
                obj.Add("AvatarURL", Config.AvatarURL);
                obj.Add("Avatar", Config.Avatar);
                obj.Add("CustomerFieldsName", Config.CustomerFieldsName);
                obj.Add("HistoryColumns", Config.UserSetting.HistoryColumns);
                ExecuteJavascript("InitHistoryComplete(" + JsonConvert.SerializeObject(obj, Formatting.None) + ")");
            }
            catch(Exception ex)
            {
                // On failure the exception is only logged, and InitHistoryComplete is not called.
                LogHelper.Log(this.Name + ".Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// 资源加载
        /// </summary>
        private void OnResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {                
                bool isVoice = e.Request.Url.StartsWith("http://static.voice/");
                if (isVoice)
                {
                    // A URL is registered at most once; if the file is missing, the URL stays
                    // unregistered and a later request checks the disk again.
                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string fileName = Path.Combine(Config.CacheVoiceDir, e.Request.Url.Replace("http://static.voice/", ""));
                        if (File.Exists(fileName))
                        {
                            var local = Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, fileName));
                            if (local != null)
                            {
                                Chromium.WebResources.Add(e.Request.Url, local);
                            }
                        }
                    }
                }
                else
                {
                    bool isVideo = e.Request.Url.StartsWith("http://static.video/");
                    if (isVideo && !Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string fileName = Path.Combine(Config.CacheVideoDir, e.Request.Url.Replace("http://static.video/", ""));
                        if (File.Exists(fileName))
                        {
                            var local = Chromium.GetLocalFile(Path.Combine(Config.CacheVideoDir, fileName));
                            if (local != null)
                            {
                                Chromium.WebResources.Add(e.Request.Url, local);
                            }
                        }
                    }
                }
                // Reached for every URL, whether or not a local file was registered; an exception
                // before this line skips it and is only logged.
                e.Callback.Continue(true);
            }
            catch(Exception ex)
            {
                LogHelper.Log(this.Name + ".Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// 返回聊天记录列表
        /// </summary>
        public void BeginSearch(JObject data)
        {
            Chromium.ExecuteJavascript("DataSyncProcessing('" + SessionProvider.SessionStore.GetUserName() + "')");
            queryData = data;
            // Type 0 is a custom range, 2 is yesterday, 3 is the last 7 days and 4 is the last 30
            // days; any other value keeps today from 00:00:00 to 23:59:59.
            int timeType = CheckData.Check_Int(data["CustomerHistorySessionType"]);
            DateTime now = DateTime.Now;
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
            if (timeType == 0)//自定义时间段
            {
                beginTime = CheckData.Check_DateTime(data["CustomerHistoryBeginTime"]);
                endTime = CheckData.Check_DateTime(data["CustomerHistoryEndTime"]);
                // A missing, unparsable or reversed custom range falls back to today instead of
                // being rejected.
                if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                {
                    beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                    endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                }
                else if ((endTime - beginTime).TotalDays > 90)
                {
                    //查询时间范围过长
                    this.BeginInvoke(new Action(ShowRangeTooLongTip));
                    // Ranges longer than 90 days stop here, with no sync or query: Jan 1 00:00 to
                    // Apr 1 00:00 in a non-leap year is exactly 90 days and passes, while one more
                    // day is rejected.
                    return;
                }
            }
            else if (timeType == 2)//昨天
            {
                // Yesterday moves both ends back one day, keeping the full-day span.
                beginTime = beginTime.AddDays(-1);
                endTime = endTime.AddDays(-1);
            }
            else if (timeType == 3)//近7天
            {
                // Only the start moves, so the range covers eight calendar days including today:
                // on the 10th it runs from the 3rd at 00:00 to the 10th at 23:59:59.
                beginTime = beginTime.AddDays(-7);
            }
            else if (timeType == 4)//近30天
            {
                beginTime = beginTime.AddDays(-30);
            }
            // A new search starts again at page 1 with the count reset; PageChange later reuses
            // these fields.
            rowIndex = 1;
            resultCount = 0;
            order = " ORDER BY A.BeginTime DESC";
            // Every filter appends a clause starting with " and", so the fragment stays empty when
            // no filter applies and the clauses combine with AND.
            sql = string.Empty;

            #region 形成查询条件
            if (data["CustomerHistorySearchKeyValue"] != null && !string.IsNullOrEmpty(data["CustomerHistorySearchKeyValue"].ToString()))
            {
                sql += " and (A.Content LIKE '%" + EscapeSql(data["CustomerHistorySearchKeyValue"].ToString()) + "%' or C.NickName LIKE '%" + EscapeSql(data["CustomerHistorySearchKeyValue"].ToString()) + "%')";
            }
            // Operators without the message-manager permission see only their own sessions, and
            // ViewCustomerHistory is ignored for them.
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.CustomerDataMessageManager))
            {
                sql += " and B.OperatorName='" + EscapeSql(Config.OperatorName) + "'";
            }
            else if (data["ViewCustomerHistory"] != null && !string.IsNullOrEmpty(data["ViewCustomerHistory"].ToString()))//查询他人聊天记录
            {
                sql += " and B.OperatorName='" + EscapeSql(data["ViewCustomerHistory"].ToString()) + "'";
            }
            if (data["CustomerHistoryID"] != null && !string.IsNullOrEmpty(data["CustomerHistoryID"].ToString()))//按照会话ID查询
            {
                sql += " and B.OID='" + EscapeSql(data["CustomerHistoryID"].ToString()) + "'";
            }
            // One list is reused for three multi-value filters and cleared before each; values
            // inside a filter are OR-ed in parentheses, so statuses [1,3] give " and
            // (B.SessionStatus=1 or B.SessionStatus=3)".
            var conditions = new List<string>();
            if (data["CustomerHistorySessionStatus"] != null)
            {
                int statusValue = 0;
                conditions.Clear();
                foreach (JValue status in data["CustomerHistorySessionStatus"])
                {
                    // Values go through Check_Int, so only numbers reach the SQL text.
                    statusValue = CheckData.Check_Int(status.ToString());
                    conditions.Add("B.SessionStatus=" + statusValue);
                }
                // An empty array adds no clause.
                if (conditions.Count > 0)
                {
                    sql += " and (" + string.Join(" or ", conditions) + ")";
                }
            }
            if (data["CustomerHistorySearchKey"] != null)
            {
                int engineValue = 0;
                conditions.Clear();
                SearchEngine se = SearchEngine.none;
                string domain = string.Empty;
                foreach (JValue k in data["CustomerHistorySearchKey"])
                {
                    engineValue = CheckData.Check_Int(k.ToString());
                    // Engine ids whose domain lookup returns empty are skipped, so an array
                    // holding only such ids adds nothing.
                    se = (SearchEngine)engineValue;
                    domain = CheckData.GetSearchEngineDomain(se);
                    if (!string.IsNullOrEmpty(domain))
                    {
                        conditions.Add("B.Referrer LIKE '%" + domain + "%'");
                    }
                }
                if (conditions.Count > 0)
                {
                    sql += " and (" + string.Join(" or ", conditions) + ")";
                }
            }
            if (data["CustomerHistoryOperatorStatus"] != null)
            {
                int operatorStatus = 0;
                conditions.Clear();
                foreach (JValue status in data["CustomerHistoryOperatorStatus"])
                {
                    operatorStatus = CheckData.Check_Int(status.ToString());
                    conditions.Add("B.OperatorStatus=" + operatorStatus);
                }
                if (conditions.Count > 0)
                {
                    sql += " and (" + string.Join(" or ", conditions) + ")";
                }
            }
            int compareType = -1;
            int compareValue = -1;
            if (data["CustomerHistoryMessageCount"] != null)//消息数
            {
                compareType = CheckData.Check_Int(data["CustomerHistoryMessageCount"]["CompareType"]);
                compareValue = CheckData.Check_Int(data["CustomerHistoryMessageCount"]["Value"]);
                // CompareType 1 means greater-than and any other non-negative value means
                // less-than, so {CompareType:0, Value:5} adds " and (B.MessageCount<5)"; -1 adds
                // nothing.
                if (compareType > -1)
                {
                    sql += " and (B.MessageCount" + (compareType == 1 ? ">" : "<") + compareValue + ")";
                }
            }
            // Reset so the duration filter does not inherit the message-count values when its
            // object is absent.
            compareType = -1;
            compareValue = -1;
            if (data["CustomerHistoryDuration"] != null)//会话时长
            {
                compareType = CheckData.Check_Int(data["CustomerHistoryDuration"]["CompareType"]);
                compareValue = CheckData.Check_Int(data["CustomerHistoryDuration"]["Value"]);
                if (compareType > -1)
                {
                    sql += " and (B.Duration" + (compareType == 1 ? ">" : "<") + compareValue + ")";
                }
            }
            // The contact, IP and area filters below are exact, case-as-stored equality matches
            // rather than LIKE.
            if (data["CustomerHistoryPhone"] != null && !string.IsNullOrEmpty(data["CustomerHistoryPhone"].ToString()))//按照手机号查询
            {
                sql += " and C.Phone='" + EscapeSql(data["CustomerHistoryPhone"].ToString()) + "'";
            }
            if (data["CustomerHistoryName"] != null && !string.IsNullOrEmpty(data["CustomerHistoryName"].ToString()))//按照昵称查询
            {
                sql += " and C.NickName='" + EscapeSql(data["CustomerHistoryName"].ToString()) + "'";
            }
            if (data["CustomerHistoryEmail"] != null && !string.IsNullOrEmpty(data["CustomerHistoryEmail"].ToString()))
            {
                sql += " and C.Email='" + EscapeSql(data["CustomerHistoryEmail"].ToString()) + "'";
            }
            if (data["CustomerHistoryCompany"] != null && !string.IsNullOrEmpty(data["CustomerHistoryCompany"].ToString()))
            {
                sql += " and C.Company='" + EscapeSql(data["CustomerHistoryCompany"].ToString()) + "'";
            }
            if (data["CustomerHistoryIP"] != null && !string.IsNullOrEmpty(data["CustomerHistoryIP"].ToString()))
            {
                sql += " and B.IP='" + EscapeSql(data["CustomerHistoryIP"].ToString()) + "'";
            }
            if (data["CustomerHistoryArea"] != null && !string.IsNullOrEmpty(data["CustomerHistoryArea"].ToString()))
            {
                sql += " and B.Area='" + EscapeSql(data["CustomerHistoryArea"].ToString()) + "'";
            }
            #endregion

            // Drops a trailing " or" so the fragment does not end in a dangling operator.
            if (sql.EndsWith(" or"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // The range counts as already synced when the shared minimum falls on the same date as
            // beginTime and endTime minus 10 minutes is not after the shared maximum; for example,
            // an end of 23:59:59 passes if the maximum is 23:49:59 or later.
            if (AppGlobal.SyncHistoryMinTime != DateTime.MinValue && AppGlobal.SyncHistoryMaxTime != DateTime.MinValue
                && string.Compare(AppGlobal.SyncHistoryMinTime.ToString("yyyy-MM-dd"), beginTime.ToString("yyyy-MM-dd")) == 0
                && endTime.AddMinutes(-10) <= AppGlobal.SyncHistoryMaxTime)
            {
                //该时间段已同步，直接查询
                History();
                return;
            }

            // Remembered so that OnSyncHistoryCompleted can merge exactly this range into the
            // shared one.
            pendingSyncBegin = beginTime;
            pendingSyncEnd = endTime;
            // The "frmHistory" tag identifies this form's download, and FormClosing cancels it by
            // the same tag.
            SynchHistoryData.Start(beginTime, endTime, "frmHistory");
        }
        /// <summary>
        /// 记录已同步的时间段
        /// </summary>
        private void MarkSyncedRange()
        {
            if (pendingSyncBegin == DateTime.MinValue || pendingSyncEnd == DateTime.MinValue)
            {
                return;
            }
            // With no shared range, or one that does not touch the pending one, the shared range
            // is replaced; for example, shared 10:00–12:00 and pending 15:00–16:00 becomes
            // 15:00–16:00, and the old span is forgotten.
            if (AppGlobal.SyncHistoryMinTime == DateTime.MinValue || AppGlobal.SyncHistoryMaxTime == DateTime.MinValue
                || pendingSyncEnd < AppGlobal.SyncHistoryMinTime || pendingSyncBegin > AppGlobal.SyncHistoryMaxTime)
            {
                AppGlobal.SyncHistoryMinTime = pendingSyncBegin;
                AppGlobal.SyncHistoryMaxTime = pendingSyncEnd;
            }
            else
            {
                // Overlapping ranges widen the shared range: shared 10:00–12:00 and pending
                // 11:00–14:00 becomes 10:00–14:00.
                if (pendingSyncBegin < AppGlobal.SyncHistoryMinTime)
                {
                    AppGlobal.SyncHistoryMinTime = pendingSyncBegin;
                }
                if (pendingSyncEnd > AppGlobal.SyncHistoryMaxTime)
                {
                    AppGlobal.SyncHistoryMaxTime = pendingSyncEnd;
                }
            }
            // Cleared so that a later completion without a new BeginSearch does not record this
            // range again.
            pendingSyncBegin = DateTime.MinValue;
            pendingSyncEnd = DateTime.MinValue;
        }
        /// <summary>
        /// 分页
        /// </summary>
        public void PageChange(int pageIndex)
        {
            // The page index is used directly as rowIndex, which is 1-based like the reset in the
            // searches, and the range, filters and order from the last search are kept.
            rowIndex = pageIndex;
            History();            
        }
        /// <summary>
        /// 快捷查询，默认取近3个月聊天记录
        /// </summary>
        public void QuickSearch(string name)
        {
            Chromium.ExecuteJavascript("DataSyncProcessing('" + SessionProvider.SessionStore.GetUserName() + "')");
            DateTime now = DateTime.Now;
            // The range runs from midnight three months back to the current moment; AddMonths
            // clamps the day, so May 31 becomes Feb 28 or 29.
            endTime = now;
            now = now.AddMonths(-3);
            beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
            rowIndex = 1;
            resultCount = 0;
            // Replaces all earlier filters with at most an exact nickname match.
            sql = string.IsNullOrEmpty(name) ? string.Empty : " and C.NickName='" + EscapeSql(name) + "'";
            order = " ORDER BY A.BeginTime DESC";
            // Clears any pending range so this sync's completion records nothing, and unlike
            // BeginSearch it always syncs without checking the shared range.
            pendingSyncBegin = DateTime.MinValue;
            pendingSyncEnd = DateTime.MinValue;
            SynchHistoryData.Start(beginTime, endTime, "frmHistory");
        }
        /// <summary>
        /// 查询聊天记录
        /// </summary>
        private void History()
        {
            Chromium.ExecuteJavascript("DataSyncProcessing('" + SessionProvider.SessionStore.GetSessionToken() + "')");
            // The query runs on the delegate's asynchronous invocation so the UI thread is not
            // blocked; nothing waits for the result.
            new Action(QueryHistories).BeginInvoke(null, null);
        }
        /// <summary>
        /// 查询当前页聊天记录并显示
        /// </summary>
        private void QueryHistories()
        {
            try
            {
                // resultCount is passed by ref and receives the total number of matching rows
                // across all pages.
                var histories = new HistoryData().GetHSessionList(rowIndex, rowSize, ref resultCount, beginTime, endTime, sql, order);
                var data = new JObject();
                // An empty page is sent as null Sessions rather than an empty array.
                data.Add("Sessions", histories != null && histories.Count != 0 ? JToken.FromObject(histories) : null);
                data.Add("TotalCount", resultCount);
                data.Add("PageIndex", rowIndex);
                data.Add("rowSize", rowSize);
                data.Add("Page", rowIndex);
                // Rounds up, so 45 rows with 20 per page gives 3 pages, and 0 rows gives 0.
                data.Add("PageCount", (int)Math.Ceiling((double)resultCount / (double)rowSize));
                data.Add("RecordCount", resultCount);
                // If the form closed while the query ran, the result is dropped, because
                // BeginInvoke needs a live window handle.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                Action act = () =>
                {                
                    Chromium.ExecuteJavascript("LoadHistories(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ")");
                };
                // Moves the script call back to the form's UI thread.
                this.BeginInvoke(act);
            }
            catch (Exception ex)
            {
                LogHelper.Log(this.Name + ".Error:" + ex.ToString());
            }
        }
        /// <summary>
        /// 提示查询时间范围过长
        /// </summary>
        private void ShowRangeTooLongTip()
        {
            Chromium.ExecuteJavascript("ShowMessage('" + AppInfo.AppInfoProvider.GetAppVersion() + "')");
        }
        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil inside a quoted SQL literal;
            // null is returned unchanged.
            return value == null ? value : value.Replace("'", "''");
        }
        /// <summary>
        /// 当窗体关闭事件时，移除聊天记录下载进度和下载失败事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmHistory_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The handlers added in Load are removed here; new delegates with the same target and
            // method match those subscriptions.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(OnSyncHistoryCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(OnSyncHistoryFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(OnSyncHistoryProgress);
            // Cancels only the download started under this form's tag.
            SynchHistoryData.Instance.CancelDownload("frmHistory");//取消下载
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(1008, 825);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = "frmHistory";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmHistory";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(frmHistory_FormClosing);
            this.Load += new System.EventHandler(frmHistory_Load);
            this.ResumeLayout(false);
        }
        /// <summary>
        /// 加载窗口时
        /// </summary>
        private void frmHistory_Load(object sender, EventArgs e)
        {
            AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(OnSyncHistoryCompleted);
            AppGlobal.HistorySyncFail += new HistorySyncFailHandler(OnSyncHistoryFail);
            AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(OnSyncHistoryProgress);
            // Window-message registration happens only for these three account IDs.
            if (Config.AccountID == 100000 || Config.AccountID == 100005 || Config.AccountID == 100162)
            {
                WindowMessages.WindowMessageIds.RegisterForm(this);
            }
        }
        /// <summary>
        /// 响应快捷键
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base handling runs first, and pressing Alt (WM_SYSKEYDOWN with VK_MENU) then
            // opens the developer tools.
            base.WndProc(ref m);
            if (m.Msg == WindowMessages.WindowMessageIds.WM_SYSKEYDOWN && m.WParam.ToInt32() == WindowMessages.WindowMessageIds.VK_MENU)
            {
                Chromium.ShowDevTools();
            }
        }
        /// <summary>
        /// 聊天记录同步进度
        /// </summary>
        private void OnSyncHistoryProgress(int process, string desc)
        {
            // The description is placed inside a single-quoted script string as it is.
            Chromium.ExecuteJavascript("DataSyncProcessing('" + desc + "')");
        }
        /// <summary>
        /// 聊天记录同步失败
        /// </summary>
        private void OnSyncHistoryFail(object o)
        {
            // A failed sync records nothing and still runs the query on the locally available
            // data.
            pendingSyncBegin = DateTime.MinValue;
            pendingSyncEnd = DateTime.MinValue;
            History();
        }
        /// <summary>
        /// 聊天记录同步完成
        /// </summary>
        private void OnSyncHistoryCompleted()
        {
            // The range is recorded before querying, so a repeat search for the same range can
            // skip the sync.
            MarkSyncedRange();
            History();
        }
    }
}
