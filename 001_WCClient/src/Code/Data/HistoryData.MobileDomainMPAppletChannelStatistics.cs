/*
 * Builds per-channel visit and chat statistics from a SQLite database, using three public methods
 * that group login records either by the source column or by the mpsource column. Each method
 * checks the connection string, then holds a read lock from dataLock for its whole run. It opens
 * its own connection and lists the distinct channel values whose login time falls between begin
 * and end. It then runs a series of count queries per channel and fills one StatisticsChannelItem
 * for each. The optional where predicate is appended after " and " to every query. An empty
 * connection string, no matching channels, or an error caught while querying makes the method
 * return null instead of a list.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Data;
using WCClient.Code;
using WCClient.Code.Common;
using Newtonsoft.Json;
using System.Web;
using WCClient.Code.Models;
using WCClient.Code.Data;
using Microsoft.Win32;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 根据开始日期和结束日期获取某段时间渠道统计列表
        /// </summary>
        /// <params name="begin">开始日期</params>
        /// <params name="end">截止日期</params>
        /// <params name="where">筛选条件</params>
        /// <returns>整合数据</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsChannelItem> GetChannelMobileDomainStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // The result stays null on every path that does not reach the list creation below.
            // Callers therefore get null for an empty connection string, no channels, or a caught
            // exception, and an empty list only when every channel is skipped.
            List<StatisticsChannelItem> list = null;
            // This check runs before the lock is taken, so this early return needs no release.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("连接字符串为空");
                return list;
            }

            try
            {
                // The read lock covers the whole connection lifetime and every query below, and it
                // is released in the finally block on all paths.
                dataLock.EnterReadLock();
                // Each call opens its own connection. The using blocks dispose it and the command
                // even when the method returns early from inside them.
                using (SQLiteConnection sqlite_conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand sqlite_cmd = new SQLiteCommand())
                {
                    sqlite_conn.Open();
                    sqlite_cmd.Connection = sqlite_conn;
                    // All queries go through this helper on the same command, with dic supplying
                    // the named parameters.
                    SQLiteHelper sh = new SQLiteHelper(sqlite_cmd);

                    try
                    {
                        // One parameter dictionary serves every query in this call. @begin and
                        // @end are added once here, and @source is replaced per channel in the
                        // loop.
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        dic.Add("@begin", begin);
                        dic.Add("@end", end);

                        string sql = string.Empty;
                        // BETWEEN includes both ends, so logins exactly at begin or end are
                        // counted toward the channel list.
                        sql = "select source from [userlogindetail] where logintime between @begin and @end";
                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                        // Grouping returns each distinct source value once, so the loop below
                        // builds at most one item per channel.
                        sql += " group by source ";
                        DataTable dt = sh.Select(sql, dic);

                        // Both a null table and zero rows return null rather than an empty list.
                        // Returning here still disposes the connection and runs the finally that
                        // releases the lock.
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            return list;
                        }

                        list = new List<StatisticsChannelItem>();

                        string source = string.Empty;
                        foreach (DataRow rw in dt.Rows)
                        {
                            // ToString on a DBNull cell yields an empty string, so item.source is
                            // "" for a null source while dic still receives the raw cell value.
                            source = rw["source"].ToString();
                            StatisticsChannelItem item = new StatisticsChannelItem();
                            item.source = source;
                            // The indexer is used instead of Add because Add would throw on the
                            // second row, when the key already exists.
                            dic["@source"] = rw["source"];

                            //访客数
                            sql = @"select count(1) from (
select openid from userlogindetail where  source = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            // The count over the subquery counts every matching row, since the
                            // inner select has no DISTINCT or GROUP BY.
                            item.visitorcount = sh.ExecuteScalar<int>(sql, dic);
                            // A channel with no matching rows is skipped without being added to
                            // the list. This also saves the remaining seven queries for it.
                            if (item.visitorcount == 0)
                            {
                                continue;
                            }
                            //访问量/PV 
                            sql = @"select count(1) from (
select id from userlogindetail where  source = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.visitcount = sh.ExecuteScalar<int>(sql, dic);

                            //独立访客数(每个用户算1个,相同用户的访问算1个)
                            sql = @"select count(1) from (
select openid from userlogindetail where  source = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.pagecount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));

                            //会话次数
                            sql = @"select count(1) from (
select sessionid from userlogindetail where source = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.chatcount = sh.ExecuteScalar<int>(sql, dic);

                            //有效会话次数
                            sql = @"select count(1) from (
select sessionid from userlogindetail where source = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.validchat = sh.ExecuteScalar<int>(sql, dic);

                            //会话率
                            if (item.visitcount > 0)
                            {
                                // The rate is chat sessions over visits as a percentage with two
                                // decimals. For example, chatcount 3 and visitcount 8 give 3 / 8 *
                                // 100 = 37.5, formatted as "37.50%" with the current culture's
                                // decimal separator.
                                item.chatrate = (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount) * 100).ToString("f2") + "%";
                            }
                            //有效会话率
                            if (item.visitcount > 0)
                            {
                                // This uses the same formula with validchat. When visitcount is 0,
                                // neither rate is assigned here, and both keep whatever value a
                                // new StatisticsChannelItem has.
                                item.validrate = (CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount) * 100).ToString("f2") + "%";
                            }

                            //对话消息记录条数
                            sql = @"select count(1) from (
select id from externalchatdetail where  source = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            // This counts rows for this source in the external chat table; the
                            // internal table is counted next.
                            int out_chat_msgcount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));

                            sql = @"select count(1) from (
select id from internalchatdetail where  source = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            // This counts the internal chat rows with the same source and where
                            // filter as the external count.
                            int in_chat_count = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));

                            // The message total adds both tables, for example 5 external rows plus
                            // 7 internal rows gives msgcount 12.
                            item.msgcount = out_chat_msgcount + in_chat_count;

                            list.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure partway through the loop discards the partly built list, so
                        // callers never receive a list missing some channels.
                        list = null;
                        LogHelper.Log("GetChannelMobileDomainStatisticsList异常:" + ex.ToString());
                    }
                    // The connection is closed explicitly here, and the using block disposes it
                    // afterwards.
                    sqlite_conn.Close();
                }
            }
            catch (Exception ex)
            {
                // This catches failures outside the inner try, such as opening the connection. The
                // list is still null when the connection fails to open.
                LogHelper.Log("GetChannelMobileDomainStatisticsList异常:" + ex.ToString());
            }
            finally
            {
                // The lock is released here on every path, including the early return for an empty
                // result.
                dataLock.ExitReadLock();
            }
            return list;
        }

        /// <summary>
        /// 根据开始日期和结束日期获取某段时间渠道统计列表
        /// </summary>
        /// <params name="begin">开始日期</params>
        /// <params name="end">截止日期</params>
        /// <params name="where">筛选条件</params>
        /// <returns>整合数据</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsChannelItem> GetChannelMPStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // This works like the source-based method, but channels are keyed by the mpsource
            // column. Null is returned for an empty connection string, no channels, or a caught
            // query error.
            List<StatisticsChannelItem> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("连接字符串为空");
                return list;
            }

            try
            {
                // The read lock is held until the finally block, so all queries in this call run
                // under it.
                dataLock.EnterReadLock();
                using (SQLiteConnection sqlite_conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand sqlite_cmd = new SQLiteCommand())
                {
                    sqlite_conn.Open();
                    sqlite_cmd.Connection = sqlite_conn;
                    SQLiteHelper sh = new SQLiteHelper(sqlite_cmd);

                    try
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        dic.Add("@begin", begin);
                        dic.Add("@end", end);

                        string sql = string.Empty;
                        // BETWEEN includes both ends, so this lists each mpsource with a login
                        // inside the range.
                        sql = "select mpsource from [userlogindetail] where logintime between @begin and @end";
                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                        // The group by yields one row per distinct mpsource value.
                        sql += " group by mpsource ";
                        DataTable dt = sh.Select(sql, dic);

                        // No channels returns null. The using blocks and the finally still run,
                        // closing the connection and releasing the lock.
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            return list;
                        }

                        list = new List<StatisticsChannelItem>();

                        string source = string.Empty;
                        foreach (DataRow rw in dt.Rows)
                        {
                            // A DBNull mpsource becomes an empty string in item.source, while the
                            // parameter keeps the raw cell value.
                            source = rw["mpsource"].ToString();
                            StatisticsChannelItem item = new StatisticsChannelItem();
                            item.source = source;
                            // Assigning through the indexer overwrites the previous channel's
                            // value. Add would throw on the second iteration.
                            dic["@source"] = rw["mpsource"];

                            //访客数
                            sql = @"select count(1) from (
select openid from userlogindetail where  mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.visitorcount = sh.ExecuteScalar<int>(sql, dic);
                            // Channels whose count comes back 0 are left out of the result, and
                            // their remaining queries are not run.
                            if (item.visitorcount == 0)
                            {
                                continue;
                            }
                            //访问量/PV 
                            sql = @"select count(1) from (
select id from userlogindetail where  mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.visitcount = sh.ExecuteScalar<int>(sql, dic);

                            //独立访客数(每个用户算1个,相同用户的访问算1个)
                            sql = @"select count(1) from (
select openid from userlogindetail where  mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.pagecount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));

                            //会话次数
                            sql = @"select count(1) from (
select sessionid from userlogindetail where mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.chatcount = sh.ExecuteScalar<int>(sql, dic);

                            //有效会话次数
                            sql = @"select count(1) from (
select sessionid from userlogindetail where mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.validchat = sh.ExecuteScalar<int>(sql, dic);

                            //会话率
                            if (item.visitcount > 0)
                            {
                                // This is a percentage with two decimals, for example chatcount 1
                                // and visitcount 4 give "25.00%". It is assigned only when
                                // visitcount is positive, so the division never uses a zero visit
                                // count.
                                item.chatrate = (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount) * 100).ToString("f2") + "%";
                            }
                            //有效会话率
                            if (item.visitcount > 0)
                            {
                                item.validrate = (CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount) * 100).ToString("f2") + "%";
                            }
                            //对话消息记录条数
                            sql = @"select count(1) from (
select id from externalchatdetail where  mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            // External chat rows are filtered by mpsource here, matching how this
                            // method keys its channels.
                            int out_chat_msgcount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));

                            sql = @"select count(1) from (
select id from internalchatdetail where mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            int in_chat_count = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));

                            // The message count sums the external and internal rows, for example 0
                            // + 9 gives 9.
                            item.msgcount = out_chat_msgcount + in_chat_count;

                            list.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any error in the per-channel queries replaces the partial list with null
                        // before the lock is released.
                        list = null;
                        LogHelper.Log("GetChannelMPStatisticsList异常:" + ex.ToString());
                    }
                    sqlite_conn.Close();
                }
            }
            catch (Exception ex)
            {
                // This catches errors from opening the connection or from other code outside the
                // inner try; the returned list is null when opening fails.
                LogHelper.Log("GetChannelMPStatisticsList异常:" + ex.ToString());
            }
            finally
            {
                // The read lock is released here whether the method returned early, completed, or
                // caught an exception.
                dataLock.ExitReadLock();
            }
            return list;
        }

        /// <summary>
        /// 根据开始日期和结束日期获取某段时间渠道统计列表
        /// </summary>
        /// <params name="begin">开始日期</params>
        /// <params name="end">截止日期</params>
        /// <params name="where">筛选条件</params>
        /// <returns>整合数据</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsChannelItem> GetChannelAppletStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // This groups login records by mpsource and runs the same per-channel count sequence.
            // It returns null for an empty connection string, no channels, or a caught query
            // error.
            List<StatisticsChannelItem> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("连接字符串为空");
                return list;
            }

            try
            {
                // The read lock spans the connection and every count query below, and it is
                // released in the finally.
                dataLock.EnterReadLock();
                using (SQLiteConnection sqlite_conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand sqlite_cmd = new SQLiteCommand())
                {
                    sqlite_conn.Open();
                    sqlite_cmd.Connection = sqlite_conn;
                    SQLiteHelper sh = new SQLiteHelper(sqlite_cmd);

                    try
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        dic.Add("@begin", begin);
                        dic.Add("@end", end);

                        string sql = string.Empty;
                        // Each distinct mpsource with a login between begin and end, inclusive at
                        // both ends, becomes one candidate channel.
                        sql = "select mpsource from [userlogindetail] where logintime between @begin and @end";
                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                        sql += " group by mpsource ";
                        DataTable dt = sh.Select(sql, dic);

                        // A null or empty result returns null, with disposal and the lock release
                        // still performed.
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            return list;
                        }

                        list = new List<StatisticsChannelItem>();

                        string source = string.Empty;
                        foreach (DataRow rw in dt.Rows)
                        {
                            source = rw["mpsource"].ToString();
                            StatisticsChannelItem item = new StatisticsChannelItem();
                            item.source = source;
                            // The indexer replaces @source for each row, so the shared dictionary
                            // can be reused across iterations.
                            dic["@source"] = rw["mpsource"];

                            //访客数
                            sql = @"select count(1) from (
select openid from userlogindetail where  mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.visitorcount = sh.ExecuteScalar<int>(sql, dic);
                            // A zero count skips the channel entirely, so only channels with
                            // matching rows appear in the list.
                            if (item.visitorcount == 0)
                            {
                                continue;
                            }
                            //访问量/PV 
                            sql = @"select count(1) from (
select id from userlogindetail where  mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.visitcount = sh.ExecuteScalar<int>(sql, dic);

                            //独立访客数(每个用户算1个,相同用户的访问算1个)
                            sql = @"select count(1) from (
select openid from userlogindetail where  mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.pagecount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));

                            //会话次数
                            sql = @"select count(1) from (
select sessionid from userlogindetail where mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.chatcount = sh.ExecuteScalar<int>(sql, dic);

                            //有效会话次数
                            sql = @"select count(1) from (
select sessionid from userlogindetail where mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            item.validchat = sh.ExecuteScalar<int>(sql, dic);

                            //会话率
                            if (item.visitcount > 0)
                            {
                                // Rates are formatted with two decimals and a percent sign, for
                                // example 2 of 5 visits gives "40.00%". They are assigned only
                                // when visitcount is above zero.
                                item.chatrate = (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount) * 100).ToString("f2") + "%";
                            }
                            //有效会话率
                            if (item.visitcount > 0)
                            {
                                item.validrate = (CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount) * 100).ToString("f2") + "%";
                            }
                            //对话消息记录条数
                            sql = @"select count(1) from (
select id from externalchatdetail where  mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            int out_chat_msgcount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));

                            sql = @"select count(1) from (
select id from internalchatdetail where mpsource = @source";
                            sql += (string.IsNullOrEmpty(where) ? "" : " and " + where + "") + ")";
                            int in_chat_count = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));

                            // The total is external plus internal chat rows for this mpsource, for
                            // example 3 + 4 gives 7.
                            item.msgcount = out_chat_msgcount + in_chat_count;

                            list.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A caught error drops the partly filled list and returns null instead.
                        list = null;
                        LogHelper.Log("GetChannelMPStatisticsList异常:" + ex.ToString());
                    }
                    sqlite_conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetChannelMPStatisticsList异常:" + ex.ToString());
            }
            finally
            {
                // The finally releases the read lock on every exit path from the try block.
                dataLock.ExitReadLock();
            }
            return list;
        }
    }
}
