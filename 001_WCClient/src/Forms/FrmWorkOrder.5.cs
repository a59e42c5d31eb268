/*
 * Feeds work-order data from the database and the cache managers into an embedded Chromium page,
 * and keeps two in-memory caches of work orders and their sources keyed by id. When the main frame
 * finishes loading, LoadAll runs on a background delegate and pushes account settings,
 * permissions, dictionaries and operator lists to the page through a getdata call marshalled back
 * to the UI thread. LoadOne does the same for a single record and also stores it in the cache. The
 * Update and Get methods write and read cachelist and cachesourcelist, and UpdateBadge counts
 * untreated orders for the badge notification. Background work checks the window handle before
 * BeginInvoke and logs exceptions instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Chromium;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Properties;

namespace WCClient.Forms
{
    /// <summary>
    /// 工单显示页面
    /// </summary>
    public partial class frmWorkOrder : Net.HtmlUI.WinFormium
    {
        public void LoadOne(long id)
        {
            try
            {
                // An id of 0 is ignored: no query runs and nothing is sent to the page.
                if (id == 0)
                    return;
                // The query and serialization run on a thread-pool thread through the delegate's
                // BeginInvoke, so the caller is not blocked. No EndInvoke is called, so exceptions
                // are caught and logged inside the delegate.
                new Action(() =>
                {
                    try
                    {
                        List<WorkOrderItem> list = null;
                        JObject jObj = new JObject();
                        // The filter text is built from the id, so for id 42 the condition passed
                        // is "and id=42".
                        list = new WorkOrderData().GetWorkOrderList("and id=" + id, null);
                        // A null result is sent to the page as JSON null rather than as an empty
                        // array.
                        jObj.Add("list", list == null ? null : JToken.FromObject(list));
                        jObj.Add("selectid", (JToken)id);
                        // Fetched rows are written to cachelist before the page receives them, so
                        // GetWorkOrderFromCache can already find them.
                        UpdateToList(list);
                        // The form may have closed while the query ran. BeginInvoke needs a live
                        // handle, so the work stops here instead of throwing.
                        if (!IsHandleCreated || IsDisposed)
                            return;
                        BeginInvoke(new Action(() =>
                        {
                            // Produces getdata('data', <json>, null) in the frame named
                            // "workorder". Dates are serialized with the shared DateTimeConverter.
                            Chromium.Browser.GetFrame("workorder").ExecuteJavaScript(string.Format("getdata('{0}',{1},{2});", "data", JsonConvert.SerializeObject(jObj, Formatting.None, new JsonConverter[] { Code.Consts.DateTimeConverter }), "null"));
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("工单显示用单条数据异常：" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                // This catch only covers starting the background delegate.
                LogHelper.Log("工单显示用单条数据异常：" + ex.ToString());
            }
        }

        private void LoadAll()
        {
            try
            {
                JObject data = new JObject();

                #region 其他属性
                data.Add("accountID", (JToken)Code.Config.AccountID);
                data.Add("operatorID", (JToken)Code.Config.OperatorID);
                data.Add("operatorName", (JToken)Code.Config.OperatorName);
                data.Add("groupid", (JToken)Code.Config.GroupID);
                data.Add("serverurl", (JToken)Code.Config.ServerURL);
                data.Add("filetypes", (JToken)(Code.Config.UploadURL));
                data.Add("faceurl", (JToken)(Code.Config.FaceURL));
                data.Add("avatarurl", (JToken)(Code.Config.AvatarURL));
                data.Add("mphost", (JToken)Code.Config.MPHost);
                data.Add("wechathost", (JToken)Code.Config.WeChatHost);
                data.Add("avatar", (JToken)Code.Config.Avatar);
                data.Add("sendshortcut", (JToken)Code.Config.UserSetting.SendShortCut);
                // If no role is cached for the current RoleID, operatorlimit is sent as an empty
                // string instead of a permission string.
                var role = OperatorCacheManager.GetCacheModel<RoleItem>("id=" + Code.Config.RoleID, "");
                data.Add("operatorlimit", (JToken)(role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission)));
                // Entries of dictionary 3 go out as dictionary_addr and entries of dictionary 4 as
                // dictionary_sourcetype. A missing list is sent as null.
                List<DictionaryItem> dictionary = SettingCacheManager.GetCacheList<DictionaryItem>("dictionaryid=" + 3, "");
                data.Add("dictionary_addr", dictionary == null ? null : JToken.FromObject(dictionary));
                var operators = OperatorCacheManager.GetOperators();
                data.Add("operators", operators == null ? null : JToken.FromObject(operators));
                var operatorlist = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                data.Add("grouplist", operatorlist == null ? null : JToken.FromObject(operatorlist));
                data.Add("customerfieldsname", (JToken)Code.Config.CustomerFieldsName);
                data.Add("customervisiblefields", (JToken)Code.Config.CustomerVisibleFields);
                List<DictionaryItem> dictionary2 = SettingCacheManager.GetCacheList<DictionaryItem>("dictionaryid=" + 4, "");
                data.Add("dictionary_sourcetype", dictionary2 == null ? null : JToken.FromObject(dictionary2));
                data.Add("selected", (JToken)Selected);
                #endregion

                if (!IsHandleCreated || IsDisposed)
                    return;
                BeginInvoke(new Action(() =>
                {
                    // Unlike LoadOne, this payload uses no date converter and runs on the main
                    // page, producing getdata('attribute', <json>, null).
                    ExecuteJavascript(string.Format("getdata('{0}',{1},{2});", "attribute", JsonConvert.SerializeObject(data, Formatting.None), "null"));
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单显示页面加载异常：" + ex.ToString());
            }
        }

        private void frmWorkOrder_Load(object sender, EventArgs e)
        {
            // The developer tools item is added to the system menu only when
            // AppGlobal.DevToolsEnabled is true. WndProc handles its command.
            if (AppGlobal.DevToolsEnabled())
                SystemMenuHelper.AppendDevToolsItem(this);
        }

        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so normal system commands still work. Only IDM_DEVTOOLS
            // gets extra handling.
            base.WndProc(ref m);
            if (m.Msg == SystemMenuHelper.WM_SYSCOMMAND && (int)m.WParam == SystemMenuHelper.IDM_DEVTOOLS)
            {
                Chromium.ShowDevTools();
            }
        }

        public WorkOrderItem GetWorkOrderFromCache(long id)
        {
            try
            {
                // The dictionary indexer throws for an unknown id. The catch turns that into a
                // logged error and a null result.
                return cachelist[id];
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单显示从缓存加载工单异常：" + ex.ToString());
                return null;
            }
        }

        public void UpdateToList(List<WorkOrderItem> list)
        {
            try
            {
                // A null or empty list leaves the cache unchanged.
                if (list == null || list.Count == 0) return;
                foreach (WorkOrderItem item in list)
                {
                    // A duplicate id overwrites the earlier entry, so the last row with that id
                    // wins.
                    cachelist[item.id] = item;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单显示更新进缓存：" + ex.ToString());
            }
        }

        public void UpdateToList(WorkOrderItem item)
        {
            try
            {
                if (item == null) return;
                cachelist[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单显示更新进缓存：" + ex.ToString());
            }
        }

        public void UpdateSourceToList(WorkOrderSourceItem item)
        {
            try
            {
                if (item == null) return;
                // Same keyed overwrite as UpdateToList, but into the separate cache of source
                // items.
                cachesourcelist[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单显示更新进缓存2：" + ex.ToString());
            }
        }

        public WorkOrderSourceItem GetWorkOrderSourceFromCache(long id)
        {
            try
            {
                return cachesourcelist[id];
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单显示从缓存加载关联工单异常：" + ex.ToString());
                return null;
            }
        }

        public void UpdateBadge()
        {
            try
            {
                int count1 = 0, count2 = 0;
                WorkOrderData data = new WorkOrderData();
                // Both counts are queried on the calling thread. count1 is for the current
                // operator; count2 passes 0 as the operator id.
                count1 = data.GetUntreatedCount(Code.Config.OperatorID);
                count2 = data.GetUntreatedCount(0);
                if (!IsHandleCreated || IsDisposed)
                    return;
                //角标更新
                BeginInvoke(new Action(() =>
                {
                    // The counts are captured by the closure and applied on the UI thread.
                    AppGlobal.UntreatedWONotify(count1, count2);
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log("角标更新异常：" + ex.ToString());
            }
        }

        private void Browser_LoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Frames other than the main one also raise LoadEnd. Filtering them out means
                // LoadAll runs once per main page load.
                if (!e.Frame.IsMain) return;
                // LoadAll runs on a background delegate so the cache reads do not block the
                // browser callback.
                new Action(LoadAll).BeginInvoke(null, null);
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单显示页面加载异常：" + ex.ToString());
            }
        }

        private void Browser_BeforePopup(object sender, Chromium.Event.CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true cancels Chromium's own popup. A non-empty target URL is handed to
                // CheckData.OpenBrowser, and an empty one is dropped.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    CheckData.OpenBrowser(e.TargetUrl);
                    return;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("工单显示打开新窗口异常：" + ex.ToString());
            }
        }

        protected override void Dispose(bool disposing)
        {
            // Designer components are released before the base form disposes the browser host.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The form opens maximized and centred, with a minimum width of 1000. frmWorkOrder_Load is
        /// wired here, so the dev-tools menu item depends on this setup running.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1002, 713);
            this.Location = new System.Drawing.Point(0, 0);
            this.MinimumSize = new System.Drawing.Size(1000, 0);
            this.Name = "frmWorkOrder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmWorkOrder";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmWorkOrder_Load);
            this.ResumeLayout(false);
        }
    }
}
