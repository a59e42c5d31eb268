/*
 * Hosts a Chromium web page for customer records and feeds it data through JavaScript calls. When
 * the page finishes loading it receives the operator's settings and permissions through setConfig,
 * and popups are opened outside the embedded browser. BeginSearch and GetData rebuild the shared
 * filter fields (sql, keyWords, order, currentPage and the two id fields), then hand the slow work
 * to thread-pool threads. A search first downloads dictionary and CRM batches, then follows the
 * path OnSynchronized, LoadCustomerData, QueryCustomerData and loadResCounts. Paging and group
 * selection follow the path LoadCustomerList, QueryCustomerList and loadResContents. Results
 * return to the UI thread through BeginInvoke.
 */
#pragma warning disable 1591

namespace WCClient.Forms
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using Chromium.Event;
    using Net.HtmlUI;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using WCClient.Code;
    using WCClient.Code.Common;
    using WCClient.Code.Data;
    using WCClient.Code.Models;

    public partial class frmCRM : WinFormium
    {
        /// <summary>
        /// Handles the OnBeforePopup event of the Chromium control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="Chromium.Event.CfxOnBeforePopupEventArgs" /> instance containing the event data.</param>
        private void Chromium_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs args)
        {
            try
            {
                // Returning true cancels Chromium's own popup window, so no second browser window
                // opens inside the app.
                args.SetReturnValue(true);

                // Popups with no target URL are dropped without any further action.
                if (!string.IsNullOrEmpty(args.TargetUrl))
                {
                    WCClient.Code.Common.CheckData.OpenBrowser(args.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmCRM.Chromium_OnBeforePopup:" + ex.ToString());
            }
        }

        /// <summary>
        /// Handles the OnLoadEnd event of the Chromium control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="args">The <see cref="Chromium.Event.CfxOnLoadEndEventArgs" /> instance containing the event data.</param>
        private void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs args)
        {
            try
            {
                // Collects account, operator, server address and field settings into one object,
                // which the page reads once through setConfig.
                JObject data = new JObject();

                data.Add("appTitle", JToken.FromObject(AppInfo.AppTitle));

                data.Add("accountID", WCClient.Code.Config.AccountID);

                data.Add("operatorID", WCClient.Code.Config.OperatorID);

                data.Add("account", JToken.FromObject(WCClient.Code.Config.OperatorName));

                data.Add("groupID", WCClient.Code.Config.GroupID);

                data.Add("version", JToken.FromObject(WCClient.Code.Config.ServerURL));

                data.Add("uploadURL", JToken.FromObject(WCClient.Code.Config.UploadURL));

                data.Add("faceURL", JToken.FromObject(WCClient.Code.Config.FaceURL));

                data.Add("avatarHost", JToken.FromObject(WCClient.Code.Config.AvatarURL));

                data.Add("chatCenter", JToken.FromObject(WCClient.Code.Config.MPHost));

                data.Add("baseURL", JToken.FromObject(WCClient.Code.Config.WeChatHost));

                data.Add("avatarURL", JToken.FromObject(WCClient.Code.Config.Avatar));

                var role = WCClient.Code.OperatorCacheManager.GetCacheModel<RoleItem>($"{WCClient.Code.Config.RoleID}", string.Empty);
                // The permission string is empty when the operator's role is not in the cache, so
                // the page gets no client permissions.
                data.Add("clientPermission", JToken.FromObject(role != null ? $"{WCClient.Code.PermissionHelper.GetOperatorPermissionString(role.permission)}" : ""));

                data.Add("c_visible_fields", JToken.FromObject(WCClient.Code.Config.CustomerVisibleFields));

                data.Add("c_fields_name", JToken.FromObject(WCClient.Code.Config.CustomerFieldsName));

                // Dictionary entries cached under the key "4" are passed to the page as its
                // openURL list.
                var dicList = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>($"{4}", string.Empty);
                data.Add("openURL", JToken.FromObject(dicList));

                // The JSON is spliced in as a JavaScript object literal, so the page receives an
                // object rather than a string.
                this.ExecuteJavascript($"setConfig({JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None)});");
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmCRM.Chromium_OnLoadEnd:" + ex.ToString());
            }
        }

        /// <summary>
        /// Handles the Load event of the form.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="EventArgs" /> instance containing the event data.</param>
        private void frmCRM_Load(object sender, EventArgs e)
        {
            // The developer-tools hotkey is registered only for these three account IDs, and
            // WndProc reacts to it.
            if (WCClient.Code.Config.AccountID == 100000 || WCClient.Code.Config.AccountID == 100005 || WCClient.Code.Config.AccountID == 100162)
            {
                HotKeyHelper.RegisterHotKey(this);
            }
        }

        /// <summary>
        /// 消息过滤
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // Normal message handling runs first, and the hotkey check only adds behaviour on top
            // of it.
            base.WndProc(ref m);

            if (m.Msg == HotKeyHelper.WM_HOTKEY && m.WParam.ToInt32() == HotKeyHelper.DevToolsHotKeyId)
            {
                this.Chromium.ShowDevTools();
            }
        }

        /// <summary>
        /// 开始查询
        /// </summary>
        /// <param name="data"></param>
        public void BeginSearch(JObject data)
        {
            // Shows the searching tip right away, because the sync that follows can take several
            // download rounds.
            this.Chromium.ExecuteJavascript($"loadRes({LoadingTips.GetSearchingTip()}, '');");

            // The keyword is kept in a field, so later GetData calls keep filtering by the last
            // searched name.
            this.keyWords = string.Empty;
            if (data != null && data["keyWords"] != null)
            {
                this.keyWords = data["keyWords"].ToString();
            }

            this.currentPage = 1;
            this.totalCount = 0;
            this.order = "c_order_number desc";
            this.zidongfpId = 0;
            this.cszId = 0;
            this.sql = string.Empty;

            // Operators without the k8 permission see only customers whose c_ticheng_ren equals
            // their own operator ID.
            if (!WCClient.Code.PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.k8))
            {
                this.sql = $"{this.sql}c_ticheng_ren = {WCClient.Code.Config.OperatorID} and ";
            }

            if (!string.IsNullOrEmpty(this.keyWords))
            {
                // Quotes are doubled before going into the LIKE text. For example, operator 7
                // without k8 who searches O'Neil gets "c_ticheng_ren = 7 and c_name LIKE
                // '%O''Neil%' and  c_pro_status=0 ".
                this.sql = $"{this.sql}c_name LIKE '%{this.keyWords.Replace("'", "''")}%' and ";
            }

            // Every clause ends in "and ", so this final condition closes the chain into a valid
            // WHERE fragment.
            this.sql = this.sql + " c_pro_status=0 ";
            if (this.sql.EndsWith("and"))
            {
                this.sql = this.sql.Substring(0, this.sql.Length - 3);
            }

            // Starts a download of server data before querying, and the UI thread returns at once.
            new System.Action(this.SynchronizeCrmData).BeginInvoke(null, null);
        }

        /// <summary>
        /// 分页改变
        /// </summary>
        /// <param name="pageIndex"></param>
        public void PageChange(int pageIndex)
        {
            // Keeps the current sql filter and order, so only the page changes.
            this.currentPage = pageIndex;
            this.LoadCustomerList();
        }

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="data"></param>
        public void GetData(JObject data)
        {
            // Resets paging and order, and drops any earlier group selection before applying the
            // new one.
            this.currentPage = 1;
            this.totalCount = 0;
            this.order = "c_order_number desc";
            this.sql = string.Empty;

            if (!WCClient.Code.PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.k8))
            {
                this.sql = $"{this.sql}c_ticheng_ren = {WCClient.Code.Config.OperatorID} and ";
            }

            this.zidongfpId = 0;
            this.cszId = 0;

            if (data != null)
            {
                // A type of 1 filters by c_pro_csz_id and a type of 2 by c_pro_zidongfp_id. Other
                // types, or an id of 0 or less, add no group clause.
                long type = CheckData.Check_Int(data["type"]);
                long id = CheckData.Check_Int(data["id"]);
                if (id > 0)
                {
                    if (type == 1)
                    {
                        this.cszId = id;
                    }
                    else if (type == 2)
                    {
                        this.zidongfpId = id;
                    }
                }
            }

            if (!string.IsNullOrEmpty(this.keyWords))
            {
                this.sql = $"{this.sql}c_name LIKE '%{this.keyWords.Replace("'", "''")}%' and ";
            }

            if (this.zidongfpId > 0)
            {
                this.sql = $"{this.sql}c_pro_zidongfp_id={this.zidongfpId} and ";
            }

            if (this.cszId > 0)
            {
                this.sql = $"{this.sql}c_pro_csz_id={this.cszId} and ";
            }

            this.sql = this.sql + " c_pro_status=0 ";
            if (this.sql.EndsWith("and"))
            {
                this.sql = this.sql.Substring(0, this.sql.Length - 3);
            }

            // Only the customer list reloads here; group tag counts stay as they were.
            this.LoadCustomerList();
        }

        /// <summary>
        /// Shows the loading tip, then queries on a pool thread. The result comes back through
        /// loadResContents.
        /// </summary>
        private void LoadCustomerList()
        {
            this.Chromium.ExecuteJavascript($"loadRes({LoadingTips.GetLoadingTip()}, '');");
            new System.Action(this.QueryCustomerList).BeginInvoke(null, null);
        }

        /// <summary>
        /// Same as LoadCustomerList, but it also recounts group tags and answers through
        /// loadResCounts.
        /// </summary>
        private void LoadCustomerData()
        {
            this.Chromium.ExecuteJavascript($"loadRes({LoadingTips.GetLoadingTip()}, '');");
            new System.Action(this.QueryCustomerData).BeginInvoke(null, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form opens maximised and centred with a minimum size of 1024x800, and its Load
        /// handler is attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(8F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1006, 753);
            this.Margin = new Padding(3, 2, 3, 2);
            this.MinimumSize = new Size(1024, 800);
            this.Name = "frmCRM";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "frmCRM";
            this.WindowState = FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmCRM_Load);
            this.ResumeLayout(false);
        }

        private void SynchronizeCrmData()
        {
            try
            {
                // Downloads in batches of at most 800 dictionary items for at most 6 rounds, which
                // is up to 4800 items per sync.
                var loop = 6;
                var dic_count = 800;

                #region dictionarys
                bool status = false;
                while (loop > 0)
                {
                    loop--;
                    List<DictionaryItem> dictionaryItem = SynchCommonData.DownLoadDictionaryData(dic_count);
                    // An empty or null batch means nothing is left, so the loop stops.
                    if (dictionaryItem == null || dictionaryItem.Count <= 0)
                    {
                        break;
                    }

                    status = true;
                    new WCClient.Code.Data.DictionaryData().UpdateLocalDictionary(dictionaryItem);

                    // A short batch, for example 350 of 800, is the last one, so no further round
                    // is requested.
                    if (dictionaryItem.Count < dic_count)
                    {
                        break;
                    }
                }

                // The settings cache is reloaded only if at least one batch was saved.
                if (status)
                {
                    WCClient.Code.SettingCacheManager.ReloadCahce<DictionaryItem>();
                }
                #endregion

                #region crm
                // The CRM loop allows 6 rounds of 2000, so up to 12000 records per list in one
                // sync.
                loop = 6;
                dic_count = 2000;
                while (loop > 0)
                {
                    loop--;
                    CRMContent crm_data = (CRMContent)SynchCommonData.DownLoadCrmData(dic_count);
                    if (crm_data == null)
                    {
                        break;
                    }

                    new WCClient.Code.Data.CRMData().UpdateLocalData(crm_data.CustomTagList, crm_data.CustomList);

                    // Another round runs while either the tag list or the customer list came back
                    // full. A batch of 2000 tags and 150 customers still loops.
                    bool more = (crm_data.CustomTagList != null && crm_data.CustomTagList.Count >= dic_count)
                        || (crm_data.CustomList != null && crm_data.CustomList.Count >= dic_count);
                    if (!more)
                    {
                        break;
                    }
                }
                #endregion

                // The form may have closed during the long download. Calling BeginInvoke on a form
                // without a handle throws, so the call is skipped.
                if (this.IsHandleCreated == false || this.IsDisposed == true)
                {
                    return;
                }

                // The local query starts only after the sync, so it reads the freshly saved
                // records.
                this.BeginInvoke(new System.Action(this.OnSynchronized));
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmCRM.LoadData:" + ex.ToString());
            }
        }

        #region private void OnSynchronized()
        private void OnSynchronized()
        {
            this.LoadCustomerData();
        }
        #endregion

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        #region private void QueryCustomerList()
        private void QueryCustomerList()
        {
            try
            {
                JObject data = new JObject();

                var crmData = new WCClient.Code.Data.CRMData();
                // Reads page and filter once into locals, so a later BeginSearch or PageChange
                // cannot change this query halfway through.
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = currentPage, total = 0;
                string filter = sql;
                List<CustomItem> list = null;
                // total is passed by ref and is filled by this query, so the paging figures
                // below reflect this call.
                list = crmData.GetCustomList(page, this.pageSize, ref total, filter, this.order);

                // An empty result is sent as null rather than as an empty array.
                data.Add("crmDataList", list != null && list.Count != 0 ? JToken.FromObject(list) : null);
                data.Add("total", total);
                data.Add("pageIndex", page);
                data.Add("pageSize", this.pageSize);
                data.Add("currentPage", page);
                // The page count rounds up. For example, a total of 45 with a page size of 20
                // gives 2.25, which becomes 3, and a total of 0 gives 0.
                data.Add("pageCount", (int)Math.Ceiling((double)total / (double)this.pageSize));
                data.Add("totalCount", total);

                if (this.IsHandleCreated == false || this.IsDisposed == true)
                {
                    return;
                }

                this.BeginInvoke(new System.Action(() =>
                {
                    // The check runs on the UI thread, so a newer list load started meanwhile
                    // makes this result be dropped.
                    if (seq == this.listLoads) this.Chromium.ExecuteJavascript($"loadResContents({ JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter) });");
                }));
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log("frmCRM.QueryCustomerList:" + ex.ToString());
            }
        }
        #endregion

        #region private void QueryCustomerData()
        private void QueryCustomerData()
        {
            try
            {
                JObject data = new JObject();

                var crmData = new WCClient.Code.Data.CRMData();
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = currentPage, total = 0;
                string filter = sql;

                // Group tags are counted against the same filter as the list, and then the busiest
                // groups are sorted first.
                var b = new WCClient.Code.Data.DictionaryData().GetGroupTagList();
                if (b != null && b.Count > 0)
                {
                    b = crmData.GetGroupTagCount(b, filter);
                    b = b.OrderByDescending(p => p.num).ToList();
                }
                // When there are no group tags, b is sent unchanged and unsorted.
                data.Add("groupTagsData", JToken.FromObject(b));

                List<CustomItem> list = crmData.GetCustomList(page, this.pageSize, ref total, filter, this.order);

                data.Add("crmDataList", list != null && list.Count != 0 ? JToken.FromObject(list) : null);
                data.Add("total", total);
                data.Add("pageIndex", page);
                data.Add("pageSize", this.pageSize);
                data.Add("currentPage", page);
                data.Add("pageCount", (int)Math.Ceiling((double)total / (double)this.pageSize));
                data.Add("totalCount", total);

                if (this.IsHandleCreated == false || this.IsDisposed == true)
                {
                    return;
                }

                this.BeginInvoke(new System.Action(() =>
                {
                    // Counts and list go out together in one loadResCounts call, but only if no
                    // newer load of this kind has started.
                    if (seq == this.tagLoads) this.Chromium.ExecuteJavascript($"loadResCounts({ JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter) });");
                }));
            }
            catch (Exception ex)
            {
                // Errors are logged under the LoadData label, the same label SynchronizeCrmData
                // uses.
                WCClient.Code.Common.LogHelper.Log("frmCRM.LoadData:" + ex.ToString());
            }
        }
        #endregion
    }
}
#pragma warning restore 1591
