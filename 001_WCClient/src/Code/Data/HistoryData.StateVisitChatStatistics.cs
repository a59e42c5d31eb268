/*
 * Builds operator and visitor statistics from the SQLite history database. Each public method
 * first returns null when _ConnectionString is empty. Otherwise it takes the shared dataLock read
 * lock, opens a fresh connection wrapped by SQLiteHelper, and runs parameterised queries, with any
 * caller-supplied where fragment appended in parentheses; the lock is released in finally.
 * GetStateDetailStatisticsList turns an operator's ordered state rows into timed segments, while
 * the four StatisticVisit/StatisticChat methods step through calendar days or hours, run several
 * COUNT queries per bucket, and key each result by a formatted time label. A null result means the
 * connection string was missing or a query failed; an empty collection means no rows or no
 * buckets.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        #region 统计相关
        /// <summary>
        /// Merges consecutive T_UserStates rows that share a state into one segment per run. Each
        /// segment carries the run's first acttime, ip and iplocation, and its length in seconds up
        /// to the next row with a different state. The last run is closed at end, or at the current
        /// time if end lies in the future. Example: rows at 09:00 state 1, 09:10 state 1 and 09:30
        /// state 2, with end 10:00 already past, give state 1 at 09:00 for 1800 seconds and state 2
        /// at 09:30 for 1800 seconds.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsStateDetailItem> GetStateDetailStatisticsList(DateTime begin, DateTime end, string operatorname, string where = "")
        {
            List<StatisticsStateDetailItem> res = null;
            // Checked before the lock is taken, so this early null return never touches dataLock.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetStateDetailStatisticsList _ConnectionString 链接字符串为空");
                return res;
            }
            try
            {
                // Held for the whole query and released in the finally below, so every path after
                // this point passes through ExitReadLock.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand comm = new SQLiteCommand())
                    {
                        conn.Open();
                        comm.Connection = conn;
                        SQLiteHelper hp = new SQLiteHelper(comm);
                        try
                        {
                            Dictionary<string, object> paraobj = new Dictionary<string, object>();
                            paraobj.Add("@begintime", begin);
                            paraobj.Add("@endtime", end);
                            paraobj.Add("@operatorname", operatorname);
                            string strsql = string.Empty;
                            // res becomes non-null only here, so a failure before this point, such
                            // as opening the connection, leaves the method returning null.
                            res = new List<StatisticsStateDetailItem>();
                            // A value of -1 marks that no run has started yet; the pre* variables
                            // describe the run currently open, and the cur* variables describe the
                            // row being read.
                            int prestate = -1;
                            DateTime prebegintime = DateTime.MinValue;
                            string preiplocation = string.Empty;
                            string preip = string.Empty;
                            int curstate = -1;
                            DateTime curbegintime = DateTime.MinValue;
                            string curiplocation = string.Empty;
                            string curip = string.Empty;
                            strsql = "SELECT * FROM T_UserStates WHERE operatorname=@operatorname";
                            // The caller's where text is inserted verbatim inside parentheses and
                            // ANDed with the operator filter, so it must be a complete SQL
                            // condition over T_UserStates columns.
                            strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                            // Ascending acttime order is required because segment lengths are
                            // differences between successive state changes; rows out of order
                            // would give negative spans.
                            strsql += " AND acttime>=@begintime AND acttime<=@endtime ORDER BY acttime ASC";
                            DataTable dt = hp.Select(strsql, paraobj);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // These resets repeat the initial values above; the loop relies on
                                // prestate being -1 when it starts.
                                prestate = -1;
                                prebegintime = DateTime.MinValue;
                                curiplocation = string.Empty;
                                curip = string.Empty;
                                preiplocation = string.Empty;
                                preip = string.Empty;
                                foreach (DataRow dr in dt.Rows)
                                {
                                    curstate = CheckData.Check_Int(dr["state"]);
                                    curbegintime = CheckData.Check_DateTime(dr["acttime"]);
                                    curip = CheckData.Check_String(dr["ip"]);
                                    curiplocation = CheckData.Check_String(dr["iplocation"]);
                                    // The first row only opens a run; nothing is emitted until a
                                    // row with a different state arrives.
                                    if (prestate == -1)
                                    {
                                        prestate = curstate;
                                        prebegintime = curbegintime;
                                        preiplocation = curiplocation;
                                        preip = curip;
                                        continue;
                                    }
                                    else if (curstate == prestate)
                                    {
                                        // Rows repeating the current state extend the open run, so
                                        // their time, ip and location are ignored.
                                        continue;
                                    }
                                    // A state change closes the open run, whose span runs in
                                    // seconds from the run's first row to this row's acttime.
                                    StatisticsStateDetailItem item = new StatisticsStateDetailItem();
                                    item.operatorname = operatorname;
                                    item.acttime = prebegintime;
                                    item.state = prestate;
                                    item.span = (curbegintime - prebegintime).TotalSeconds;
                                    item.ip = preip;
                                    item.iplocation = preiplocation;
                                    res.Add(item);
                                    // The row that changed the state becomes the start of the next
                                    // open run.
                                    prestate = curstate;
                                    prebegintime = curbegintime;
                                    preiplocation = curiplocation;
                                    preip = curip;
                                }
                                // After the loop one run is still open, and it is closed here
                                // because no later row exists to end it.
                                if (prestate != -1 && prebegintime != DateTime.MinValue)
                                {
                                    // Closing at end counts time through the end of the requested
                                    // window; capping at DateTime.Now keeps a window that reaches
                                    // into the future from stretching the last span past the
                                    // present.
                                    curbegintime = end;
                                    if (curbegintime > DateTime.Now)
                                        curbegintime = DateTime.Now;
                                    StatisticsStateDetailItem item = new StatisticsStateDetailItem();
                                    item.operatorname = operatorname;
                                    item.acttime = prebegintime;
                                    item.state = prestate;
                                    item.span = (curbegintime - prebegintime).TotalSeconds;
                                    item.ip = preip;
                                    item.iplocation = preiplocation;
                                    res.Add(item);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A query or conversion failure discards the partial list, so callers
                            // get null rather than half-built results.
                            res = null;
                            LogHelper.Log("GetStateDetailStatisticsList Exception:" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner try, such as opening the connection, are only logged;
                // res keeps whatever value it had, which is null if the list was never created.
                LogHelper.Log("GetStateDetailStatisticsList Exception:" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return res;
        }

        /// <summary>
        /// Returns one StatisticsVisitItem per calendar day, from begin's day through the last day
        /// whose midnight is not after end, keyed "yyyy-MM-dd". Each day runs three counts: all
        /// T_Visitor rows (visitorcount), the rows with newvisit=1 (visitcount), and the distinct
        /// accessid values in T_Message (pagecount). Example: begin at 15:30 on one day and end at
        /// 10:00 two days later yield three keys.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, StatisticsVisitItem> StatisticVisitByDay(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsVisitItem> res = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("StatisticVisitByDay _ConnectionString 链接字符串为空");
                return res;
            }
            try
            {
                // All bucket queries run under this one read lock and this one connection.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand comm = new SQLiteCommand())
                    {
                        conn.Open();
                        comm.Connection = conn;
                        SQLiteHelper hp = new SQLiteHelper(comm);
                        try
                        {
                            Dictionary<string, object> paraobj = new Dictionary<string, object>();
                            res = new Dictionary<string, StatisticsVisitItem>();
                            string strsql = string.Empty;
                            // Truncating to midnight aligns every bucket with a calendar day; the
                            // time of day in begin is discarded, so the first day is counted in
                            // full.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                            // A day is included when its midnight is at or before end, and that
                            // whole day is counted even past end. If end precedes begin's
                            // midnight, the loop never runs and an empty dictionary is returned.
                            while (begin <= end)
                            {
                                // Setting the keys through the indexer overwrites the previous
                                // bucket's values, so one parameter dictionary serves every
                                // iteration; Add would throw on the second pass.
                                paraobj["@begintime"] = begin;
                                // The bucket ends one second before the next midnight, at
                                // 23:59:59, and both bounds are inclusive in the queries.
                                paraobj["@endtime"] = begin.AddDays(1d).AddSeconds(-1d);
                                StatisticsVisitItem item = new StatisticsVisitItem();
                                strsql = "SELECT COUNT(*) FROM T_Visitor WHERE visittime>=@begintime AND visittime<=@endtime";
                                // The same where text is appended to all three queries, so it has
                                // to be valid against both T_Visitor and T_Message.
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.visitorcount = hp.ExecuteScalar<int>(strsql, paraobj);
                                strsql = "SELECT COUNT(*) FROM T_Visitor WHERE newvisit=1 AND visittime>=@begintime AND visittime<=@endtime";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.visitcount = hp.ExecuteScalar<int>(strsql, paraobj);
                                strsql = "SELECT COUNT(DISTINCT accessid) FROM T_Message WHERE acctime>=@begintime AND acctime<=@endtime";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                // This count comes back as an object and is converted with
                                // Check_Int, while the two counts above use the generic
                                // ExecuteScalar.
                                item.pagecount = CheckData.Check_Int(hp.ExecuteScalar(strsql, paraobj));
                                // Keys stay unique because begin advances by a full day on each
                                // pass; Add would throw on a duplicate.
                                res.Add(begin.ToString("yyyy-MM-dd"), item);
                                begin = begin.AddDays(1d);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failing count drops the whole dictionary, including days already
                            // filled.
                            res = null;
                            LogHelper.Log("StatisticVisitByDay Exception:" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticVisitByDay Exception:" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return res;
        }
        /// <summary>
        /// Computes the same three counts as StatisticVisitByDay, but for each clock hour, keyed by
        /// "yyyy-MM-dd HH" followed by the character 时.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, StatisticsVisitItem> StatisticVisitByHour(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsVisitItem> res = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("StatisticVisitByHour _ConnectionString 链接字符串为空");
                return res;
            }
            try
            {
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand comm = new SQLiteCommand())
                    {
                        conn.Open();
                        comm.Connection = conn;
                        SQLiteHelper hp = new SQLiteHelper(comm);
                        try
                        {
                            Dictionary<string, object> paraobj = new Dictionary<string, object>();
                            res = new Dictionary<string, StatisticsVisitItem>();
                            string strsql = string.Empty;
                            // Only minutes and seconds are dropped, so the first bucket is the
                            // hour containing begin; an hour is included while its start is at or
                            // before end.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0);
                            while (begin <= end)
                            {
                                paraobj["@begintime"] = begin;
                                // Each bucket spans HH:00:00 to HH:59:59 inclusive, so a full day
                                // issues 24 × 3 = 72 queries.
                                paraobj["@endtime"] = begin.AddHours(1d).AddSeconds(-1d);
                                StatisticsVisitItem item = new StatisticsVisitItem();
                                strsql = "SELECT COUNT(*) FROM T_Visitor WHERE visittime>=@begintime AND visittime<=@endtime";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.visitorcount = hp.ExecuteScalar<int>(strsql, paraobj);
                                strsql = "SELECT COUNT(*) FROM T_Visitor WHERE newvisit=1 AND visittime>=@begintime AND visittime<=@endtime";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.visitcount = hp.ExecuteScalar<int>(strsql, paraobj);
                                strsql = "SELECT COUNT(DISTINCT accessid) FROM T_Message WHERE acctime>=@begintime AND acctime<=@endtime";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.pagecount = CheckData.Check_Int(hp.ExecuteScalar(strsql, paraobj));
                                res.Add(begin.ToString("yyyy-MM-dd HH") + "时", item);
                                begin = begin.AddHours(1d);
                            }
                        }
                        catch (Exception ex)
                        {
                            res = null;
                            LogHelper.Log("StatisticVisitByHour Exception:" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticVisitByHour Exception:" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return res;
        }

        /// <summary>
        /// For each calendar day, counts new visits, distinct accessids with direction=2 messages
        /// (chatcount), and distinct accessids whose direction=2 messages contain a T_KeyWord
        /// keyword as a case-insensitive substring (validchat). It then derives two percentage
        /// strings against the new-visit count and a keyword hit total, msgcount. Day bucketing and
        /// keys follow StatisticVisitByDay.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, StatisticsChatItem> StatisticChatByDay(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsChatItem> res = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("StatisticChatByDay _ConnectionString 链接字符串为空");
                return res;
            }
            try
            {
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand comm = new SQLiteCommand())
                    {
                        conn.Open();
                        comm.Connection = conn;
                        SQLiteHelper hp = new SQLiteHelper(comm);
                        try
                        {
                            Dictionary<string, object> paraobj = new Dictionary<string, object>();
                            res = new Dictionary<string, StatisticsChatItem>();
                            string strsql = string.Empty;
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                            while (begin <= end)
                            {
                                paraobj["@begintime"] = begin;
                                paraobj["@endtime"] = begin.AddDays(1d).AddSeconds(-1d);
                                StatisticsChatItem item = new StatisticsChatItem();
                                strsql = "SELECT COUNT(*) FROM T_Visitor WHERE newvisit=1 AND visittime>=@begintime AND visittime<=@endtime";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                // visitcount here is the newvisit=1 count, and it is the
                                // denominator for both rates below.
                                item.visitcount = hp.ExecuteScalar<int>(strsql, paraobj);
                                strsql = "SELECT COUNT(DISTINCT accessid) FROM T_Message WHERE acctime>=@begintime AND acctime<=@endtime AND direction=2";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.chatcount = hp.ExecuteScalar<int>(strsql, paraobj);
                                // The LIKE join matches when the keyword occurs anywhere in the
                                // message; COUNT(DISTINCT m.accessid) counts each accessid once,
                                // however many keywords or messages match.
                                strsql = "SELECT COUNT(DISTINCT m.accessid) FROM T_Message m INNER JOIN T_KeyWord k ON m.message COLLATE NOCASE LIKE '%'||k.keyword||'%' WHERE acctime>=@begintime AND acctime<=@endtime AND direction=2";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.validchat = hp.ExecuteScalar<int>(strsql, paraobj);
                                // Rates are percentages of visitcount formatted with two decimals:
                                // chatcount 3 over visitcount 12 gives "25.00". A zero visitcount
                                // yields "0" instead of dividing by zero. Since chatcount is not
                                // limited to the counted visitors, the value can exceed 100.
                                if (item.visitcount > 0)
                                {
                                    item.chatrate = (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount) * 100d).ToString("0.00");
                                }
                                else
                                {
                                    item.chatrate = "0";
                                }
                                // validrate uses the same base and the same zero guard as
                                // chatrate.
                                if (item.visitcount > 0)
                                {
                                    item.validrate = (CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount) * 100d).ToString("0.00");
                                }
                                else
                                {
                                    item.validrate = "0";
                                }
                                // Without DISTINCT, the join yields one row per message and
                                // keyword pair, so a message containing two keywords counts twice.
                                strsql = "SELECT COUNT(*) FROM T_Message m INNER JOIN T_KeyWord k ON m.message COLLATE NOCASE LIKE '%'||k.keyword||'%' WHERE acctime>=@begintime AND acctime<=@endtime AND direction=2";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                int msgcount = CheckData.Check_Int(hp.ExecuteScalar(strsql, paraobj));
                                // A second pass matches against the response column of
                                // T_KeyWordClientMsg; the two totals are added, so a message
                                // matching entries in both tables is counted in each.
                                strsql = "SELECT COUNT(*) FROM T_Message m INNER JOIN T_KeyWordClientMsg k ON m.message COLLATE NOCASE LIKE '%'||k.response||'%' WHERE acctime>=@begintime AND acctime<=@endtime AND direction=2";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                int keyword1msgcount = CheckData.Check_Int(hp.ExecuteScalar(strsql, paraobj));
                                item.msgcount = msgcount + keyword1msgcount;
                                res.Add(begin.ToString("yyyy-MM-dd"), item);
                                begin = begin.AddDays(1d);
                            }
                        }
                        catch (Exception ex)
                        {
                            res = null;
                            LogHelper.Log("StatisticChatByDay Exception:" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticChatByDay Exception:" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return res;
        }

        /// <summary>
        /// Computes the same chat figures as StatisticChatByDay, but in one-hour buckets keyed
        /// "yyyy-MM-dd HH" followed by 时, the same key format StatisticVisitByHour uses.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, StatisticsChatItem> StatisticChatByHour(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsChatItem> res = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("StatisticChatByHour _ConnectionString 链接字符串为空");
                return res;
            }
            try
            {
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand comm = new SQLiteCommand())
                    {
                        conn.Open();
                        comm.Connection = conn;
                        SQLiteHelper hp = new SQLiteHelper(comm);
                        try
                        {
                            Dictionary<string, object> paraobj = new Dictionary<string, object>();
                            res = new Dictionary<string, StatisticsChatItem>();
                            string strsql = string.Empty;
                            // begin is moved to midnight of its day, not to the start of its hour,
                            // so the hourly buckets always start at 00:00 of begin's day and run
                            // through the last hour whose start is at or before end.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                            while (begin <= end)
                            {
                                paraobj["@begintime"] = begin;
                                // Each bucket covers HH:00:00 to HH:59:59 inclusive, and begin
                                // advances one hour per pass.
                                paraobj["@endtime"] = begin.AddHours(1d).AddSeconds(-1d);
                                StatisticsChatItem item = new StatisticsChatItem();
                                strsql = "SELECT COUNT(*) FROM T_Visitor WHERE newvisit=1 AND visittime>=@begintime AND visittime<=@endtime";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.visitcount = hp.ExecuteScalar<int>(strsql, paraobj);
                                strsql = "SELECT COUNT(DISTINCT accessid) FROM T_Message WHERE acctime>=@begintime AND acctime<=@endtime AND direction=2";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.chatcount = hp.ExecuteScalar<int>(strsql, paraobj);
                                strsql = "SELECT COUNT(DISTINCT m.accessid) FROM T_Message m INNER JOIN T_KeyWord k ON m.message COLLATE NOCASE LIKE '%'||k.keyword||'%' WHERE acctime>=@begintime AND acctime<=@endtime AND direction=2";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                item.validchat = hp.ExecuteScalar<int>(strsql, paraobj);
                                if (item.visitcount > 0)
                                {
                                    item.chatrate = (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount) * 100d).ToString("0.00");
                                }
                                else
                                {
                                    item.chatrate = "0";
                                }
                                if (item.visitcount > 0)
                                {
                                    item.validrate = (CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount) * 100d).ToString("0.00");
                                }
                                else
                                {
                                    item.validrate = "0";
                                }
                                strsql = "SELECT COUNT(*) FROM T_Message m INNER JOIN T_KeyWord k ON m.message COLLATE NOCASE LIKE '%'||k.keyword||'%' WHERE acctime>=@begintime AND acctime<=@endtime AND direction=2";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                int msgcount = CheckData.Check_Int(hp.ExecuteScalar(strsql, paraobj));
                                strsql = "SELECT COUNT(*) FROM T_Message m INNER JOIN T_KeyWordClientMsg k ON m.message COLLATE NOCASE LIKE '%'||k.response||'%' WHERE acctime>=@begintime AND acctime<=@endtime AND direction=2";
                                strsql += string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")";
                                int keyword1msgcount = CheckData.Check_Int(hp.ExecuteScalar(strsql, paraobj));
                                item.msgcount = msgcount + keyword1msgcount;
                                res.Add(begin.ToString("yyyy-MM-dd HH") + "时", item);
                                begin = begin.AddHours(1d);
                            }
                        }
                        catch (Exception ex)
                        {
                            // As in the daily version, one failing query discards every hour
                            // already collected.
                            res = null;
                            LogHelper.Log("StatisticChatByHour Exception:" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticChatByHour Exception:" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return res;
        }
        #endregion
    }
}
