/*
 * Builds one chart row of visitor and chat statistics per source domain inside a begin–end time
 * range, reading from a SQLite database under the read side of dataLock. A first query lists the
 * distinct sources. For each source, a run of scalar queries fills a StatisticsItem with its
 * counts, and rates are derived from those counts. Every query is assembled from looked-up SQL
 * fragments and shares one parameter dictionary holding the two dates. The optional where text is
 * spliced into each query. The caller gets null on a missing connection string, on no rows or on a
 * failure inside the query loop, and a list otherwise.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.Data.Common;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        #region 比较灰
        /// <summary>
        /// 图表：来源域名访客统计列表
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetSourceFriendLinkDomainStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // Stays null unless the first query returns rows, so callers must treat null as "no
            // data" as well as "error".
            List<StatisticsItem> list = null;
            // Returns before the try block, so the finally that calls ExitReadLock is never
            // reached without the lock having been entered.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log(StringTable.ResourceLookup.GetString(249138));
                return list;
            }
            try
            {
                // The read lock is held for the whole batch of queries, connection open and close
                // included, and is released only in the finally below.
                dataLock.EnterReadLock();
                using (var conn = new SQLiteConnection(_ConnectionString))
                {
                    using (var cmd = new SQLiteCommand())
                    {
                        // The connection is opened before it is attached to the command, and every
                        // later query runs on this one connection through the same helper.
                        conn.Open();
                        cmd.Connection = conn;

                        // The helper wraps the single command object, so each Select and
                        // ExecuteScalar call below reuses it with a new SQL text.
                        var helper = new SQLiteHelper(cmd);
                        try
                        {
                            //条件参数
                            var parameters = new Dictionary<String, Object>();
                            //开始时间
                            parameters.Add(StringTable.ResourceLookup.GetString(14208), begin);
                            //结束时间
                            parameters.Add(StringTable.ResourceLookup.GetString(14222), end);
                            
                            // The begin and end values are bound as named parameters rather than
                            // spliced into the text, and the same dictionary is passed to every
                            // query in the loop.
                            string sql = string.Empty;
                            sql = StringTable.ResourceLookup.GetString(249266);
                            // The filter is wrapped between two fixed fragments only when where is
                            // non-empty. The same three-part pattern is repeated on every
                            // per-source query, so each metric is counted under the same filter as
                            // the source list.
                            sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                            // This closing fragment is appended after the optional filter, so the
                            // filter sits inside the source-list query rather than after it.
                            sql += StringTable.ResourceLookup.GetString(249580);
                           
                            var dt = helper.Select(sql, parameters); //查询结果集
                            // An empty result returns null, not an empty list.
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return list;
                            }
                            // The list is created only once at least one source row exists. It can
                            // still end up empty if every source is skipped by the visitor check
                            // below.
                            list = new List<StatisticsItem>();
                            string source = string.Empty;
                            foreach (DataRow dr in dt.Rows)
                            {
                                // The source value is the cell text from a column chosen by a
                                // looked-up name, and it is stored unchanged on the item.
                                source = dr[StringTable.ResourceLookup.GetString(15334)].ToString();
                                StatisticsItem statisticsItem = new StatisticsItem();
                                statisticsItem.source = source;
                                // Single quotes are doubled only in the copy spliced into SQL, so
                                // a quote inside the domain does not end the string literal. The
                                // stored source keeps the original text.
                                string safeSource = source.Replace("'", "''");
                                //独立访客数
                                sql = StringTable.ResourceLookup.GetString(249676) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                statisticsItem.visitorcount = helper.ExecuteScalar<int>(sql, parameters);
                                // A source with zero unique visitors is dropped before any other
                                // query runs for it, so it never appears in the list.
                                if (statisticsItem.visitorcount == 0) continue;

                                //访问次数
                                sql = StringTable.ResourceLookup.GetString(249958) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                statisticsItem.visitcount = helper.ExecuteScalar<int>(sql, parameters);

                                //浏览页面
                                sql = StringTable.ResourceLookup.GetString(250208) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                // This count goes through CheckData.Check_Int on the untyped
                                // scalar instead of the generic ExecuteScalar<int>, as the two
                                // message counts below also do.
                                statisticsItem.pagecount = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));
                                //平均PV（平均访问深度）
                                if (statisticsItem.visitcount > 0)
                                {
                                    // The result is rounded up, not to the nearest value. For
                                    // example, 7 pages over 3 visits gives 2.33, which becomes 3.
                                    // The visitcount guard avoids dividing by zero, and
                                    // avgpagecount keeps its default when there are no visits.
                                    statisticsItem.avgpagecount = Math.Ceiling((double)statisticsItem.pagecount / (double)statisticsItem.visitcount);
                                }

                                //对话
                                sql = StringTable.ResourceLookup.GetString(250484) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                statisticsItem.chatcount = helper.ExecuteScalar<int>(sql, parameters);
                                //有效对话
                                sql = StringTable.ResourceLookup.GetString(250772) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                statisticsItem.validchat = helper.ExecuteScalar<int>(sql, parameters);

                                //对话率
                                if (statisticsItem.visitcount > 0)
                                {
                                    // The chat rate is chats divided by visits, times 100,
                                    // formatted with a looked-up format string plus a looked-up
                                    // suffix. For example, 1 chat over 4 visits gives 25 before
                                    // formatting.
                                    statisticsItem.chatrate = ((CheckData.Check_Double(statisticsItem.chatcount) / CheckData.Check_Double(statisticsItem.visitcount)) * 100).ToString(StringTable.ResourceLookup.GetString(175524)) + StringTable.ResourceLookup.GetString(85878);
                                }
                                //有效对话
                                if (statisticsItem.visitcount > 0)
                                {
                                    // The valid-chat rate also divides by visits, not by chats.
                                    // For example, 3 valid chats over 12 visits gives 25.
                                    statisticsItem.validrate = ((CheckData.Check_Double(statisticsItem.validchat) / CheckData.Check_Double(statisticsItem.visitcount)) * 100).ToString(StringTable.ResourceLookup.GetString(175524)) + StringTable.ResourceLookup.GetString(85878);
                                }

                                //主动聊天
                                sql = StringTable.ResourceLookup.GetString(251060) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                int active = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));
                                sql = StringTable.ResourceLookup.GetString(251316) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                int guest = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));
                                // msgcount is the sum of two separate scalar counts for the same
                                // source and filter.
                                statisticsItem.msgcount = active + guest;

                                //满意度
                                sql = StringTable.ResourceLookup.GetString(251572) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                statisticsItem.scorecount = helper.ExecuteScalar<int>(sql, parameters);
                                // The three score breakdowns and scorerate are fetched only when
                                // there are both scores and chats. Otherwise those fields keep
                                // their defaults, and the division below is protected from a zero
                                // chatcount.
                                if (statisticsItem.scorecount > 0 && statisticsItem.chatcount > 0)
                                {
                                    sql = StringTable.ResourceLookup.GetString(251876) + safeSource + StringTable.ResourceLookup.GetString(382);
                                    sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                    statisticsItem.scoregood = helper.ExecuteScalar<int>(sql, parameters);

                                    sql = StringTable.ResourceLookup.GetString(252164) + safeSource + StringTable.ResourceLookup.GetString(382);
                                    sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                    statisticsItem.scoregeneral = helper.ExecuteScalar<int>(sql, parameters);

                                    sql = StringTable.ResourceLookup.GetString(252452) + safeSource + StringTable.ResourceLookup.GetString(382);
                                    sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                    statisticsItem.scorebad = helper.ExecuteScalar<int>(sql, parameters);

                                    // The rate is the sum of the three score counts divided by
                                    // chats, times 100. For example, 2 + 1 + 1 scores over 8 chats
                                    // gives 50, formatted the same way as the chat rates.
                                    statisticsItem.scorerate = ((CheckData.Check_Double(statisticsItem.scoregood + statisticsItem.scoregeneral + statisticsItem.scorebad) / CheckData.Check_Double(statisticsItem.chatcount)) * 100).ToString(StringTable.ResourceLookup.GetString(175524)) + StringTable.ResourceLookup.GetString(85878);
                                }

                                //未接入
                                sql = StringTable.ResourceLookup.GetString(252740) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                // This and the three counts after it run regardless of the
                                // scorecount guard above.
                                statisticsItem.invalidcount = helper.ExecuteScalar<int>(sql, parameters);

                                //未知满意度
                                sql = StringTable.ResourceLookup.GetString(253028) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                statisticsItem.generalcount = helper.ExecuteScalar<int>(sql, parameters);
                                sql = StringTable.ResourceLookup.GetString(253316) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                statisticsItem.goodcount = helper.ExecuteScalar<int>(sql, parameters);
                                sql = StringTable.ResourceLookup.GetString(253604) + safeSource + StringTable.ResourceLookup.GetString(382);
                                sql += string.IsNullOrEmpty(where) ? "" : StringTable.ResourceLookup.GetString(172898) + where + StringTable.ResourceLookup.GetString(19108);
                                statisticsItem.bestcount = helper.ExecuteScalar<int>(sql, parameters);

                                // An item is added only after all its queries succeed. An
                                // exception in any query jumps to the catch and abandons the whole
                                // list.
                                list.Add(statisticsItem);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Partial results are discarded, so a failure on one source makes the
                            // method return null rather than the sources already gathered.
                            list = null;
                            LogHelper.Log(StringTable.ResourceLookup.GetString(253892) + ex.ToString());
                        }
                        // Closes explicitly inside the using blocks. Disposal of the connection
                        // follows when the using ends.
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the query loop, such as opening the connection. list is
                // not reset here and keeps whatever value it had when the exception occurred.
                LogHelper.Log(StringTable.ResourceLookup.GetString(253892) + ex.ToString());
            }
            finally
            {
                // Runs on every path after the early return, so the read lock is released even
                // when an exception was logged.
                dataLock.ExitReadLock();
            }
            // The value is null, an empty list or a filled list, depending on the path taken
            // above.
            return list;
        }
        #endregion
    }
}
