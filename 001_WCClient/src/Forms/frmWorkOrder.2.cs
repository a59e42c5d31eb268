/*
 * Connects the embedded Chromium page to local data and keeps per-form caches of work orders and
 * their sources. When the main frame finishes loading, an init payload is built on a background
 * delegate and passed to the page's init function on the UI thread. LoadOne follows the same
 * pattern for a single work order, sending it to the "workorder" frame with initOne. Both cache it
 * through UpdateToList into the id-keyed cachelist, which GetWorkOrderFromCache reads. Every call
 * back into the page or UI first checks that the handle exists and the form is not disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    /// <summary>
    /// 工单主窗体
    /// </summary>
    public partial class frmWorkOrder : Net.HtmlUI.WinFormium
    {
        private void Chromium_OnBeforePopup(object sender, Chromium.Event.CfxOnBeforePopupEventArgs args)
        {
            try
            {
                // Setting the return value to true cancels CEF's own popup window, so a link that
                // would open a new window goes to CheckData.OpenBrowser instead.
                args.SetReturnValue(true);
                if (!string.IsNullOrEmpty(args.TargetUrl))
                    CheckData.OpenBrowser(args.TargetUrl);
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"OnBeforePopup" + ex);
            }
        }

        private void Chromium_OnLoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs args)
        {
            try
            {
                // Only main-frame loads start initialisation, so loads of subframes such as
                // "workorder" do not send init again; the data is gathered on a thread-pool
                // delegate to keep the UI thread free.
                if (args.Frame.IsMain)
                    new Action(LoadInitData).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"Chromium_OnLoadEnd" + ex);
            }
        }

        /// <summary>
        /// 向页面推送初始化数据
        /// </summary>
        private void LoadInitData()
        {
            try
            {
                JObject data = new JObject();
                data.Add(@"accountId", Config.AccountID);
                data.Add(@"operatorId", Config.OperatorID);
                data.Add(@"operatorName", Config.OperatorName);
                data.Add(@"operatorGroupId", Config.GroupID);
                data.Add(@"serverUrl", Config.ServerURL);
                data.Add(@"uploadUrl", Config.UploadURL);
                data.Add(@"faceUrl", Config.FaceURL);
                data.Add(@"avatarUrl", Config.AvatarURL);
                data.Add(@"mpHost", Config.MPHost);
                data.Add(@"weChatHost", Config.WeChatHost);
                data.Add(@"serverPath", Config.Avatar);
                data.Add(@"sendShortCut", Config.UserSetting.SendShortCut);
                // The role is looked up under the key "role_" plus the role id; if no role is
                // cached, an empty permission string is sent.
                var role = OperatorCacheManager.GetCacheModel<RoleItem>(@"role_" + Config.RoleID, @"");
                data.Add(@"permission",
                    role == null ? @"" : PermissionHelper.GetOperatorPermissionString(role.permission));
                // Each cached list that comes back null is written as a JSON null rather than left
                // out, so the page always receives the key.
                var types = SettingCacheManager.GetCacheList<DictionaryItem>(@"dict_" + 3, @"");
                data.Add(@"types", types == null ? null : JToken.FromObject(types));
                var operators = OperatorCacheManager.GetOperators();
                data.Add(@"operators", operators == null ? null : JToken.FromObject(operators));
                var groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, @"");
                data.Add(@"groups", groups == null ? null : JToken.FromObject(groups));
                data.Add(@"detailFieldsName", Config.CustomerFieldsName);
                data.Add(@"tableType", Config.CustomerVisibleFields);
                var status = SettingCacheManager.GetCacheList<DictionaryItem>(@"dict_" + 4, @"");
                data.Add(@"statuss", status == null ? null : JToken.FromObject(status));
                data.Add(@"selected", Selected);

                // Control.BeginInvoke needs a created handle, and the form may have closed while
                // the data was gathered, so the push is dropped in that case.
                if (!this.IsHandleCreated || this.IsDisposed)
                    return;
                this.BeginInvoke((Action) (() =>
                {
                    // The whole payload is written as a single compact JSON object literal into
                    // the init(...) call.
                    ExecuteJavascript(@"init(" + JsonConvert.SerializeObject(data, Formatting.None) + @")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"Chromium_OnLoadEnd" + ex);
            }
        }

        /// <summary>
        /// 加载单个工单
        /// </summary>
        /// <param name="id"></param>
        public void LoadOne(long id)
        {
            try
            {
                // An id of 0 returns at once, with no query and no call to the page.
                if (id == 0)
                    return;
                new Action(() =>
                {
                    try
                    {
                        // The id is appended to a filter clause for the work order list query; the
                        // result is a list and may be null or empty.
                        var data = new WorkOrderData().GetWorkOrderList(@" and a.WorkOrderID=" + id, null);
                        JObject obj = new JObject();
                        obj.Add(@"data", data == null ? null : JToken.FromObject(data));
                        obj.Add(@"id", JToken.FromObject(id));
                        // The rows are cached before the page is told, so a later lookup by id can
                        // find them; nulls and empty lists leave the cache unchanged.
                        UpdateToList(data);

                        if (!this.IsHandleCreated || this.IsDisposed)
                            return;
                        this.BeginInvoke((Action) (() =>
                        {
                            // The script runs in the frame named "workorder", not the main frame,
                            // and dates are serialised with Consts.DateTimeConverter.
                            Chromium.Browser.GetFrame(@"workorder").ExecuteJavaScript(@"initOne(" +
                                JsonConvert.SerializeObject(obj, Formatting.None, Consts.DateTimeConverter) + @")");
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(@"LoadOne error" + ex);
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"LoadOne error" + ex);
            }
        }

        private void frmWorkOrder_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
                NativeMethods.AddDevToolsMenu(this);
        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The base handler runs first; the message is then checked for the dev tools system
            // menu item that frmWorkOrder_Load adds when dev tools are enabled.
            if (m.Msg == NativeMethods.WM_SYSCOMMAND && (int) m.WParam == NativeMethods.IDM_DEVTOOLS)
                this.Chromium.ShowDevTools();
        }

        /// <summary>
        /// 从所有缓存中获取指定ID的工单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public WorkOrderItem GetWorkOrderFromCache(long id)
        {
            try
            {
                // Any exception from the indexer lookup is logged and turned into a null result.
                return (cachelist)[id];
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"GetWorkOrderFromCache error" + ex);
            }

            return null;
        }

        /// <summary>
        /// 工单列表加入工单缓存
        /// </summary>
        /// <param name="list"></param>
        public void UpdateToList(List<WorkOrderItem> list)
        {
            try
            {
                if (list == null || list.Count == 0)
                    return;
                // Items are stored by id, so a duplicate id in the list, or an id already cached,
                // is overwritten by the later item.
                foreach (var item in list)
                {
                    (cachelist)[item.id] = item;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"UpdateToList error" + ex);
            }
        }

        /// <summary>
        /// 工单加入工单缓存
        /// </summary>
        /// <param name="item"></param>
        public void UpdateToList(WorkOrderItem item)
        {
            try
            {
                if (item == null)
                    return;
                (cachelist)[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"UpdateToList error" + ex);
            }
        }

        /// <summary>
        /// 工单来源缓存
        /// </summary>
        /// <param name="item"></param>
        public void UpdateSourceToList(WorkOrderSourceItem item)
        {
            try
            {
                if (item == null)
                    return;
                (cachesourcelist)[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"UpdateSourceToList error" + ex);
            }
        }

        /// <summary>
        /// 获取缓存的工单来源对象
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public WorkOrderSourceItem GetWorkOrderSourceFromCache(long id)
        {
            try
            {
                // As with work orders, a failed lookup is logged and null is returned.
                return (cachesourcelist)[id];
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"GetWorkOrderSourceFromCache error" + ex);
            }

            return null;
        }

        //更新前端小红点
        public void UpdateBadge()
        {
            try
            {
                var wd = new WorkOrderData();
                // Both counts are queried on the calling thread, one for the current operator id
                // and one for 0L; only the notification is moved to the UI thread.
                int count1 = wd.GetUntreatedCount(Config.OperatorID); // 未处理总数
                int count2 = wd.GetUntreatedCount(0L);
                // The counts are thrown away when the form has no handle or has been disposed.
                if (!this.IsHandleCreated || this.IsDisposed)
                    return;
                this.BeginInvoke((Action) (() =>
                {
                    AppGlobal.UntreatedWONotify(count1, count2);
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log(@"UpdateBadge()" + ex);
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The designer's components container is disposed only on explicit disposal, not when
            // called from a finalizer.
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1002, 713);
            MinimumSize = new System.Drawing.Size(1000, 0);
            Location = new System.Drawing.Point(0, 0);
            Name = @"Form1";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = @"Form1";
            WindowState = System.Windows.Forms.FormWindowState.Maximized;
            Load += new System.EventHandler(frmWorkOrder_Load);
            ResumeLayout(false);
        }

        #endregion
    }
}
