/*
 * Reads chat-session history from a SQLite database and turns it into report rows.
 * GetSourceStatistics first lists the distinct Session_Source values, then runs a series of scalar
 * count queries for each source, all narrowed by the same caller-supplied where fragment, and
 * fills one StatisticsItem per source with counts and percentage strings. GetKeyWordList returns
 * session ID, source and customer name for sessions that have rows in HMessages. Both methods use
 * the shared connection string and hold a read lock on qMBZwWSU34c for the whole database round
 * trip, released in finally. They return null when the connection string is empty, no rows come
 * back, or a query fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Data.SQLite;
using System.Data;

namespace WCClient.Code.Data.History
{
    /// <summary>
    /// 聊天会话的访客源数据操作类
    /// </summary>
    public partial class HSessionData : BaseData
    {
        /// <summary>
        /// 执行SQLite语句
        /// </summary>
        /// <param name="begin">开始日期</param>
        /// <param name="end">结束日期</param>
        /// <returns>返回StatisticsItem列表</returns>
        public List<StatisticsItem> GetSourceStatistics(DateTime begin, DateTime end, string where, string statustype)
        {
            // Stays null until rows are found, so callers get null rather than an empty list for
            // no data or failure. A non-null result can still be empty if every source is skipped
            // for having zero visitors.
            List<StatisticsItem> list = null;
            // Checked before the lock is taken, so this early return needs no ExitReadLock.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("聊天会话数据连接字符串为空");
                return list;
            }
            try
            {
                // The read lock covers opening the connection, every query and closing it.
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            // @begin and @end are passed to every query but only take effect if
                            // the caller's where text refers to them, for example a where of the
                            // form "... >= @begin and ... <= @end".
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            dic.Add("@begin", begin);
                            dic.Add("@end", end);
                            string sql = "select DISTINCT Session_Source from HSession";
                            // The where fragment is inserted as SQL text here and appended again,
                            // prefixed with and, to every per-source query below, so all figures
                            // share one filter.
                            sql += string.IsNullOrEmpty(where) ? "" : " where " + where + " ";
                            sql += " order by Session_CustomerID desc";
                            DataTable dt = helper.Select(sql, dic);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return list;
                            }
                            list = new List<StatisticsItem>();
                            int source = 0;
                            foreach (DataRow row in dt.Rows)
                            {
                                // Each source code is read back as an integer and spliced into the
                                // following queries as a literal.
                                source = CheckData.Check_Int(row["Session_Source"]);
                                StatisticsItem item = new StatisticsItem();
                                item.source = source.ToString();
                                sql = "select Count(DISTINCT Session_CustomerID) from HSession where Session_Source = " + source + "";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.visitorcount = helper.ExecuteScalar<int>(sql, dic);
                                // A source with no distinct customers under the filter gets no
                                // item, so the list can be shorter than the distinct-source
                                // result.
                                if (item.visitorcount == 0)
                                {
                                    continue;
                                }
                                sql = "select count(DISTINCT Session_ID) from HSession where Session_Source = " + source + "";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.visitcount = helper.ExecuteScalar<int>(sql, dic);
                                sql = "select Sum(IFNUll(Session_VisitedPages,0)) from HSession where Session_Source = " + source + "";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // SUM gives NULL when no rows match, so the raw scalar goes
                                // through CheckData.Check_Int instead of ExecuteScalar<int>.
                                item.pagecount = CheckData.Check_Int(helper.ExecuteScalar(sql, dic));
                                sql = "select count(*) from HSession where Session_Source = " + source + "";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.ipcount = helper.ExecuteScalar<int>(sql, dic);
                                // Rounded up: 7 pages over 3 visitors is 2.33, stored as 3. The
                                // guard avoids dividing by zero and leaves the field unassigned
                                // otherwise.
                                if (item.pagecount > 0 && item.visitorcount > 0)
                                {
                                    item.avgpagecount = Math.Ceiling((double)item.pagecount / item.visitorcount);
                                }
                                sql = "select Count(*) from HSession where Session_Source = " + source + " and Session_VisitedPages = 1";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Counts sessions that visited exactly one page.
                                item.jumpcount = helper.ExecuteScalar<int>(sql, dic);
                                if (item.jumpcount > 0 && item.visitcount > 0)
                                {
                                    // Example: 3 one-page sessions out of 12 visits gives 25 and
                                    // formats as "25.00%". If either count is zero the rate stays
                                    // unassigned.
                                    item.jumprate = (CheckData.Check_Double(item.jumpcount) / CheckData.Check_Double(item.visitcount) * 100).ToString("#0.00") + "%";
                                }
                                sql = "select Count(*) from HSession where Session_Source = " + source + "";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.customcount = helper.ExecuteScalar<int>(sql, dic);
                                if (item.customcount > 0 && item.visitorcount > 0)
                                {
                                    // customrate and chatrate divide by visitorcount (distinct
                                    // customers), not visitcount. For example, 2 rows over 8
                                    // visitors gives "25.00%".
                                    item.customrate = (CheckData.Check_Double(item.customcount) / CheckData.Check_Double(item.visitorcount) * 100).ToString("#0.00") + "%";
                                }
                                sql = "select Count(*) from HSession where Session_Source = " + source + "";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.chatcount = helper.ExecuteScalar<int>(sql, dic);
                                if (item.chatcount > 0 && item.visitorcount > 0)
                                {
                                    item.chatrate = (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitorcount) * 100).ToString("#0.00") + "%";
                                }

                                // statustype chooses which optional groups run. "" or "all" runs
                                // all three; otherwise a group runs when its keyword appears
                                // anywhere in the string, so "invalid,score" runs the first and
                                // third. A null statustype throws here, and the inner catch then
                                // returns null.
                                if (statustype == "" || statustype == "all" || statustype.IndexOf("invalid") > -1)
                                {
                                    sql = "select Count(DISTINCT Session_ID) from HSession where Session_Source = " + source + "";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    item.invalidcount = helper.ExecuteScalar<int>(sql, dic);
                                    sql = "select Count(DISTINCT Session_ID) from HSession where Session_Source = " + source + "";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    item.generalcount = helper.ExecuteScalar<int>(sql, dic);
                                    sql = "select Count(DISTINCT Session_ID) from HSession where Session_Source = " + source + "";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    item.goodcount = helper.ExecuteScalar<int>(sql, dic);
                                    sql = "select Count(DISTINCT Session_ID) from HSession where Session_Source = " + source + "";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    item.bestcount = helper.ExecuteScalar<int>(sql, dic);
                                }
                                if (statustype == "" || statustype == "all" || statustype.IndexOf("mvalidity") > -1)
                                {
                                    // Message totals come from HstaVSession and HstaOSession. The
                                    // same where fragment is appended here, so it may only name
                                    // columns those tables also have.
                                    sql = "select sum(Session_Membership) from HstaVSession where Session_Source = " + source + "";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    item.vcount = CheckData.Check_Int(helper.ExecuteScalar(sql, dic));
                                    sql = "select sum(Session_Membership) from HstaOSession where Session_Source = " + source + "";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    item.ocount = CheckData.Check_Int(helper.ExecuteScalar(sql, dic));
                                    // msgcount is only set inside this group; when the group is
                                    // skipped it keeps the item's default.
                                    item.msgcount = item.vcount + item.ocount;
                                }

                                if (statustype == "" || statustype == "all" || statustype.IndexOf("score") > -1)
                                {
                                    // Only sessions with Session_Grade above zero count as scored.
                                    // The bucket queries run only when there is at least one
                                    // scored session and at least one chat row.
                                    sql = "select Count(Session_ID) from HSession where Session_Source = " + source + " and Session_Grade > 0";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    item.scorecount = helper.ExecuteScalar<int>(sql, dic);
                                    if (item.scorecount > 0 && item.chatcount > 0)
                                    {
                                        sql = "select Count(Session_ID) from HSession where Session_Source = " + source + " and Session_Grade >= 80";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                        item.scoregood = helper.ExecuteScalar<int>(sql, dic);
                                        sql = "select Count(Session_ID) from HSession where Session_Source = " + source + " and Session_Grade < 80 and Session_Grade >= 60";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                        item.scoregeneral = helper.ExecuteScalar<int>(sql, dic);
                                        sql = "select Count(Session_ID) from HSession where Session_Source = " + source + " and Session_Grade < 60";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                        item.scorebad = helper.ExecuteScalar<int>(sql, dic);
                                        // The three bucket counts are summed and divided by
                                        // chatcount. For example, 4 + 3 + 1 over 20 chats gives
                                        // "40.00%".
                                        item.scorerate = (CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) / CheckData.Check_Double(item.chatcount) * 100).ToString("#0.00") + "%";
                                    }
                                }

                                // Items are added only after all selected groups are filled, one
                                // per source that passed the visitor check.
                                list.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure inside the query loop discards the partial list, so the
                            // caller receives null instead of a half-filled result.
                            list = null;
                            LogHelper.Log("数据库执行SQLite语句时出错：" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors outside the inner block, such as failing to open the connection, are
                // logged here. The method then returns whatever list holds at that point.
                LogHelper.Log("数据库执行SQLite语句时出错：" + ex.ToString());
            }
            finally
            {
                // Runs on every path once the try is entered, including the early return when no
                // sources are found.
                qMBZwWSU34c.ExitReadLock();
            }

            return list;
        }

        /// <summary>
        /// 执行SQLite语句
        /// </summary>
        /// <returns>返回KeyWordItem列表</returns>
        public List<StatisticsKeyWordItem> GetKeyWordList()
        {
            // Same contract as GetSourceStatistics: null for an empty connection string, no rows
            // or a query failure.
            List<StatisticsKeyWordItem> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("聊天会话数据连接字符串为空");
                return list;
            }
            try
            {
                // Uses the same read lock as GetSourceStatistics around the whole connection
                // lifetime.
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            // Takes no date range or caller filter. Sessions are chosen by a
                            // subquery over HMessages, which keeps only session IDs present there
                            // and applies the Session_Source <> 40 condition.
                            string sql = "select Session_ID,Session_Source,Session_CustomerName from HSession";
                            sql += " where Session_ID in (select Distinct SessionID from HMessages where Session_Source <> 40) ";
                            // Called without a parameter dictionary because the statement has no
                            // placeholders.
                            DataTable dt = helper.Select(sql);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return list;
                            }
                            // The selected columns are handed to ConvertHelper to build the items,
                            // so changing the select list changes what that conversion receives.
                            list = ConvertHelper<StatisticsKeyWordItem>.DataTableToList(dt);

                        }
                        catch (Exception ex)
                        {
                            // A failed query or conversion discards any partial result.
                            list = null;
                            LogHelper.Log("数据库执行SQLite语句时出错：" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("数据库执行SQLite语句时出错：" + ex.ToString());
            }
            finally
            {
                // Releases the read lock on every path after the try is entered, including the
                // early return when no rows are found.
                qMBZwWSU34c.ExitReadLock();
            }

            return list;
        }
    }
}
