/*
 * Shows stored message-history sessions in an embedded Chromium page and answers the page's search
 * and paging requests. When a page load ends, a JSON config is pushed into __Page.Init. The page
 * then calls BeginSearch, which turns the filters into beginTime/endTime and a SQL fragment kept
 * in fields. It either queries at once or starts a history sync for that range and queries when
 * the sync ends. RefreshRecords reads one page of sessions on a pool thread and marshals the JSON
 * back to the UI thread for __HistoryController.ShowList; PageChange and QuickSearch reuse the
 * same fields.
 */
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data.History;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmHistory : WinFormium
    {
        /// <summary>
        /// Releases the designer components only when disposing is true, then always lets the base
        /// form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        
        /// <summary>
        /// Designer layout: the form opens maximized and centered with a fixed minimum size, and it
        /// wires the Load handler (dev tools hotkey) and the FormClosing handler (sync cleanup).
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 825);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmHistory_FormClosing);
            this.Load += new System.EventHandler(this.frmHistory_Load);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "frmHistory";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.ResumeLayout(false);
            this.Text = "frmHistory";
        }

        /// <summary>
        /// Setting the return value to true cancels the Chromium popup, so links that would open a
        /// new window go to CheckData.OpenBrowser instead; a popup with an empty target URL is
        /// cancelled and nothing is opened.
        /// </summary>
        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("LifeSpanHandler_OnBeforePopup:" + ex.ToString());
            }
        }

        /// <summary>
        /// Script-callable handler that opens the dev tools with no inspect position.
        /// </summary>
        private void ShowDevTools_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools(null);
        }

        /// <summary>
        /// Runs each time the load-end event fires, so the page is re-initialised after every load
        /// with the current account, operator, server and permission settings.
        /// </summary>
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject config = new JObject();
                config.Add("appTitle", Properties.Settings.Default.Language.AppTitle);
                config.Add("accountID", Config.AccountID);
                config.Add("operatorID", Config.OperatorID);
                config.Add("operatorName", Config.OperatorName);
                config.Add("groupID", Config.GroupID);
                config.Add("serverURL", Config.ServerURL);
                config.Add("uploadURL", Config.UploadURL);
                config.Add("faceURL", Config.FaceURL);
                config.Add("avatarURL", Config.AvatarURL);
                config.Add("mpHost", Config.MPHost);
                config.Add("weChatHost", Config.WeChatHost);
                config.Add("avatar", Config.Avatar);
                config.Add("historyColumns", Config.UserSetting.HistoryColumns);
                config.Add("accountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                // If no cached role exists for the current RoleID, operatorPermission is sent as
                // an empty string rather than failing.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("Role_" + Config.RoleID, "");
                config.Add("operatorPermission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                config.Add("customerFieldsName", Config.CustomerFieldsName);
                config.Add("customerVisibleFields", Config.CustomerVisibleFields);
                List<DictionaryItem> dictionary = SettingCacheManager.GetCacheList<DictionaryItem>("Dictionary_" + 4, "");
                config.Add("dictionary", JToken.FromObject(dictionary));
                // The config is serialized without indentation so it fits into a single script
                // call; Init runs before the loading overlay is hidden.
                ExecuteJavascript("__Page.Init(" + JsonConvert.SerializeObject(config, Formatting.None) + ");__Page.HideLoading();");
            }
            catch (Exception ex)
            {
                LogHelper.Log("LoadHandler_OnLoadEnd:" + ex.ToString());
            }
        }

        /// <summary>
        /// Serves cached voice and video files locally: the URL prefix is stripped to get a
        /// relative file name, and a file found under the matching cache directory is registered
        /// under the full URL. For example, a voice URL ending in "/a.amr" maps to
        /// CacheVoiceDir\a.amr.
        /// </summary>
        private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                string url = e.Request.Url;
                if (url.StartsWith("http://cache.example/voice/"))
                {
                    // The ContainsKey check keeps a URL that was already registered by an earlier
                    // request from being added a second time.
                    if (!Chromium.WebResources.ContainsKey(url))
                    {
                        string voiceFile = Path.Combine(Config.CacheVoiceDir, url.Replace("http://cache.example/voice/", ""));
                        if (File.Exists(voiceFile))
                        {
                            WebResource resource = Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, voiceFile));
                            if (resource != null)
                            {
                                Chromium.WebResources.Add(url, resource);
                            }
                        }
                    }
                }
                else if (url.StartsWith("http://cache.example/video/"))
                {
                    if (!Chromium.WebResources.ContainsKey(url))
                    {
                        string videoFile = Path.Combine(Config.CacheVideoDir, url.Replace("http://cache.example/video/", ""));
                        if (File.Exists(videoFile))
                        {
                            WebResource resource = Chromium.GetLocalFile(Path.Combine(Config.CacheVideoDir, videoFile));
                            if (resource != null)
                            {
                                Chromium.WebResources.Add(url, resource);
                            }
                        }
                    }
                }
                // The request is always allowed to continue, whether or not a local resource was
                // registered for it.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("RequestHandler_OnBeforeResourceLoad:" + ex.ToString());
            }
        }

        /// <summary>
        /// The dev tools hotkey is registered only when dev tools are enabled, so WndProc never
        /// sees that hotkey otherwise.
        /// </summary>
        private void frmHistory_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                HotKeyHelper.RegisterDevToolsHotKey(this);
            }
        }

        /// <summary>
        /// A hotkey message carrying the dev tools id gets normal processing and then opens the dev
        /// tools; every other message just goes to the base procedure.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            if (
                m.Msg == HotKeyHelper.WM_HOTKEY && (int)m.WParam == HotKeyHelper.DevToolsHotKeyId)
            {
                base.WndProc(ref m);
                Chromium.ShowDevTools(null);
            }
            else
            {
                base.WndProc(ref m);
            }
        }

        /// <summary>
        /// Builds the date range and the SQL filter from the page's JSON, resets paging, and then
        /// either reuses an already synced range or starts a sync for the new range.
        /// </summary>
        public void BeginSearch(JObject data)
        {
            Chromium.ExecuteJavascript("__Page.ShowLoading('" + Properties.Settings.Default.Language.Loading + "')");
            try
            {
                queryData = data;
                int searchType = CheckData.Check_Int(data["searchType"]);//查询类型
                DateTime dtNow = DateTime.Now;
                // Defaults cover searchType 1 and any unrecognised type: from midnight today up to
                // the current moment.
                this.beginTime = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);//开始时间   
                this.endTime = DateTime.Now; //结束时间 
                if (searchType == 0)
                {
                    beginTime = CheckData.Check_DateTime(data["beginTime"]);//开始时间
                    endTime = CheckData.Check_DateTime(data["endTime"]);//结束时间 
                    // An unparsed or reversed custom range falls back to the whole of today,
                    // 00:00:00 to 23:59:59.
                    if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                    {
                        beginTime = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 0, 0, 0);//默认为今天
                        endTime = new DateTime(dtNow.Year, dtNow.Month, dtNow.Day, 23, 59, 59);
                    }
                    else
                    {
                        // A custom range longer than 90 days is rejected: a message is shown and
                        // the method returns before the filter, paging or sync state are touched,
                        // so the previous results stay on screen.
                        if ((endTime - beginTime).TotalDays > 90)
                        {
                            this.BeginInvoke(new Action(delegate 
                            {
                                Chromium.ExecuteJavascript("__PageIndex.ShowMessage('History List is too long,maximum 90-day data is displayed.');__Page.HideLoading();"); 
                            }));
                            return;
                        }
                    }
                }
                else if (searchType == 2)//昨天数据
                {
                    // Yesterday: today's midnight minus one day, ending one second before today's
                    // midnight. For example, with today as day D, the range is D-1 00:00:00 to D-1
                    // 23:59:59.
                    beginTime = beginTime.AddDays(-1d);
                    endTime = beginTime.AddDays(1d).AddSeconds(-1);
                }
                else if (searchType == 3)//一周
                {
                    // One week and one month only move the start back by 7 or 30 days from today's
                    // midnight; the end stays at the current moment.
                    beginTime = beginTime.AddDays(-7d);
                }
                else if (searchType == 4) //一个月
                {
                    beginTime = beginTime.AddDays(-30d);
                }
                // A new search always starts at page 1, newest rows first, and rebuilds the filter
                // from an empty string.
                this.pageIndex = 1;
                this.count = 0;
                this.order = "Rowid DESC";
                this.sql = string.Empty;
                // Every clause begins with " AND ", so the fragment is a chain of conjunctions
                // handed as-is to GetHSessionList; keywords match either the sender or the
                // receiver name.
                if (data["keywords"] != null && !string.IsNullOrEmpty(data["keywords"].ToString()))
                {
                    this.sql += " AND (UserName like '%" + StringHelper.StripSQLInjection(data["keywords"].ToString()) + "%'";
                    this.sql += " OR ReceiverUserName like '%" + StringHelper.StripSQLInjection(data["keywords"].ToString()) + "%')";
                }
                // Without k4, rows are scoped to the operator's group when k55 is held (optionally
                // narrowed by operator name), otherwise to the operator's own rows. Without k56,
                // MessageType 600 is excluded inside that scope. With k4 there is no scope, only
                // the optional operator filter and the same exclusion.
                if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k4))
                {
                    bool g = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k56);
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k55))
                    {
                        if (data["operatorID"] != null && !string.IsNullOrEmpty(data["operatorID"].ToString()))
                        {
                            // The page's operatorID value is compared with the OperatorName
                            // column, not with an ID column.
                            this.sql += " AND OperatorName='" + StringHelper.StripSQLInjection(data["operatorID"].ToString()) + "'";
                        }
                        this.sql += " AND (GroupID=" + Config.GroupID + (g ? " AND MessageType<>600" : "") + ")";
                    }
                    else
                    {
                        this.sql += " AND (OperatorID=" + Config.OperatorID + (g ? " AND MessageType<>600" : "") + ")";
                    }
                }
                else
                {
                    if (data["operatorID"] != null && !string.IsNullOrEmpty(data["operatorID"].ToString()))
                    {
                        this.sql += " AND OperatorName='" + StringHelper.StripSQLInjection(data["operatorID"].ToString()) + "'";
                    }
                    if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k56))
                    {
                        this.sql += " AND MessageType<>600";
                    }
                }
                if (data["userName"] != null && !string.IsNullOrEmpty(data["userName"].ToString()))
                {
                    this.sql += " AND UserName='" + StringHelper.StripSQLInjection(data["userName"].ToString()) + "'";
                }
                // A firstlevel of -1 or lower means no first-level filter.
                if (data["firstlevel"] != null && CheckData.Check_Int(data["firstlevel"]) > -1)
                {
                    this.sql += " AND (FirstlevelID=" + CheckData.Check_Int(data["firstlevel"]) + ")";
                }
                if (data["secondlevel"] != null && !string.IsNullOrEmpty(data["secondlevel"].ToString()))
                {
                    this.sql += " AND SecondlevelID='" + StringHelper.StripSQLInjection(data["secondlevel"].ToString()) + "'";
                }
                // One list is reused for each multi-value filter and cleared before each use;
                // values within a filter are ORed and the filters are ANDed. For example,
                // searchEngine [1,3] adds " AND ((SearchEngineType=1) OR (SearchEngineType=3))".
                List<string> li = new List<string>();
                if (data["searchEngine"] != null)
                {
                    li.Clear();
                    foreach (JValue se in data["searchEngine"])
                    {
                        int v = CheckData.Check_Int(se.ToString());
                        li.Add("(SearchEngineType=" + v + ")");
                    }
                    if (li.Count > 0)
                        this.sql += " AND (" + string.Join(" OR ", li) + ")";
                }
                if (data["searchWho"] != null)
                {
                    li.Clear();
                    string s = string.Empty;
                    foreach (JValue j in data["searchWho"])
                    {
                        s = j.ToString();
                        li.Add("(InstanceID='" + StringHelper.StripSQLInjection(s) + "')");

                    }
                    if (li.Count > 0)
                        this.sql += " AND (" + string.Join(" OR ", li) + ")";
                }
                if (data["searchDomain"] != null)
                {
                    li.Clear();
                    foreach (JValue j in data["searchDomain"])
                    {
                        // Each entry is converted to a domain through the SearchEngine enum;
                        // entries with no domain are skipped, and if none resolve, no domain
                        // clause is added.
                        string domain = CheckData.GetSearchEngineDomain((SearchEngine)CheckData.Check_Int(j.ToString()));
                        if (!string.IsNullOrEmpty(domain))
                        {
                            li.Add("(Domain='" + StringHelper.StripSQLInjection(domain) + "')");
                        }
                    }
                    if (li.Count > 0)
                        this.sql += " AND (" + string.Join(" OR ", li) + ")";
                }
                if (data["moveState"] != null)
                {
                    li.Clear();
                    foreach (JValue j in data["moveState"])
                    {
                        // Move-state conditions only match rows where UserName equals InstanceID.
                        li.Add("(UserName=InstanceID AND MoveState=" + CheckData.Check_Int(j.ToString()) + ")");
                    }
                    if (li.Count > 0)
                        this.sql += " AND (" + string.Join(" OR ", li) + ")";
                }
                int b = -1;
                int e = -1;
                // A type of 1 means greater than and any other non-negative type means less than.
                // For example, type 0 with value 30 adds " AND (DepositSpeed<30)"; a type of -1 or
                // lower adds nothing.
                if (data["depositSpeed"] != null)
                {
                    b = CheckData.Check_Int(data["depositSpeed"]["type"]);
                    e = CheckData.Check_Int(data["depositSpeed"]["value"]);
                    if (b > -1)
                    {
                        this.sql += " AND (DepositSpeed" + (b == 1 ? ">" : "<") + e + ")";
                    }
                }
                // Reset so a missing speedIndex object cannot reuse the depositSpeed values.
                b = -1;
                e = -1;
                if (data["speedIndex"] != null)
                {
                    b = CheckData.Check_Int(data["speedIndex"]["type"]);
                    e = CheckData.Check_Int(data["speedIndex"]["value"]);
                    if (b > -1)
                    {
                        this.sql += " AND (MoveSpeed" + (b == 1 ? ">" : "<") + e + ")";
                    }
                }
                if (data["groupName"] != null && !string.IsNullOrEmpty(data["groupName"].ToString()))
                {
                    this.sql += " AND GroupName like '%" + StringHelper.StripSQLInjection(data["groupName"].ToString()) + "%'";
                }
                if (data["groupCategory"] != null && !string.IsNullOrEmpty(data["groupCategory"].ToString()))
                {
                    this.sql += " AND GroupCategory='" + StringHelper.StripSQLInjection(data["groupCategory"].ToString()) + "'";
                }
                if (data["nationality"] != null && !string.IsNullOrEmpty(data["nationality"].ToString()))
                {
                    this.sql += " AND Nationality='" + StringHelper.StripSQLInjection(data["nationality"].ToString()) + "'";
                }
                if (data["stateName"] != null && !string.IsNullOrEmpty(data["stateName"].ToString()))
                {
                    this.sql += " AND StateName='" + StringHelper.StripSQLInjection(data["stateName"].ToString()) + "'";
                }
                if (data["content"] != null && !string.IsNullOrEmpty(data["content"].ToString()))
                {
                    // A contentMatch of 1 selects a substring LIKE match; any other value, or
                    // none, requires the content to match exactly.
                    if (data["contentMatch"] != null && CheckData.Check_Int(data["contentMatch"]) == 1)
                    {
                        this.sql += " AND (Content like '%" + StringHelper.StripSQLInjection(data["content"].ToString()) + "%')";
                    }
                    else
                    {
                        this.sql += " AND Content='" + StringHelper.StripSQLInjection(data["content"].ToString()) + "'";
                    }
                }
                if (data["cityName"] != null && !string.IsNullOrEmpty(data["cityName"].ToString()))
                {
                    this.sql += " AND CityName='" + StringHelper.StripSQLInjection(data["cityName"].ToString()) + "'";
                }
                if (data["remark"] != null && !string.IsNullOrEmpty(data["remark"].ToString()))
                {
                    this.sql += " AND Remark='" + StringHelper.StripSQLInjection(data["remark"].ToString()) + "'";
                }
                if (this.sql.EndsWith(" AND "))
                {
                    this.sql = this.sql.Substring(0, this.sql.Length - 3);
                }
                // If the last sync finished for exactly this range, the local data is queried
                // directly and no new sync is started.
                if (this.historyRangeSynced && this.HistoryStartTime == beginTime && this.HistoryEndTime == endTime)
                {
                    RefreshRecords();
                    return;
                }
                // Handlers are detached first so repeated searches never attach them twice; they
                // are reattached only when Start reports that a sync began.
                AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(this.historyData_Completed);
                AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(this.historyData_Failed);
                AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(this.historyData_Progress);
                if (SynchHistoryData.Start(beginTime, endTime, "frmHistory"))
                {
                    AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(this.historyData_Completed);
                    AppGlobal.HistorySyncFail += new HistorySyncFailHandler(this.historyData_Failed);
                    AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(this.historyData_Progress);
                }
                else
                {
                    // When no sync starts, the records already stored locally are shown at once.
                    RefreshRecords();
                }
                // The range is recorded as not yet synced; historyData_Completed sets the flag
                // once the sync for this range finishes.
                this.historyRangeSynced = false;
                this.HistoryStartTime = beginTime;
                this.HistoryEndTime = endTime;
            }
            catch (Exception ex)
            {
                LogHelper.Log("BeginSearch:" + ex.ToString());
            }
        }

        /// <summary>
        /// The sync progress text is shown in the loading overlay, placed inside a single-quoted
        /// script string.
        /// </summary>
        private void historyData_Progress(int index, string Msg)
        {
            Chromium.ExecuteJavascript("__Page.ShowLoading('" + Msg + "')");
        }

        /// <summary>
        /// A failed sync still shows whatever records are stored locally, and the range stays
        /// marked as not synced.
        /// </summary>
        private void historyData_Failed(object sender)
        {
            RefreshRecords();
        }

        /// <summary>
        /// True only after a sync for HistoryStartTime..HistoryEndTime has completed; each search
        /// that goes on to sync resets it to false.
        /// </summary>
        private bool historyRangeSynced;

        private void historyData_Completed()
        {
            this.historyRangeSynced = true;
            RefreshRecords();
        }



        /// <summary>
        /// Keeps the current range, filter and order; only the page changes.
        /// </summary>
        public void PageChange(int pageIndex)
        {
            this.pageIndex = pageIndex;
            RefreshRecords();
        }

        /// <summary>
        /// Shows the loading overlay on the calling thread, then queries on a pool thread; count is
        /// passed by reference and receives the total number of matches.
        /// </summary>
        private void RefreshRecords()
        {
            Chromium.ExecuteJavascript("__Page.ShowLoading('" + Properties.Settings.Default.Language.Loading + "')");
            ThreadPool.QueueUserWorkItem(new WaitCallback(delegate (object o)
            {
                try
                {
                    List<HSessionItem> li = new HSessionData().GetHSessionList(this.pageIndex, this.pageSize, ref this.count,
                        this.beginTime, this.endTime, this.sql, this.order);
                    JObject obj = new JObject();
                    // An empty page is sent as a null list rather than an empty array.
                    obj["list"] = (li == null || li.Count == 0) ? null : JToken.FromObject(li);
                    obj["totalRecords"] = this.count;
                    obj["page"] = this.pageIndex;
                    obj["pageSize"] = this.pageSize;
                    obj["pageIndex"] = this.pageIndex;
                    // Rounds up so a partial last page counts. For example, 45 records with a page
                    // size of 20 give 3 pages.
                    obj["totalPages"] = (int)Math.Ceiling((double)this.count / (double)this.pageSize);
                    obj["total"] = this.count;

                    // The form may close while the query runs, and BeginInvoke needs a live window
                    // handle, so the result is dropped once the handle is gone.
                    if (!this.IsHandleCreated || this.IsDisposed)
                    {
                        return;
                    }
                    BeginInvoke(new Action(delegate
                    {
                        Chromium.ExecuteJavascript("__HistoryController.ShowList(" + JsonConvert.SerializeObject(obj, Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ");__Page.HideLoading();");
                    }));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("RefreshRecords:" + ex.ToString());
                }
            }));
        }

        /// <summary>
        /// Detaches the sync handlers and cancels the download under the same "frmHistory" key that
        /// BeginSearch passes to Start.
        /// </summary>
        private void frmHistory_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(this.historyData_Completed);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(this.historyData_Failed);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(this.historyData_Progress);
            SynchHistoryData.Instance.CancelDownload("frmHistory");
        }

        /// <summary>
        /// 快速查询
        /// </summary>
        /// <param name="name"></param>
        public void QuickSearch(string name)
        {
            // Both range ends are set to DateTime.MinValue and no sync is started, so the query
            // runs on local data only with this name filter.
            beginTime = DateTime.MinValue;
            endTime = DateTime.MinValue;
            pageIndex = 1;
            count = 0;
            sql = string.Empty;
            this.order = "Rowid DESC";
            Chromium.ExecuteJavascript("__Page.ShowLoading('" + Properties.Settings.Default.Language.Loading + "')");
            sql += " AND (UserName like '%" + StringHelper.StripSQLInjection(name) + "%'";
            sql += " OR ReceiverUserName like '%" + StringHelper.StripSQLInjection(name) + "%')";
            // Without k4, results are limited to the current operator's name.
            bool b = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k4);
            if (b)
            {
                sql += " AND OperatorName='" + Config.OperatorName + "'";
            }
            if (sql.EndsWith(" AND "))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }
            // Clears the stored page query, since this search did not come from the page's filter
            // JSON.
            queryData = null;
            RefreshRecords();
        }
    }
}
