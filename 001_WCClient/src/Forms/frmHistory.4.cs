/*
 * Runs the history window, an embedded Chromium page that lists past sessions. Browser handlers
 * turn popups into external browser launches, serve cached voice and video files from disk, and
 * pass the account configuration to the page's initPage once loading ends. BeginSearch and
 * QuickSearch turn the page's query into a date range and a SQL filter fragment, held in the
 * shared fields sql, order, beginTime, endTime, PageIndex and TotalCount. PageChange reuses those
 * fields. When the date range has not been synced yet, BeginSearch starts SynchHistoryData and
 * waits for its global events, whose handlers call Search_History. Search_History queries in the
 * background and hands the results to the page's bindHistory on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data.History;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmHistory : WinFormium
    {
        /// <summary>
        /// Setting the return value to true cancels the popup in the embedded browser, and the
        /// target URL is opened through CheckData.OpenBrowser instead. An empty target is simply
        /// dropped. The return value is set first, so the popup stays cancelled even if opening the
        /// link throws; that exception is only logged.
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
                LogHelper.Log("打开外部链接出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// V8 execute handler: when page script calls it, the developer tools open. Its arguments
        /// are ignored and it sets no return value.
        /// </summary>
        private void ShowDevTools_Execute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools(null);
        }

        /// <summary>
        /// Builds one JSON object of account, operator, server and column settings for the page.
        /// Any exception while building it is logged, and initPage is then never called, so the
        /// page stays uninitialised.
        /// </summary>
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject config = new JObject();
                config.Add("appTitle", AppResources.AppTitle);
                config.Add("accountId", Config.AccountID);
                config.Add("operatorId", Config.OperatorID);
                config.Add("operatorName", Config.OperatorName);
                config.Add("groupId", Config.GroupID);
                config.Add("serverUrl", Config.ServerURL);
                config.Add("uploadUrl", Config.UploadURL);
                config.Add("faceUrl", Config.FaceURL);
                config.Add("avatarUrl", Config.AvatarURL);
                config.Add("mpHost", Config.MPHost);
                config.Add("wechatHost", Config.WeChatHost);
                config.Add("avatar", Config.Avatar);
                config.Add("historyColumns", Config.UserSetting.HistoryColumns);
                config.Add("accountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));

                // The role is read from the operator cache under the key "Role_" plus the role ID.
                // When it is missing, the page receives an empty operator permission string rather
                // than null.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("Role_" + Config.RoleID, "");
                config.Add("operatorPermission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                config.Add("customerFieldsName", Config.CustomerFieldsName);
                config.Add("customerVisibleFields", Config.CustomerVisibleFields);

                // The cache key is "Dictionary_" joined with the integer 4, giving "Dictionary_4".
                // The resulting list is embedded as a JSON token in the config.
                List<DictionaryItem> dictionaryList = SettingCacheManager.GetCacheList<DictionaryItem>("Dictionary_" + 4, "");
                config.Add("dictionary", JToken.FromObject(dictionaryList));

                // The config is serialized as a single compact JSON literal and passed straight
                // into initPage, so the page script must already define initPage when loading
                // ends.
                this.ExecuteJavascript("initPage(" + JsonConvert.SerializeObject(config, Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("页面加载完成处理出错:" + ex.ToString());
            }
        }

        private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                if (e.Request.Url.StartsWith("http://voice/"))
                {
                    // The ContainsKey check means each URL is registered at most once, so repeated
                    // requests for the same file do not add it again.
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string voiceFile = Path.Combine(Config.CacheVoiceDir, e.Request.Url.Replace("http://voice/", ""));
                        // When the cached file does not exist, nothing is registered and the
                        // request still continues below.
                        if (File.Exists(voiceFile))
                        {
                            WebResource resource = this.Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, voiceFile));
                            if (resource != null)
                            {
                                this.Chromium.WebResources.Add(e.Request.Url, resource);
                            }
                        }
                    }
                }
                else if (e.Request.Url.StartsWith("http://video/"))
                {
                    if (!this.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string videoFile = Path.Combine(Config.CacheVideoDir, e.Request.Url.Replace("http://video/", ""));
                        if (File.Exists(videoFile))
                        {
                            WebResource resource = this.Chromium.GetLocalFile(Path.Combine(Config.CacheVideoDir, videoFile));
                            if (resource != null)
                            {
                                this.Chromium.WebResources.Add(e.Request.Url, resource);
                            }
                        }
                    }
                }

                // Every path that does not throw continues the request, including URLs outside the
                // two prefixes. If an exception occurs, only the log call runs and Continue is
                // skipped.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("加载本地资源出错:" + ex.ToString());
            }
        }

        /// <summary>
        /// Turns the page's search JSON into the date range and SQL filter fields. It then either
        /// queries local data at once or starts a history sync first. Every filter fragment starts
        /// with " AND ", so the fragments can be appended in any order.
        /// </summary>
        public void BeginSearch(JObject data)
        {
            this.Chromium.ExecuteJavascript("showStatus('" + Lang.Searching() + "');");

            try
            {
                // queryData is replaced before the date range is validated, so a rejected range
                // still overwrites the previous query data.
                queryData = data;

                int dt = CheckData.Check_Int(data[CacheDataKey.DATETYPE]);
                DateTime now = DateTime.Now;
                // The default range runs from today at 00:00:00 to the current moment. It applies
                // to any date type not handled below, such as 1.
                beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                endTime = DateTime.Now;

                if (dt == 0) // 自定义
                {
                    beginTime = CheckData.Check_DateTime(data[CacheDataKey.BEGINTIME]);
                    endTime = CheckData.Check_DateTime(data[CacheDataKey.ENDTIME]);

                    // A missing, unparsable or reversed custom range falls back to the whole of
                    // today, 00:00:00 to 23:59:59, instead of being rejected.
                    if (beginTime == DateTime.MinValue || endTime == DateTime.MinValue || endTime < beginTime)
                    {
                        beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else
                    {
                        if ((endTime - beginTime).TotalDays > 90) // 最大检索跨度3个月
                        {
                            // For a span over 90 days, the warning is posted to the UI thread and
                            // the method returns early. sql, the paging fields and the sync state
                            // are left as they were from the previous search.
                            this.BeginInvoke(new Action(() =>
                            {
                                this.Chromium.ExecuteJavascript("showWarning('" + Tips.DateRangeTooLong() + "');");
                            }));
                            return;
                        }
                    }
                }
                else if (dt == 2) // 昨天
                {
                    // Example: at 15:30 today, beginTime becomes yesterday 00:00:00 and endTime
                    // becomes yesterday 23:59:59, because one day is added back and one second
                    // removed.
                    beginTime = beginTime.AddDays(-1);
                    endTime = beginTime.AddDays(1).AddSeconds(-1);
                }
                else if (dt == 3) // 近7天
                {
                    // The start moves to today's midnight minus 7 days and the end stays at the
                    // current moment, so today is included on top of the seven earlier days.
                    beginTime = beginTime.AddDays(-7);
                }
                else if (dt == 4) // 近30天
                {
                    beginTime = beginTime.AddDays(-30);
                }

                // Every new search restarts at page 1, sorted newest first by the time column. The
                // filter is rebuilt from an empty string.
                PageIndex = 1;
                TotalCount = 0;
                order = CacheDataKey.NTIME + " DESC ";
                sql = string.Empty;

                // A single nickname value is matched against both the original and the new
                // nickname columns.
                if (data[CacheDataKey.NICKNAME] != null && !string.IsNullOrEmpty(data[CacheDataKey.NICKNAME].ToString()))
                {
                    sql += $" AND ({CacheDataKey.NICKNAME} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.NICKNAME].ToString()) + $"' OR {CacheDataKey.NEW_NICKNAME} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.NICKNAME].ToString()) + "') ";
                }

                // Without k4, results are narrowed by the operator's permissions. With k55, rows
                // are limited to the operator's group. Otherwise only rows where the operator is
                // the sender are kept. onlyMy is true when k56 is missing, and in both branches it
                // also admits rows whose target operator is 0.
                if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k4))// 无权限查看所有会话
                {
                    var onlyMy = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k56);
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k55))// 可查看 本组会话
                    {
                        if (data[CacheDataKey.SELECT_GROUP_VALUE] != null && !string.IsNullOrEmpty(data[CacheDataKey.SELECT_GROUP_VALUE].ToString()))
                        {
                            sql += $" AND ({CacheDataKey.OPERATOR_TO_ID} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.SELECT_GROUP_VALUE].ToString()) + "') ";
                        }

                        // Example: group 7 without k56 gives " AND (group column = 7 OR target
                        // operator column = 0 ) ". With k56, the OR part is left out.
                        sql += $" AND ({CacheDataKey.FROM_GROUP_ID} = {Config.GroupID}{(onlyMy ? $" OR {CacheDataKey.OPERATOR_TO_ID} = 0 " : "")}) ";
                    }
                    else
                    {
                        sql += $" AND ({CacheDataKey.OPERATOR_FROM_ID} = {Config.OperatorID}{(onlyMy ? $" OR {CacheDataKey.OPERATOR_TO_ID} = 0 " : "")}) ";
                    }
                }
                else
                {
                    // With k4, there is no group or operator restriction, only the optional
                    // selected-target filter. When k56 is present, rows whose target operator is 0
                    // are excluded.
                    if (data[CacheDataKey.SELECT_GROUP_VALUE] != null && !string.IsNullOrEmpty(data[CacheDataKey.SELECT_GROUP_VALUE].ToString()))
                    {
                        sql += $" AND ({CacheDataKey.OPERATOR_TO_ID} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.SELECT_GROUP_VALUE].ToString()) + "') ";
                    }
                    if (PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k56))// 可查看 非本人的会话
                    {
                        sql += $" AND {CacheDataKey.OPERATOR_TO_ID} != 0 ";
                    }
                }

                if (data[CacheDataKey.OPERATOR_ID] != null && !string.IsNullOrEmpty(data[CacheDataKey.OPERATOR_ID].ToString()))
                {
                    sql += $" AND {CacheDataKey.OPERATOR_TO_ID} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.OPERATOR_ID].ToString()) + "' ";
                }

                // A group ID of -1 or lower means no group filter. Any value from 0 up adds an
                // exact match on the sending group.
                if (data[CacheDataKey.GROUP_ID] != null && CheckData.Check_Int(data[CacheDataKey.GROUP_ID]) > -1)
                {
                    sql += $" AND ({CacheDataKey.FROM_GROUP_ID} = {CheckData.Check_Int(data[CacheDataKey.GROUP_ID])}) ";
                }

                if (data[CacheDataKey.CUSTOM_ID] != null && !string.IsNullOrEmpty(data[CacheDataKey.CUSTOM_ID].ToString()))
                {
                    sql += $" AND {CacheDataKey.CUSTOM_ID} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.CUSTOM_ID].ToString()) + "' ";
                }

                // One list is reused for each multi-valued filter and cleared before each use. The
                // values in each list are OR-joined inside parentheses, and an empty array adds
                // nothing.
                var ary = new List<string>();
                if (data[CacheDataKey.SESSION_STATE] != null)
                {
                    ary.Clear();
                    int state = 0;
                    foreach (JValue item in data[CacheDataKey.SESSION_STATE])
                    {
                        state = CheckData.Check_Int(item.ToString());
                        ary.Add($@"{CacheDataKey.SESSION_STATE} = {state}");
                    }
                    if (ary.Count > 0) sql += $" AND ({string.Join(" OR ", ary)}) ";
                }

                if (data[CacheDataKey.TAG_ID] != null)
                {
                    ary.Clear();
                    string s = string.Empty;
                    foreach (JValue item in data[CacheDataKey.TAG_ID])
                    {
                        s = StringHelper.StripSQLInjection(item.ToString());
                        // The stored tag list is wrapped in commas before the LIKE, so each tag
                        // matches only as a whole item. For example, tag 5 matches ",3,5,8," but
                        // not ",3,15,".
                        ary.Add($@"("",""+{CacheDataKey.TAG_ID}+"","" LIKE '%,{s},%' )");
                    }
                    if (ary.Count > 0) sql += $" AND ({string.Join(" OR ", ary)}) ";
                }

                if (data[CacheDataKey.SEARCH_ENGINE] != null)
                {
                    ary.Clear();
                    int ie = 0;
                    SearchEngine se = SearchEngine.none;
                    string vvv = string.Empty;
                    foreach (JValue item in data[CacheDataKey.SEARCH_ENGINE])
                    {
                        ie = CheckData.Check_Int(item.ToString());
                        se = (SearchEngine)ie;
                        vvv = CheckData.GetSearchEngineDomain(se);
                        // Engine values that map to no domain are skipped, and each remaining
                        // engine matches a referrer URL containing its domain. If every value is
                        // skipped, no engine filter is added.
                        if (string.IsNullOrEmpty(vvv)) continue;
                        ary.Add($@"{CacheDataKey.REFER_URI} Like '%{StringHelper.StripSQLInjection(vvv)}%'");
                    }
                    if (ary.Count > 0) sql += $" AND ({string.Join(" OR ", ary)}) ";
                }

                if (data[CacheDataKey.CUSTOM_LEVEL] != null)
                {
                    ary.Clear();
                    int it = 0;
                    foreach (JValue item in data[CacheDataKey.CUSTOM_LEVEL])
                    {
                        it = CheckData.Check_Int(item.ToString());
                        ary.Add($@"{CacheDataKey.CUSTOM_LEVEL} = {it}");
                    }
                    if (ary.Count > 0) sql += $" AND ({string.Join(" OR ", ary)}) ";
                }


                // 客户来源
                if (data[CacheDataKey.START_SOURCE_PAGE] != null)
                {
                    // The source objects are cast to JObject, so a non-object value throws and is
                    // logged by the outer catch. A type of -1 or lower adds no filter. A type of 1
                    // becomes "1" and any other value from 0 up becomes "0", while the second
                    // value is used as parsed.
                    int t1 = CheckData.Check_Int(((JObject)data[CacheDataKey.START_SOURCE_PAGE])[CacheDataKey.TYPE]);
                    int t2 = CheckData.Check_Int(((JObject)data[CacheDataKey.START_SOURCE_PAGE])[CacheDataKey.TYPE2]);
                    if (t1 > -1)
                    {
                        sql += $" AND {CacheDataKey.START_TYPE} = {(t1 == 1 ? "1" : "0")} AND {CacheDataKey.START_FROM}={t2}  ";
                    }
                }
                // 当前来源
                if (data[CacheDataKey.SOURCE_PAGE] != null)
                {
                    int t1 = CheckData.Check_Int(((JObject)data[CacheDataKey.SOURCE_PAGE])[CacheDataKey.TYPE]);
                    int t2 = CheckData.Check_Int(((JObject)data[CacheDataKey.SOURCE_PAGE])[CacheDataKey.TYPE2]);
                    if (t1 > -1)
                    {
                        sql += $" AND {CacheDataKey.TYPE} = {(t1 == 1 ? "1" : "0")} AND {CacheDataKey.TYPE2}={t2}  ";
                    }
                }

                // 客户ID
                if (data[CacheDataKey.CUSTOM_CLIENT_ID] != null && !string.IsNullOrEmpty(data[CacheDataKey.CUSTOM_CLIENT_ID].ToString()))
                {
                    // The customer ID input is matched against both the custom client ID column
                    // and the client ID column in one OR group.
                    sql += $" AND ({CacheDataKey.CUSTOM_CLIENT_ID} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.CUSTOM_CLIENT_ID].ToString()) + "' ";
                    sql += $" OR {CacheDataKey.CLIENT_ID} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.CUSTOM_CLIENT_ID].ToString()) + "') ";
                }
                // 下列搜索 一般用于 昵称 联系方式 的搜索    
                if (data[CacheDataKey.NEW_NICKNAME] != null && !string.IsNullOrEmpty(data[CacheDataKey.NEW_NICKNAME].ToString()))
                {
                    sql += $" AND {CacheDataKey.NEW_NICKNAME} = '{StringHelper.StripSQLInjection(data[CacheDataKey.NEW_NICKNAME].ToString())}' ";
                }
                if (data[CacheDataKey.PHONE] != null && !string.IsNullOrEmpty(data[CacheDataKey.PHONE].ToString()))
                {
                    sql += $" AND {CacheDataKey.PHONE} = '{StringHelper.StripSQLInjection(data[CacheDataKey.PHONE].ToString())}' ";
                }
                if (data[CacheDataKey.EMAIL] != null && !string.IsNullOrEmpty(data[CacheDataKey.EMAIL].ToString()))
                {
                    sql += $" AND {CacheDataKey.EMAIL} = '{StringHelper.StripSQLInjection(data[CacheDataKey.EMAIL].ToString())}' ";
                }
                // 省份 / 国家
                if (data[CacheDataKey.PROVINCE] != null && !string.IsNullOrEmpty(data[CacheDataKey.PROVINCE].ToString()))
                {
                    // When NATION equals 1, the input is treated as a province. Otherwise the same
                    // input is compared with the nation column.
                    if (data[CacheDataKey.NATION] != null && CheckData.Check_Int(data[CacheDataKey.NATION]) == 1)
                    {
                        sql += $" AND ({CacheDataKey.PROVINCE} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.PROVINCE].ToString()) + "') ";
                    }
                    else
                    {
                        sql += $" AND {CacheDataKey.NATION} = '" + StringHelper.StripSQLInjection(data[CacheDataKey.PROVINCE].ToString()) + "' ";
                    }
                }
                // 城市
                if (data[CacheDataKey.CITY] != null && !string.IsNullOrEmpty(data[CacheDataKey.CITY].ToString()))
                {
                    sql += $" AND {CacheDataKey.CITY} = '{StringHelper.StripSQLInjection(data[CacheDataKey.CITY].ToString())}' ";
                }
                if (data[CacheDataKey.WEBSITE] != null && !string.IsNullOrEmpty(data[CacheDataKey.WEBSITE].ToString()))
                {
                    sql += $" AND {CacheDataKey.WEBSITE} = '{StringHelper.StripSQLInjection(data[CacheDataKey.WEBSITE].ToString())}' ";
                }

                sql = sql.EndsWith(" OR ") ? sql.Substring(0, sql.Length - 3) : sql;

                // 条件未变更,则不须再次检索
                if (historyRangeSynced && HistoryStartTime == beginTime && HistoryEndTime == endTime)
                {
                    Search_History();
                    return;
                }

                // The handlers are removed before a possible re-add, so repeated searches never
                // attach them twice to the global events.
                AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(SynchHistoryData_HistorySyncCompleted);
                AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(SynchHistoryData_HistorySyncFail);
                AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(SynchHistoryData_HistorySyncProgress);

                // The handlers are attached only when Start returns true. When it returns false,
                // no sync events are awaited and the local query runs at once.
                if (SynchHistoryData.Start(beginTime, endTime, "frmHistory"))
                {
                    AppGlobal.HistorySyncCompleted += new HistorySyncCompletedHandler(SynchHistoryData_HistorySyncCompleted);
                    AppGlobal.HistorySyncFail += new HistorySyncFailHandler(SynchHistoryData_HistorySyncFail);
                    AppGlobal.HistorySyncProgress += new HistorySyncProgressHandler(SynchHistoryData_HistorySyncProgress);
                }
                else
                {
                    Search_History();
                }
                // The new range is recorded as not yet synced whichever branch ran. Only the
                // completion handler sets the flag back to true.
                historyRangeSynced = false;
                HistoryStartTime = beginTime;
                HistoryEndTime = endTime;

            }
            catch (Exception ex)
            {
                LogHelper.Log("BeginSearch 检索历史出错: " + ex.ToString());
            }
        }

        /// <summary>
        /// Only the page number changes. The dates, filter and order from the last search are
        /// reused.
        /// </summary>
        public void PageChange(int pageIndex)
        {
            PageIndex = pageIndex;
            Search_History();
        }

        /// <summary>
        /// 历史记录的快速检索
        /// </summary>
        /// <param name="name"></param>
        public void QuickSearch(string name)
        {
            this.Chromium.ExecuteJavascript("showStatus('" + Lang.Searching() + "');");

            // The query data is cleared, both date bounds are set to DateTime.MinValue and the
            // filter is rebuilt. No history sync is started and the sync flag is left untouched.
            queryData = null;
            beginTime = DateTime.MinValue;
            endTime = DateTime.MinValue;
            PageIndex = 1;
            TotalCount = 0;
            order = CacheDataKey.NTIME + " DESC ";
            sql = string.Empty;

            // A null or empty name is passed through unchanged. String concatenation turns null
            // into nothing, so the filter then compares both nickname columns with ''.
            string keyword = string.IsNullOrEmpty(name) ? name : StringHelper.StripSQLInjection(name);
            sql += $" AND ({CacheDataKey.NICKNAME} = '" + keyword + $"' OR {CacheDataKey.NEW_NICKNAME} = '" + keyword + "') ";

            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k4))
            {
                // Without k4, results are limited to sessions whose target operator is the current
                // operator.
                sql += $" AND ({CacheDataKey.OPERATOR_TO_ID} = '" + Config.OperatorID + "') ";
            }

            sql = sql.EndsWith(" OR ") ? sql.Substring(0, sql.Length - 3) : sql;
            Search_History();
        }

        /// <summary>
        /// Runs the query through the async delegate pattern, off the UI thread, using the shared
        /// paging and filter fields. TotalCount is updated by reference during the query.
        /// </summary>
        void Search_History()
        {
            this.Chromium.ExecuteJavascript("showStatus('" + Lang.Loading() + "');");
            new Action(() =>
            {
                try
                {
                    List<HSessionItem> list = new HSessionData().GetHSessionList(PageIndex, PageSize, ref TotalCount, beginTime, endTime, sql, order);

                    JObject data = new JObject();
                    // An empty or missing result list is sent to the page as null rather than as
                    // an empty array.
                    data.Add("data", list == null || list.Count == 0 ? null : JToken.FromObject(list));
                    data.Add("recordsCount", TotalCount);
                    data.Add("pageIndex", PageIndex);
                    data.Add("pageSize", PageSize);
                    data.Add("currentPage", PageIndex);
                    // The page count is rounded up. For example, 45 records with a page size of 20
                    // gives ceil(2.25) = 3.
                    data.Add("pageTotal", (int)Math.Ceiling((double)TotalCount / (double)PageSize));
                    data.Add("total", TotalCount);

                    // The form may have closed while the query ran. The handle check keeps
                    // BeginInvoke from being called on a window that no longer exists, and in that
                    // case the results are dropped.
                    if (!this.IsHandleCreated || this.IsDisposed) return;

                    this.BeginInvoke(new Action(() =>
                    {
                        this.Chromium.ExecuteJavascript("bindHistory(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ");");
                    }));
                }
                catch (Exception ex)
                {
                    LogHelper.Log("搜索人工历史会话出错:" + ex.ToString());
                }
            }).BeginInvoke(null, null);
        }

        /// <summary>
        /// The sync progress message is placed directly inside a single-quoted JavaScript string
        /// for showStatus.
        /// </summary>
        void SynchHistoryData_HistorySyncProgress(int progress, string message)
        {
            this.Chromium.ExecuteJavascript("showStatus('" + message + "');");
        }

        /// <summary>
        /// Even when the sync fails, the local query still runs, and the range stays marked as not
        /// synced so the next identical search starts a sync again.
        /// </summary>
        void SynchHistoryData_HistorySyncFail(object sender)
        {
            Search_History();
        }

        /// <summary>
        /// True only after a sync for the range in HistoryStartTime and HistoryEndTime has
        /// completed. BeginSearch resets it whenever it starts a new sync.
        /// </summary>
        private bool historyRangeSynced;

        /// <summary>
        /// Marking the range as synced lets a later BeginSearch with the same dates skip the sync
        /// and query local data directly.
        /// </summary>
        void SynchHistoryData_HistorySyncCompleted()
        {
            historyRangeSynced = true;
            Search_History();
        }

        #region form method
        /// <summary>
        /// Removing the handlers from the global events stops sync callbacks from reaching this
        /// form after it closes. The download is cancelled under the same "frmHistory" key that was
        /// passed to SynchHistoryData.Start.
        /// </summary>
        private void frmHistory_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(SynchHistoryData_HistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(SynchHistoryData_HistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(SynchHistoryData_HistorySyncProgress);
            SynchHistoryData.Instance.CancelDownload("frmHistory"); // 停止下载
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        #region frm
        /// <summary>
        /// Opens the form maximized. It also wires FormClosing, which the event cleanup depends on,
        /// and Load, which enables DevTools.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmHistory
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 825);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = "frmHistory";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmHistory";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmHistory_FormClosing);
            this.Load += new System.EventHandler(this.frmHistory_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// DevTools are enabled for this window only when the application-wide setting allows it.
        /// </summary>
        private void frmHistory_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                WinApi.EnableDevTools(this);
            }
        }

        /// <summary>
        /// The message gets its normal processing first. A key-down for F12 then also opens the
        /// embedded browser's developer tools.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == WinApi.WM_KEYDOWN && (int)m.WParam == WinApi.VK_F12)
            {
                this.Chromium.ShowDevTools(null);
            }
        }
        #endregion
        #endregion
    }
}
