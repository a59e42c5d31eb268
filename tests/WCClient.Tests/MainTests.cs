using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>
    /// Job 1 (the start's sign-in) through the login dialogs against the server stand-in, started
    /// here on its own port with its own data folder.
    /// </summary>
    [Collection("Config")]
    public class MainTests
    {
        static readonly string ServerUrl = StartServer();

        static string StartServer()
        {
            string port = (18000 + new Random().Next(1000)).ToString();
            string dir = Path.Combine(Path.GetTempPath(), "maintests_" + Guid.NewGuid().ToString("N"));
            new Thread(() => Server.Program.Main(new[] { port, dir })) { IsBackground = true }.Start();
            Thread.Sleep(500);
            return "http://127.0.0.1:" + port;
        }

        static bool SignIn(Form dialog, string method)
        {
            Config.ServerURL = ServerUrl;
            dialog.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, null);
            return dialog.DialogResult == DialogResult.OK;
        }

        // 1. Start: the login dialog signs in through the server and keeps the account in Config.
        [Fact]
        public void Start_LoginDialogSignsIn()
        {
            Config.OperatorName = null;
            using (frmLogin login = new frmLogin())
            {
                login.Controls["txtAccount"].Text = "test";
                login.Controls["txtPassword"].Text = "test123";
                Assert.True(SignIn(login, "Login"));
            }
            Assert.Equal(10001, Config.AccountID);
            Assert.Equal(1, Config.OperatorID);
            Assert.Equal("Tester", Config.OperatorName);
        }

        [Fact]
        public void Start_WrongPasswordIsRefusedWithTheServersMessage()
        {
            using (frmLogin login = new frmLogin())
            {
                login.Controls["txtAccount"].Text = "test";
                login.Controls["txtPassword"].Text = "wrong";
                Assert.False(SignIn(login, "Login"));
                Assert.Equal(DialogResult.None, login.DialogResult);
                Assert.Equal("账户或密码不正确", login.lblMessageText());
            }
        }

        // The boneanim:// start: did/code/aid go to the OAuth sign-in; a wrong code is refused.
        [Fact]
        public void Start_OAuthSignsInWithAidAndCode()
        {
            Config.Auth_Did = "d1";
            Config.Auth_Aid = 10001;
            Config.Auth_Code = "bad";
            using (frmOAuth oauth = new frmOAuth())
            {
                Assert.False(SignIn(oauth, "Authorize"));
            }
            Config.Auth_Code = "testcode";
            using (frmOAuth oauth = new frmOAuth())
            {
                Assert.True(SignIn(oauth, "Authorize"));
            }
            Assert.Equal(10001, Config.AccountID);
        }
    }

    static class DialogText
    {
        internal static string lblMessageText(this frmLogin login)
        {
            return ((Label)typeof(frmLogin).GetField("lblMessage", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(login)).Text;
        }
    }
}
