using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;

namespace WCClient.Forms
{
    /// <summary>
    /// 登录 (written from its caller, frmMain.AuthenticateUser: OK = signed in). Signs in through
    /// the server's /login and keeps the account and operator it answers in Config.
    /// </summary>
    public class frmLogin : Form
    {
        internal TextBox txtAccount = new TextBox { Name = "txtAccount", Left = 90, Top = 20, Width = 200 };
        internal TextBox txtPassword = new TextBox { Name = "txtPassword", Left = 90, Top = 55, Width = 200, UseSystemPasswordChar = true };
        internal Label lblMessage = new Label { Left = 20, Top = 90, Width = 270 };
        internal Button btnLogin = new Button { Text = "登录", Left = 130, Top = 120, Width = 75 };
        internal Button btnCancel = new Button { Text = "取消", Left = 215, Top = 120, Width = 75, DialogResult = DialogResult.Cancel };

        public frmLogin()
        {
            this.Name = "frmLogin";
            this.Text = "登录";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new System.Drawing.Size(310, 160);
            this.Controls.Add(new Label { Text = "账号", Left = 20, Top = 23, Width = 60 });
            this.Controls.Add(new Label { Text = "密码", Left = 20, Top = 58, Width = 60 });
            this.Controls.AddRange(new Control[] { txtAccount, txtPassword, lblMessage, btnLogin, btnCancel });
            this.AcceptButton = btnLogin;
            this.CancelButton = btnCancel;
            btnLogin.Click += (s, e) => Login();
        }

        internal void Login()
        {
            Dictionary<string, string> data = new Dictionary<string, string>();
            data.Add("account", txtAccount.Text.Trim());
            data.Add("password", txtPassword.Text);
            if (SignIn(Config.ServerURL + "/login", data, lblMessage))
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Posts the sign-in and, when the server answers result=true, keeps the account in Config.
        /// </summary>
        internal static bool SignIn(string url, Dictionary<string, string> data, Label message)
        {
            string ret = RequestCommon.HttpGetData(url, "login", data);
            JObject obj = null;
            try
            {
                obj = JsonConvert.DeserializeObject(ret) as JObject;
            }
            catch (Exception)
            {
            }
            if (obj == null || obj["result"] == null || !(bool)obj["result"])
            {
                message.Text = obj != null && obj["message"] != null ? (string)obj["message"] : ret;
                return false;
            }
            Config.AccountID = (long)obj["accountid"];
            Config.AccountName = (string)obj["accountname"];
            Config.OperatorID = (long)obj["operatorid"];
            Config.OperatorName = (string)obj["operatorname"];
            Config.LoginTicks = (long)obj["loginticks"];
            Config.GroupID = (long)obj["groupid"];
            Config.RoleID = (long)obj["roleid"];
            Config.Permission = (long)obj["permission"];
            Config.AccountPermission = (long)obj["accountpermission"];
            Config.SID = (string)obj["sid"];
            Config.Token = (string)obj["token"];
            Config.UserInfo = obj;
            return true;
        }
    }
}
