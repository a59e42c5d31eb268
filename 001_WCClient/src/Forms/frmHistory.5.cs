/*
 * Drives the history search window: a Chromium-hosted page whose resource loads, popups and drags
 * are intercepted here, and whose search form calls BeginSearch, QuickSearch and PageChange.
 * BeginSearch turns the page's JSON criteria into a date range and an SQL filter fragment. Unless
 * that range has already been synced, it also starts a background history sync whose progress,
 * failure and completion events lead into LoadData. LoadData fetches one page of sessions off the
 * UI thread and passes the result to the page's loadData function. The fields beginTime, endTime,
 * sql, order, currentPageIndex and totalCount are shared state: searches reset them and paging
 * reuses them.
 */
using System;
using System.Windows.Forms;
using System.IO;
using WCClient.Code;
using WCClient.Code.Data.History;
using Chromium.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using System.Collections.Generic;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Chromium.Remote.Event;
namespace WCClient.Forms
{
    //历史记录
    public partial class frmHistory : Net.HtmlUI.WinFormium
    {
        //创建新窗体时触发事件
        private void frmHistory_Load(object sender, EventArgs e)
        {
            // The hotkey is registered only when developer tools are enabled; WndProc below
            // answers it by opening the Chromium dev tools.
            if (AppGlobal.DevToolsEnabled())
            {
                HotKeyHelper.RegisterDevToolsHotKey(this);
            }
        }

        /// <summary>
        /// Handles a V8 callback raised from page script, so the page itself can open the dev
        /// tools.
        /// </summary>
        private void ShowDevTools_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            ShowDevTools(null);
        }

