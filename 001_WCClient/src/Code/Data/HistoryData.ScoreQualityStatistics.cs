/*
 * Builds per-day and per-hour statistics of sent chat records from the SQLite table tb_chatrecord,
 * as partial members of HistoryData. Each of the five methods takes the shared static
 * HistoryData.dataLock in read mode, opens its own connection from _ConnectionString, and walks
 * forward in one-day or one-hour steps from midnight of the begin date while the step start is not
 * after end. For every step it runs separate parameterised COUNT queries. Each query is filtered
 * by send>0, the step's time window and an optional caller-supplied SQL condition, and the counts
 * are stored in a dictionary keyed by the step start as text. Errors are logged, and a failure
 * while querying yields a null result.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
		/// <summary>
		/// Returns, for each day from begin's date up to end, the number of sent chats and how many
		/// have scorestate good, general or bad, plus the share of rated chats as a percentage
		/// string. Days with no sent chats are left out, so the keys can have gaps. Returns null
		/// when no connection string is set or a query fails, and an empty dictionary when begin's
		/// date is after end. The NoInlining attribute keeps the JIT from inlining the method.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Dictionary<string, StatisticsScoreItem> StatisticScoreByDay(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsScoreItem> ss = null;
            // Without a connection string nothing is locked or opened; the method name is logged
            // and null is returned.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("StatisticScoreByDay");
                return ss;
            }
            try
            {
		        // Taken in read mode, so other read-mode holders of the shared lock can run at the
		        // same time; the finally block below releases it.
		        HistoryData.dataLock.EnterReadLock();
		        using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    // SQLiteHelper wraps this one command, so every query below runs on the same
                    // open connection.
                    SQLiteHelper sh = new SQLiteHelper(cmd);

                    try
                    {
                        // One parameter dictionary is reused: each loop pass overwrites both date
                        // entries before any query runs.
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        ss = new Dictionary<string, StatisticsScoreItem>();

                        string sql = string.Empty;
                        // Truncating to midnight makes each window start on a day boundary
                        // whatever time begin carried; for example, 14:20 becomes 00:00 of the
                        // same date.
                        begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                        // The test is against the window start, so end's day is included whenever
                        // its midnight is not after end. An end of exactly 00:00:00 still counts
                        // that whole day, because the window's upper bound does not depend on end.
                        while (begin<=end)
                        {
                            paras["@cbegindate"] = begin;
                            // The inclusive upper bound is one second before the next midnight, so
                            // the window runs 00:00:00 to 23:59:59 and adjacent days do not share
                            // a boundary second.
                            paras["@cenddate"] = begin.AddDays(1).AddSeconds(-1);
                            StatisticsScoreItem si = new StatisticsScoreItem();

                            sql = @"
SELECT
	count(ROWID) AS chatcount
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            // The caller's condition is wrapped in parentheses and ANDed on, so an
                            // OR inside it cannot widen the send and date filters. It is inserted
                            // as SQL text, not as a parameter, and must refer to columns of
                            // tb_chatrecord.
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            si.chatcount = sh.ExecuteScalar<int>(sql, paras);
                            // The three rating queries run only for days with sent chats, which
                            // also keeps chatcount from being zero in the rate division below.
                            if (si.chatcount > 0)
                            {
                                sql = @"
SELECT
	count(ROWID) AS scoregood
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate and scorestate='good'";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.scoregood = sh.ExecuteScalar<int>(sql, paras);

                                sql = @"
SELECT
	count(ROWID) AS scoregood
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate and scorestate='general'";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.scoregeneral = sh.ExecuteScalar<int>(sql, paras);

                                sql = @"
SELECT
	count(ROWID) AS scoregood
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate and scorestate='bad'";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.scorebad = sh.ExecuteScalar<int>(sql, paras);

                                // The rate is rated chats over all sent chats times 100, formatted
                                // with at most one decimal: 3 of 8 gives 37.5 and "37.5", 1 of 3
                                // gives 33.33 and "33.3", and 8 of 8 gives "100". Chats with any
                                // other scorestate count only in the divisor.
                                si.scorerate = ((CheckData.Check_Double(si.scoregood + si.scoregeneral + si.scorebad) / CheckData.Check_Double(si.chatcount)) * 100).ToString("0.#");

                                // The key is the day's midnight as text, ending in 00:00:00.
                                // Because begin grows on every pass, Add never meets a duplicate
                                // key.
                                ss.Add(begin.ToString("yyyy-MM-dd HH:mm:ss"), si);
                            }
                            begin = begin.AddDays(1);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any query error discards the partly built result, so callers get null
                        // instead of a half-filled dictionary.
                        ss = null;
                        LogHelper.Log("StatisticScoreByDay>$0STACK_TRACE$^" + e.ToString());
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the query loop, such as opening the connection, in
                // which case ss is still null.
                LogHelper.Log("StatisticScoreByDay>$0STACK_TRACE$^" + ex.ToString());
            }
            finally
            {
		        // Released after the using blocks have disposed the connection and command, so the
		        // lock covers the whole database session.
		        HistoryData.dataLock.ExitReadLock();
		    }	
            return ss;
        }
		/// <summary>
		/// Computes the same counts and rate as StatisticScoreByDay, but in one-hour windows. begin
		/// is still cut to midnight, so the hours start at 00:00 of begin's date even when begin
		/// has a later time. With end at 10:00 of that date there are eleven windows, 00:00 through
		/// 10:00. Hours without sent chats are left out.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Dictionary<string, StatisticsScoreItem> StatisticScoreByHour(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsScoreItem> ss = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("StatisticScoreByHour");
                return ss;
            }
            try
            {
		        HistoryData.dataLock.EnterReadLock();
		        using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper sh = new SQLiteHelper(cmd);

                    try
                    {
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        ss = new Dictionary<string, StatisticsScoreItem>();

                        string sql = string.Empty;
                        // Truncation to the day, not the hour, is what makes the hourly series
                        // always start at 00:00.
                        begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                        while (begin <= end)
                        {
                            paras["@cbegindate"] = begin;
                            // Each window covers HH:00:00 to HH:59:59 inclusive.
                            paras["@cenddate"] = begin.AddHours(1).AddSeconds(-1);
                            StatisticsScoreItem si = new StatisticsScoreItem();

                            sql = @"
SELECT
	count(ROWID) AS chatcount
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            si.chatcount = sh.ExecuteScalar<int>(sql, paras);
                            if (si.chatcount > 0)
                            {
                                sql = @"
SELECT
	count(ROWID) AS scoregood
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate and scorestate='good'";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.scoregood = sh.ExecuteScalar<int>(sql, paras);

                                sql = @"
SELECT
	count(ROWID) AS scoregood
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate and scorestate='general'";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.scoregeneral = sh.ExecuteScalar<int>(sql, paras);

                                sql = @"
SELECT
	count(ROWID) AS scoregood
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate and scorestate='bad'";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.scorebad = sh.ExecuteScalar<int>(sql, paras);

                                si.scorerate = ((CheckData.Check_Double(si.scoregood + si.scoregeneral + si.scorebad) / CheckData.Check_Double(si.chatcount)) * 100).ToString("0.#");

                                // The key is the hour followed by a literal ":00:00", which gives
                                // the same shape as the daily keys.
                                ss.Add(begin.ToString("yyyy-MM-dd HH") + ":00:00", si);
                            }
                            begin = begin.AddHours(1);
                        }
                    }
                    catch (Exception e)
                    {
                        ss = null;
                        LogHelper.Log("StatisticScoreByHour>$0STACK_TRACE$^" + e.ToString());
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticScoreByHour>$0STACK_TRACE$^" + ex.ToString());
            }
            finally
            {
		        HistoryData.dataLock.ExitReadLock();
		    }	
            return ss;
        }
		/// <summary>
		/// Counts sent chats per day by qualitystate (invalid, general, good and best) in four
		/// separate queries, using the same day windows and optional condition as
		/// StatisticScoreByDay. Unlike the score methods, every day in range gets an entry,
		/// including days where all four counts are zero, and no total or rate is computed.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Dictionary<string, StatisticsQualityItem> StatisticQualityByDay(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsQualityItem> ss = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("StatisticQualityByDay");
                return ss;
            }
            try
            {
		        HistoryData.dataLock.EnterReadLock();
		        using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper sh = new SQLiteHelper(cmd);

                    try
                    {
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        ss = new Dictionary<string, StatisticsQualityItem>();

                        string sql = string.Empty;
                        // As in the score methods, the walk starts at midnight of begin's date and
                        // each window ends at 23:59:59.
                        begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                        while (begin <= end)
                        {
                            paras["@cbegindate"] = begin;
                            paras["@cenddate"] = begin.AddDays(1).AddSeconds(-1);
                            StatisticsQualityItem sq = new StatisticsQualityItem();

                            sql = @"
SELECT
	count(ROWID) AS invalidcount
FROM
	tb_chatrecord
WHERE
	qualitystate='invalid' and send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            sq.invalidcount = sh.ExecuteScalar<int>(sql, paras);

                            sql = @"
SELECT
	count(ROWID) AS generalcount
FROM
	tb_chatrecord
WHERE
	qualitystate='general' and send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            sq.generalcount = sh.ExecuteScalar<int>(sql, paras);

                            sql = @"
SELECT
	count(ROWID) AS goodcount
FROM
	tb_chatrecord
WHERE
	qualitystate='good' and send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            sq.goodcount = sh.ExecuteScalar<int>(sql, paras);

                            sql = @"
SELECT
	count(ROWID) AS bestcount
FROM
	tb_chatrecord
WHERE
	qualitystate='best' and send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            sq.bestcount = sh.ExecuteScalar<int>(sql, paras);

                            // Added unconditionally, so the keys cover every day from begin's date
                            // up to end without gaps.
                            ss.Add(begin.ToString("yyyy-MM-dd HH:mm:ss"), sq);
                            begin = begin.AddDays(1);
                        }
                    }
                    catch (Exception e)
                    {
                        ss = null;
                        LogHelper.Log("StatisticQualityByDay>$0STACK_TRACE$^" + e.ToString());
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticQualityByDay>$0STACK_TRACE$^" + ex.ToString());
            }
            finally
            {
		        HistoryData.dataLock.ExitReadLock();
		    }	
            return ss;
        }
		/// <summary>
		/// Hourly form of StatisticQualityByDay: the same four qualitystate counts over one-hour
		/// windows starting at midnight of begin's date. There is an entry for every hour whose
		/// start is not after end, zero counts included.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Dictionary<string, StatisticsQualityItem> StatisticQualityByHour(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsQualityItem> ss = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("StatisticQualityByHour");
                return ss;
            }
            try
            {
		        HistoryData.dataLock.EnterReadLock();
		        using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper sh = new SQLiteHelper(cmd);

                    try
                    {
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        ss = new Dictionary<string, StatisticsQualityItem>();

                        string sql = string.Empty;
                        begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                        while (begin <= end)
                        {
                            paras["@cbegindate"] = begin;
                            // The window spans HH:00:00 to HH:59:59; the next pass starts at the
                            // following full hour.
                            paras["@cenddate"] = begin.AddHours(1).AddSeconds(-1);
                            StatisticsQualityItem sq = new StatisticsQualityItem();

                            sql = @"
SELECT
	count(ROWID) AS invalidcount
FROM
	tb_chatrecord
WHERE
	qualitystate='invalid' and send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            sq.invalidcount = sh.ExecuteScalar<int>(sql, paras);

                            sql = @"
SELECT
	count(ROWID) AS generalcount
FROM
	tb_chatrecord
WHERE
	qualitystate='general' and send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            sq.generalcount = sh.ExecuteScalar<int>(sql, paras);

                            sql = @"
SELECT
	count(ROWID) AS goodcount
FROM
	tb_chatrecord
WHERE
	qualitystate='good' and send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            sq.goodcount = sh.ExecuteScalar<int>(sql, paras);

                            sql = @"
SELECT
	count(ROWID) AS bestcount
FROM
	tb_chatrecord
WHERE
	qualitystate='best' and send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            sq.bestcount = sh.ExecuteScalar<int>(sql, paras);

                            // Keys run through HH:00:00 for each hour, matching the hourly score
                            // keys.
                            ss.Add(begin.ToString("yyyy-MM-dd HH") + ":00:00", sq);
                            begin = begin.AddHours(1);
                        }
                    }
                    catch (Exception e)
                    {
                        ss = null;
                        LogHelper.Log("StatisticQualityByHour>$0STACK_TRACE$^" + e.ToString());
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticQualityByHour>$0STACK_TRACE$^" + ex.ToString());
            }
            finally
            {
		        HistoryData.dataLock.ExitReadLock();
		    }	
            return ss;
        }
		/// <summary>
		/// Produces daily score figures like StatisticScoreByDay, but keeps a day only when at
		/// least one sent chat has a scorestate other than 'nondescript', and records that number
		/// in scorecount. Days where every sent chat is 'nondescript' are left out even though
		/// chats exist.
		/// </summary>
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
		public Dictionary<string, StatisticsScoreItem> StatisticAppraiseByDay(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsScoreItem> ss = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("StatisticAppraiseByDay");
                return ss;
            }
            try
            {
		        HistoryData.dataLock.EnterReadLock();
		        using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper sh = new SQLiteHelper(cmd);

                    try
                    {
                        Dictionary<string, object> paras = new Dictionary<string, object>();
                        ss = new Dictionary<string, StatisticsScoreItem>();

                        string sql = string.Empty;
                        begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                        while (begin <= end)
                        {
                            paras["@cbegindate"] = begin;
                            paras["@cenddate"] = begin.AddDays(1).AddSeconds(-1);
                            StatisticsScoreItem si = new StatisticsScoreItem();

                            // This count decides inclusion. Records whose scorestate is NULL fail
                            // the != test in SQL and are not counted.
                            sql = @"
SELECT
	count(ROWID) AS scorecount
FROM
	tb_chatrecord
WHERE
	scorestate!='nondescript' and send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            si.scorecount = sh.ExecuteScalar<int>(sql, paras);
                            // chatcount uses the same filters without the scorestate test, so it
                            // is at least scorecount and the rate below never divides by zero.
                            if (si.scorecount > 0)
                            {
                                sql = @"
SELECT
	count(ROWID) AS chatcount
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.chatcount = sh.ExecuteScalar<int>(sql, paras);

                                sql = @"
SELECT
	count(ROWID) AS scoregood
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate and scorestate='good'";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.scoregood = sh.ExecuteScalar<int>(sql, paras);

                                sql = @"
SELECT
	count(ROWID) AS scoregood
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate and scorestate='general'";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.scoregeneral = sh.ExecuteScalar<int>(sql, paras);

                                sql = @"
SELECT
	count(ROWID) AS scoregood
FROM
	tb_chatrecord
WHERE
	send>0 and createdate>=@cbegindate and createdate<=@cenddate and scorestate='bad'";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.scorebad = sh.ExecuteScalar<int>(sql, paras);

                                // The rate still divides the good, general and bad counts by all
                                // sent chats, not by scorecount. For example, 2 good and 1 bad
                                // among 4 chats, one of them 'nondescript', gives scorecount 3 and
                                // "75".
                                si.scorerate = ((CheckData.Check_Double(si.scoregood + si.scoregeneral + si.scorebad) / CheckData.Check_Double(si.chatcount)) * 100).ToString("0.#");

                                // Only days that passed the scorecount test reach this point, so
                                // the keys can skip days with chats.
                                ss.Add(begin.ToString("yyyy-MM-dd HH:mm:ss"), si);
                            }
                            begin = begin.AddDays(1);
                        }
                    }
                    catch (Exception e)
                    {
                        ss = null;
                        LogHelper.Log("StatisticAppraiseByDay>$0STACK_TRACE$^" + e.ToString());
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticAppraiseByDay>$0STACK_TRACE$^" + ex.ToString());
            }
            finally
            {
		        HistoryData.dataLock.ExitReadLock();
		    }	
            return ss;
        }
    }
}
