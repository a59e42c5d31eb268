using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ChromeUI;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Resources;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.Remote.Event;
using System.Drawing;
using App.SystemMenu;

namespace WCClient.Forms
{
    public partial class frmHistory : WinFormium
    {
        /// <summary>
        /// 初始化
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 825);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = "frmHistory";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmHistory";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.Load += new System.EventHandler(this.OnLoad);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Disposes the designer container when present before the base form releases the rest.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnLoad(object a, EventArgs b)
        {
            // Only these three account IDs get the extra system-menu item, which WndProc turns
            // into a DevTools window.
            if (WCClient.Code.Config.AccountID == 100005 || WCClient.Code.Config.AccountID == 100000 || WCClient.Code.Config.AccountID == 100162)
            {
                // 允许打开开发者工具
                SystemMenuHelper.AddMenuItems(this);
            }
        }

        /// <summary>
        /// AppGlobal raises these events statically, so unsubscribing here stops them from reaching
        /// a closed form; the pending history download started under the "frmHistory" key is
        /// cancelled too.
        /// </summary>
        private void OnFormClosing(object a, FormClosingEventArgs b)
        {
            WCClient.Code.AppGlobal.HistorySyncCompleted -= OnHistorySyncCompleted;
            WCClient.Code.AppGlobal.HistorySyncFail -= OnHistorySyncFail;
            WCClient.Code.AppGlobal.HistorySyncProgress -= OnHistorySyncProgress;
            WCClient.Code.SynchHistoryData.Instance.CancelDownload("frmHistory");
        }

