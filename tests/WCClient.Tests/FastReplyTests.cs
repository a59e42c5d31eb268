using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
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
    // The settings centre's fast-reply module: frmSetting registers JsFastReplyObject in the JsSetting frame when the
    // page loads the "fastreply" module; its functions are driven through the page stand-in against the server stand-in.
    // Most function names come from the hidden string table, so they are the placeholders ("#142850").
    [Collection("Config")]
    public class FastReplyTests
    {
        static readonly string ServerUrl = TestServer.Url + "/";

        // Runs the lines on the settings window and pumps the UI until a script containing waitFor reaches the page.
        static string Run(frmSetting form, string waitFor, params string[] lines)
        {
            var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                var h = form.Handle;
                foreach (var line in lines) PagePart.Call(form, "frmSetting " + line);
                var end = DateTime.Now.AddSeconds(10);
                while (DateTime.Now < end && !sw.ToString().Contains(waitFor)) { Application.DoEvents(); Thread.Sleep(20); }
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        // A reply as the web console keeps it on the server.
        static long KeptReply(string title)
        {
            string r = RequestCommon.HttpGetData(ServerUrl + "fastreply/put", "", new Dictionary<string, string> { ["title"] = title, ["content"] = "内容" });
            return (long)JObject.Parse(r)["data"]["id"];
        }

        static object LocalIsDel(long id)
        {
            using (var conn = new SQLiteConnection(new ReplyData()._ConnectionString))
            using (var cmd = new SQLiteCommand("SELECT isdel FROM broadcast WHERE id = @id", conn))
            {
                conn.Open();
                cmd.Parameters.AddWithValue("@id", id);
                return cmd.ExecuteScalar();
            }
        }

        // The page fetches the replies from the server into the local database, then deletes one: the server and the
        //    local copy mark it deleted and the page's list is updated
        [Fact]
        public void FastReply_FetchedThenDeleted_IsMarkedDeletedLocally()
        {
            Config.ServerURL = ServerUrl;
            Config.AccountID = 800000 + new Random().Next(99999);
            long id = KeptReply("问候 " + Guid.NewGuid().ToString("N"));
            using (var frm = new frmSetting())
            {
                var js = Run(frm, "import_reply_cb", "LoadModule [\"fastreply\"]",
                    "JsSetting/JsFastReplyObject.TestReplyForReceive [\"{\\\"id1\\\":1,\\\"seq1\\\":0,\\\"id2\\\":2,\\\"seq2\\\":0,\\\"kind\\\":1}\"]");
                Assert.Contains("event4method('import_reply_cb', true);", js);
                Assert.Equal(0L, Convert.ToInt64(LocalIsDel(id)));

                js = Run(frm, "currentFastReply = $.extend(", "JsSetting/JsFastReplyObject.#142850 [\"{\\\"#30548\\\":" + id + "}\"]");
                Assert.Contains("currentFastReply = $.extend(currentFastReply, {\"#30548\":" + id + "});", js);
                var end = DateTime.Now.AddSeconds(5);
                while (DateTime.Now < end && Convert.ToInt64(LocalIsDel(id)) != 1) { Application.DoEvents(); Thread.Sleep(20); }
                Assert.Equal(1L, Convert.ToInt64(LocalIsDel(id)));
            }
        }

        // Deleting a reply the server does not keep: the page gets the failure script, its list is left alone
        [Fact]
        public void FastReply_DeleteUnknownToTheServer_GetsTheFailureScript()
        {
            Config.ServerURL = ServerUrl;
            Config.AccountID = 800000 + new Random().Next(99999);
            using (var frm = new frmSetting())
            {
                var js = Run(frm, "#vXSGGJoHLZ", "LoadModule [\"fastreply\"]", "JsSetting/JsFastReplyObject.#142850 [\"{\\\"#30548\\\":99999999}\"]");
                Assert.Contains("#40680#vXSGGJoHLZ#7358", js);
                Assert.DoesNotContain("currentFastReply", js);
            }
        }
    }
}
