/*
 * Builds per-source visit, chat and rating statistics from the chatsession table of a SQLite
 * history database, while holding the read side of the class's shared dataLock. One query lists
 * the distinct source values. Then, for each source, a chain of scalar count and sum queries fills
 * one StatisticsItem, and the same optional caller-supplied condition narrows every one of those
 * queries. Ratios are worked out from those counts and formatted as two-decimal percentage
 * strings. Errors are logged and the method returns null instead of throwing them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// Returns null when no connection string is set, when no source matches, or when any query
        /// throws. Otherwise it returns one item for each source that has at least one distinct
        /// vid. The where text is appended verbatim, after WHERE in the source query and after AND
        /// in every per-source query, so it must be a complete boolean expression.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<Models.StatisticsItem> GetLandPageStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // slist stays null until the source query returns rows, so callers see null rather
            // than an empty list when there is no data.
            List<Models.StatisticsItem> slist = null;

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                Common.LogHelper.Log("加载历史统计数据 _ConnectionString为空,请检查配置文件是否注册成功");
                return slist;
            }

            try
            {
                // The read lock lets this run beside other readers of dataLock but excludes a
                // holder of its write lock. The finally block releases it, including on the early
                // return when no source rows come back.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    // The helper wraps this single command, so every query below runs on the same
                    // open connection.
                    SQLiteHelper sqlhelper = new SQLiteHelper(cmd);
                    try
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        // @begin and @end go with every query, but the fixed SQL here names
                        // neither of them. They only take effect when the where fragment refers to
                        // them.
                        dic.Add("@begin", begin);
                        dic.Add("@end", end);

                        string sql = string.Empty;
                        sql = @"select distinct source from chatsession ";
                        sql += string.IsNullOrEmpty(where) ? "" : " where " + where + " ";
                        // This ordering sets the order of the returned list, because one item is
                        // appended per source row in this sequence.
                        sql += @" order by isfirstchat  desc ";
                        DataTable dt = sqlhelper.Select(sql, dic);
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            return slist;
                        }
                        slist = new List<Models.StatisticsItem>();

                        string source = string.Empty;
                        foreach (DataRow dr in dt.Rows)
                        {
                            source = dr["source"].ToString();
                            Models.StatisticsItem item = new Models.StatisticsItem();
                            item.source = source;
                            // Assigning through the indexer adds @source on the first pass and
                            // overwrites it on later passes; Add would throw on the second source.
                            dic["@source"] = source;

                            sql = @"select count(distinct vid) from chatsession where source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.visitorcount = sqlhelper.ExecuteScalar<int>(sql, dic);
                            // A source with no distinct vid under the filter is skipped entirely
                            // and gets no item.
                            if (item.visitorcount == 0)
                            {
                                continue;
                            }

                            sql = @"select count(*) from chatsession where source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.visitcount = sqlhelper.ExecuteScalar<int>(sql, dic);

                            sql = @"select sum(visitcount) from chatsession where source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // sum() can yield NULL when no row matches, so this result is read
                            // untyped and handed to Check_Int.
                            item.pagecount = Common.CheckData.Check_Int(sqlhelper.ExecuteScalar(sql, dic));

                            if (item.visitcount > 0)
                            {
                                // The average is rounded up: for example, 7 pages over 3 visits
                                // gives 2.33, which is stored as 3.
                                item.avgpagecount = Math.Ceiling(item.pagecount / (double)item.visitcount);
                            }


                            sql = @"select count(*) from chatsession where chatcount>0 and source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.chatcount = sqlhelper.ExecuteScalar<int>(sql, dic);

                            sql = @"select count(distinct vid) from chatsession where chatcount>0 and source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.validchat = sqlhelper.ExecuteScalar<int>(sql, dic);

                            if (item.visitcount > 0)
                            {
                                // For example, 5 sessions with chats out of 40 visits gives
                                // "12.50%". When visitcount is 0, chatrate and validrate keep
                                // their defaults and no division happens.
                                item.chatrate = (Common.CheckData.Check_Double(item.chatcount) / Common.CheckData.Check_Double(item.visitcount) * 100).ToString("F2") + "%";
                            }
                            if (item.visitcount > 0)
                            {
                                item.validrate = (Common.CheckData.Check_Double(item.validchat) / Common.CheckData.Check_Double(item.visitcount) * 100).ToString("F2") + "%";
                            }

                            sql = @"select count(*) from chatsession where response1>0 and source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            int responsemin = Common.CheckData.Check_Int(sqlhelper.ExecuteScalar(sql, dic));
                            sql = @"select count(*) from chatsession where response1000 >0 and source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            int responsemax = Common.CheckData.Check_Int(sqlhelper.ExecuteScalar(sql, dic));
                            // The sum counts sessions with response1 > 0 plus sessions with
                            // response1000 > 0, so a session that matches both is counted twice.
                            item.msgcount = responsemin + responsemax;

                            sql = @"select count(*) from chatsession where (goodcount > 0 or generalcount>0 or badcount>0) and source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.scorecount = sqlhelper.ExecuteScalar<int>(sql, dic);

                            // The per-kind score fields and scorerate are filled only when some
                            // session was rated and some session had a chat; otherwise they keep
                            // their defaults.
                            if (item.scorecount > 0 && item.chatcount > 0)
                            {
                                sql = @"select count(*) from chatsession where goodcount > 0  and source = @source ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.scoregood = sqlhelper.ExecuteScalar<int>(sql, dic);
                                sql = @"select count(*) from chatsession where generalcount > 0  and source = @source ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.scoregeneral = sqlhelper.ExecuteScalar<int>(sql, dic);
                                sql = @"select count(*) from chatsession where badcount > 0  and source = @source ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.scorebad = sqlhelper.ExecuteScalar<int>(sql, dic);
                                // For example, 3 good, 1 general and 0 bad over 8 chat sessions
                                // gives "50.00%". A session rated in more than one kind is counted
                                // once per kind, so the rate can exceed 100%.
                                item.scorerate = (Common.CheckData.Check_Double((item.scoregood + item.scoregeneral + item.scorebad)) / Common.CheckData.Check_Double(item.chatcount) * 100).ToString("F2") + "%";
                            }

                            sql = @"select count(*) from chatsession where invalidcount > 0  and source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.invalidcount = sqlhelper.ExecuteScalar<int>(sql, dic);

                            // These counts repeat the per-kind rating queries but run whether or
                            // not any rating exists, so they are set for every included source.
                            sql = @"select count(*) from chatsession where generalcount > 0 and source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.generalcount = sqlhelper.ExecuteScalar<int>(sql, dic);

                            sql = @"select count(*) from chatsession where goodcount > 0  and source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.goodcount = sqlhelper.ExecuteScalar<int>(sql, dic);

                            sql = @"select count(*) from chatsession where badcount > 0  and source = @source ";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.bestcount = sqlhelper.ExecuteScalar<int>(sql, dic);

                            slist.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure in any query throws away the partial list, so the caller gets
                        // null rather than items for only some of the sources.
                        slist = null;
                        Common.LogHelper.Log("加载历史统计数据异常:" + ex.ToString());
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // This catches failures from opening the connection; slist is still null at that
                // point.
                Common.LogHelper.Log("加载历史统计数据异常:" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }

            return slist;
        }

    }
}
