/*
 * Drives the customer list page shown in an embedded Chromium view. Search and filter requests
 * from the page reset paging and rebuild a SQL filter string in shared fields. A pool thread then
 * queries CRMData and passes the result back to the page as a script call. BeginSearch first
 * downloads dictionary and customer data in batches, then loads the list together with per-tag
 * counts, while GetData and PageChange only reload the list. Each load reads pageIndex, sql and
 * order once at its start, and separate sequence counters let only the newest load of each kind
 * render.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Chromium;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;

using Chromium.Remote;
using Chromium.WebBrowser.Event;
using ChromeUI;
using WCClient.Code;
using Chromium.Event;
using WCClient.Code.Models;
using WCClient.Code.Data;
using WCClient.Tools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Resources;
using System.Management;

namespace WCClient.Forms
{
    public partial class frmCRM : WinFormium
    {
        #region 框架

        protected override void WndProc(ref Message m)
        {


            base.WndProc(ref m);



            // This check runs after base processing, so default handling is kept. Only this one
            // message id paired with this one WParam value opens the Chromium developer tools.
            if (m.Msg == WindowMessages.WindowMessageIds.gBnD5C5Cp8 && (int)m.WParam == WindowMessages.WindowMessageIds.HnADr4nLHC)
            {
                this.Chromium.ShowDevTools();
            }
        }

        public void BeginSearch(JObject data)
        {
            this.Chromium.ExecuteJavascript("scriptLib.PageObj.showLoading('查询中...')");

            // The keyword is kept in the k field so later GetData calls, which never read it from
            // their input, still apply the last search term. A null data object or a missing k key
            // clears it.
            k = "";

            if (data != null)
            {
                if (data["k"] != null)
                {
                    k = data["k"].ToString();
                }
            }

            pageIndex = 1;
            totalCount = 0;
            order = LookupString(9416);
            tagId = 0;
            groupId = 0;

            sql = "";

            // Without this permission flag, the filter is narrowed to the current operator id.
            if (!PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.k8))
            {
                sql += LookupString(9472) + WCClient.Code.Config.OperatorID + LookupString(9494);
            }

            if (!string.IsNullOrEmpty(k))
            {
                // Single quotes are doubled before the keyword is spliced into the filter text, so
                // a term like O'Neil stays inside one quoted literal.
                sql += LookupString(9508) + k.Replace("'", "''") + LookupString(9540);
            }

            sql += LookupString(9558);

            // The closing piece appended above can leave the filter ending in this looked-up
            // suffix, and when it does, the last three characters are cut off.
            if (sql.EndsWith(LookupString(9586)))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // The sync runs on a pool thread through delegate BeginInvoke and starts the tagged
            // list load itself when it finishes, so no load is started here.
            new Action(SyncData).BeginInvoke(null, null);
        }

        /// <summary>
        /// 分页响应
        /// </summary>
        /// <param name="pageIndex"></param>
        public void PageChange(int pageIndex)
        {
            // The filter and order from the last search or GetData call are kept; only the page
            // changes, and the value is passed on unchecked.
            this.pageIndex = pageIndex;

            LoadPageData();
        }

        public void GetData(JObject data)
        {
            pageIndex = 1;
            totalCount = 0;
            order = LookupString(9416);

            sql = "";

            if (!PermissionHelper.CheckPermission(WCClient.Code.Config.Permission, EnumOperatorPermission.k8))
            {
                sql += LookupString(9472) + WCClient.Code.Config.OperatorID + LookupString(9494);
            }

            tagId = 0;
            groupId = 0;

            if (data != null)
            {
                // Type 1 selects a group and type 2 a tag. Any other type, or an id of zero or
                // less, leaves both off. For example, type 2 with id 15 sets tagId to 15 and adds
                // the tag condition below.
                int type = CheckData.Check_Int(data[LookupString(9596)]);
                int id = CheckData.Check_Int(data[LookupString(9608)]);

                if (id > 0)
                {
                    if (type == 1)
                    {
                        groupId = id;
                    }
                    else if (type == 2)
                    {
                        tagId = id;
                    }
                }
            }

            if (!string.IsNullOrEmpty(k))
            {
                sql += LookupString(9508) + k.Replace("'", "''") + LookupString(9540);
            }

            if (tagId > 0)
            {
                sql += LookupString(9624) + tagId + LookupString(9494);
            }

            if (groupId > 0)
            {
                sql += LookupString(9650) + groupId + LookupString(9702);
            }

            sql += LookupString(9558);

            if (sql.EndsWith(LookupString(9586)))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            LoadPageData();
        }
        #endregion

        /// <summary>
        /// 显示加载并异步获取客户列表
        /// </summary>
        void LoadPageData()
        {
            // The loading script runs on the calling thread first, and the query is then handed to
            // a pool thread so the form does not block.
            this.Chromium.ExecuteJavascript(LookupString(9374) + SessionProvider.SessionStore.SmnlvPyxBC() + LookupString(5682));
            new Action(GetCustomData).BeginInvoke(null, null);
        }

        /// <summary>
        /// 显示加载并异步获取客户列表及标签
        /// </summary>
        void LoadPageDataWithTags()
        {
            this.Chromium.ExecuteJavascript(LookupString(9374) + SessionProvider.SessionStore.SmnlvPyxBC() + LookupString(5682));
            new Action(GetCustomAndTagData).BeginInvoke(null, null);
        }

        /// <summary>
        /// 同步字典与客户数据
        /// </summary>
        void SyncData()
        {
            try
            {
                // Each download loop runs at most six rounds. An empty or null batch ends it, and
                // a batch smaller than the requested size is taken as the last one: with 800
                // requested, batches of 800 then 300 stop after two rounds. At most 4,800
                // dictionary items are fetched per sync.
                int retry = 6;
                int maxCount = 800;
                bool updated = false;

                while (retry > 0)
                {
                    retry--;

                    List<DictionaryItem> list = SynchCommonData.DownLoadDictionaryData(maxCount);
                    if (list == null || list.Count == 0)
                    {
                        break;
                    }

                    updated = true;
                    new DictionaryData().UpdateLocalDictionary(list);

                    if (list.Count < maxCount)
                    {
                        break;
                    }
                }

                // The settings cache is reloaded only when at least one dictionary batch was
                // written.
                if (updated)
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
                    {
                        break;
                    }

                    CRMData crmData = new CRMData();
                    crmData.UpdateLocalData(content.CustomTagList, content.CustomList);

                    // More customer data is assumed while either the tag list or the customer list
                    // came back full. Both lists of a batch are written before this check.
                    bool hasMore = (content.CustomTagList != null && content.CustomTagList.Count >= maxCount)
                        || (content.CustomList != null && content.CustomList.Count >= maxCount);
                    if (!hasMore)
                    {
                        break;
                    }
                }

                // The form may have closed during the download, so the UI-thread callback is only
                // queued while the handle exists and the form is not disposed.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(LoadPageDataWithTags));
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the whole sync, including the CRM stage and the final list
                // load, and is only logged.
                LogHelper.Log(LookupString(9738) + ex.ToString());
            }
        }

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        /// <summary>
        /// 获取客户列表
        /// </summary>
        void GetCustomData()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                // The sequence number, page and filter are captured up front, so a page change or
                // new search made while the query runs does not mix into this result.
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = pageIndex, total = 0;
                string filter = sql;

                List<CustomItem> list = crmData.GetCustomList(page, pageSize, ref total, filter, order);

                AddPageInfo(data, list, page, total);

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // This check runs on the UI thread. If another list load started in the
                        // meantime, the counter has moved on and this result is dropped.
                        if (seq == this.listLoads) this.Chromium.ExecuteJavascript(LookupString(303410) + JsonConvert.SerializeObject(data, Formatting.None, WCClient.Code.Consts.DateTimeConverter) + LookupString(500));
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(LookupString(9926) + ex.ToString());
            }
        }

        /// <summary>
        /// 获取客户列表及标签数量
        /// </summary>
        void GetCustomAndTagData()
        {
            try
            {
                JObject data = new JObject();
                CRMData crmData = new CRMData();
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = pageIndex, total = 0;
                string filter = sql;

                List<DictionaryItem> tagList = new DictionaryData().GetGroupTagList();

                // Per-tag counts use the same filter as the list and are then sorted by count,
                // highest first. A null or empty tag list skips counting.
                if (tagList != null && tagList.Count > 0)
                {
                    tagList = crmData.GetGroupTagCount(tagList, filter);
                    tagList = System.Linq.Enumerable.ToList(
                    System.Linq.Enumerable.OrderByDescending(tagList, e => e.num)
                    );
                }

                data.Add(LookupString(9968), JToken.FromObject(tagList));

                List<CustomItem> list = crmData.GetCustomList(page, pageSize, ref total, filter, order);

                AddPageInfo(data, list, page, total);

                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        // The tagLoads counter is separate from listLoads, so a plain list load
                        // does not suppress a pending tagged load, or the reverse.
                        if (seq == this.tagLoads) this.Chromium.ExecuteJavascript(LookupString(303454) + JsonConvert.SerializeObject(data, Formatting.None, WCClient.Code.Consts.DateTimeConverter) + LookupString(500));
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(LookupString(9738) + ex.ToString());
            }
        }

        /// <summary>
        /// 写入列表与分页信息
        /// </summary>
        void AddPageInfo(JObject data, List<CustomItem> list, int page, int total)
        {
            // A null or empty list is sent as null rather than as an empty array.
            data.Add(LookupString(9782), (list != null && list.Count > 0) ? JToken.FromObject(list) : null);
            data.Add(LookupString(9800), total);
            data.Add(LookupString(9826), page);
            data.Add(LookupString(9846), pageSize);
            data.Add(LookupString(9866), page);
            // The page count rounds up: 45 rows with a page size of 20 give 3 pages, and 0 rows
            // give 0. The page and total are each written under two keys.
            data.Add(LookupString(9882), (int)Math.Ceiling((double)total / (double)pageSize));
            data.Add(LookupString(9904), total);
        }

        /// <summary>
        /// Filter fragments, JSON keys and script text are all fetched from the resource string
        /// table by numeric id.
        /// </summary>
        static string LookupString(int id)
        {
            return (string)ResourceStrings.StringTable.LE59mMVYWwu(id);
        }
    }
}
