using System;
using System.Windows.Forms;
using Net.HtmlUI;
using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using WCClient.Code;
using WCClient.Properties;
using WCClient.Code.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using WCClient.Code.Data.History;
namespace WCClient.Forms
{
    public partial class frmReport
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region 窗口初始化
        /// <summary>
        /// 窗口初始化
        /// </summary>
        private void InitializeComponent()
        {


            this.SuspendLayout();
            // 
            // frmReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.Margin = new System.Windows.Forms.Padding(2);
            this.Name = P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("gqUqkR3JhNoPCK1KDDkAXA==", null);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = P483H8zrE7D90GefQr.dWyccaRTAJL6ifu31W.hb2ExTRHyO("gqUqkR3JhNoPCK1KDDkAXA==", null);
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.rb_ReportChartRefresh);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmReport_FormClosing);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
