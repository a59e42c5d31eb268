using System;
using System.Drawing;
using System.Windows.Forms;

using System.Runtime.InteropServices;

using Chromium;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Net.HtmlUI;
using System.Collections.Generic;
using WCClient.Code.Data;
using Newtonsoft.Json.Linq;
using Chromium.Remote;
using Newtonsoft.Json;
using Chromium.Event;

namespace WCClient.Forms
{
    public partial class frmWorkOrder : WinFormium
    {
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
            this.Load += new System.EventHandler(this.frmMessageMgr_Load);
            this.ResumeLayout(false);
        }
        private void frmMessageMgr_Load(object sender, EventArgs e)
        {
            if (WCClient.Code.AppGlobal.DevToolsEnabled())
            {
                // The dev-tools menu entry exists only when dev tools are enabled. WndProc reacts
                // to its command id alone.
                DevToolsSystemMenu.Attach(this);
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Base handling runs first, so system commands are still processed before the
            // dev-tools menu item is checked.
            base.WndProc(ref m);

            if (m.Msg == DevToolsSystemMenu.WM_SYSCOMMAND && m.WParam.ToInt32() == DevToolsSystemMenu.DevToolsCommandId)
            {
                this.Chromium.ShowDevTools(null);
            }
        }

        private void Chromium__OnBeforePopup(object sendoer, CfxOnBeforePopupEventArgs args)
        {
            try
            {
                // Returning true cancels Chromium's own popup. The target URL is opened with
                // CheckData.OpenBrowser instead, and an empty URL opens nothing.
                args.SetReturnValue(true);// do not execute popup again.

                var TargetUrl = args.TargetUrl;
                if (!string.IsNullOrEmpty(TargetUrl))
                {
                    CheckData.OpenBrowser(TargetUrl);
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("Chromium__OnBeforePopup" + ex.ToString());
            }
        }

        private void Chromium__OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                bool IsMain = e.Frame.IsMain;

                // Only the main frame's load pushes settings to the page, so subframe loads do not
                // resend them.
                if (!IsMain) return;
                // Cache and config reads run on a thread-pool thread through the delegate's
                // BeginInvoke, so the load-end handler returns at once. Exceptions there are
                // caught inside, not by the outer try.
                new Action(delegate
                {
                    try
                    {
                        JObject data = new JObject();

                        data.Add("accountId", WCClient.Code.Config.AccountID);
                        data.Add("operatorId", WCClient.Code.Config.OperatorID);
                        data.Add("operatorName", WCClient.Code.Config.OperatorName);
                        data.Add("groupId", WCClient.Code.Config.GroupID);
                        data.Add("ServerURL", WCClient.Code.Config.ServerURL);
                        data.Add("UploadApiURL", WCClient.Code.Config.UploadURL);
                        data.Add("faceAPIURL", WCClient.Code.Config.FaceURL);
                        data.Add("AvatarURL", WCClient.Code.Config.AvatarURL);
                        data.Add("MPHost", WCClient.Code.Config.MPHost);
                        data.Add("WeChatHost", WCClient.Code.Config.WeChatHost);
                        data.Add("avatar", WCClient.Code.Config.Avatar);
                        data.Add("sendShortCut", WCClient.Code.Config.UserSetting.SendShortCut);

                        var role = OperatorCacheManager.GetCacheModel<RoleItem>(DictionaryType.Role + "_" + WCClient.Code.Config.RoleID, "");

                        // The role cache key is the Role type plus "_" plus the operator's RoleID.
                        // A missing role gives an empty roledesc.
                        data.Add("roledesc", role == null ? "" : PermissionHelper.GetOperatorPermissionString(role.permission));

                        List<DictionaryItem> customfininshingreasons = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>("DictionaryType_" + (int)DictionaryType.FininshingReasonCategories, "");

                        // The "permission" field carries the finishing-reason category list and is
                        // null when the cache returns none.
                        data.Add("permission", customfininshingreasons == null ? null : JToken.FromObject(customfininshingreasons));

                        var gs = OperatorCacheManager.GetOperators();
                        data.Add("operatorlist", gs == null ? null : JToken.FromObject(gs));
                        var groupcaches = OperatorCacheManager.GetCacheList<OperatorGroupItem>(null, "");
                        data.Add("grouplist", groupcaches == null ? null : JToken.FromObject(groupcaches));
                        data.Add("CustomerFieldsName", WCClient.Code.Config.CustomerFieldsName);
                        data.Add("CustomerVisibleFields", WCClient.Code.Config.CustomerVisibleFields);

                        List<DictionaryItem> customvisiblefields = WCClient.Code.SettingCacheManager.GetCacheList<DictionaryItem>("DictionaryType_" + (int)DictionaryType.VisibleFields, "");
                        data.Add("VisibleFields", JToken.FromObject(customvisiblefields));

                        data.Add("selected", this.Selected);

                        // BeginInvoke throws on a form without a handle or one already disposed,
                        // so the page update is skipped in those cases.
                        if (this.IsHandleCreated && !this.IsDisposed)
                        {
                            this.BeginInvoke(new Action(() =>
                            {
                                // The serialized JObject is inlined as a JavaScript object
                                // literal, and the parse of its stringified form hands the page a
                                // plain copy of it. This runs through BeginInvoke so
                                // ExecuteJavascript is called on the UI thread.
                                this.ExecuteJavascript($"workorder.winform.exe =JSON.parse(JSON.stringify({JsonConvert.SerializeObject(data, Formatting.None)}));");
                            }));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        LogHelper.Log("Chromium__OnLoadEnd" + ex.ToString());
                    }
                }).BeginInvoke(null, null);
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("Chromium__OnLoadEnd" + ex.ToString());
            }
        }

        public void LoadOne(long id)
        {
            // Id 0 starts no background work.
            if (id == 0)
            {
                return;
            }
            try
            {
                new Action(() =>
                {
                    try
                    {
                        List<WorkOrderItem> items = null;
                        JObject data = new JObject();

                        items = new WorkOrderData().GetWorkOrderList("WorkOrderDetailInfo_" + id, null);
                        data.Add(Q6.K5.k17("\u317f\u1227\uf64f\ue95f\u8802\u5703\u5f00\u62a2\u2dae\u7ca6\ub5ab\u17d8\u426f\u87de\ue02c\u8eb7\uc5ab"), items == null ? null : JToken.FromObject(items));
                        data.Add(Q6.K5.k17("\u317f\u1227\uf64f\ue95f\u8802\u5703\u5f40\u02bb\u501e\u083d\ud67a\uee18\ud261"), id);
                        // The details are cached before the page is updated, so
                        // GetWorkOrderFromCache can return them. This call runs on the background
                        // thread.
                        this.UpdateToList(items);
                        if (this.IsHandleCreated && this.IsDisposed == false)
                        {
                            this.BeginInvoke(new Action(() =>
                            {
                                this.Chromium.Browser.MainFrame.ExecuteJavaScript(Q6.K5.k17("\u317f\u1227\uf64f\ue95f\u8802\u5703\u5f40\u02bb\u501e\u083d\ud67a\uee1f\ud214\ubcce\u0b2b\u4b46\u87ee\uee48\u8eb7\uc5ab") + Newtonsoft.Json.JsonConvert.SerializeObject(data, Newtonsoft.Json.Formatting.None, WCClient.Code.Consts.DateTimeConverter) + ")", "", 0);
                            }));
                        }
                    }
                    catch (System.Exception ex)
                    {
                        WCClient.Code.Common.LogHelper.Log($"LoadOne{ex.ToString()}");
                    }
                }).BeginInvoke(null, null);
            }
            catch (System.Exception ex)
            {

                WCClient.Code.Common.LogHelper.Log($"LoadOne{ex.ToString()}");
                
            }
        }

        public WorkOrderItem GetWorkOrderFromCache(long id)
        {
            try
            {
                // Any failed lookup is logged and yields null instead of throwing to the caller.
                return this.cachelist[id];
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log($"{Q6.K41.k58("\u0b8c\udedf\u4e42\uf1bd\u99ca\u78db\u5745\ud276\u32bc\u8f25\u7ba2\ub941\u4c7c\u78c3\ueb5c\u749d\ubaaa\ud0a8\u7d85\ue45b")}{ex.ToString()}");
            }
            return null;
        }

        public void UpdateToList(List<WorkOrderItem> list)
        {
            try
            {
                // A null or empty list leaves the cache unchanged.
                if (list == null || list.Count == 0) return;

                foreach (WorkOrderItem item in list)
                {
                    // Items with the same id overwrite earlier entries, so the last one in the
                    // list wins.
                    this.cachelist[item.id] = item;
                }
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log($"{Q6.K41.k58("\ub257\u5583\ub2aa\uc671\u0301\u7be6\u08b9\ud129\u4ed1\u4311\u3e33\u6d3b\u65f3\u3d12\u8f45\u6eb3\uac6c\u651c\u22f3\u89b5\uc43d\ud165\u5dbf")}{ex.ToString()}");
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
                WCClient.Code.Common.LogHelper.Log($"{Q6.K41.k58("\ub257\u5583\ub2aa\uc671\u0301\u7be6\u08b9\ud129\u4ed1\u4311\u3e33\u6d3b\u65f3\u3d12\u8f45\u6eb3\uac6c\u651c\u22f3\u89b5\uc43d\ud165\u5dbf")}{ex.ToString()}");
            }
        }

        public void UpdateSourceToList(WorkOrderSourceItem item)
        {
            try
            {

                if (item == null) return;
                cachesourcelist[item.id] = item;
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log($"{Q6.K41.k58("\u0b85\uca7f\u1506\ub8d7\u80de\u4d29\ua2e5\u4a0f\u2284\u4797\uedfc\ue2ad\ufcb3\ue725\u1422\ubde8\ubb9d\uc25b\u9cd3\ueb8d")}{ex.ToString()}");
            }
        }


        public WorkOrderSourceItem GetWorkOrderSourceFromCache(long id)
        {
            try
            {
                return this.cachesourcelist[id];
            }
            catch (Exception ex)
            {
                WCClient.Code.Common.LogHelper.Log($"{Q6.K41.k58("\u0b8c\udedf\u4e42\uf1bd\u99ca\u78db\u5745\ud276\u32bc\u8f25\u7edd\ucc3e\u5939\udd50\u5d43\u3fd0\u6351\u595d\u77b7\u6ab7\u0862\udc9e\ud036\u7fa1")}{ex.ToString()}");
            }
            return null;
        }


        public void UpdateBadge()
        {
            try
            {
                int count1 = 0, count2 = 0;

                var workOrderData = new WorkOrderData();
                // The first count is for the signed-in operator, the second for operator id 0.
                // UntreatedWONotify receives them in that order.
                count1 = workOrderData.GetUntreatedCount(Code.Config.OperatorID);
                count2 = workOrderData.GetUntreatedCount(0);

                // Both counts are read on the caller's thread. Only the notification is marshalled
                // to the UI thread.
                if (!this.IsDisposed && this.IsHandleCreated)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        WCClient.Code.AppGlobal.UntreatedWONotify(count1, count2);
                    }));
                }
            }
            catch (Exception ex)
            {
                Code.Common.LogHelper.Log($"{Q6.K41.k58("\ub257\u5593\ubbc0\uc784\u3d16\u7bf9\u0c9b\ueca5\uf06e\ud11b\u48b2\u6a60\u655e\u21be\u8b51\u7904\uf6e8\u940c\u9b92\ue8b8\u4a1d\ua905\ub1fc\ue849\u31ce\ucccb")}{ex.ToString()}");
            }
        }




        protected override void Dispose(bool disposing)
        {
            // FrmMessageMgr is disposed only on explicit disposal, before base.Dispose releases
            // the form.
            if (disposing && (FrmMessageMgr != null))
            {
                FrmMessageMgr.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
