using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // Marketing: the marketing window and the JsMarketingObject it registers, driven through the page stand-in.
    // The object's function names come from the hidden string table, so the page reaches them by their placeholders.
    [Collection("Config")]
    public class JsMarketingTests
    {
        [Fact]
        public void PictureCall_DecodesTheUrlAndOpensItInTheViewer()
        {
            Config.AccountID = 900000 + new Random().Next(99999);
            Directory.CreateDirectory(Config.CacheImageDir);
            string name = "m" + Guid.NewGuid().ToString("N") + ".png";
            using (var bmp = new System.Drawing.Bitmap(30, 10)) bmp.Save(Path.Combine(Config.CacheImageDir, name));
            string url = System.Web.HttpUtility.UrlEncode("http://127.0.0.1:1/files/" + name);
            using (var frm = new frmMarketing())
            {
                PagePart.Call(frm, "frmMarketing JsMarketingObject.#50262 [\"" + url + "\"]");
                PictureBox box = Find(frmPictureViewer.Instance);
                Assert.NotNull(box.Image);
                Assert.Equal(30, box.Image.Width);
                frmPictureViewer.Instance.Hide();
            }
        }

        // Personal settings: proxy, screenshot hotkey and a batch of options saved by the page read back on the next open.
        [Fact]
        public void PersonalSetting_ProxyHotkeyAndBatchOptions_ReadBackOnNextOpen()
        {
            Config.AccountID = 900000 + new Random().Next(99999);
            using (var form = new frmPersonalSetting())
            {
                form.Show();
                PagePart.Call(form, "frmPersonalSetting save_proxy [{\"UseProxy\":1,\"ProxyAddress\":\"127.0.0.1\",\"ProxyPort\":3128,\"ProxyUsername\":\"pu\",\"ProxyPassword\":\"pp\"}]");
                PagePart.Call(form, "frmPersonalSetting save_setting [{\"paramname\":\"ScreenShortCut\",\"value\":\"Ctrl+Alt+Q\"}]");
                Pump(() => Config.UserSetting.ScreenShortCut == "3,81");
                PagePart.Call(form, "frmPersonalSetting save_action [[{\"paramname\":\"NewMsgPop\",\"value\":1},{\"paramname\":\"AutoLogin\",\"value\":1}]]");
                Pump(() => new WCClient.Code.Data.SettingData().GetSettingItem().AutoLogin == 1);
            }
            string js = Capture(() => { using (var again = new frmPersonalSetting()) { again.Show(); Pump(() => false, 1500); } });
            Assert.Contains("\"ScreenShortCut\":\"Ctrl+Alt+Q\"", js);
            Assert.Contains("\"NewMsgPop\":1", js);
            Assert.Contains("\"UseProxy\":1,\"ProxyAddress\":\"127.0.0.1\",\"ProxyPort\":3128,\"ProxyUsername\":\"pu\"", js);
            Assert.Equal(1, new WCClient.Code.Data.SettingData().GetSettingItem().AutoLogin);  // kept in the account database
        }

        // Picture viewer: a cached picture opened, zoomed with the wheel and rotated from its menu; frmViewer shows viewer data.
        [Fact]
        public void PictureViewer_ZoomsWithTheWheelAndRotatesFromTheMenu()
        {
            Config.AccountID = 900000 + new Random().Next(99999);
            Directory.CreateDirectory(Config.CacheImageDir);
            string name = "r" + Guid.NewGuid().ToString("N") + ".png";
            using (var bmp = new System.Drawing.Bitmap(40, 20)) bmp.Save(Path.Combine(Config.CacheImageDir, name));
            var viewer = frmPictureViewer.Instance;
            viewer.ShowPicture("http://127.0.0.1:1/files/" + name);
            PictureBox box = Find(viewer);
            int width = box.Width;
            typeof(Control).GetMethod("OnMouseWheel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(box, new object[] { new MouseEventArgs(MouseButtons.None, 0, 5, 5, 120) });
            Assert.Equal((int)(width * 1.6), box.Width);   // one notch in = x1.6, height follows the picture's 2:1
            Assert.InRange(box.Height, box.Width / 2 - 1, box.Width / 2 + 1);
            box.ContextMenuStrip.Items[1].PerformClick();   // rotate
            Assert.Equal(20, box.Image.Width);
            Assert.Equal(40, box.Image.Height);
            viewer.Hide();

            var data = new WCClient.Code.Models.ViewerData { items = new System.Collections.Generic.List<WCClient.Code.Models.ViewerItem> { new WCClient.Code.Models.ViewerItem() }, index = 0 };
            string js = Capture(() => { frmViewer.Instance.ShowViewer(data); Pump(() => false, 1500); frmViewer.Instance.Hide(); });
            Assert.Contains("SetInterface({\"items\":[", js);
        }

        // A downloaded file that is not a picture ends as a failed download does, with no exception on the UI thread
        [Fact]
        public void PictureViewer_DownloadedFileThatIsNoPicture_EndsAsAFailedDownload()
        {
            Config.AccountID = 900000 + new Random().Next(99999);
            Directory.CreateDirectory(Config.CacheImageDir);
            Directory.CreateDirectory(Path.Combine(global::Server.Store.Dir, "files"));
            string name = "t" + Guid.NewGuid().ToString("N") + ".png";
            File.WriteAllText(Path.Combine(global::Server.Store.Dir, "files", name), "not a picture");
            var viewer = frmPictureViewer.Instance;
            Func<string, string> title = url =>
            {
                viewer.ShowPicture(url);
                string before = viewer.Text;
                Pump(() => viewer.Text != before, 10000);
                return viewer.Text;
            };
            string failed = title(TestServer.Url + "/files/none" + name);   // the server has no such file
            Assert.Equal(failed, title(TestServer.Url + "/files/" + name));
            viewer.Hide();
        }

        static void Pump(Func<bool> done, int ms = 20000)
        {
            for (var end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end && !done();) { Application.DoEvents(); Thread.Sleep(20); }
        }

        static string Capture(Action a)
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try { a(); } finally { Console.SetOut(old); }
            return sw.ToString();
        }

        static PictureBox Find(Control c)
        {
            foreach (Control k in c.Controls) { var p = k as PictureBox ?? Find(k); if (p != null) return p; }
            return null;
        }
    }
}
