/*
 * Builds per-campaign-code traffic and chat statistics for a date window from the local SQLite
 * backup tables. It first collects the distinct campaigncode values in mybalance for the window.
 * Then, for each code, it runs a series of scalar queries against mycustomerinfo, mywaitcustomer,
 * mybalance and myscore to fill one StatisticsItem. All queries share one connection, command and
 * parameter dictionary, and run under the read side of dataLock. Callers get null on missing
 * configuration, on an empty window or on any query failure; otherwise they get a list, which may
 * be empty.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    /// <summary>
    /// 备份数据查询类
    /// </summary>
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 【统计】查询指定条件下，按来源分类、按链接分类的相关数据
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetSourceFriendLinkStatisticsList(
            DateTime begin,
            DateTime end,
            string where = "")
        {
            // Stays null on each early-exit path, so null rather than an empty list is what
            // callers see when there is nothing to report or something failed.
            List<StatisticsItem> sourceFriendLinkList = null;

            // Returns before taking the lock, so the finally block that exits the read lock is
            // never reached on this path.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("BaseData._ConnectionString为null");
                return sourceFriendLinkList;
            }

            try
            {
                // Holds the read lock for the whole query sequence, so every per-code query reads
                // under the same lock; the finally block releases it.
                dataLock.EnterReadLock();
                using (SQLiteConnection sqlite_conn = new SQLiteConnection(_ConnectionString))
                {
                    using (var command = new SQLiteCommand())
                    {
                        sqlite_conn.Open();
                        command.Connection = sqlite_conn;
                        // Every query below goes through this helper and therefore reuses the same
                        // command and open connection.
                        SQLiteHelper sqliteHelper = new SQLiteHelper(command);
                        try
                        {
                            // One dictionary supplies parameters to every query; @begin and @end
                            // stay fixed and @campaigncode is added inside the loop.
                            Dictionary<string, object> dit = new Dictionary<string, object>();
                            dit.Add("@begin", begin);
                            dit.Add("@end", end);

                            string sql = string.Empty;
                            // Grouping by campaigncode yields one row per distinct code with
                            // mybalance rows strictly inside the window; both bounds are
                            // exclusive.
                            sql = @"SELECT  campaigncode FROM  mybalance
                                    WHERE (CreateTime > @begin
                                    AND CreateTime < @end)";
                            // The caller's condition is wrapped in parentheses so that an OR
                            // inside it cannot bypass the date range it is ANDed with.
                            sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                            sql += @" GROUP BY campaigncode";
                            where = "(CreateTime > @begin AND CreateTime < @end)" + (string.IsNullOrEmpty(where) ? "" : " AND (" + where + ")");

                            // By this point where has been rebuilt to include the date range, so
                            // each per-code query below is limited to the same window and the same
                            // caller filter.
                            DataTable dtSource = sqliteHelper.Select(sql, dit);
                            if (dtSource == null
                                || dtSource.Rows.Count == 0)//这段时间没聊天记录
                            {
                                // No code has rows in mybalance for the window, so the method
                                // returns null here, not an empty list.
                                return sourceFriendLinkList;
                            }

                            sourceFriendLinkList = new List<StatisticsItem>();

                            string sourceFriendLink = string.Empty;
                            foreach (DataRow dr in dtSource.Rows)
                            {
                                sourceFriendLink = dr["campaigncode"].ToString();
                                StatisticsItem item = new StatisticsItem();
                                item.source = sourceFriendLink;
                                // The indexer is used rather than Add because Add would throw on
                                // the second code when the key already exists; each iteration
                                // overwrites the value.
                                dit["@campaigncode"] = sourceFriendLink;

                                //总访客数
                                sql = @"SELECT count(DISTINCT customerid) 
                                       FROM mycustomerinfo 
                                       WHERE campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                // Counts distinct customers, whereas the next query counts every
                                // visit row, so one customer visiting three times adds 1 here and
                                // 3 there.
                                item.visitorcount = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                if (item.visitorcount == 0)
                                {
                                    // A code with no visitors under the current filter is skipped
                                    // entirely: no further queries run for it and no item is added
                                    // to the list.
                                    continue;//是当前查询条件下的统计，访客为0，就等于这段时间来源链接无数据
                                }

                                //总访客访问记录数，一个人可能访问过多次
                                sql = @"SELECT count(hiscustomerid) 
                                       FROM mycustomerinfo 
                                       WHERE campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                item.visitcount = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                //访问过的页地址，对应访问次数
                                sql = @"SELECT sum( totalpagecount) FROM mycustomerinfo WHERE campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                // SUM returns NULL when no row matches, so the result goes through
                                // Check_Int instead of the generic ExecuteScalar<int> used for the
                                // COUNT queries.
                                item.pagecount = CheckData.Check_Int(sqliteHelper.ExecuteScalar(sql, dit));
                                if (item.visitcount > 0)
                                {
                                    // Rounds up, so 25 pages over 10 visits gives 2.5, which
                                    // becomes 3.
                                    item.avgpagecount = Math.Ceiling(item.pagecount
                                        / (double)item.visitcount);
                                }

                                //聊天量
                                sql = @"SELECT count(msgid)  
                                        FROM mybalance 
                                        WHERE campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                // Counts every message row for the code; the next query counts
                                // distinct customers in the same table, which gives validchat.
                                item.chatcount = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                //有效聊天量
                                sql = @"SELECT  count(distinct customerid)  
                                        FROM mybalance 
                                        WHERE  campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                item.validchat = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                // Both rates use visitcount as the denominator; for example 3
                                // chats over 8 visits formats as 37.50%. The rates are left unset
                                // when visitcount is 0.
                                if (item.visitcount > 0)
                                {
                                    item.chatrate = ((CheckData.Check_Double(item.chatcount)
                                        / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                if (item.visitcount > 0)
                                {
                                    item.validrate = ((CheckData.Check_Double(item.validchat)
                                        / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                //消息总数
                                sql = @"SELECT sum( messagecount) 
                                       FROM mycustomerinfo 
                                       WHERE campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                int chatcustomercount = CheckData.Check_Int(sqliteHelper.ExecuteScalar(sql, dit));
                                sql = @"SELECT sum( messagecount) 
                                       FROM mywaitcustomer 
                                       WHERE campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                int waitcustomercount = CheckData.Check_Int(sqliteHelper.ExecuteScalar(sql, dit));
                                // Message totals come from two tables, customer info and waiting
                                // customers, each summed separately and then added together.
                                item.msgcount = chatcustomercount + waitcustomercount;

                                //评价数
                                sql = @"SELECT  count(scoreid) 
                                       FROM myscore 
                                       WHERE  campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                item.scorecount = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                // The breakdown by satisfaction 1, 2 and 3 and the score rate run
                                // only when the code has both scores and chats, because chatcount
                                // is the rate's denominator.
                                if (item.scorecount > 0 && item.chatcount > 0)
                                {
                                    sql = @"SELECT count(scoreid) 
                                            FROM myscore 
                                            WHERE satisfaction =1
                                            AND campaigncode=@campaigncode";
                                    sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                    item.scoregood = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                    sql = @"SELECT count(scoreid) 
                                            FROM myscore 
                                            WHERE satisfaction =2 
                                            AND campaigncode=@campaigncode";
                                    sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                    item.scoregeneral = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                    sql = @"SELECT count(scoreid) 
                                            FROM myscore 
                                            WHERE satisfaction =3 
                                            AND campaigncode=@campaigncode";
                                    sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                    item.scorebad = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                    // Only satisfaction 1, 2 and 3 are summed, so rows with 0 or 5
                                    // do not affect the rate; for example 2+1+1 over 10 chats
                                    // gives 40.00%.
                                    item.scorerate = ((CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad)
                                        / CheckData.Check_Double(item.chatcount)) * 100).ToString("0.00") + "%";
                                }

                                //未知数
                                sql = @"SELECT  count(scoreid) 
                                       FROM myscore 
                                       WHERE satisfaction =5 
                                       AND campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                // This query and the three after it run for every code, whether or
                                // not any scores exist.
                                item.invalidcount = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                sql = @"SELECT count(scoreid) 
                                       FROM myscore 
                                       WHERE satisfaction =0 
                                       AND campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                item.generalcount = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                sql = @"SELECT count(scoreid) 
                                       FROM myscore 
                                       WHERE satisfaction =2 
                                       AND campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                // Uses the same satisfaction = 2 filter as scoregeneral above, so
                                // whenever both run they hold the same count.
                                item.goodcount = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                sql = @"SELECT count(scoreid) 
                                       FROM myscore 
                                       WHERE satisfaction =1 
                                       AND campaigncode=@campaigncode";
                                sql += string.IsNullOrEmpty(where) ? "" : @" AND (" + where + ")";
                                // Uses the same satisfaction = 1 filter as scoregood above.
                                item.bestcount = sqliteHelper.ExecuteScalar<int>(sql, dit);

                                // The item is added only after all its queries have succeeded; a
                                // failure partway through is caught below.
                                sourceFriendLinkList.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failing query discards the items built so far, so callers get
                            // null rather than a partial list.
                            sourceFriendLinkList = null;
                            LogHelper.Log("备份数据查询类" + ex.ToString());
                        }
                        sqlite_conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner try, such as opening the connection; the list
                // is still null at that point, so null is returned.
                LogHelper.Log("备份数据查询类" + ex.ToString());
            }
            finally
            {
                // Runs on every path that entered the try, including the returns inside the using
                // blocks, so the read lock is always released.
                dataLock.ExitReadLock();
            }
            return sourceFriendLinkList;
        }
    }
}
