/*
 * Hosts the chat-history page in an embedded Chromium view and answers its searches from local
 * session data. The constructor hooks browser events, exposes a dev-tools function and a
 * JsHistoryObject to script, and loads the page; when loading ends, account and permission
 * settings are pushed into the page through initData. A search turns the page's filter object into
 * a condition string plus a time range, then either queries at once or first starts a history sync
 * for that range and queries when the sync completes or fails. The query runs on a background
 * thread in wait, which posts results back to the UI thread through finishList. The fields
 * currentPage, beginTime, endTime, sql and order hold the last search so paging can rerun it.
 */
using Chromium.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using WCClient;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data.History;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmHistory : Net.HtmlUI.WinFormium
    {
        public frmHistory()
        {
            InitializeComponent();
            this.LifeSpanHandler.OnBeforePopup += Chromium_OnBeforePopup;
            this.LoadHandler.OnLoadEnd += Chromium_OnLoadEnd;
            this.RequestHandler.OnBeforeResourceLoad += Chromium_OnBeforeResourceLoad;
            // Script calls to showDevTools open the developer tools; JsHistoryObject is given this
            // form so the page can reach it from script.
            this.Chromium.GlobalObject.AddFunction("showDevTools").Execute += JSFunction_Execute;
            this.Chromium.GlobalObject.Add("JsHistoryObject", new WCClient.Code.JSObjects.JsHistoryObject(this));
            // Loading comes last so every handler above is attached before the first page events
            // fire.
            this.LoadUrl("ui/History/index.html");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Chromium_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true cancels the popup inside the embedded browser; a non-empty target
                // address is handed to CheckData.OpenBrowser instead of opening a new Chromium
                // window.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.Chromium_OnBeforePopup" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void JSFunction_Execute(object sender, Chromium.Remote.Event.CfrV8HandlerExecuteEventArgs e)
        {
            this.ShowDevTools();
        }

        /// <summary>
        /// Runs after the page finishes loading and hands it one JSON object with the app title,
        /// account and operator identity, server addresses, avatar, history column settings and
        /// permission strings, passed as the single argument of initData. Any exception is only
        /// logged, and the page then gets no initial data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject jObject = new JObject();
                jObject.Add("appTitle", AppSettingsHost.IconProvider.AppTitle);
                jObject.Add("accountID", Config.AccountID);
                jObject.Add("operatorID", Config.OperatorID);
                jObject.Add("operatorName", Config.OperatorName);
                jObject.Add("groupID", Config.GroupID);
                jObject.Add("serverURL", Config.ServerURL);
                jObject.Add("uploadURL", Config.UploadURL);
                jObject.Add("faceURL", Config.FaceURL);
                jObject.Add("avatarURL", Config.AvatarURL);
                jObject.Add("mpHost", Config.MPHost);
                jObject.Add("wechatHost", Config.WeChatHost);
                jObject.Add("avatar", Config.Avatar);
                jObject.Add("historyColumns", Config.UserSetting.HistoryColumns);
                jObject.Add("accountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                // The role is read from the operator cache under "role_" plus the role id; when no
                // role is cached the operator permission string is empty rather than absent.
                RoleItem roleItem = OperatorCacheManager.GetCacheModel<RoleItem>("role_" + Config.RoleID, "");
                string value = (roleItem == null) ? "" : PermissionHelper.GetOperatorPermissionString(roleItem.permission);
                jObject.Add("operatorPermission", value);
                jObject.Add("customerFieldsName", Config.CustomerFieldsName);
                jObject.Add("customerVisibleFields", Config.CustomerVisibleFields);
                // The integer 4 is appended to the key text, so the list is read under
                // "customer_fields4"; JToken.FromObject turns it into a JSON array.
                List<DictionaryItem> cacheList = SettingCacheManager.GetCacheList<DictionaryItem>("customer_fields" + 4, "");
                jObject.Add("customerFields", JToken.FromObject(cacheList));
                // Formatting.None keeps the JSON on one line so it can be embedded directly as the
                // call's argument.
                this.ExecuteJavascript("initData(" + JsonConvert.SerializeObject(jObject, Newtonsoft.Json.Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.Chromium_OnLoadEnd" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Chromium_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                if (e.Request.Url.StartsWith("http://whisper/media/"))
                {
                    // The ContainsKey check registers each address only once, so repeat requests
                    // reuse the first entry and Add never meets a duplicate key.
                    if (!base.Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string text = Path.Combine(Config.CacheVoiceDir, e.Request.Url.Replace("http://whisper/media/", ""));
                        // A file not yet on disk is not registered, so a later request for the
                        // same address checks again.
                        if (File.Exists(text))
                        {
                            WebResource webResource = base.Chromium.GetLocalFile(Path.Combine(Config.CacheVoiceDir, text));
                            if (webResource != null)
                            {
                                base.Chromium.WebResources.Add(e.Request.Url, webResource);
                            }
                        }
                    }
                }
                else
                {
                    if (e.Request.Url.StartsWith("http://whisper/video/"))
                    {
                        if (!base.Chromium.WebResources.ContainsKey(e.Request.Url))
                        {
                            string text2 = Path.Combine(Config.CacheVideoDir, e.Request.Url.Replace("http://whisper/video/", ""));
                            if (File.Exists(text2))
                            {
                                WebResource webResource2 = base.Chromium.GetLocalFile(Path.Combine(Config.CacheVideoDir, text2));
                                if (webResource2 != null)
                                {
                                    base.Chromium.WebResources.Add(e.Request.Url, webResource2);
                                }
                            }
                        }
                    }
                }
                // Continue(true) lets the request go on, now answered from WebResources when an
                // entry exists for it.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.Chromium_OnBeforeResourceLoad" + ex.ToString());
            }
        }

        /// <summary>
        /// Dev tools are enabled at load only when AppGlobal.DevToolsEnabled allows it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmHistory_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                ChromiumCode.CEF.EnableDevTools(this);
            }
        }

        /// <summary>
        /// Base handling runs first; then a right-button press on the title bar (non-client right
        /// button with the caption hit-test code) opens the Chromium developer tools.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == ChromiumCode.CEF.WM_NCRBUTTONDOWN && (int)m.WParam == ChromiumCode.CEF.HTCAPTION)
            {
                base.Chromium.ShowDevTools();
            }
        }

        /// <summary>
        /// Builds a new search from the page's filter object. It fixes the time range from
        /// timetype, resets paging to page 1 ordered by session_id descending, and rebuilds sql as
        /// a chain of fragments that each start with " AND "; every quoted text value passes
        /// through StringHelper.StripSQLInjection first. It then queries at once when this exact
        /// range is already synced, or starts a sync first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginSearch(JObject data)
        {
            base.Chromium.ExecuteJavascript("SyncProgress('" + LangHelper.GetSearchingText() + "')");
            try
            {
                this.queryData = data;
                // The default range is today from midnight to now, which is what timetype 1 or any
                // value not handled below yields.
                int num = WCClient.Code.Common.CheckData.Check_Int(data["timetype"]);
                DateTime now = DateTime.Now;
                this.beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                this.endTime = DateTime.Now;
                // timetype 0 uses explicit begintime and endtime; if either fails to parse
                // (Check_DateTime gives DateTime.MinValue) or the end precedes the start, the
                // range falls back to all of today, 00:00:00 to 23:59:59.
                if (num == 0)
                {
                    this.beginTime = WCClient.Code.Common.CheckData.Check_DateTime(data["begintime"]);
                    this.endTime = WCClient.Code.Common.CheckData.Check_DateTime(data["endtime"]);
                    if (this.beginTime == DateTime.MinValue || this.endTime == DateTime.MinValue || this.endTime < this.beginTime)
                    {
                        this.beginTime = new DateTime(now.Year, now.Month, now.Day, 0, 0, 0);
                        this.endTime = new DateTime(now.Year, now.Month, now.Day, 23, 59, 59);
                    }
                    else if ((this.endTime - this.beginTime).TotalDays > 90.0)
                    {
                        // A custom range over 90 days is refused: the page shows a range tip and
                        // the method returns before paging, sql, order or the sync state change,
                        // so the previous search settings stay as they were.
                        base.BeginInvoke(new Action(delegate
                        {
                            this.Chromium.ExecuteJavascript("SearchRangeSarting('" + TipsHelper.GetSearchRangeTip() + "')");
                        }));
                        return;
                    }
                }
                else if (num == 2)
                {
                    // timetype 2 means yesterday: with now at 15:30 on day D, beginTime becomes
                    // D-1 00:00:00 and endTime D-1 23:59:59.
                    this.beginTime = this.beginTime.AddDays(-1.0);
                    this.endTime = this.beginTime.AddDays(1.0).AddSeconds(-1.0);
                }
                else if (num == 3)
                {
                    // timetype 3 starts at midnight 7 days back and timetype 4 at midnight 30 days
                    // back; both end now.
                    this.beginTime = this.beginTime.AddDays(-7.0);
                }
                else if (num == 4)
                {
                    this.beginTime = this.beginTime.AddDays(-30.0);
                }
                // Paging restarts at page 1; totalRecordCount is refilled by the query in wait.
                this.currentPage = 1;
                this.totalRecordCount = 0;
                this.order = "session_id desc";
                this.sql = string.Empty;
                // A session id matches as a substring of either session_id or session_sub_id.
                if (data["session_id"] != null && !string.IsNullOrEmpty(data["session_id"].ToString()))
                {
                    this.sql = this.sql + " AND (session_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["session_id"].ToString()) + "%' OR session_sub_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["session_id"].ToString()) + "%') ";
                }
                // Visibility scope. Without k4, an operator with k55 sees the whole group and may
                // filter by customer, otherwise only their own sessions; in both cases lacking k56
                // adds data_source =1 inside the same parentheses. With k4 there is no group or
                // operator limit, while the customer filter and the k56 rule still apply.
                if (!PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k4))
                {
                    bool flag3 = !PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k56);
                    if (PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k55))
                    {
                        if (data["customer"] != null && !string.IsNullOrEmpty(data["customer"].ToString()))
                        {
                            this.sql = this.sql + " AND original_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["customer"].ToString()) + "%'";
                        }
                        string text = this.sql;
                        // string.Concat over objects turns GroupID into text; with GroupID 7 and
                        // no k56 this appends " AND (group_id = 7 AND data_source =1 ) ".
                        this.sql = string.Concat(new object[]
                        {
                            text,
                            " AND (group_id = ",
                            Config.GroupID,
                            flag3 ? " AND data_source =1 " : "",
                            ") "
                        });
                    }
                    else
                    {
                        this.sql = string.Concat(new object[]
                        {
                            this.sql,
                            " AND (operator_id = ",
                            Config.OperatorID,
                            flag3 ? " AND data_source =1 " : "",
                            ") "
                        });
                    }
                }
                else
                {
                    if (data["customer"] != null && !string.IsNullOrEmpty(data["customer"].ToString()))
                    {
                        this.sql = this.sql + " AND original_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["customer"].ToString()) + "%'";
                    }
                    if (!PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k56))
                    {
                        this.sql += " AND data_source =1 ";
                    }
                }
                if (data["area"] != null && !string.IsNullOrEmpty(data["area"].ToString()))
                {
                    this.sql = this.sql + " AND city_name LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["area"].ToString()) + "%'";
                }
                // A source that Check_Int turns into -1 or less means any source; 0 and above
                // becomes an exact data_source match.
                if (data["source"] != null)
                {
                    if (WCClient.Code.Common.CheckData.Check_Int(data["source"]) > -1)
                    {
                        this.sql = this.sql + " AND (data_source =" + WCClient.Code.Common.CheckData.Check_Int(data["source"]) + ") ";
                    }
                }
                if (data["csName"] != null && !string.IsNullOrEmpty(data["csName"].ToString()))
                {
                    this.sql = this.sql + " AND customer_service_name LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["csName"].ToString()) + "%'";
                }
                // Each array element becomes one equality test, ORed inside one group, so [1,3]
                // appends " AND ( session_event_state = 1  OR  session_event_state = 3 ) "; an
                // empty array adds nothing.
                if (data["eventType"] != null)
                {
                    List<string> list = new List<string>();
                    foreach (JValue jvalue in data["eventType"])
                    {
                        int num2 = WCClient.Code.Common.CheckData.Check_Int(jvalue.ToString());
                        list.Add(" session_event_state = " + num2 + " ");
                    }
                    if (list.Count > 0)
                    {
                        this.sql = this.sql + " AND (" + string.Join(" OR ", list) + ") ";
                    }
                }
                // Each listed customer-service name becomes a substring match, and the matches are
                // ORed together.
                if (data["sourceIsCS"] != null)
                {
                    List<string> list = new List<string>();
                    string text2 = string.Empty;
                    foreach (JValue jvalue in data["sourceIsCS"])
                    {
                        text2 = jvalue.ToString();
                        list.Add(" customer_service_name LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(text2) + "%' ");
                    }
                    if (list.Count > 0)
                    {
                        this.sql = this.sql + " AND (" + string.Join(" OR ", list) + ") ";
                    }
                }
                // Each number is cast to SearchEngine and mapped to a domain by
                // CheckData.GetSearchEngineDomain; values with no domain are skipped, and if all
                // are skipped no condition is added.
                if (data["isVisible"] != null)
                {
                    List<string> list = new List<string>();
                    SearchEngine searchEngine = SearchEngine.none;
                    string text2 = string.Empty;
                    bool flag15;
                    foreach (JValue jvalue in data["isVisible"])
                    {
                        int value = WCClient.Code.Common.CheckData.Check_Int(jvalue.ToString());
                        searchEngine = (SearchEngine)value;
                        text2 = WCClient.Code.Common.CheckData.GetSearchEngineDomain(searchEngine);
                        flag15 = string.IsNullOrEmpty(text2);
                        if (flag15)
                        {
                            continue;
                        }
                        list.Add(" source_from LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(text2) + "%' ");
                    }
                    if (list.Count > 0)
                    {
                        this.sql = this.sql + " AND (" + string.Join(" OR ", list) + ") ";
                    }
                }
                // Rating filter: ORed equality tests on session_rated, built like the event-type
                // group.
                if (data["result"] != null)
                {
                    List<string> list = new List<string>();
                    foreach (JValue jvalue in data["result"])
                    {
                        int num3 = WCClient.Code.Common.CheckData.Check_Int(jvalue.ToString());
                        list.Add(" session_rated = " + num3 + " ");
                    }
                    if (list.Count > 0)
                    {
                        this.sql = this.sql + " AND (" + string.Join(" OR ", list) + ") ";
                    }
                }
                // datatype1 compares the age of session_time in days with SQLite's julianday:
                // datatype 1 gives "<", any other value from 0 up gives ">", and -1 disables it.
                // With datatype 1 and params 3 only sessions started less than 3 days before now
                // (local time) remain.
                int num4 = -1;
                int num5 = -1;
                if (data["datatype1"] != null)
                {
                    num4 = WCClient.Code.Common.CheckData.Check_Int(data["datatype1"]["datatype"]);
                    num5 = WCClient.Code.Common.CheckData.Check_Int(data["datatype1"]["params"]);
                    if (num4 > -1)
                    {
                        this.sql = string.Concat(new object[]
                        {
                            this.sql,
                            " AND (julianday('now','localtime') - julianday(session_time) ",
                            (num4 == 1) ? "<" : ">",
                            num5,
                            ") "
                        });
                    }
                }
                // Both values are reset so a missing datatype2 cannot reuse datatype1's numbers;
                // the same rule then applies to session_endtime.
                num4 = -1;
                num5 = -1;
                if (data["datatype2"] != null)
                {
                    num4 = WCClient.Code.Common.CheckData.Check_Int(data["datatype2"]["datatype"]);
                    num5 = WCClient.Code.Common.CheckData.Check_Int(data["datatype2"]["params"]);
                    if (num4 > -1)
                    {
                        this.sql = string.Concat(new object[]
                        {
                            this.sql,
                            " AND (julianday('now','localtime') - julianday(session_endtime) ",
                            (num4 == 1) ? "<" : ">",
                            num5,
                            ") "
                        });
                    }
                }
                // The date1 bounds compare session_time as text; without date1endtime the begin
                // value serves as both bounds.
                if (data["date1begintime"] != null && !string.IsNullOrEmpty(data["date1begintime"].ToString()))
                {
                    this.sql = this.sql + " AND session_time >='" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["date1begintime"].ToString()) + "' AND session_time <= '" + WCClient.Code.Common.StringHelper.StripSQLInjection((data["date1endtime"] ?? data["date1begintime"]).ToString()) + "'";
                }
                if (data["visitSubject"] != null && !string.IsNullOrEmpty(data["visitSubject"].ToString()))
                {
                    this.sql = this.sql + " AND visit_subject LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["visitSubject"].ToString()) + "%'";
                }
                if (data["tag"] != null && !string.IsNullOrEmpty(data["tag"].ToString()))
                {
                    this.sql = this.sql + " AND tag_names LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["tag"].ToString()) + "%'";
                }
                if (data["product"] != null && !string.IsNullOrEmpty(data["product"].ToString()))
                {
                    this.sql = this.sql + " AND product_name LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["product"].ToString()) + "%'";
                }
                // activeType matches original_id: values equal to 1 makes it a prefix match with
                // no leading %, anything else a substring match.
                if (data["activeType"] != null && !string.IsNullOrEmpty(data["activeType"].ToString()))
                {
                    if (data["values"] != null && WCClient.Code.Common.CheckData.Check_Int(data["values"]) == 1)
                    {
                        this.sql = this.sql + " AND (original_id LIKE '" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["activeType"].ToString()) + "%') ";
                    }
                    else
                    {
                        this.sql = this.sql + " AND original_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["activeType"].ToString()) + "%'";
                    }
                }
                if (data["firstInInput"] != null && !string.IsNullOrEmpty(data["firstInInput"].ToString()))
                {
                    this.sql = this.sql + " AND first_content LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["firstInInput"].ToString()) + "%'";
                }
                if (data["lastInInput"] != null && !string.IsNullOrEmpty(data["lastInInput"].ToString()))
                {
                    this.sql = this.sql + " AND last_content LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(data["lastInInput"].ToString()) + "%'";
                }
                // Drops a trailing "OR " from the end of the condition string.
                if (this.sql.EndsWith("OR "))
                {
                    this.sql = this.sql.Substring(0, this.sql.Length - 3);
                }
                // Local data is queried directly only when the last completed sync covered exactly
                // these begin and end times; any other range goes through a sync first.
                if (this.historyRangeSynced && this.HistoryStartTime == this.beginTime && this.HistoryEndTime == this.endTime)
                {
                    this.BeginSearch();
                    return;
                }
                // The handlers are removed before a new sync so repeated searches never leave them
                // attached twice.
                AppGlobal.HistorySyncCompleted -= this.AppGlobal_HistorySyncCompleted;
                AppGlobal.HistorySyncFail -= this.AppGlobal_HistorySyncFail;
                AppGlobal.HistorySyncProgress -= this.AppGlobal_HistorySyncProgress;
                // Start gets the tag "frmHistory", the same tag CancelDownload uses on closing.
                // When Start returns true the handlers wait for completion or failure; when it
                // returns false the search runs at once.
                if (SynchHistoryData.Start(this.beginTime, this.endTime, "frmHistory"))
                {
                    AppGlobal.HistorySyncCompleted += this.AppGlobal_HistorySyncCompleted;
                    AppGlobal.HistorySyncFail += this.AppGlobal_HistorySyncFail;
                    AppGlobal.HistorySyncProgress += this.AppGlobal_HistorySyncProgress;
                }
                else
                {
                    this.BeginSearch();
                }
                // The range counts as synced only once its sync has completed.
                this.historyRangeSynced = false;
                // The requested range is remembered so a later search with the same bounds can
                // skip syncing once historyRangeSynced is set.
                this.HistoryStartTime = this.beginTime;
                this.HistoryEndTime = this.endTime;
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.BeginSearch" + ex.ToString());
            }
        }

        /// <summary>
        /// Keeps the current filter, range and order and reruns the query for another page.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PageChange(int pageIndex)
        {
            this.currentPage = pageIndex;
            this.BeginSearch();
        }

        /// <summary>
        /// Searches by session id alone: time bounds become DateTime.MinValue, paging resets and
        /// the page's filter object is cleared. Without k4 the rows are further limited to those
        /// whose original_id contains the operator name. No sync is started, so the query goes
        /// straight to local data.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void QuickSearch(string name)
        {
            base.Chromium.ExecuteJavascript("SyncProgress('" + LangHelper.GetSearchingText() + "')");
            this.queryData = null;
            this.beginTime = DateTime.MinValue;
            this.endTime = DateTime.MinValue;
            this.currentPage = 1;
            this.totalRecordCount = 0;
            this.order = "session_id desc";
            this.sql = string.Empty;
            this.sql = this.sql + " AND (session_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(name) + "%' OR session_sub_id LIKE '%" + WCClient.Code.Common.StringHelper.StripSQLInjection(name) + "%') ";
            if (!PermissionHelper.CheckPermission(Config.Permission, WCClient.Code.EnumOperatorPermission.k4))
            {
                this.sql = this.sql + " AND original_id LIKE '%" + Config.OperatorName + "%'";
            }
            if (this.sql.EndsWith("OR "))
            {
                this.sql = this.sql.Substring(0, this.sql.Length - 3);
            }
            this.BeginSearch();
        }

        /// <summary>
        /// Shows the loading text, removes a leading " AND " so the condition string starts with a
        /// bare condition, then runs wait on a background thread through the delegate's BeginInvoke
        /// and returns without waiting for it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void BeginSearch()
        {
            base.Chromium.ExecuteJavascript("SyncProgress('" + LangHelper.GetLoadingText() + "')");
            // After the first run the prefix is gone, so paging reruns this without changing sql
            // again.
            if (this.sql.StartsWith(" AND ")) this.sql = this.sql.Substring(5);
            new Action(this.wait).BeginInvoke(null, null);
        }

        /// <summary>
        /// Passes sync progress text straight to the page's SyncProgress.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppGlobal_HistorySyncProgress(int DataType, string info)
        {
            base.Chromium.ExecuteJavascript("SyncProgress('" + info + "')");
        }

        /// <summary>
        /// A failed sync still queries whatever is stored locally; historyRangeSynced stays false,
        /// so the next search with the same range tries to sync again.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppGlobal_HistorySyncFail(object sender)
        {
            this.BeginSearch();
        }

        /// <summary>
        /// Marks the recorded range as synced so a repeat search with the same bounds skips the
        /// sync.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AppGlobal_HistorySyncCompleted()
        {
            this.historyRangeSynced = true;
            this.BeginSearch();
        }

        /// <summary>
        /// The sync events are unsubscribed so they no longer reach this closing form, and any
        /// download started under the tag "frmHistory" is cancelled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmQuery_FormClosing(object sender, FormClosingEventArgs e)
        {
            AppGlobal.HistorySyncCompleted -= this.AppGlobal_HistorySyncCompleted;
            AppGlobal.HistorySyncFail -= this.AppGlobal_HistorySyncFail;
            AppGlobal.HistorySyncProgress -= this.AppGlobal_HistorySyncProgress;
            SynchHistoryData.Instance.CancelDownload("frmHistory");
        }

        /// <summary>
        /// Disposes the designer components, then the base form.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the form to open maximised with a minimum size of 1024 by 800, and hooks
        /// FormClosing and Load.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            base.SuspendLayout();
            base.AutoScaleDimensions = new System.Drawing.SizeF(6f, 12f);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            base.ClientSize = new System.Drawing.Size(1008, 825);
            base.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            base.MinimumSize = new System.Drawing.Size(1024, 800);
            base.Name = "frmHistory";
            base.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmHistory";
            base.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            base.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmQuery_FormClosing);
            base.Load += new System.EventHandler(this.frmHistory_Load);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Runs on a background thread. GetHSessionList is asked for page currentPage of pageSize
        /// rows for the current range, condition and order, and fills totalRecordCount through ref.
        /// The result carries the rows (null when there are none) plus paging numbers; total and
        /// totalCount, and pageindex and currentPage, hold the same values.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void wait()
        {
            try
            {
                List<HSessionItem> list = new WCClient.Code.Data.History.HSessionData().GetHSessionList(this.currentPage, this.pageSize, ref this.totalRecordCount, this.beginTime, this.endTime, this.sql, this.order);
                JObject data = new JObject();
                data.Add("content", (list != null && list.Count != 0) ? JArray.FromObject(list) : null);
                data.Add("total", this.totalRecordCount);
                data.Add("pageindex", this.currentPage);
                data.Add("pageSize", this.pageSize);
                data.Add("currentPage", this.currentPage);
                // Example: 41 records at 20 per page gives 2.05, rounded up to 3 pages; 0 records
                // gives 0.
                data.Add("totalPage", (int)Math.Ceiling((double)this.totalRecordCount / (double)this.pageSize));
                data.Add("totalCount", this.totalRecordCount);
                // BeginInvoke needs a window handle, so results are dropped when the form is
                // disposed or has no handle; otherwise finishList runs on the UI thread.
                bool flag = this.IsDisposed || !base.IsHandleCreated;
                if (!flag)
                {
                    base.BeginInvoke(new Action(delegate
                    {
                        // Dates in the rows are written with Consts.DateTimeConverter.
                        this.Chromium.ExecuteJavascript("finishList(" + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ")");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmHistory.wait" + ex.ToString());
            }
        }

        /// <summary>
        /// Current page number, counted from 1; pageSize is fixed at 20 rows.
        /// </summary>
        private int currentPage = 1;

        private int pageSize = 20;

        /// <summary>
        /// Total matching rows reported by the last query.
        /// </summary>
        private int totalRecordCount;

        /// <summary>
        /// Time range of the current search; QuickSearch sets both bounds to DateTime.MinValue.
        /// </summary>
        internal DateTime beginTime;

        internal DateTime endTime;

        /// <summary>
        /// True only after a sync for HistoryStartTime to HistoryEndTime has completed; a search
        /// that starts a sync clears it.
        /// </summary>
        private bool historyRangeSynced;

        /// <summary>
        /// The last filter object from the page; QuickSearch sets it to null.
        /// </summary>
        private JObject queryData;

        /// <summary>
        /// Condition string built by the search methods; it starts with " AND " until the private
        /// BeginSearch strips that prefix.
        /// </summary>
        internal string sql = string.Empty;

        /// <summary>
        /// Sort order passed to the query; BeginSearch with a filter and QuickSearch both set it to
        /// session_id descending.
        /// </summary>
        internal string order = "session_id desc";
    }
}
