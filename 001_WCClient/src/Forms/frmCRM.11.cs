/*
 * Hosts a Chromium page that lists customer records and keeps it fed from a local data store.
 * BeginSearch and GetData turn the caller's permission, the search keyword and the tag choice into
 * a filter clause and an order, kept in shared fields together with the current page. After
 * BeginSearch, a pool thread first downloads dictionary and customer data in batches into local
 * storage, then asks for a tag-count load. PageChange and GetData ask only for a customer list
 * load. Each load reads the page and filter once, queries local data off the UI thread, and sends
 * JSON back through the UI thread to the page's refreshTable function.
 */
#region === 引用命名空间 ====
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Data;
using Chromium.Event;
using System.Drawing;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Net.HtmlUI;


#endregion
using Chromium.Remote;

namespace WCClient.Forms
{
    public partial class frmCRM : WinFormium
    {
        #region === 事件 ===
        #region --> 初始化事件
        /// <summary>
        /// Lays out the form, starts it maximized and centred, and wires frmCRM_Load as the only
        /// event handler set up here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // 窗体
            // 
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

        private void frmCRM_Load(object sender, EventArgs e)
        {
            // Only these three account IDs get the extra system menu item, and WndProc reacts only
            // when that item is clicked.
            if (100000 == Config.AccountID || 100005 == Config.AccountID || 100162 == Config.AccountID)
            {
                SystemMenuTools.SystemMenuNative.AddSystemMenuItems(this);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region --> 鼠标事件
        /// <summary>
        /// The base handler runs first so the window keeps its normal behaviour. DevTools opens
        /// only when the message type and the clicked item ID both match the values registered by
        /// SystemMenuNative.
        /// </summary>
        protected override void WndProc(ref Message m)//m为Windows向窗体发送的消息 
        {
            base.WndProc(ref m);

            if (m.Msg == SystemMenuTools.SystemMenuNative.dU7Siwe7hB)
            {
                if (SystemMenuTools.SystemMenuNative.MenuItemId == m.WParam.ToInt32())
                {
                    this.Chromium.ShowDevTools(default(IntPtr?));
                }
            }
        }
        #endregion

        #region --> 页面跳转事件
        /// <summary>
        /// Setting the return value to true cancels Chromium's own popup window. A non-empty target
        /// URL is handed to CheckData.OpenBrowser instead, and an empty one is dropped. Any failure
        /// is logged and not rethrown.
        /// </summary>
        private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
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
                LogHelper.Log("frmCRM/WebLoaded" + ex.ToString());
            }
        }
        #endregion
        #endregion


        #region === 核心方法 ===
        #region --> 搜索表格数据
        /// <summary>
        /// 搜索表格数据
        /// </summary>
        /// <param name="data"></param>
        public void BeginSearch(JObject data)
        {
            // The page's loadDataTable call runs before any state is reset.
            this.Chromium.ExecuteJavascript("loadDataTable(" + SessionServices.SessionProvider.CHjfYJYQNU() + ",'api')");

            // With no data or no CustomerName, the keyword is cleared. searchText stays set after
            // this call, and later GetData calls use it too.
            if (data != null && data["CustomerName"] != null)
            {
                searchText = data["CustomerName"].ToString();
            }
            else
            {
                searchText = string.Empty;
            }
            // Every new search starts on page 1, sorts by c.Post newest first, and clears both tag
            // filters.
            currentPage = 1;
            recordCount = 0;
            order = "c.Post DESC ";
            groupTagID = 0;
            customTagID = 0;
            sql = string.Empty;
            // Without the k8 permission, the filter keeps only customers whose OperatorID equals
            // the current operator.
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
            {
                //只能查看自己的客户信息
                sql = sql + " AND (o.OperatorID =" + Config.OperatorID + ") ";
            }
            if (!string.IsNullOrEmpty(searchText))
            {
                // Single quotes are doubled so the keyword stays inside the string literal. For
                // example, O'Neil becomes O''Neil and is matched against name, phone number and
                // weixin.
                sql = sql + " AND (c.CustomerName like '%" + searchText.Replace("'", "''") + "%' OR c.PhoneNo like '%" + searchText.Replace("'", "''") + "%' OR c.weixin like'%" + searchText.Replace("'", "''") + "%') ";
            }
            // The looked-up text is appended last. A trailing "AND " (four characters) is then cut
            // so the clause does not end in a dangling operator.
            sql = sql + LookupText(10726);
            if (sql.EndsWith("AND "))
            { sql = sql.Substring(0, sql.Length - 4); }

            // The sync runs on a pool thread, so BeginSearch returns at once.
            new Action(SyncCrmData).BeginInvoke(null, null);
        }
        #endregion

