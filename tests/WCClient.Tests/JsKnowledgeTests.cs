using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>Settings centre: the settings page asks the window for a module through the
    /// LoadModule function the window registers on the page; the knowledge module (JsKnowledgeObject, registered
    /// under the hidden name "#39666") opens the question editor frmQuestion.</summary>
    [Collection("Config")]
    public class JsKnowledgeTests
    {
        static readonly string ServerUrl = TestServer.Url + "/";

        // The page's LoadModule call registers the module's object in the JsSetting frame and loads its script;
        //    the next module replaces it.
        [Fact]
        public void Setting_PageLoadsModule_ThenAnotherReplacesIt()
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            bool autoreply, afterSwitch, fastreply;
            try
            {
                using (var setting = new frmSetting())
                {
                    PagePart.Call(setting, "frmSetting LoadModule [\"autoreply\"]");
                    autoreply = setting.Chromium.GlobalObjectForFrame("JsSetting").ContainsKey("JsAutoReplyObject");
                    PagePart.Call(setting, "frmSetting LoadModule [\"fastreply\"]");
                    afterSwitch = setting.Chromium.GlobalObjectForFrame("JsSetting").ContainsKey("JsAutoReplyObject");
                    fastreply = setting.Chromium.GlobalObjectForFrame("JsSetting").ContainsKey("JsFastReplyObject");
                }
            }
            finally { Console.SetOut(old); }
            string js = sw.ToString();
            Assert.DoesNotContain("not registered", js);
            Assert.True(autoreply);
            Assert.False(afterSwitch);
            Assert.True(fastreply);
            Assert.Contains("js> LoadJS(", js);
        }

        const string Module = "frmSetting JsSetting/#39666.";

        // Opens the knowledge module, lets the editor (frmQuestion) run its page lines, calls the module's function.
        static string Knowledge(string call, params string[] questionLines)
        {
            Config.ServerURL = ServerUrl;
            Config.AccountID = 700000 + new Random().Next(99999);
            Config.Permission = -1;
            string calls = Path.GetTempFileName();
            File.WriteAllLines(calls, questionLines);
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            Environment.SetEnvironmentVariable("HTMLUI_CALLS", calls);
            try
            {
                using (var setting = new frmSetting())
                {
                    var h = setting.Handle;
                    // the user confirms every confirmation box
                    var confirm = new System.Windows.Forms.Timer { Interval = 200 };
                    confirm.Tick += (s, e) => { foreach (Form f in new System.Collections.ArrayList(Application.OpenForms)) if (f is frmConfirmBox) f.DialogResult = DialogResult.OK; };
                    confirm.Start();
                    PagePart.Call(setting, "frmSetting LoadModule [\"#39642\"]");
                    PagePart.Call(setting, Module + call);
                    var end = DateTime.Now.AddSeconds(3);
                    while (DateTime.Now < end) { Application.DoEvents(); Thread.Sleep(20); }
                    confirm.Dispose();
                }
            }
            finally { Environment.SetEnvironmentVariable("HTMLUI_CALLS", null); Console.SetOut(old); File.Delete(calls); }
            return sw.ToString();
        }

        // The knowledge page's function opens the question editor; the saved question is kept by the server and handed
        //    to the page's list, whose summary counts it
        [Fact]
        public void Knowledge_EditorSavesAQuestion_TheServerKeepsIt_ThePageListsIt()
        {
            string content = "refund" + new Random().Next(99999);
            string js = Knowledge("PlayOptionalMedia []", "frmQuestion save [{\"QU_ID\":\"0\",\"QU_CONTENT\":\"" + content + "\",\"QU_ITEM_A\":\"a\",\"QU_ITEM_B\":\"\",\"QU_ITEM_C\":\"\",\"QU_ITEM_D\":\"\",\"QU_ITEM_E\":\"\",\"QU_ITEM_F\":\"\",\"QU_ITEM_G\":\"\",\"QU_ITEM_H\":\"\",\"QU_ITEM_I\":\"\",\"QU_TYPE\":\"1\",\"QU_ANALYSIS\":\"\",\"QU_SCORE\":\"5\"}]");
            Assert.Contains("js> loaderror(", js);
            Assert.Contains("js> UpdateQuestion({\"QU_ID\":", js);
            Assert.Contains("\"QU_CONTENT\":\"" + content + "\",", js);
            Assert.Single(Server.Store.All("questions"), q => (string)q["QU_CONTENT"] == content);
            Assert.Contains("js> RefreshSummary(1)", js);
        }

        // Knowledge downloaded after the user confirms: the server keeps the request, the page is told which ids are done
        [Fact]
        public void Knowledge_ConfirmedDownload_ReachesTheServer_ThePageIsTold()
        {
            string ids = new Random().Next(99999) + "|" + new Random().Next(99999);
            string js = Knowledge("PlayKnowledage [\"" + ids + "\"]");
            Assert.Contains("js> downloadEnd('OK','" + ids + "')", js);
            Assert.Single(Server.Store.All("knowledgedownloads"), q => (string)q["json"] == ids);
        }

        // The export the page's SaveFile runs (after its save dialog) into the given file; gives the scripts the page got
        static string Export(string file)
        {
            Config.ServerURL = ServerUrl;
            Config.Permission = -1;
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                using (var setting = new frmSetting())
                {
                    var h = setting.Handle;
                    PagePart.Call(setting, "frmSetting LoadModule [\"#39642\"]");
                    var frame = setting.Chromium.GlobalObjectForFrame("JsSetting");   // the object the page reaches as #39666
                    var knowledge = (WCClient.Code.JSObjects.JsKnowledgeObject)frame.GetType().GetMethod("Get", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(frame, new object[] { "#39666" });
                    knowledge.createExcel(file);
                    var end = DateTime.Now.AddSeconds(3);
                    while (DateTime.Now < end && !sw.ToString().Contains("#135962") && !sw.ToString().Contains("#40680")) { Application.DoEvents(); Thread.Sleep(20); }
                }
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        // The export: the server's knowledge is written to the chosen file
        [Fact]
        public void Knowledge_Export_WritesTheServersKnowledgeToTheFile()
        {
            string question = "export" + new Random().Next(99999), file = Path.GetTempFileName() + ".xls";
            Server.Store.Put("knowledge", new Newtonsoft.Json.Linq.JObject { ["accountid"] = Server.Program.Accounts[0]["accountid"], ["question"] = question, ["answer"] = "a", ["typeid"] = 1 });
            string js = Export(file);
            var rows = WCClient.Code.Common.NPOIHelper.ReadToDataTable(file, "sheet1");
            Assert.Contains(rows.Rows.Cast<System.Data.DataRow>(), r => (string)r["question"] == question);
            Assert.Contains("js> #435944", js);
            File.Delete(file);
        }

        // An export whose file cannot be written (its folder does not exist): the page gets the failure script, not the done one
        [Fact]
        public void Knowledge_ExportToAnUnwritableFile_ThePageIsToldItFailed()
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"), "knowledge.xls");
            string js = Export(file);
            Assert.False(File.Exists(file));
            Assert.Contains("js> #40680", js);
            Assert.DoesNotContain("js> #435944", js);
        }

        // The editor closed without saving: nothing reaches the page's list
        [Fact]
        public void Knowledge_EditorClosedWithoutSaving_ListsNothing()
        {
            string js = Knowledge("PlayOptionalMedia []", "frmQuestion closedlg []");
            Assert.Contains("js> loaderror(", js);
            Assert.DoesNotContain("UpdateQuestion(", js);
            Assert.DoesNotContain("RefreshSummary(", js);
        }
    }
}
