/*
 * Builds per-source visit statistics from a SQLite history database for a time window, as one part
 * of the partial HistoryData class. A first query, built from looked-up SQL text, returns the
 * source rows. For each source, a series of scalar queries fills a StatisticsItem. Each of those
 * queries has the source concatenated into its text, with single quotes doubled, and reuses the
 * same begin/end parameters and optional caller filter. Averages and percentage rates are then
 * derived from those counts. All database work runs on a fresh connection under the shared
 * dataLock read lock, and any failure is logged and yields null.
 */
using StringTable;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using WCClient;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// Returns one StatisticsItem for each source row with a non-zero visitor count. It returns
        /// null when the connection string is empty, when the source query gives no table or no
        /// rows, or when any step throws. If every source is skipped, the list is empty but not
        /// null. The where text is spliced into each query as raw SQL, so callers must pass a
        /// ready-made condition, while begin and end travel as parameters. NoInlining keeps the JIT
        /// from inlining this method.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetSourceSearchEngineStatisticsList(DateTime begin, DateTime end, string @where = "")
        {
            List<StatisticsItem> result = null;
            // With no connection string there is nothing to open, so the method logs and returns
            // null before touching the lock.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log(ResourceLookup.GDW0hjWIw4Y(234494));
                result = null;
            }
            else
            {
                try
                {
                    try
                    {
                        // The lock is held across every query below and released in the outer
                        // finally, so the whole batch runs under one read lock rather than one
                        // lock per query.
                        dataLock.EnterReadLock();
                        using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                        {
                            using (SQLiteCommand command = new SQLiteCommand())
                            {
                                connection.Open();
                                command.Connection = connection;
                                // One helper wraps this single command, so every query below
                                // reuses the same command on the same open connection.
                                SQLiteHelper helper = new SQLiteHelper(command);
                                try
                                {
                                    // The same begin/end dictionary is passed to the source
                                    // listing and to every per-source count, so all figures cover
                                    // the same window.
                                    Dictionary<string, object> parameters = new Dictionary<string, object>();
                                    parameters.Add(ResourceLookup.GDW0hjWIw4Y(14208), begin);
                                    parameters.Add(ResourceLookup.GDW0hjWIw4Y(14222), end);
                                    string sql = string.Empty;
                                    sql = ResourceLookup.GDW0hjWIw4Y(234614);
                                    // The caller's filter is inserted between two looked-up
                                    // fragments only when it is non-empty. A null or empty where
                                    // leaves the query unchanged. The same pattern follows every
                                    // per-source query below.
                                    sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                    sql += ResourceLookup.GDW0hjWIw4Y(234964);
                                    DataTable table = helper.Select(sql, parameters);
                                    // A null table or a table with zero rows leaves result null
                                    // rather than an empty list.
                                    if (table != null)
                                    {
                                        if (table.Rows.Count != 0)
                                        {
                                            result = new List<StatisticsItem>();
                                            string source = string.Empty;
                                            foreach (DataRow row in table.Rows)
                                            {
                                                // The column value is turned into text with ToString
                                                // and used both as the item's label and inside each
                                                // later query's text.
                                                source = row[ResourceLookup.GDW0hjWIw4Y(235072)].ToString();
                                                StatisticsItem item = new StatisticsItem();
                                                item.source = source;
                                                // Doubling single quotes turns a'b into a''b, which
                                                // is the standard SQL way to keep a quote inside a
                                                // string literal instead of ending it.
                                                string escapedSource = source.Replace("'", "''");
                                                sql = ResourceLookup.GDW0hjWIw4Y(235106) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                item.visitorcount = helper.ExecuteScalar<int>(sql, parameters);
                                                // Sources with no visitors are dropped before any
                                                // further query runs, so they never appear in the
                                                // result and cost only this one query.
                                                if (item.visitorcount == 0)
                                                {
                                                    continue;
                                                }
                                                // Each per-source query is built the same way: a
                                                // looked-up prefix, the escaped source, a looked-up
                                                // closing fragment, then the optional filter.
                                                sql = ResourceLookup.GDW0hjWIw4Y(235400) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                item.visitcount = helper.ExecuteScalar<int>(sql, parameters);
                                                sql = ResourceLookup.GDW0hjWIw4Y(235662) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                // Unlike the typed calls around it, this count is
                                                // read through the untyped ExecuteScalar and passed
                                                // through Check_Int.
                                                item.pagecount = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));
                                                // This guards the division. When visitcount is 0,
                                                // avgpagecount keeps its initial value. Ceiling
                                                // rounds up, so 7 pages over 3 visits gives 2.33 and
                                                // then 3.
                                                if (item.visitcount > 0)
                                                {
                                                    item.avgpagecount = Math.Ceiling((double)item.pagecount / (double)item.visitcount);
                                                }
                                                sql = ResourceLookup.GDW0hjWIw4Y(235950) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                item.chatcount = helper.ExecuteScalar<int>(sql, parameters);
                                                sql = ResourceLookup.GDW0hjWIw4Y(236250) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                item.validchat = helper.ExecuteScalar<int>(sql, parameters);
                                                if (item.visitcount > 0)
                                                {
                                                    // This is the percentage of visits that led to a
                                                    // chat, formatted with a looked-up format string and
                                                    // suffix. For example, 3 chats over 12 visits gives
                                                    // 25 before formatting. The field is left unset when
                                                    // visitcount is 0.
                                                    item.chatrate = (100.0 * (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount))).ToString(ResourceLookup.GDW0hjWIw4Y(175524)) + ResourceLookup.GDW0hjWIw4Y(85878);
                                                }
                                                if (item.visitcount > 0)
                                                {
                                                    // The same calculation is done for validchat, so 6
                                                    // valid chats over 12 visits gives 50 before
                                                    // formatting.
                                                    item.validrate = (100.0 * (CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount))).ToString(ResourceLookup.GDW0hjWIw4Y(175524)) + ResourceLookup.GDW0hjWIw4Y(85878);
                                                }
                                                sql = ResourceLookup.GDW0hjWIw4Y(236550) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                int firstMsgCount = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));
                                                sql = ResourceLookup.GDW0hjWIw4Y(236818) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                int secondMsgCount = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));
                                                // msgcount is the sum of two separate scalar
                                                // queries, each read through Check_Int.
                                                item.msgcount = firstMsgCount + secondMsgCount;
                                                sql = ResourceLookup.GDW0hjWIw4Y(237086) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                item.scorecount = helper.ExecuteScalar<int>(sql, parameters);
                                                // The three score-breakdown queries and scorerate
                                                // run only when there are both scores and chats.
                                                // This also keeps the chatcount divisor above zero.
                                                // Otherwise those fields keep their initial values.
                                                if (item.scorecount > 0 && item.chatcount > 0)
                                                {
                                                    sql = ResourceLookup.GDW0hjWIw4Y(237402) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                    sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                    item.scoregood = helper.ExecuteScalar<int>(sql, parameters);
                                                    sql = ResourceLookup.GDW0hjWIw4Y(237702) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                    sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                    item.scoregeneral = helper.ExecuteScalar<int>(sql, parameters);
                                                    sql = ResourceLookup.GDW0hjWIw4Y(238002) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                    sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                    item.scorebad = helper.ExecuteScalar<int>(sql, parameters);
                                                    // This is the share of chats that received any
                                                    // score. For example, 2 good, 1 general and 1 bad
                                                    // over 8 chats gives 4/8, so 50 before formatting.
                                                    item.scorerate = (100.0 * (CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) / CheckData.Check_Double(item.chatcount))).ToString(ResourceLookup.GDW0hjWIw4Y(175524)) + ResourceLookup.GDW0hjWIw4Y(85878);
                                                }
                                                // These last four counts run for every kept source,
                                                // whether or not the score branch ran.
                                                sql = ResourceLookup.GDW0hjWIw4Y(238302) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                item.invalidcount = helper.ExecuteScalar<int>(sql, parameters);
                                                sql = ResourceLookup.GDW0hjWIw4Y(238602) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                item.generalcount = helper.ExecuteScalar<int>(sql, parameters);
                                                sql = ResourceLookup.GDW0hjWIw4Y(238902) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                item.goodcount = helper.ExecuteScalar<int>(sql, parameters);
                                                sql = ResourceLookup.GDW0hjWIw4Y(239202) + escapedSource + ResourceLookup.GDW0hjWIw4Y(382);
                                                sql += ((!string.IsNullOrEmpty(@where)) ? (ResourceLookup.GDW0hjWIw4Y(172898) + @where + ResourceLookup.GDW0hjWIw4Y(19108)) : "");
                                                item.bestcount = helper.ExecuteScalar<int>(sql, parameters);
                                                // Only items that passed the visitor check reach the
                                                // list, in the order the source rows were returned.
                                                result.Add(item);
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any failure inside the query loop throws away the partial
                                    // list, so callers never receive a half-filled result.
                                    result = null;
                                    LogHelper.Log(ResourceLookup.GDW0hjWIw4Y(239502) + ex);
                                }
                                connection.Close();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // This is reached when opening the connection or setting up the command
                        // fails. result is still null at that point, so null is returned.
                        LogHelper.Log(ResourceLookup.GDW0hjWIw4Y(239502) + ex);
                    }
                }
                finally
                {
                    // This runs on every path through the try, including both catch paths, so the
                    // read lock is not left held after the method returns.
                    dataLock.ExitReadLock();
                }
            }
            return result;
        }
    }
}
