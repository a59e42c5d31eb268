using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>
    /// The program from its start: the login dialog, then the main window with the server stand-in (started here on its
    /// own port and data folder), driven through its tray items, its methods and the objects it registers for the page.
    /// </summary>
    [Collection("Config")]
    public class MainTests
    {
        static readonly string ServerUrl = TestServer.Url;

        static JToken Ask(string pathAndQuery)
        {
            using (var web = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                return JToken.Parse(web.DownloadString(ServerUrl + pathAndQuery));
        }

        static bool SignIn(Form dialog, string method)
        {
            Config.ServerURL = ServerUrl;
            dialog.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dialog, null);
            return dialog.DialogResult == DialogResult.OK;
        }

        /// <summary>The start as Launcher runs it: new frmMain() shows the login dialog, which a user fills in.</summary>
        static frmMain OpenMain(string password = "test123")
        {
            Config.ServerURL = ServerUrl;
            Config.Auth_Did = null; Config.Auth_Code = null; Config.Auth_Aid = 0;
            var user = new System.Windows.Forms.Timer { Interval = 200 };
            user.Tick += (s, e) =>
            {
                var login = Application.OpenForms.OfType<frmLogin>().FirstOrDefault(f => f.Visible);
                if (login == null) return;
                user.Stop();
                login.Controls["txtAccount"].Text = "test";
                login.Controls["txtPassword"].Text = password;
                SignIn(login, "Login");
                if (login.DialogResult != DialogResult.OK) login.DialogResult = DialogResult.Cancel;
            };
            user.Start();
            try { return new frmMain(); }
            finally { user.Dispose(); }
        }

        /// <summary>What the window hands the page (the stand-in prints each script as "js> ...").</summary>
        static string PageOutput(Action action, int waitMs = 300)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(sw);
            try
            {
                action();
                for (var end = DateTime.Now.AddMilliseconds(waitMs); DateTime.Now < end;) { Application.DoEvents(); Thread.Sleep(20); }
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        static void Pump(Func<bool> until, int ms = 5000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); !until() && DateTime.Now < end;) { Application.DoEvents(); Thread.Sleep(20); }
        }

        // Start: the login dialog signs in through the server and keeps the account in Config.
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

        // The main window comes up after sign-in; a cancelled sign-in leaves it marked for shutdown.
        [Fact]
        public void Start_MainWindowOpensOnlyAfterSignIn()
        {
            using (frmMain main = OpenMain())
            {
                Assert.False(main.SysShutDown);
                Assert.Equal("Tester", Config.OperatorName);
            }
            using (frmMain main = OpenMain("wrong"))
            {
                Assert.True(main.SysShutDown);
            }
        }

        // Tray: the window shows the status icon once it loads; a status item changes the operator's status, the
        // tray icon (to that item's colour) and tells the page.
        [Fact]
        public void Tray_StatusItemsChangeTheOperatorStatus()
        {
            using (frmMain main = OpenMain())
            {
                var tray = (NotifyIcon)typeof(frmMain).GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
                main.Show();
                Pump(() => tray.Icon != null);
                Assert.NotNull(tray.Icon);
                var busy = (ToolStripMenuItem)typeof(frmMain).GetField("busyMenuItem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main);
                var page = PageOutput(() =>
                {
                    busy.PerformClick();
                    Pump(() => Config.LoginStatus == (int)EnumOperatorStatus.busy);
                });
                Assert.Equal((int)EnumOperatorStatus.busy, Config.LoginStatus);
                Assert.Equal(((System.Drawing.Bitmap)busy.Image).GetPixel(8, 8), tray.Icon.ToBitmap().GetPixel(8, 8));
                Assert.Contains("js> #19726" + (int)EnumOperatorStatus.busy + "#19776", page);
            }
        }

        // Receiving: a visitor's message already on the server comes into the session cache when the window starts.
        [Fact]
        public void Receiving_VisitorMessageReachesTheSessionCache()
        {
            var sent = Ask("/visitor/send?accountid=10001&visitorid=rcv1&text=hello&name=Ann");
            using (frmMain main = OpenMain())
            {
                main.Show();
                Pump(() => SessionCacheManager.GetCacheList<Code.Models.DummySessionItem>("visitorid = 'rcv1'", "")?.Count > 0);
                var s = SessionCacheManager.GetCacheList<Code.Models.DummySessionItem>("visitorid = 'rcv1'", "").Single();
                Assert.Equal((long)sent["sessionid"], s.sessionid);
            }
        }

        // A long operator name: the tray text keeps to the 63 characters a tray icon takes, and the window starts.
        [Fact]
        public void Start_LongOperatorNameStillStartsTheWindow()
        {
            var sent = Ask("/visitor/send?accountid=10001&visitorid=long1&text=hello&name=Cy");
            using (frmMain main = OpenMain())
            {
                Config.OperatorName = "Customer Service Team Leader Alexandra Montgomery-Smith";
                try
                {
                    main.Show();
                    Pump(() => SessionCacheManager.GetCacheList<Code.Models.DummySessionItem>("visitorid = 'long1'", "")?.Count > 0);
                    var s = SessionCacheManager.GetCacheList<Code.Models.DummySessionItem>("visitorid = 'long1'", "").Single();
                    Assert.Equal((long)sent["sessionid"], s.sessionid);
                }
                finally { Config.OperatorName = "Tester"; }
            }
        }

        // Receiving: a visitor writes in while the window runs; SynchData's poll brings the message and its session
        // into the caches and the window pushes the session list to the page again.
        [Fact]
        public void Receiving_LiveVisitorMessageIsPolledIntoTheCachesAndPushed()
        {
            using (frmMain main = OpenMain())
            {
                main.Show();
                Pump(() => false, 2000);
                JToken sent = null;
                Func<Code.Models.MessageItem> cached = () => MessageCacheManager.GetCacheModel<Code.Models.MessageItem>("msgid = '" + sent["msgid"] + "'", "");
                string page = PageOutput(() =>
                {
                    sent = Ask("/visitor/send?accountid=10001&visitorid=live1&text=hi&name=Bo");
                    Pump(() => cached() != null, 10000);
                });
                Assert.Equal("hi", cached().content);
                Assert.Equal((long)sent["sessionid"], SessionCacheManager.GetCacheModel<Code.Models.SessionItem>("visitorid = 'live1'", "").sessionid);
                Assert.Contains("js> #410226", page);
            }
        }

        // Sessions are stored as DummySessionItem rows; reads and updates under SessionItem reach the same rows.
        [Fact]
        public void SessionCache_SessionItemReachesTheStoredSessions()
        {
            SessionCacheManager.AddCacheModel(new Code.Models.DummySessionItem { sessionid = 987001, visitorid = "sc1", visitorname = "Cy" });
            SessionCacheManager.UpdateCacheModel<Code.Models.SessionItem>(new System.Collections.Generic.Dictionary<string, object> { { "NClob", "last words" } }, "sessionid = 987001");
            var s = SessionCacheManager.GetCacheModel<Code.Models.SessionItem>("visitorid = 'sc1'", "");
            Assert.Equal(987001, s.sessionid);
            Assert.Equal("last words", s.NClob);
        }

        // The poll asks only for sessions newer than those stored, so the first poll doesn't send them all again.
        [Fact]
        public void SessionCache_MaxTicksAreTheNewestStoredSession()
        {
            SessionCacheManager.AddCacheModel(new Code.Models.DummySessionItem { sessionid = 987101, visitorid = "mt1", Ticks = long.MaxValue - 1 });
            Assert.Equal(long.MaxValue - 1, SessionCacheManager.GetMaxTicks<Code.Models.DummySessionItem>());
            Assert.Contains(SessionCacheManager.GetCacheList<Code.Models.SessionItem>("sessionid = 987101", ""), s => s.visitorid == "mt1");
        }

        // Sessions from the page (backObj): a direct chat hands the visitor to this operator and brings the window
        // forward; messages keep coming in afterwards.
        [Fact]
        public void Sessions_DirectChatFromThePageGoesToThisOperatorAndTheWindowKeepsPolling()
        {
            string sid = (string)Ask("/visitor/send?accountid=10001&visitorid=dc1&text=hi")["sessionid"];
            using (frmMain main = OpenMain())
            {
                main.Show();
                Pump(() => SessionCacheManager.GetCacheModel<Code.Models.SessionItem>("visitorid = 'dc1'", "") != null);
                Assert.Contains("$KF.emit('client.chat_invited', 'dc1')", PageOutput(() => PagePart.Call(main, "frmMain backObj.inviteChat [{\"visitorid\":\"dc1\"}]")));
                PagePart.Call(main, "frmMain backObj.directChat [{\"visitorid\":\"dc1\"}]");
                Func<JObject> session = () => global::Server.Store.Find("sessions", "sessionid", sid);
                Pump(() => (int?)session()["status"] == 1);
                Assert.Equal(1, (long?)session()["currentoperatorid"]);
                Pump(() => false, 1000);
                var sent = Ask("/visitor/send?accountid=10001&visitorid=dc2&text=later");
                Pump(() => MessageCacheManager.GetCacheModel<Code.Models.MessageItem>("msgid = '" + sent["msgid"] + "'", "") != null, 10000);
                Assert.NotNull(MessageCacheManager.GetCacheModel<Code.Models.MessageItem>("msgid = '" + sent["msgid"] + "'", ""));
            }
        }

        // Sessions: accepting a transfer in the transfer alert hands the session to this operator on the server.
        [Fact]
        public void Sessions_AcceptedTransferGoesToThisOperator()
        {
            string sid = (string)Ask("/visitor/send?accountid=10001&visitorid=tr1&text=help")["sessionid"];
            using (frmMain main = OpenMain())
            using (frmTransferAlert alert = new frmTransferAlert())
            {
                var handle = main.Handle;
                alert.ShowAlert(main);
                PagePart.Call(alert, "frmTransferAlert AcceptTransferChat [\"" + sid + "\"]");
                Func<JObject> session = () => global::Server.Store.Find("sessions", "sessionid", sid);
                Pump(() => (int?)session()["status"] == 1);
                Assert.Equal(1, (int?)session()["status"]);
                Assert.Equal(1, (long?)session()["currentoperatorid"]);
            }
        }

        // Closing a chat with a visitor who has no session tells the page it was refused.
        [Fact]
        public void Sessions_CloseChatWithoutSessionIsRefused()
        {
            using (frmMain main = OpenMain())
            {
                var handle = main.Handle;
                string page = PageOutput(() => main.CloseChat("nobody"));
                Assert.Contains("$KF.emit('client.chat_refused', 'nobody', false)", page);
            }
        }

        // Closing a completed chat tells the page its session is closed.
        [Fact]
        public void Sessions_CloseChatOfACompletedSessionClosesIt()
        {
            SessionCacheManager.AddCacheModel(new Code.Models.DummySessionItem { sessionid = 987201, visitorid = "cc1", status = (int)EnumSessionStatus.completed });
            using (frmMain main = OpenMain())
            {
                var handle = main.Handle;
                string page = PageOutput(() => main.CloseChat("cc1"));
                Assert.Contains("$KF.emit('client.chat_closed', '987201', true);", page);
            }
        }

        // A saved customer value with an apostrophe reaches the page as one script string.
        [Fact]
        public void VisitorPanel_SavedCustomValueWithAnApostropheStaysOneString()
        {
            using (frmMain main = OpenMain())
            {
                var handle = main.Handle;
                string page = PageOutput(() => main.SaveCustomInfo(JObject.Parse("{\"visitorid\":\"ci1\",\"value\":\"O'Brien\",\"enumkind\":0,\"column\":\"name\"}")));
                Assert.Contains("$KF.emit('client.customer_info_saved', 'ci1', '', 'O\\u0027Brien', 0);", page);
            }
        }

        // Messages: undo marks the visitor's message undone on the server.
        [Fact]
        public void Messages_UndoMarksTheMessageOnTheServer()
        {
            var sent = Ask("/visitor/send?accountid=10001&visitorid=undo1&text=oops");
            using (frmMain main = OpenMain())
            {
                var handle = main.Handle;
                main.UndoMsg((long)sent["sessionid"], (string)sent["msgid"]);
                Func<JToken> msg = () => Ask("/visitor/messages?accountid=10001&visitorid=undo1").First;
                Pump(() => (int?)msg()["undo"] == 1);
                Assert.Equal(1, (int?)msg()["undo"]);
            }
        }

        // Visitor panel: the page's rating goes to the server with the session.
        [Fact]
        public void VisitorPanel_EvaluationIsSavedOnTheServer()
        {
            var sent = Ask("/visitor/send?accountid=10001&visitorid=ev1&text=hi");
            long sid = (long)sent["sessionid"];
            using (frmMain main = OpenMain())
            {
                var handle = main.Handle;
                PagePart.Call(main, "frmMain #18404/backRightObj.handleEvaluation [{\"visitorid\":\"ev1\",\"sessionid\":" + sid + ",\"evaluationid\":2,\"evaluation\":\"good\",\"evaluateremark\":\"nice\"}]");
                Func<JToken> session = () => global::Server.Store.Find("sessions", "sessionid", sid.ToString());
                Pump(() => (int?)session()["evaluateid"] == 2);
                Assert.Equal(2, (int?)session()["evaluateid"]);
            }
        }

        // Top bar: each opener opens its window once.
        [Fact]
        public void TopBar_OpensItsWindows()
        {
            using (frmMain main = OpenMain())
            {
                PagePart.Call(main, "frmMain #18260/backTopObj.showHelp []");
                PagePart.Call(main, "frmMain #18260/backTopObj.showCloudTask []");
                Assert.Single(Application.OpenForms.OfType<frmHelp>());
                Assert.Single(Application.OpenForms.OfType<frmCloudTask>());
                foreach (Form f in Application.OpenForms.OfType<Form>().Where(f => f is frmHelp || f is frmCloudTask).ToList()) f.Close();
            }
        }

        // The page's window openers on backObj: personal settings, recent chats, marketing tasks.
        [Fact]
        public void PageObject_OpensPersonalSettingsRecentChatsAndMarketing()
        {
            using (frmMain main = OpenMain())
            {
                foreach (var fn in new[] { "showPersonalSetting", "showRecentChat", "showMarketTasks" }) PagePart.Call(main, "frmMain backObj." + fn + " []");
                Assert.Single(Application.OpenForms.OfType<frmPersonalSetting>());
                Assert.Single(Application.OpenForms.OfType<frmRecentChat>());
                Assert.Single(Application.OpenForms.OfType<frmMarketing>());
                foreach (Form f in Application.OpenForms.OfType<Form>().Where(f => f is frmPersonalSetting || f is frmRecentChat || f is frmMarketing).ToList()) f.Close();
            }
        }

        // Shell: the rules the pseudo-URL and popup handlers rest on.
        static object Call(string name, params object[] args)
        {
            return typeof(frmMain).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Theory]
        [InlineData("a/b.png", true)]
        [InlineData("", true)]
        [InlineData("../secret.txt", false)]
        [InlineData("%2E%2E/secret.txt", false)]
        [InlineData("a\\..\\..\\x", false)]
        [InlineData("C:/x", false)]
        public void Shell_LocalPseudoUrlNamesStayInsideTheFolder(string name, bool inside)
        {
            Assert.Equal(inside, (bool)Call("IsNameInsideFolder", name));
        }

        [Theory]
        [InlineData("https://example.com/a", true)]
        [InlineData("mailto:a@b.c", true)]
        [InlineData("file:///etc/passwd", false)]
        [InlineData("/relative", false)]
        public void Shell_OnlyWebAndMailLinksGoToTheSystemBrowser(string url, bool external)
        {
            Assert.Equal(external, (bool)Call("IsExternalLink", url));
        }

        // Shell, raised by the page: a popup is cancelled in the browser; a local-file request ("#18568" is the hidden
        // prefix) is answered from the file folder, one that leaves the folder or is missing with the default file; a
        // missing media file ("#18658" uin/msgid/extension) gets the default image while the server's copy downloads.
        [Fact]
        public void Shell_PagePopupAndLocalFileRequestsReachTheHandlers()
        {
            Directory.CreateDirectory(Config.FilePath);
            File.WriteAllText(Config.FilePath + "note.txt", "hello");
            File.WriteAllText(Config.AppStartPath + "note.txt", "outside");
            string media = Config.MediaPath + "m1#18736jpg";
            File.Delete(media);
            File.WriteAllText(Path.Combine(global::Server.Store.Dir, "files", "m1#18736jpg"), "media");
            Config.DownloadURL = ServerUrl + "/download.ashx";
            using (frmMain main = OpenMain())
            {
                Assert.Equal("True", PagePart.Call(main, "frmMain !BeforePopup [\"http://example.org/\"]"));
                Assert.Equal("5 bytes", PagePart.Call(main, "frmMain !BeforeResourceLoad [\"#18568note.txt\"]"));
                PagePart.Call(main, "frmMain !BeforeResourceLoad [\"#18568../note.txt\"]");
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, main.WebResources["#18568../note.txt"].Data.Take(4));
                Assert.Equal(main.WebResources["#18568../note.txt"].Data.Length + " bytes", PagePart.Call(main, "frmMain !BeforeResourceLoad [\"#18568nothere.png\"]"));
                PagePart.Call(main, "frmMain !BeforeResourceLoad [\"#18658uin1/m1/jpg\"]");
                Assert.Equal(new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G' }, main.WebResources["#18658uin1/m1/jpg"].Data.Take(4));
                for (int i = 0; i < 100 && !(File.Exists(media) && File.ReadAllText(media) == "media"); i++) Thread.Sleep(50);
                Assert.Equal("media", File.ReadAllText(media));
            }
        }

        // A media file fetched again (part or all of it already on disk) from a server that sends the whole file
        [Fact]
        public void Shell_MediaFetchedAgain_HoldsTheServersCopyOnce()
        {
            string name = "m" + Guid.NewGuid().ToString("N") + ".amr";
            Directory.CreateDirectory(Path.Combine(global::Server.Store.Dir, "files"));
            File.WriteAllText(Path.Combine(global::Server.Store.Dir, "files", name), "media");
            string local = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllText(local, "me");
            Assert.True(WCClient.Code.Common.DownLoadFile.DownloadFile(local, ServerUrl + "/download.ashx?file=" + name));
            Assert.Equal("media", File.ReadAllText(local));
            Assert.True(WCClient.Code.Common.DownLoadFile.DownloadFile(local, ServerUrl + "/download.ashx?file=" + name));
            Assert.Equal("media", File.ReadAllText(local));
        }

        [Fact]
        public void Shell_VisitorIdsAreEscapedBeforeTheyEnterAScript()
        {
            Assert.Equal("v1\\u0027\\u0029", (string)Call("EscapeScriptString", "v1')"));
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
