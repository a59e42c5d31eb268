/*
 * Drives a Chromium-hosted customer list page: after each page load it pushes account, operator,
 * permission and dictionary settings into the page through InitConfig, and it answers search,
 * filter and paging calls from the page. A search first downloads dictionary and customer batches
 * into local storage on a pool thread, then marshals back to the UI thread to load group-tag
 * counts and the first page of customers. Filter and page changes skip the download and query
 * local data directly. All these paths share the filter, order and paging fields, and results
 * reach the page through BindUserData. Two helpers send JSON requests to the server, one of them
 * with an access token.
 */
using Chromium.Event;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Properties;

namespace WCClient.Forms
{
    public class frmCRM : WinFormium
    {
        private IContainer components = null;

        /// <summary>
        /// 窗口初始化
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.SuspendLayout();
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1006, 753);
            Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            MinimumSize = new Size(1024, 800);
            Name = "frmCRM";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "frmCRM";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += frmCRM_Load;
            this.ResumeLayout(false);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            // Returning true from OnBeforePopup tells CEF to cancel the popup window, so links
            // that would open a new window are handed to CheckData.OpenBrowser instead.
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
                LogHelper.Log("打开链接：" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Runs after each page load, so the page gets its settings again after any
                // navigation or reload.
                JObject config = new JObject();
                config.Add("AppTitle", AppInfo.AppTitle);
                config.Add("AccountID", Config.AccountID);
                config.Add("OperatorID", Config.OperatorID);
                config.Add("OperatorName", Config.OperatorName);
                config.Add("GroupID", Config.GroupID);
                config.Add("ServerURL", Config.ServerURL);
                config.Add("UploadURL", Config.UploadURL);
                config.Add("FaceURL", Config.FaceURL);
                config.Add("AvatarURL", Config.AvatarURL);
                config.Add("MPHost", Config.MPHost);
                config.Add("WeChatHost", Config.WeChatHost);
                config.Add("Avatar", Config.Avatar);
                RoleItem role = OperatorCacheManager.GetCacheModel<RoleItem>("RoleItem_" + Config.RoleID, "");
                config.Add("AccountPermission", PermissionHelper.GetAccountPermissionString(Config.AccountPermission));
                // If the role is not in the operator cache, the page receives an empty operator
                // permission string rather than a failure.
                config.Add("OperatorPermission", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));
                config.Add("CustomerVisibleFields", Config.CustomerVisibleFields);
                config.Add("CustomerFieldsName", Config.CustomerFieldsName);
                List<DictionaryItem> dictionaryItems = SettingCacheManager.GetCacheList<DictionaryItem>("DictionaryItem_" + 4, "");
                config.Add("Dictionary", JToken.FromObject(dictionaryItems));
                // The config is serialized compactly and passed as an object literal, so the page
                // must define InitConfig before the load ends.
                ExecuteJavascript("InitConfig(" + JsonConvert.SerializeObject(config, Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("页面加载：" + ex.ToString());
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void frmCRM_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                SystemMenuHelper.AppendDevToolsMenu(this);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Lets the form handle the message first, then checks for the system-menu item that
            // frmCRM_Load adds when dev tools are enabled.
            if (m.Msg == SystemMenuHelper.WM_SYSCOMMAND && (int)m.WParam == SystemMenuHelper.DevToolsCommandId) Chromium.ShowDevTools();
        }


        /// <summary>
        /// Query state shared by the search, filter and paging paths; sql holds the WHERE clause
        /// text and the load methods read it together with currentPage, order and pageSize.
        /// </summary>
        string sql;
        string order;
        int pageSize;
        int totalCount;
        int currentPage;
        string keyword;
        /// <summary>
        /// -1 means no group-tag filter, because the clause is only added for values above -1.
        /// </summary>
        long groupTagId = -1;
        long groupId = -1;
        long customerRole = -1;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                if (components != null) components.Dispose();
            }
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeginSearch(JObject data)
        {
            // Shows the loading layer at once; SyncData and the loads that follow it run on a pool
            // thread.
            Chromium.ExecuteJavascript("layerClass.openLayer('" + LoadingTips.GetSearchTip() + "');");
            keyword = string.Empty;
            if (data != null)
            {
                // Keyword is cleared on each search, but groupTagId is only replaced when the
                // request carries GroupID, so a search without it keeps the previous tag filter.
                if (data["Keyword"] != null)
                {
                    keyword = data["Keyword"].ToString();
                }
                if (data["GroupID"] != null)
                {
                    groupTagId = CheckData.Check_Int(data["GroupID"]);
                }
            }

            currentPage = 1;
            totalCount = 0;
            order = "a.UpdateTime desc";
            // Resets the group and customer-role filters that GetData may have set, so a new
            // search starts from keyword and tag only.
            customerRole = 0;
            groupId = 0;
            sql = string.Empty;

            // Without this permission, the operator only sees customers assigned to their own
            // OperatorID.
            bool isLimitDataPermission = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8);
            if (isLimitDataPermission)
            {
                sql = sql + "a.OperatorID=" + Config.OperatorID + " and ";
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                // Single quotes are doubled so the keyword stays inside the LIKE literal; for
                // example, with OperatorID 7, keyword O'Brien and tag 3, sql becomes
                // "a.OperatorID=7 and b.tName like '%O''Brien%' and c.GroupTagID=3 and 1=1".
                sql = sql + "b.tName like '%" + keyword.Replace("'", "''") + "%' and ";
            }
            if (groupTagId > -1)
            {
                sql = sql + "c.GroupTagID=" + groupTagId + " and ";
            }
            // Each condition ends with " and ", and the closing "1=1" completes the last one so
            // the clause stays valid even when no condition was added.
            sql = sql + "1=1";
            if (sql.EndsWith("and"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // The download runs off the UI thread; SyncData posts SyncCompleted back to the form
            // when it finishes.
            new Action(SyncData).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PageChange(int pageIndex)
        {
            // Only the page index changes; LoadPageData reuses the current sql and order.
            currentPage = pageIndex;
            LoadPage();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetData(JObject data)
        {
            // Rebuilds the filter from scratch but keeps keyword and groupTagId from the last
            // BeginSearch.
            currentPage = 1;
            totalCount = 0;
            order = "a.UpdateTime desc";
            sql = string.Empty;

            bool isLimitDataPermission = !PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8);
            if (isLimitDataPermission)
            {
                sql = sql + "a.OperatorID=" + Config.OperatorID + " and ";
            }

            customerRole = 0;
            groupId = 0;
            if (data != null)
            {
                // SearchDateType carries the value, and SearchTarget picks its meaning: 1 filters
                // by group and 2 by customer role. For example {SearchTarget:2, SearchDateType:5}
                // adds "a.CustomerRole=5 and ", and a value of 0 or less adds neither filter.
                long searchTarget = CheckData.Check_Int(data["SearchTarget"]);
                long searchValue = CheckData.Check_Int(data["SearchDateType"]);
                if (searchValue > 0)
                {
                    if (searchTarget == 1)
                    {
                        groupId = searchValue;
                    }
                    if (searchTarget == 2)
                    {
                        customerRole = searchValue;
                    }
                }
            }

            if (!string.IsNullOrEmpty(keyword))
            {
                sql = sql + "b.tName like '%" + keyword.Replace("'", "''") + "%' and ";
            }
            //客户状态切换
            if (customerRole > 0)
            {
                sql = sql + "a.CustomerRole=" + customerRole + " and ";
            }
            //按分组查询
            if (groupId > 0)
            {
                sql = sql + "a.GroupID=" + groupId + " and ";
            }
            if (groupTagId > -1)
            {
                sql = sql + "c.GroupTagID=" + groupTagId + " and ";
            }
            sql = sql + "1=1";
            if (sql.EndsWith("and"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // Only the customer list reloads here; the group-tag counts come only from
            // LoadAllData.
            LoadPage();
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadPage()
        {
            Chromium.ExecuteJavascript("layerClass.openLayer('" + LoadingTips.GetLoadTip() + "');");
            // Runs on a pool thread; LoadPageData returns to the UI thread through BeginInvoke.
            new Action(LoadPageData).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadAll()
        {
            // Same as LoadPage, except that LoadAllData also sends the group-tag list with counts.
            Chromium.ExecuteJavascript("layerClass.openLayer('" + LoadingTips.GetLoadTip() + "');");
            new Action(LoadAllData).BeginInvoke(null, null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncData()
        {
            try
            {
                // At most six dictionary batches of 800 are fetched; a short or empty batch means
                // nothing is left. For example, 1700 waiting items arrive as 800, 800 and 100, and
                // the loop stops after the third batch.
                int pagesLeft = 6;
                int maxCount = 800;
                bool dictionaryUpdated = false;
                while (pagesLeft > 0)
                {
                    pagesLeft--;
                    List<DictionaryItem> dictionaryItems = SynchCommonData.DownLoadDictionaryData(maxCount);
                    if (dictionaryItems == null || dictionaryItems.Count <= 0)
                    {
                        break;
                    }
                    dictionaryUpdated = true;
                    new DictionaryData().UpdateLocalDictionary(dictionaryItems);
                    if (dictionaryItems.Count < maxCount)
                    {
                        break;
                    }
                }
                // The dictionary cache is reloaded only when at least one batch was stored, so
                // readers such as LoadAllData see the new items.
                if (dictionaryUpdated)
                {
                    SettingCacheManager.ReloadCahce<DictionaryItem>();
                }

                // Customer data is fetched the same way, in up to six batches of 2000; a null
                // content or a list shorter than 2000 ends the loop.
                pagesLeft = 6;
                maxCount = 2000;
                while (pagesLeft > 0)
                {
                    pagesLeft--;
                    CRMContent content = SynchCommonData.DownLoadCrmData(maxCount);
                    if (content == null)
                    {
                        break;
                    }
                    new CRMData().UpdateLocalData(content.CustomList);
                    if (content.CustomList == null || content.CustomList.Count < maxCount)
                    {
                        break;
                    }
                }

                // BeginInvoke needs a live window handle, so the completion is only posted while
                // the form has a handle and is not disposed.
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(new Action(SyncCompleted));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("条件客户查询：" + ex.ToString());
                // On failure the list is still loaded from whatever local data exists, so the page
                // is not left waiting.
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(new Action(SyncCompleted));
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SyncCompleted()
        {
            // Runs on the UI thread, so the JavaScript call in LoadAll and the pool-thread start
            // happen from there.
            LoadAll();
        }

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        /// <summary>
        /// 获取数据加载
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadPageData()
        {
            try
            {
                JObject data = new JObject();
                CRMData cRMData = new CRMData();
                // The page and filter are copied into locals at the start, so a later PageChange
                // or GetData cannot mix its values into this query.
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = currentPage, total = 0;
                string filter = sql;

                List<CustomItem> list = cRMData.GetCustomList(page, pageSize, ref total, filter, order);

                // An empty result is sent as null data rather than an empty array.
                data.Add("data", (list != null && list.Count != 0) ? JToken.FromObject(list) : null);
                data.Add("total", total);
                data.Add("page", page);
                data.Add("pageSize", pageSize);
                data.Add("pageIndex", page);
                // For example, with total 45 and pageSize 20, 45/20 = 2.25 rounds up to 3 pages.
                data.Add("pageNum", (int)Math.Ceiling((double)total / (double)pageSize));
                data.Add("pageCount", total);

                if (IsHandleCreated && !IsDisposed)
                {
                    // The sequence check runs on the UI thread when the call is delivered; a
                    // result whose seq no longer matches listLoads is dropped, and the layer is
                    // then closed by the later load.
                    BeginInvoke(new Action(() => { if (seq == this.listLoads) Chromium.ExecuteJavascript("layerClass.CloseLayer('#LoadData');BindUserData(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ");"); }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("客户查询：" + ex.ToString());
            }
        }

        /// <summary>
        /// 条件查询
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LoadAllData()
        {
            try
            {
                JObject data = new JObject();
                CRMData cRMData = new CRMData();
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = currentPage, total = 0;
                string filter = sql;

                #region 客户分组标签

                // Each group tag gets its customer count under the same filter as the list, and
                // the tags are sent in descending order of that count.
                List<DictionaryItem> dictionaryItems = new DictionaryData().GetGroupTagList();
                if (dictionaryItems != null && dictionaryItems.Count > 0)
                {
                    dictionaryItems = cRMData.GetGroupTagCount(dictionaryItems, filter);
                    dictionaryItems = dictionaryItems.OrderByDescending(e => e.num).ToList();
                }
                data.Add("classify", JToken.FromObject(dictionaryItems));

                #endregion

                List<CustomItem> list = cRMData.GetCustomList(page, pageSize, ref total, filter, order);

                data.Add("data", (list != null && list.Count != 0) ? JToken.FromObject(list) : null);
                data.Add("total", total);
                data.Add("page", page);
                data.Add("pageSize", pageSize);
                data.Add("pageIndex", page);
                data.Add("pageNum", (int)Math.Ceiling((double)total / (double)pageSize));
                data.Add("pageCount", total);

                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(new Action(() => { if (seq == this.tagLoads) Chromium.ExecuteJavascript("layerClass.CloseLayer('#LoadData');BindUserData(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ");"); }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("条件客户查询：" + ex.ToString());
            }
        }
 
        /// <summary>
        /// 接口请求执行（带文件）
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {

            Dictionary<string, string> param = null;
            string requestUrl;
            param = new Dictionary<string, string>();
            // The JSON is sent compact and URL-encoded in the jsondata parameter, or as null when
            // obj is null.
            param.Add("jsondata", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            // Adding the current tick count makes each request URL different.
            requestUrl = Config.ServerURL + "/WeChatHttpRequest.ashx?AccountID=" + Config.AccountID + "&time=" + DateTime.Now.Ticks;
            return RequestCommon.HttpGetData(requestUrl, act, param, file);
        }

        /// <summary>
        /// 微信接口请求执行（带文件）
        /// </summary>
        /// <param name="act"></param>
        /// <param name="obj"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // If no access token is available, an empty string is returned and no request is sent.
            TokenItem tokenItem = SettingCacheManager.GetMPAccessToken(true);
            if (tokenItem == null)
            {
                return "";
            }
            Dictionary<string, string> param = null;
            string requestUrl;
            param = new Dictionary<string, string>();
            param.Add("jsondata", obj == null ? null : HttpUtility.UrlEncode(obj.ToString(Formatting.None)));
            // This URL uses plain http on MPHost with a fixed act in the query string, while the
            // caller's act is still passed on to HttpGetData.
            requestUrl = "http://" + Config.MPHost + "/WeChatHttpRequest.ashx?act=WeChat_Token_Request&AccountID=" + Config.AccountID + "&time=" + DateTime.Now.Ticks + "&token=" + tokenItem.token;

            return RequestCommon.HttpGetData(requestUrl, act, param, file);
        }
    }

}
