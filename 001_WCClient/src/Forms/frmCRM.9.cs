/*
 * Builds a WHERE-fragment filter for the customer list from a nickname search, the operator's
 * permission and an optional tag or group choice, then loads one page of customers in the
 * background and pushes it to the embedded browser page as JSON. BeginSearch and GetData rebuild
 * the shared fields sql, searchText, currentPage and order, and PageChange only moves the page.
 * Each load copies the page and filter when it starts and counts itself in a sequence field. On
 * the UI thread it then calls frmPageEvent.PageLoad only if no newer load of the same kind has
 * begun.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmCRM : Net.HtmlUI.WinFormium
    {
        /// <summary>
        /// Starts a nickname search: shows the searching placeholder, rebuilds the filter from
        /// scratch and loads dictionary information on a pool thread.
        /// </summary>
        public void BeginSearch(Newtonsoft.Json.Linq.JObject data)
        {
            this.Chromium.ExecuteJavascript("frmPageEvent.SetPageLoadingHtml(" + GB_Image.LoadSearchingHtml() + ")");

            searchText = string.Empty;
            // searchText is kept in a field, so later GetData calls reuse this nickname filter
            // until the next search replaces or clears it.
            if (data != null && data["sql"] != null)
            {
                searchText = data["sql"].ToString();
            }

            // Resets paging and clears any group or tag selection, so a new search spans all
            // groups and tags.
            currentPage = 1;
            recordCount = 0;
            order = "";
            weiXinGroupID = 0;
            customTag = 0;
            sql = string.Empty;

            // Without the k8 permission, rows are limited to the logged-in operator's own records.
            if (Code.PermissionHelper.CheckPermission(Code.Config.Permission, Code.EnumOperatorPermission.k8) == false)
            {
                sql += " AND operatorid = " + Code.Config.OperatorID + " ";
            }
            if (!string.IsNullOrEmpty(searchText))
            {
                // Single quotes are doubled so the text stays inside the SQL literal, e.g. O'Neil
                // becomes O''Neil.
                sql += " AND nickname LIKE '%" + searchText.Replace("'", "''") + "%' ";
            }
            sql = sql + "') ";
            if (sql.EndsWith(" "))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // The placeholder is already showing before this background call starts.
            new Action(this.LoadDictionaryInfo).BeginInvoke(null, null);
        }

        /// <summary>
        /// 按微信群加载数据
        /// </summary>
        public void GetData(Newtonsoft.Json.Linq.JObject data)
        {
            currentPage = 1;
            recordCount = 0;
            order = "";
            sql = string.Empty;
            if (Code.PermissionHelper.CheckPermission(Code.Config.Permission, Code.EnumOperatorPermission.k8) == false)
            {
                sql += " AND operatorid = " + Code.Config.OperatorID + " ";
            }
            weiXinGroupID = 0;
            customTag = 0;
            if (data != null)
            {
                // type 1 selects a custom tag and type 2 a WeChat group; any other type, or an id
                // of zero or less, leaves both filters cleared.
                long type = CheckData.Check_Int(data["type"]);
                long id = CheckData.Check_Int(data["id"]);
                if (id > 0)
                {
                    if (type == 1)
                    {
                        customTag = id;
                    }
                    else if (type == 2)
                    {
                        weiXinGroupID = id;
                    }
                }
            }
            // This nickname filter comes from the last BeginSearch, so choosing a group keeps the
            // current search text.
            if (!string.IsNullOrEmpty(searchText))
            {
                sql += " AND nickname LIKE '%" + searchText.Replace("'", "''") + "%' ";
            }
            if (weiXinGroupID > 0)
            {
                sql += " AND wxgroupid = " + weiXinGroupID + " ";
            }
            if (customTag > 0)
            {
                sql += " AND customtagid = " + customTag + " ";
            }
            sql = sql + "') ";
            if (sql.EndsWith(" "))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // Paging restarts at page 1 whenever the group or tag choice changes.
            this.RefreshDataList();
        }
        /// <summary>
        /// 翻页方法
        /// </summary>
        public void PageChange(int pageIndex)
        {
            // The filter and sort order built earlier are kept; only the requested page changes.
            this.currentPage = pageIndex;
            this.RefreshDataList();
        }
        private void RefreshDataList()
        {
            this.Chromium.ExecuteJavascript("frmPageEvent.SetPageLoadingHtml(" + GB_Image.LoadLoadingHtml() + ")");
            new Action(this.LoadLocalData).BeginInvoke(null, null);
        }
        /// <summary>
        /// Same as RefreshDataList, but the load also returns per-tag counts under the same filter.
        /// </summary>
        private void RefreshDataListWithGroupTags()
        {
            this.Chromium.ExecuteJavascript("frmPageEvent.SetPageLoadingHtml(" + GB_Image.LoadLoadingHtml() + ")");
            new Action(this.LoadLocalDataWithGroupTags).BeginInvoke(null, null);
        }
        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        /// <summary>
        /// 加载本地客户数据
        /// </summary>
        private void LoadLocalData()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
                WCClient.Code.Data.CRMData _cdata = new WCClient.Code.Data.CRMData();
                // The sequence number, page and filter are copied now, so a later PageChange or
                // search cannot alter what this load queries or reports.
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = currentPage, total = 0;
                string filter = sql;

                // The total match count is written into this load's total through the ref argument.
                System.Collections.Generic.List<Code.Models.CustomItem> cltable = _cdata.GetCustomList(page, pageSize, ref total, filter, order);
                // ds is sent as null when the page has no rows, rather than as an empty array.
                data.Add("ds", cltable != null && cltable.Count > 0 ? Newtonsoft.Json.Linq.JToken.FromObject(cltable) : null);
                data.Add("recordCount", total);
                data.Add("pageIndex", page);
                data.Add("pageSize", pageSize);
                data.Add("currentPage", page);
                // The page count rounds up, e.g. 45 matches at 20 per page gives 3 pages; 0
                // matches gives 0.
                data.Add("pageCount", (int)Math.Ceiling((double)total / (double)pageSize));
                data.Add("recordCount1", total);

                // Marshalling to the UI thread needs a live window handle; if the form is gone,
                // the result is dropped.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        string js = "frmPageEvent.PageLoad(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ")";

                        // A result that a newer load has overtaken is discarded, so older pages
                        // cannot overwrite newer ones.
                        if (seq == this.listLoads) this.Chromium.ExecuteJavascript(js);
                    }));
                }

            }
            catch (Exception err)
            {
                // On failure nothing is pushed to the page and the error is only logged.
                WCClient.Code.Common.LogHelper.Log("加载客户信息出现错误：" + err.ToString());
            }
        }
        /// <summary>
        /// 加载本地客户数据
        /// </summary>
        private void LoadLocalDataWithGroupTags()
        {
            try
            {
                Newtonsoft.Json.Linq.JObject data = new Newtonsoft.Json.Linq.JObject();
                WCClient.Code.Data.CRMData _cdata = new WCClient.Code.Data.CRMData();
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = currentPage, total = 0;
                string filter = sql;

                System.Collections.Generic.List<Code.Models.DictionaryItem> grouptag = new DictionaryData().GetGroupTagList();
                if (grouptag != null && grouptag.Count > 0)
                {
                    // Each group tag's count is computed under the current filter and then ordered
                    // by count, highest first.
                    grouptag = _cdata.GetGroupTagCount(grouptag, filter);
                    grouptag = System.Linq.Enumerable.ToList(System.Linq.Enumerable.OrderByDescending(grouptag, e => e.num));
                }
                // grouptag is added even when the list is empty.
                data.Add("grouptag", Newtonsoft.Json.Linq.JToken.FromObject(grouptag));

                System.Collections.Generic.List<Code.Models.CustomItem> cltable = _cdata.GetCustomList(page, pageSize, ref total, filter, order);
                data.Add("ds", cltable != null && cltable.Count > 0 ? Newtonsoft.Json.Linq.JToken.FromObject(cltable) : null);
                data.Add("recordCount", total);
                data.Add("pageIndex", page);
                data.Add("pageSize", pageSize);
                data.Add("currentPage", page);
                data.Add("pageCount", (int)Math.Ceiling((double)total / (double)pageSize));
                data.Add("recordCount1", total);
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        string js = "frmPageEvent.PageLoad(" + JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter) + ")";

                        // The tag-load counter is separate from the list-load counter, so the two
                        // kinds of load only overtake their own kind.
                        if (seq == this.tagLoads) this.Chromium.ExecuteJavascript(js);
                    }));
                }
            }
            catch (Exception err)
            {
                WCClient.Code.Common.LogHelper.Log("加载客户信息出现错误：" + err.ToString());
            }
        }
    }
}
