/*
 * Hosts the customer-management page in an embedded Chromium browser and answers its requests. The
 * constructor attaches the browser handlers and exposes a script object, and when a page finishes
 * loading `Browser_LoadEnd` sends it the account configuration and permissions. `BeginSearch` and
 * `GetData` rebuild the shared `sql` condition and paging fields, and `PageChange` reuses them;
 * all three then load data on pool threads. `BeginSearch` first syncs dictionary and customer
 * records from the server in batches and then loads the page together with tag counts. Results go
 * back to the UI thread through `BeginInvoke` and reach the page as `onEventWindow` calls, and
 * sequence counters drop the results of loads that have been superseded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Chromium.Event;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Code.Common;
using WCClient.Code;

namespace WCClient.Forms
{
    /// <summary>
    /// The content is a Chromium page, not designer controls: the constructor attaches the browser
    /// handlers, while `InitializeComponent` only sets window properties.
    /// </summary>
    public class frmCRM : WinFormium //Form
    {
        private System.ComponentModel.IContainer components = null;

        protected override void WndProc(ref Message m)
        {
            // Base processing runs first. `WM_HOTKEY` with `HOTKEY_ID` only arrives if
            // `frmCRM_Load` registered the hotkey, so dev tools open only when they are enabled.
            base.WndProc(ref m);
            if (m.Msg == Win32.WM_HOTKEY
                && (int)m.WParam == Win32.HOTKEY_ID)
            {
                Chromium.ShowDevTools();
            }
        }

        private void frmCRM_Load(object sender, EventArgs e)
        {
            // This runs on `Load`, after the window handle exists, so the hotkey can be registered
            // against it.
            if (AppGlobal.DevToolsEnabled())
                Win32.RegisterHotKey(this);
        }

        private void Browser_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Every value read below is copied into one JSON object, which reaches the page in
                // a single `LoadEnd` event.
                JObject jobj = new JObject();

                jobj.Add("AppTitle", AppSettingsHost.IconProvider.AppTitle);
                jobj.Add("AccountID", Config.AccountID);
                jobj.Add("OperatorID", Config.OperatorID);
                jobj.Add("OperatorName", Config.OperatorName);
                jobj.Add("GroupID", Config.GroupID);

                jobj.Add("ServerURL", Config.ServerURL);
                jobj.Add("UploadData", Config.UploadURL);
                jobj.Add("FaceURL", Config.FaceURL);
                jobj.Add("AvatarURL", Config.AvatarURL);
                jobj.Add("MPHost", Config.MPHost);
                jobj.Add("WeChatHost", Config.WeChatHost);

                jobj.Add("OperatorImage", Config.Avatar);

                // The role is looked up in the operator cache under the key "RU" plus `RoleID`. If
                // no role is found, `OpPermission` is sent as an empty string instead of failing.
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("RU" + Config.RoleID, "");
                jobj.Add("Permission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                jobj.Add("OpPermission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));

                jobj.Add("CustomerField", Config.CustomerVisibleFields);
                jobj.Add("GroupName", Config.CustomerFieldsName);

                // The cache key here is "DC" concatenated with 4, that is "DC4". The list is
                // serialized as a JSON array for `GroupTag`.
                var list = SettingCacheManager.GetCacheList<DictionaryItem>("DC" + 4, "");
                jobj.Add("GroupTag", JToken.FromObject(list));

                // The compact JSON is inlined as a JavaScript object literal, so `onEventWindow`
                // receives an object, not a string. The third argument is an empty string.
                this.ExecuteJavascript(string.Format("onEventWindow(\"LoadEnd\",{0},\"{1}\");", jobj.ToString(Formatting.None), ""));
            }
            catch (Exception ex)
            {
                // Errors are only logged, so on failure the page never receives its `LoadEnd`
                // event.
                LogHelper.Log("CrmForm_LoadEnd>>>" + ex.ToString());
            }
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 753);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = "微聊CRM管理";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "微聊CRM管理";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmCRM_Load);
            this.ResumeLayout(false);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 初始化加载页面数据
        public frmCRM()
        {
            try
            {
                // The `Load` handler is attached inside `InitializeComponent`, so that call has to
                // come first. Any exception below is logged, and the handlers after the failing
                // line stay unattached.
                InitializeComponent();
                this.Icon = AppSettingsHost.IconProvider.GetIcon();

                this.LoadHandler.OnLoadEnd += Browser_LoadEnd;
                // Page script sees this object as `JsCrmObject`. It receives the form itself, so
                // calls from the page can reach this instance.
                this.Chromium.GlobalObject.Add("JsCrmObject", new WCClient.Code.JSObjects.JsCrmObject(this));
                Chromium.ContextMenuHandler.OnBeforeContextMenu += ContextMenuHandler_OnBeforeContextMenu;
                Chromium.LifeSpanHandler.OnBeforePopup += LifeSpanHandler_OnBeforePopup;
                this.DragHandler.OnDragEnter += DragHandler_OnDragEnter;
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmCRM>>>" + ex.ToString());
            }
        }

        private void DragHandler_OnDragEnter(object sender, CfxOnDragEnterEventArgs args)
        {
            // In CEF's drag handler, returning true cancels the drag, so content dragged onto the
            // page is refused.
            args.SetReturnValue(true);
        }

        //自定义右键菜单
        void ContextMenuHandler_OnBeforeContextMenu(object sender, CfxOnBeforeContextMenuEventArgs args)
        {
            // When dev tools are disabled, emptying the menu model means no context menu appears.
            // Otherwise the default menu stays.
            if (!AppGlobal.DevToolsEnabled())
                args.Model.Clear();
        }

        //重定向连接到默认浏览器打开
        void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true cancels creation of the popup window. This is set first, so the
                // popup stays cancelled even if `OpenBrowser` throws.
                e.SetReturnValue(true);

                var url = e.TargetUrl;
                if (!string.IsNullOrEmpty(url))
                {
                    CheckData.OpenBrowser(url);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("LifeSpanHandler_OnBeforePopup>>>" + ex.ToString());
            }
        }
        #endregion

        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dicHeader = null;
            dicHeader = new Dictionary<string, string>();
            // The payload travels as a URL-encoded compact JSON header named `DATA`. A null `obj`
            // gives a null header value.
            dicHeader.Add("DATA", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));

            // `time` carries the current tick count, so the URL differs on every call.
            string url = Config.ServerURL + "/?AccountID=" + Config.AccountID + "&time=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, dicHeader, file);
        }

        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // Without an access token no request is made, and the method returns an empty string.
            TokenItem tkItem = SettingCacheManager.GetMPAccessToken(true);

            string res = "";
            Dictionary<string, string> dicHeader = null;
            if (tkItem != null)
            {
                dicHeader = new Dictionary<string, string>();
                dicHeader.Add("DATA", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
                string url = "http://" + Config.MPHost + "/api/v3/open/Client?AccountID=" + Config.AccountID + "&time=" + DateTime.Now.Ticks + "&token=" + tkItem.token;
                res = RequestCommon.HttpGetData(url, act, dicHeader, file);
            }
            return res;
        }

        #region 加载数据
        /// <summary>
        /// Runs on a pool thread started by `BeginSearch`. It pulls dictionary and customer data
        /// from the server in batches, stores them locally, and then loads the page. Each loop
        /// makes at most 6 calls. A full batch means more rows may remain; a short, empty or null
        /// batch ends the loop. Example for dictionaries: batches of 800, 800 and 150 rows make
        /// three calls.
        /// </summary>
        private void InitData()
        {
            try
            {
                int retry = 6;
                int bathPageSize = 800;
                bool dictionaryUpdated = false;

                while (retry > 0)
                {
                    retry--;
                    List<DictionaryItem> items = SynchCommonData.DownLoadDictionaryData(bathPageSize);
                    if (items != null && items.Count > 0)
                    {
                        dictionaryUpdated = true;
                        new DictionaryData().UpdateLocalDictionary(items);
                        if (items.Count >= bathPageSize)
                            continue;
                    }
                    break;
                }
                // The dictionary cache is reloaded only when some batch returned rows, so an
                // unchanged server leaves the cache alone.
                if (dictionaryUpdated)
                    SettingCacheManager.ReloadCahce<DictionaryItem>();

                retry = 6;
                bathPageSize = 2000;
                while (retry > 0)
                {
                    retry--;
                    CRMContent content = SynchCommonData.DownLoadCrmData(bathPageSize);
                    if (content != null)
                    {
                        // `UpdateLocalData` is called whenever `content` is non-null, even if
                        // `CustomList` is null. Only a full batch of 2000 rows asks for another
                        // one.
                        new CRMData().UpdateLocalData(content.CustomList);
                        if (content.CustomList != null && content.CustomList.Count >= bathPageSize)
                            continue;
                    }
                    break;
                }

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    // `LoadPageWithTags` calls into Chromium, so it is posted to the UI thread.
                    // The handle check avoids posting to a form that is closed or not yet shown.
                    this.BeginInvoke(new Action(() =>
                    {
                        LoadPageWithTags();
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("LoadDataInit>>>" + ex.ToString());
                // Even when syncing fails, the page is still loaded from whatever local data
                // exists.
                if (this.IsHandleCreated && !this.IsDisposed)
                    this.BeginInvoke(new Action(LoadPageWithTags));
            }
        }

        //根据条件查询数据并初始化表格
        public void BeginSearch(JObject data)
        {
            Chromium.ExecuteJavascript("showLoading('" + LoadingHtml.Search() + "');");

            // `TxtName` is cleared on every search. `CustomType`, however, keeps its previous
            // value when the request has no `customType`.
            this.TxtName = string.Empty;
            if (data != null)
            {
                if (data["txtName"] != null)
                {
                    this.TxtName = data["txtName"].ToString();
                }
                if (data["customType"] != null)
                {
                    this.CustomType = CheckData.Check_Int(data["customType"]);
                }
            }
            this.PageIndex = 1;
            this.TotalSize = 0;
            this.order = "t1.createTime desc";
            this.GroupId = 0;
            this.TagId = 0;

            sql = string.Empty;
            // Without the k8 permission, results are restricted to the current operator's
            // customers.
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
            {
                sql += " t1.operatorID=" + Config.OperatorID + " and";
            }
            if (!string.IsNullOrEmpty(this.TxtName))
            {
                // Single quotes in the name are doubled inside the string literal. For example,
                // O'Neil becomes `like '%O''Neil%'`.
                sql += " t1.nickName like '%" + this.TxtName.Replace("'", "''") + "%' and";
            }
            if (this.CustomType > -1)
            {
                sql += " t1.customType=" + this.CustomType + " and";
            }
            // Each clause ends in " and". Appending " 1=1 and" and then cutting the final three
            // characters always leaves a valid condition. With no other filters, `sql` becomes "
            // 1=1 ".
            sql += " 1=1 and";
            if (sql.EndsWith("and"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // Delegate `BeginInvoke` runs `InitData` on a pool thread, so the UI thread is not
            // blocked by the server sync.
            new Action(InitData).BeginInvoke(null, null);
        }

        public void PageChange(int pageIndex)
        {
            // Only the page number changes. `sql` and `order` from the last search or filter stay
            // as they were.
            this.PageIndex = pageIndex;
            this.LoadPage();
        }

        /// <summary>
        /// Rebuilds `sql` from the `TxtName` and `CustomType` of the last `BeginSearch`, plus one
        /// tag or group filter. Type 1 selects a tag and type 2 a group. An id of 0 or less, or any
        /// other type, adds neither.
        /// </summary>
        public void GetData(JObject data)
        {
            this.PageIndex = 1;
            this.TotalSize = 0;
            this.order = "t1.createTime desc";

            sql = string.Empty;
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
            {
                sql += " t1.operatorID=" + Config.OperatorID + " and";
            }
            this.GroupId = 0;
            this.TagId = 0;
            if (data != null)
            {
                long filterType = CheckData.Check_Int(data["type"]);
                long filterId = CheckData.Check_Int(data["id"]);
                if (filterId > 0)
                {
                    if (filterType == 1)
                    {
                        this.TagId = filterId;
                    }
                    if (filterType == 2)
                    {
                        this.GroupId = filterId;
                    }
                }
            }
            if (!string.IsNullOrEmpty(this.TxtName))
            {
                sql += " t1.nickName like '%" + this.TxtName.Replace("'", "''") + "%' and";
            }
            if (this.GroupId > 0)
            {
                sql += " t1.groupID=" + this.GroupId + " and";
            }
            if (this.TagId > 0)
            {
                // A tag filter matches customers whose id appears in `t_wx_customtag` for that
                // tag.
                sql += " t1.id in (select customID from t_wx_customtag where tagID=" + this.TagId + ") and";
            }
            if (this.CustomType > -1)
            {
                sql += " t1.customType=" + this.CustomType + " and";
            }
            sql += " 1=1 and";
            if (sql.EndsWith("and"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            this.LoadPage();
        }

        private void LoadPage()
        {
            // The loading indicator is shown on the UI thread before the query starts on a pool
            // thread. It stays up until the page receives `OnBeforeNavigation`.
            Chromium.ExecuteJavascript("showLoading('" + LoadingHtml.Loading() + "');");
            new Action(GetPageData).BeginInvoke(null, null);
        }

        private void LoadPageWithTags()
        {
            // As with `LoadPage`, but the result is reported as `OnLoadTagData` and includes tag
            // counts.
            Chromium.ExecuteJavascript("showLoading('" + LoadingHtml.Loading() + "');");
            new Action(GetPageDataWithTags).BeginInvoke(null, null);
        }

        #region 加载列表项数据
        /// <summary>
        /// These fields are written on the UI thread and read by pool-thread loads. A `CustomType`
        /// of -1 means no type filter, and 0 for `GroupId` or `TagId` means no group or tag filter.
        /// </summary>
        int TotalSize = 0;
        string TxtName = string.Empty;
        int PageIndex = 1;
        int CustomType = -1;
        long GroupId = 0;
        long TagId = 0;

        internal string order = "t1.createTime desc";
        //客户查询每页记录数
        int PageCount = 300;

        /// <summary>
        /// The condition text that `CRMData` receives as its filter, for both the customer list and
        /// the tag counts.
        /// </summary>
        internal string sql = string.Empty;
        /// <summary>
        /// Separate counters mean a page load and a tag load never cancel each other; only loads of
        /// the same kind do.
        /// </summary>
        int pageSeq = 0, tagSeq = 0;

        private void GetPageData()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                List<CustomItem> items = null;
                // Loads run on pool threads and may overlap: each keeps its own page, filter and
                // total, and only the latest load of this kind is shown.
                int seq = System.Threading.Interlocked.Increment(ref this.pageSeq), pageIndex = this.PageIndex, totalSize = 0;
                string filter = sql;

                // totalSize is passed by ref and receives the total row count for this filter.
                items = crmData.GetCustomList(pageIndex, PageCount, ref totalSize, filter, order);
                // An empty result is sent as null rather than as an empty array.
                data.Add("CustomList", items == null || items.Count == 0 ? null : JToken.FromObject(items));
                data.Add("TotalSize", JToken.FromObject(totalSize));
                data.Add("PageIndex", JToken.FromObject(pageIndex));
                data.Add("CustomCount", JToken.FromObject(PageCount));
                data.Add("CurrentPage", JToken.FromObject(pageIndex));
                // Example: 301 rows at 300 per page gives Ceiling(1.003) = 2 pages. 0 rows gives 0
                // pages.
                data.Add("PageCount", JToken.FromObject((int)Math.Ceiling((double)totalSize / PageCount)));
                data.Add("RecordCount", JToken.FromObject(totalSize));

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // The comparison runs on the UI thread after the query. If a newer page
                        // load has started since, this result is dropped.
                        if (seq == this.pageSeq) Chromium.ExecuteJavascript("onEventWindow('OnBeforeNavigation'," + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ",'');");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetData>>>" + ex.ToString());
            }
        }

        private void GetPageDataWithTags()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                int seq = System.Threading.Interlocked.Increment(ref this.tagSeq), pageIndex = this.PageIndex, totalSize = 0;
                string filter = sql;

                // Tag counts are computed for the same filter as the customer list, then sorted
                // with the highest `num` first. An empty tag list is sent unchanged as an empty
                // array, and a null list as null.
                List<DictionaryItem> tagsList = new DictionaryData().GetGroupTagList();
                if (tagsList != null && tagsList.Count > 0)
                {
                    tagsList = crmData.GetGroupTagCount(tagsList, filter);
                    tagsList = tagsList.OrderByDescending(e => e.num).ToList();
                }
                data.Add("GroupTag", tagsList == null ? null : JToken.FromObject(tagsList));

                List<CustomItem> items = crmData.GetCustomList(pageIndex, PageCount, ref totalSize, filter, order);
                data.Add("CustomList", items == null || items.Count == 0 ? null : JToken.FromObject(items));
                data.Add("TotalSize", JToken.FromObject(totalSize));
                data.Add("PageIndex", JToken.FromObject(pageIndex));
                data.Add("CustomCount", JToken.FromObject(PageCount));
                data.Add("CurrentPage", JToken.FromObject(pageIndex));
                data.Add("PageCount", JToken.FromObject((int)Math.Ceiling((double)totalSize / PageCount)));
                data.Add("RecordCount", JToken.FromObject(totalSize));

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // This is dropped if a later `GetPageDataWithTags` call has incremented
                        // `tagSeq` in the meantime.
                        if (seq == this.tagSeq) Chromium.ExecuteJavascript("onEventWindow('OnLoadTagData'," + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ",'');");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("LoadDataInit>>>" + ex.ToString());
            }
        }
        #endregion

        #endregion
    }
}
