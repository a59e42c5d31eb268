/*
 * Runs a Chromium-hosted history search page. After the page loads, operator settings and
 * permissions are pushed to it as JSON. BeginSearch, QuickSearch and PageChange fill shared
 * fields: the date range, the SQL filter fragment, the sort order, the page index and the total
 * count. ResolveResult then runs SearchHistory off the UI thread, and the results are posted back
 * to the page through App.response. BeginSearch may first start a history sync for the chosen
 * range. The sync's completion or failure event then triggers the search. Requests to the voice
 * and video cache URLs are served from local cache folders.
 */
using ICSharpCode.SharpZipLib.Zip;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Common;
using WCClient.Code.Data.History;

namespace WCClient.Forms
{
    public partial class frmHistory : Net.HtmlUI.WinFormium
    {
        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true cancels Chromium's own popup window, so a non-empty target URL is
                // handed to CheckData.OpenBrowser instead.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("Form.LifeSpanHandler_OnBeforePopup Error:" + ex.ToString());
            }
        }

        private void DevTools_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools();
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Builds the single-line JSON object passed to RM.initHistory once the page has
                // loaded. If any setting lookup throws, only a log entry is written and the page
                // gets no init call.
                JObject data = new JObject();
                data.Add("AppTitle", AppInfo.AppTitle);
                data.Add("AccountID", Config.AccountID);
                data.Add("OperatorID", Config.OperatorID);
                data.Add("OperatorName", Config.OperatorName);
                data.Add("GroupID", Config.GroupID);
                data.Add("ServerURL", Config.ServerURL);
                data.Add("UploadURL", Config.UploadURL);
                data.Add("FaceURL", Config.FaceURL);
                data.Add("AvatarURL", Config.AvatarURL);
                data.Add("MPHost", Config.MPHost);
                data.Add("WeChatHost", Config.WeChatHost);
                data.Add("Avatar", Config.Avatar);
                data.Add("HistoryColumns", Config.UserSetting.HistoryColumns);
                data.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                // Looks up the cached role under the key "RoleName" plus the role id. When no role
                // is cached, the page receives an empty permission string.
                RoleItem item = OperatorCacheManager.GetCacheModel<RoleItem>("RoleName" + Config.RoleID, "");
                data.Add("Permission", item == null ? "" : PermissionHelper.GetOperatorPermissionString(item.permission));
                data.Add("CustomerFieldsName", Config.CustomerFieldsName);
                data.Add("CustomerVisibleFields", Config.CustomerVisibleFields);
                // The integer is concatenated into the key, so the lookup uses "VoiceURL4".
                List<DictionaryItem> voice = SettingCacheManager.GetCacheList<DictionaryItem>("VoiceURL" + 4, "");
                data.Add("VoiceURL", JToken.FromObject(voice));
                this.ExecuteJavascript(string.Format("RM.{0}({1});", "initHistory", JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None)));
            }
            catch (Exception ex)
            {
                LogHelper.Log("Client.Page Load Error:" + ex.ToString());
            }
        }

        private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                // A URL under the voice prefix is mapped to a file by stripping the prefix and
                // combining the rest with the cache folder. For example, ".../a/b.amr" maps to
                // CacheVoiceDir plus "a/b.amr". The file is registered in WebResources at most
                // once per URL, so later requests for it skip the disk lookup.
                bool isVoice = e.Request.Url.StartsWith("http://voice.cache.example/");
                if (isVoice)
                {
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string voiceFile = Path.Combine(Config.CacheVoiceDir, e.Request.Url.Replace("http://voice.cache.example/", ""));
                        // IsInsideFolder rejects names that resolve outside the cache folder, such
                        // as ones containing "..". Missing files are not registered and the
                        // request continues normally.
                        if (IsInsideFolder(Config.CacheVoiceDir, voiceFile) && File.Exists(voiceFile))
                        {
                            WebResource resource = this.Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, voiceFile));
                            if (resource != null)
                            {
                                this.Chromium.WebResources.Add(e.Request.Url, resource);
                            }
                        }
                    }
                }
                else
                {
                    // Video requests follow the same mapping as voice requests, but against
                    // CacheVideoDir and the video prefix.
                    if (e.Request.Url.StartsWith("http://video.cache.example/"))
                    {
                        if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                        {
                            string videoFile = Path.Combine(Config.CacheVideoDir, e.Request.Url.Replace("http://video.cache.example/", ""));
                            if (IsInsideFolder(Config.CacheVideoDir, videoFile) && File.Exists(videoFile))
                            {
                                WebResource resource = this.Chromium.GetLocalFile(Path.Combine(Config.CacheVideoDir, videoFile));
                                if (resource != null)
                                {
                                    this.Chromium.WebResources.Add(e.Request.Url, resource);
                                }
                            }
                        }
                    }
                }
                // The request is resumed whether or not a local file was registered.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("RequestHandler_OnBeforeResourceLoad Error:" + ex.ToString());
            }
        }

        private void frmHistory_Load(object sender, EventArgs e)
        {
            // The devtools hotkey is registered only when devtools are enabled, so WndProc never
            // sees that hotkey otherwise.
            if (AppGlobal.DevToolsEnabled())
            {
                HotKeyHelper.Register(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so normal message processing is unaffected. Only the
            // hotkey whose id matches DevToolsKeyId opens devtools.
            base.WndProc(ref m);

            if (m.Msg == HotKeyHelper.WM_HOTKEY)
            {
                bool c = ((int)m.WParam) == HotKeyHelper.DevToolsKeyId;
                if (!c)
                    return;
                this.Chromium.ShowDevTools();
            }
        }

        #region 控件事件
        /// <summary>
        /// Builds the date range and SQL filter from the page's query object, then either searches
        /// at once or first syncs history for the range. DateType 0 is a custom range. DateType 2
        /// is yesterday, 3 is the last seven days, and 4 is the last thirty days. Any other value
        /// means today from 00:00 until now.
        /// </summary>
        public void BeginSearch(JObject data)
        {
            this.Chromium.ExecuteJavascript(string.Format("{0}('{1}','{2}')", "App.showRoading", LanguageText.InitializingData(), "0"));
            try
            {
                queryData = data;
                int n = CheckData.Check_Int(data["DateType"]);
                DateTime now = DateTime.Now;
                beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                endTime = DateTime.Now;
                if (n == 0)
                {
                    beginTime = CheckData.Check_DateTime(data["StartTime"]);
                    endTime = CheckData.Check_DateTime(data["EndTime"]);
                    // A missing, unparsable or reversed custom range falls back to the whole of
                    // today, from 00:00:00 to 23:59:59.
                    if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                    {
                        beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else
                    {
                        // Ranges longer than 90 days show a message on the UI thread and return
                        // before any search or sync is started.
                        if ((endTime - beginTime).TotalDays > 90)
                        {
                            this.BeginInvoke(new Action(ShowDateRangeMessage));
                            return;
                        }
                    }
                }
                else if (n == 2)
                {
                    // endTime is derived from the already-shifted beginTime. If today starts at
                    // 00:00, the range becomes yesterday 00:00:00 to yesterday 23:59:59.
                    beginTime = beginTime.AddDays(-1);
                    endTime = beginTime.AddDays(1).AddSeconds(-1);
                }
                else if (n == 3)
                {
                    beginTime = beginTime.AddDays(-7);
                }
                else if (n == 4)
                {
                    beginTime = beginTime.AddDays(-30);
                }

                // Every new search restarts at page one, sorts by newest open time, and rebuilds
                // the filter from empty. The filter is a chain of " AND ..." clauses passed with
                // the range to GetHSessionList.
                pageIndex = 1;
                totalCount = 0;
                order = "Opentime DESC";
                sql = string.Empty;
                if (data["Account"] != null && !string.IsNullOrEmpty(data["Account"].ToString()))
                {
                    sql += " AND (Customername LIKE '%" + StringHelper.StripSQLInjection(data["Account"].ToString()) + "%' OR Customertel LIKE '%" + StringHelper.StripSQLInjection(data["Account"].ToString()) + "%')";
                }
                // Without k4, results are scoped. With k55 the scope is the operator's group,
                // optionally narrowed by operator name; otherwise it is the operator's own id.
                // Whenever k56 is missing, customers are further limited to ids in
                // T_FILTER_CUSTOMER.
                if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k4))
                {
                    bool isMine = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k56);
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k55))
                    {
                        if (data["Operator"] != null && !string.IsNullOrEmpty(data["Operator"].ToString()))
                        {
                            sql += " AND Operatorname LIKE '%" + StringHelper.StripSQLInjection(data["Operator"].ToString()) + "%'";
                        }
                        sql += " AND Groupid = " + Config.GroupID + "" + (isMine ? " AND Customerid IN (SELECT ID FROM T_FILTER_CUSTOMER)" : "") + " ";
                    }
                    else
                    {
                        sql += " AND Operatorid = " + Config.OperatorID + "" + (isMine ? " AND Customerid IN (SELECT ID FROM T_FILTER_CUSTOMER)" : "") + " ";
                    }
                }
                else
                {
                    // With k4 there is no group or operator id limit, but the operator name filter
                    // and the k56 customer restriction still apply.
                    if (data["Operator"] != null && !string.IsNullOrEmpty(data["Operator"].ToString()))
                    {
                        sql += " AND Operatorname LIKE '%" + StringHelper.StripSQLInjection(data["Operator"].ToString()) + "%'";
                    }
                    if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k56))
                    {
                        sql += " AND Customerid IN (SELECT ID FROM T_FILTER_CUSTOMER)";
                    }
                }
                if (data["Rule"] != null && !string.IsNullOrEmpty(data["Rule"].ToString()))
                {
                    sql += " AND Protocol = '" + StringHelper.StripSQLInjection(data["Rule"].ToString()) + "'";
                }
                // A city value of -1 or below means any city, and no clause is added.
                if (data["City"] != null && CheckData.Check_Int(data["City"]) > -1)
                {
                    sql += " AND Customercity = " + CheckData.Check_Int(data["City"]) + "";
                }
                if (data["Status"] != null && !string.IsNullOrEmpty(data["Status"].ToString()))
                {
                    sql += " AND Operatorstate = '" + StringHelper.StripSQLInjection(data["Status"].ToString()) + "'";
                }
                // One list is reused for each multi-value filter and cleared before each group.
                // Values within a group are ORed, and each group is ANDed onto the filter.
                List<String> andLikes = new List<String>();
                if (data["CustomerAttribute"] != null)
                {
                    int idx = 0;
                    andLikes.Clear();

                    foreach (JValue v in data["CustomerAttribute"])
                    {
                        idx = CheckData.Check_Int(v.ToString());
                        // Commas around the id make "%,3,%" match a value containing ",3,", such
                        // as ",1,3,7,", but not ",13,".
                        andLikes.Add(String.Format("Customerlabel LIKE '%,{0},%'", idx));
                    }

                    if (andLikes.Count > 0)
                        sql += " AND (" + String.Join(" OR ", andLikes) + ")";
                }
                if (data["SessionTag"] != null)
                {
                    andLikes.Clear();
                    String label = String.Empty;
                    foreach (JValue v in data["SessionTag"])
                    {
                        label = v.ToString();
                        andLikes.Add(String.Format("Sessionlabel LIKE '%{0}%'", StringHelper.StripSQLInjection(label)));
                    }
                    if (andLikes.Count > 0)
                        sql += " AND (" + String.Join(" OR ", andLikes) + ")";
                }
                if (data["Search"] != null)
                {
                    int seid = 0;
                    andLikes.Clear();
                    SearchEngine se = SearchEngine.none;
                    String domain = String.Empty;
                    foreach (JValue v in data["Search"])
                    {
                        // Each id is cast to a search engine and matched by its domain in Referer.
                        // Ids with no domain are skipped, and if none remain no clause is added.
                        se = (SearchEngine)(seid = CheckData.Check_Int(v.ToString()));
                        domain = CheckData.GetSearchEngineDomain(se);
                        if (String.IsNullOrEmpty(domain))
                            continue;
                        else
                            andLikes.Add(String.Format("Referer LIKE '%{0}%'", StringHelper.StripSQLInjection(domain)));
                    }
                    if (andLikes.Count > 0)
                        sql += " AND (" + String.Join(" OR ", andLikes) + ")";
                }
                if (data["SourceChannel"] != null)
                {
                    int idx = 0;
                    andLikes.Clear();
                    foreach (JValue v in data["SourceChannel"])
                    {
                        idx = CheckData.Check_Int(v.ToString());
                        andLikes.Add(String.Format("Sourcechannel = {0}", idx));
                    }

                    if (andLikes.Count > 0)
                        sql += " AND (" + String.Join(" OR ", andLikes) + ")";
                }
                int start = -1;
                int end = -1;
                if (data["RegTime"] != null)
                {
                    // Start selects the comparison: 1 gives ">" and any other value above -1 gives
                    // "<", in both cases against End. A Start of -1 adds nothing.
                    start = CheckData.Check_Int(data["RegTime"]["Start"]);
                    end = CheckData.Check_Int(data["RegTime"]["End"]);
                    if (start > -1)
                    {
                        sql += string.Format(" AND RegTime {0} {1}", start == 1 ? ">" : "<", end);
                    }
                }
                start = -1;
                end = -1;
                if (data["LastVisitTime"] != null)
                {
                    start = CheckData.Check_Int(data["LastVisitTime"]["Start"]);
                    end = CheckData.Check_Int(data["LastVisitTime"]["End"]);
                    if (start > -1)
                    {
                        sql += string.Format(" AND LastVisitTime {0} {1}", start == 1 ? ">" : "<", end);
                    }
                }
                if (data["Area"] != null && !string.IsNullOrEmpty(data["Area"].ToString()))
                {
                    sql += " AND (Ipaddress LIKE '%" + StringHelper.StripSQLInjection(data["Area"].ToString()) + "%'";
                    sql += " OR Customeraddress LIKE '%" + StringHelper.StripSQLInjection(data["Area"].ToString()) + "%')";
                }
                if (data["System"] != null && !string.IsNullOrEmpty(data["System"].ToString()))
                {
                    sql += " AND OSInfo LIKE '%" + StringHelper.StripSQLInjection(data["System"].ToString()) + "%'";
                }
                if (data["Browser"] != null && !string.IsNullOrEmpty(data["Browser"].ToString()))
                {
                    sql += " AND Explorer LIKE '%" + StringHelper.StripSQLInjection(data["Browser"].ToString()) + "%'";
                }
                if (data["Device"] != null && !string.IsNullOrEmpty(data["Device"].ToString()))
                {
                    sql += " AND Device = '" + StringHelper.StripSQLInjection(data["Device"].ToString()) + "'";
                }
                if (data["Screen"] != null && !string.IsNullOrEmpty(data["Screen"].ToString()))
                {
                    // ScreenCondition 1 makes the resolution a substring match; otherwise it must
                    // match exactly.
                    if (data["ScreenCondition"] != null && CheckData.Check_Int(data["ScreenCondition"]) == 1)
                    {
                        sql += " AND Resolution LIKE '%" + StringHelper.StripSQLInjection(data["Screen"].ToString()) + "%'";
                    }
                    else
                    {
                        sql += " AND Resolution = '" + StringHelper.StripSQLInjection(data["Screen"].ToString()) + "'";
                    }
                }
                if (data["Language"] != null && !string.IsNullOrEmpty(data["Language"].ToString()))
                {
                    sql += " AND Lang = '" + StringHelper.StripSQLInjection(data["Language"].ToString()) + "'";
                }
                if (data["Version"] != null && !string.IsNullOrEmpty(data["Version"].ToString()))
                {
                    sql += " AND Version = '" + StringHelper.StripSQLInjection(data["Version"].ToString()) + "'";
                }
                if (sql.EndsWith(" AND "))
                {
                    sql = sql.Substring(0, sql.Length - 3);
                }
                // The sync is skipped only when the last sync for exactly this range has
                // completed. Otherwise the handlers are detached first, so repeated searches never
                // attach them twice.
                if (historyRangeSynced && HistoryStartTime == beginTime && HistoryEndTime == endTime)
                {
                    ResolveResult();
                }
                else
                {
                    AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(HistorySyncCompleted);
                    AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(HistorySyncFail);
                    AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(HistorySyncProgress);
                    // A true result means a sync was started under the "frmMain" owner key, and
                    // its completion or failure will trigger the search. A false result searches
                    // immediately, and historyRangeSynced stays false, so the same range is synced
                    // again next time.
                    if (SynchHistoryData.Start(beginTime, endTime, "frmMain"))
                    {
                        AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(HistorySyncCompleted);
                        AppGlobal.HistorySyncFail += new HistorySyncFailHandler(HistorySyncFail);
                        AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(HistorySyncProgress);
                    }
                    else
                    {
                        ResolveResult();
                    }
                    historyRangeSynced = false;
                    // The range is remembered so that HistorySyncCompleted can mark it as synced
                    // for the next identical search.
                    HistoryStartTime = beginTime;
                    HistoryEndTime = endTime;
                }
            }
            catch (Exception ex) {
                LogHelper.Log("form<BeginSearch> error:" + ex.ToString());
            }
        }

        /// <summary>
        /// Keeps the current range, filter and order, and only moves the page. totalCount is
        /// refilled by the query.
        /// </summary>
        public void PageChange(int pageIndex)
        {
            this.pageIndex = pageIndex;
            ResolveResult();
        }

        /// <summary>
        /// Replaces any previous query with a name or phone filter. The range is reset to
        /// DateTime.MinValue and paging starts again at page one.
        /// </summary>
        public void QuickSearch(string name)
        {
            this.Chromium.ExecuteJavascript(string.Format("{0}('{1}','{2}')", "App.showRoading", LanguageText.InitializingData(), "0"));
            queryData = null;
            beginTime = DateTime.MinValue;
            endTime = DateTime.MinValue;
            pageIndex = 1;
            totalCount = 0;
            order = "Opentime DESC";
            sql = string.Empty;
            sql += " AND (Customername LIKE '%" + StringHelper.StripSQLInjection(name ?? "") + "%' OR Customertel LIKE '%" + StringHelper.StripSQLInjection(name ?? "") + "%')";
            // Without k4, results are limited to sessions whose operator name contains the current
            // operator's name.
            bool isMine = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k4);
            if (isMine)
            {
                sql += " AND Operatorname LIKE '%" + StringHelper.StripSQLInjection(Config.OperatorName ?? "") + "%'";
            }
            if (sql.EndsWith(" AND "))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }
            ResolveResult();
        }

        /// <summary>
        /// Shows the loading text, then runs SearchHistory on a thread-pool thread through the
        /// delegate's BeginInvoke, so the UI thread is not blocked by the query.
        /// </summary>
        private void ResolveResult()
        {
            this.Chromium.ExecuteJavascript(string.Format("{0}('{1}','{2}')", "App.showRoading", LanguageText.LoadingData(), "0"));
            new Action(SearchHistory).BeginInvoke(null, null);
        }

        /// <summary>
        /// Shows the sync step text as the loading message.
        /// </summary>
        private void HistorySyncProgress(int percentum, string item)
        {
            this.Chromium.ExecuteJavascript(string.Format("{0}('{1}','{2}')", "App.showRoading", item, "0"));
        }

        /// <summary>
        /// A failed sync still searches whatever data is available. historyRangeSynced stays false,
        /// so the next search over the same range retries the sync.
        /// </summary>
        private void HistorySyncFail(object sender)
        {
            ResolveResult();
        }

        /// <summary>
        /// True only after a sync for HistoryStartTime to HistoryEndTime has completed. BeginSearch
        /// resets it whenever it starts a new sync.
        /// </summary>
        private bool historyRangeSynced;

        private void HistorySyncCompleted()
        {
            historyRangeSynced = true;
            ResolveResult();
        }

        private void frmHistory_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The handlers are detached because the AppGlobal events would otherwise keep calling
            // into this closed form. The download is cancelled with the same "frmMain" key used to
            // start it.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(HistorySyncCompleted);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(HistorySyncProgress);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(HistorySyncFail);
            SynchHistoryData.Instance.CancelDownload("frmMain");
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the window size and state and wires the Load and FormClosing handlers, which
        /// register the hotkey and clean up the sync.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 825);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = "frmMain";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmMain";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosing += new FormClosingEventHandler(frmHistory_FormClosing);
            this.Load += new EventHandler(frmHistory_Load);
            this.ResumeLayout(false);
        }

        #region 辅助方法
        /// <summary>
        /// Resolves both paths to full form and checks that the file lies under the folder,
        /// ignoring case. An empty folder means the current directory. The separator is appended so
        /// that a root such as "C:\cache" does not also accept "C:\cache2\x".
        /// </summary>
        private static bool IsInsideFolder(string folder, string file)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                root += Path.DirectorySeparatorChar;
            }
            string full = Path.GetFullPath(file);
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Runs on the UI thread through BeginInvoke, called from BeginSearch when the custom range
        /// is longer than 90 days.
        /// </summary>
        private void ShowDateRangeMessage()
        {
            this.Chromium.ExecuteJavascript(string.Format("{0}('{1}','{2}')", "App.showMessage", MessageText.DateRangeTooLong(), "0"));
        }

        /// <summary>
        /// 历史搜索
        /// </summary>
        void SearchHistory()
        {
            try
            {
                // Reads the shared fields set by the search methods, and totalCount is filled by
                // reference from the query. TotalPage rounds up: for example, 45 rows with a page
                // size of 20 gives Math.Ceiling(2.25) = 3. An empty result is sent as a null List.
                List<HSessionItem> list = new HSessionData().GetHSessionList(pageIndex, pageSize, ref this.totalCount, beginTime, endTime, this.sql, this.order);
                JObject data = new JObject();
                data.Add("List", list == null || list.Count == 0 ? null : JToken.FromObject(list));
                data.Add("TotalNumber", totalCount);
                data.Add("PageIndex", pageIndex);
                data.Add("PageSize", pageSize);
                data.Add("CurrentPage", pageIndex);
                data.Add("TotalPage", (int)Math.Ceiling((double)totalCount / (double)pageSize));
                data.Add("TotalCount", totalCount);
                // The result is posted back to the UI thread only while the form's handle exists
                // and the form is not disposed. After closing, the result is dropped.
                if (!(!this.IsHandleCreated || this.IsDisposed))
                {
                    this.BeginInvoke(new Action(delegate ()
                    {
                        this.Chromium.ExecuteJavascript(string.Format("App.{0}({1});", "response", JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, Consts.DateTimeConverter)));
                    }));
                }
            } catch (Exception ex) {
                // On failure only a log entry is written, and the page receives no response.
                LogHelper.Log("Form.History ResolveSearch Error:" + ex.ToString());
            }
        }
        #endregion
    }
}
