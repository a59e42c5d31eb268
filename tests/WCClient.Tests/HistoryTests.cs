using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using WCClient.Code;
using WCClient.Code.Data;
using WCClient.Code.Data.History;
using WCClient.Code.Models;
using Xunit;

namespace WCClient.Tests
{
    /// <summary>
    /// History through the client's own history data classes, on a fresh account
    /// database made from the shipped schema.
    /// </summary>
    [Collection("Config")]
    public class HistoryTests
    {
        private static void UseFreshAccount()
        {
            Config.AccountID = 800000 + new Random().Next(99999);
            if (Directory.Exists(Config.AccountCacheDir)) Directory.Delete(Config.AccountCacheDir, true);
        }

        // Sessions and messages in the local history database, filtered search with paging
        [Fact]
        public void History_FilteredSearchWithPaging()
        {
            UseFreshAccount();
            HistoryData history = new HistoryData();
            DateTime day = new DateTime(2024, 3, 1, 9, 0, 0);
            using (SQLiteConnection conn = new SQLiteConnection(history._ConnectionString))
            {
                conn.Open();
                for (int i = 1; i <= 5; i++)
                {
                    SQLiteCommand cmd = new SQLiteCommand("insert into hsessionitem (sessionid,visitorid,visitorname,begintime) values (@id,@v,@n,@t)", conn);
                    cmd.Parameters.AddWithValue("@id", (long)i);
                    cmd.Parameters.AddWithValue("@v", i == 3 ? "other" : "v1");
                    cmd.Parameters.AddWithValue("@n", "访客" + i);
                    cmd.Parameters.AddWithValue("@t", day.AddHours(i));
                    cmd.ExecuteNonQuery();
                }
            }
            HMessageData messages = new HMessageData();
            Assert.True(messages.AddHMessageList(new List<HMessageItem>
            {
                new HMessageItem { msgid = "m1", sessionid = 4, content = "你好", contenttype = 0, createtime = day.AddHours(4), sender = "v1" },
                new HMessageItem { msgid = "m2", sessionid = 4, content = "在的", contenttype = 0, createtime = day.AddHours(4).AddMinutes(1), sender = "op" },
                new HMessageItem { msgid = "m3", sessionid = 4, content = "transfer", contenttype = 10, createtime = day.AddHours(4).AddMinutes(2), sender = "op" },
            }));

            // visitor v1 has 4 sessions after the start time; page 2 of size 3 holds the oldest one
            int count = 0;
            List<HSessionItem> page = history.GetHSessionList(2, 3, ref count, day, day.AddDays(1), "visitorid='v1'", " order by begintime desc");
            Assert.Equal(4, count);
            Assert.Single(page);
            Assert.Equal(1L, page[0].sessionid);
            page = history.GetHSessionList(1, 3, ref count, day.AddHours(3), day.AddDays(1), "visitorid='v1'", " order by begintime desc");
            Assert.Equal(new long[] { 5, 4 }, page.ConvertAll(s => s.sessionid).ToArray());
            Assert.Equal("访客4", history.GetHSessionItem(4).visitorname);

            // the session's messages, newest first, without the transfer notice (contenttype 10)
            List<TmpMessageItem> msgs = messages.GetHistoryMessages(4L);
            Assert.Equal(new[] { "在的", "你好" }, msgs.ConvertAll(m => m.content).ToArray());
        }

        // A visitor's record (frmViewHistory) lists each session once, though the history and the day's data both read it
        [Fact]
        public void History_RecordListsEachSessionOnce()
        {
            UseFreshAccount();
            using (SQLiteConnection conn = new SQLiteConnection(new HistoryData()._ConnectionString))
            {
                conn.Open();
                new SQLiteCommand("insert into tmpsessionitem(sessionid,visitorid,begintime,datasource) values (21,'v21','2024-03-01 10:00:00',1);" +
                    "insert into tmpmessageitem(msgid,sessionid,content,createtime) values ('m21',21,'hi','2024-03-01 10:00:01')", conn).ExecuteNonQuery();
            }
            long permission = Config.Permission;
            Config.Permission = -1;  // sees every operator's sessions
            try { Assert.Equal(new long[] { 21 }, HistoryData.GetHistoryRecord("v21").Keys.Select(s => s.sessionid).ToArray()); }
            finally { Config.Permission = permission; }
        }

        // A visitor's stored history (the history window's session detail) is read by the visitor id alone
        [Fact]
        public void History_DataOfAVisitorIsReadByItsIdAlone()
        {
            UseFreshAccount();
            HistoryData history = new HistoryData();
            using (SQLiteConnection conn = new SQLiteConnection(history._ConnectionString))
            {
                conn.Open();
                new SQLiteCommand("insert into tb_history_session(sessionid,visitorid,begintime) values (31,'v31','2024-03-01 10:00:00'),(32,'other','2024-03-01 11:00:00');" +
                    "insert into tb_history_message(msgid,sessionid,content,postdatetime) values ('m31',31,'hi','2024-03-01 10:00:01')", conn).ExecuteNonQuery();
            }
            List<TmpSessionData> data = history.GetHistoryData("v31");
            Assert.Equal(new long[] { 31 }, data.Select(d => d.session.sessionid).ToArray());
            Assert.Equal(new[] { "hi" }, data[0].msgs.Select(m => m.content).ToArray());
        }

