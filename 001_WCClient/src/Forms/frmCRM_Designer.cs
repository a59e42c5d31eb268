/*
 * Sets up the form's layout and handles its browser callbacks. InitializeComponent sizes and
 * maximizes the window and attaches frmCRM_Load. The load-end handler gathers account, server,
 * permission and dictionary settings into one JSON object and passes it to the page's initFace
 * function. The popup handler keeps links out of new browser windows.
 */
using System;
using System.Collections.Generic;
using Chromium.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmCRM
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            // Only the managed dispose path releases components; the base call runs in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 753);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            //设置最小尺寸
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = "frmCRM";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmCRM";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += frmCRM_Load;
            this.ResumeLayout(false);
        }
        private void LifeSpanHandler_OnBeforePopup(object g, CfxOnBeforePopupEventArgs args)
        {
            try
            {
                // Returning true cancels the popup in the embedded browser. If there is a target
                // URL, CheckData.OpenBrowser opens it instead.
                args.SetReturnValue(true);
                if (!string.IsNullOrEmpty(args.TargetUrl))
                {
                    CheckData.OpenBrowser(args.TargetUrl);
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("禁止空白" + e.ToString());
            }
        }
        /// <summary>
        /// 加载完
        /// </summary>
        private void LoadHandler_OnLoadEnd(object g, CfxOnLoadEndEventArgs v)
        {
            try
            {
                JObject objData = new JObject();

                objData.Add("appTitle", Properties.Resources.AppTitle);
                //加载用户信息
                objData.Add("accountid", Config.AccountID);
                objData.Add("operaid", Config.OperatorID);
                objData.Add("opername", Config.OperatorName);
                objData.Add("groupid", Config.GroupID);

                objData.Add("baseUrl", Config.ServerURL);
                objData.Add("ServerImagePath", Config.UploadURL);
                objData.Add("FaceDetectImagePath", Config.FaceURL);//人脸识别图片路径
                objData.Add("FaceImagePath", Config.AvatarURL);

                objData.Add("mpHost", Config.MPHost);
                objData.Add("weChatHost", Config.WeChatHost);
                objData.Add("avatar", Config.Avatar);

                // The role is read from the operator cache under the key "Role" plus the role id.
                // If it is not cached, the page gets an empty permission string.
                RoleItem ri = OperatorCacheManager.GetCacheModel<RoleItem>("Role" + Config.RoleID, "");

                objData.Add("permission", ri == null ? "" : PermissionHelper.GetOperatorPermissionString(ri.permission));

                objData.Add("customVisibleFields", Config.CustomerVisibleFields);
                objData.Add("CustomFieldsName", Config.CustomerFieldsName);

                // Dictionary entries are read from the settings cache under the key "Dictionary4"
                // and sent to the page as the job list.
                List<DictionaryItem> dictionaryList = SettingCacheManager.GetCacheList<DictionaryItem>("Dictionary" + 4, "");
                objData.Add("job", Newtonsoft.Json.Linq.JToken.FromObject(dictionaryList));

                this.ExecuteJavascript("initFace(" + JsonConvert.SerializeObject(objData, Formatting.None) + ")");
            }
            catch (Exception err)
            {
                WCClient.Code.Common.LogHelper.Log("页面加载错误：" + err.ToString());
            }
        }

        private void frmCRM_Load(object g, EventArgs v)
        {
            if (Config.AccountID == 100000 || Config.AccountID == 100005 || Config.AccountID == 100162)
            {
                FWinConfig.DisposChromiumWebBrowser(this);
            }
        }
    }
}
