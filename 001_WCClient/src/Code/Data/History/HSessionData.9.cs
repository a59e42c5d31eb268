/*
 * Computes conversation and message statistics from a SQLite database. Each public method opens
 * its own connection from _ConnectionString while holding the qMBZwWSU34c read lock, and releases
 * the lock in a finally block. Every method runs count(*) or avg() queries over the v_conver,
 * v_summary or v_message views, filtered on v.starttime and optionally on a caller-supplied SQL
 * fragment appended after " and ". The per-day, per-hour and message methods step a cursor through
 * the range and issue one batch of queries per window, so the number of queries grows with the
 * span. On an empty connection string or any exception the methods log and return null instead of
 * throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data.History
{
    /// <summary>
    /// 会话数据操作类
    /// </summary>
    public partial class HSessionData : BaseData
    {
        /// <summary>
        /// 查询对话信息
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="where"></param>
        /// <returns></returns>
        public VConverItem GetVConver(DateTime begin, DateTime end, String where = "")
        {
            // Stays null when the connection string is null or empty or when any query throws, so
            // callers must check for null before reading the counts.
            VConverItem data = null;

            // isExistConn is true when the connection string is null or empty, that is when there
            // is nothing to connect to; the query block runs only when it is false.
            bool isExistConn = string.IsNullOrEmpty(_ConnectionString);
            if (!isExistConn)
            {
                try
                {
                    // The read lock is held for the whole life of the connection and released in
                    // the finally below, whether the queries succeed or throw.
                    qMBZwWSU34c.EnterReadLock();
                    using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand())
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            // The helper wraps this single command, so all four queries below
                            // share one open connection and one parameter dictionary bound to the
                            // same window.
                            SQLiteHelper helper = new SQLiteHelper(cmd);
                            var param = new Dictionary<String, Object>();
                            param["@starttime"] = begin;
                            param["@endtime"] = end;

                            // The where fragment is spliced in as raw SQL after " and ", so it
                            // must be a complete condition written against the alias v; the same
                            // fragment goes into all four queries so the figures describe the same
                            // set of rows.
                            String sqlstr = "select count(*) from v_conver v where v.starttime >=@starttime and v.starttime <=@endtime ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            data = new VConverItem();
                            // validchat receives the count of every row in the window, chatvalid
                            // only rows with msgcount>0 and invalidcount only rows with
                            // msgcount=0; rows whose msgcount is null or negative fall into
                            // neither of the last two.
                            data.validchat = helper.ExecuteScalar<int>(sqlstr, param);
                            sqlstr = "SELECT count(*)	    FROM	v_conver v WHERE     v.starttime >=@starttime AND v.starttime <=@endtime and v.msgcount>0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            data.chatvalid = helper.ExecuteScalar<int>(sqlstr, param);
                            sqlstr = "SELECT count(*)FROM	v_conver v WHERE v.starttime >=@starttime AND v.starttime <=@endtime AND v.msgcount =0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            data.invalidcount = helper.ExecuteScalar<int>(sqlstr, param);
                            sqlstr = " 	select avg(v.sessiontime) from v_conver v where v.starttime >=@starttime	AND v.starttime <=@endtime and v.msgcount>0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // avg yields a real value, or NULL when no row matches, so the result
                            // is read untyped and passed to Check_Int instead of going through
                            // ExecuteScalar<int>.
                            data.averagechat = CheckData.Check_Int(helper.ExecuteScalar(sqlstr, param));

                        }
                    }
                }
                catch (Exception ex)
                {
                    // Partial results are discarded, so callers never receive an item with only
                    // some of its fields filled.
                    data = null;
                    LogHelper.Log("DB获取对话信息概要信息错误:" + ex.ToString());
                }
                finally
                {
                    qMBZwWSU34c.ExitReadLock();
                }
            }
            else
            {
                LogHelper.Log("DB获取对话信息概要信息时不存在连接");
            }
            return data;
        }

        /// <summary>
        /// 按天查询对话统计
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="where"></param>
        /// <returns></returns>
        public List<StatisticConversation> StatisticConversationByDay(DateTime begin, DateTime end, String where = "")
        {
            List<StatisticConversation> data = null;

            bool isExistConn = string.IsNullOrEmpty(_ConnectionString);
            // Returns null right away, before the lock is taken, when the connection string is
            // null or empty.
            if (isExistConn)
            {
                LogHelper.Log("DB按天查询对话统计时不存在连接");
                return data;
            }

            try
            {
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        var sqlstr = string.Empty;
                        var param = new Dictionary<String, Object>();

                        // Truncating begin to midnight aligns windows to calendar days: a begin of
                        // 14:30 becomes 00:00 of the same day, so that whole day is counted.
                        begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                        var index = begin;
                        data = new List<StatisticConversation>();
                        // Every day whose midnight is at or before end gets a window. With end at
                        // 09:00 two days after begin's day, three windows result, and the last one
                        // still runs to 23:59:59. If end is before the truncated begin, an empty
                        // list is returned rather than null.
                        while (index <= end)
                        {
                            // The same dictionary is overwritten on each pass, so every query in
                            // this iteration binds the current day's bounds.
                            param["@starttime"] = index;
                            // Both bounds are inclusive, matching the >= and <= comparisons:
                            // 00:00:00 through 23:59:59 of the same day.
                            param["@endtime"] = index.AddDays(1).AddSeconds(-1);

                            var item = new StatisticConversation();

                            sqlstr = "select count(*) from v_conver v where v.starttime >=@starttime and v.starttime <=@endtime ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // vcount counts every conversation starting in the day; validchat and
                            // invalidcount below split them by msgcount being above or equal to
                            // zero.
                            item.vcount = helper.ExecuteScalar<int>(sqlstr, param);

                            sqlstr = "SELECT count(*)	FROM	v_conver v WHERE v.starttime >=@starttime AND v.starttime <=@endtime and v.msgcount>0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.validchat = helper.ExecuteScalar<int>(sqlstr, param);

                            sqlstr = "SELECT count(*)FROM	v_conver v WHERE v.starttime >=@starttime AND v.starttime <=@endtime AND v.msgcount =0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.invalidcount = helper.ExecuteScalar<int>(sqlstr, param);

                            sqlstr = " 	select avg(v.sessiontime) from v_conver v where v.starttime >=@starttime	AND v.starttime <=@endtime and v.msgcount>0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.avgspan = CheckData.Check_Int(helper.ExecuteScalar(sqlstr, param));

                            // The label holds only month and day, so a range spanning more than a
                            // year yields repeated labels in the list.
                            item.time = index.ToString("MM-dd");

                            data.Add(item);
                            index = index.AddDays(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                data = null;
                LogHelper.Log("DB按天查询对话统计错误:" + ex.ToString());
            }
            finally
            {
                qMBZwWSU34c.ExitReadLock();
            }

            return data;
        }

        /// <summary>
        /// 按小时查询对话统计
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="where"></param>
        /// <returns></returns>
        public List<StatisticConversation> StatisticConversationByHour(DateTime begin, DateTime end, String where = "")
        {
            List<StatisticConversation> data = null;

            bool isExistConn = string.IsNullOrEmpty(_ConnectionString);
            // Returns null before the lock is taken when the connection string is null or empty.
            if (isExistConn)
            {
                LogHelper.Log("DB按小时查询对话统计时不存在连接");
                return data;
            }

            try
            {
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        var sqlstr = string.Empty;
                        var param = new Dictionary<String, Object>();

                        // Minutes and seconds are dropped: a begin of 09:45 becomes 09:00, so the
                        // first window covers 09:00:00 through 09:59:59.
                        begin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0);
                        var index = begin;
                        data = new List<StatisticConversation>();
                        // One window per hour up to end, each running four queries. A one-week
                        // span gives 168 windows and 672 queries, all under the read lock.
                        while (index <= end)
                        {
                            param["@starttime"] = index;
                            param["@endtime"] = index.AddHours(1).AddSeconds(-1);

                            var item = new StatisticConversation();

                            sqlstr = "select count(*) from v_conver v where v.starttime >=@starttime and v.starttime <=@endtime ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.vcount = helper.ExecuteScalar<int>(sqlstr, param);

                            sqlstr = "SELECT count(*)	FROM	v_conver v WHERE v.starttime >=@starttime AND v.starttime <=@endtime and v.msgcount>0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.validchat = helper.ExecuteScalar<int>(sqlstr, param);

                            sqlstr = "SELECT count(*)FROM	v_conver v WHERE v.starttime >=@starttime AND v.starttime <=@endtime AND v.msgcount =0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.invalidcount = helper.ExecuteScalar<int>(sqlstr, param);

                            sqlstr = " 	select avg(v.sessiontime) from v_conver v where v.starttime >=@starttime	AND v.starttime <=@endtime and v.msgcount>0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.avgspan = CheckData.Check_Int(helper.ExecuteScalar(sqlstr, param));

                            // The label is the two-digit day of month, a space, the two-digit
                            // 24-hour hour and ":00"; for example, day 5 at hour 9 gives "05
                            // 09:00". The month is not included.
                            item.time = index.ToString("dd") + " " + index.ToString("HH") + ":00";

                            data.Add(item);
                            index = index.AddHours(1);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                data = null;
                LogHelper.Log("DB按小时查询对话统计错误:" + ex.ToString());
            }
            finally
            {
                qMBZwWSU34c.ExitReadLock();
            }

            return data;
        }

        /// <summary>
        /// 查询对话满意度统计
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="evaluatetypes">评价项（满意，一般，不满意等）</param>
        /// <param name="where"></param>
        /// <returns></returns>
        public List<StatisticEvaluate> StatisticEvaluate(DateTime begin, DateTime end, List<DictionaryItem> evaluatetypes, String where = "")
        {
            List<StatisticEvaluate> data = null;

            // A null or empty list of evaluation types returns null without logging and without
            // touching the database.
            if (evaluatetypes == null || evaluatetypes.Count == 0)
            {
                return data;
            }

            bool isExistConn = string.IsNullOrEmpty(_ConnectionString);
            if (isExistConn)
            {
                LogHelper.Log("DB查询对话满意度统计时不存在连接");
                return data;
            }

            try
            {
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        var param = new Dictionary<String, Object>();
                        // The bounds are used exactly as passed, with no truncation to day or
                        // hour, unlike the per-day and per-hour methods.
                        param.Add("@starttime", begin);
                        param.Add("@endtime", end);

                        var sqlstr = string.Empty;

                        data = new List<StatisticEvaluate>();

                        StatisticEvaluate track = null;
                        var num = 0;
                        // One entry is produced per evaluation type, in list order, and the
                        // unrated bucket is appended after the loop. The result therefore has
                        // evaluatetypes.Count + 1 items, and duplicate dictids yield duplicate
                        // entries.
                        foreach (var evaluate in evaluatetypes)
                        {
                            track = new StatisticEvaluate();

                            // The indexer overwrites @satisfaction on each iteration, so the one
                            // dictionary serves every per-type query.
                            param["@satisfaction"] = evaluate.dictid;
                            sqlstr = "select count(*) from v_summary v where v.starttime >=@starttime AND v.starttime <=@endtime and v.satisfaction = @satisfaction";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            num = CheckData.Check_Int(helper.ExecuteScalar(sqlstr, param));

                            track.msgcount = num;
                            // evaluateid is the dictid converted through Check_Int, while the
                            // count above is compared against the raw dictid.
                            track.evaluateid = CheckData.Check_Int(evaluate.dictid);
                            track.name = evaluate.name;

                            data.Add(track);
                        }

                        // This extra bucket counts summaries whose satisfaction is null or an
                        // empty string, using evaluateid 0 and the label 未评价. Rows whose
                        // satisfaction matches none of the given dictids are counted in no entry.
                        track = new StatisticEvaluate();

                        sqlstr = "select count(*) from v_summary v where v.starttime >=@starttime AND v.starttime <=@endtime and (v.satisfaction is null OR v.satisfaction = '')";
                        sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                        num = CheckData.Check_Int(helper.ExecuteScalar(sqlstr, param));

                        track.msgcount = num;
                        track.evaluateid = 0;
                        track.name = "未评价";

                        data.Add(track);
                    }
                }
            }
            catch (Exception ex)
            {
                data = null;
                LogHelper.Log("DB查询对话满意度统计信息错误:" + ex.ToString());
            }
            finally
            {
                qMBZwWSU34c.ExitReadLock();
            }

            return data;
        }

        /// <summary>
        /// 查询消息统计
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="where"></param>
        /// <returns>消息统计信息集合</returns>
        public Dictionary<String, StatisticsMessageItem> StatisticMessage(DateTime begin, DateTime end, String where = "")
        {
            Dictionary<String, StatisticsMessageItem> data = null;

            bool isExistConn = string.IsNullOrEmpty(_ConnectionString);
            if (isExistConn)
            {
                LogHelper.Log("DB查询消息统计时不存在连接");
                return data;
            }

            try
            {
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        var param = new Dictionary<String, Object>();

                        // Results are keyed by "MM-dd" per day, and each item also carries the
                        // full date in time.
                        data = new Dictionary<String, StatisticsMessageItem>();

                        var sqlstr = string.Empty;

                        // Same midnight truncation as the per-day method; here the loop advances
                        // begin itself, one day per pass, until it passes end.
                        begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                        for (; begin <= end; begin = begin.AddDays(1))
                        {
                            param["@starttime"] = begin;
                            param["@endtime"] = begin.AddDays(1).AddSeconds(-1);

                            var item = new StatisticsMessageItem();
                            //有效会话量
                            sqlstr = @"SELECT count(*)	FROM	v_conver v WHERE     v.starttime >=@starttime AND v.starttime <=@endtime and v.msgcount>0 ";
                            // The same where fragment is appended to this v_conver query and to
                            // the v_message queries below, so any column it names must exist in
                            // both views under alias v.
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.validchat = helper.ExecuteScalar<int>(sqlstr, param);

                            //客户

                            sqlstr = "select count(*) FROM v_message v WHERE v.starttime >=@starttime AND v.starttime <=@endtime and v.fromtype = 1 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // Messages with fromtype 1 are counted as vcount and fromtype 0 as
                            // ocount below, so msgcount covers only these two sender types.
                            item.vcount = CheckData.Check_Int(helper.ExecuteScalar(sqlstr, param));

                            //客服

                            sqlstr = "select count(*) FROM v_message v WHERE v.starttime >=@starttime AND v.starttime <=@endtime and v.fromtype = 0 ";
                            sqlstr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.ocount = CheckData.Check_Int(helper.ExecuteScalar(sqlstr, param));

                            //消息总量
                            item.msgcount = item.vcount + item.ocount;

                            //人均消息量
                            if (item.msgcount > 0 && item.validchat > 0)
                            {
                                // Math.Ceiling rounds the per-conversation average up: 7 messages
                                // over 3 valid conversations gives 7/3 ≈ 2.33, which becomes 3.
                                // When either count is 0 the field is not assigned, which also
                                // avoids dividing by zero.
                                item.avgmsgcount = Math.Ceiling((double)item.msgcount / (double)item.validchat);
                            }
                            //人均客户消息量
                            if (item.vcount > 0 && item.validchat > 0)
                            {
                                // Same rounding applied to messages with fromtype 1 only: 4 of
                                // them over 3 valid conversations gives 2.
                                item.avgcustomcount = Math.Ceiling((double)item.vcount / (double)item.validchat);
                            }

                            //人均客服消息量
                            if (item.ocount > 0 && item.validchat > 0)
                            {
                                // Same rounding for messages with fromtype 0; the three averages
                                // are rounded separately, so they need not add up.
                                item.avgoperatoridcount = Math.Ceiling((double)item.ocount / (double)item.validchat);
                            }

                            // time keeps the year, while the dictionary key below drops it.
                            item.time = begin.ToString("yyyy-MM-dd");

                            // Dictionary.Add throws on a duplicate key. A range longer than a year
                            // repeats an MM-dd key, the catch below handles the exception, and the
                            // whole result becomes null.
                            data.Add(begin.ToString("MM-dd"), item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                data = null;
                LogHelper.Log("DB查询消息统计错误:" + ex.ToString());
            }
            finally
            {
                qMBZwWSU34c.ExitReadLock();
            }

            return data;
        }
    }
}
