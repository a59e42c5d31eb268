/*
 * Runs the Chromium-hosted page for searching past chat sessions. BeginSearch, QuickSearch and
 * PageChange turn a query into a date window, a SQL condition string, an order clause and a page
 * number, all held in fields that LoadHistoryData later reads on a thread-pool delegate.
 * BeginSearch queries at once when the globally recorded synced range covers the window and the
 * last sync completed less than three minutes ago. Otherwise it starts a background sync and
 * subscribes to the AppGlobal sync events, whose completion and failure handlers then query.
 * Results reach the page through BeginInvoke and App.loadData. Other handlers cancel popups,
 * refuse drags, send startup configuration to App.load and register cached voice and video files
 * for matching request URLs.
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
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmHistory : WinFormium
    {
        /// <summary>
        /// Standard layout setup; it is also where Load and FormClosing are wired, so the dev-tools
        /// menu entry and the event unsubscription on close depend on this method having run.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1008, 825);
            this.Margin = new Padding(2, 2, 2, 2);
            this.MinimumSize = new Size(1024, 800);
            this.Name = "frmHistory";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmHistory";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosing += new FormClosingEventHandler(this.frmHistory_FormClosing);
            this.Load += new EventHandler(this.frmHistory_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// V8 callback from the page; the sender and arguments are ignored and no return value is
        /// set.
        /// </summary>
        private void menuFuncDevTools_Invoke(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools(null);
        }

        private void browser_LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true cancels the popup, so no second Chromium window opens; a
                // non-empty target URL is handed to CheckData.OpenBrowser instead, and any
                // exception is only logged.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("屏蔽弹出链接时出错：" + ex.ToString());
            }
        }

        private void browser_DragHandler_OnDragEnter(object sender, CfxOnDragEnterEventArgs args)
        {
            // Returning true cancels the drag, so nothing can be dropped onto the page.
            args.SetReturnValue(true);
        }

        private void frmHistory_Load(object sender, EventArgs e)
        {
            // The dev-tools item is added to the system menu only for the three account IDs listed
            // here; WndProc reacts to its command.
            if (WCClient.Code.Config.AccountID == 100000L || WCClient.Code.Config.AccountID == 100005L || WCClient.Code.Config.AccountID == 100162L)
            {
                SystemMenu.AppendDevToolsItem(this);
            }
        }

        /// <summary>
        /// 窗口关闭结束
        /// </summary>
        private void frmHistory_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The sync events are static, so unsubscribing stops them from keeping this form alive
            // or calling SearchData after close; CancelDownload uses the same "frmHistory" key
            // passed to SynchHistoryData.Start. Removing a handler that was never added does
            // nothing.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(this.AppGlobal_HistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(this.AppGlobal_HistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(this.AppGlobal_HistorySyncProgress);
            SynchHistoryData.Instance.CancelDownload("frmHistory");
        }

        /// <summary>
        /// Rebuilds the whole query on each call: date window, condition string, order and paging
        /// are reset here, then read by LoadHistoryData on another thread.
        /// </summary>
        public void BeginSearch(JObject data)
        {
            this.Chromium.ExecuteJavascript("App.showIndicator('" + LangText.Searching() + "');");
            try
            {
                this.queryData = data;
                int dateType = CheckData.Check_Int(data["type"]);
                DateTime now = DateTime.Now;
                // Default window, used for any type other than 0, 2, 3 or 4: today from midnight
                // up to the current moment.
                this.beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                this.endTime = DateTime.Now;
                if (dateType == 0)
                {
                    this.beginTime = CheckData.Check_DateTime(data["beginTime"]);
                    this.endTime = CheckData.Check_DateTime(data["endTime"]);
                    // A missing, unparsable or reversed custom range falls back to all of today,
                    // 00:00:00 to 23:59:59, not just up to now.
                    if (this.beginTime == DateTime.MinValue || this.endTime == DateTime.MinValue || this.endTime < this.beginTime)
                    {
                        this.beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        this.endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else if ((this.endTime - this.beginTime).TotalDays > 90.0)
                    {
                        // TotalDays counts fractions, so day 1 00:00 to day 91 23:59:59 is about
                        // 90.99 days and is rejected. The early return skips the query, but
                        // beginTime and endTime already hold the rejected values.
                        this.BeginInvoke(new Action(this.ShowDateRangeError));
                        return;
                    }
                }
                else if (dateType == 2)
                {
                    // Yesterday only: midnight at the start of yesterday through 23:59:59 of the
                    // same day, because begin moves back first and end is built from the moved
                    // begin.
                    this.beginTime = this.beginTime.AddDays(-1.0);
                    this.endTime = this.beginTime.AddDays(1.0).AddSeconds(-1.0);
                }
                else if (dateType == 3)
                {
                    // Type 3 keeps endTime at now, so the window is midnight seven days back until
                    // the present; type 4 does the same over thirty days.
                    this.beginTime = this.beginTime.AddDays(-7.0);
                }
                else if (dateType == 4)
                {
                    this.beginTime = this.beginTime.AddDays(-30.0);
                }
                this.PageIndex = 1;
                this.totalCount = 0;
                this.order = "ORDER BY 会话时间 Desc";
                this.sql = string.Empty;
                // Every filter appends " condition AND", so a non-empty string always ends in
                // "AND" until it is trimmed further down. A keyword "ab" yields " (用户昵称 like
                // N'%ab%' OR 用户ID like N'%ab%') AND".
                if (data["keyword"] != null && !string.IsNullOrEmpty(data["keyword"].ToString()))
                {
                    this.sql = this.sql + " (用户昵称 like N'%" + StringHelper.StripSQLInjection(data["keyword"].ToString()) + "%' OR 用户ID like N'%" + StringHelper.StripSQLInjection(data["keyword"].ToString()) + "%') AND";
                }
                // Operators without permission k4 are limited to their own sessions, and any
                // operatorName in the query is ignored; with k4, operatorName is an optional
                // filter.
                if (!PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.k4))
                {
                    this.sql = this.sql + " 所属客服=N'" + WCClient.Code.Config.OperatorName + "' AND";
                }
                else if (data["operatorName"] != null && !string.IsNullOrEmpty(data["operatorName"].ToString()))
                {
                    this.sql = this.sql + " 所属客服=N'" + StringHelper.StripSQLInjection(data["operatorName"].ToString()) + "' AND";
                }
                if (data["countryCode"] != null && !string.IsNullOrEmpty(data["countryCode"].ToString()))
                {
                    this.sql = this.sql + " 国际区号=N'" + StringHelper.StripSQLInjection(data["countryCode"].ToString()) + "' AND";
                }
                // Only readFlag values above -1 filter the 已撤回 column, so -1 means any.
                if (data["readFlag"] != null && CheckData.Check_Int(data["readFlag"]) > -1)
                {
                    this.sql = this.sql + " (已撤回=" + CheckData.Check_Int(data["readFlag"]).ToString() + ") AND";
                }
                if (data["waiter"] != null && !string.IsNullOrEmpty(data["waiter"].ToString()))
                {
                    this.sql = this.sql + " 由谁发起=N'" + StringHelper.StripSQLInjection(data["waiter"].ToString()) + "' AND";
                }
                // The list is reused by the four array filters and cleared before each. Each array
                // becomes one parenthesized OR group, and an empty array adds nothing. Example:
                // sessionTypes [1,3] gives " (会话类型='1' OR 会话类型='3') AND".
                List<string> conditions = new List<string>();
                if (data["sessionTypes"] != null)
                {
                    int sessionType = 0;
                    conditions.Clear();
                    foreach (JToken token in (IEnumerable<JToken>)data["sessionTypes"])
                    {
                        // An element that is not a plain value makes this cast throw; the outer
                        // catch logs it and no search runs.
                        JValue item = (JValue)token;
                        sessionType = CheckData.Check_Int(item.ToString());
                        conditions.Add("会话类型='" + sessionType + "'");
                    }
                    if (conditions.Count > 0)
                    {
                        this.sql = this.sql + " (" + string.Join(" OR ", conditions) + ") AND";
                    }
                }
                if (data["category"] != null)
                {
                    conditions.Clear();
                    string category = string.Empty;
                    foreach (JToken token in (IEnumerable<JToken>)data["category"])
                    {
                        JValue item = (JValue)token;
                        category = item.ToString();
                        conditions.Add("会话类别=N'" + StringHelper.StripSQLInjection(category) + "'");
                    }
                    if (conditions.Count > 0)
                    {
                        this.sql = this.sql + " (" + string.Join(" OR ", conditions) + ") AND";
                    }
                }
                if (data["agent"] != null)
                {
                    int engineValue = 0;
                    conditions.Clear();
                    SearchEngine engine = SearchEngine.none;
                    string domain = string.Empty;
                    foreach (JToken token in (IEnumerable<JToken>)data["agent"])
                    {
                        JValue item = (JValue)token;
                        engineValue = CheckData.Check_Int(item.ToString());
                        engine = (SearchEngine)engineValue;
                        domain = CheckData.GetSearchEngineDomain(engine);
                        // Engine values with no domain are skipped, so an agent array made only of
                        // such values adds no group.
                        if (!string.IsNullOrEmpty(domain))
                        {
                            conditions.Add("来源网站=N'" + StringHelper.StripSQLInjection(domain) + "'");
                        }
                    }
                    if (conditions.Count > 0)
                    {
                        this.sql = this.sql + " (" + string.Join(" OR ", conditions) + ") AND";
                    }
                }
                if (data["initiators"] != null)
                {
                    int initiator = 0;
                    conditions.Clear();
                    foreach (JToken token in (IEnumerable<JToken>)data["initiators"])
                    {
                        JValue item = (JValue)token;
                        initiator = CheckData.Check_Int(item.ToString());
                        conditions.Add("本人发起='" + initiator + "'");
                    }
                    if (conditions.Count > 0)
                    {
                        this.sql = this.sql + " (" + string.Join(" OR ", conditions) + ") AND";
                    }
                }
                int compare = -1;
                int value = -1;
                if (data["duration"] != null)
                {
                    compare = CheckData.Check_Int(data["duration"]["compare"]);
                    value = CheckData.Check_Int(data["duration"]["value"]);
                    // compare 1 gives ">=" and any other value above -1 gives "<=". For example,
                    // compare 0 with value 60 gives " (会话时长<=60) AND"; a missing compare leaves
                    // the filter out.
                    if (compare > -1)
                    {
                        this.sql = string.Concat(new object[] { this.sql, " (会话时长", compare == 1 ? ">=" : "<=", value, ") AND" });
                    }
                }
                // Reset so a duration filter's values cannot carry over when messageCount is
                // missing.
                compare = -1;
                value = -1;
                if (data["messageCount"] != null)
                {
                    compare = CheckData.Check_Int(data["messageCount"]["compare"]);
                    value = CheckData.Check_Int(data["messageCount"]["value"]);
                    if (compare > -1)
                    {
                        this.sql = string.Concat(new object[] { this.sql, " (消息条数", compare == 1 ? ">=" : "<=", value, ") AND" });
                    }
                }
                if (data["nickName"] != null && !string.IsNullOrEmpty(data["nickName"].ToString()))
                {
                    // The two appends build one group: the name must match either the nickname or
                    // the remark name exactly.
                    this.sql = this.sql + " (用户昵称=N'" + StringHelper.StripSQLInjection(data["nickName"].ToString()) + "' OR";
                    this.sql = this.sql + " 备注名=N'" + StringHelper.StripSQLInjection(data["nickName"].ToString()) + "') AND";
                }
                if (data["errorLevel"] != null && !string.IsNullOrEmpty(data["errorLevel"].ToString()))
                {
                    this.sql = this.sql + " 错误级别=N'" + StringHelper.StripSQLInjection(data["errorLevel"].ToString()) + "' AND";
                }
                if (data["userId"] != null && !string.IsNullOrEmpty(data["userId"].ToString()))
                {
                    this.sql = this.sql + " 用户ID=N'" + StringHelper.StripSQLInjection(data["userId"].ToString()) + "' AND";
                }
                if (data["waiterCode"] != null && !string.IsNullOrEmpty(data["waiterCode"].ToString()))
                {
                    this.sql = this.sql + " 会话状态=N'" + StringHelper.StripSQLInjection(data["waiterCode"].ToString()) + "' AND";
                }
                if (data["content"] != null && !string.IsNullOrEmpty(data["content"].ToString()))
                {
                    // fuzzy 1 switches the content filter from exact equality to a substring LIKE
                    // match.
                    if (data["fuzzy"] != null && CheckData.Check_Int(data["fuzzy"]) == 1)
                    {
                        this.sql = this.sql + " (聊天内容 like N'%" + StringHelper.StripSQLInjection(data["content"].ToString()) + "%') AND";
                    }
                    else
                    {
                        this.sql = this.sql + " 聊天内容=N'" + StringHelper.StripSQLInjection(data["content"].ToString()) + "' AND";
                    }
                }
                if (data["groupID"] != null && !string.IsNullOrEmpty(data["groupID"].ToString()))
                {
                    this.sql = this.sql + " 客服分组ID=N'" + StringHelper.StripSQLInjection(data["groupID"].ToString()) + "' AND";
                }
                if (data["cityID"] != null && !string.IsNullOrEmpty(data["cityID"].ToString()))
                {
                    this.sql = this.sql + " 客服城市ID=N'" + StringHelper.StripSQLInjection(data["cityID"].ToString()) + "' AND";
                }
                if (this.sql.EndsWith("AND"))
                {
                    // Dropping the last three characters removes the trailing "AND" but keeps the
                    // space before it; with no filters sql stays empty.
                    this.sql = this.sql.Substring(0, this.sql.Length - 3);
                }
                if (AppGlobal.SyncHistoryMinTime != DateTime.MinValue && AppGlobal.SyncHistoryMaxTime != DateTime.MinValue)
                {
                    // The date window must lie inside the recorded synced bounds, and the last
                    // completed sync must be under three minutes old. For example, with bounds
                    // from 30 days back to today 23:59:59 and a sync finished two minutes ago, a
                    // yesterday search queries right away.
                    if (AppGlobal.SyncHistoryMinTime <= this.beginTime && AppGlobal.SyncHistoryMaxTime >= this.endTime && AppGlobal.LastSyncCompleteTime.AddMinutes(3.0) > DateTime.Now)
                    {
                        this.SearchData();
                        return;
                    }
                }
                // 开启数据采集服务的同步线程
                AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(this.AppGlobal_HistorySyncCompleted);
                // Unsubscribing before subscribing keeps repeated searches from stacking handlers,
                // which would make one completion run SearchData several times.
                AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(this.AppGlobal_HistorySyncFail);
                AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(this.AppGlobal_HistorySyncProgress);
                // Handlers are added only when a sync actually starts, and they stay until the
                // next BeginSearch or form close. If Start returns false, the search runs on the
                // existing data.
                if (SynchHistoryData.Start(this.beginTime, this.endTime, "frmHistory"))
                {
                    // Stored so the completion handler widens the global bounds by exactly the
                    // window this sync covered.
                    syncBegin = this.beginTime;
                    syncEnd = this.endTime;
                    AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(this.AppGlobal_HistorySyncCompleted);
                    AppGlobal.HistorySyncFail += new HistorySyncFailHandler(this.AppGlobal_HistorySyncFail);
                    AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(this.AppGlobal_HistorySyncProgress);
                }
                else
                {
                    this.SearchData();
                }
            }
            catch (Exception ex2)
            {
                LogHelper.Log("检索会话记录出错：" + ex2.ToString());
            }
        }

        /// <summary>
        /// 分页显示
        /// </summary>
        /// <param name="pageIndex"></param>
        public void PageChange(int pageIndex)
        {
            // Reuses the date window, condition string and order from the last search, so only the
            // page moves; totalCount is refreshed by the query.
            this.PageIndex = pageIndex;
            this.SearchData();
        }

        /// <summary>
        /// 快速检索
        /// </summary>
        /// <param name="name"></param>
        public void QuickSearch(string name)
        {
            this.Chromium.ExecuteJavascript("App.showIndicator('" + LangText.Searching() + "');");
            this.queryData = null;
            // QuickSearch starts no sync, and DateTime.MinValue bounds are passed to
            // GetHSessionList as they are.
            this.beginTime = DateTime.MinValue;
            this.endTime = DateTime.MinValue;
            this.PageIndex = 1;
            this.totalCount = 0;
            this.order = "ORDER BY 会话时间 Desc";
            this.sql = string.Empty;
            // The name filter is added even for a null or empty name, which becomes like N'%%', so
            // sql is never empty here.
            this.sql = this.sql + " (用户昵称 like N'%" + StringHelper.StripSQLInjection(name ?? string.Empty) + "%' OR 用户ID like N'%" + StringHelper.StripSQLInjection(name ?? string.Empty) + "%') AND";
            if (!PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.k4))
            {
                this.sql = this.sql + " 所属客服=N'" + WCClient.Code.Config.OperatorName + "' AND";
            }
            if (this.sql.EndsWith("AND"))
            {
                this.sql = this.sql.Substring(0, this.sql.Length - 3);
            }
            this.SearchData();
        }

        /// <summary>
        /// 数据采集接口GetSyncHistory执行进度回调
        /// </summary>
        /// <param name="process"></param>
        /// <param name="message"></param>
        private void AppGlobal_HistorySyncProgress(int process, string message)
        {
            // The progress number is ignored; only the message text is shown in the page
            // indicator.
            this.Chromium.ExecuteJavascript("App.showIndicator('" + message + "');");
        }

        /// <summary>
        /// 数据采集接口GetSyncHistory返回失败
        /// </summary>
        /// <param name="state"></param>
        private void AppGlobal_HistorySyncFail(object state)
        {
            // A failed sync still runs the search, on whatever data exists, and the synced bounds
            // stay unchanged.
            this.SearchData();
        }

        /// <summary>
        /// Window of the sync this form last started successfully; set in BeginSearch and read only
        /// by AppGlobal_HistorySyncCompleted.
        /// </summary>
        private DateTime syncBegin = DateTime.MinValue;
        private DateTime syncEnd = DateTime.MinValue;

        /// <summary>
        /// 数据采集接口GetSyncHistory执行完毕回调
        /// </summary>
        private void AppGlobal_HistorySyncCompleted()
        {
            // The synced bounds widen only once a started sync has completed.
            if (AppGlobal.SyncHistoryMinTime == DateTime.MinValue || syncBegin < AppGlobal.SyncHistoryMinTime)
            {
                // Bounds only grow. If the recorded minimum is 7 days back and this sync began 30
                // days back, the minimum moves to 30 days back; a sync entirely inside the bounds
                // changes nothing.
                AppGlobal.SyncHistoryMinTime = syncBegin;
            }
            if (AppGlobal.SyncHistoryMaxTime == DateTime.MinValue || syncEnd > AppGlobal.SyncHistoryMaxTime)
            {
                AppGlobal.SyncHistoryMaxTime = syncEnd;
            }
            this.SearchData();
        }

        /// <summary>
        /// 检索指定条件下的历史会话数据
        /// </summary>
        private void SearchData()
        {
            this.Chromium.ExecuteJavascript("App.showIndicator('" + LangText.Loading() + "');");
            // The asynchronous delegate returns at once, so the UI thread is not blocked;
            // LoadHistoryData catches its own exceptions, and EndInvoke is never called.
            new Action(this.LoadHistoryData).BeginInvoke(null, null);
        }

        private void LoadHistoryData()
        {
            List<HSessionItem> list = null;
            try
            {
                // totalCount goes by ref, so GetHSessionList fills in the total match count that
                // the paging values below are computed from.
                list = new HistoryData().GetHSessionList(this.PageIndex, this.PageSize, ref this.totalCount, this.beginTime, this.endTime, this.sql, this.order);
                JObject result = new JObject();
                // An empty page sends null rather than an empty array. pageCount rounds up: 45
                // records at 20 per page gives 3, and 0 records gives 0.
                result.Add("records", (list != null && list.Count != 0) ? JToken.FromObject(list) : null);
                result.Add("recordCount", this.totalCount);
                result.Add("pageIndex", this.PageIndex);
                result.Add("pageSize", this.PageSize);
                result.Add("currentPage", this.PageIndex);
                result.Add("pageCount", (int)Math.Ceiling((double)this.totalCount / (double)this.PageSize));
                result.Add("totalCount", this.totalCount);
                // BeginInvoke throws when the form has no handle, so results that arrive after the
                // form closed are dropped here.
                if (!base.IsHandleCreated || base.IsDisposed)
                {
                    return;
                }
                this.BeginInvoke(new Action(delegate
                {
                    // The JSON is placed straight into the script as the argument object, with
                    // dates written by Consts.DateTimeConverter.
                    this.Chromium.ExecuteJavascript("App.loadData(" + JsonConvert.SerializeObject(result, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + ");");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("加载会话记录列表出错：" + ex.ToString());
            }
        }

        private void ShowDateRangeError()
        {
            // Reached through BeginInvoke from BeginSearch when a custom range is longer than 90
            // days.
            this.Chromium.ExecuteJavascript("App.msg('" + TipText.DateRangeExceeded() + "');");
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 处理系统菜单中的开发者工具命令
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so normal system commands still work; afterwards the
            // custom command ID added by AppendDevToolsItem opens the dev tools.
            base.WndProc(ref m);
            if (m.Msg == SystemMenu.WM_SYSCOMMAND && (int)m.WParam == SystemMenu.IDM_DEVTOOLS)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        /// <summary>
        /// 框架加载的时候
        /// </summary>
        private void browser_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Collects configuration, the role permission string and a cached dictionary list
                // into one object for App.load. CEF raises load-end for each frame that finishes,
                // so this can run more than once per page.
                JObject data = new JObject();
                data.Add("AppTitle", AppInfo.AppTitle);
                data.Add("AccountID", WCClient.Code.Config.AccountID);
                data.Add("OperatorID", WCClient.Code.Config.OperatorID);
                data.Add("OperatorName", WCClient.Code.Config.OperatorName);
                data.Add("GroupID", WCClient.Code.Config.GroupID);
                data.Add("serverUrl", WCClient.Code.Config.ServerURL);
                data.Add("UploadURL", WCClient.Code.Config.UploadURL);
                data.Add("FaceURL", WCClient.Code.Config.FaceURL);
                data.Add("AvatarURL", WCClient.Code.Config.AvatarURL);
                data.Add("MPHost", WCClient.Code.Config.MPHost);
                data.Add("WeChatHost", WCClient.Code.Config.WeChatHost);
                data.Add("Avatar", WCClient.Code.Config.Avatar);
                data.Add("searchhistory_tab", WCClient.Code.Config.UserSetting.HistoryColumns);
                RoleItem roleModel = WCClient.Code.OperatorCacheManager.GetCacheModel<RoleItem>("Role_" + WCClient.Code.Config.RoleID, "");
                // If the role is not in the cache, the page gets an empty permission string.
                data.Add("PermissionString", roleModel == null ? "" : PermissionHelper.GetOperatorPermissionString(roleModel.permission));
                data.Add("accept_tab", WCClient.Code.Config.CustomerFieldsName);
                data.Add("visible_tab", WCClient.Code.Config.CustomerVisibleFields);
                List<DictionaryItem> list = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>("Dictionary_" + 4, "");
                data.Add("ChatHistoryLink", JToken.FromObject(list));
                this.ExecuteJavascript("App.load(" + JsonConvert.SerializeObject(data, Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("框架加载时出错：" + ex.ToString());
            }
        }

        /// <summary>
        /// 加载本地缓存的语音和视频资源
        /// </summary>
        private void browser_RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                // The request URL's path is mapped under CacheVoiceDir. TrimStart('/') matters
                // because Path.Combine returns the second argument alone when it starts with a
                // separator. Example: a URL path /sub/a.amr maps to CacheVoiceDir combined with
                // sub/a.amr.
                if (e.Request.Url.StartsWith("http://public-voice.example:10010"))
                {
                    // The table is keyed by full URL, so after one file is registered, later
                    // requests for it skip the file check.
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string voiceFile = Path.Combine(WCClient.Code.Config.CacheVoiceDir, e.Request.Url.Replace("http://public-voice.example:10010", "").TrimStart('/'));
                        if (File.Exists(voiceFile))
                        {
                            WebResource resource = this.Chromium.GetLocalFile(Path.Combine(WCClient.Code.Config.CacheVoiceDir, voiceFile));
                            if (resource != null)
                            {
                                this.Chromium.WebResources.Add(e.Request.Url, resource);
                            }
                        }
                    }
                }
                else if (e.Request.Url.StartsWith("http://public-video.example:10011"))
                {
                    // Same mapping as the voice branch, for the video host and CacheVideoDir.
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string videoFile = Path.Combine(WCClient.Code.Config.CacheVideoDir, e.Request.Url.Replace("http://public-video.example:10011", "").TrimStart('/'));
                        if (File.Exists(videoFile))
                        {
                            WebResource resource = this.Chromium.GetLocalFile(Path.Combine(WCClient.Code.Config.CacheVideoDir, videoFile));
                            if (resource != null)
                            {
                                this.Chromium.WebResources.Add(e.Request.Url, resource);
                            }
                        }
                    }
                }
                // Each request goes on, whether or not a cached file was registered; URLs on other
                // hosts are never touched.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("隐藏网络资源加载出错：" + ex.ToString());
            }
        }
    }
}
