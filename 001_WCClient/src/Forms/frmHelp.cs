using Net.HtmlUI;
using System.Windows.Forms;

namespace WCClient.Forms
{
    /// <summary>
    /// Gap: the help window that frmMain's top bar opens (FormHelper.OpenForm&lt;frmHelp&gt;()). No file of the first
    /// commit holds it or names its page, so it opens without one.
    /// </summary>
    public class frmHelp : WinFormium
    {
        public frmHelp()
        {
            this.Name = "frmHelp";
            this.Text = "frmHelp";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(1000, 700);
        }
    }
}