        private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                // Requests under the cached voice or video directory are served from the local
                // file, if it exists, by registering it in Chromium.WebResources under the request
                // URL. Any other URL passes through unchanged.
                if (e.Request.Url.StartsWith(Config.CacheVoiceDir))
                {
                    // Once a URL is registered, later requests skip the disk check because the
                    // resource is already in the dictionary.
                    if (Chromium.WebResources.ContainsKey(e.Request.Url) == false)
                    {
                        // The directory prefix is stripped from the URL and then joined back with
                        // Path.Combine, which maps the URL to a path under the same cache
                        // directory.
                        string clientPath = e.Request.Url.Replace(Config.CacheVoiceDir, "");
                        string fileName = Path.Combine(Config.CacheVoiceDir, clientPath);
                        if (File.Exists(fileName))
                        {
                            WebResource res = Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, fileName));
                            if (res != null)
                            {
                                Chromium.WebResources.Add(e.Request.Url, res);
                            }
                        }
                    }
                }
                else if (e.Request.Url.StartsWith(Config.CacheVideoDir))
                {
                    if (Chromium.WebResources.ContainsKey(e.Request.Url) == false)
                    {
                        string clientPath = e.Request.Url.Replace(Config.CacheVideoDir, "");
                        string fileName = Path.Combine(Config.CacheVideoDir, clientPath);
                        if (File.Exists(fileName))
                        {
                            WebResource res = Chromium.GetLocalFile(Path.Combine(Config.CacheVideoDir, fileName));
                            if (res != null)
                            {
                                Chromium.WebResources.Add(e.Request.Url, res);
                            }
                        }
                    }
                }
                // Continue(true) lets the request proceed, whether or not a local resource was
                // registered.
                e.Callback.Continue(true);
            }
            catch (Exception fex)
            {
                LogHelper.Log(fex.ToString());
            }
        }

        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Collects account, operator, host and column settings into one JSON object. The
                // page reads it as window.paramString once loading ends.
                JObject data = new JObject();

                data.Add("UserPermission", (JToken)PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                data.Add("UploadURL", (JToken)Config.UploadURL);
                data.Add("FaceURL",(JToken)Config.FaceURL);
                data.Add("AvatarURL", (JToken)Config.AvatarURL);
                data.Add("Avatar", (JToken)Config.Avatar);

                data.Add("OperatorName", (JToken)Config.OperatorName);
                data.Add("OperatorID", (JToken)Config.OperatorID);
                data.Add("AccountID", (JToken)Config.AccountID);

                // Uses the cached role for the current RoleID; when no role is cached,
                // RolePermission becomes an empty string instead of throwing.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(OperatorCacheManager.RolePrefix + Config.RoleID, "");
                data.Add("RolePermission", (JToken)(role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission)));

                data.Add("GroupID", (JToken)Config.GroupID);
                data.Add("Host", (JToken)Config.WeChatHost);

                data.Add("MPHost", (JToken)Config.MPHost);
                data.Add("serverURL", (JToken)Config.ServerURL);

                data.Add("AppTitle", (JToken)AppInfo.AppTitle);
                data.Add("CustomerVisibleFields", (JToken)Config.CustomerVisibleFields);
                data.Add("CustomerFieldsName", (JToken)Config.CustomerFieldsName);
                var chatChannelItems = SettingCacheManager.GetCacheList<DictionaryItem>(SettingCacheManager.DICTIONARY_CHATCHANNEL, "");
                data.Add("chatChannelItems", Newtonsoft.Json.Linq.JToken.FromObject(chatChannelItems));
                data.Add("HistoryColumns", (JToken)Config.UserSetting.HistoryColumns);

                // The JSON is embedded inside a single-quoted script literal, so the page receives
                // it as a string it must parse itself.
                ExecuteJavascript("window.paramString = \'" +
                           JsonConvert.SerializeObject(data, Formatting.None) + "';");
            }
            catch (Exception fex)
            {

                LogHelper.Log(fex.ToString());
            }
        }
       

        //拖拽进入事件
        private void DragHandler_OnDragEnter(object sender, CfxOnDragEnterEventArgs args)
        {
            // In CEF, returning true from OnDragEnter cancels the drag, so content dropped onto
            // the page is not handled by the browser.
            args.SetReturnValue(true);
        }

        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            { 
                // Returning true cancels the popup inside the embedded browser. A non-empty target
                // URL is instead handed to CheckData.OpenBrowser.
                e.SetReturnValue(true);
                if (string.IsNullOrEmpty(e.TargetUrl) == false) Code.Common.CheckData.OpenBrowser(e.TargetUrl);
            }
            catch (Exception fex)
            {
                LogHelper.Log(fex.ToString());
            }
        }
        #region 页面方法

        protected override void WndProc(ref Message m)
        {
            // The base window procedure runs first. Only a WM_HOTKEY message carrying the id used
            // when the hotkey was registered opens the dev tools.
            base.WndProc(ref m);

            if (m.Msg == HotKeyHelper.WM_HOTKEY && (int)m.WParam == HotKeyHelper.DevToolsHotKeyId)
            {
                Chromium.ShowDevTools(null);
            }
        }

        #endregion

        /// <summary>
        /// Reads the page's search form (JSON), computes beginTime and endTime, rebuilds sql from
        /// scratch, and then either loads immediately or waits for a history sync. Every clause it
        /// appends begins with " AND", so any combination of filters concatenates into one valid
        /// chain.
        /// </summary>
        public void BeginSearch(JObject data)
        {
            Chromium.ExecuteJavascript("dialog.show({ type: 'loading', text: '" + LocalText.SearchingText() + "' });");
            try
            {
                queryData = data;
                int dateType = Code.Common.CheckData.Check_Int(data[WCClient.Code.Consts.Fld_DateType]);

                // The default range is today from 00:00 until now. Date types that none of the
                // branches below handle keep this range.
                DateTime now = DateTime.Now;
                beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0); //本日开始(00:00)
                endTime = DateTime.Now; //当前时间

                if (dateType == (int)EnumDateType.Custom) //自定义时间
                {
                    beginTime = Code.Common.CheckData.Check_DateTime(data[WCClient.Code.Consts.Fld_BeginDate]);
                    endTime = Code.Common.CheckData.Check_DateTime(data[WCClient.Code.Consts.Fld_EndDate]);
                    // A missing or unparsable date, or a begin after the end, falls back to the
                    // whole of today, from 00:00:00 to 23:59:59.
                    if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || beginTime > endTime)
                    {
                        beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else
                    {
                        // Ranges longer than 90 days show an error and stop. The return skips the
                        // sql reset, so the previous filter and range stay in place.
                        if ((endTime - beginTime).TotalDays > 90)
                        {
                            this.BeginInvoke((Action)(() =>
                                {
                                    Chromium.ExecuteJavascript("dialog.show({ type: 'error', text: '" + TipText.TimeRangeWrongTip() + "' });");
                                }));
                            return;
                        }
                    }
                }
                else if (dateType == (int)EnumDateType.Yesterday) //昨天
                {
                    // For yesterday, begin becomes yesterday 00:00:00, and the end is that plus
                    // one day minus one second, giving yesterday 23:59:59.
                    beginTime = beginTime.AddDays(-1);
                    endTime = beginTime.AddDays(1).AddSeconds(-1);
                }
                else if (dateType == (int)EnumDateType.LastWeek) //近一周
                {
                    // The last week runs from midnight seven days ago until now; the last month
                    // uses 30 days the same way.
                    beginTime = beginTime.AddDays(-7);
                }
                else if (dateType == (int)EnumDateType.LastMonth) //近一月
                {
                    beginTime = beginTime.AddDays(-30);
                }

                // A new search always starts on page 1, ordered by creation date, with the count
                // and filter cleared.
                currentPageIndex = 1;

                totalCount = 0;
                order = Consts.Fld_CreateDate;
                sql = string.Empty;

                if (data[Consts.Fld_SearchEngine] != null && !string.IsNullOrEmpty(data[Consts.Fld_SearchEngine].ToString()))
                {
                    sql += " AND (nickName LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_SearchEngine].ToString()) + "%\' OR searchWord LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_SearchEngine].ToString()) + "%\') ";
                }

                // Without k4, results are limited either to accounts in the operator's groups
                // (with k55) or to the operator's own ID. With k4, only the optional operator-name
                // filter applies.
                if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k4))
                {

                    bool _UnderLine = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k56);//"显示已隐藏设备的会话" 权限为0时，将设备会话设为隐藏状态

                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k55)) //查看本组会话
                    {
                        if (data[Consts.Fld_NickName] != null && !string.IsNullOrEmpty(data[Consts.Fld_NickName].ToString()))
                        {
                            sql += " AND Operator LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_NickName].ToString()) + "%\' ";
                        }

                        // Config.GroupID is inserted as it stands inside IN (...), so it must
                        // already be a comma-separated list of numbers.
                        sql += " AND AccountID IN (SELECT ID FROM Account WHERE GroupID IN (" + Config.GroupID + ")) " + (_UnderLine ? " AND isEx = 0 " : "") + " ";
                    }
                    else
                    {
                        sql += " AND AccountID = " + Config.OperatorID + (_UnderLine ? " AND isEx = 0 " : "") + " ";

                    }
                }
                else
                {
                    if (data[Consts.Fld_NickName] != null && !string.IsNullOrEmpty(data[Consts.Fld_NickName].ToString()))
                    {
                        sql += " AND Operator LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_NickName].ToString()) + "%\' ";
                    }

                    if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k56)) //"显示已隐藏设备的会话" 权限为0时，将设备会话设为隐藏状态
                    {
                        sql += " AND isEx = 0 ";
                    }
                }

                if (data[Consts.Fld_IP] != null && !string.IsNullOrEmpty(data[Consts.Fld_IP].ToString()))
                {
                    sql += " AND ip LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_IP].ToString()) + "%\' ";
                }

                if (data[Consts.Fld_Status] != null)
                {
                    int status = Code.Common.CheckData.Check_Int(data[Consts.Fld_Status]);
                    // A status of -1 or lower means any status, so no clause is added.
                    if (status > -1)
                    {
                        sql += " AND status = " + status + " ";
                    }
                }

                if (data[Consts.Fld_SearchWord] != null && !string.IsNullOrEmpty(data[Consts.Fld_SearchWord].ToString()))
                {
                    sql += " AND searchWord LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_SearchWord].ToString()) + "%\' ";
                }

                #region 分组

                // One list is reused by each multi-value filter below, and it is cleared before
                // each one. Each filter ORs its values inside a single parenthesised AND clause;
                // for example, group ids 3 and 5 give AND (type like '%G3_%' OR type like
                // '%G5_%'), with the Fld_G and Fld_ constants around each id.
                List<string> server = new List<string>();

                if (data[Consts.Fld_CustomerGroupID] != null)
                {
                    int customerGroupId = 0;
                    server.Clear();
                    foreach (JValue val in data[Consts.Fld_CustomerGroupID])
                    {
                        customerGroupId = WCClient.Code.Common.CheckData.Check_Int(val.ToString());

                        server.Add("type like '%" + WCClient.Code.Consts.Fld_G + customerGroupId + WCClient.Code.Consts.Fld_ + "%'");
                    }
                    // An empty array adds nothing, rather than an empty "AND ()".
                    if (server.Count > 0) sql += " AND (" + string.Join(" OR ", server) + ") ";
                }

                if (data[Consts.Fld_CustomerTagGroupID] != null)
                {
                    server.Clear();
                    string customerGroupTagId = string.Empty;
                    foreach (JValue val1 in data[Consts.Fld_CustomerTagGroupID])
                    {
                        customerGroupTagId = WCClient.Code.Common.StringHelper.StripSQLInjection(val1.ToString());

                        server.Add("type like '%" + WCClient.Code.Consts.Fld_GT + customerGroupTagId + WCClient.Code.Consts.Fld_ + "%'");
                    }
                    if (server.Count > 0) sql += " AND (" + string.Join(" OR ", server) + ") ";
                }
                #endregion

                if (data[Consts.Fld_DoMain] != null)
                {
                    int doMain = 0;
                    server.Clear();
                    var searchEngine = WCClient.Code.SearchEngine.none;
                    string domain = string.Empty;
                    bool b;
                    foreach (JValue val1 in data[Consts.Fld_DoMain])
                    {
                        doMain = Code.Common.CheckData.Check_Int(val1.ToString());
                        // Each value is treated as a SearchEngine enum number. Values whose domain
                        // comes back empty are skipped, so if every value is skipped, no domain
                        // clause is added.
                        searchEngine = (WCClient.Code.SearchEngine)(doMain);
                        domain = Code.Common.CheckData.GetSearchEngineDomain(searchEngine);
                        b = string.IsNullOrEmpty(domain);
                        if (b)
                        {
                            continue;
                        }
                        server.Add("(domain=\'" + WCClient.Code.Common.StringHelper.StripSQLInjection(domain) + "\')");
                    }
                    if (server.Count > 0) sql += " AND (" + string.Join(" OR ", server) + ") ";
                }

                if (data[Consts.Fld_LevelType] != null)
                {
                    int levelType = 0;
                    server.Clear();
                    foreach (JValue val1 in data[Consts.Fld_LevelType])
                    {
                        levelType = Code.Common.CheckData.Check_Int(val1.ToString());
                        // Level types follow the same pattern as groups, using the Fld_C marker
                        // within the type column.
                        server.Add("type like '%" + Consts.Fld_C + levelType + Consts.Fld_ + "%'");
                    }
                    if (server.Count > 0) sql += " AND (" + string.Join(" OR ", server) + ") ";

                }

                int onlineTimeBeginCompare = -1;
                int onlineTimeEndCompare = -1;
                if (data[Consts.Fld_OnlineTimeType] != null)
                {
                    // A begin-compare of 1 selects ">" and any other value from 0 up selects ">=",
                    // always against the end-compare number. For example, 1 and 30 give "AND
                    // <name>>30", while -1 leaves out the clause.
                    onlineTimeBeginCompare = Code.Common.CheckData.Check_Int(data[Consts.Fld_OnlineTimeType][Consts.Fld_OnlineTimeBeginCompare]);
                    onlineTimeEndCompare = Code.Common.CheckData.Check_Int(data[Consts.Fld_OnlineTimeType][Consts.Fld_OnlineTimeEndCompare]);
                    if (onlineTimeBeginCompare > -1)
                    {

                        sql += " AND " + Consts.Fld_OnlineTimeName + (onlineTimeBeginCompare == 1 ? ">" : ">=") + onlineTimeEndCompare + " ";
                    }
                }

                // The compare variables are reset so that the end-time filter does not reuse
                // values read for the online-time filter.
                onlineTimeBeginCompare = -1;
                onlineTimeEndCompare = -1;
                if (data[Consts.Fld_OnlineEndTimeType] != null)
                {
                    onlineTimeBeginCompare = Code.Common.CheckData.Check_Int(data[Consts.Fld_OnlineEndTimeType][Consts.Fld_OnlineTimeBeginCompare]);
                    onlineTimeEndCompare = Code.Common.CheckData.Check_Int(data[Consts.Fld_OnlineEndTimeType][Consts.Fld_OnlineTimeEndCompare]);
                    if (onlineTimeBeginCompare > -1)
                    {   
                        sql += " AND " + Consts.Fld_OnlineEndTimeName + (onlineTimeBeginCompare == 1 ? ">" : ">=") + onlineTimeEndCompare + " ";
                    }
                }

                if (data[Consts.Fld_Customer] != null && !string.IsNullOrEmpty(data[Consts.Fld_Customer].ToString()))
                {
                    sql += " AND (customerName LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_Customer].ToString()) + "%\'";
                    sql += " OR customerRemark LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_Customer].ToString()) + "%\') ";
                }

                if (data[Consts.Fld_Contact] != null && !string.IsNullOrEmpty(data[Consts.Fld_Contact].ToString()))
                {
                    sql += " AND Contact LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_Contact].ToString()) + "%\' ";
                }

                if (data[Consts.Fld_Phone] != null && !string.IsNullOrEmpty(data[Consts.Fld_Phone].ToString()))
                {
                    sql += " AND Phone LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_Phone].ToString()) + "%\' ";
                }

                if (data[Consts.Fld_Address] != null && !string.IsNullOrEmpty(data[Consts.Fld_Address].ToString()))
                {
                    sql += " AND Address LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_Address].ToString()) + "%\' ";
                }

                if (data[Consts.Fld_Remark] != null && !string.IsNullOrEmpty(data[Consts.Fld_Remark].ToString()))
                {
                    if (data[Consts.Fld_RemarkMatchType] != null && Code.Common.CheckData.Check_Int(data[Consts.Fld_RemarkMatchType]) == 1)
                    {
                        sql += " AND (remark LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_Remark].ToString()) + "%\') ";
                    }
                    else
                    {
                        sql += " AND remark LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_Remark].ToString()) + "%\' ";
                    }
                }

                if (data[Consts.Fld_Email] != null && !string.IsNullOrEmpty(data[Consts.Fld_Email].ToString()))
                {
                    sql += " AND Email LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_Email].ToString()) + "%\' ";
                }

                if (data[Consts.Fld_f1] != null && !string.IsNullOrEmpty(data[Consts.Fld_f1].ToString()))
                {
                    sql += " AND f1 LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data[Consts.Fld_f1].ToString()) + "%\' ";
                }

                // Removes a trailing " OR" (three characters) if the fragment ends that way.
                if (sql.EndsWith("OR"))
                {
                    sql = sql.Substring(0, sql.Length - 3);
                }

                // If the last sync finished for exactly this range, data is already local, so the
                // page loads without syncing again.
                if (historyRangeSynced && HistoryStartTime == beginTime && HistoryEndTime == endTime)
                {
                    LoadData();
                    return;
                }

                // The handlers are detached first so that repeated searches never attach them
                // twice. They are attached again only if Start reports that a sync has begun.
                AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(AppPageHistory_HistorySyncCompleted);
                AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(AppPageHistory_HistorySyncFail);
                AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(AppPageHistory_HistorySyncProgress);

                if (SynchHistoryData.Start(beginTime, endTime, "frmHistory"))
                {
                    AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(AppPageHistory_HistorySyncCompleted);
                    AppGlobal.HistorySyncFail += new HistorySyncFailHandler(AppPageHistory_HistorySyncFail);
                    AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(AppPageHistory_HistorySyncProgress);
                }
                else
                {
                    // When Start returns false, there is nothing to wait for, so whatever is local
                    // is loaded at once.
                    LoadData();
                }

                // The range is marked unsynced until AppPageHistory_HistorySyncCompleted sets the
                // flag. If a sync fails, the next search with the same range tries again.
                historyRangeSynced = false;
                HistoryStartTime = beginTime;
                HistoryEndTime = endTime;
            }
            catch (Exception ex)
            {
                LogHelper.Log("查询数据异常：" + ex.ToString());
            }
        }


        //页码变化
        public void PageChange(int pageIndex)
        {
            // Only the page number changes; the filter, range and order from the last search are
            // reused.
            currentPageIndex = pageIndex;
            LoadData();
        }

        //快速查询
        public void QuickSearch(string name)
        {
            Chromium.ExecuteJavascript("dialog.show({ type: 'loading', text: '" + LocalText.SearchingText() + "' });");

            // Quick search clears the date range to DateTime.MinValue and matches the name against
            // nickName or searchWord. A null name becomes an empty pattern.
            queryData = null;
            beginTime = DateTime.MinValue;
            endTime = DateTime.MinValue;
            currentPageIndex = 1;
            totalCount = 0;               
            order = Consts.Fld_CreateDate;
            sql = string.Empty;

            sql = sql + " AND (nickName LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(name ?? "") + "%\' OR searchWord LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(name ?? "") + "%\') ";
            // Without k4, results are further limited to sessions whose Operator matches the
            // current operator's name.
            bool b = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k4);
            if (b)
            {
                sql = sql + " AND Operator LIKE \'%" + WCClient.Code.Common.StringHelper.StripSQLInjection(Config.OperatorName ?? "") + "%\' ";
            }
            if (sql.EndsWith("OR"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }
            LoadData();
        }

        /// <summary>
        /// Shows a loading dialog, then runs the query on a thread-pool thread through the
        /// delegate's BeginInvoke so the UI stays responsive. The result is posted back to the UI
        /// thread.
        /// </summary>
        private void LoadData()
        {
            Chromium.ExecuteJavascript("dialog.show({ type: 'loading', text: '" + LocalText.LoadingText() + "' });");
            ((Action)(() =>
            {
                try
                {
                    // totalCount is passed by ref and filled in by the query, so it is up to date
                    // before the paging fields are computed.
                    List<HSessionItem> _tList = new HSessionData().GetHSessionList(currentPageIndex, pageSize, ref totalCount, beginTime, endTime, sql, order);

                    Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
                    // An empty or null list is sent as null rather than an empty array.
                    data.Add("tList", !(_tList != null && _tList.Count != 0) ? null : JToken.FromObject(_tList));
                    data.Add("totalCount", (JToken)totalCount);
                    data.Add("currentPage", (JToken)currentPageIndex);
                    data.Add("pageSize", (JToken)pageSize);
                    data.Add("pageIndex", (JToken)currentPageIndex);
                    // The page count rounds up; for example, 45 records with a page size of 20
                    // gives 2.25, which becomes 3 pages.
                    data.Add("pageCount", (JToken)(int)Math.Ceiling((double)((double)totalCount / (double)pageSize)));
                    data.Add("recordCount", (JToken)totalCount);

                    // The result is dropped if the form was closed while the query ran, because
                    // BeginInvoke would fail without a live handle.
                    if (IsHandleCreated && !IsDisposed)
                    {
                        BeginInvoke((Action)(() =>
                        {
                            Chromium.ExecuteJavascript("loadData(" + Newtonsoft.Json.JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ");");
                        }));
                    }
                }
                catch (Exception e)
                {
                    LogHelper.Log("查询数据异常：" + e.ToString());
                }
            })).BeginInvoke(null, null);
        }

        /// <summary>
        /// Sync progress replaces the loading dialog text with the current file path.
        /// </summary>
        private void AppPageHistory_HistorySyncProgress(int maxValue, string filePath)
        {
            Chromium.ExecuteJavascript("dialog.show({ type: 'loading', text: '" + filePath + "' });");
        }
        /// <summary>
        /// After a failed sync, whatever data is local is still shown, and historyRangeSynced stays
        /// false.
        /// </summary>
        private void AppPageHistory_HistorySyncFail(object sender)
        {
            LoadData();
        }

        /// <summary>
        /// True only after a sync for HistoryStartTime to HistoryEndTime has completed. It lets
        /// BeginSearch skip syncing again for the same range.
        /// </summary>
        private bool historyRangeSynced;

        private void AppPageHistory_HistorySyncCompleted()
        {
            // The flag is set before loading, so an identical follow-up search goes straight to
            // LoadData.
            historyRangeSynced = true;
            LoadData();
        }

        private void frmHistory_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Detaches from the AppGlobal sync events so they no longer call into this closed
            // form, then cancels the download registered under the same "frmHistory" tag that
            // BeginSearch passed to Start.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(AppPageHistory_HistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(AppPageHistory_HistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(AppPageHistory_HistorySyncProgress);
            SynchHistoryData.Instance.CancelDownload("frmHistory");
        }
    }
}
