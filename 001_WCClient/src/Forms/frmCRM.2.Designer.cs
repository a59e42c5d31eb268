using System;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Net.HtmlUI;
using WCClient.Code.Models;
using WCClient.Code;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code.Data;
using WCClient.Code.Common;
using WCClient.Resources;
using ChromeUI;
using System.Drawing;
using WCClient.Code.Models.RabbitMQ;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using WCClient.Code.Enum;

namespace WCClient.Forms
{
    public partial class frmCRM : WinFormium
    {
        #region 框架
        /// <summary>
        /// 对LoadHandler的OnLoadEnd事件进行事件绑定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void Chromium_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                var jdata = new JObject();
                jdata.Add(LookupString(3378), AppConfiguration.AppSettings.AppTitle);
                jdata.Add(LookupString(2980), WCClient.Code.Config.AccountID);
                jdata.Add("OperatorID", WCClient.Code.Config.OperatorID);
                jdata.Add("OperatorName", WCClient.Code.Config.OperatorName);
                jdata.Add("GroupID", WCClient.Code.Config.GroupID);
                jdata.Add("ServerURL", WCClient.Code.Config.ServerURL);
                jdata.Add("UploadServerURL", WCClient.Code.Config.UploadURL);
                jdata.Add(LookupString(5990), WCClient.Code.Config.FaceURL);
                jdata.Add("FileServerURL", WCClient.Code.Config.AvatarURL);
                jdata.Add("MPHost", WCClient.Code.Config.MPHost);
                jdata.Add("WeChatHost", WCClient.Code.Config.WeChatHost);
                jdata.Add("Avatar", WCClient.Code.Config.Avatar);

                RoleItem model = OperatorCacheManager.GetCacheModel<RoleItem>(LookupString(9194) + WCClient.Code.Config.RoleID, "");
                jdata.Add("RoleInfo", model == null ? "" : PermissionHelper.GetOperatorPermissionString(model.permission));

                jdata.Add("CustomerVisibleFields", WCClient.Code.Config.CustomerVisibleFields);
                jdata.Add("CustomerFieldsName", WCClient.Code.Config.CustomerFieldsName);

                this.ExecuteJavascript("onLoadEnd(" + JsonConvert.SerializeObject(jdata, Newtonsoft.Json.Formatting.None) + ");");
            }
            catch (Exception ex)
            {
                LogHelper.Log("首次加载错误-" + ex.ToString());
            }
        }

        /// <summary>
        /// 界面加载事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void frmCRM_Load(object sender, EventArgs e)
        {
            if (WCClient.Code.Config.AccountID == 100000 || WCClient.Code.Config.AccountID == 100005 || WCClient.Code.Config.AccountID == 100162)
            {
                WindowMessages.WindowMessageIds.D1lDbPcXpg(this);
            }
        }

        void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 753);
            this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.MinimumSize = new System.Drawing.Size(1024, 800);
            this.Name = LookupString(9722);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = LookupString(9722);
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new EventHandler(frmCRM_Load);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// 重写Dispsoe
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }
        #endregion
    }
}