        // Operator state records: the total for paging counts only the records of the asked range
        [Fact]
        public void OperatorStates_RecordCountCoversOnlyTheRange()
        {
            UseFreshAccount();
            HOperatorLogData log = new HOperatorLogData();
            DateTime day = new DateTime(2024, 3, 5, 9, 0, 0);
            Assert.True(log.SaveOperatorLogData(new List<HOperatorStatusItem>
            {
                new HOperatorStatusItem { operatorname = "op1", ip = "10.0.0.1", acttime = day, status = 0 },
                new HOperatorStatusItem { operatorname = "op1", ip = "10.0.0.1", acttime = day.AddHours(8), status = 1 },
                new HOperatorStatusItem { operatorname = "op1", ip = "10.0.0.1", acttime = day.AddDays(-10), status = 0 },
            }));
            int count = 0;
            var table = log.GetStateStatisticsDataTable(day.Date, day.Date.AddDays(1), 1, 10, ref count);
            Assert.Equal(2, table.Rows.Count);
            Assert.Equal(2, count);
        }

        // Operator state records read page by page: page 1 starts at the first record, page 2 after the first page
        [Fact]
        public void OperatorStates_ListPagesStartAtTheirFirstRecord()
        {
            UseFreshAccount();
            HOperatorLogData log = new HOperatorLogData();
            DateTime day = new DateTime(2024, 3, 5, 9, 0, 0);
            Assert.True(log.SaveOperatorLogData(new List<HOperatorStatusItem>
            {
                new HOperatorStatusItem { operatorname = "op1", ip = "10.0.0.1", acttime = day, status = 0 },
                new HOperatorStatusItem { operatorname = "op1", ip = "10.0.0.1", acttime = day.AddHours(1), status = 1 },
                new HOperatorStatusItem { operatorname = "op1", ip = "10.0.0.1", acttime = day.AddHours(2), status = 0 },
            }));
            int count = 0;
            var page1 = log.GetStateStatisticsList(day.Date, day.Date.AddDays(1), 1, 2, ref count);
            var page2 = log.GetStateStatisticsList(day.Date, day.Date.AddDays(1), 2, 2, ref count);
            Assert.Equal(3, count);
            Assert.Equal(new[] { day, day.AddHours(1) }, page1.Select(s => s.acttime).ToArray());
            Assert.Equal(new[] { day.AddHours(2) }, page2.Select(s => s.acttime).ToArray());
        }

        // State detail of a past day: the agent's last status, with no row closing it, lasts up to the end of the range
        [Fact]
        public void StateDetail_LastStatusOfAPastRangeEndsAtTheRangeEnd()
        {
            UseFreshAccount();
            HistoryData history = new HistoryData();
            DateTime day = new DateTime(2024, 3, 5);
            using (SQLiteConnection conn = new SQLiteConnection(history._ConnectionString))
            {
                conn.Open();
                new SQLiteCommand("create table if not exists T_UserStates (operatorname TEXT, state INTEGER, acttime DATETIME, ip TEXT, iplocation TEXT)", conn).ExecuteNonQuery();
                foreach (var row in new[] { Tuple.Create(1, 9), Tuple.Create(2, 10), Tuple.Create(1, 20) })
                {
                    SQLiteCommand cmd = new SQLiteCommand("insert into T_UserStates (operatorname,state,acttime,ip,iplocation) values ('op1',@s,@t,'10.0.0.1','')", conn);
                    cmd.Parameters.AddWithValue("@s", row.Item1);
                    cmd.Parameters.AddWithValue("@t", day.AddHours(row.Item2));
                    cmd.ExecuteNonQuery();
                }
            }
            var items = history.GetStateDetailStatisticsList(day, day.AddDays(1), "op1");
            Assert.Equal(new double[] { 3600, 36000, 14400 }, items.Select(i => i.span).ToArray());
        }

        // Page statistics: a page's invalid count holds only its chats that were not valid
        [Fact]
        public void ChatPageDomain_InvalidCountHoldsOnlyInvalidChats()
        {
            UseFreshAccount();
            HistoryData history = new HistoryData();
            DateTime day = new DateTime(2024, 3, 5);
            using (SQLiteConnection conn = new SQLiteConnection(history._ConnectionString))
            {
                conn.Open();
                new SQLiteCommand("create table if not exists ChatPageInfo (Url TEXT, StartTime DATETIME, EndTime DATETIME, VisitGuid TEXT, PageCount INTEGER, ValidChat INTEGER, MsgCount INTEGER, RobMsgCount INTEGER)", conn).ExecuteNonQuery();
                for (int i = 0; i < 3; i++)
                {
                    SQLiteCommand cmd = new SQLiteCommand("insert into ChatPageInfo (Url,StartTime,EndTime,VisitGuid,PageCount,ValidChat,MsgCount,RobMsgCount) values ('http://a/',@t,@t,@g,1,@v,1,0)", conn);
                    cmd.Parameters.AddWithValue("@t", day.AddHours(9 + i));
                    cmd.Parameters.AddWithValue("@g", "g" + i);
                    cmd.Parameters.AddWithValue("@v", i == 0 ? 0 : 1);
                    cmd.ExecuteNonQuery();
                }
            }
            StatisticsItem item = history.GetChatPageDomainStatisticsList(day, day.AddDays(1)).Single();
            Assert.Equal(2, item.validchat);
            Assert.Equal(1, item.invalidcount);
        }

        // A session's evaluation that cannot be written is reported as not saved
        [Fact]
        public void History_UpdateOfAnUnknownColumnIsReportedAsFailed()
        {
            UseFreshAccount();
            HistoryData history = new HistoryData();
            Assert.True(history.UpdateColumns(7, new Dictionary<string, object> { { "visitorname", "访客7" } }));
            Assert.False(history.UpdateColumns(7, new Dictionary<string, object> { { "nosuchcolumn", 1 } }));
        }
    }
}
