/*
 * Builds per-search-engine visit statistics from the SQLite history database. Under the shared
 * read lock in dataLock it opens one connection and lists the descriptions of search engines that
 * have matching activerecord rows. For each description it runs a series of count queries that
 * join activerecord with searchengin and related tables, each narrowed by the same caller-supplied
 * where text. The counts and the rates derived from them fill one StatisticsItem per engine. On
 * any failure it logs and returns null.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    /// <summary>
    /// 历史数据
    /// </summary>
    public partial class HistoryData : BaseData
    {
        #region 搜索引擎统计

        /// <summary>
        /// 根据查询条件获取搜索引擎统计列表
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="where">where条件 比如 ai.description='雅虎'（不要包含where 则默认获取所有数据）</param>
        /// <returns>搜索引擎统计列表</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetSearchEngineStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // Stays null on every failure path and when no engine matches, so null and an empty
            // list differ: an empty list means engines were found but every one had zero visitors.
            List<StatisticsItem> list = null;
            // This check returns before the try block, so the finally that calls ExitReadLock does
            // not run when the read lock was never entered.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("方法GetSearchEngineStatisticsList,连接"
                 + "数据库字符串为空，请检查数据库连接字符串配置");

                return list;
            }

            try
            {
                // A read lock lets other readers run at the same time. It is released in the
                // finally block below on every path that reaches this try, including the early
                // returns inside it.
                dataLock.EnterReadLock();

                //创建SQL连接
                using (SQLiteConnection script = new SQLiteConnection(_ConnectionString))
                {
                    //创建SQL命令
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        // The connection must be open and attached to the command before
                        // SQLiteHelper runs any query through that command.
                        script.Open();
                        command.Connection = script;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            //获取搜索引擎统计列表
                            Dictionary<string, object> dicArgs = new Dictionary<string, object>();
                            // Every query below receives begin and end as parameters. The fixed
                            // SQL text here never references them, so they narrow results only if
                            // the where text does.
                            dicArgs.Add("begin", begin);
                            dicArgs.Add("end", end);
                            string sql = string.Empty;

                            //获取搜索引擎信息
                            sql = "select description from searchengin  "
                            + " where id in( "
                            + "select distinct(ar.searchengin) from activerecord ar inner join searchengin ase on ase.id=ar.searchengin";
                            // The filter goes inside the subquery, where the aliases ar and ase
                            // are in scope. Each count query below also joins with those aliases,
                            // so the same where text stays valid in all of them.
                            sql += string.IsNullOrEmpty(where) ? "" : " where " + where + " ";
                            sql += ") ";

                            DataTable dt = db.Select(sql, dicArgs);
                            // Returning from inside the using blocks still disposes the command
                            // and connection and releases the lock, and the method returns null.
                            if (dt == null || dt.Rows.Count == 0)
                                return list;

                            list = new List<StatisticsItem>();

                            string sourceKey = string.Empty;//来源关键词
                            foreach (DataRow dr in dt.Rows)
                            {
                                // The unescaped description goes into si.source for display. Only
                                // the copy used inside SQL string literals has its single quotes
                                // doubled, so O'Neil becomes O''Neil.
                                sourceKey = dr["description"].ToString();


                                StatisticsItem si = new StatisticsItem();
                                si.source = sourceKey;
                                sourceKey = sourceKey.Replace("'", "''");

                                // Visitors are the distinct isvisit values among this engine's
                                // records. COUNT(DISTINCT) ignores NULLs, so records with a NULL
                                // isvisit add nothing.
                                sql = "select count(distinct isvisit) from activerecord ar inner join searchengin ase on ase.id=ar.searchengin where ase.description='"+ sourceKey + "'";

                                //访客数

                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                si.visitorcount = db.ExecuteScalar<int>(sql, dicArgs);
                                // Engines with zero visitors are skipped before the remaining
                                // queries run and never reach the list.
                                if (si.visitorcount == 0)
                                    continue;

                                //访问数


                                sql = "select count(*) from activerecord ar inner join searchengin ase on ase.id=ar.searchengin where ase.description='" + sourceKey + "'";

                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Visits are the raw activerecord rows for the engine, with no
                                // de-duplication.
                                si.visitcount = db.ExecuteScalar<int>(sql, dicArgs);
                                //访问页数

                                sql = "select count(*) from activerecord ar inner join historyitem hi on ar.id=hi.activerecord inner join searchengin ase on ase.id=ar.searchengin where ase.description='" + sourceKey + "'";


                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Pages are historyitem rows joined to those records. The average
                                // rounds up, so 7 pages over 3 visits gives Math.Ceiling(2.33) =
                                // 3. When visitcount is 0 the average keeps its default.
                                si.pagecount = CheckData.Check_Int(db.ExecuteScalar(sql, dicArgs));


                                //平均页数
                                if (si.visitcount > 0)
                                    si.avgpagecount = Math.Ceiling((double)si.pagecount / si.visitcount);


                                //总会话数

                                sql = "select count(*) from activerecord ar inner join searchengin ase on ase.id=ar.searchengin where ar.HasChat=1 and  ase.description='" + sourceKey + "'";

                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Chats count only records flagged HasChat=1.
                                si.chatcount = db.ExecuteScalar<int>(sql, dicArgs);

                                //有效会话

                                sql = "select count(*) from activerecord ar inner join searchengin ase on ase.id=ar.searchengin where ar.hasEffective=1 and  ase.description='" + sourceKey + "'";

                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Both rates divide by visits and are formatted to two decimals
                                // with a percent sign, so 3 chats over 8 visits gives "37.50%".
                                // They are set only when visitcount is above zero.
                                si.validchat = db.ExecuteScalar<int>(sql, dicArgs);

                                //会话产生率
                                if (si.visitcount > 0)
                                    si.chatrate = ((CheckData.Check_Double(si.chatcount) / CheckData.Check_Double(si.visitcount)) * 100).ToString("F2") + "%";

                                //有效会话率
                                if (si.visitcount > 0)
                                    si.validrate = ((CheckData.Check_Double(si.validchat) / CheckData.Check_Double(si.visitcount)) * 100).ToString("F2") + "%";


                                //消息数
                                sql = "select count(*) from activerecord ar inner join  chatitem ci on ci.activerecord=ar.id inner join searchengin ase on ase.id=ar.searchengin where ase.description='" + sourceKey + "'";

                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // The message total adds rows from two tables, chatitem and
                                // message, each joined on activerecord. For example, 5 chatitem
                                // rows plus 2 message rows give msgcount 7.
                                int chatitemcount = CheckData.Check_Int(db.ExecuteScalar(sql, dicArgs));
                                sql = "select count(*) from activerecord ar inner join message ci on ci.activerecord=ar.id  inner join searchengin ase on ase.id=ar.searchengin where ase.description='" + sourceKey + "'";


                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                int msgcount = CheckData.Check_Int(db.ExecuteScalar(sql, dicArgs));
                                si.msgcount = chatitemcount + msgcount;

                                //评价数
                                sql = "select count(*) from evaluate ci inner join activerecord ar on ci.activerecord=ar.id  inner join searchengin ase on ase.id=ar.searchengin where ase.description='" + sourceKey + "'";


                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Counts every evaluate row for the engine, regardless of
                                // EvaluateType.
                                si.scorecount = db.ExecuteScalar<int>(sql, dicArgs);

                                // The breakdown and scorerate are computed only when there are
                                // both evaluations and chats. Otherwise scoregood, scoregeneral,
                                // scorebad and scorerate keep their defaults.
                                if (si.scorecount > 0 && si.chatcount > 0)
                                {
                                    //评价好
                                    sql = "select count(*) from evaluate ci inner join activerecord ar on ci.activerecord=ar.id  inner join searchengin ase on ase.id=ar.searchengin where ci.EvaluateType=3 and ase.description='" + sourceKey + "'";

                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    si.scoregood = db.ExecuteScalar<int>(sql, dicArgs);
                                    //评价中
                                    sql = "select count(*) from evaluate ci inner join activerecord ar on ci.activerecord=ar.id  inner join searchengin ase on ase.id=ar.searchengin where ci.EvaluateType=2 and ase.description='" + sourceKey + "'";

                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    si.scoregeneral = db.ExecuteScalar<int>(sql, dicArgs);
                                    //评价差
                                    sql = "select count(*) from evaluate ci inner join activerecord ar on ci.activerecord=ar.id  inner join searchengin ase on ase.id=ar.searchengin where ci.EvaluateType=1 and ase.description='" + sourceKey + "'";

                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    si.scorebad = db.ExecuteScalar<int>(sql, dicArgs);
                                    // The rate sums the three typed counts and divides by chats.
                                    // For example, 2 good, 1 general and 1 bad over 10 chats gives
                                    // "40.00%".
                                    si.scorerate = ((CheckData.Check_Double(si.scoregood + si.scoregeneral + si.scorebad) / CheckData.Check_Double(si.chatcount)) * 100).ToString("F2") + "%";
                                }

                                //无效会话
                                sql = "select count(*) from activerecord ar inner join  searchengin ase on ase.id=ar.searchengin where ar.InvitationType=2  and ase.description='" + sourceKey + "'";

                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // The four InvitationType queries below count values 2, 1, 0 and 3
                                // into the invalid, general, good and best fields, following the
                                // labels in the comments.
                                si.invalidcount = db.ExecuteScalar<int>(sql, dicArgs);
                                //一般会话
                                sql = "select count(*) from activerecord ar inner join  searchengin ase on ase.id=ar.searchengin where ar.InvitationType=1  and ase.description='" + sourceKey + "'";

                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                si.generalcount = db.ExecuteScalar<int>(sql, dicArgs);
                                //良好会话
                                sql = "select count(*) from activerecord ar inner join  searchengin ase on ase.id=ar.searchengin where ar.InvitationType=0  and ase.description='" + sourceKey + "'";

                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                si.goodcount = db.ExecuteScalar<int>(sql, dicArgs);
                                //最佳会话
                                sql = "select count(*) from activerecord ar inner join  searchengin ase on ase.id=ar.searchengin where ar.InvitationType=3  and ase.description='" + sourceKey + "'";

                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                si.bestcount = db.ExecuteScalar<int>(sql, dicArgs);
                                // The item is added only after all of its counts succeed.
                                list.Add(si);
                            }


                        }
                        catch (Exception ex)
                        {
                            // A failure in any query discards the whole partial list rather than
                            // returning the engines already counted.
                            list = null;
                            LogHelper.Log("方法GetSearchEngineStatisticsList,"
                        + "获取搜索引擎统计列表信息。异常信息：" + ex.ToString());
                        }
                        // This line runs after the inner catch, so the connection is closed
                        // explicitly whether or not a query failed.
                        script.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the query loop, such as entering the lock, creating the
                // connection or opening it. In those cases list was never assigned and stays null.
                LogHelper.Log("方法GetSearchEngineStatisticsList,"
                          + "获取搜索引擎统计列表信息。异常信息：" + ex.ToString());
            }
            finally
            {
                // Runs after every exit from the try block, including the return inside it when no
                // engines match.
                dataLock.ExitReadLock();
            }

            // Returns null on any failure or when no engine matches, and otherwise returns the
            // filled list, which may be empty.
            return list;
        }
        #endregion
    }
}
