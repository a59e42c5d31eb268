/*
 * Hosts a Chromium page for the customer list and feeds it JSON through `appRun` and
 * `appEvents.emit('pagination:render', ...)`. Calls from the page (`BeginSearch`, `GetData`,
 * `PageChange`) write the shared query state: `keyword`, `valueType`, `groupId`, `tagId`,
 * `curPage`, `order` and the WHERE fragment `sql`. Each call then starts a thread-pool job that
 * reads the local customer store and posts the result back to the UI thread. `BeginSearch` first
 * downloads dictionary and customer batches from the server, and only then reloads the list
 * together with group and tag counts. The `listLoads` and `tagLoads` counters make sure only the
 * newest load of each kind is rendered.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Chromium;
using Net.HtmlUI;
using Newtonsoft.Json;
using WCClient.Code;
using System.ComponentModel;
using WCClient.Properties;
using WCClient.Code.Common;
using WCClient.Code.Data;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmCRM : WinFormium
    {
        #region 页面加载

        private void InitializeFormUI()
        {
            // Layout is suspended while the size, scaling and start position are set, then resumed
            // once without forcing a layout pass. The Load handler is attached here, so this
            // method must run before the form is shown.
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 753);
            this.Margin = new Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = "FormMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "FormMain";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new EventHandler(FormMain_Load);
            this.ResumeLayout(false);
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // The keyboard hook is installed only when dev tools are enabled. This hook is what
            // lets the F12 key reach `WndProc` below.
            if (AppGlobal.DevToolsEnabled())
            {
                Win32.HookKeyboard(this);
            }
        }

        /// <summary>
        /// 快捷键重写
        /// </summary>
        /// <param name="m"></param>
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first so normal message processing is unchanged. F12 is only
            // an extra action on top of it.
            base.WndProc(ref m);
            if (m.Msg == Win32.WM_KEYDOWN && (int)m.WParam == Win32.VK_F12)//F12
            {
                Chromium.ShowDevTools();
            }
        }

        #endregion

        #region 重写方法
        private void CRM_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Gathers account, operator, server and permission settings into one object and
                // passes it to the page's `appRun` once the page has loaded. If anything here
                // throws, the error is only logged and `appRun` is not called.
                JObject data = new JObject();
                data.Add("AppTitle", new JValue(Global.AppTitle));
                data.Add("AccountID", new JValue(Config.AccountID));
                data.Add("OperatorID", new JValue(Config.OperatorID));
                data.Add("OperatorName", new JValue(Config.OperatorName));
                data.Add("GroupID", new JValue(Config.GroupID));
                data.Add("ServerURL", new JValue(Config.ServerURL));
                data.Add("UploadURL", new JValue(Config.UploadURL));
                data.Add("FaceURL", new JValue(Config.FaceURL));
                data.Add("AvatarURL", new JValue(Config.AvatarURL));
                data.Add("MPHost", new JValue(Config.MPHost));
                data.Add("WeChatHost", new JValue(Config.WeChatHost));
                data.Add("Avatar", new JValue(Config.Avatar));
                // The role may be missing from the cache. In that case `permission` is sent as an
                // empty string rather than failing.
                var role = OperatorCacheManager.GetCacheModel<RoleItem>($"{Config.RoleID}", "");
                data.Add("AccountPermission", new JValue(PermissionHelper.GetAccountPermissionString(Config.AccountPermission)));
                data.Add("permission", new JValue(role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission)));
                data.Add("CustomerVisibleFields", new JValue(Config.CustomerVisibleFields));
                data.Add("CustomerFieldsName", new JValue(Config.CustomerFieldsName));

                // The dictionary list for key "4" is sent to the page as `customs`.
                var customs = SettingCacheManager.GetCacheList<DictionaryItem>("4", "");
                data.Add("customs", JToken.FromObject(customs));
                this.ExecuteJavascript(
                    $"appRun({JsonConvert.SerializeObject(data, Formatting.None)})"
                    );
            }
            catch (Exception ex)
            {
                LogHelper.Log("【CRM_OnLoadEnd】error:" + ex.ToString());
            }
        }

        private void RaldariaInvokeRefreshData()
        {
            //刷新下页面
            RaldariaInvokeRefreshAfterPage();
        }
        #endregion

        #region js代码调用的方法部分
        public void BeginSearch(JObject data)
        {
            // The page shows its loading state right away, before the slow server sync starts.
            this.Chromium.ExecuteJavascript("appEvents.emit('pagination:render'," + JsScript.GetSearchLoading() + ")");

            // `keyword` is cleared on every search. `valueType` is only overwritten when the page
            // sends one, so otherwise it keeps its previous value.
            keyword = string.Empty;
            if (data != null)
            {
                if (data["keyword"] != null)
                {
                    keyword = data["keyword"].ToString();
                }
                if (data["valueType"] != null)
                {
                    valueType = CheckData.Check_Int(data["valueType"]);
                }
            }

            curPage = 1;
            totalCount = 0;
            order = "order by cEditTime desc";
            // A new search drops any group or tag selection from `GetData`.
            groupId = 0;
            tagId = 0;

            sql = string.Empty;
            // Without k8 permission, the operator sees only customers where they are the adviser.
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
            {
                sql += "cAdviser=" + Config.OperatorID + " and ";
            }
            if (!string.IsNullOrEmpty(keyword))
            {
                // Single quotes are doubled so the keyword stays inside the SQL string literal.
                sql += "cTitle like '%" + keyword.Replace("'", "''") + "%' and ";
            }
            if (valueType > -1)
            {
                sql += "cValueType=" + valueType + " and ";
            }
            // Every branch ends its clause with "and ", and "1=1 and" is always appended, so the
            // trim below always fires. For example, keyword "ab" with k8 permission and valueType
            // -1 gives "cTitle like '%ab%' and 1=1 ".
            sql += "1=1 and";
            if (sql.EndsWith("and"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            // Runs the sync on a pool thread so the UI stays responsive. The list is reloaded only
            // after the sync finishes.
            new Action(RaldariaAllTasks).BeginInvoke(null, null);
        }

        public void PageChange(int pageIndex)
        {
            // The filter from the last search or `GetData` is kept. Only the page number changes.
            curPage = pageIndex;
            RaldariaInvokeAfterPage();
        }

        /// <summary>
        /// Rebuilds the filter with a group or tag choice from the page. `keyword` and `valueType`
        /// are not reset, so the last search text still applies.
        /// </summary>
        public void GetData(JObject data)
        {
            curPage = 1;
            totalCount = 0;
            order = "order by cEditTime desc";

            sql = "";
            if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.k8))
            {
                sql += "cAdviser=" + Config.OperatorID + " and ";
            }

            groupId = 0;
            tagId = 0;
            if (data != null)
            {
                // `stateId` picks the item and `state` picks its kind: 1 means a tag, 2 means a
                // group. Any other `state` value, or an id of 0 or less, leaves both filters off.
                long state = CheckData.Check_Int(data["state"]);
                long status = CheckData.Check_Int(data["stateId"]);
                if (status > 0)
                {
                    if (state == 1)
                    {
                        tagId = status;
                    }
                    if (state == 2)
                    {
                        groupId = status;
                    }
                }
            }

            if (!string.IsNullOrEmpty(keyword))
            {
                sql += "cTitle like '%" + keyword.Replace("'", "''") + "%' and ";
            }
            if (groupId > 0)
            {
                sql += "cBelongGroup=" + groupId + " and ";
            }
            if (tagId > 0)
            {
                // Tags are matched with commas on both sides. This means tag 5 matches ",5," but
                // not ",15,".
                sql += "cTags like '%," + tagId + ",%' and ";
            }
            if (valueType > -1)
            {
                sql += "cValueType=" + valueType + " and ";
            }
            sql += "1=1 and";
            if (sql.EndsWith("and"))
            {
                sql = sql.Substring(0, sql.Length - 3);
            }

            RaldariaInvokeAfterPage();
        }
        #endregion

        #region 私有方法

        /// <summary>
        /// js调用该方法，用于翻页
        /// </summary>
        private void RaldariaInvokeAfterPage()
        {
            this.Chromium.ExecuteJavascript("appEvents.emit('pagination:render'," + JsScript.GetPageLoading() + ")");
            // Loads the current page without sync or tag counts.
            new Action(RaldariaAfterPage).BeginInvoke(null, null);
        }

        /// <summary>
        /// 同步完成后刷新数据
        /// </summary>
        private void RaldariaInvokeRefreshAfterPage()
        {
            this.Chromium.ExecuteJavascript("appEvents.emit('pagination:render'," + JsScript.GetPageLoading() + ")");
            // Reached only after the sync, through `RaldariaInvokeRefreshData`. Unlike
            // `RaldariaInvokeAfterPage`, it also recomputes the group and tag counts.
            new Action(RaldariaRefreshAfterPage).BeginInvoke(null, null);
        }

        /// <summary>
        /// 同步字典和客户数据
        /// </summary>
        private void RaldariaAllTasks()
        {
            try
            {
                // Downloads dictionary items in batches of 800, with at most 6 requests. The loop
                // stops on an empty batch or on a batch smaller than 800, since that must be the
                // last one. For example, 1000 pending items take two requests: 800, then 200.
                int tryTime = 6;
                int count = 800;
                bool update = false;
                while (tryTime > 0)
                {
                    tryTime = tryTime - 1;
                    List<DictionaryItem> dicts = SynchCommonData.DownLoadDictionaryData(count);
                    if (dicts == null || dicts.Count <= 0)
                    {
                        break;
                    }
                    update = true;
                    new DictionaryData().UpdateLocalDictionary(dicts);
                    if (dicts.Count < count)
                    {
                        break;
                    }
                }
                if (update == true)//更新成功
                {
                    // The settings cache is reloaded only when at least one dictionary batch was
                    // stored.
                    SettingCacheManager.ReloadCahce<DictionaryItem>();
                }

                tryTime = 6;
                // Customer records use the same loop with batches of 2000. A null response ends
                // the loop, and so does a missing or short list.
                count = 2000;
                while (tryTime > 0)
                {
                    tryTime = tryTime - 1;
                    CRMContent data = SynchCommonData.DownLoadCrmData(count);
                    if (data == null)
                    {
                        break;
                    }
                    CRMData em = new CRMData();
                    em.UpdateLocalData(data.CustomList);
                    //满一批数据，再接着请求
                    if (data.CustomList == null || data.CustomList.Count < count)
                    {
                        break;
                    }
                }

                // The sync may finish after the form has closed. In that case `BeginInvoke` would
                // fail, so the refresh is skipped.
                if (!this.IsHandleCreated || this.IsDisposed)
                    return;
                this.BeginInvoke(new Action(RaldariaInvokeRefreshData));
            }
            catch (Exception ex)
            {
                LogHelper.Log("【RefreshData】error:" + ex.ToString());
            }
        }

        private void RaldariaRefreshAfterPage()
        {
            try
            {
                var data = new JObject();
                CRMData c_crm = new CRMData();
                // Page and filter are copied into locals so that later changes by the page cannot
                // mix into this load. `seq` records this load's turn in the `tagLoads` sequence.
                int seq = System.Threading.Interlocked.Increment(ref this.tagLoads), page = curPage, total = 0;
                string filter = sql;
                List<DictionaryItem> dincItems = new DictionaryData().GetGroupTagList();
                if (dincItems != null && dincItems.Count > 0)
                {
                    // Each group and tag gets a count under the current filter, and the list is
                    // sorted so the largest counts come first.
                    dincItems = c_crm.GetGroupTagCount(dincItems, filter);
                    dincItems = dincItems.OrderByDescending(e => e.num).ToList();
                }
                data.Add("tags", JToken.FromObject(dincItems));
                var list = c_crm.GetCustomList(page, pageSize, ref total, filter, order);
                // An empty page is sent as a null `count`, not as an empty array.
                data.Add("count", list == null || list.Count == 0 ? null : JToken.FromObject(list));
                data.Add("total", total);
                data.Add("curpage", page);
                data.Add("pageSize", pageSize);
                data.Add("pageIndex", page);
                // Total pages are rounded up. With total 45 and pageSize 20 this gives 3; with
                // total 0 it gives 0.
                data.Add("totalPage", (int)Math.Ceiling((double)((double)total / (double)pageSize)));
                data.Add("totalCount", total);
                if (!this.IsHandleCreated || this.IsDisposed)
                    return;
                this.BeginInvoke(new Action(() =>
                {
                    // If another tag load started after this one, `seq` no longer matches and this
                    // result is dropped.
                    if (seq == this.tagLoads) this.Chromium.ExecuteJavascript("appEvents.emit('pagination:render'," + JsonConvert.SerializeObject(data, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("【RefreshData】error:" + ex.ToString());
            }
        }

        // Loads run on pool threads and may overlap: each keeps its own page, filter and total,
        // and only the latest load of each kind reaches the page.
        int listLoads = 0, tagLoads = 0;

        /// <summary>
        /// 获取分页数据
        /// </summary>
        private void RaldariaAfterPage()
        {
            try
            {
                var data = new JObject();
                CRMData c_crm = new CRMData();
                // Same steps as `RaldariaRefreshAfterPage` but without tag counts. Staleness is
                // checked against `listLoads`, so plain page loads do not cancel tag loads.
                int seq = System.Threading.Interlocked.Increment(ref this.listLoads), page = curPage, total = 0;
                string filter = sql;
                var list = c_crm.GetCustomList(page, pageSize, ref total, filter, order);
                data.Add("count", list == null || list.Count == 0 ? null : JToken.FromObject(list));
                data.Add("total", total);
                data.Add("curpage", page);
                data.Add("pageSize", pageSize);
                data.Add("pageIndex", page);
                data.Add("totalPage", (int)Math.Ceiling((double)((double)total / (double)pageSize)));
                data.Add("totalCount", total);
                if (!this.IsHandleCreated || this.IsDisposed)
                    return;
                this.BeginInvoke(new Action(() =>
                {
                    if (seq == this.listLoads) this.Chromium.ExecuteJavascript("appEvents.emit('pagination:render'," + JsonConvert.SerializeObject(data, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("【AfterPage】error:" + ex.ToString());
            }
        }

        public string WeChatHttpRequest(string act, JObject obj, string file = "")
        {
            Dictionary<string, string> dicArgs = new Dictionary<string, string>();
            // The payload is compact JSON, URL-encoded, under the key `data`. A null object sends
            // a null value.
            dicArgs.Add("data", (obj == null ? null : System.Web.HttpUtility.UrlEncode(obj.ToString(Newtonsoft.Json.Formatting.None))));
            // The tick count makes each request URL different.
            string BaseUrl = $"{Config.ServerURL}/api/{Config.AccountID}?_={DateTime.Now.Ticks}";
            string value = RequestCommon.HttpGetData(BaseUrl, act, dicArgs, file);
            return value;
        }

        public string WeChat_Token_HttpRequest(string act, JObject obj, string file = "")
        {
            // With no access token the method returns an empty string and sends no request.
            // Callers cannot tell this apart from an empty reply.
            TokenItem token = SettingCacheManager.GetMPAccessToken(true);
            Dictionary<string, string> dicArgs = new Dictionary<string, string>();
            dicArgs.Add("data", (obj == null ? null : System.Web.HttpUtility.UrlEncode(obj.ToString(Newtonsoft.Json.Formatting.None))));

            string resultstr = "";
            if (token == null)
            {
                resultstr = "";
            }
            else
            {
                // The token goes in the `mp_token` query parameter on the MP host over HTTPS.
                string BaseUrl = $"{"https://"}{Config.MPHost}/api/{Config.AccountID}?_={DateTime.Now.Ticks}&mp_token={token.token}";
                resultstr = RequestCommon.HttpGetData(BaseUrl, act, dicArgs, file);
            }
            return resultstr;
        }

        #endregion

        #region 事件代理方法
        private void OnBeforePopup(object sender, Chromium.Event.CfxOnBeforePopupEventArgs args)
        {
            try
            {
                // Returning true cancels the popup in the embedded browser. The target URL, if
                // any, is opened externally instead.
                args.SetReturnValue(true);
                if (!string.IsNullOrEmpty(args.TargetUrl))
                {
                    CheckData.OpenBrowser(args.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                /*弹出窗体异常*/
                LogHelper.Log("【OnBeforePopup】error:" + ex.ToString());
            }
        }

        private void OnDragEnter(object sender, Chromium.Event.CfxOnDragEnterEventArgs args)
        {
            //拖放浏览器网页，因click事件会触发，故禁止拖放操作
            args.SetReturnValue(true);
        }
        #endregion

        #region dispose
        protected override void Dispose(bool disposing)
        {
            // Designer components are disposed only on an explicit dispose, not during
            // finalization. The base dispose always runs afterwards.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
