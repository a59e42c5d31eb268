/*
 * Hosts a Chromium guide page in a window and exposes a JavaScript function, doTestFunc, to that
 * page. When page script calls it, the form turns off the ShowGuidePage setting, saves it and
 * closes itself on the UI thread. Drag-enter events are always answered with true, and loading
 * sets a localized title.
 */
using Chromium.Event;
using Chromium.Remote.Event;
using Net.HtmlUI;
using System;
using System.Drawing;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Properties;
using WCClient.Code;
using Localization;

namespace WCClient.Forms
{
    public class frmGuidePage : Formium
    {
        private System.ComponentModel.IContainer components = null;
        public frmGuidePage()
            : base("http://guide.example/")
        {
            this.Icon = AppSettingsHost.IconProvider.GetWindowIcon();

            // The handler may be called off the UI thread, which is why closing goes through
            // BeginInvoke below.
            GlobalObject.AddFunction("doTestFunc").Execute += TestFuncOnExecute;

            InitializeComponent();

            DragHandler.OnDragEnter += delegate(object s, CfxOnDragEnterEventArgs args) { args.SetReturnValue(true); };
        }

        private void TestFuncOnExecute(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            try
            {
                // The setting is written and saved only while it is still true, so repeated calls
                // skip the save.
                if (Settings.Default.ShowGuidePage)
                {
                    Settings.Default.ShowGuidePage = false;
                    Settings.Default.Save();
                }
                // Close must run on the UI thread; BeginInvoke queues it without blocking the
                // calling thread.
                if (InvokeRequired)
                    BeginInvoke(new MethodInvoker(Close));
                else
                    Close();
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the form then stays open.
                LogHelper.Log("ex:" + ex.ToString());
            }
        }

        private void frmGuidePage_Load(object sender, EventArgs e)
        {
            // Replaces the placeholder title that InitializeComponent sets.
            this.Text = StringResources.LocalizedText44();
        }
        #region 窗体代码

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // frmGuidePage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1006, 721);
            this.Name = "frmGuidePage";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "frmGuidePage";
            this.Load += new System.EventHandler(this.frmGuidePage_Load);
            this.ResumeLayout(false);
        }

        #endregion
    }
}
