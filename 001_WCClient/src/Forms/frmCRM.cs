/*
 * Hosts a Chromium page as a CRM window and feeds it local customer data as JSON through
 * JavaScript calls. When the page finishes loading, operator settings are pushed in with
 * setConfig. BeginSearch and GetData rebuild the shared filter state (keyword, sql, order,
 * currentPage, groupId, tagId), and PageChange reuses it. Loading runs on pool threads: SyncData
 * downloads dictionary and CRM batches and then shows the group view, while LoadCustomList and
 * LoadGroupList query with a snapshot of that state and hand results back to the UI thread through
 * BeginInvoke. Popup windows are blocked and their URLs opened outside the form.
 */
using Chromium;
using Chromium.Remote;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Chromium.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using WCClient.Code;
using WCClient.Code.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using App.SystemMenu;
using AppSettingsHost;
using SessionServices;
using StringTable;

namespace WCClient.Forms
{
    public partial class frmCRM : Net.HtmlUI.WinFormium
    {
        private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true from OnBeforePopup cancels the popup in CEF, so the page never
                // gets a child window; a non-empty target URL is passed to CheckData.OpenBrowser
                // instead, and an empty one is dropped.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl)) CheckData.OpenBrowser(e.TargetUrl);
            }
            catch (Exception ex) { LogHelper.Log("frmCRM OnBeforePopup:" + ex.ToString()); }
        }
        private void BasicUserPage_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Collects operator settings into one JSON object so the page gets them in a
                // single setConfig call; if any step throws, the exception is logged and the page
                // receives nothing.
                JObject j = new JObject();

                j.Add("AppTitle", IconProvider.AppTitle);
                j.Add("AccountID", Config.AccountID);
                j.Add("OperatorID", Config.OperatorID);
                j.Add("OperatorName", Config.OperatorName);
                j.Add("GroupID", Config.GroupID);
                j.Add("ServerURL", Config.ServerURL);
                j.Add("UploadURL", Config.UploadURL);
                j.Add("FaceURL", Config.FaceURL);
                j.Add("AvatarURL", Config.AvatarURL);
                j.Add("MPHost", Config.MPHost);
                j.Add("WeChatHost", Config.WeChatHost);
                j.Add("Avatar", Config.Avatar);
                // The role is looked up in the operator cache by its "roleID=" key; a cache miss
                // sends an empty Role string rather than failing.
                var myRole = OperatorCacheManager.GetCacheModel<RoleItem>("roleID=" + Config.RoleID, "");
                j.Add("Role", myRole == null ? "" : PermissionHelper.GetOperatorPermissionString(myRole.permission));
                j.Add("CustomerVisibleFields", Config.CustomerVisibleFields);
                j.Add("CustomerFields", Config.CustomerFieldsName);

                // Dictionary items whose groupid is 4 are sent to the page as CustomTags.
                var customTags = SettingCacheManager.GetCacheList<DictionaryItem>("groupid=" + 4, "");
                j.Add("CustomTags", JToken.FromObject(customTags));

                this.ExecuteJavascript("setConfig(" + JsonConvert.SerializeObject(j, Formatting.None) + ")");
            }
            catch (Exception ex) { LogHelper.Log("frmCRM BasicUserPage_OnLoadEnd:" + ex.ToString()); }
        }

        private void frmCRM_Load(object sender, EventArgs e)
        {
            // The developer-tools system menu entry is added only for these three account IDs.
            if (Config.AccountID == 100005 || Config.AccountID == 100000 || Config.AccountID == 100162)
                SystemMenuHelper.AddMenuItems(this);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base handler runs first. Only the custom system-menu item opens DevTools, so
            // every other system command behaves as usual.
            if (m.Msg == SystemMenuHelper.WmSysCommand && (int)m.WParam == SystemMenuHelper.CustomItemId)
            {
                Chromium.ShowDevTools(null);
            }
        }

        public void BeginSearch(JObject data)
        {
            // Runs a page script built from resource text and a session value before the filter
            // state is reset.
            Chromium.ExecuteJavascript(GetResourceString(12518) + SessionProvider.sELidNPmOJ() + GetResourceString(7358));
            keyword = string.Empty;
            if (data != null)
            {
                // Only the "years" field is read. Null data or a missing field leaves keyword
                // empty, which clears any earlier year filter.
                if (data["years"] != null)
                {
                    keyword = data["years"].ToString();
                }
            }
            currentPage = 1;
            recordCount = 0;
            order = GetResourceString(12560);
            groupId = 0;
            tagId = 0;
            sql = string.Empty;
            // Without the Bit8 permission, the list is limited to customers in the current
            // operator's groups.
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit8)) sql += " and a.WebChatCustomerID in (select WebChatCustomerID from WXCustomerGroup where OperatorID=" + Config.OperatorID + ")";
            // Single quotes in the keyword are doubled before it goes inside the quoted literal,
            // so o'x becomes 'o''x'.
            if (!string.IsNullOrEmpty(keyword)) sql += " and year(mi.CreateTime)='" + keyword.Replace("'", "''") + "'";
            sql += GetResourceString(12702);
            // A trailing " and" is trimmed by three characters, which removes "and" but keeps the
            // space before it, so "x and" becomes "x ".
            if (!string.IsNullOrEmpty(sql) && sql.EndsWith(" and")) sql = sql.Substring(0, sql.Length - 3);
            // Delegate BeginInvoke runs SyncData on a thread-pool thread, so the download does not
            // block the UI.
            new Action(SyncData).BeginInvoke(null, null);
        }
        /// <summary>
        /// Only the page number changes; filter and order stay as the last BeginSearch or GetData
        /// left them.
        /// </summary>
        public void PageChange(int pageIndex) { currentPage = pageIndex; ShowData(); }
        public void GetData(JObject data)
        {
            currentPage = 1;
            recordCount = 0;
            order = GetResourceString(12560);
            sql = string.Empty;
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit8)) sql += " and a.WebChatCustomerID in (select WebChatCustomerID from WXCustomerGroup where OperatorID=" + Config.OperatorID + ")";
            groupId = 0;
            tagId = 0;
            if (data != null)
            {
                // Type 1 selects a tag and type 2 selects a group. The id must be positive, so at
                // most one of tagId and groupId is set and any other type is ignored.
                long type = CheckData.Check_Int(data[GetResourceString(12740)]);
                long id = CheckData.Check_Int(data[GetResourceString(12752)]);
                if (id > 0)
                {
                    if (type == 1) tagId = id;
                    else if (type == 2) groupId = id;
                }
            }
            // Unlike BeginSearch, GetData does not reset keyword, so a year chosen earlier still
            // applies here.
            if (!string.IsNullOrEmpty(keyword)) sql += " and year(mi.CreateTime)='" + keyword.Replace("'", "''") + "'";
            if (groupId > 0) sql += GetResourceString(12768) + groupId + ")";
            if (tagId > 0) sql += GetResourceString(12794) + tagId + GetResourceString(12846);
            sql += GetResourceString(12702);
            if (!string.IsNullOrEmpty(sql) && sql.EndsWith(" and")) sql = sql.Substring(0, sql.Length - 3);
            ShowData();
        }

        /// <summary>
        /// Runs a page script, then loads the customer list in the background.
        /// </summary>
        private void ShowData()
        {
            Chromium.ExecuteJavascript(GetResourceString(12518) + SessionProvider.lUIiVK9JtJ() + GetResourceString(7358));
            new Action(LoadCustomList).BeginInvoke(null, null);
        }

        /// <summary>
        /// Same as ShowData, but the background load also rebuilds the group and tag counts.
        /// </summary>
        private void ShowGroupData()
        {
            Chromium.ExecuteJavascript(GetResourceString(12518) + SessionProvider.lUIiVK9JtJ() + GetResourceString(7358));
            new Action(LoadGroupList).BeginInvoke(null, null);
        }

        protected override void Dispose(bool disposing)
        {
            // The designer container is released only on an explicit dispose, never from the
            // finalizer path.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form name and window title come from the same resource string, and the Load handler
        /// is attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(8f, 15f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1006, 753);
            this.Margin = new Padding(3, 2, 3, 2);
            this.MinimumSize = new Size(1024, 800);
            this.Name = GetResourceString(12866);
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = GetResourceString(12866);
            this.WindowState = FormWindowState.Maximized;
            this.Load += new EventHandler(this.frmCRM_Load);
            this.ResumeLayout(false);
        }

        private void SyncData()
        {
            try
            {
                // Dictionary rows arrive in batches of up to 800, for at most 6 rounds. A short or
                // empty batch ends the loop, so 800, 800, 150 takes three rounds. The cache is
                // reloaded only if at least one batch arrived.
                int retry = 6;
                int maxCount = 800;
                bool changed = false;
                while (retry > 0)
                {
                    retry--;
                    List<DictionaryItem> dictionary = SynchCommonData.DownLoadDictionaryData(maxCount);
                    if (dictionary == null || dictionary.Count <= 0) break;
                    changed = true;
                    new DictionaryData().UpdateLocalDictionary(dictionary);
                    if (dictionary.Count < maxCount) break;
                }
                if (changed) SettingCacheManager.ReloadCahce<DictionaryItem>();

                retry = 6;
                maxCount = 2000;
                while (retry > 0)
                {
                    retry--;
                    CRMContent content = SynchCommonData.DownLoadCrmData(maxCount);
                    if (content == null) break;
                    new CRMData().UpdateLocalData(content.CustomTagList, content.CustomList);
                    // Another round is fetched while either the tag list or the customer list
                    // filled a whole batch of 2000.
                    bool hasMore = (content.CustomTagList != null && content.CustomTagList.Count >= maxCount)
                        || (content.CustomList != null && content.CustomList.Count >= maxCount);
                    if (!hasMore) break;
                }

                // Without a window handle, or once the form is disposed, BeginInvoke cannot be
                // used, so the refresh is skipped.
                if (!this.IsHandleCreated || this.IsDisposed) return;
                this.BeginInvoke(new Action(ShowGroupData));
            }
            catch (Exception ex) { LogHelper.Log(GetResourceString(12882) + ex.ToString()); }
        }

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        private void LoadCustomList()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                // The page number and filter are copied at the start, so a later GetData or
                // PageChange on the UI thread cannot change this query halfway through.
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = currentPage, total = 0;
                string filter = sql;
                List<CustomItem> customList = null;
                customList = crmData.GetCustomList(page, pageSize, ref total, filter, order);
                data.Add(GetResourceString(12926), customList != null && customList.Count != 0 ? JToken.FromObject(customList) : null);
                data.Add(GetResourceString(12944), total);
                data.Add(GetResourceString(12970), page);
                data.Add(GetResourceString(12990), pageSize);
                data.Add(GetResourceString(13010), page);
                // The page count rounds up: 45 rows at 20 per page give 3, and 0 rows give 0.
                data.Add(GetResourceString(13026), (int)Math.Ceiling((double)total / (double)pageSize));
                data.Add(GetResourceString(13048), total);

                if (!this.IsHandleCreated || this.IsDisposed) return;
                this.BeginInvoke(new Action(delegate()
                {
                    // This check runs on the UI thread. If another list load has started since,
                    // listLoads has moved past seq and this result is dropped.
                    if (seq == this.listLoads) Chromium.ExecuteJavascript(GetResourceString(406764) + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ")");
                }));
            }
            catch (Exception ex) { LogHelper.Log(GetResourceString(13070) + ex.ToString()); }
        }

        private void LoadGroupList()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = currentPage, total = 0;
                string filter = sql;
                List<DictionaryItem> groupTags = new DictionaryData().GetGroupTagList();
                // Counts are computed under the same filter as the list, then sorted by num in
                // descending order. An empty or null tag list skips both steps.
                if (groupTags != null && groupTags.Count > 0)
                {
                    groupTags = crmData.GetGroupTagCount(groupTags, filter);
                    groupTags = groupTags.OrderByDescending(item => item.num).ToList();
                }
                data.Add(GetResourceString(13112), JToken.FromObject(groupTags));

                List<CustomItem> customList = crmData.GetCustomList(page, pageSize, ref total, filter, order);
                data.Add(GetResourceString(12926), customList != null && customList.Count != 0 ? JToken.FromObject(customList) : null);
                data.Add(GetResourceString(12944), total);
                data.Add(GetResourceString(12970), page);
                data.Add(GetResourceString(12990), pageSize);
                data.Add(GetResourceString(13010), page);
                data.Add(GetResourceString(13026), (int)Math.Ceiling((double)total / (double)pageSize));
                data.Add(GetResourceString(13048), total);

                if (!this.IsHandleCreated || this.IsDisposed) return;
                this.BeginInvoke(new Action(delegate()
                {
                    // The result reaches the page only if no newer group load has incremented
                    // tagLoads.
                    if (seq == this.tagLoads) Chromium.ExecuteJavascript(GetResourceString(406808) + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ")");
                }));
            }
            catch (Exception ex) { LogHelper.Log(GetResourceString(12882) + ex.ToString()); }
        }

        /// <summary>
        /// Resource text is fetched by numeric id and cast to string; every script fragment and
        /// JSON key in the form comes through here.
        /// </summary>
        private static string GetResourceString(int id)
        {
            return (string)ResourceLookup.GDW0hjWIw4Y(id);
        }
    }
}
