/*
 * Builds per-source visit, chat and message statistics for one time window from the SQLite history
 * tables. A first query collects the distinct sources of VisitInfo rows with state=1, and each
 * source then gets a series of scalar queries whose results fill one StatisticsItem. Every query
 * runs on a single connection while the shared dataLock read lock is held. The result is null when
 * no connection string is set, when no source matches, or when any query throws; otherwise it
 * holds one item per source that has visits.
 */
using System;
using System.Data;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    /// <summary>
    /// 管理后台历史数据处理类
    /// </summary>
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 获取指定时间段内的数据统计列表
        /// </summary>
        /// <returns></returns>
        public List<StatisticsItem> GetSourceDirectDomainStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            List<StatisticsItem> list = null;

            // Returns null before the lock is taken, so the finally block that releases the lock
            // is never reached on this path.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("HistoryData.GetSourceDirectDomainStatisticsList,未初始化数据库连接。");
                return list;
            }

            try
            {
                // The read lock is held across the whole batch of queries and released only in the
                // finally block, so every exit taken after this point, including the early return
                // for an empty result, releases it.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper sqlHelper = new SQLiteHelper(cmd);

                        try
                        {
                            // The same dictionary is reused for every query; @begin and @end stay
                            // fixed and @source is added or replaced for each source in the loop.
                            Dictionary<string, object> parameter = new Dictionary<string, object>();
                            parameter.Add("@begin", begin);
                            parameter.Add("@end", end);

                            string sql = string.Empty;

                            sql = "select distinct source from VisitInfo where state=1";
                            // The caller's where text is inserted unchanged into every query
                            // below, including those on ChatInfo and MessageInfo. Any column it
                            // names must therefore exist in all three tables.
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // Both time bounds are exclusive, so a row whose begin equals begin or
                            // end exactly is not counted here or in any later query.
                            sql += " and begin>@begin and begin<@end";
                            DataTable dt = sqlHelper.Select(sql, parameter);

                            // A null or empty table returns the list, which is still null, so the
                            // caller cannot tell "no data" from a failed query.
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return list;
                            }

                            list = new List<StatisticsItem>();
                            string source = string.Empty;

                            foreach (DataRow row in dt.Rows)
                            {
                                source = row["source"].ToString();
                                StatisticsItem model = new StatisticsItem();
                                model.source = source;
                                // The indexer adds @source on the first pass and overwrites it on
                                // later passes, so it always holds the current source.
                                parameter["@source"] = source;

                                sql = "select count(*) from VisitInfo where state=1 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.visitorcount = sqlHelper.ExecuteScalar<int>(sql, parameter);
                                // A source with no matching visits is skipped entirely and gets no
                                // item in the list, so the list can come back empty but not null.
                                if (model.visitorcount == 0)
                                {
                                    continue;
                                }

                                sql = "select sum(visitcount) from VisitInfo where state=1 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.visitcount = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                sql = "select sum(pagevisitcount) from VisitInfo where state=1 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Unlike the neighbouring sums, this scalar is read untyped and
                                // converted through CheckData.Check_Int.
                                model.pagecount = CheckData.Check_Int(sqlHelper.ExecuteScalar(sql, parameter));

                                if (model.visitcount > 0)
                                {
                                    // Pages per visit is rounded up: for example, 7 pages over 3
                                    // visits gives 2.33, which becomes 3. With no visits,
                                    // avgpagecount is never assigned.
                                    model.avgpagecount = Math.Ceiling(((double)model.pagecount) / ((double)model.visitcount));
                                }

                                sql = "select count(*) from ChatInfo where begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.chatcount = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                sql = "select count(*) from ChatInfo where validbegin='1900-01-01 00:00:00' and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.validchat = sqlHelper.ExecuteScalar<int>(sql, parameter);


                                if (model.visitcount > 0)
                                {
                                    // The chat rate is chats per visit as a percentage with two
                                    // decimals: for example, 3 chats over 8 visits gives "37.50%".
                                    // It stays unassigned when visitcount is 0.
                                    model.chatrate = ((CheckData.Check_Double(model.chatcount) / CheckData.Check_Double(model.visitcount)) * 100).ToString("F2") + "%";
                                }
                                if (model.visitcount > 0)
                                {
                                    model.validrate = ((CheckData.Check_Double(model.validchat) / CheckData.Check_Double(model.visitcount)) * 100).ToString("F2") + "%";
                                }

                                //发送信息
                                sql = "select count(*) from MessageInfo where role=1 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";

                                // msgcount counts only role 1 and role 2 messages; messages with
                                // any other role value are not included.
                                int customermsgcount = CheckData.Check_Int(sqlHelper.ExecuteScalar(sql, parameter));

                                sql = "select count(*) from MessageInfo where role=2 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";

                                int salemsgcount = CheckData.Check_Int(sqlHelper.ExecuteScalar(sql, parameter));
                                model.msgcount = customermsgcount + salemsgcount;

                                //发送信息评分
                                sql = "select count(*) from MessageInfo where role=1 and score<>0 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";

                                model.scorecount = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                // The good, general and bad counts and scorerate are filled in
                                // only when there is at least one scored role-1 message and at
                                // least one chat. Otherwise they keep their defaults.
                                if (model.scorecount > 0 && model.chatcount > 0)
                                {
                                    sql = "select count(*) from MessageInfo where role=1 and score>0 and begin>@begin and begin<@end and source=@source";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";

                                    model.scoregood = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                    sql = "select count(*) from MessageInfo where role=1 and score=0 and begin>@begin and begin<@end and source=@source";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";

                                    model.scoregeneral = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                    sql = "select count(*) from MessageInfo where role=1 and score<0 and begin>@begin and begin<@end and source=@source";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";

                                    model.scorebad = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                    // The denominator is chatcount, not the message count: for
                                    // example, 4 good, 1 general and 1 bad over 12 chats gives
                                    // 6/12, which is "50.00%".
                                    model.scorerate = ((CheckData.Check_Double(model.scoregood + model.scoregeneral + model.scorebad) / CheckData.Check_Double(model.chatcount)) * 100).ToString("F2") + "%";

                                }

                                //发送无效消息数
                                sql = "select count(*) from MessageInfo where role=2 and remind=1 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.invalidcount = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                //发送一般消息数
                                sql = "select count(*) from MessageInfo where role=2 and remind=2 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.generalcount = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                //发送较好消息数
                                sql = "select count(*) from MessageInfo where role=2 and remind=3 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.goodcount = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                //发送最佳消息数
                                sql = "select count(*) from MessageInfo where role=2 and remind=4 and begin>@begin and begin<@end and source=@source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.bestcount = sqlHelper.ExecuteScalar<int>(sql, parameter);

                                list.Add(model);
                            }

                        }
                        catch (Exception e)
                        {
                            // Any failure inside the loop discards the items already built, so the
                            // caller gets null rather than a partial list.
                            list = null;
                            LogHelper.Log("HistoryData.GetSourceDirectDomainStatisticsList," + e.ToString());
                        }
                        // The close is reached after the inner catch as well; the using blocks
                        // also dispose the command and connection if something throws before it.
                        conn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from opening the connection end up here and leave the list null. The
                // lock is still released by the finally block.
                LogHelper.Log("HistoryData.GetSourceDirectDomainStatisticsList," + e.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return list;
        }


    }
}
