/*
 * Sets up the window that hosts the embedded Chromium page for work orders, and moves work order
 * data between background threads, in-memory caches and page script. When the main frame finishes
 * loading, page setup data is built off the UI thread; LoadOne fetches one work order by id,
 * stores it in the cache and passes it as JSON to the page's loadWorkOrder function. Each
 * background path returns to the UI thread through BeginInvoke, and only after checking that the
 * form has a handle and is not disposed. Popups are cancelled and their targets opened in the
 * system browser, and a system command opens developer tools.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.Remote.Event;

using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Forms
{
    public partial class frmWorkOrder : WinFormium
    {
        #region 初始化界面
        private void ___initface()
        {
            // Layout is suspended until ResumeLayout(false) below, so the size, position and state
            // changes do not trigger a layout pass one by one.
            this.SuspendLayout();
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            // The form starts maximized, so this 1002x713 size is the one restored from maximized;
            // a minimum height of 0 leaves only the width constrained, to at least 1000.
            this.ClientSize = new System.Drawing.Size(1002, 713);
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimumSize = new System.Drawing.Size(1000, 0);
            this.Name = "名片盒子";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "名片盒子";
            this.WindowState = FormWindowState.Maximized;

            //处理首次加载
            this.Load += new System.EventHandler(this.formLoad);
            this.ResumeLayout(false);
        }
        #endregion

        private void chromium_BeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                //取消新窗口,打开系统浏览器
                e.SetReturnValue(true);
                // SetReturnValue(true) has already cancelled the popup, so an empty target URL
                // ends with nothing opened at all.
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    WCClient.Code.Common.CheckData.OpenBrowser(e.TargetUrl);
                }
            }
            catch (Exception err)
            {
                WCClient.Code.Common.LogHelper.Log("----chrome webbrower error:" + err.ToString());
            }
        }

        /// <summary>
        /// 页面加载完成事件
        /// </summary>
        private void chromium_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Frames inside the page raise LoadEnd as well; only the main frame's load starts
                // ___loadviewdata, on a thread-pool thread so the cache reads do not block the UI
                // thread.
                if (!e.Frame.IsMain)
                    return;

                //异步请求
                new Action(___loadviewdata).BeginInvoke(null, null);
            }
            catch (Exception err)
            {
                WCClient.Code.Common.LogHelper.Log("----chrome webbrower error:" + err.ToString());
            }
        }

        #region 完全绑定
        public void LoadOne(long id)
        {
            try
            {
                //获取工单关联的数据
                if (id == 0)
                {
                    // An id of 0 returns before any query, so the page's loadWorkOrder is not
                    // called.
                    return;
                }

                // The fetch runs on a thread-pool thread; the outer try only covers starting the
                // delegate, so errors during the query are caught and logged by the inner try.
                new Action(() =>
                {
                    List<WorkOrderItem> list = null;
                    try
                    {
                        JObject data = new JObject();
                        // The filter is built from the id, e.g. id 42 gives "id=42".
                        list = new WorkOrderData().GetWorkOrderList("id=" + id, null);
                        // A null list is sent as a JSON null rather than omitted, so the payload
                        // always has both "list" and "id".
                        data.Add("list", list == null ? (JToken)null : JToken.FromObject(list));
                        data.Add("id", id);
                        // The cache is updated before the form check, so GetWorkOrderFromCache
                        // sees the fetched item even if the form has closed meanwhile.
                        UpdateToList(list);

                        if (!this.IsHandleCreated || this.IsDisposed) return;
                        this.BeginInvoke(new Action(() =>
                        {
                            // The payload is serialized with Consts.DateTimeConverter, then
                            // wrapped as a single-quoted script string literal, e.g.
                            // loadWorkOrder('{"id":42,...}'), so the page receives a string rather
                            // than an object.
                            string json = JsonConvert.SerializeObject(data, Formatting.None, Consts.DateTimeConverter);
                            this.Chromium.Browser.GetFrame("main").ExecuteJavaScript("loadWorkOrder(" + JsonConvert.ToString(json, '\'') + ");");
                        }));
                    }
                    catch (Exception err)
                    {
                        WCClient.Code.Common.LogHelper.Log("----优采云采集器错误:" + err.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception err)
            {
                WCClient.Code.Common.LogHelper.Log("----优采云采集器错误:" + err.ToString());
            }
        }
        #endregion
        #region 开发者工具
        private void formLoad(object sender, EventArgs e)
        {
            // Developer tools are enabled only when AppGlobal.DevToolsEnabled() allows it.
            if (AppGlobal.DevToolsEnabled())
            {
                WindowApi.EnableDevtools(this);
            }
        }
        #endregion
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Default message handling runs first; a system command whose WParam equals
            // SC_DEVTOOLS then opens the Chromium developer tools.
            if (m.Msg == WindowApi.WM_SYSCOMMAND && (int)m.WParam == WindowApi.SC_DEVTOOLS)
            {
                Chromium.ShowDevTools();
            }
        }

        public WorkOrderItem GetWorkOrderFromCache(long id)
        {
            try
            {
                // Any exception from the cache lookup is logged and turned into null, so callers
                // must check for null.
                return cachelist[id];
            }
            catch (Exception ex)
            {
                LogHelper.Log("-----" + ex.ToString());
                return null;
            }
        }
        public void UpdateToList(List<WorkOrderItem> list)
        {
            try
            {
                // A null or empty list is a no-op.
                if (list == null || list.Count == 0) return;
                foreach (WorkOrderItem item in list)
                {
                    // Assignment by id overwrites an existing entry, so if an id repeats in the
                    // list the later item is kept.
                    cachelist[item.id] = item;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("-----UpdateToList 发生异常:" + ex.ToString());
            }
        }
        public void UpdateToList(WorkOrderItem item)
        {
            try
            {
                if (item == null) return;
                // Replaces any cached item with the same id.
                cachelist[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log("-----UpdateToList 发生异常:" + ex.ToString());
            }
        }
        public void UpdateSourceToList(WorkOrderSourceItem item)
        {
            try
            {
                if (item == null) return;
                // Kept in cachesourcelist, apart from the work order cache, by the item's own id.
                cachesourcelist[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log("-----UpdateSourceToList 发生异常:" + ex.ToString());
            }
        }
        public WorkOrderSourceItem GetWorkOrderSourceFromCache(long id)
        {
            try
            {
                // As with work orders, failure is logged and returns null.
                return cachesourcelist[id];
            }
            catch (Exception ex)
            {
                LogHelper.Log("-----GetWorkOrderSourceFromCache 发生异常:" + ex.ToString());
                return null;
            }
        }
        /// <summary>
        /// 标题提示
        /// </summary>
        public void UpdateBadge()
        {
            try
            {
                WorkOrderData data = new WorkOrderData();
                // Both counts are queried on the calling thread: first for Config.OperatorID, then
                // the same query with 0; only the notification is marshalled to the UI thread.
                int count1 = data.GetUntreatedCount(Config.OperatorID);
                int count2 = data.GetUntreatedCount(0); 
                if (this.IsDisposed || !this.IsHandleCreated) return;
                this.BeginInvoke(new Action(() =>
                    {
                        AppGlobal.UntreatedWONotify(count1, count2);
                    }));
            }
            catch (Exception err)
            {
                LogHelper.Log("-----未处理工单提示错误:" + err.ToString());
            }
        }
        protected override void Dispose(bool disposing)
        {
            // Child components are released only on an explicit Dispose, not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
