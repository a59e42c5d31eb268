/*
 * Runs the work-order window, a Chromium-hosted form that feeds configuration and work-order data
 * to its web page as JSON embedded in script. Slow work (cache reads, data queries) runs on
 * background delegates. Results are marshalled back to the UI thread with BeginInvoke, but only
 * while the form's handle exists and the form is not disposed. Loaded work orders and work-order
 * sources are kept in two id-keyed collections, cachelist and cachesourcelist, so other code can
 * fetch them by id later. A middle-button double-click opens the browser's developer tools.
 */
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmWorkOrder : WinFormium
    {
        /// <summary>
        /// Handles a popup request from the page by opening the target address through
        /// CheckData.OpenBrowser instead of a new embedded browser window.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void btnServerURL_Click(object sender, Chromium.Event.CfxOnBeforePopupEventArgs args)
        {
            try
            {
                // Returning true from the before-popup callback tells CEF to cancel creating the
                // popup browser, so only the external open happens; an empty target address opens
                // nothing.
                args.SetReturnValue(true);
                if (!string.IsNullOrEmpty(args.TargetUrl)) CheckData.OpenBrowser(args.TargetUrl);
            }
            catch (Exception err)
            {
                LogHelper.Log(Res.Common + err.ToString());
            }
        }

        /// <summary>
        /// Fires once for each frame that finishes loading, including child frames such as the
        /// "detail" frame.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void chromium_LoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the main frame triggers the setup, so loading a child frame does not push
                // the configuration again.
                if (!e.Frame.IsMain) return;

                // AddScripts reads several caches, so it runs on a thread-pool thread and this
                // load callback returns at once; AddScripts marshals its own UI work back.
                new Action(AddScripts).BeginInvoke(null, null);
            }
            catch (Exception err)
            {
                LogHelper.Log(Res.SetRightMenu + err.ToString());
            }
        }

        /// <summary>
        /// 加载指定编号的工单
        /// </summary>
        /// <param name="id">工单编号</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void LoadOne(long id)
        {
            // Captured by the lambdas below so the background delegate and the UI callback refer
            // to this form.
            var self = this;

            try
            {
                // Id 0 is treated as "no work order": nothing is queried and the page is not
                // updated.
                if (id == 0) return;

                Action action = () =>
                {
                    List<WorkOrderItem> list = null;
                    try
                    {

                        JObject data = new JObject();

                        // The query condition is built by appending the numeric id to a resource
                        // prefix, so a call with id 42 queries with that prefix followed by "42".
                        list = (new WorkOrderData().GetWorkOrderList(Res.Where + id, null));

                        // A null result is sent as a JSON null rather than an empty array; the id
                        // is still sent, so the page learns which order was requested.
                        data["list"] = list == null ? null : JToken.FromObject(list);
                        data["id"] = id;

                        // Cached before the page is updated so later GetWorkOrderFromCache calls
                        // see the same data; a null or empty list leaves the cache unchanged.
                        self.UpdateToList(list);

                        // Skipping the BeginInvoke when the form is closed or has no handle keeps
                        // it from throwing after the window is gone.
                        if (self.IsHandleCreated && !self.IsDisposed)
                            self.BeginInvoke(new Action(() =>
                            {
                                // Only the "detail" child frame receives this script. Dates are
                                // serialized with Consts.DateTimeConverter, unlike the payload
                                // AddScripts sends.
                                self.Chromium.Browser.GetFrame("detail").ExecuteJavaScript(Res.Function + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, Consts.DateTimeConverter) + Res.OneWO);
                            })
                            );
                    }
                    catch (Exception err)
                    {
                        // Errors from the query or serialization happen on the background thread,
                        // so they are caught and logged here; the outer catch only sees failures
                        // while starting the delegate.
                        LogHelper.Log(Res.Data2 + Res.Middle + Res.Data + err.ToString());
                    }

                };
                // Returns immediately; the query, caching and page update happen later on a
                // thread-pool thread.
                action.BeginInvoke(null, null);
            }
            catch (Exception err)
            {
                LogHelper.Log(Res.Data2 + Res.Middle + Res.Data + err.ToString());
            }
        }

        /// <summary>
        /// Collects operator, server and cache settings into one JSON object and hands it to the
        /// page's script after each main-frame load.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddScripts()
        {
            var self = this;

            try
            {
                JObject data = new JObject();

                data["account_id"] = (WCClient.Code.Config.AccountID);
                data["operator_id"] = (WCClient.Code.Config.OperatorID);
                data["operator_name"] = (WCClient.Code.Config.OperatorName);
                data["group_id"] = (WCClient.Code.Config.GroupID);
                data["ip"] = WCClient.Code.Config.ServerURL;
                data["upload_url"] = WCClient.Code.Config.UploadURL;
                data["face_url"] = WCClient.Code.Config.FaceURL;
                data["avatar_url"] = WCClient.Code.Config.AvatarURL;
                data["mp_url"] = WCClient.Code.Config.MPHost;
                data["wx_url"] = WCClient.Code.Config.WeChatHost;
                data["avatar"] = WCClient.Code.Config.Avatar;
                data["sendshortcut"] = WCClient.Code.Config.UserSetting.SendShortCut;

                RoleItem role = WCClient.Code.OperatorCacheManager.GetCacheModel<RoleItem>(Res.Cache + WCClient.Code.Config.RoleID);
                // When the role is not cached, permission is sent as an empty string rather than
                // null.
                data["permission"] = role == null ? "" : WCClient.Code.PermissionHelper.GetOperatorPermissionString(role.permission);

                // The same local variable is reused below for a second dictionary list, read with
                // a different key suffix.
                List<DictionaryItem> list = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>(Res.AppID + "3");
                // Each missing cached list becomes a JSON null so the page receives every key even
                // when a cache is empty.
                data["work_type"] = list == null ? null : JToken.FromObject(list);

                List<SimpleOperatorItem> operators = WCClient.Code.OperatorCacheManager.GetOperators();
                data["operator_list"] = operators == null ? null : JToken.FromObject(operators);

                List<OperatorGroupItem> groups = WCClient.Code.OperatorCacheManager.GetCacheList<OperatorGroupItem>();
                data["group_list"] = groups == null ? null : JToken.FromObject(groups);
                data["customer_fields"] = (WCClient.Code.Config.CustomerFieldsName);
                data["customer_visible"] = (WCClient.Code.Config.CustomerVisibleFields);

                list = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>(Res.AppID + "4");
                data["create_source"] = list == null ? null : JToken.FromObject(list);
                // Selected is read on this background thread, at the moment the payload is built.
                data["selected"] = (Selected);

                // The payload is fully built off the UI thread, and only the script call is
                // marshalled, with the same handle and disposal check as LoadOne.
                if (self.IsHandleCreated && !self.IsDisposed)
                    self.BeginInvoke(new Action(() =>
                    {
                        // Runs in the form's browser rather than the "detail" frame.
                        self.ExecuteJavascript(Res.Function + JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None) + Res.Modal);
                    })
                    );

            }
            catch (Exception err)
            {
                LogHelper.Log(Res.SetRightMenu + err.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void frmWorkOrder_Load(object sender, EventArgs e)
        {
            // Only when AppGlobal.DevToolsEnabled returns true does the load handler do anything
            // more.
            if (!WCClient.Code.AppGlobal.DevToolsEnabled())
                return;

            Utility.ReleaseCapture(this);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // The base form handles every message first, so the extra check below never replaces
            // normal processing.
            base.WndProc(ref m);

            //截取鼠标中键的双击事件
            if (m.Msg == Utility.MidButtonDoubleClick)
            {
                // The message must match Utility.MidButtonDoubleClick and its WParam must equal
                // Utility.MiddleButton before the developer tools open.
                if ((int)m.WParam == Utility.MiddleButton)
                {
                    Chromium.ShowDevTools();
                }
            }
        }

        /// <summary>
        /// Returns the cached work order for an id; if the lookup throws, the error is logged and
        /// null is returned, so callers must handle null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorkOrderItem GetWorkOrderFromCache(long id)
        {
            try
            {
                return cachelist[id];
            }
            catch (Exception err)
            {
                LogHelper.Log(Res.Data2 + Res.Middle + Res.Data + err.ToString());
            }

            return (null);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateToList(List<WorkOrderItem> list)
        {
            try
            {
                // A null or empty list is ignored, leaving earlier cached entries intact.
                if (list == null || list.Count == 0) return;

                foreach (WorkOrderItem wo in list)
                {
                    // Entries are keyed by id, so a later item with an id already cached takes
                    // that slot in place of the earlier one.
                    this.cachelist[wo.id] = wo;
                }
            }
            catch (Exception err)
            {
                LogHelper.Log(Res.Data2 + Res.Data + err.ToString());
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateToList(WorkOrderItem item)
        {
            try
            {
                // A null item is ignored; otherwise the entry for its id is set or replaced.
                if (item == null) return;

                cachelist[item.id] = item;
            }
            catch (Exception err)
            {
                LogHelper.Log(Res.Data2 + Res.Data + err.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateSourceToList(WorkOrderSourceItem item)
        {
            try
            {
                if (item == null) return;

                // Source items live in their own collection, separate from the work orders, and
                // are keyed the same way.
                cachesourcelist[item.id] = item;
            }
            catch (Exception err)
            {
                LogHelper.Log(Res.Data2 + Res.Data + err.ToString());
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public WorkOrderSourceItem GetWorkOrderSourceFromCache(long id)
        {
            try
            {
                // Like GetWorkOrderFromCache, a failed lookup is logged and results in null.
                return cachesourcelist[id];
            }
            catch (Exception err)
            {
                LogHelper.Log(Res.Data2 + Res.Middle + Res.Data + err.ToString());
            }

            return (null);
        }

        /// <summary>
        /// Runs both count queries on the caller's thread, then hands the results to
        /// AppGlobal.UntreatedWONotify on the UI thread.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void UpdateBadge()
        {
            try
            {
                int count1 = 0, count2 = 0;

                var wodata = new WorkOrderData();
                // count1 is the untreated count for the current operator id; count2 below passes 0
                // as the operator id.
                count1 = wodata.GetUntreatedCount(WCClient.Code.Config.OperatorID);
                count2 = wodata.GetUntreatedCount(0);

                // The notification is skipped once the form is closed, so no UI update is queued
                // for a disposed window.
                if (this.IsHandleCreated && !this.IsDisposed)
                    this.BeginInvoke(new Action(() =>
                    {
                        WCClient.Code.AppGlobal.UntreatedWONotify(count1, count2);
                    }));
            }
            catch (Exception err)
            {
                LogHelper.Log(Res.Data2 + Res.Middle + Res.Data + err.ToString());
            }

        }

        /// <summary>
        /// Releases designer components only on an explicit dispose, then lets the base form
        /// release the browser and window.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets up a form that opens maximized and centered, cannot shrink below 1000 pixels wide,
        /// and wires Load to frmWorkOrder_Load.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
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
            this.Text = "frmWorkOrder";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.frmWorkOrder_Load);
            this.ResumeLayout(false);
        }
    }
}
