namespace WCClient.Forms
{
    partial class frmNews
    {
        private System.ComponentModel.IContainer components = null;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmNews));
            this.SuspendLayout();
            resources.ApplyResources(this, GetString(31852));
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoValidate = System.Windows.Forms.AutoValidate.EnablePreventFocusChange;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = GetString(31866);
            this.Load += new System.EventHandler(this.frmNews_Load);
            this.ResumeLayout(false);
        }
    }
}
