using System;
using System.IO;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // Job 16 (marketing): the marketing window and the JsMarketingObject it registers, driven through the page stand-in.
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

        static PictureBox Find(Control c)
        {
            foreach (Control k in c.Controls) { var p = k as PictureBox ?? Find(k); if (p != null) return p; }
            return null;
        }
    }
}