        /// <summary>
        /// 查询数据
        /// </summary>
        public void BeginSearch(JObject data)
        {
            // The loading notice is shown before any work, so the early return for an over-long
            // range still leaves it visible until the warning is shown.
            this.Chromium.ExecuteJavascript(string.Format("NoticeManager.Loading('{0}');", global::SessionServices.SessionProvider.GetDataSource()));
            try
            {
                this.queryData = data;
                // The time code picks the range: 0 is a custom range, 2 is yesterday, 3 is the
                // last 7 days, 4 is the last 30 days, and any other value keeps today from
                // midnight to now.
                int time = WCClient.Code.Common.CheckData.Check_Int(data["time"]);

                DateTime now = DateTime.Now;
                this.beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                this.endTime = DateTime.Now;

                if (time == 0)
                {
                    // A custom range that is missing, unreadable or reversed falls back to the
                    // whole of today, 00:00:00 to 23:59:59.
                    this.beginTime = WCClient.Code.Common.CheckData.Check_DateTime(data["beginTime"]);
                    this.endTime = WCClient.Code.Common.CheckData.Check_DateTime(data["endTime"]);
                    if (this.beginTime == DateTime.MinValue || this.endTime == DateTime.MinValue || this.endTime < this.beginTime)
                    {
                        this.beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        this.endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else
                    {
                        // Ranges longer than 90 days are refused: the warning is posted to the UI
                        // thread and no query or sync is started.
                        if ((this.endTime - this.beginTime).TotalDays > 90)
                        {
                            this.BeginInvoke(new Action(ShowRangeWarning));
                            return;
                        }
                    }
                }
                else if (time == 2)
                {
                    // For yesterday, begin moves back to the previous midnight, and end becomes
                    // begin plus one day minus one second; on March 10 that gives March 9 00:00:00
                    // to March 9 23:59:59.
                    this.beginTime = this.beginTime.AddDays(-1);
                    this.endTime = this.beginTime.AddDays(1).AddSeconds(-1);
                }
                else if (time == 3)
                {
                    // The 7- and 30-day options only move the start back from today's midnight, so
                    // the end stays at the current moment.
                    this.beginTime = this.beginTime.AddDays(-7);
                }
                else if (time == 4)
                {
                    this.beginTime = this.beginTime.AddDays(-30);
                }

                // A new search always restarts at page 1, newest sessions first, with the
                // condition text rebuilt from empty.
                this.page = 1;
                this.pageCount = 0;

                this.order = "FBeginDate desc";
                // Every filter below is appended as an " and ..." fragment, so sql either stays
                // empty or starts with " and ", ready to follow the query's fixed conditions.
                this.sql = string.Empty;

                if (data["keyWord"] != null && !string.IsNullOrEmpty(data["keyWord"].ToString()))
                {
                    this.sql += string.Format(" and (`FName` like '%{0}%' or FBeginDate like '%{1}%')", StringHelper.StripSQLInjection(data["keyWord"].ToString()), StringHelper.StripSQLInjection(data["keyWord"].ToString()));
                }
                // Without the Bit4 permission, an operator only sees their own sessions, whatever
                // operator name the page sent; with it, the page may choose an operator.
                if (!WCClient.Code.PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.Bit4))
                {
                    this.sql += string.Format(" and FOperatorName = '{0}'", WCClient.Code.Config.OperatorName);
                }
                else
                {
                    if (data["db_OperatorName"] != null && !string.IsNullOrEmpty(data["db_OperatorName"].ToString()))
                    {
                        this.sql += string.Format(" and FOperatorName = '{0}'", StringHelper.StripSQLInjection(data["db_OperatorName"].ToString()));
                    }
                }
                if (data["FOtherType"] != null && !string.IsNullOrEmpty(data["FOtherType"].ToString()))
                {
                    this.sql += string.Format(" and FOtherType = '{0}'", StringHelper.StripSQLInjection(data["FOtherType"].ToString()));
                }
                // searchEngine -1 means no engine filter; 0 and up compare the numeric
                // FSearchEngine column directly.
                if (data["searchEngine"] != null && WCClient.Code.Common.CheckData.Check_Int(data["searchEngine"]) > -1)
                {
                    this.sql += string.Format(" and FSearchEngine = {0}", WCClient.Code.Common.CheckData.Check_Int(data["searchEngine"]));
                }
                if (data["db_GroupName"] != null && !string.IsNullOrEmpty(data["db_GroupName"].ToString()))
                {
                    this.sql += string.Format(" and FGroupName = '{0}'", StringHelper.StripSQLInjection(data["db_GroupName"].ToString()));
                }

                // This list is reused for each multi-value filter below, and each block clears it
                // before filling.
                List<string> ss = new List<string>();
                if (data["operatorPermissions"] != null)
                {
                    int per = 0;
                    ss.Clear();
                    foreach (JValue value in data["operatorPermissions"])
                    {
                        per = WCClient.Code.Common.CheckData.Check_Int(value.ToString());
                        // Each selected permission bit must be set in FOperatorPermission, because
                        // the fragments are joined with "and"; [2, 4] gives "((FOperatorPermission
                        // & 2) > 0 and (FOperatorPermission & 4) > 0)".
                        ss.Add(string.Format("(FOperatorPermission & {0}) > 0", per));
                    }
                    if (ss.Count > 0)
                        this.sql += string.Format(" and ({0})", string.Join(" and ", ss));
                }

                if (data["customerFieldsValue"] != null)
                {
                    ss.Clear();
                    string cont = string.Empty;
                    foreach (JValue value in data["customerFieldsValue"])
                    {
                        cont = value.ToString();
                        // Every selected customer value must appear somewhere in FCustomerValue.
                        ss.Add(string.Format("(FCustomerValue like '%{0}%')", StringHelper.StripSQLInjection(cont)));
                    }
                    if (ss.Count > 0)
                        this.sql += string.Format(" and ({0})", string.Join(" and ", ss));
                }
                if (data["searchMsgType"] != null)
                {
                    int con = 0;
                    ss.Clear();
                    // Each selected message type is mapped to a search-engine domain; types with
                    // no domain add no condition.
                    SearchEngine en = SearchEngine.none; //none-不区分搜索引擎
                    string dom = string.Empty;
                    foreach (JValue value in data["searchMsgType"])
                    {
                        con = WCClient.Code.Common.CheckData.Check_Int(value.ToString());
                        en = (SearchEngine)con;
                        dom = WCClient.Code.Common.CheckData.GetSearchEngineDomain(en);
                        if (!string.IsNullOrEmpty(dom))
                        {
                            ss.Add(string.Format("(FOtherName like '%{0}%')", StringHelper.StripSQLInjection(dom)));
                        }
                    }
                    if (ss.Count > 0)
                        this.sql += string.Format(" and ({0})", string.Join(" or ", ss));
                }
                if (data["msgType"] != null)
                {
                    int type = 0;
                    ss.Clear();
                    foreach (JValue value in data["msgType"])
                    {
                        type = WCClient.Code.Common.CheckData.Check_Int(value.ToString());
                        // As with permissions, every selected message-type bit must be set in
                        // FMsgType.
                        ss.Add(string.Format("(FMsgType & {0}) > 0", type));
                    }
                    if (ss.Count > 0)
                        this.sql += string.Format(" and ({0})", string.Join(" and ", ss));
                }

                int compareType = -1;
                int compareValue = -1;
                if (data["FBeginDate"] != null)
                {
                    // Start holds the comparison (1 means greater than, any other value from 0 up
                    // means less than) and End holds the number compared; Start 1 with End 30 adds
                    // " and (FBeginDate > 30)".
                    compareType = WCClient.Code.Common.CheckData.Check_Int(data["FBeginDate"]["Start"]);
                    compareValue = WCClient.Code.Common.CheckData.Check_Int(data["FBeginDate"]["End"]);
                    if (compareType > -1)
                    {
                        this.sql += string.Format(" and (FBeginDate {0} {1})", compareType == 1 ? ">" : "<", compareValue);
                    }
                }
                // Both values are reset so the FEndDate filter does not reuse the FBeginDate
                // settings when its node is missing.
                compareType = -1;
                compareValue = -1;
                if (data["FEndDate"] != null)
                {
                    compareType = WCClient.Code.Common.CheckData.Check_Int(data["FEndDate"]["Start"]);
                    compareValue = WCClient.Code.Common.CheckData.Check_Int(data["FEndDate"]["End"]);
                    if (compareType > -1)
                    {
                        this.sql += string.Format(" and (FEndDate {0} {1})", compareType == 1 ? ">" : "<", compareValue);
                    }
                }

                if (data["oId"] != null && !string.IsNullOrEmpty(data["oId"].ToString()))
                {
                    this.sql += string.Format(" and (O_Id = '{0}')", StringHelper.StripSQLInjection(data["oId"].ToString()));
                }

                if (data["other_id"] != null && !string.IsNullOrEmpty(data["other_id"].ToString()))
                {
                    // The same id is matched against both FCustomerID and FOtherID2.
                    this.sql += string.Format(" and (FCustomerID = '{0}' or FOtherID2 = '{0}')", StringHelper.StripSQLInjection(data["other_id"].ToString()));
                }

                if (data["visitorIP"] != null && !string.IsNullOrEmpty(data["visitorIP"].ToString()))
                {
                    this.sql += string.Format(" and FVisitorIP = '{0}'", StringHelper.StripSQLInjection(data["visitorIP"].ToString()));
                }

                if (data["area"] != null && !string.IsNullOrEmpty(data["area"].ToString()))
                {
                    this.sql += string.Format(" and FArea = '{0}'", StringHelper.StripSQLInjection(data["area"].ToString()));
                }

                if (data["otherName"] != null && !string.IsNullOrEmpty(data["otherName"].ToString()))
                {
                    // otherNameLike 1 switches the source-name filter from exact match to a
                    // contains match.
                    if (data["otherNameLike"] != null && WCClient.Code.Common.CheckData.Check_Int(data["otherNameLike"]) == 1)
                    {
                        this.sql += string.Format(" and (FOtherName like '%{0}%')", StringHelper.StripSQLInjection(data["otherName"].ToString()));
                    }
                    else
                    {
                        this.sql += string.Format(" and FOtherName = '{0}'", StringHelper.StripSQLInjection(data["otherName"].ToString()));
                    }
                }

                if (data["landingPage"] != null && !string.IsNullOrEmpty(data["landingPage"].ToString()))
                {
                    this.sql += string.Format(" and FLandingPage = '{0}'", StringHelper.StripSQLInjection(data["landingPage"].ToString()));
                }

                if (data["refer"] != null && !string.IsNullOrEmpty(data["refer"].ToString()))
                {
                    this.sql += string.Format(" and FRefer = '{0}'", StringHelper.StripSQLInjection(data["refer"].ToString()));
                }

                if (this.sql.EndsWith(" and "))
                    this.sql = this.sql.Substring(0, this.sql.Length - 3);

                // Local data is used without a sync only when synced bounds exist, they cover the
                // whole requested range, and the last sync finished less than three minutes ago.
                if (WCClient.Code.AppGlobal.SyncHistoryMinTime != DateTime.MinValue && WCClient.Code.AppGlobal.SyncHistoryMaxTime != DateTime.MinValue)
                {
                    if (WCClient.Code.AppGlobal.SyncHistoryMinTime <= this.beginTime && WCClient.Code.AppGlobal.SyncHistoryMaxTime >= this.endTime && (WCClient.Code.AppGlobal.LastSyncCompleteTime.AddMinutes(3) > DateTime.Now))
                    {
                        BindData();
                        return;
                    }
                }
                // Handlers are removed before a possible re-subscribe, so repeated searches never
                // attach the same handler twice and never fire BindData more than once per event.
                WCClient.Code.AppGlobal.HistorySyncCompleted -= OnHistorySyncCompleted;
                WCClient.Code.AppGlobal.HistorySyncFail -= OnHistorySyncFail;
                WCClient.Code.AppGlobal.HistorySyncProgress -= OnHistorySyncProgress;

                // When Start returns true, the requested range is saved for OnHistorySyncCompleted
                // to merge into the global bounds, and the bind waits for the completion or
                // failure event; when it returns false, whatever is stored locally is bound right
                // away.
                if (WCClient.Code.SynchHistoryData.Start(beginTime, endTime, "frmHistory"))
                {
                    syncBegin = this.beginTime;
                    syncEnd = this.endTime;
                    WCClient.Code.AppGlobal.HistorySyncCompleted += OnHistorySyncCompleted;
                    WCClient.Code.AppGlobal.HistorySyncFail += OnHistorySyncFail;
                    WCClient.Code.AppGlobal.HistorySyncProgress += OnHistorySyncProgress;
                }
                else
                {
                    BindData();
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, so the page gets no data and no further notice for this
                // search.
                WCClient.Code.Common.LogHelper.Log("historyManager.BeginSearch=>" + ex.ToString());
            }
        }

        /// <summary>
        /// 分页事件
        /// </summary>
        /// <param name="pageIndex">当前页</param>
        public void PageChange(int pageIndex)
        {
            // Paging keeps the range, filters and order of the last search and only changes the
            // page read.
            this.page = pageIndex;
            this.BindData();
        }

        /// <summary>
        /// 快捷搜索
        /// </summary>
        public void QuickSearch(string name)
        {
            this.Chromium.ExecuteJavascript(string.Format("NoticeManager.Loading('{0}');", global::SessionServices.SessionProvider.GetDataSource()));
            // Clearing queryData and setting both times to DateTime.MinValue marks a quick search;
            // the range is passed on to GetHSessionList as it is.
            this.queryData = null;
            this.beginTime = DateTime.MinValue;
            this.endTime = DateTime.MinValue;
            this.page = 1;
            this.pageCount = 0;
            this.order = "FBeginDate desc";
            this.sql = string.Empty;

            // The same text is matched against the name and the begin date, and the operator
            // restriction matches the one in BeginSearch.
            this.sql += string.Format(" and (`FName` like '%{0}%' or FBeginDate like '%{0}%')", StringHelper.StripSQLInjection(name));
            if (!WCClient.Code.PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.Bit4))
                this.sql += string.Format(" and FOperatorName = '{0}'", WCClient.Code.Config.OperatorName);

            if (this.sql.EndsWith(" and "))
                this.sql = this.sql.Substring(0, this.sql.Length - 3);

            // Quick searches skip the sync check entirely and read only what is already stored.
            this.BindData();
        }

