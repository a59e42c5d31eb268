using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // History as frmHistory registers JsHistoryObject, driven through the page stand-in.
    // The page's function names come from the hidden string table, so they are the placeholders ("#117802").
    [Collection("Config")]
    public class JsHistoryTests
    {
        // Runs one page call on a fresh history window and collects the scripts sent back to the page.
        static string Run(string line, string waitFor, int ms = 10000, Func<bool> done = null)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                using (var frm = new frmHistory())
                {
                    var h = frm.Handle;
                    PagePart.Call(frm, line);
                    var end = DateTime.Now.AddMilliseconds(ms);
                    while (DateTime.Now < end && (waitFor == null || !sw.ToString().Contains(waitFor)) && (done == null || !done()))
                    {
                        Application.DoEvents();
                        Thread.Sleep(20);
                    }
                }
            }
            finally { Console.SetOut(old); }
            return sw.ToString();
        }

        [Fact]
        public void PageChangeListsTheRequestedPageFromTheLocalDatabase()
        {
            var js = Run("frmHistory JsHistoryObject.#117802 [2]", "finishList(");
            Assert.Contains("finishList(", js);
            Assert.Contains("\"pageindex\":2", js);
        }

        [Fact]
        public void SearchOverNinetyDaysIsRefusedWithTheRangeTip()
        {
            var js = Run("frmHistory JsHistoryObject.#117776 [{\"timetype\":0,\"begintime\":\"2024-01-01 00:00:00\",\"endtime\":\"2024-06-01 00:00:00\"}]", "SearchRangeSarting(");
            Assert.Contains("SearchRangeSarting(", js);
            Assert.DoesNotContain("finishList(", js);
        }
    

        // A fresh account database (shipped schema) with four sessions on 2024-03-01 in SESSION and one in hsessionitem.
        static void FreshSessions()
        {
            Config.AccountID = 700000 + new Random().Next(99999);
            if (Directory.Exists(Config.AccountCacheDir)) Directory.Delete(Config.AccountCacheDir, true);
            using (var conn = new SQLiteConnection(new HistoryData()._ConnectionString))
            {
                conn.Open();
                new SQLiteCommand("insert into SESSION(sessionid,visitorid,createtime,session_id,original_id,data_source,initiatorip) values " +
                    "(11,'v11','2024-03-01 10:00:00',11,'bob-1',1,''),(12,'v12','2024-03-01 11:00:00',12,'bob-2',0,'')," +
                    "(13,'v13','2024-03-01 12:00:00',13,'alice',1,''),(14,'v14','2024-03-01 13:00:00',14,'bob-3',1,'10.0.0.14');" +
                    "insert into hsessionitem(sessionid,visitorid,visitorname,begintime) values (11,'v11','Bob','2024-03-01 10:00:00')", conn).ExecuteNonQuery();
            }
        }

        [Fact]
        public void SearchListsOnlyTheSessionsMatchingTheFilterNewestFirst()
        {
            FreshSessions();
            long permission = Config.Permission;
            Config.Permission = -1;  // sees every operator's sessions
            string js;
            try { js = Run("frmHistory JsHistoryObject.#117776 [{\"timetype\":0,\"begintime\":\"2024-03-01 00:00:00\",\"endtime\":\"2024-03-02 00:00:00\",\"customer\":\"bob\",\"source\":1}]", "finishList("); }
            finally { Config.Permission = permission; }
            string list = js.Substring(js.IndexOf("finishList("));
            Assert.Contains("\"total\":2", list);
            Assert.True(list.IndexOf("\"sessionid\":14") < list.IndexOf("\"sessionid\":11"));
            Assert.DoesNotContain("\"sessionid\":12", list);
            Assert.Contains("\"initiatorip\":\"10.0.0.14\"", list);  // the row carries the columns the list query reads
        }

        [Fact]
        public void SearchWithTheShowHiddenPermissionKeepsHiddenDeviceSessions()
        {
            FreshSessions();
            long permission = Config.Permission;
            Config.Permission = -1;  // sees every operator's sessions, the hidden devices' ones too (k56)
            string js;
            try { js = Run("frmHistory JsHistoryObject.#117776 [{\"timetype\":0,\"begintime\":\"2024-03-01 00:00:00\",\"endtime\":\"2024-03-02 00:00:00\",\"customer\":\"bob\"}]", "finishList("); }
            finally { Config.Permission = permission; }
            string list = js.Substring(js.IndexOf("finishList("));
            Assert.Contains("\"total\":3", list);
            Assert.Contains("\"sessionid\":12", list);
        }

        [Fact]
        public void HistoryDetailOpensTheVisitorsRecordAndItsVoiceBecomesMp3()
        {
            FreshSessions();
            Func<frmViewHistory> viewer = () => Application.OpenForms.OfType<frmViewHistory>().FirstOrDefault();
            Run("frmHistory JsHistoryObject.LoadHistoryDetail [{\"#7618\":11,\"#24230\":\"x\"}]", null, 10000, () => viewer() != null);
            // the code runs "ffmpeg.exe" (the host's name): give it one on the PATH
            string bin = Path.Combine(Path.GetTempPath(), "ffmpeg-exe");
            Directory.CreateDirectory(bin);
            if (!File.Exists(Path.Combine(bin, "ffmpeg.exe"))) System.Diagnostics.Process.Start("ln", "-s /usr/bin/ffmpeg " + Path.Combine(bin, "ffmpeg.exe")).WaitForExit();
            Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
            var amr = new System.Collections.Generic.List<byte>(System.Text.Encoding.ASCII.GetBytes("#!AMR\n"));
            for (int i = 0; i < 50; i++) { amr.Add(0x3c); amr.AddRange(new byte[31]); }  // 50 AMR-NB 12.2k frames
            string upload = Path.Combine(bin, "v1.amr");
            File.WriteAllBytes(upload, amr.ToArray());
            // the voice is on the server; the cache's voice folder does not exist yet
            string source = TestServer.Url + Newtonsoft.Json.Linq.JObject.Parse(System.Text.Encoding.UTF8.GetString(new System.Net.WebClient().UploadFile(TestServer.Url + "/wcservicepic.ashx", upload)))["data"]["path"];
            Assert.False(Directory.Exists(Config.CacheVoiceDir));
            using (var frm = viewer())
            {
                Assert.Equal("v11", frm.VisitorID);
                var old = Console.Out; var sw = new StringWriter(); Console.SetOut(TextWriter.Synchronized(sw));
                try
                {
                    PagePart.Call(frm, "frmViewHistory ScanRecord [{\"name\":\"v1\",\"path\":\"" + source + "\"}]");
                    for (int i = 0; i < 500 && !sw.ToString().Contains("OnVoiceReady("); i++) { Application.DoEvents(); Thread.Sleep(20); }
                }
                finally { Console.SetOut(old); }
                Assert.Contains("v1.mp3", sw.ToString());
                Assert.True(new FileInfo(Path.Combine(Config.CacheVoiceDir, "v1.mp3")).Length > 1000);
            }
        }

        [Fact]
        public void ASearchWhoseSyncCouldNotStartIsSyncedWhenRunAgain()
        {
            // the history server takes another window's sync request and has not answered yet
            var server = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            server.Start();
            string url = Config.ServerURL;
            Config.ServerURL = "http://127.0.0.1:" + ((System.Net.IPEndPoint)server.LocalEndpoint).Port + "/";
            Config.AccountID = 700000 + new Random().Next(99999);
            Func<Func<bool>, bool> wait = done =>
            {
                var end = DateTime.Now.AddSeconds(10);
                while (DateTime.Now < end && !done()) { Application.DoEvents(); Thread.Sleep(20); }
                return done();
            };
            try
            {
                using (var frm = new frmHistory())
                {
                    var h = frm.Handle;
                    Assert.True(SynchHistoryData.Start(new DateTime(2024, 3, 1), new DateTime(2024, 3, 2), "frmReport"));
                    Assert.True(wait(() => server.Pending()));
                    var held = server.AcceptTcpClient();
                    // the window's own account: under Mono a named mutex outlives Close while the pool thread that
                    // took it lives, so a second sync of one account in one process would end before its request
                    Config.AccountID++;
                    string search = "frmHistory JsHistoryObject.#117776 [{\"timetype\":0,\"begintime\":\"2024-03-05 00:00:00\",\"endtime\":\"2024-03-06 00:00:00\"}]";
                    PagePart.Call(frm, search);   // refused while the other sync runs: the local records are listed at once
                    SynchHistoryData.Instance.Stop();   // the other sync is stopped, so it retries no more
                    held.Close();                 // and ends without data
                    Assert.True(wait(() => !SynchHistoryData.Instance.IsBusy));
                    PagePart.Call(frm, search);   // the same search again: its sync now asks the server
                    Assert.True(wait(() => server.Pending()));
                    SynchHistoryData.Instance.Stop();   // its own sync ends while the window is still open
                    server.Stop();
                    wait(() => !SynchHistoryData.Instance.IsBusy);
                }
            }
            finally
            {
                Config.ServerURL = url;
                server.Stop();
                wait(() => !SynchHistoryData.Instance.IsBusy);
            }
        }

        // The report statistics read from the account's history database, on tables no file creates: the test makes them.

        [Fact]
        public void SourceFriendLinkRatingsCountEachSatisfactionValueUnderOneGrade()
        {
            Config.AccountID = 700000 + new Random().Next(99999);
            if (Directory.Exists(Config.AccountCacheDir)) Directory.Delete(Config.AccountCacheDir, true);
            var data = new HistoryData();
            using (var conn = new SQLiteConnection(data._ConnectionString))
            {
                conn.Open();
                new SQLiteCommand("create table mybalance(msgid,customerid,campaigncode,CreateTime);" +
                    "create table mycustomerinfo(customerid,hiscustomerid,campaigncode,totalpagecount,messagecount,CreateTime);" +
                    "create table mywaitcustomer(campaigncode,messagecount,CreateTime);" +
                    "create table myscore(scoreid,satisfaction,campaigncode,CreateTime);" +
                    "insert into mybalance values (1,'c1','spring','2024-03-01 10:00:00'),(2,'c2','spring','2024-03-01 11:00:00'),(3,'c3','spring','2024-03-01 12:00:00');" +
                    "insert into mycustomerinfo values ('c1',1,'spring',2,3,'2024-03-01 10:00:00'),('c2',2,'spring',2,3,'2024-03-01 11:00:00'),('c3',3,'spring',2,3,'2024-03-01 12:00:00');" +
                    // one rating of value 1, two of value 2, one of value 3
                    "insert into myscore values (1,1,'spring','2024-03-01 10:30:00'),(2,2,'spring','2024-03-01 11:30:00'),(3,2,'spring','2024-03-01 12:30:00'),(4,3,'spring','2024-03-01 12:40:00')", conn).ExecuteNonQuery();
            }
            var item = data.GetSourceFriendLinkStatisticsList(new DateTime(2024, 3, 1), new DateTime(2024, 3, 2)).Single();
            Assert.Equal(1, item.scoregood);
            Assert.Equal(2, item.scoregeneral);
            Assert.Equal(1, item.scorebad);
            // the second breakdown names the same grades: the best is the good score, the good one the general score
            Assert.Equal(item.scoregood, item.bestcount);
            Assert.Equal(item.scoregeneral, item.goodcount);
        }
    }
}
