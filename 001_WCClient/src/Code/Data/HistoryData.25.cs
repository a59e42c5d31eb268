/*
 * Builds per-channel traffic reports from the SQLite history tables. It counts visit rows in
 * visithistory and session rows in sessionhistory, either per calendar day or per clock hour. Each
 * public method opens its own connection under a read lock on the shared dataLock and walks the
 * requested range one bucket at a time. For each bucket it runs four COUNT queries, one for each
 * channelid from 1 to 4, and stores the counts in one StatisticsChannelReportItem keyed by the
 * bucket start as text. A failed query discards the whole report and returns null; an empty
 * connection string returns null without touching the database.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 按天统计每个通道的访问量
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public Dictionary<string, StatisticsChannelReportItem> StatisticChannelVisitByDay(DateTime begin, DateTime end, string where = "")
        {
            // Stays null unless the inner query block is reached, so a failure while opening the
            // connection also returns null.
            Dictionary<string, StatisticsChannelReportItem> reportData = null;

            // Checked before the lock is taken, so this early return needs no ExitReadLock.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接字符串为空，StatisticChannelVisitByDay方法无法继续执行");
                return reportData;
            }

            try
            {
                // Taken inside the try so the finally below releases it; read mode lets these
                // counts run alongside other readers of dataLock.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        // SQLiteHelper runs every query of this call on this one open connection
                        // through the shared command.
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper db = new SQLiteHelper(cmd);

                        try
                        {
                            // One parameter map serves every bucket; each pass overwrites the
                            // begin and end entries, so all four queries of a bucket see the same
                            // window.
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            // Created only here, so a range with begin after end skips the loop
                            // and returns this empty dictionary rather than null.
                            reportData = new Dictionary<string, StatisticsChannelReportItem>();
                            string sql = string.Empty;

                            // Drops the time of day and any milliseconds so buckets start at
                            // midnight; begin at 09:30 starts the first bucket at 00:00 that day,
                            // so earlier rows from that day are counted too.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);

                            // end is not truncated, so every day whose midnight is at or before
                            // end is kept. Begin at 09:30 on one day and end at 00:00 two days
                            // later gives three buckets, and the last covers the whole third day.
                            for (; begin <= end; begin = begin.AddDays(1))
                            {
                                parms["begin"] = begin;
                                // Bucket start plus one day minus one second, i.e. 23:59:59.
                                // BETWEEN includes both ends, so using the next midnight would
                                // count a row in two buckets.
                                parms["end"] = begin.AddDays(1).AddSeconds(-1);

                                StatisticsChannelReportItem visitItem = new StatisticsChannelReportItem();

                                // channelid 1 fills desktopvisitcount; ids 2, 3 and 4 below fill
                                // mobilevisitcount, mpvisitcount and appletvisitcount.
                                sql = "SELECT COUNT(1) FROM visithistory WHERE (visittime BETWEEN @begin AND @end) AND channelid=1";
                                // where is appended as raw SQL text joined with AND, so callers
                                // pass a condition on visithistory columns, not a value. It is
                                // added to each of the four queries.
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                // Four scalar queries run per day, so a 30-day range issues 120
                                // queries while the read lock is held.
                                visitItem.desktopvisitcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM visithistory WHERE (visittime BETWEEN @begin AND @end) AND channelid=2";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                visitItem.mobilevisitcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM visithistory WHERE (visittime BETWEEN @begin AND @end) AND channelid=3";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                visitItem.mpvisitcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM visithistory WHERE (visittime BETWEEN @begin AND @end) AND channelid=4";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                visitItem.appletvisitcount = db.ExecuteScalar<int>(sql, parms);

                                // Keyed by the bucket start as yyyy-MM-dd; each pass advances a
                                // full day, so keys never repeat within one call.
                                reportData.Add(begin.ToString("yyyy-MM-dd"), visitItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A single failed query drops the partly built report, so callers
                            // never receive a report with some days missing.
                            reportData = null;
                            LogHelper.Log("StatisticChannelVisitByDay:查询按通道每天访问量统计失败:" + ex.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the query loop, such as opening the connection,
                // when reportData is still null.
                LogHelper.Log("StatisticChannelVisitByDay:查询按通道每天访问量统计失败:" + ex.ToString());
            }
            finally
            {
                // Runs on every path once the try is entered, balancing the EnterReadLock above.
                dataLock.ExitReadLock();
            }

            // Null after any logged failure; otherwise holds one entry per day from the truncated
            // begin up to end.
            return reportData;
        }

        /// <summary>
        /// 按时统计每个通道的访问量
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public Dictionary<string, StatisticsChannelReportItem> StatisticChannelVisitByHour(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsChannelReportItem> reportData = null;

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接字符串为空，StatisticChannelVisitByHour方法无法继续执行");
                return reportData;
            }

            try
            {
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper db = new SQLiteHelper(cmd);

                        try
                        {
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            reportData = new Dictionary<string, StatisticsChannelReportItem>();
                            string sql = string.Empty;

                            // Keeps the hour but drops minutes and seconds; begin at 09:30 starts
                            // the first bucket at 09:00.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0);

                            // Steps one hour at a time while the bucket start is not after end.
                            // Begin 09:30 and end 11:00 gives buckets at 09:00, 10:00 and 11:00,
                            // and the last runs to 11:59:59.
                            for (; begin <= end; begin = begin.AddHours(1))
                            {
                                parms["begin"] = begin;
                                // Ends each bucket at hh:59:59 so the inclusive BETWEEN does not
                                // overlap the next hour.
                                parms["end"] = begin.AddHours(1).AddSeconds(-1);

                                StatisticsChannelReportItem visitItem = new StatisticsChannelReportItem();

                                // Uses the same four channel queries as the daily visit report,
                                // narrowed to one hour.
                                sql = "SELECT COUNT(1) FROM visithistory WHERE (visittime BETWEEN @begin AND @end) AND channelid=1";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                visitItem.desktopvisitcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM visithistory WHERE (visittime BETWEEN @begin AND @end) AND channelid=2";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                visitItem.mobilevisitcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM visithistory WHERE (visittime BETWEEN @begin AND @end) AND channelid=3";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                visitItem.mpvisitcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM visithistory WHERE (visittime BETWEEN @begin AND @end) AND channelid=4";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                // A full day of hours issues 96 queries on this connection.
                                visitItem.appletvisitcount = db.ExecuteScalar<int>(sql, parms);

                                // Key is yyyy-MM-dd HH plus ":00" in 24-hour form, so the bucket
                                // starting at 15:00 ends in "15:00".
                                reportData.Add(begin.ToString("yyyy-MM-dd HH") + ":00", visitItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Drops the partial hourly report so a failure yields null instead of
                            // a report with missing hours.
                            reportData = null;
                            LogHelper.Log("StatisticChannelVisitByHour:按通道每时访问量统计失败:" + ex.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs failures that happen before the query loop, while reportData is still null.
                LogHelper.Log("StatisticChannelVisitByHour:按通道每时访问量统计失败:" + ex.ToString());
            }
            finally
            {
                // Releases the read lock on success and on failure alike.
                dataLock.ExitReadLock();
            }

            // Null after a logged failure; otherwise holds one entry per hour from the truncated
            // begin up to end.
            return reportData;
        }

        /// <summary>
        /// 按天统计每个通道的会话数量
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public Dictionary<string, StatisticsChannelReportItem> StatisticChannelChatByDay(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsChannelReportItem> reportData = null;

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接字符串为空，StatisticChannelChatByDay方法无法继续执行");
                return reportData;
            }

            try
            {
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper db = new SQLiteHelper(cmd);

                        try
                        {
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            reportData = new Dictionary<string, StatisticsChannelReportItem>();
                            string sql = string.Empty;

                            // Uses the same midnight truncation as the daily visit report, so
                            // visit and chat reports over one range have matching keys.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);

                            for (; begin <= end; begin = begin.AddDays(1))
                            {
                                parms["begin"] = begin;
                                parms["end"] = begin.AddDays(1).AddSeconds(-1);

                                StatisticsChannelReportItem chatItem = new StatisticsChannelReportItem();

                                // Counts sessionhistory rows by sessiontime rather than
                                // visithistory by visittime. channelid 1 to 4 fill
                                // desktopchatcount, mobilechatcount, mpchatcount and
                                // appletchatcount.
                                sql = "SELECT COUNT(1) FROM sessionhistory WHERE (sessiontime BETWEEN @begin AND @end) AND channelid=1";
                                // Here the where fragment must refer to sessionhistory columns,
                                // because it is appended to a query on that table.
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                chatItem.desktopchatcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM sessionhistory WHERE (sessiontime BETWEEN @begin AND @end) AND channelid=2";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                chatItem.mobilechatcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM sessionhistory WHERE (sessiontime BETWEEN @begin AND @end) AND channelid=3";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                chatItem.mpchatcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM sessionhistory WHERE (sessiontime BETWEEN @begin AND @end) AND channelid=4";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                chatItem.appletchatcount = db.ExecuteScalar<int>(sql, parms);

                                // Keyed by day as yyyy-MM-dd; the visit-count fields of each item
                                // keep their default values.
                                reportData.Add(begin.ToString("yyyy-MM-dd"), chatItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Discards the partial chat report, so callers see null rather than a
                            // report with some days missing.
                            reportData = null;
                            LogHelper.Log("StatisticChannelChatByDay:按通道每天会话量统计失败:" + ex.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers failures before the loop, such as opening the connection, and returns
                // null.
                LogHelper.Log("StatisticChannelChatByDay:按通道每天会话量统计失败:" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }

            // Null after any logged failure; an empty dictionary if begin was after end.
            return reportData;
        }

        /// <summary>
        /// 按时统计每个通道的会话数量
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public Dictionary<string, StatisticsChannelReportItem> StatisticChannelChatByHour(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsChannelReportItem> reportData = null;

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接字符串为空，StatisticChannelChatByHour方法无法继续执行");
                return reportData;
            }

            try
            {
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper db = new SQLiteHelper(cmd);

                        try
                        {
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            reportData = new Dictionary<string, StatisticsChannelReportItem>();
                            string sql = string.Empty;

                            // Truncates begin to the whole hour, so 14:45 becomes 14:00 and the
                            // first bucket covers 14:00:00 to 14:59:59.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0);

                            for (; begin <= end; begin = begin.AddHours(1))
                            {
                                parms["begin"] = begin;
                                // Ends each bucket one second before the next hour, matching the
                                // inclusive BETWEEN in the queries.
                                parms["end"] = begin.AddHours(1).AddSeconds(-1);

                                StatisticsChannelReportItem chatItem = new StatisticsChannelReportItem();

                                // Runs the same per-channel session counts as the daily chat
                                // report, limited to one hour.
                                sql = "SELECT COUNT(1) FROM sessionhistory WHERE (sessiontime BETWEEN @begin AND @end) AND channelid=1";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                chatItem.desktopchatcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM sessionhistory WHERE (sessiontime BETWEEN @begin AND @end) AND channelid=2";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                chatItem.mobilechatcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM sessionhistory WHERE (sessiontime BETWEEN @begin AND @end) AND channelid=3";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                chatItem.mpchatcount = db.ExecuteScalar<int>(sql, parms);

                                sql = "SELECT COUNT(1) FROM sessionhistory WHERE (sessiontime BETWEEN @begin AND @end) AND channelid=4";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                chatItem.appletchatcount = db.ExecuteScalar<int>(sql, parms);

                                // Key ends in "HH:00", matching the hourly visit report so the two
                                // can be lined up by key.
                                reportData.Add(begin.ToString("yyyy-MM-dd HH") + ":00", chatItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Drops the partial hourly chat report so a failure yields null
                            // instead of a report with missing hours.
                            reportData = null;
                            LogHelper.Log("StatisticChannelChatByHour:按时统计每个通道的会话数量:" + ex.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when the connection or command setup fails; reportData is still null.
                LogHelper.Log("StatisticChannelChatByHour:按时统计每个通道的会话数量:" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }

            // Null after any logged failure; otherwise holds one entry per hour from the truncated
            // begin up to end.
            return reportData;
        }
    }
}