        /// <summary>
        /// Runs two download loops, each allowed up to six rounds. A loop stops early on an empty
        /// result or a short batch. For example, 1700 dictionary items arrive as 800, 800, then
        /// 100, which takes three rounds. The dictionary cache is reloaded only if at least one
        /// batch arrived.
        /// </summary>
        private void SyncCrmData()
        {
            try
            {
                int nFailCount = 6;

                int nMaxCount = 800;

                bool isUpdated = false;

                while (nFailCount > 0)
                {
                    nFailCount--;

                    List<DictionaryItem> dictionaryList = SynchCommonData.DownLoadDictionaryData(nMaxCount);

                    if (dictionaryList == null || dictionaryList.Count <= 0)
                    {
                        break;
                    }

                    isUpdated = true;
                    new DictionaryData().UpdateLocalDictionary(dictionaryList);

                    if (dictionaryList.Count < nMaxCount)
                    {
                        break;
                    }
                }

                if (isUpdated)
                {
                    SettingCacheManager.ReloadCahce<DictionaryItem>();
                }

                nFailCount = 6;
                nMaxCount = 2000;

                while (nFailCount > 0)
                {
                    nFailCount--;

                    CRMContent result = SynchCommonData.DownLoadCrmData(nMaxCount);

                    if (result == null)
                    {
                        break;
                    }

                    CRMData data = new CRMData();
                    data.UpdateLocalData(result.CustomTagList, result.CustomList);//同步客户分组数据

                    // The customer loop goes on while either the tag list or the customer list
                    // filled a whole batch of 2000.
                    bool bDownData = (result.CustomTagList != null && result.CustomTagList.Count >= nMaxCount)
                        || (result.CustomList != null && result.CustomList.Count >= nMaxCount);

                    if (bDownData == false)
                        break;
                }

                // The tag load is marshalled to the UI thread only while the window handle exists.
                // The catch block does the same, so the page is still refreshed after a sync
                // failure.
                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }
                else
                {
                    this.BeginInvoke(new Action(LoadGroupTagData));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmCRM/frm_Load异常" + ex.ToString());
                if (this.IsHandleCreated && !this.IsDisposed)
                    this.BeginInvoke(new Action(LoadGroupTagData));
            }
        }

        #region 刷新本地字典数据
        /// <summary>
        /// Runs loadDataTable on the UI thread, then starts the tag-and-list query on a pool
        /// thread.
        /// </summary>
        private void LoadGroupTagData()
        {
            this.Chromium.ExecuteJavascript("loadDataTable(" + SessionServices.SessionProvider.g5ufp8hNxs() + ",'api')");

            new Action(QueryGroupTagList).BeginInvoke(null, null);
        }
        #endregion

