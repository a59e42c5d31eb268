/*
 * Shows a CRM customer list inside an embedded Chromium page and feeds it data from a local store.
 * When the page finishes loading, it receives the operator's settings and permissions. BeginSearch
 * then builds a SQL filter and downloads dictionary and customer data on a pool thread, and
 * refreshes the tag counts once that sync ends. GetData and PageChange reuse or rebuild the same
 * shared filter, order and page fields and reload the list off the UI thread. Results come back
 * through BeginInvoke to page JavaScript. Two helpers send JSON requests to the configured server
 * and MP host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using Chromium.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Net.HtmlUI;
using WCClient.Resources;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Data;
namespace WCClient.Forms
{
    public partial class frmCRM : WinFormium
    {
        /// <summary>
        /// Setting the return value to true cancels every Chromium popup, and a non-empty target
        /// URL is handed to CheckData.OpenBrowser instead; any exception is only logged.
        /// </summary>
        private void frmCRM_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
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
                LogHelper.Log(Resources.SettingUI.CRMUIError + ex.ToString());
            }
        }

        /// <summary>
        /// base.WndProc runs first so normal message handling is kept; only a system-menu command
        /// whose id equals the DevTools item then opens developer tools for the browser core.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WindowMessage.SystemMenu.MenuCommand)
            {
                if (m.WParam.ToInt32() == WindowMessage.SystemMenu.DevToolsCommandId)
                {
                    (Chromium as BrowserCore).ShowDevTools();
                }
            }
        }

        /// <summary>
        /// The window starts centred and maximized, with a 1006x753 client area and a 1024x800
        /// minimum size; the Load hook adds the DevTools menu item once the form has a handle.
        /// </summary>
        private void InitializeFormIUI()
        {
            SuspendLayout();
            AutoScaleDimensions = new SizeF(8f, 15f);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1006, 753);
            Margin = new Padding(3, 2, 3, 2);
            MinimumSize = new Size(1024, 800);
            Name = "frmCRM";
            StartPosition = FormStartPosition.CenterScreen;            
            Text = "frmCRM";           
            WindowState = FormWindowState.Maximized;
            Load += this.frmWinformium_Load;
            ResumeLayout(false);
        }

        /// <summary>
        /// The item is added only when AppGlobal.DevToolsEnabled is true, so without it WndProc
        /// never sees the DevTools command id.
        /// </summary>
        private void frmWinformium_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                WindowMessage.SystemMenu.AddDevToolsMenuItem(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Resets paging, sort order and the tag and level filters, rebuilds sql from permission,
        /// key and group, then starts SyncData; the counts refresh only after the sync ends. When
        /// data is null or has no "key", key becomes empty, and a later GetData reuses whatever key
        /// this call left. groupValueId keeps its previous value unless "groupvalueid" is present.
        /// </summary>
        public void BeginSearch(JObject data)
        {
            // Points the page at the current session id before any new data is pushed to it.
            this.Chromium.ExecuteJavascript("RouteTo('" + SessionHelper.Session.GetSessionId() + "');");

            key = string.Empty;
            if (data != null)
            {
                if (data["key"] != null)
                {
                    key = data["key"].ToString();
                }

                if (data["groupvalueid"] != null)
                {
                    groupValueId = CheckData.Check_Int(data["groupvalueid"]);
                }
            }

            pageIndex = 1;
            totalCount = 0;
            // Sort puts new customers first, then higher unread and office unread counts, then the
            // most recent talk time.
            order = " order by isnew desc,unreadcount desc,officeunreadcount desc,lasttalktime desc";
            tagId = 0;
            levelId = 0;

            sql = string.Empty;
            // Operators without the customer-view permission are limited to chat groups linked to
            // their operator id with valid=1.
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.客户查看))
            {
                sql += " and chatgroupid in(select chatgroupid from operator_chatgroup where valid=1 and operatorid=" + Config.OperatorID + ")";
            }

            bool others = !string.IsNullOrEmpty(key);
            if (others)
            {
                // Single quotes are doubled so the key stays inside the SQL string literal: O'Neil
                // becomes O''Neil.
                sql += " and (customname like '%" + key.Replace("'", "''") + "%')";
            }

            // A groupValueId of -1 or lower leaves out the group condition.
            if (groupValueId > -1)
            {          
                sql += " and chatgroupid in(select chatgroupid from tag_dictionary where tagtype=1 and dictionaryid=" + groupValueId + ")";
            }

            // Each clause starts with " and ", so any mix of conditions joins into one chain that
            // always ends with groupid=0.
            sql += " and groupid=0 ";

            if (sql.EndsWith(" and "))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // The sync runs on a pool thread with no callback; SyncData catches and logs its own
            // exceptions.
            new Action(SyncData).BeginInvoke(null, null);
        }

        /// <summary>
        /// Keeps the current sql and order and reloads only the requested page; the number is not
        /// checked against the page count.
        /// </summary>
        public void PageChange(int pageIndex)
        {
            this.pageIndex = pageIndex;
            UpdateList();
        }

        /// <summary>
        /// type 1 with a positive id filters by level, and type 2 filters by tag; any other type,
        /// an id of 0 or less, or null data clears both. For {"type":2,"id":7} this adds the
        /// tag_dictionary condition with tagtype=2 and dictionaryid=7. key and groupValueId are
        /// carried over from the last BeginSearch.
        /// </summary>
        public void GetData(JObject data)
        {
            pageIndex = 1;
            totalCount = 0;
            order = " order by isnew desc,unreadcount desc,officeunreadcount desc,lasttalktime desc";
            sql = string.Empty;
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.客户查看))
            {
                sql += " and chatgroupid in(select chatgroupid from operator_chatgroup where valid=1 and operatorid=" + Config.OperatorID + ")";
            }
            tagId = 0;
            levelId = 0;

            if (data != null)
            {
                long type = CheckData.Check_Int(data["type"]);
                long id = CheckData.Check_Int(data["id"]);
                if (id > 0)
                {
                    if (type == 1)
                    {
                        levelId = id;
                    }
                    else if (type == 2)
                    {
                        tagId = id;
                    }
                }
            }

            bool others = !string.IsNullOrEmpty(key);
            if (others)
            {
                sql += " and (customname like '%" + key.Replace("'", "''") + "%')";
            }

            if (tagId > 0)
            {
                sql += " and chatgroupid in(select chatgroupid from tag_dictionary where tagtype=2 and dictionaryid=" + tagId + ")";
            }

            if (levelId > 0)
            {
                sql += " and level=" + levelId + " ";
            }

            if (groupValueId > -1)
            {
                sql += " and chatgroupid in(select chatgroupid from tag_dictionary where tagtype=1 and dictionaryid=" + groupValueId + ")";
            }

            sql += " and groupid=0 ";

            if (sql.EndsWith(" and "))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            UpdateList();
        }

        /// <summary>
        /// The counting load also fetches the current list page, so one call refreshes both the tag
        /// counts and the list.
        /// </summary>
        private void UpdateCounting()
        {
            this.Chromium.ExecuteJavascript("RouteTo('" + SessionHelper.Session.GetSessionId() + "');");
            new Action(LoadCountingData).BeginInvoke(null, null);
        }

        private void UpdateList()
        {
            this.Chromium.ExecuteJavascript("RouteTo('" + SessionHelper.Session.GetSessionId() + "');");
            new Action(LoadListData).BeginInvoke(null, null);
        }

        /// <summary>
        /// Sends account, operator, URL, permission and visible-field settings plus the dictionary
        /// list cached under key 4 to the page's OnLoad. If the role is not cached, "level" is an
        /// empty string.
        /// </summary>
        private void Page_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {

            try
            {
                JObject json = new JObject();
                json.Add("appname", AppInfo.Product.AppTitle);
                json.Add("accountid", Config.AccountID);
                json.Add("operatorid", Config.OperatorID);
                json.Add("operatorname", Config.OperatorName);
                json.Add("groupid", Config.GroupID);
                json.Add("serverurl", Config.ServerURL);
                json.Add("uploadurl", Config.UploadURL);
                json.Add("faceurl", Config.FaceURL);
                json.Add("avatarurl", Config.AvatarURL);
                json.Add("mphost", Config.MPHost);
                json.Add("wechathost", Config.WeChatHost);
                json.Add("avatar", Config.Avatar);
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>(nameof(RoleItem) + Config.RoleID, "");
                json.Add("permission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                json.Add("level", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                json.Add("customer_visiblefields", Config.CustomerVisibleFields);
                json.Add("customfieldsname", Config.CustomerFieldsName);
                List<DictionaryItem> dictionaryItemList = SettingCacheManager.GetCacheList<DictionaryItem>(nameof(DictionaryItem) + 4, "");
                json.Add("dictionary", JToken.FromObject(dictionaryItemList));
                this.ExecuteJavascript("OnLoad(" + JsonConvert.SerializeObject(json, Formatting.None) + ")");
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.SettingUI.CRMUIError + ex.ToString());
            }
        }

        /// <summary>
        /// Dictionary items download in batches of up to 800, for at most 6 rounds. A batch of 800
        /// or more suggests more remain, so the loop continues: 800, 800, 120 gives three rounds.
        /// The cache reloads only if some batch had items. Customer data then downloads in batches
        /// of 2000, and null content ends that loop.
        /// </summary>
        private void SyncData()
        {
            try
            {
                int retries = 6;
                int maxcount = 800;
                bool isc = false;

                while (retries > 0)
                {
                    retries--;
                    List<DictionaryItem> list = SynchCommonData.DownLoadDictionaryData(maxcount);
                    if (list != null && list.Count > 0)
                    {
                        isc = true;
                        new DictionaryData().UpdateLocalDictionary(list);
                        if (list.Count >= maxcount)
                        {
                            continue;
                        }
                    }
                    break;
                }

                if (isc)
                {
                    SettingCacheManager.ReloadCahce<DictionaryItem>();
                }

                retries = 6;
                maxcount = 2000;
                while (retries > 0)
                {
                    retries--;
                    CRMContent content = (CRMContent)SynchCommonData.DownLoadCrmData(maxcount);
                    if (content == null)
                    {
                        break;
                    }

                    // Each batch is stored before its size is checked, so a short last batch is
                    // still saved.
                    new CRMData().UpdateLocalData(content.CustomList);
                    if (content.CustomList == null || content.CustomList.Count < maxcount)
                    {
                        break;
                    }
                }

                // The form may have closed during the sync, and BeginInvoke needs a live handle;
                // the same check in the catch block lets the counts refresh even after a failed
                // sync.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    BeginInvoke(new Action(OnSyncCompleted));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.SettingUI.CRMUIError + ex.ToString());
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    BeginInvoke(new Action(OnSyncCompleted));
                }
            }
        }

        private void OnSyncCompleted()
        {
            UpdateCounting();
        }

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        /// <summary>
        /// This runs on a thread-pool thread. It reads pageIndex and sql once, as the UI thread
        /// last set them, and keeps them for its reply.
        /// </summary>
        private void LoadListData()
        {
            try
            {
                var data = new JObject();
                CRMData crmdata = new CRMData();
                // Example: if loads 3 and 4 overlap and 3 finishes last, its callback sees
                // listLoads == 4 and drops the stale reply.
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = pageIndex, total = 0;
                string filter = sql;
                List<CustomItem> list = crmdata.GetCustomList(page, pageSize, ref total, filter, order);

                // An empty or null list is sent as a null result rather than an empty array.
                data.Add("result", !(list != null && list.Count != 0) ? null : JToken.FromObject(list));
                data.Add("totalcount", total);
                data.Add("pageindex", page);
                data.Add("perpage", pageSize);
                data.Add("currentpage", page);
                // For total 45 and pageSize 20, pages is ceil(2.25) = 3; the "page" key carries
                // the total as well.
                data.Add("pages", (int)Math.Ceiling((double)total / (double)pageSize));
                data.Add("page", total);

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    BeginInvoke(new Action(delegate
                    {
                        // The typeof guard skips the call while the page has not defined
                        // CRMCallBack.
                        if (seq == this.listLoads) this.Chromium.ExecuteJavascript("if (typeof CRMCallBack != 'undefined'){ CRMCallBack(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ");}");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.SettingUI.CRMUIError + ex.ToString());
            }
        }

        /// <summary>
        /// Works like LoadListData but also counts each group tag under the current filter, sorted
        /// by num descending. tagLoads is its own counter, so a counting load never makes a list
        /// reply stale.
        /// </summary>
        private void LoadCountingData()
        {
            try
            {
                var data = new JObject();
                CRMData crmdata = new CRMData();
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = pageIndex, total = 0;
                string filter = sql;
                List<DictionaryItem> ai = new DictionaryData().GetGroupTagList();
                if (ai != null && ai.Count > 0)
                {
                    ai = crmdata.GetGroupTagCount(ai, filter);
                    ai = ai.OrderByDescending(e => e.num).ToList();
                }

                data.Add("groupcount", JToken.FromObject(ai));
                List<CustomItem> list = crmdata.GetCustomList(page, pageSize, ref total, filter, order);
                data.Add("result", !(list != null && list.Count != 0) ? null : JToken.FromObject(list));
                data.Add("totalcount", total);
                data.Add("pageindex", page);
                data.Add("perpage", pageSize);
                data.Add("currentpage", page);
                data.Add("pages", (int)Math.Ceiling((double)total / (double)pageSize));
                data.Add("page", total);

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    BeginInvoke(new Action(delegate
                    {
                        if (seq == this.tagLoads) this.Chromium.ExecuteJavascript("(function () { if(typeof BindGroupCount == 'function')BindGroupCount(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ");})()");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.SettingUI.CRMUIError + ex.ToString());
            }
        }


        #region 微信接口


        /// <summary>
        /// Serializes obj to compact JSON, URL-encodes it and sends it as "data" with act to
        /// WCompanyApi.aspx on the server URL. A null obj sends null. The operatorid parameter
        /// carries Config.AccountID, and t=ticks makes each URL different.
        /// </summary>
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {

            string url = Code.Config.ServerURL;
            Dictionary<string, string> dic = new Dictionary<string, string>();

            dic.Add("data", obj == null ? null : System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            url += "api/WCompanyApi.aspx?operatorid=" + Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;

            var reslt = RequestCommon.HttpGetData(url, act, dic, file);
            return reslt;
        }





        /// <summary>
        /// Same request shape, but aimed at the MP host's API.ashx and carrying the cached MP
        /// access token. A null token returns an empty string without sending anything.
        /// </summary>
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {

            var token = SettingCacheManager.GetMPAccessToken(true);
            if (token == null)
            {
                return "";
            }


            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("data", obj == null ? null : System.Web.HttpUtility.UrlEncode(JsonConvert.SerializeObject(obj, Formatting.None)));

            string url = Code.Config.MPHost + "api/API.ashx?operatorid=" + Code.Config.AccountID + "&t=" + DateTime.Now.Ticks + "&token=" + token.token;

            var reslt = RequestCommon.HttpGetData(url, act, dic, file);
            return reslt;
        }
        #endregion
    }
}
