using Net.HtmlUI;
using System.Windows.Forms;

namespace WCClient.Forms
{
    /// <summary>云任务 (opened by frmMain's top bar through FormHelper.OpenForm); its page is ui/CloudTask/index.html.</summary>
    public class frmCloudTask : WinFormium
    {
        public frmCloudTask()
        {
            this.Name = "frmCloudTask";
            this.Text = "frmCloudTask";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.LoadUrl("ui/CloudTask/index.html");
        }
    }
}
