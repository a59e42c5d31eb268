/*
 * Hosts a Chromium page in a WinFormium form and handles its browser events. Resource requests
 * continue, pop-ups are cancelled and their URL passed to CheckData.OpenBrowser, and after loading
 * the page receives a global JavaScript object named info holding account, server and permission
 * settings.
 */
using Chromium.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Common;

namespace WCClient.Forms
{
	//导航新闻
	public partial class frmNews:Net.HtmlUI.WinFormium
	{
		//请求之前拦截
        private void Chromium_OnBeforeResourceLoad(object sender, Chromium.Event.CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
				// Passing true grants the pending request; a failure here is only logged.
				e.Callback.Continue(true);
            }
            catch(Exception ex)
            {
                LogHelper.Log("Chromium_OnBeforeResourceLoad:"+ex.ToString());
            }
        }
        //请求建立新弹出窗口之前调用。设置为True取消弹出窗口，设置为False.允许创建
        private void Chromium_OnBeforePopup(object sender, Chromium.Event.CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Set before the URL check, so the pop-up is cancelled even when TargetUrl is
                // empty.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl))
                    CheckData.OpenBrowser(e.TargetUrl);
            }
            catch(Exception ex)
            {
                LogHelper.Log("Chromium_OnBeforePopup:"+ex.ToString());
            }
        }
        private void SetPageInfo()
        {
            var obj = new JObject();
            obj.Add("fileurl", AppInfo.AppTitle);
            obj.Add("accountId", Config.AccountID);
            obj.Add("operatorID", Config.OperatorID);
            obj.Add("operator", Config.OperatorName);
            obj.Add("groupid", Config.GroupID);
            obj.Add("shereDynamiceUrl", Config.ServerURL);
            obj.Add("imageurl", Config.UploadURL);
            obj.Add("servertabletsuper", Config.FaceURL);
            obj.Add("cleanLoginFileClient", Config.AvatarURL);
            obj.Add("stayAvatar", Config.Avatar);
            obj.Add("mp", Config.MPHost);
            obj.Add("host", Config.WeChatHost);
            // The cache key is Config.Roles followed by Config.RoleID; a missing entry gives an
            // empty roleid.
            RoleItem roleItem = OperatorCacheManager.GetCacheModel<RoleItem>(Config.Roles + Config.RoleID, "");
            obj.Add("roleid", roleItem == null ? "" : PermissionHelper.GetOperatorPermissionString(roleItem.permission));
            // Produces one statement such as var info={"fileurl":...}; defining a global variable
            // in the page.
            var script = $"var info={JsonConvert.SerializeObject(obj, Formatting.None)};";
            this.ExecuteJavascript(script);
        }
        private void BrowserMail_LoadEnd(object sender, Chromium.Event.CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Runs on each load-end event, so info is redefined after every load.
                SetPageInfo();
            }
            catch(Exception ex)
            {
                LogHelper.Log("BrowserMail_LoadEnd:"+ex.ToString());
            }
        }
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            // Only F12 key-downs delivered to this form's window open the tools.
            if (m.Msg == NativeMethods.WM_KEYDOWN && m.WParam.ToInt32()== NativeMethods.VK_F12)
            {
                Chromium.ShowDevTools();
            }
        }
        private void frmNews_Shown(object sender, EventArgs e)
        {
            // Window positioning happens only when developer tools are enabled.
            if(!AppGlobal.DevToolsEnabled())
            {
                return;
            }
            //设置窗口的位置
            NativeMethods.SetWindowPosition(this);
        }
        private void RoomBrowser_OnDragEnter(object sender, CfxOnDragEnterEventArgs args)
        {
            // Returning true cancels the drag.
            args.SetReturnValue(true);
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                    components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Load is wired to frmNews_Shown, so that handler runs on load, before the form is first
        /// shown.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmNews));
            this.SuspendLayout();
            // 
            // frmNews
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmNews";
            this.Load += new System.EventHandler(this.frmNews_Shown);
            this.ResumeLayout(false);

        }
	}
}
