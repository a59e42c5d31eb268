using System.Windows.Forms;

namespace WCClient.Forms
{
    /// <summary>
    /// 确认框 (written from its caller, frmMain.ConfirmLogout: text, title, height, width; OK = confirmed).
    /// </summary>
    public class frmConfirmBox : Form
    {
        public frmConfirmBox(string text, string title, int height, int width)
        {
            this.Name = "frmConfirmBox";
            this.Text = title;
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterParent;
            this.ClientSize = new System.Drawing.Size(width, height);
            Button ok = new Button { Text = "确定", DialogResult = DialogResult.OK, Left = width - 170, Top = height - 40, Width = 75 };
            Button cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel, Left = width - 85, Top = height - 40, Width = 75 };
            this.Controls.Add(new Label { Text = text, Left = 20, Top = 20, Width = width - 40, Height = height - 70 });
            this.Controls.Add(ok);
            this.Controls.Add(cancel);
            this.AcceptButton = ok;
            this.CancelButton = cancel;
        }
    }
}
