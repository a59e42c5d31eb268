/*
 * Hosts a Chromium page for work orders in a WinForms window and connects it to the app's data.
 * The constructor registers two script objects and hooks load, popup and drag events. After the
 * main frame loads, SendAppData runs on a pool thread and pushes login details, settings, cached
 * dictionaries, operators, groups, rights and Selected to the page through loadAppData. Work
 * orders and their sources are held in id-keyed caches: LoadOne and the
 * UpdateToList/UpdateSourceToList methods fill them, and the Get…FromCache methods read them.
 * Background work posts back to the UI thread with BeginInvoke only while the handle exists and
 * the form is not disposed.
 */
using System;
using System.Collections.Generic;
using Chromium.Event;
using Net.HtmlUI;
using System.Windows.Forms;
using WCClient.Code.Models;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace WCClient.Forms
{
    public partial class frmWorkOrder : WinFormium
    {
        /// <summary>工单id the page selects on load (set by frmMain.ShowWorkOrder).</summary>
        public long Selected { get; set; }

        /// <summary>
        /// The width passed to the base matches the MinimumSize set in InitializeComponent.
        /// </summary>
        public frmWorkOrder()
            : base(null, new System.Drawing.Size(1000, 0))
        {
            this.InitializeComponent();

            // These are registered before any page loads, so page script can reach them under
            // these global names. Each one is given this form.
            this.Chromium.GlobalObject.Add("JsWorkOrderLeftObject", new WCClient.Code.JSObjects.JsWorkOrderLeftObject(this));
            this.Chromium.GlobalObject.Add("JsWorkOrderDialogueObject", new WCClient.Code.JSObjects.JsWorkOrderDialogueObject(this));

            // This fires for every frame that finishes loading; the handler filters out all but
            // the main frame.
            this.LoadHandler.OnLoadEnd += OnewebBrowser_OnLoadEnd;
            this.Chromium.LifeSpanHandler.OnBeforePopup += OnewebBrowser_OnBeforeNewWindow;
            // In CEF, returning true from OnDragEnter cancels the drag, so items dragged onto the
            // page are not handled by the browser.
            this.DragHandler.OnDragEnter += (s, args) => args.SetReturnValue(true);
        }


        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmWorkOrder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1002, 713);
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimumSize = new System.Drawing.Size(1000, 0);
            this.Name = "frmWorkOrder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Text = "frmWorkOrder";
            this.Load += new System.EventHandler(this.frmWorkOrder_Load);

            this.ResumeLayout(false);
        }

        private void frmWorkOrder_Load(object sender, EventArgs e)
        {
            // The system-menu item is added only for these three account ids; other accounts never
            // get the DevTools entry.
            if (WCClient.Code.Config.AccountID == 100000 ||
                WCClient.Code.Config.AccountID == 100005 ||
                WCClient.Code.Config.AccountID == 100162)
            {
                App.SystemMenu.SystemMenuHelper.AddMenuItems(this);
            }
        }

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The message gets normal processing first; the check below only adds an action for
            // the custom menu command.
            base.WndProc(ref m);
            if (m.Msg == App.SystemMenu.SystemMenuHelper.WmSysCommand &&
                (int)m.WParam == App.SystemMenu.SystemMenuHelper.CustomItemId)
            {
                Chromium.ShowDevTools();
            }
        }

        /// <summary>通过id查询缓存的工单信息</summary>
        /// <param name="id">工单id</param>
        /// <returns></returns>
        public WorkOrderItem GetWorkOrderFromCache(long id)
        {
            try
            {
                // Any exception from the lookup is logged and turned into a null result, so
                // callers must check for null.
                return cachelist[id];
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetWorkOrderFromCache:" + ex.ToString());
                return null;
            }
        }

        /// <summary>更新工单信息到缓存中</summary>
        /// <param name="list">工单信息列表</param>
        public void UpdateToList(List<WorkOrderItem> list)
        {
            try
            {
                // A null or empty list does nothing.
                if (list == null || list.Count == 0) return;

                foreach (WorkOrderItem item in list)
                {
                    // Assigning by id overwrites any cached entry with the same id, so the latest
                    // load wins. If an exception occurs partway through, the items already stored
                    // stay cached.
                    this.cachelist[item.id] = item;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateToList:" + ex.ToString());
            }
        }

        /// <summary>更新工单信息到缓存中</summary>
        /// <param name="item">工单信息</param>
        public void UpdateToList(WorkOrderItem item)
        {
            try
            {
                if (item == null) return;

                this.cachelist[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateToList:" + ex.ToString());
            }
        }

        /// <summary>更新工单来源信息到缓存中</summary>
        /// <param name="item">工单来源信息</param>
        public void UpdateSourceToList(WorkOrderSourceItem item)
        {
            try
            {
                if (item == null) return;

                // The same overwrite-by-id rule as the work-order cache applies, keyed by source
                // id.
                this.cachesourcelist[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateSourceToList:" + ex.ToString());
            }

        }

        /// <summary>通过id查询缓存的工单来源信息</summary>
        /// <param name="id">工单来源id</param>
        /// <returns></returns>
        public WorkOrderSourceItem GetWorkOrderSourceFromCache(long id)
        {
            try
            {
                return cachesourcelist[id];
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetWorkOrderSourceFromCache:" + ex.ToString());
                return null;
            }
        }

        #region 事件
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void OnewebBrowser_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframe loads are ignored, so data is sent once per main-page load, and again
                // on each reload.
                if (!e.Frame.IsMain) return;

                // Calling BeginInvoke on the delegate runs SendAppData on a thread-pool thread, so
                // the cache reads happen off the CEF callback.
                new System.Action(SendAppData).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("webBrowser_OnLoadEnd:" + ex.ToString());
            }
        }

        /// <summary>加载一条数据</summary>
        /// <param name="id">工单ID</param>
        public void LoadOne(long id)
        {
            try
            {
                // An id of 0 is ignored and nothing is sent to the page.
                if (id == 0) return;

                new System.Action(() =>
                {
                    try
                    {
                        // The filter is built from a numeric id, so it only ever selects the one
                        // record.
                        var work = new WorkOrderData().GetWorkOrderList(" W.ID=" + id.ToString(), null);
                        JObject data = new JObject();

                        // When nothing is found, text becomes JSON null. loadId still carries the
                        // requested id, so the page knows which load the result belongs to.
                        data.Add("text", (work == null ? null : JToken.FromObject(work)));
                        data.Add("loadId", (long?)id);

                        // The cache is updated before the page is told, so calls the page makes
                        // back after loadWorkOrder can find the record.
                        this.UpdateToList(work);

                        // Control.BeginInvoke needs a created handle, and the form may have closed
                        // while the query ran.
                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new Action(() =>
                            {
                                // Unlike loadAppData, dates here are serialized with the shared
                                // DateTimeConverter.
                                this.ExecuteJavascript("loadWorkOrder(" + JsonConvert.SerializeObject(data, Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ")");
                            }));
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("LoadOne:" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                // This outer catch only covers starting the delegate. Failures inside it are
                // caught by the inner handler.
                LogHelper.Log("LoadOne:" + ex.ToString());
            }
        }



        /// <summary>把当前登录信息和设置传给页面</summary>
        private void SendAppData()
        {
            try
            {

                RoleItem role;
                JObject data = new JObject();
                data.Add("Avatar", Config.Avatar);
                data.Add("OperatorName", Config.OperatorName);

                data.Add("OperatorID", Config.OperatorID);
                data.Add("GroupID", Config.GroupID);
                data.Add("AccountID", Config.AccountID);
                data.Add("CustomerFields", Config.CustomerVisibleFields);
                data.Add("WeChatHost", Config.WeChatHost);
                data.Add("ServerURL", Config.ServerURL);
                data.Add("UploadURL", Config.UploadURL);
                data.Add("FaceURL", Config.FaceURL);
                data.Add("AvatarURL", Config.AvatarURL);
                data.Add("MPHost", Config.MPHost);

                // The key is built by concatenation, for example "Dictionary_" + 3 gives
                // "Dictionary_3".
                var cache2 = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>("Dictionary_" + 3, "");//所有工单来源
                var cache3 = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>("Dictionary_" + 4, "");//所有升级状态
                var cache5 = WCClient.Code.OperatorCacheManager.GetOperators();//所有员工
                var cache6 = WCClient.Code.OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");//所有部门

                data.Add("FollowSource", (cache2 == null ? null : JToken.FromObject(cache2)));
                data.Add("UpgradeStatus", (cache3 == null ? null : JToken.FromObject(cache3)));
                data.Add("Operators", (cache5 == null ? null : JToken.FromObject(cache5)));
                data.Add("Groups", (cache6 == null ? null : JToken.FromObject(cache6)));
                data.Add("CustomerFieldsName", Config.CustomerFieldsName);

                role = WCClient.Code.OperatorCacheManager.GetCacheModel<RoleItem>("Roles_" + Config.RoleID, "");
                // If the role is not in the cache, Rights is sent as an empty string instead of a
                // permission string.
                data.Add("Rights", (role == null ? "" : WCClient.Code.PermissionHelper.GetOperatorPermissionString(role.permission)));
                // Selected is read when the data is sent. Changing it afterwards has no effect
                // until the page loads again.
                data.Add("Selected", (Selected));
                data.Add("SendShortCut", Config.UserSetting.SendShortCut);

                // The JSON is built on the pool thread. Only the script call is marshalled to the
                // UI thread, and only if the form still has a live handle.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new System.Action(() =>
                    {
                        this.ExecuteJavascript("loadAppData(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("webBrowser_OnLoadEnd:" + ex.ToString());
            }
        }

        private void OnewebBrowser_OnBeforeNewWindow(object sender, CfxOnBeforePopupEventArgs e)
        {
            /*
             * 所有新窗口都会弹出很不爽
             * 先用浏览器打开
             */
            try
            {
                // Returning true cancels the popup in CEF, so no new browser window is ever
                // created.
                e.SetReturnValue(true);

                // An empty target URL is dropped silently. Otherwise the URL is handed to
                // CheckData.OpenBrowser.
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {

                    WCClient.Code.Common.CheckData.OpenBrowser(e.TargetUrl);
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("webBrowser_OnBeforeNewWindow:" + ex.ToString());
            }
        }

        /// <summary>更新页面上工单数</summary>
        public void UpdateBadge()
        {
            try
            {
                int count1 = 0;//未处理的工单
                int count2 = 0;//公海的工单
                var data = new WCClient.Code.Data.WorkOrderData();
                // The counts come from two queries on the calling thread: one for the logged-in
                // operator and one for operator 0, the public pool.
                count1 = data.GetUntreatedCount(Config.OperatorID);
                count2 = data.GetUntreatedCount(0);
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    // The notification runs on the UI thread. If the form has no handle, the
                    // counts are computed but never delivered.
                    this.BeginInvoke(new Action(() =>
                    {
                        WCClient.Code.AppGlobal.UntreatedWONotify(count1, count2);
                    }));
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateBadge:" + ex.ToString());
            }
        }
        #endregion

    }
}
