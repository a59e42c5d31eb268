/*
 * Drives a customer-management window whose interface is an embedded Chromium page. The page calls
 * BeginSearch, GetData and PageChange, which rebuild shared filter fields (sql, pageIndex, order,
 * tagId, addTime, searchKey, groupTag) and then start pool-thread work. That work reads the local
 * CRMData store or pulls server batches, then hands results back to the UI thread with
 * BeginInvoke, which pushes them into the page through MDK.Custom JavaScript functions.
 * BeginSearch syncs dictionary and customer data first and then refreshes both tags and list,
 * while GetData and PageChange reload only the list. The two HTTP helpers send URL-encoded JSON to
 * the server or MP host, tagged with the account id.
 */
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Resources;

namespace WCClient.Forms
{
    //客户管理
    public partial class frmCRM : Net.HtmlUI.WinFormium
    {
        private void Chromium_OnBeforePopup(object sender, Chromium.Event.CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true from the CEF popup handler cancels the popup window, so no second
                // browser is ever created inside this form.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    // Only a non-empty target URL is handed on to CheckData.OpenBrowser; empty
                    // targets are cancelled and dropped.
                    CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception ex) { LogHelper.Log("frmCRM.Chromium_OnBeforePopup:" + ex.ToString()); }
        }

        #region 加载完成切换链接
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Collects account, operator, host and permission settings into one JSON object so
                // the page can initialise itself with a single InitData call.
                JObject data = new JObject();
                data.Add("username", JToken.FromObject(AppInfo.AppTitle));
                data.Add("wxaccountid", JToken.FromObject(Config.AccountID));
                data.Add("operatorid", JToken.FromObject(Config.OperatorID));
                data.Add("operatorname", JToken.FromObject(Config.OperatorName));
                data.Add("groupid", JToken.FromObject(Config.GroupID));
                data.Add("serverurl", JToken.FromObject(Config.ServerURL));
                data.Add("UploadURL", JToken.FromObject(Config.UploadURL));
                data.Add("FaceURL", JToken.FromObject(Config.FaceURL));
                data.Add("AvatarURL", JToken.FromObject(Config.AvatarURL));
                data.Add("mphost", JToken.FromObject(Config.MPHost));
                data.Add("wxhost", JToken.FromObject(Config.WeChatHost));
                data.Add("avatar", JToken.FromObject(Config.Avatar));
                // The role is looked up by its id as a string key; when it is not cached,
                // maxpermission is sent as an empty string instead of failing.
                RoleItem roleItem = OperatorCacheManager.GetCacheModel<RoleItem>(Config.RoleID + "", "");
                data.Add("permissionname", JToken.FromObject(PermissionHelper.GetAccountPermissionString(Config.AccountPermission)));
                data.Add("maxpermission", JToken.FromObject(roleItem == null ? "" : PermissionHelper.GetOperatorPermissionString(roleItem.permission)));
                data.Add("sys_listcol", JToken.FromObject(Config.CustomerVisibleFields));
                data.Add("GroupCustomFieldsName", JToken.FromObject(Config.CustomerFieldsName));
                // The cache key is built as "tag" + 4, which gives "tag4".
                List<DictionaryItem> tagList = SettingCacheManager.GetCacheList<DictionaryItem>("tag" + 4, "");
                data.Add("taglist", JToken.FromObject(tagList));
                // The object is serialized without indentation and spliced directly into the
                // script text as a JavaScript object literal.
                ExecuteJavascript(string.Format("MDK.Custom.InitData({0})", JsonConvert.SerializeObject(data, Formatting.None)));
            }
            catch (Exception ex) { LogHelper.Log("frmCRM.LoadHandler_OnLoadEnd:" + ex.ToString()); }
        }
        #endregion

        private void frmCRM_Load(object sender, EventArgs e)
        {
            // The dev-tools entry is only added to the system menu when AppGlobal allows it;
            // WndProc reacts to that entry.
            if (AppGlobal.DevToolsEnabled())
            {
                Win32.AddDevToolsMenu(this);
            }
        }
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so normal system commands keep working, and only the
            // dev-tools command gets the extra step.
            base.WndProc(ref m);
            if (m.Msg == Win32.WM_SYSCOMMAND && (int)m.WParam == Win32.SC_DEBUGER)
            {
                ((BrowserCore)this.Chromium).ShowDevTools();
            }
        }
        #region 公共方法 获取客户列表
        ////获取客户列表
        public void BeginSearch(JObject data)
        {
            ((BrowserCore)this.Chromium).ExecuteJavascript("MDK.Custom.TopFilter(" + Lang.SyncingData() + ");");
            // searchKey is cleared on each search, so a call without isred removes any earlier
            // keyword; groupTag, by contrast, keeps its previous value unless grouptag is
            // supplied.
            searchKey = string.Empty;
            if (data != null)
            {
                if (data["isred"] != null)
                {
                    searchKey = data["isred"].ToString();
                }
                if (data["grouptag"] != null)
                {
                    groupTag = CheckData.Check_Int(data["grouptag"]);
                }
            }
            // Each new search restarts at page 1 with the default "active" order and clears the
            // tag and add-time filters that GetData may have set.
            pageIndex = 1;
            recordCount = 0;
            order = "active";
            tagId = 0L;
            addTime = 0L;
            sql = string.Empty;
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
            {
                //非管理客户权限 仅搜索自己的客户
                sql += "  operatorid=" + Config.OperatorID + " and";
            }
            //按给定条件查找
            if (!string.IsNullOrEmpty(searchKey))
            {
                // Single quotes in the key are doubled so they stay inside the quoted LIKE
                // literal.
                sql += "sql like '%" + searchKey.Replace("'", "''") + "%' and";
            }
            //按标记查找
            if (groupTag > -1)
            {
                sql += " tag=" + groupTag + " and";
            }
            // This clause is appended unconditionally, so the built filter always ends in "and".
            sql += "status!=1 and";

            if (sql.EndsWith("and"))
            {
                // Drops the final three characters, e.g. "status!=1 and" becomes "status!=1 ".
                sql = sql.Substring(0, sql.Length - 3);
            }
            // SyncData runs on a pool thread, so the UI stays responsive while server batches
            // download; the list is refreshed only after it finishes.
            new Action(SyncData).BeginInvoke(null, null);
        }
        #endregion
        #region 页面变化
        public void PageChange(int pageIndex)
        {
            // Only the page number changes; the filter and order from the last BeginSearch or
            // GetData stay in place.
            this.pageIndex = pageIndex;
            LoadCustomList();
        }
        #endregion
        #region 获取数据
        /// <summary>
        /// 获取数据
        /// </summary>
        /// <returns></returns>
        public void GetData(JObject data)
        {
            // Resets paging and order, but keeps searchKey and groupTag from the last BeginSearch,
            // so those filters carry into this query.
            pageIndex = 1;
            recordCount = 0;
            order = "active";
            sql = string.Empty;

            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
            {
                sql += "  operatorid=" + Config.OperatorID + " and";
            }
            tagId = 0L;
            addTime = 0L;
            //判断是否是客户类
            if (data != null)
            {
                // listmode decides how tagid is read: 1 means an add-time threshold, 2 means a tag
                // id, and any other mode leaves both filters at 0.
                long listMode = CheckData.Check_Int(data["listmode"]);
                long value = CheckData.Check_Int(data["tagid"]);

                // Example: listmode 2 with tagid 7 sets tagId to 7 and later adds "tag=7 and"; a
                // tagid of 0 or less is ignored in every mode.
                if (value > 0L)
                {
                    if (listMode == 1L)
                    {
                        addTime = value;
                    }
                    if (listMode == 2L)
                    {
                        tagId = value;
                    }
                }
            }
            if (!string.IsNullOrEmpty(searchKey))
            {
                sql += "sql like '%" + searchKey.Replace("'", "''") + "%' and";
            }
            if (tagId > 0L)
            {
                sql += "tag=" + tagId + " and";
            }
            if (addTime > 0L)
            {
                sql += " addtimestamp > " + addTime + " and";
            }
            if (groupTag > -1)
            {
                sql += " tag=" + groupTag + " and";
            }
            // As in BeginSearch, the filter always ends with this clause, and the trailing "and"
            // is trimmed next.
            sql += "status!=1 and";

            if (sql.EndsWith("and"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            LoadCustomList();
        }
        private void LoadCustomList()
        {
            ((BrowserCore)this.Chromium).ExecuteJavascript("MDK.Custom.TopFilter(" + Lang.LoadingData() + ");");
            // The loading notice is shown on the UI thread first, then the query runs off-thread
            // in LoadCustomListData.
            new Action(LoadCustomListData).BeginInvoke(null, null);
        }
        #endregion
        #region 刷新查询
        private void RefreshCustomList()
        {
            ((BrowserCore)this.Chromium).ExecuteJavascript("MDK.Custom.TopFilter(" + Lang.LoadingData() + ");");
            // Shows the loading notice, then reloads both the tag counts and the list page in the
            // background.
            new Action(RefreshCustomListData).BeginInvoke(null, null);
        }

        private void RefreshCustomListAfterSync()
        {
            RefreshCustomList();
        }
        #endregion
        #region 微信原生通讯接口封装
        /// <summary>
        /// 微信通信
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> pushdata = new Dictionary<string, string>();
            // A null object sends a null "data" value; otherwise the compact JSON is URL-encoded
            // before being handed to RequestCommon.
            pushdata.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            // The tick count gives every request URL a distinct v value.
            string sendUrl = Config.ServerURL + "/Interface.ashx?wxaccountid=" + Config.AccountID + "&v=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(sendUrl, act, pushdata, file);
        }
        #endregion
        #region 生成Token值通讯
        /// <summary>
        /// 生成Token值
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <param name="file"></param>
        /// <returns></returns>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // The MP access token is fetched first; without one, no request is made.
            TokenItem tokenModel = SettingCacheManager.GetMPAccessToken(true);
            Dictionary<string, string> pushdata;
            string url;
            if (tokenModel != null)
            {
                pushdata = new Dictionary<string, string>();
                pushdata.Add("data", obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
                // Targets the MP host rather than the server URL and adds the token as ajaxtoken.
                url = Config.MPHost + "/Interface_Mobile.ashx?wxaccountid=" + Config.AccountID + "&v=" + DateTime.Now.Ticks + "&ajaxtoken=" + tokenModel.token;
                return RequestCommon.HttpGetData(url, act, pushdata, file);
            }
            else
            {
                // An empty string is returned when no token is available, so callers receive the
                // same type as on a successful call.
                return "";
            }
        }
        #endregion

        protected override void Dispose(bool disposing)
        {
            // Releases the designer component container only during explicit disposal, then defers
            // to the base form.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The minimum size is larger than the initial client size, and the window opens maximized.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 753);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = "frmCRM";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmCRM";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmCRM_Load);
            this.ResumeLayout(false);
        }

        #region 数据刷新处理
        private void SyncData()
        {
            try
            {
                // Downloads dictionary entries in batches of at most 800, for at most 6 rounds; a
                // full batch of 800 means more may remain, so the loop continues, and anything
                // smaller ends it.
                int retry = 6;
                int maxCount = 800;
                bool dictionaryUpdated = false;
                while (retry > 0)
                {
                    retry--;
                    List<DictionaryItem> dictionaryItems = SynchCommonData.DownLoadDictionaryData(maxCount);
                    if (dictionaryItems != null && dictionaryItems.Count > 0)
                    {
                        dictionaryUpdated = true;
                        // Each batch is written to the local store as it arrives, so rows already
                        // saved stay saved if a later round fails.
                        new DictionaryData().UpdateLocalDictionary(dictionaryItems);
                        if (dictionaryItems.Count >= maxCount)
                        {
                            continue;
                        }
                    }
                    break;
                }
                if (dictionaryUpdated)
                {
                    // The dictionary cache is reloaded only when at least one batch arrived,
                    // avoiding a reload when nothing changed.
                    SettingCacheManager.ReloadCahce<DictionaryItem>();
                }

                // Customer records follow the same scheme with batches of 2000: a null response or
                // a short or empty list stops the loop, and after 6 full batches it also stops.
                retry = 6;
                maxCount = 2000;
                while (retry > 0)
                {
                    retry--;
                    CRMContent content = SynchCommonData.DownLoadCrmData(maxCount);
                    if (content == null)
                    {
                        break;
                    }
                    CRMData crmData = new CRMData();
                    crmData.UpdateLocalData(content.CustomList);
                    if (content.CustomList == null || content.CustomList.Count < maxCount)
                    {
                        break;
                    }
                }

                // The sync may finish after the form has closed; BeginInvoke on a disposed or
                // handle-less form would throw, so it returns quietly.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                // The refresh is posted to the UI thread because it runs browser script.
                this.BeginInvoke(new Action(RefreshCustomListAfterSync));
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmCRM.SyncData:" + ex.ToString());
            }
        }

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        private void LoadCustomListData()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                // Captures the sequence number, page and filter at the start so later changes to
                // the shared fields cannot alter this query.
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = pageIndex, total = 0;
                string filter = sql;
                List<CustomItem> customItems = crmData.GetCustomList(page, pageSize, ref total, filter, order);
                data.Add("items", (customItems != null && customItems.Count != 0) ? JToken.FromObject(customItems) : null);
                data.Add("count", JToken.FromObject(total));
                data.Add("begin", JToken.FromObject(page));
                data.Add("pagesize", JToken.FromObject(pageSize));
                data.Add("pageindex", JToken.FromObject(page));
                // Example: total 45 with pageSize 20 gives ceiling(2.25) = 3 pages; total 0 gives
                // 0 pages.
                data.Add("pagecount", JToken.FromObject((int)Math.Ceiling((double)total / (double)pageSize)));
                data.Add("total", JToken.FromObject(total));
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                this.BeginInvoke(new Action(() =>
                {
                    // Compared on the UI thread: if another list load has started since, this
                    // result is discarded.
                    if (seq == this.listLoads) ((BrowserCore)this.Chromium).ExecuteJavascript("MDK.Custom.LoadList(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmCRM.LoadCustomListData:" + ex.ToString());
            }
        }
        #endregion

        #region 页面更新 只刷新列表
        private void RefreshCustomListData()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                // Uses its own counter, so a list-only load and a tag refresh never cancel each
                // other.
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = pageIndex, total = 0;
                string filter = sql;
                List<DictionaryItem> dictionaryItems = new DictionaryData().GetGroupTagList();
                if (dictionaryItems != null && dictionaryItems.Count > 0)
                {
                    // Tag counts use the same filter as the list, so the numbers match the rows
                    // being shown.
                    dictionaryItems = crmData.GetGroupTagCount(dictionaryItems, filter);
                    // Tags are sorted by count, largest first, before being sent to the page.
                    dictionaryItems = dictionaryItems.OrderByDescending(item => item.num).ToList();
                }
                // When there are no group tags, the unchanged null or empty list is serialized as
                // is.
                data.Add("tagitems", JToken.FromObject(dictionaryItems));
                List<CustomItem> customItems = crmData.GetCustomList(page, pageSize, ref total, filter, order);
                data.Add("items", (customItems != null && customItems.Count != 0) ? JToken.FromObject(customItems) : null);
                data.Add("count", JToken.FromObject(total));
                data.Add("begin", JToken.FromObject(page));
                data.Add("pagesize", JToken.FromObject(pageSize));
                data.Add("pageindex", JToken.FromObject(page));
                data.Add("pagecount", JToken.FromObject((int)Math.Ceiling((double)total / (double)pageSize)));
                data.Add("total", JToken.FromObject(total));
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                this.BeginInvoke(new Action(() =>
                {
                    // Only the newest tag refresh calls RefreshList; stale results are dropped.
                    if (seq == this.tagLoads) ((BrowserCore)this.Chromium).ExecuteJavascript("MDK.Custom.RefreshList(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmCRM.SyncData:" + ex.ToString());
            }
        }
        #endregion
    }
}
