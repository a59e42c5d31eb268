/*
 * Hosts a Chromium page for work orders and connects it to local data and settings. Browser event
 * handlers send popups to CheckData.OpenBrowser, refuse drag-enter, and, once the main frame has
 * loaded, push the operator's configuration to the page through updateLocalConfig. LoadOne queries
 * a single order away from the UI thread, stores it in the id-keyed cachelist, then calls loadOne
 * in the "workorder" frame. The cache getters and the Update methods share cachelist and
 * cachesourcelist. Background work checks IsHandleCreated and IsDisposed before marshalling back
 * with BeginInvoke, so a closed form is never invoked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using WCClient.Properties;
using Chromium.Remote.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    public partial class frmWorkOrder : Net.HtmlUI.WinFormium
    {
        /// <summary>
        /// Standard designer pattern: the components container is released only on an explicit
        /// dispose, never from a finalizer, and the base form is always disposed afterwards.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// MinimumSize has a height of 0, so only the width is limited, to 1000 pixels. The form
        /// opens maximized, and the Load event wires up the DevTools hook.
        /// </summary>
        private void InitializeComponent()
        {
            SuspendLayout();
            // 
            // frmWorkOrder
            // 
            AutoScaleDimensions = new SizeF(8F, 15F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(1002, 713);
            Location = new Point(0, 0);
            MinimumSize = new Size(1000, 0);
            Name = "frmWorkOrder";
            StartPosition = FormStartPosition.CenterScreen;
            WindowState = FormWindowState.Maximized;
            Load += new System.EventHandler(this.frmWorkOrder_Load);
            Text = "frmWorkOrder";
            ResumeLayout(false);

        }

        private void Browser_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs args)
        {
            try
            {
                // Returning true cancels the popup, so Chromium never opens a window of its own. A
                // non-empty target URL is passed to CheckData.OpenBrowser instead.
                args.SetReturnValue(true);

                if (!string.IsNullOrEmpty(args.TargetUrl))
                {
                    CheckData.OpenBrowser(args.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_e + ex.ToString());
            }
        }

        private void Browser_OnDragEnter(object sender, CfxOnDragEnterEventArgs args)
        {
            // Returning true cancels the drag, so nothing dragged onto the page is accepted.
            args.SetReturnValue(true);
        }

        private void bs_LoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframes fire LoadEnd as well. Without this check, every frame load would
                // resend the configuration.
                if (!e.Frame.IsMain)
                {
                    return;
                }
                // Runs refreshPage asynchronously on a thread-pool thread. refreshPage marshals
                // back to the UI thread itself.
                new System.Action(refreshPage).BeginInvoke(null, null);
            }
            catch (System.Exception ex)
            {
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_f + ex.ToString());
            }
        }

        public void LoadOne(long id)
        {
            try
            {
                // An id of 0 is treated as "no order" and does nothing.
                if (id == 0) return;
                new System.Action(() =>
                {
                    try
                    {
                        List<WorkOrderItem> list = null;
                        var data = new JObject();
                        // The filter text is built from the id. For example, id 42 gives "id=42".
                        list = new WorkOrderData().GetWorkOrderList("id=" + id, (string)null);
                        // A null result is sent to the page as JSON null under "list".
                        data.Add("list", list == null ? null : JToken.FromObject(list));
                        data.Add("id", id);
                        // The cache is updated before the handle check, so it is filled even if
                        // the form closes while the query runs.
                        UpdateToList(list);
                        // BeginInvoke would fail on a form without a handle or one that has been
                        // disposed.
                        if (!IsHandleCreated || IsDisposed) return;
                        BeginInvoke(new System.Action(() =>
                        {
                            // Serialized with Consts.DateTimeConverter. For id 42 the call looks
                            // like loadOne({"list":[...],"id":42}).
                            Chromium.Browser.GetFrame("workorder").ExecuteJavaScript("loadOne(" + JsonConvert.SerializeObject(data, Formatting.None, new JsonConverter[] { Consts.DateTimeConverter }) + ")");
                        }));
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log(Resources.WorkOrder_frmWorkOrder_g + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch(Exception ex)
            {
                // Catches only failures to start the delegate. Errors inside it are logged by the
                // inner catch.
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_g + ex.ToString());
            }
        }

        private void frmWorkOrder_Load(object sender, System.EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                // The DevTools message is handled in WndProc only after this registration has run.
                WindowMessage.Instance.RegisterForm(this);
            }

        }

        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // The message is first processed normally. It opens DevTools only when both the
            // message id and the WParam match the registered values.
            if (m.Msg == WindowMessage.Instance.DevToolsMessage && ((int)m.WParam) == WindowMessage.Instance.DevToolsWParam)
            {
                Chromium.ShowDevTools(null);
            }
        }

        public WorkOrderItem GetWorkOrderFromCache(long id)
        {
            try
            {
                // If the indexer throws, for example on a missing id, the exception is logged and
                // null is returned.
                return cachelist[id];
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_i + ex.ToString());
                return null;
            }
        }

        public void UpdateToList(List<WorkOrderItem> list)
        {
            try
            {
                // A null or empty list is a no-op.
                if (list == null || list.Count == 0) return;
                foreach (var l in list)
                {
                    // Assigning through the indexer lets a duplicate id overwrite the earlier
                    // entry, so the last item in the list wins.
                    cachelist[l.id] = l;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_j + ex.ToString());
            }
        }

        public void UpdateToList(WorkOrderItem item)
        {

            try
            {
                if (item == null) return;
                this.cachelist[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_j + ex.ToString());
            }
        }

        public void UpdateSourceToList(WorkOrderSourceItem item)
        {
            try
            {
                if (item == null) return;
                this.cachesourcelist[item.id] = item;
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_k + ex.ToString());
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
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_l + ex.ToString());
                return null;
            }
        }


        /// <summary>
        /// Both counts are queried on the calling thread. Only the notification is marshalled to
        /// the UI thread.
        /// </summary>
        public void UpdateBadge()
        {
            try
            {
                var count1 = 0;
                var count2 = 0;
                var dal = new WorkOrderData();
                count1 = dal.GetUntreatedCount(Config.OperatorID);
                // The same query is run with operator 0L, which supplies the second count.
                count2 = dal.GetUntreatedCount(0L);
                if (!IsHandleCreated || IsDisposed) return;
                this.BeginInvoke(new System.Action(() =>
                {
                    AppGlobal.UntreatedWONotify(count1, count2);
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_h + ex.ToString());
            }
        }

        private void refreshPage()
        {
            try
            {
                // A dynamic JObject turns each assignment below into a JSON property of the same
                // name.
                dynamic data = new Newtonsoft.Json.Linq.JObject();
                data.accountid = Config.AccountID;
                data.operatorID = Config.OperatorID;
                data.operatorName = Config.OperatorName;
                data.groupId = Config.GroupID;
                data.server = Config.ServerURL;
                data.uploadUrl = Config.UploadURL;
                data.faceUrl = Config.FaceURL;
                data.avatarUrl = Config.AvatarURL;
                data.weacc = Config.MPHost;
                data.wechatHost = Config.WeChatHost;
                data.avatar = Config.Avatar;
                data.ui_submit = Config.UserSetting.SendShortCut;
                // The role is looked up under the key "role_" plus RoleID. If no role is cached,
                // rights becomes an empty string.
                var role = OperatorCacheManager.GetCacheModel<RoleItem>("role_" + Config.RoleID, "");
                data.rights = role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission);
                // The dictionary cache keys are built by concatenation, giving "dictionary_3" here
                // and "dictionary_4" further down.
                var customerFields = SettingCacheManager.GetCacheList<DictionaryItem>("dictionary_" + 3, "");
                data.customerFields = customerFields == null ? null : JToken.FromObject(customerFields);
                var operators = OperatorCacheManager.GetOperators();
                data.operators = operators == null ? null : JToken.FromObject(operators);
                var groups = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                data.groupIds = groups == null ? null : JToken.FromObject(groups);
                data.tracktypes = Config.CustomerFieldsName;
                data.customerVisibleFields = Config.CustomerVisibleFields;
                var customerFieldsName = SettingCacheManager.GetCacheList<DictionaryItem>("dictionary_" + 4, "");
                data.customerFieldsName = customerFieldsName == null ? null : JToken.FromObject(customerFieldsName);
                // The current Selected value is sent as well, so the page receives it on every
                // main-frame reload.
                data.selected = Selected;
                if (!IsHandleCreated || IsDisposed) return;
                this.BeginInvoke(new System.Action(() =>
                {
                    // The form's ExecuteJavascript is used here, unlike LoadOne, which calls into
                    // the frame named "workorder".
                    this.ExecuteJavascript("updateLocalConfig(" + JsonConvert.SerializeObject(data, Formatting.None) + ")");
                }));
            }
            catch (Exception ex)
            {
                LogHelper.Log(Resources.WorkOrder_frmWorkOrder_f + ex.ToString());
            }
        }
    }
}
