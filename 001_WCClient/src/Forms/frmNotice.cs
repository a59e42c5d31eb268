using System.Drawing;
using System.Windows.Forms;

namespace WCClient.Forms
{
    /// <summary>
    /// Gap: the notice tip that frmMain shows (frmNotice.Instance.ShowNotice(msgid, text)); no file of the first
    /// commit holds it, so it is written from its callers: one small window that shows the latest notice.
    /// </summary>
    public class frmNotice : Form
    {
        private static frmNotice instance;
        private readonly Label lblNotice;

        public static frmNotice Instance
        {
            get
            {
                if (instance == null || instance.IsDisposed)
                {
                    instance = new frmNotice();
                }
                return instance;
            }
        }

        private frmNotice()
        {
            this.lblNotice = new Label();
            this.lblNotice.Dock = DockStyle.Fill;
            this.lblNotice.TextAlign = ContentAlignment.MiddleCenter;
            this.Controls.Add(this.lblNotice);
            this.ClientSize = new Size(300, 120);
            this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.StartPosition = FormStartPosition.Manual;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            this.Location = new Point(area.Right - this.Width, area.Bottom - this.Height);
        }

        public void ShowNotice(string msgid, string notice)
        {
            this.Tag = msgid;
            this.lblNotice.Text = notice;
            this.Show();
        }
    }
}
