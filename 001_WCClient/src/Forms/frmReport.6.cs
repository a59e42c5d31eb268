/*
 * Hosts the report page in a Chromium-based form and relays history-sync events to it. WndProc
 * opens the developer tools when a message matches NativeMethods.DevToolsMessage with the
 * DevToolsCommand WParam, and Load adds that menu only when AppGlobal.DevToolsEnabled returns
 * true. The completion and failure handlers both run the stored CallBackJS, but only completion
 * marks the current range as synced, and progress messages go to the page's updateprogress.
 * Closing unsubscribes the three handlers and cancels the download tagged "frmReport".
 */
using System;
using System.Windows.Forms;
using WCClient.Code;

namespace WCClient.Forms
{
    public partial class frmReport : Net.HtmlUI.WinFormium
    {
        private System.ComponentModel.IContainer components = null;

        #region 打开调试
        protected override void WndProc(ref Message m)
        {
            // The base handler runs first, so every message gets normal handling and the dev tools
            // check only adds to it.
            base.WndProc(ref m);

            if (m.Msg == Net.MyPInvoke.NativeMethods.DevToolsMessage)
            {
                // Both the message id and WParam must match, so other commands sent with the same
                // message id are ignored.
                if (m.WParam == new IntPtr(Net.MyPInvoke.NativeMethods.DevToolsCommand))
                {
                    Chromium.ShowDevTools();
                }
            }
        }
        #endregion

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

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void frmReport_Load(object sender, EventArgs e)
        {
            if (AppGlobal.DevToolsEnabled())
            {
                Net.MyPInvoke.NativeMethods.AddDevToolsMenu(this);
            }
        }

        #region 属性
        //报表开始时间
        public DateTime HistoryStartTime { get; set; }

        //报表结束时间
        public DateTime HistoryEndTime { get; set; }

        //定义回调方法 执行方法
        string CallBackJS;

        // True only once the sync for HistoryStartTime..HistoryEndTime has completed.
        private bool historyRangeSynced;

        //下载完成 回调js
        private void OnHistorySyncCompleted()
        {
            // The flag is set before the callback, so from then on StartDownLoad treats this range
            // as synced and skips a repeat sync.
            historyRangeSynced = true;
            Chromium.ExecuteJavascript(CallBackJS);
        }

        //下载失败 回调js
        private void OnHistorySyncFail(object sender)
        {
            // Failure runs the same callback as success but leaves historyRangeSynced false, so
            // asking for the same range again starts a new sync.
            Chromium.ExecuteJavascript(CallBackJS);
        }

        //页面上显示下载进度
        private void OnHistorySyncProgress(int progress, string message)
        {
            Chromium.ExecuteJavascript("updateprogress('" + message + "')");
        }

        #endregion

        /// <summary>
        /// 关闭窗体时取消下载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void frmReport_FormClosing(object sender, FormClosingEventArgs e)
        {
            // These removals undo the subscriptions made by StartDownLoad; removing a delegate
            // that was never added does nothing, so closing before any download is started still
            // works.
            AppGlobal.HistorySyncCompleted -= new HistorySyncCompletedHandler(OnHistorySyncCompleted);
            AppGlobal.HistorySyncFail -= new HistorySyncFailHandler(OnHistorySyncFail);
            AppGlobal.HistorySyncProgress -= new HistorySyncProgressHandler(OnHistorySyncProgress);
            // The "frmReport" tag is the same one StartDownLoad passes to SynchHistoryData.Start.
            SynchHistoryData.Instance.CancelDownload("frmReport");
        }
    }
}
