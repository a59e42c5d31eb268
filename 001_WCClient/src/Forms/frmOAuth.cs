using System.Collections.Generic;
using System.Windows.Forms;
using WCClient.Code;

namespace WCClient.Forms
{
    /// <summary>
    /// 授权登录 (written from its caller, frmMain.AuthenticateUser, used when the start passed
    /// did/code/aid): signs in through the server's /oauth with them; OK = signed in.
    /// </summary>
    public class frmOAuth : Form
    {
        internal Label lblMessage = new Label { Left = 20, Top = 20, Width = 270 };
        internal Button btnCancel = new Button { Text = "取消", Left = 215, Top = 60, Width = 75, DialogResult = DialogResult.Cancel };

        public frmOAuth()
        {
            this.Name = "frmOAuth";
            this.Text = "授权登录";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(310, 100);
            this.Controls.AddRange(new Control[] { lblMessage, btnCancel });
            this.CancelButton = btnCancel;
            this.Shown += (s, e) => Authorize();
        }

        internal void Authorize()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("did", Config.Auth_Did);
            data.Add("code", Config.Auth_Code);
            data.Add("aid", Config.Auth_Aid.ToString());
            if (frmLogin.SignIn(Config.ServerURL + "/oauth", data, lblMessage))
            {
                this.DialogResult = DialogResult.OK;
            }
        }
    }
}
