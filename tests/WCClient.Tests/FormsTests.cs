using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>The other windows: each real form is created with the stand-in browser and
    /// driven through the functions it registers, one calls-file line at a time, as its page would.</summary>
    [Collection("Config")]
    public class FormsTests
    {
        // Runs one calls-file line on the form; js = the scripts the window handed to its page meanwhile.
        static string Run(Formium form, string line, out string js)
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try { return PagePart.Call(form, form.GetType().Name + " " + line); }
            finally { Console.SetOut(old); js = sw.ToString(); }
        }

        // Pumps the UI until the condition holds (handlers hand work to the pool and back).
        static bool Wait(Func<bool> done, int ms = 20000)
        {
            for (int i = 0; i < ms / 50 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
            return done();
        }

        static readonly string ServerUrl = TestServer.Url;

        static string Range(string begin, string end) =>
            new JObject { ["datetype"] = 0, ["dtbegin"] = begin, ["dtend"] = end, ["cbf"] = "done()" }.ToString(Newtonsoft.Json.Formatting.None);

        // Settings centre, knowledge questions: the page saves a new question, the server keeps it, the dialog hands it back
        [Fact]
        public void Question_SavedOnTheServer_IsHandedBack()
        {
            WCClient.Code.Config.ServerURL = ServerUrl;
            using (var frm = new frmQuestion())
            {
                frm.Show();   // shown as the dialog it is (the reply comes back through its window)
                var q = new JObject { ["QU_ID"] = 0, ["QU_CONTENT"] = "问题一", ["QU_TYPE"] = 1, ["QU_ANALYSIS"] = "", ["QU_SCORE"] = 5 };
                foreach (var c in "ABCDEFGHI") q["QU_ITEM_" + c] = c == 'A' ? "2" : "";
                Run(frm, "save [" + q.ToString(Newtonsoft.Json.Formatting.None) + "]", out _);
                Assert.True(Wait(() => frm.DialogResult == DialogResult.OK));
                Assert.Equal("问题一", System.Web.HttpUtility.UrlDecode((string)frm.JResult["QU_CONTENT"]));
                Assert.True((long)frm.JResult["QU_ID"] > 0);
            }
        }

        // Sessions, transfer: the chosen colleague and the note go back to the caller
        [Fact]
        public void TransferChat_SendTransferData_HandsTheChoiceBack()
        {
            using (var frm = new frmTransferChat())
            {
                Run(frm, "sendTransferData [\"7\", \"%E8%AF%B7%E6%8E%A5\"]", out _);
                Assert.Equal(DialogResult.OK, frm.DialogResult);
                Assert.Equal(7, frm.TransferOperatroID);
                Assert.Equal("请接", frm.TransferRemark);
            }
        }

        // Friendly objects: the mapping the page picks is saved as FriendlyObjects
        [Fact]
        public void SetFriendlyObject_ShowMsg_SavesFriendlyObjects()
        {
            string objects = "12|" + new Random().Next(1000, 99999);
            using (var frm = new frmSetFriendlyObject())
            {
                Run(frm, "showMsg [\"" + objects + "\"]", out _);
                Assert.Equal(DialogResult.OK, frm.DialogResult);
                Assert.Equal(objects, WCClient.Code.Config.UserSetting.FriendlyObjects);
            }
        }

        // Material pickers: the material the page chooses goes back to the caller with OK
        [Fact]
        public void ShareMaterial_Chosen_IsHandedBack()
        {
            using (var frm = new frmMPShareMaterial())
            {
                frm.Show();
                Run(frm, "JsMPShareMaterialObject.JS_ShareClose [{\"txt_content\":\"<p>图文一</p>\"}]", out _);
                Assert.Equal(DialogResult.OK, frm.DialogResult);
                Assert.Equal("<p>图文一</p>", frm.MediaContent);
            }
        }

        // Picture viewer: a picture already in the image cache opens at once
        [Fact]
        public void PictureViewer_OpensACachedPicture()
        {
            WCClient.Code.Config.AccountID = 900000 + new Random().Next(99999);
            Directory.CreateDirectory(WCClient.Code.Config.CacheImageDir);
            string name = "p" + Guid.NewGuid().ToString("N") + ".png";
            using (var bmp = new System.Drawing.Bitmap(40, 20)) bmp.Save(Path.Combine(WCClient.Code.Config.CacheImageDir, name));
            var viewer = frmPictureViewer.Instance;
            viewer.ShowPicture(ServerUrl + "/files/" + name);
            PictureBox box = FindPictureBox(viewer);
            Assert.NotNull(box.Image);
            Assert.Equal(40, box.Image.Width);
            viewer.Hide();
        }

        static PictureBox FindPictureBox(Control c)
        {
            foreach (Control k in c.Controls) { var p = k as PictureBox ?? FindPictureBox(k); if (p != null) return p; }
            return null;
        }

        // Reports: a custom range over 90 days is refused on the page
        [Fact]
        public void Report_RangeOverNinetyDays_IsRefused()
        {
            using (var report = new frmReport())
            {
                Run(report, "report.startDownload [" + Range("2024-01-01 00:00:00", "2024-04-02 00:00:00") + "]", out string js);
                Assert.Contains("alertMessage('90')", js);
            }
        }

        [Fact]
        public void Report_ExactlyNinetyDays_Passes()
        {
            using (var report = new frmReport())
            {
                DateTime b = DateTime.MinValue, e = DateTime.MinValue;
                Assert.True(report.VerifyDateTime(JObject.Parse(Range("2024-01-01 00:00:00", "2024-03-31 00:00:00")), ref b, ref e));
                Assert.Equal(new DateTime(2024, 1, 1), b);
                Assert.Equal(new DateTime(2024, 3, 31), e);
            }
        }

        // Personal settings: a setting the page saves lands in the settings
        [Fact]
        public void PersonalSetting_SaveSetting_IsStored()
        {
            using (var form = new frmPersonalSetting())
            {
                form.Show();   // its functions are registered on Load
                Run(form, "save_setting [" + new JObject { ["paramname"] = "NewChatSound", ["value"] = "0" }.ToString(Newtonsoft.Json.Formatting.None) + "]", out _);
                Assert.True(Wait(() => (int)WCClient.Code.Config.UserSetting.NewChatSound == 0));
            }
        }

        [Fact]
        public void PersonalSetting_ChatListTimeoutOver2880_ReadsBackAs720()
        {
            using (var form = new frmPersonalSetting())
            {
                form.Show();
                Run(form, "update_setting [" + new JObject { ["paramname"] = "ChatListTimeout", ["value"] = 3000 }.ToString(Newtonsoft.Json.Formatting.None) + "]", out _);
            }
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try
            {
                using (var again = new frmPersonalSetting())
                {
                    again.Show();   // the page gets the stored options on load
                    Assert.True(Wait(() => sw.ToString().Contains("window.initState(")));
                }
            }
            finally { Console.SetOut(old); }
            Assert.Contains("\"ChatListTimeout\":720", sw.ToString());
        }

        // Personal settings over two starts of the program with its own config (signed in from a boneanim:// link):
        // the ChatListTimeout the first start saves is what the second start reads, and the Language it left alone
        [Fact]
        public void PersonalSetting_ChatListTimeout_IsKeptForTheNextStart()
        {
            string bin = AppDomain.CurrentDomain.BaseDirectory, dir = Path.Combine(Path.GetTempPath(), "twostarts-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            System.Diagnostics.Process.Start("find", bin + " -maxdepth 1 -type f ! -name WCClient.exe* -exec ln -s {} " + dir + " ;").WaitForExit();
            File.Copy(Path.Combine(bin, "WCClient.exe"), Path.Combine(dir, "WCClient.exe"));   // a linked exe would read the config beside its target
            File.WriteAllText(Path.Combine(dir, "WCClient.exe.config"), File.ReadAllText(Path.Combine(bin, "WCClient.exe.config"))
                .Replace("http://127.0.0.1:8875", ServerUrl).Replace("key=\"StartMode\" value=\"\"", "key=\"StartMode\" value=\"url\""));
            Func<string, string> start = calls =>
            {
                File.WriteAllText(Path.Combine(dir, "calls.txt"), calls);
                var p = new System.Diagnostics.ProcessStartInfo("mono", "WCClient.exe \"boneanim://did=d1&code=testcode&aid=10001\"") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
                p.EnvironmentVariables["HTMLUI_CALLS"] = Path.Combine(dir, "calls.txt");
                p.EnvironmentVariables["HTMLUI_EXIT_AFTER"] = "1";
                p.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(dir, "data");   // user.config goes here
                using (var run = System.Diagnostics.Process.Start(p)) { string output = run.StandardOutput.ReadToEnd(); run.WaitForExit(); return output; }
            };
            start("frmMain backObj.showPersonalSetting []\nfrmPersonalSetting update_setting [{\"paramname\":\"ChatListTimeout\",\"value\":1440}]");
            string second = start("frmMain backObj.showPersonalSetting []");
            System.Diagnostics.Process.Start("rm", "-rf " + dir).WaitForExit();
            Assert.Contains("\"ChatListTimeout\":1440", second);
            Assert.Contains("\"Language\":\"CHN\"", second);   // a setting the save did not change is kept too
        }

        // Transfer alert: the page's names reach the handlers they mean
        [Fact]
        public void TransferAlert_StartForward_HidesTheAlert()
        {
            using (var alert = new frmTransferAlert())
            {
                alert.Show();
                Run(alert, "StartForward", out _);
                Assert.False(alert.Visible);
            }
        }

        // Work orders: the order the page fills in is posted, kept by the server, stored locally, then listed
        [Fact]
        public void WorkOrder_Created_IsStoredAndListed()
        {
            WCClient.Code.Config.ServerURL = ServerUrl;
            WCClient.Code.Config.AccountID = 700000 + new Random().Next(99999);
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(sw);
            try
            {
                var add = new frmAddWorkOrder();
                add.Show();
                add.CreateWorkOrder("wx1|friend1", (int)WCClient.Code.EnumSelectedKind.wchat);
                Run(add, "CreateWorkOrder [{\"content\":\"打印机坏了\",\"typeid\":2}]", out _);
                WCClient.Code.Models.WorkOrderItem item = null;
                Assert.True(Wait(() => (item = new WCClient.Code.Data.WorkOrderData().GetWorkOrderList("content='打印机坏了'").Find(w => true)) != null));
                using (var list = new frmWorkOrder())
                {
                    list.Show();
                    list.LoadOne(item.id);
                    Assert.True(Wait(() => sw.ToString().Contains("loadWorkOrder(")));
                }
                var loaded = JObject.Parse(sw.ToString().Split(new[] { "js> loadWorkOrder(" }, StringSplitOptions.None)[1].Split('\n')[0].TrimEnd(')', '\r'));
                Assert.Equal(item.id, (long)loaded["loadId"]);
                Assert.Equal("打印机坏了", (string)loaded["text"][0]["content"]);
            }
            finally { Console.SetOut(old); }
        }

        // Work orders: a user close only hides the shown window, an application exit lets it close
        [Fact]
        public void WorkOrder_ShownWindow_DoesNotBlockApplicationExit()
        {
            using (var add = new frmAddWorkOrder())
            {
                add.Show();
                var onClosing = typeof(Form).GetMethod("OnFormClosing", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                var exit = new FormClosingEventArgs(CloseReason.ApplicationExitCall, false);
                onClosing.Invoke(add, new object[] { exit });
                Assert.False(exit.Cancel);
                var user = new FormClosingEventArgs(CloseReason.UserClosing, false);
                onClosing.Invoke(add, new object[] { user });
                Assert.True(user.Cancel);
                Assert.False(add.Visible);
            }
        }

        // Settings centre: settings the window updates on the server are read back by the same window
        [Fact]
        public void Setting_Updated_IsReadBack()
        {
            WCClient.Code.Config.ServerURL = ServerUrl + "/";   // as the config gives it
            WCClient.Code.Config.AccountID = 600000 + new Random().Next(99999);
            using (var frm = new frmSetting())
            {
                frm.UpdateSettings(new System.Collections.Generic.List<object> { new JObject { ["paramname"] = "RobotName", ["paramvalue"] = "小助手" } });
                var read = JObject.Parse(frm.GetSettings(new System.Collections.Generic.List<WCClient.Code.Models.SettingParam> { new WCClient.Code.Models.SettingParam { paramname = "RobotName" } }));
                Assert.Equal("小助手", (string)read["plist"][0]["paramvalue"]);
            }
        }

        // Settings centre, invite module: what its page saves comes back to its page
        [Fact]
        public void Setting_InviteModule_ReadsBackWhatItSaved()
        {
            WCClient.Code.Config.ServerURL = ServerUrl + "/";
            WCClient.Code.Config.AccountID = 600000 + new Random().Next(99999);
            long permission = WCClient.Code.Config.Permission;
            WCClient.Code.Config.Permission = -1;   // may open every module
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                using (var frm = new frmSetting())
                {
                    frm.Show();
                    frm.LoadModule("invite");
                    PagePart.Call(frm, "frmSetting JsSetting/JsInviteObject.#SET_SETTING [{\"KEY_INVITE_WORD\":\"进群\"}]");
                    Assert.True(Wait(() => sw.ToString().Contains("js> #SET_SETTING_RESULT")));
                    PagePart.Call(frm, "frmSetting JsSetting/JsInviteObject.#GET_SETTING []");
                    Assert.True(Wait(() => sw.ToString().Contains("js> #GET_SETTING_RESULT")));
                }
            }
            finally { Console.SetOut(old); WCClient.Code.Config.Permission = permission; }
            Assert.Contains("\"KEY_INVITE_WORD\":\"进群\"", sw.ToString());
        }
    }
}
