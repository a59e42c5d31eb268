/*
 * Builds per-group chat statistics from the tb_website table of a SQLite database for one
 * visit-time window: one method groups rows by searchengine_domain, the other by operatorname.
 * Each method takes the shared dataLock read lock and opens a fresh connection. It first queries
 * the distinct group keys, then runs a series of scalar queries for each key, reusing one
 * parameter dictionary and an appended filter, and fills one item per key. Both methods return
 * null when the connection string is empty, when no group rows match, or when an exception is
 * caught. The optional where text is spliced into the SQL as raw text after AND, so it can use
 * tb_website columns and the @begin and @end parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        #region 统计
        /// <summary>
        /// 获取访客总数、对话数、有效对话数、发言人次、评价数
        /// </summary>
        /// <param name="begin">统计时间_开始</param>
        /// <param name="end">统计时间_结束</param>
        /// <param name="where">条件</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetSearchEngineDomainStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // The list stays null until the group query returns rows, so callers get null alike
            // for a missing database, an empty window or an error.
            List<StatisticsItem> stats = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库未创建");
                return stats;
            }
            try
            {
                // The lock is taken inside the try so that the finally block releases it on every
                // exit path, including the early return from inside the using blocks.
                dataLock.EnterReadLock();
                using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        // The helper wraps this single command, so every query in the method runs
                        // in order on the same open connection.
                        SQLiteHelper _SQLiteHelper = new SQLiteHelper(command);
                        try
                        {
                            // One dictionary serves every statement; begin and end stay in it for
                            // the whole method, and the per-domain key is added to it later.
                            Dictionary<string, object> pars = new Dictionary<string, object>();
                            pars.Add("begin", begin);
                            pars.Add("end", end);

                            string sql = string.Empty;
                            //访客总数
                            sql = "SELECT searchengine_domain FROM tb_website WHERE visittime>=@begin AND visittime<=@end ";
                            // When a filter is given, it is appended as raw SQL behind AND, so it
                            // narrows both this key query and, after the rebuild below, every
                            // per-domain count.
                            sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                            // Grouping yields one row per distinct domain, sorted by descending
                            // row count, so the returned list puts the busiest domain first; under
                            // SQL COUNT rules, a NULL-domain group counts zero and sorts last.
                            sql += " GROUP BY searchengine_domain ORDER BY COUNT(searchengine_domain) DESC";
                            DataTable dtvisitor = _SQLiteHelper.Select(sql, pars);
                            // No matching rows returns null rather than an empty list; the using
                            // blocks dispose the connection and the finally still releases the
                            // lock.
                            if ((null == dtvisitor) || (dtvisitor.Rows.Count <= 0))
                            {
                                return stats;
                            }
                            else
                            {
                                stats = new List<StatisticsItem>();
                                where = "visittime>=@begin AND visittime<=@end" + (string.IsNullOrEmpty(where) ? "" : " AND " + where);
                                string searchengine_domain = string.Empty;
                                foreach (DataRow r in dtvisitor.Rows)
                                {
                                    // A NULL domain reads as DBNull, whose ToString gives an empty
                                    // string, and the equality test below then matches only rows
                                    // whose domain is literally empty.
                                    searchengine_domain = r["searchengine_domain"].ToString();
                                    StatisticsItem stat = new StatisticsItem();
                                    stat.source = searchengine_domain;
                                    // The indexer is used instead of Add because the key already
                                    // exists from the second row on, and Add would throw on a
                                    // duplicate key.
                                    pars["domain"] = searchengine_domain;
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.visitorcount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    // A domain whose count comes back zero is skipped entirely and
                                    // never added to the list.
                                    if (stat.visitorcount == 0)
                                    {
                                        continue;
                                    }
                                    //访问次数
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.visitcount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    sql = "SELECT sum(pages) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    // The SUM result is passed through CheckData.Check_Int instead
                                    // of being read with the typed ExecuteScalar<int> used for the
                                    // COUNT queries.
                                    stat.pagecount = CheckData.Check_Int(_SQLiteHelper.ExecuteScalar(sql, pars));
                                    if (stat.visitcount > 0)
                                    {
                                        // The average is rounded up, and the guard avoids division
                                        // by zero: 7 pages over 3 visits gives 2.33, which becomes
                                        // 3.
                                        stat.avgpagecount = Math.Ceiling((double)stat.pagecount / (double)stat.visitcount);
                                    }
                                    //对话量
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.chatcount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    //有效对话量_客户对话次数>1
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain AND usermsgcount>1";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.validchat = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    //会话率
                                    if (stat.visitcount > 0)
                                    {
                                        // The rate is a percentage string with two decimals: 5
                                        // chats over 8 visits gives "62.50%". With zero visits,
                                        // chatrate and validrate keep whatever default
                                        // StatisticsItem gives them.
                                        stat.chatrate = ((CheckData.Check_Double(stat.chatcount) / CheckData.Check_Double(stat.visitcount)) * 100d).ToString("F2") + "%";
                                    }
                                    //有效对话率
                                    if (stat.visitcount > 0)
                                    {
                                        stat.validrate = ((CheckData.Check_Double(stat.validchat) / CheckData.Check_Double(stat.visitcount)) * 100d).ToString("F2") + "%";
                                    }
                                    //发言人次
                                    sql = "SELECT sum(usermsgcount) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    // User and operator message totals are summed separately and
                                    // then added together, so each total goes through its own
                                    // Check_Int conversion.
                                    int userspeakcount = CheckData.Check_Int(_SQLiteHelper.ExecuteScalar(sql, pars));
                                    sql = "SELECT sum(operatormsgcount) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    int operatorspeakcount = CheckData.Check_Int(_SQLiteHelper.ExecuteScalar(sql, pars));
                                    //发言人次=客户+客服
                                    stat.msgcount = userspeakcount + operatorspeakcount;
                                    //评价量
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.scorecount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    // The satisfaction breakdown and its rate are computed only
                                    // when both counts are positive; otherwise scoregood,
                                    // scoregeneral, scorebad and scorerate keep their defaults.
                                    if ((stat.scorecount > 0) && (stat.chatcount > 0))
                                    {
                                        //满意
                                        sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                        sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                        stat.scoregood = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                        //一般
                                        sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                        sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                        stat.scoregeneral = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                        //不满意
                                        sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                        sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                        stat.scorebad = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                        //评价率
                                        stat.scorerate = ((CheckData.Check_Double(stat.scoregood + stat.scoregeneral + stat.scorebad) / CheckData.Check_Double(stat.chatcount)) * 100d).ToString("F2") + "%";
                                    }
                                    #region 接待类型量
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.invalidcount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.generalcount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.goodcount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE searchengine_domain=@domain";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.bestcount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    #endregion
                                    // An item is added only after all of its queries succeed; an
                                    // exception partway through the loop sends control to the
                                    // catch, which discards the whole list.
                                    stats.Add(stat);
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            // Nulling the list here means partial results are never returned;
                            // control then falls through to connection.Close.
                            stats = null;
                            LogHelper.Log("GetSearchEngineDomainStatisticsList运行错误：" + exp.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                // This outer catch handles failures outside the inner try, such as opening the
                // connection, and only logs them, so stats is still null when returned.
                LogHelper.Log("GetSearchEngineDomainStatisticsList运行错误：" + exp.ToString());
            }
            finally
            {
                // This pairs with the EnterReadLock above, so the lock is released whether the
                // method returns early, completes or fails.
                dataLock.ExitReadLock();
            }
            return stats;
        }
        /// <summary>
        /// 客服评价统计
        /// </summary>
        /// <param name="begin">统计时间_开始</param>
        /// <param name="end">统计时间_结束</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsAppraiseItem> GetAppraiseStatisticsList(DateTime begin, DateTime end, string where="")
        {
            // Counts chats and satisfaction scores per operator, using the same lock, connection
            // and rebuilt-filter pattern as the domain statistics, and returns null on a missing
            // database, no data or an error.
            List<StatisticsAppraiseItem> stats = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库未创建");
                return stats;
            }
            try
            {
                dataLock.EnterReadLock();
                using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        SQLiteHelper _SQLiteHelper = new SQLiteHelper(command);
                        try
                        {
                            Dictionary<string, object> pars = new Dictionary<string, object>();
                            pars.Add("begin", begin);
                            pars.Add("end", end);

                            string sql = string.Empty;
                            //客服
                            sql = "SELECT operatorname FROM tb_website WHERE visittime>=@begin AND visittime<=@end AND operatorname!='' ";
                            sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                            sql += " GROUP BY operatorname";
                            DataTable dtvisitor = _SQLiteHelper.Select(sql, pars);
                            if ((null == dtvisitor) || (dtvisitor.Rows.Count <= 0))
                            {
                                return stats;
                            }
                            else
                            {
                                stats = new List<StatisticsAppraiseItem>();
                                where = "visittime>=@begin AND visittime<=@end" + (string.IsNullOrEmpty(where) ? "" : " AND " + where);
                                string operatorname = string.Empty;
                                foreach (DataRow r in dtvisitor.Rows)
                                {
                                    operatorname = r["operatorname"].ToString();
                                    StatisticsAppraiseItem stat = new StatisticsAppraiseItem();
                                    stat.operatorname = operatorname;
                                    // The indexer overwrites the operator key on each row; Add
                                    // would throw on the second row because the key is already
                                    // there.
                                    pars["operator"] = operatorname;
                                    //会话量
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE operatorname=@operator";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.chatcount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    //评价量
                                    sql = "SELECT COUNT(*) FROM tb_website WHERE operatorname=@operator";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                    stat.scorecount = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                    // As in the domain method, the score split and the rate are
                                    // filled in only when both the score count and the chat count
                                    // are positive.
                                    if ((stat.scorecount > 0) && (stat.chatcount > 0))
                                    {
                                        //满意
                                        sql = "SELECT COUNT(*) FROM tb_website WHERE operatorname=@operator";
                                        sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                        stat.scoregood = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                        //一般
                                        sql = "SELECT COUNT(*) FROM tb_website WHERE operatorname=@operator";
                                        sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                        stat.scoregeneral = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                        //不满意
                                        sql = "SELECT COUNT(*) FROM tb_website WHERE operatorname=@operator";
                                        sql += string.IsNullOrEmpty(where) ? "" : " AND " + where + " ";
                                        stat.scorebad = _SQLiteHelper.ExecuteScalar<int>(sql, pars);
                                        //评价率
                                        stat.scorerate = ((CheckData.Check_Double(stat.scoregood + stat.scoregeneral + stat.scorebad) / CheckData.Check_Double(stat.chatcount)) * 100d).ToString("F2") + "%";
                                    }
                                    // Every operator returned by the key query is added, even one
                                    // whose counts are zero, because unlike the domain method
                                    // there is no skip.
                                    stats.Add(stat);
                                }
                            }
                        }
                        catch (Exception exp)
                        {
                            // Discarding the list on error keeps callers from seeing statistics
                            // for only some of the operators.
                            stats = null;
                            LogHelper.Log("GetAppraiseStatisticsList运行错误：" + exp.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception exp)
            {
                LogHelper.Log("GetAppraiseStatisticsList运行错误：" + exp.ToString());
            }
            finally
            {
                // The read lock is released on every path, matching the EnterReadLock inside the
                // try above.
                dataLock.ExitReadLock();
            }
            return stats;
        }
        #endregion
    }
}
