using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>CRM: frmCRM with JsCrmObject (its page names are the hidden-string placeholders, "#117776"),
    /// and frmSCRM with JsSCrmObject, driven through the page stand-in as their pages would.</summary>
    [Collection("Config")]
    public class JsSCrmTests
    {
        static readonly string ServerUrl = TestServer.Url;

        // What another client (the web back office) posts to the server: kept there, handed out by the downloads.
        static void Post(string act, NameValueCollection f)
        {
            f["act"] = act;
            using (var wc = new WebClient()) wc.UploadValues(ServerUrl + "/", f);
        }

        // Runs calls-file lines on the form and pumps the UI until waitFor shows among the scripts sent to the page.
        static string Run(Formium form, string waitFor, params string[] lines)
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                form.Show();
                foreach (var line in lines) PagePart.Call(form, line);
                for (int i = 0; i < 300 && (waitFor == null || !sw.ToString().Contains(waitFor)); i++) { Application.DoEvents(); Thread.Sleep(50); }
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        // Search: dictionary and customers are downloaded into SQLite; the page gets the group counts from there
        [Fact]
        public void Crm_Search_DownloadsIntoSqlite_AndCountsTheGroup()
        {
            string url = Config.ServerURL; long perm = Config.Permission;
            long group = 700000 + new Random().Next(99999);
            string c1 = "c" + Guid.NewGuid().ToString("N"), c2 = "c" + Guid.NewGuid().ToString("N");
            Post("addDictionary", new NameValueCollection { ["dictid"] = group.ToString(), ["name"] = "VIP", ["kind"] = "1", ["isdel"] = "0" });
            Post("addCustomer", new NameValueCollection { ["customid"] = c1, ["name"] = "张三", ["tel"] = "13800000001", ["groupid"] = group.ToString(), ["isdel"] = "0" });
            Post("addCustomer", new NameValueCollection { ["customid"] = c2, ["name"] = "李四", ["groupid"] = group.ToString(), ["isdel"] = "0" });
            string js;
            try
            {
                Config.ServerURL = ServerUrl; Config.Permission = -1;   // all bits, as the test account signs in with
                using (var frm = new frmCRM())
                    js = Run(frm, "onEventWindow('OnLoadTagData'", "frmCRM JsCrmObject.#117776 [{\"txtName\":\"\"}]");
            }
            finally { Config.ServerURL = url; Config.Permission = perm; }
            Assert.Equal("张三", new CRMData().GetCustomItemByID(c1).name);
            Assert.Equal("13800000001", new CRMData().GetCustomItemByID(c1).tel);
            string tags = js.Split('\n').First(l => l.Contains("onEventWindow('OnLoadTagData'"));
            var data = JObject.Parse(tags.Substring(tags.IndexOf(',') + 1, tags.LastIndexOf(",''") - tags.IndexOf(',') - 1));
            var vip = data["GroupTag"].First(t => (long)t["dictid"] == group);
            Assert.Equal(2, (int)vip["num"]);
        }

        // Export: an operator without the export permission gets the refusal on the page and no file dialog
        [Fact]
        public void Crm_Export_WithoutPermission_IsRefused()
        {
            long perm = Config.Permission;
            string js;
            try
            {
                Config.Permission = 0;
                using (var frm = new frmCRM())
                    js = Run(frm, null, "frmCRM JsCrmObject.#117944 []");
            }
            finally { Config.Permission = perm; }
            Assert.Contains("js> #118190", js);
            Assert.DoesNotContain(Application.OpenForms.OfType<Form>(), f => f.Modal);
        }

        // SCRM window (top bar's showCRM opens it): frmSCRM registers JsSCrmObject; filters and chat view go to its page
        [Fact]
        public void Scrm_Filters_AndChatView_ReachTheWindowPage()
        {
            string js;
            using (var frm = new frmSCRM())
                js = Run(frm, "setChatView(",
                    "frmSCRM JsSCrmObject.set\u0077\uFE2Akefu\uFE2Adata [\"main\"]",
                    "frmSCRM JsSCrmObject.openNew\uFE2Asession [\"head\"]",
                    "frmSCRM JsSCrmObject.sendViewer\uFE2AEnter\uFE2Ama\u0067 [\"v100\"]");
            Assert.DoesNotContain("not registered", js);
            Assert.Contains("js> setRightMainFilter(\"main\")", js);
            Assert.Contains("js> setHeaderFilter(\"head\")", js);
            Assert.Contains("js> setChatView(\"v100\")", js);
        }
    }
}