        /// <summary>
        /// 绑定记录
        /// </summary>
        private void BindData()
        {
            this.Chromium.ExecuteJavascript(string.Format("NoticeManager.Loading('{0}');", global::SessionServices.SessionProvider.GetOperatorId()));
            // The query runs on a thread-pool thread through the delegate's BeginInvoke, so the UI
            // thread is not blocked while the page is read.
            new Action(LoadHistoryData).BeginInvoke(null, null);
        }

        private void LoadHistoryData()
        {
            try
            {
                // pageCount is passed by ref and comes back as the total number of matching
                // records, not the number of pages.
                List<HSessionItem> historyList = new HistoryData().GetHSessionList(this.page, this.pageSize, ref this.pageCount, this.beginTime, this.endTime, this.sql, this.order);
                JObject data = new JObject();
                // An empty result is sent as null rather than an empty array.
                data.Add("historyList", (historyList == null || historyList.Count == 0) ? null : JToken.FromObject(historyList));
                data.Add("recordCount", this.pageCount);
                data.Add("pageIndex", this.page);
                data.Add("pageSize", this.pageSize);
                data.Add("currentPage", this.page);
                // Pages are rounded up: 45 records with a page size of 20 give Math.Ceiling(2.25)
                // = 3 pages.
                data.Add("pageCount", (int)Math.Ceiling(this.pageCount / (double)this.pageSize));
                data.Add("totalCount", this.pageCount);

                // The form may have closed while the query ran; with no handle, BeginInvoke would
                // throw, so the result is dropped.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                // The script call is marshalled back to the UI thread, where the page receives the
                // data and hides its loader.
                this.BeginInvoke(new Action(delegate ()
                {
                    // Dates in the JSON are written through the shared converter in Consts, so the
                    // page gets them in one format.
                    this.Chromium.ExecuteJavascript(string.Format("HistoryManager.LoadData({0});HistoryManager.ShowLoader(false);", JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter)));
                }));
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("HistoryManager.BindData=>" + ex.ToString());
            }
        }

        private void ShowRangeWarning()
        {
            // Runs on the UI thread from BeginSearch when a custom range is longer than 90 days.
            this.Chromium.ExecuteJavascript(string.Format("NoticeManager.Warning('{0}');", global::Session.SessionProvider.GetRangeMessage()));
        }

        /// <summary>
        /// 后台任务提示
        /// </summary>
        private void OnHistorySyncProgress(int a, string b)
        {
            // Only the text argument is shown as the loading notice; the integer argument is not
            // used.
            this.Chromium.ExecuteJavascript(string.Format("NoticeManager.Loading('{0}');", b));
        }

        /// <summary>
        /// 增量同步失败绑定
        /// </summary>
        private void OnHistorySyncFail(object a)
        {
            // If the sync fails, the page still gets whatever data is stored locally for the
            // range.
            BindData();
        }

        /// <summary>
        /// The range of the sync this form started, saved in BeginSearch and merged into the global
        /// bounds on completion.
        /// </summary>
        private DateTime syncBegin = DateTime.MinValue;
        private DateTime syncEnd = DateTime.MinValue;

        /// <summary>
        /// 增量同步完成绑定
        /// </summary>
        private void OnHistorySyncCompleted()
        {
            // The synced bounds widen only once a started sync has completed.
            if (WCClient.Code.AppGlobal.SyncHistoryMinTime == DateTime.MinValue || syncBegin < WCClient.Code.AppGlobal.SyncHistoryMinTime)
            {
                // The bounds only grow: syncing March 1–5 after March 3–10 moves the minimum to
                // March 1 and keeps the maximum at March 10.
                WCClient.Code.AppGlobal.SyncHistoryMinTime = syncBegin;
            }
            if (WCClient.Code.AppGlobal.SyncHistoryMaxTime == DateTime.MinValue || syncEnd > WCClient.Code.AppGlobal.SyncHistoryMaxTime)
            {
                WCClient.Code.AppGlobal.SyncHistoryMaxTime = syncEnd;
            }
            // LastSyncCompleteTime is not set here, so the three-minute reuse check in BeginSearch
            // depends on it being updated by the sync itself.
            BindData();
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal system-menu commands work as usual; only the
            // custom item added in OnLoad opens DevTools.
            base.WndProc(ref m);
            if (m.Msg == SystemMenuHelper.WmSysCommand && (int)m.WParam == SystemMenuHelper.CustomItemId)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        #region 事件
        private void OnBeforePopup(object a, CfxOnBeforePopupEventArgs b)
        {
            try
            {
                // Returning true cancels the Chromium popup window; the target URL goes to the
                // system browser instead.
                b.SetReturnValue(true);
                if (!string.IsNullOrEmpty(b.TargetUrl))
                {
                    WCClient.Code.Common.CheckData.OpenBrowser(b.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("Form1.OnBeforePopup=>" + ex.ToString());
            }
        }

        private void OnShowDevToolsExecute(object a, CfrV8HandlerExecuteEventArgs b)
        {
            // Handles a V8 callback from page script and opens DevTools on the form.
            this.ShowDevTools(null);
        }

        private void OnDragEnter(object a, CfxOnDragEnterEventArgs b)
        {
            // Returning true cancels the drag, so items dropped on the page are not loaded in the
            // browser.
            b.SetReturnValue(true);
        }

        private void OnBeforeResourceLoad(object a, CfxOnBeforeResourceLoadEventArgs b)
        {
            try
            {
                // A localhost path that names an existing file in the voice cache is served from
                // there; any other localhost path is tried in the video cache.
                if (b.Request.Url.StartsWith("http://localhost/") && File.Exists(Path.Combine(WCClient.Code.Config.CacheVoiceDir, b.Request.Url.Replace("http://localhost/", ""))))
                {
                    // Each URL is registered once in WebResources, so later requests for the same
                    // URL are served from the existing entry.
                    if (!this.Chromium.WebResources.ContainsKey(b.Request.Url))
                    {
                        string fileVoice = Path.Combine(WCClient.Code.Config.CacheVoiceDir, b.Request.Url.Replace("http://localhost/", ""));
                        if (File.Exists(fileVoice))
                        {
                            WebResource resourceVoice = this.Chromium.GetLocalFile(Path.Combine(WCClient.Code.Config.CacheVoiceDir, fileVoice));
                            if (resourceVoice != null)
                            {
                                this.Chromium.WebResources.Add(b.Request.Url, resourceVoice);
                            }
                        }
                    }
                }
                else if (b.Request.Url.StartsWith("http://localhost/"))
                {
                    if (!this.Chromium.WebResources.ContainsKey(b.Request.Url))
                    {
                        string fileVideo = Path.Combine(WCClient.Code.Config.CacheVideoDir, b.Request.Url.Replace("http://localhost/", ""));
                        if (File.Exists(fileVideo))
                        {
                            WebResource resourceVideo = this.Chromium.GetLocalFile(Path.Combine(WCClient.Code.Config.CacheVideoDir, fileVideo));
                            if (resourceVideo != null)
                            {
                                this.Chromium.WebResources.Add(b.Request.Url, resourceVideo);
                            }
                        }
                    }
                }
                // The request always continues once no exception is thrown, whether or not a local
                // file was mapped.
                b.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                // On an exception the callback is not continued, and the error is only logged.
                WCClient.Code.Common.LogHelper.Log("Form1.OnBeforeResourceLoad=>" + ex.ToString());
            }
        }

        private void OnLoadEnd(object a, CfxOnLoadEndEventArgs b)
        {
            try
            {
                // Gathers account, operator, server and UI settings into one object that the page
                // reads as window.winformiumHost.
                JObject globalObject = new JObject();
                globalObject.Add("accountID", WCClient.Code.Config.AccountID);
                globalObject.Add("operatorID", WCClient.Code.Config.OperatorID);
                globalObject.Add("operatorName", WCClient.Code.Config.OperatorName);
                globalObject.Add("groupID", WCClient.Code.Config.GroupID);
                globalObject.Add("avatar", WCClient.Code.Config.Avatar);
                globalObject.Add("uploadURL", WCClient.Code.Config.UploadURL);
                globalObject.Add("customerFields", WCClient.Code.Config.CustomerVisibleFields);
                globalObject.Add("customerFieldsName", WCClient.Code.Config.CustomerFieldsName);
                globalObject.Add("faceURL", WCClient.Code.Config.FaceURL);
                globalObject.Add("avatarURL", WCClient.Code.Config.AvatarURL);
                globalObject.Add("appTitle", (string)global::AppSettingsHost.IconProvider.AppTitle);
                globalObject.Add("serverURL", WCClient.Code.Config.ServerURL);
                globalObject.Add("weChatHost", WCClient.Code.Config.WeChatHost);
                // The role's permission set comes from the operator cache; when it is missing, the
                // page gets an empty string instead of a permission string.
                RoleItem permissionFunc = OperatorCacheManager.GetCacheModel<RoleItem>(string.Format("Permission_{0}", WCClient.Code.Config.RoleID), "");
                globalObject.Add("rolePermissionFunc", permissionFunc == null ? "" : WCClient.Code.PermissionHelper.GetOperatorPermissionString(permissionFunc.permission));
                // Dictionary entries of type 4 supply the quick-reply list.
                List<DictionaryItem> dictionaryItems = SettingCacheManager.GetCacheList<DictionaryItem>(string.Format("Dictionary_{0}", 4), "");
                globalObject.Add("messageQuickReply", JToken.FromObject(dictionaryItems));
                globalObject.Add("historyColumns", WCClient.Code.Config.UserSetting.HistoryColumns);
                globalObject.Add("mpHost", WCClient.Code.Config.MPHost);
                string initJavascript = string.Format("window.winformiumHost = {0};", Newtonsoft.Json.JsonConvert.SerializeObject(globalObject, Newtonsoft.Json.Formatting.None));
                // This runs on every load end, so a reload or navigation sets the global again
                // before the page's own scripts use it.
                this.ExecuteJavascript(initJavascript);
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("Form1.OnLoadEnd=>" + ex.ToString());
            }
        }
        #endregion
    }
}
