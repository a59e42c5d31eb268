/*
 * Sets up the report window's layout and lifecycle. On load it registers a developer-tools hot key
 * if AppGlobal allows it, and WndProc opens the embedded browser's dev tools when that hot key
 * arrives. Closing the window detaches the history-sync handlers and cancels this window's history
 * download.
 */
using Net.HtmlUI;
using System;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Common;

namespace WCClient.Forms
{
    public partial class frmReport : WinFormium
    {
        #region 私有方法

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(916, 799);
            this.Margin = new System.Windows.Forms.Padding(2, 2, 2, 2);
            this.Name = "frmReport";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmReport";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmReport_FormClosing);
            this.Load += new System.EventHandler(this.frmReport_Load);

            this.ResumeLayout(false);
        }

        private void frmReport_Load(object sender, EventArgs e)
        {
            bool isDev = AppGlobal.DevToolsEnabled();
            if (isDev)
            {
                HotKeyHelper.RegisterDevToolsHotKey(this);
            }
        }

        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Removing the handlers stops AppGlobal's events from reaching this form after it
            // closes; StartDownLoad adds the same three delegates.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(HistorySyncCompleted_Handler);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(HistorySyncFail_Handler);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(HistorySyncProgress_Handler);
            //自动补充数据也中断
            SynchHistoryData.Instance.CancelDownload("frmReport");
        }

        protected override void WndProc(ref Message m)
        {
            // The base call runs first so normal message handling is unchanged, and the hot-key
            // check only adds to it.
            base.WndProc(ref m);
            if (m.Msg == HotKeyHelper.WM_HOTKEY && (int)m.WParam == HotKeyHelper.DevToolsHotKeyId)
            {
                Chromium.ShowDevTools();
            }
        }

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