        /// <summary>
        /// Same as LoadGroupTagData, but it refreshes only the customer list without tag counts.
        /// </summary>
        private void LoadTableData()
        {
            this.Chromium.ExecuteJavascript("loadDataTable(" + SessionServices.SessionProvider.g5ufp8hNxs() + ",'api')");

            new Action(QueryCustomList).BeginInvoke(null, null);
        }

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        private void QueryCustomList()
        {
            try
            {
                JObject data = new JObject();

                CRMData tarData = new CRMData();
                // The load number, page and filter are read once at the start. If another call
                // changes the shared fields mid-query, they cannot mix into this result.
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = currentPage, total = 0;
                string filter = sql;
                List<CustomItem> myDataList = tarData.GetCustomList(page, pageSize, ref total, filter, order);

                data.Add("tagList", (myDataList != null && myDataList.Count != 0) ? JToken.FromObject(myDataList) : null);
                data.Add("recordCount", total);
                data.Add(LookupText(10994), page);
                data.Add(LookupText(11014), pageSize);
                data.Add(LookupText(11034), page);
                // Total pages round up. For example, 45 records at a page size of 20 give 3 pages,
                // and 0 records give 0.
                data.Add(LookupText(11050), (int)Math.Ceiling((double)total / pageSize));
                data.Add(LookupText(11072), total);

                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                this.BeginInvoke(new Action(() =>
                {
                    // The JSON reaches refreshTable only if no later list load has started since
                    // this one took its number.
                    if (seq == this.listLoads) this.Chromium.ExecuteJavascript(string.Format("{0}({1},'{2}')", "refreshTable",
                        JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter), "api"));
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmCRM/cc异常" + ex.ToString());
            }
        }

        #region --> 统计数字数据
        private void QueryGroupTagList()
        {
            try
            {
                JObject data = new JObject();

                #region > 统计数字数据

                CRMData tarData = new CRMData();
                // Uses its own counter, so a tag load is only superseded by a later tag load, not
                // by a list load.
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = currentPage, total = 0;
                string filter = sql;
                List<DictionaryItem> tags = new DictionaryData().GetGroupTagList();

                if ((tags != null) && tags.Count > 0)
                {
                    // Counts each tag under the same filter as the list, then sorts the tags by
                    // count, highest first.
                    tags = tarData.GetGroupTagCount(tags, filter);
                    tags = tags.OrderByDescending(e => e.num).ToList();
                }
                #endregion

                data.Add("gList", JToken.FromObject(tags));

                List<CustomItem> myDataList = tarData.GetCustomList(page, pageSize, ref total, filter, order);

                data.Add("tagList", (myDataList != null && myDataList.Count != 0) ? JToken.FromObject(myDataList) : null);
                data.Add("recordCount", total);
                data.Add(LookupText(10994), page);
                data.Add(LookupText(11014), pageSize);
                data.Add(LookupText(11034), page);
                data.Add(LookupText(11050), (int)Math.Ceiling((double)total / pageSize));
                data.Add(LookupText(11072), total);

                if (!this.IsHandleCreated || this.IsDisposed)
                {
                    return;
                }

                this.BeginInvoke(new Action(() =>
                {
                    // Same staleness check as the list load, made against tagLoads.
                    if (seq == this.tagLoads) this.Chromium.ExecuteJavascript(string.Format("{0}({1},'{2}')", "refreshTable",
                        JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter), "api"));
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("frmCRM/cc异常" + ex.ToString());
            }
        }
        #endregion

        #region --> 切换页面
        /// <summary>
        /// 切换页面
        /// </summary>
        /// <param name="pageIndex"></param>
        public void PageChange(int pageIndex)
        {
            // Only the page changes. The filter, order and tag choices from the last search stay
            // in effect.
            currentPage = pageIndex;
            LoadTableData();
        }
        #endregion

        #region --> 获取表格数据
        /// <summary>
        /// 获取表格数据
        /// </summary>
        /// <param name="data"></param>
        public void GetData(JObject data)
        {
            // Rebuilds the filter from scratch on each call, but the keyword comes from the last
            // BeginSearch.
            currentPage = 1;
            recordCount = 0;
            order = "c.Post DESC ";
            sql = string.Empty;

            //权限控制，只能查看自己客户
            bool hasPer = PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8);//查看客户
            if (hasPer == false)
            {
                sql = sql + " AND (o.OperatorID =" + Config.OperatorID + ") ";
            }

            groupTagID = 0;
            customTagID = 0;

            if (data != null)
            {
                // A cqType of 1 filters by custom tag and 2 by group tag. Any other type, or a tag
                // ID of zero or less, leaves both tag filters at 0.
                long queryType = CheckData.Check_Int(data["cqType"]);
                long tagID = CheckData.Check_Int(data[LookupText(10776)]);
                if (tagID > 0)
                {
                    if (queryType == 1)
                    {
                        customTagID = tagID;
                    }
                    else if (queryType == 2)
                    {
                        groupTagID = tagID;
                    }
                }
            }

            if (!string.IsNullOrEmpty(searchText))//关键词搜索
            {
                sql = sql + " AND (c.CustomerName like '%" + searchText.Replace("'", "''") + "%' OR c.PhoneNo like '%" + searchText.Replace("'", "''") + "%' OR c.weixin like'%" + searchText.Replace("'", "''") + "%') ";
            }
            if (groupTagID > 0)
            {
                sql = sql + " AND (tr.CustomerTagID =" + groupTagID + ") ";
            }
            if (customTagID > 0)
            {
                sql = sql + " AND (rc.CustomTagID =" + customTagID + ") ";
            }
            // Same tail handling as in BeginSearch: the looked-up text is appended, then a
            // trailing "AND " is cut.
            sql = sql + LookupText(10726);
            if (sql.EndsWith("AND "))
            { sql = sql.Substring(0, sql.Length - 4); }

            LoadTableData();
        }
        #endregion

        /// <summary>
        /// Fetches a text resource by its numeric ID and casts it to string. It is used here for
        /// the filter tail and for the JSON paging key names.
        /// </summary>
        private static string LookupText(int id)
        {
            return (string)ResourceStore.TextResourceReader.l3Jqx4vynAG(id);
        }
        #endregion
    }
}
