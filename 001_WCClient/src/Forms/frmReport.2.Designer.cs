using System;
using System.Windows.Forms;

namespace WCClient.Forms
{
    partial class frmReport
    {
        /// <summary>
        /// Dispose used resources.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 设计器生成的代码

        /// <summary>
        /// 初始化
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "frmReport";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "图表报表";
            this.WindowState = FormWindowState.Maximized;
            this.FormClosing += new FormClosingEventHandler(this.frmReport_FormClosing);
            this.Load += new EventHandler(this.frmReport_Load);/// 窗体加载后
            this.ResumeLayout(false);

        }

        #endregion
    }
}
