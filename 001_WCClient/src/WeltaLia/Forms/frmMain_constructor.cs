/*
 * Builds the main window in code. A ChromeUI browser control is created, positioned and added to
 * the form. Then the form's size, icon, title and centred start position are set and its Load
 * event is wired.
 */
using Net.HtmlUI;
using System;

namespace WeltaLia.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 初始化微信引擎，显示登陆界面
        /// </summary>
        public frmMain()
        {
            this.chromeBrowser1 = new Net.HtmlUI.ChromeUI();
            // 
            // chromeBrowser1
            // 
            this.chromeBrowser1.Location = new System.Drawing.Point(140, 0);
            this.chromeBrowser1.NewNodeOptions = Net.HtmlUI.WebOptions.Popuped;
            this.chromeBrowser1.Size = new System.Drawing.Size(819, 580);
            this.chromeBrowser1.TabIndex = 0;
            // 
            // frmMain
            // 
            this.AllowDrop = true;
            this.ClientSize = new System.Drawing.Size(833, 565);
            this.Controls.Add(this.chromeBrowser1);
            this.Icon = global::WeltaLia.Properties.Resources.mainicon;

            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "示例客服管理平台";
            // Further setup is left to frmMain_Load, which runs before the form is first
            // displayed.
            this.Load += new System.EventHandler(this.frmMain_Load);
        }

    }
}
