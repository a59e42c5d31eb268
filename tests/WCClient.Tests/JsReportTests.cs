using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Forms;
using Xunit;

namespace WCClient.Tests
{
    // Reports as frmReport registers JsReportObject, driven through the page stand-in.
    // The page's function names come from the hidden string table, so they are the placeholders ("#172078").
    [Collection("Config")]
    public class JsReportTests
    {
        static string Run(string line, string waitFor, int ms = 10000)
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                using (var frm = new frmReport())
                {
                    var h = frm.Handle;
                    PagePart.Call(frm, line);
                    var end = DateTime.Now.AddMilliseconds(ms);
                    while (DateTime.Now < end && (waitFor == null || !sw.ToString().Contains(waitFor)))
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
        public void StatisticsOfTheLastSevenDaysReachThePageWithTheirTotals()
        {
            var js = Run("frmReport JsReportObject.#172078 [{\"datetype\":3,\"mode\":0,\"where\":\"\"}]", "window.showReportStatistics(");
            Assert.Contains("window.showReportStatistics({\"ReportList\":[", js);
            Assert.Contains("\"ReportTotal\":{\"visitcount\":0", js);
        }

        [Fact]
        public void ACustomRangeOverNinetyDaysIsRefusedAndNoReportIsBuilt()
        {
            var js = Run("frmReport JsReportObject.#172078 [{\"datetype\":0,\"dtbegin\":\"2024-01-01 00:00:00\",\"dtend\":\"2024-06-01 00:00:00\",\"mode\":0}]", null, 1500);
            Assert.Contains("alertMessage('90')", js);
            Assert.DoesNotContain("showReportStatistics", js);
        }

        [Fact]
        public void KeywordStatisticsAreHandedToThePagesCompletionCallback()
        {
            var old = Console.Out;
            var sw = new StringWriter();
            Console.SetOut(TextWriter.Synchronized(sw));
            try
            {
                using (var frm = new frmReport())
                {
                    var h = frm.Handle;
                    var global = frm.Chromium.GlobalObject;
                    var report = (WCClient.Code.JSObjects.JsReportObject)global.GetType().GetMethod("Get", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(global, new object[] { "JsReportObject" });
                    report.GetStatistics("");
                    var end = DateTime.Now.AddSeconds(10);
                    while (DateTime.Now < end && !sw.ToString().Contains("OnGetStatisticsComplete")) { Application.DoEvents(); Thread.Sleep(20); }
                }
            }
            finally { Console.SetOut(old); }
            Assert.Contains("if(window.OnGetStatisticsComplete){window.OnGetStatisticsComplete({\"list\":", sw.ToString());
        }

        [Fact]
        public void SourceStatisticsOfTheSeededRowsInRangeReachThePage()
        {
            Config.AccountID = 600000 + new Random().Next(99999);
            if (Directory.Exists(Config.AccountCacheDir)) Directory.Delete(Config.AccountCacheDir, true);
            using (var conn = new SQLiteConnection(new HistoryData()._ConnectionString))
            {
                conn.Open();
                new SQLiteCommand("insert into t_SourceStatistics(zone,sTime,times,totalTime,positionType,isUsed,isAttended,del,online) values " +
                    "('z1','2024-03-05 10:00:00',4,100,0,1,1,'Y',null),('z2','2024-03-06 11:00:00',6,200,1,0,0,'Y',null)," +
                    "('z1','2024-03-07 09:00:00',5,50,0,1,0,null,'Y'),('z3','2024-04-02 09:00:00',9,90,0,1,0,'Y',null);" +
                    "insert into t_HistoryEp(createDate,total,isNew,ding,reLogin,lordplayer,del) values ('2024-03-05 10:00:00',10,0,3,2,'p1','Y')", conn).ExecuteNonQuery();
            }
            var js = Run("frmReport JsReportObject.#172078 [{\"datetype\":0,\"dtbegin\":\"2024-03-01 00:00:00\",\"dtend\":\"2024-03-31 23:59:59\",\"mode\":0,\"where\":\"\"}]", "window.showReportStatistics(");
            // the deleted-source row: two zones, 10 entries in March (April's row is out of range), 4 of them used
            Assert.Contains("\"source\":\"2\",\"searchkey\":null,\"operatorname\":null,\"TopZone\":2,\"AllEP\":10,\"TotalOnlineTime\":300,\"DayLastOnlineTime\":30.0,\"DispatchCount\":1,\"UsedEP\":4,\"ClickRate\":\"40.00%\"", js);
            Assert.Contains("\"LuckyCount\":20,\"ListenCount\":2,\"OnlyAttendEP\":4", js);
            Assert.Contains("\"source\":\"3\",\"searchkey\":null,\"operatorname\":null,\"TopZone\":1,\"AllEP\":5", js);
        }
    }
}
