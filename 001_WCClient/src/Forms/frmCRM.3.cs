/*
 * Shows a customer list inside an embedded Chromium page and keeps the page in step with local and
 * server data. When a page finishes loading, it gets the session, permission and dictionary
 * settings. A search first syncs dictionary and customer data from the server, then reloads the
 * tag counts and the first page. Tag picks and page changes reuse the filter text and the page,
 * sort and group fields that the UI-thread methods set. Queries run on pool threads and post their
 * JSON back to the page on the UI thread.
 */
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Properties;

namespace WCClient.Forms
{
    public partial class frmCRM : WinFormium
    {
        /// <summary>
        /// Returning true cancels Chromium's own popup. The target URL is handed to
        /// CheckData.OpenBrowser instead, and an empty URL means the popup is just suppressed.
        /// </summary>
        private void frm_Chromium_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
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
                LogHelper.Log("frm_Chromium_OnBeforePopup:" + ex.ToString());
            }
        }

        /// <summary>
        /// Gathers config values, permission strings and a cached dictionary list into one JSON
        /// object. The object is passed to the page's setLoginData function in a single call.
        /// </summary>
        private void frm_Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                JObject data = new JObject();
                #region 页面加载数据
                data.Add("appTitle", Resources.AppTitle);
                data.Add("AccountID", Config.AccountID);
                data.Add("OperatorID", Config.OperatorID);
                data.Add("OperatorName", Config.OperatorName);
                data.Add("LoginGroupID", Config.GroupID);
                data.Add("ServerDomain", Config.ServerURL);
                data.Add("UploadDomain", Config.UploadURL);
                data.Add("FaceDomain", Config.FaceURL);
                data.Add("AvatarURL", Config.AvatarURL);
                data.Add("HttpDomain", Config.MPHost);
                data.Add("WeChatDomain", Config.WeChatHost);
                data.Add("AvatarDomain", Config.Avatar);

                // The role is looked up in the operator cache under the key role plus RoleID. If
                // it is missing, the page gets an empty role permission string.
                var role = OperatorCacheManager.GetCacheModel<RoleItem>(CacheKey.role + Config.RoleID, "");
                data.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                data.Add("role", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                data.Add("visibleFields", Config.CustomerVisibleFields);
                #endregion

                #region 登录数据
                data.Add("moduletype", Config.CustomerFieldsName);
                #endregion

                // This is the list cached under the key "dictionary_4", sent to the page as
                // groupTag.
                var dicList = SettingCacheManager.GetCacheList<DictionaryItem>("dictionary_" + 4, "");
                data.Add("groupTag", JToken.FromObject(dicList));

                this.ExecuteJavascript("setLoginData('" + JsonConvert.SerializeObject(data, Formatting.None) + "');");
            }
            catch (Exception ex)
            {
                LogHelper.Log("frm_Chromium_OnLoadEnd:" + ex.ToString());
            }
        }

        /// <summary>
        /// In the Chromium handler model, returning true from OnDragEnter cancels the drag, so
        /// items dragged onto the page are not taken by the browser.
        /// </summary>
        public frmCRM()
        {
            InitializeComponent();
            this.LoadHandler.OnLoadEnd += frm_Chromium_OnLoadEnd;
            this.Chromium.LifeSpanHandler.OnBeforePopup += frm_Chromium_OnBeforePopup;
            this.DragHandler.OnDragEnter += (sender, args) => args.SetReturnValue(true);
        }

        /// <summary>
        /// Dev tools are wired up only when AppGlobal.DevToolsEnabled allows it.
        /// </summary>
        void frmCRM_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                FrmHelper.EnableDevTools(this);
            }
        }

        /// <summary>
        /// Default processing runs first, so normal messages are untouched. Only the message that
        /// pairs DevToolsMessage with the DevToolsKey wParam opens the console.
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            base.WndProc(ref m);

            if (m.Msg == FrmHelper.DevToolsMessage && ((int)m.WParam) == FrmHelper.DevToolsKey)
            {
                //弹出控制台调试窗口
                ((BrowserCore)this.Chromium).ShowDevTools();
            }
        }

        /// <summary>
        /// Resets paging, sort and tag filters, then builds the filter as a chain of "term and "
        /// pieces closed by "1=1". The clause stays valid even with no terms. Example: without
        /// DataIgnore permission, OperatorID 7, GroupID 3 and no search text, the filter is
        /// "c.OperatorID = 7 and c.GroupID = 3 and 1=1".
        /// </summary>
        public void BeginSearch(JObject data)
        {
            this.Chromium.ExecuteJavascript("showLoading(\"" + LanguageText.Searching() + "\");");

            // Cleared before reading so a request without a search key drops the previous search.
            // GroupID, by contrast, keeps its old value when its key is absent.
            OrderWhere = string.Empty;
            if (data != null)
            {
                if (data[Consts.modulesearch] != null)
                {
                    OrderWhere = data[Consts.modulesearch].ToString();
                }
                if (data[Consts.modulegroups] != null)
                {
                    GroupID = CheckData.Check_Int(data[Consts.modulegroups]);
                }
            }

            PageIndex = 1;
            TotalRecord = 0;
            order = "modifyTime desc";
            LabelTagID = 0;
            GroupTagID = 0;

            sql = string.Empty;
            // Operators without the DataIgnore permission see only their own customers.
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.DataIgnore))//非屏蔽
            {
                sql += "c.OperatorID = " + Config.OperatorID + " and ";
            }
            if (!string.IsNullOrEmpty(OrderWhere))
            {
                sql += "(" + OrderWhere + ") and ";
            }
            // A GroupID of -1 or lower adds no group condition.
            if (GroupID > -1)
            {
                sql += "c.GroupID = " + GroupID + " and ";
            }
            sql += "1=1";

            if (sql.EndsWith("and"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // The server sync runs on a pool thread. When it finishes, SynchronizeCompleted
            // reloads the tags and the list.
            new Action(SynchronizeData).BeginInvoke(null, null);
        }

        /// <summary>
        /// Keeps the current filter and sort and only moves the page.
        /// </summary>
        public void PageChange(int pageIndex)
        {
            PageIndex = pageIndex;
            LoadList();
        }

        /// <summary>
        /// Rebuilds the filter from page 1, adding tag terms while reusing OrderWhere and GroupID
        /// from the last search. A tagtype of 1 selects a group tag and 2 a label tag; any other
        /// type, or a tagid of 0 or less, adds no tag term. Example: tagtype 2 and tagid 15 add
        /// "t.TagID = 15 and ".
        /// </summary>
        public void GetData(JObject data)
        {
            PageIndex = 1;
            TotalRecord = 0;
            order = "modifyTime desc";

            sql = string.Empty;
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.DataIgnore))
            {
                sql += "c.OperatorID = " + Config.OperatorID + " and ";
            }

            LabelTagID = 0;
            GroupTagID = 0;
            if (data != null)
            {
                long tagType = CheckData.Check_Int(data["tagtype"]);
                long tagID = CheckData.Check_Int(data["tagid"]);
                if (tagID > 0)
                {
                    if (tagType == 1)
                        GroupTagID = tagID;
                    else if (tagType == 2)
                        LabelTagID = tagID;
                }
            }

            if (!string.IsNullOrEmpty(OrderWhere))
            {
                sql += "(" + OrderWhere + ") and ";
            }
            if (LabelTagID > 0)
            {
                sql += "t.TagID = " + LabelTagID + " and ";
            }
            if (GroupTagID > 0)
            {
                sql += "c.GroupTagID = " + GroupTagID + " and ";
            }
            if (GroupID > -1)
            {
                sql += "c.GroupID = " + GroupID + " and ";
            }
            sql += "1=1";

            if (sql.EndsWith("and"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            LoadList();
        }

        /// <summary>
        /// Shows the loading overlay on the UI thread, then runs the query on a pool thread.
        /// </summary>
        private void LoadList()
        {
            this.Chromium.ExecuteJavascript("showLoading(\"" + LanguageText.Loading() + "\");");
            new Action(QueryList).BeginInvoke(null, null);
        }

        /// <summary>
        /// Same pattern as LoadList, but the query also fetches tag counts.
        /// </summary>
        private void LoadTagsAndList()
        {
            this.Chromium.ExecuteJavascript("showLoading(\"" + LanguageText.Loading() + "\");");
            new Action(QueryTagsAndList).BeginInvoke(null, null);
        }

        /// <summary>
        /// The JSON form data is URL-encoded under the Consts.formdata key, or null when obj is
        /// null. The URL ends with AccountID and the current tick count, so each request URL
        /// differs.
        /// </summary>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> head = new Dictionary<string, string>();
            head.Add(Consts.formdata, obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
            string url = Config.ServerURL + Consts.sltenpoint + Config.AccountID + "/" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(url, act, head, file);
        }
        /// <summary>
        /// Fetches the access token first. When no token comes back, no request is made and an
        /// empty string is returned.
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            string rt = "";
            TokenItem model = SettingCacheManager.GetMPAccessToken(true);
            if (model != null)
            {
                Dictionary<string, string> head = new Dictionary<string, string>();
                head.Add(Consts.formdata, obj == null ? null : HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));
                string url = "http://" + Config.MPHost + Consts.WeChatTokenRequestUrl + Config.AccountID + "/" + DateTime.Now.Ticks + "?access_token=" + model.token;
                rt = RequestCommon.HttpGetData(url, act, head, file);
            }
            return rt;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form opens maximized with a minimum size of 1024×800, and Load is hooked to
        /// frmCRM_Load.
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

        /// <summary>
        /// Pulls dictionary data in batches of 800 and customer data in batches of 2000, each for
        /// at most 6 rounds. A loop stops on an empty or short batch. Example: 1700 dictionary
        /// items come as 800, 800 and 100, and the short third batch ends the loop. The dictionary
        /// cache is reloaded only if at least one batch arrived.
        /// </summary>
        private void SynchronizeData()
        {
            try
            {
                int retry = 6;
                int maxCount = 800;
                bool changed = false;

                while (retry > 0)
                {
                    retry--;
                    List<DictionaryItem> list = SynchCommonData.DownLoadDictionaryData(maxCount);
                    if (list == null || list.Count == 0)
                        break;

                    changed = true;
                    new DictionaryData().UpdateLocalDictionary(list);
                    if (list.Count < maxCount)
                        break;
                }
                if (changed)
                {
                    SettingCacheManager.ReloadCahce<DictionaryItem>();
                }

                retry = 6;
                maxCount = 2000;
                while (retry > 0)
                {
                    retry--;
                    CRMContent content = SynchCommonData.DownLoadCrmData(maxCount);
                    if (content == null)
                        break;

                    new CRMData().UpdateLocalData(content.CustomList);
                    // A null CustomList also ends the loop, after it has been passed to
                    // UpdateLocalData.
                    if (content.CustomList == null || content.CustomList.Count < maxCount)
                        break;
                }

                // The completion is posted only while the form still has a live handle, because
                // BeginInvoke needs one.
                if (!this.IsHandleCreated || this.IsDisposed)
                    return;
                this.BeginInvoke(new Action(SynchronizeCompleted));
            }
            catch (Exception ex)
            {
                LogHelper.Log("LoadCRMData:" + ex.ToString());
                // Even after a sync error, the completion is still posted, so tags and the list
                // are reloaded from local data.
                if (this.IsHandleCreated && !this.IsDisposed)
                    this.BeginInvoke(new Action(SynchronizeCompleted));
            }
        }

        private void SynchronizeCompleted()
        {
            LoadTagsAndList();
        }

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        /// <summary>
        /// Page and filter are copied at the start, so later UI changes do not mix into this run.
        /// The result is shown only if seq still equals listLoads. Example: if load 1 finishes
        /// after load 2 has started, 1 != 2 and its result is dropped.
        /// </summary>
        private void QueryList()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = PageIndex, total = 0;
                string filter = sql;
                List<CustomItem> list = null;
                list = crmData.GetCustomList(page, PageSize, ref total, filter, order);

                AddPageData(data, list, page, total);

                if (!this.IsHandleCreated || this.IsDisposed)
                    return;
                // The JSON is JavaScript-string-encoded so it fits inside the single-quoted
                // argument to load.
                this.BeginInvoke(new Action(() => { if (seq == this.listLoads) this.Chromium.ExecuteJavascript("load('" + HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter)) + "');"); }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("QueryList:" + ex.ToString());
            }
        }

        /// <summary>
        /// Counts customers per group tag under the current filter and sorts the tags by count,
        /// highest first. A null or empty tag list is passed on unsorted. The same page of
        /// customers is then added, and the result goes to showtags under the tagLoads sequence
        /// check.
        /// </summary>
        private void QueryTagsAndList()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = PageIndex, total = 0;
                string filter = sql;
                List<DictionaryItem> tags = new DictionaryData().GetGroupTagList();
                if (tags != null && tags.Count > 0)
                {
                    tags = crmData.GetGroupTagCount(tags, filter);
                    tags = tags.OrderByDescending(item => item.num).ToList();
                }
                data.Add("tags", JToken.FromObject(tags));

                List<CustomItem> list = crmData.GetCustomList(page, PageSize, ref total, filter, order);

                AddPageData(data, list, page, total);

                if (!this.IsHandleCreated || this.IsDisposed)
                    return;
                this.BeginInvoke(new Action(() => { if (seq == this.tagLoads) this.Chromium.ExecuteJavascript("showtags('" + HttpUtility.JavaScriptStringEncode(JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter)) + "');"); }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("LoadCRMData:" + ex.ToString());
            }
        }

        /// <summary>
        /// An empty or null list is sent as null. Page and total are each written under two key
        /// names. Total pages is ceiling(total / PageSize): for example, 45 records at 20 per page
        /// give 3, and 0 records give 0.
        /// </summary>
        private void AddPageData(JObject data, List<CustomItem> list, int page, int total)
        {
            data.Add("list", list != null && list.Count != 0 ? JToken.FromObject(list) : null);
            data.Add("total", total);
            data.Add("page", page);
            data.Add(Consts.pagesize, PageSize);
            data.Add(Consts.pageindex, page);
            data.Add(Consts.totalpages, (int)Math.Ceiling((double)total / (double)PageSize));
            data.Add(Consts.totalrecord, total);
        }
    }
}
