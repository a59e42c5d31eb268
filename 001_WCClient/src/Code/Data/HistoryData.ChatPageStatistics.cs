/*
 * Builds per-source chat statistics from the History table for rows whose firsttime falls between
 * begin and end, with an optional extra filter. It first reads the distinct source values, then
 * runs a series of scalar count and sum queries for each source on one connection, derives
 * averages and percentage strings from those counts, and collects one StatisticsItem per source.
 * All queries run while dataLock's read lock is held, and that lock is released in the finally
 * block. The result is null when the connection string is empty, when no source matches, or when
 * any query fails.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Data
{
    /// <summary>
    /// 历史数据表
    /// 1.接入聊天历史
    /// 2.查询统计
    /// </summary>
    public partial class HistoryData:BaseData
    {
        /// <summary>
        /// 获取聊天页面通信量统计
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetChatPageStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // Stays null unless the source query returns rows, so callers must handle a null list.
            List<StatisticsItem> result = null;
            if(string.IsNullOrEmpty(_ConnectionString)){
                LogHelper.Log("数据连接字符串为空");
                return result;
            }
            try
            {
                // The read lock covers the whole query sequence, including every per-source query,
                // and is exited in the finally block whether or not an exception occurs.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand sqlText = new SQLiteCommand())
                {
                    conn.Open();
                    sqlText.Connection = conn;
                    // Every query below goes through this one helper, which is bound to the same
                    // command and open connection.
                    SQLiteHelper sh = new SQLiteHelper(sqlText);
                    try
                    {
                        // One parameter dictionary is reused for all queries; begin and end stay
                        // fixed while source is replaced for each row.
                        Dictionary<string, object> dic = new Dictionary<string, object>();

                        dic.Add("begin", begin);
                        dic.Add("end", end);
                        string sql = string.Empty;
                        sql = "select DISTINCT source from History where";
                        // The caller's where text is inserted as raw SQL, so it must be a valid
                        // boolean expression over History columns; in this first query it comes
                        // before the date condition and is joined to it with "and".
                        sql += string.IsNullOrEmpty(where) ?"" :" "+ where + " and ";
                        sql += " firsttime between @begin and @end";

                        DataTable dt = sh.Select(sql, dic);

                        // With no matching source the method returns null rather than an empty
                        // list.
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            return result;
                        }

                        result = new List<StatisticsItem>();

                        string source = string.Empty;

                        // Each distinct source produces at most one StatisticsItem.
                        foreach (DataRow dr in dt.Rows)
                        {
                            source = dr["source"].ToString();
                            StatisticsItem item = new StatisticsItem();
                            item.source = source;
                            // The indexer is used instead of Add because the key already exists
                            // after the first row, and Add would throw on a duplicate key.
                            dic["source"] = source;


                            //访客发起对话记录数
                           sql= "select count(uuid) from History where firsttime between @begin and @end and isbackchatmsg= 'false' and source = @source";
                           sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                           item.visitorcount = sh.ExecuteScalar<int>(sql, dic);

                           // A source with no rows where isbackchatmsg is 'false' is skipped, so
                           // the list can end up empty but not null.
                           if (item.visitorcount == 0) continue;
                            
                            ///总对话量通过  isbackchatmsg：true,false
                            sql = "select count(uuid) from History where firsttime between @begin and @end and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // Counts all rows for the source whether isbackchatmsg is 'true' or
                            // 'false'; this count is the denominator for the averages and rates
                            // below.
                            item.visitcount = sh.ExecuteScalar<int>(sql, dic);

                            //总对话量的页面数=页面量
                            sql = "select sum(pageinfo) from History where firsttime between @begin and @end and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // sum returns NULL when no rows match, so the untyped scalar is
                            // converted through CheckData.Check_Int instead of being read with
                            // ExecuteScalar<int>.
                            item.pagecount= CheckData.Check_Int( sh.ExecuteScalar(sql, dic));

                            //平均浏览页面数=页面量/总对话量
                            if (item.visitcount > 0)
                            {
                                // The average is rounded up, for example 7 pages over 3 rows gives
                                // 2.33, which becomes 3.
                                item.avgpagecount = Math.Ceiling((Double)item.pagecount / (Double)item.visitcount);
                            }

                            //会话数
                            sql = "select count(DISTINCT uuid) from History where firsttime between @begin and @end and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // Counts distinct uuid values, so several rows sharing one uuid count
                            // once, unlike visitcount.
                            item.chatcount = sh.ExecuteScalar<int>(sql, dic);

                            //有效会话数
                            sql = "select count(uuid) from History where firsttime between @begin and @end and isvalid='true' and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            item.validchat = sh.ExecuteScalar<int>(sql, dic);

                            //会话转化率 对话量 会话数
                            if (item.visitcount > 0)
                            {
                                // The format "#0.00" keeps two decimals, for example 4 distinct
                                // chats over 8 rows gives "50.00%"; when visitcount is 0 the field
                                // keeps its default.
                                item.chatrate = ((CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount)) * 100).ToString("#0.00") + "%";
                            }

                            //有效会话率
                            if (item.visitcount > 0)
                            {
                                // Uses the same row total as the denominator, for example 6 valid
                                // rows out of 8 gives "75.00%".
                                item.validrate = ((CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount)) * 100).ToString("#0.00") + "%";
                            }

                            //满意度=评价量=(非常满意+满意+不满意）/会话数
                            sql = "select count(DISTINCT uuid) from History where firsttime between @begin and @end and isvisit='true' and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            int visitcountcount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));
                            sql = "select count(DISTINCT uuid) from History where firsttime between @begin and @end and isbackchatmsg='true' and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            int backchatmsgcount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));
                            // The two distinct counts are added together, so a uuid that matches
                            // both conditions counts twice.
                            item.msgcount = visitcountcount + backchatmsgcount;

                            sql = "select count(DISTINCT uuid) from History where firsttime between @begin and @end and commtype != '无评价量' and (commtype = '非常满意' or commtype = '满意' or commtype = '不满意') and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // Counts distinct uuids rated '非常满意', '满意' or '不满意'; the extra test
                            // for '无评价量' adds no filter beyond the three listed values.
                            item.scorecount =  sh.ExecuteScalar<int>(sql, dic);
                            // The rating breakdown and scorerate are filled only when at least one
                            // rating exists and chatcount is non-zero, which keeps the division by
                            // chatcount off zero.
                            if (item.scorecount > 0 && item.chatcount>0)
                            {
                                //以下指标只有当满意度量化 满意等级不为"无评价量"时，才计算

                                //满意 统计范围，坐席的评价指标里面的```满意```
                                sql = "select count(uuid) from History where firsttime between @begin and @end and commtype = '非常满意' and source = @source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // scoregood counts the '非常满意' rows, scoregeneral counts '满意' and
                                // scorebad counts '不满意'.
                                item.scoregood =sh.ExecuteScalar<int>(sql, dic) ;

                                //一般 统计范围，坐席的评价指标里面的```一般```
                                sql = "select count(uuid) from History where firsttime between @begin and @end and commtype = '满意' and source = @source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.scoregeneral = sh.ExecuteScalar<int>(sql, dic) ;

                                //不满意 统计范围，坐席的评价指标里面的```不满意```
                                sql = "select count(uuid) from History where firsttime between @begin and @end and commtype = '不满意' and source = @source";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.scorebad = sh.ExecuteScalar<int>(sql, dic) ;
                                // These are row counts divided by a distinct-uuid count, for
                                // example (2+1+1)/8 gives "50.00%".
                                item.scorerate = ((CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) / CheckData.Check_Double(item.chatcount)) * 100).ToString("#0.00") + "%";
                            }
                            //无效会话量
                             sql = "select count(uuid) from History where firsttime between @begin and @end and isvalid= 'false' and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                             // Row count with isvalid 'false', the counterpart of validchat.
                             item.invalidcount = sh.ExecuteScalar<int>(sql, dic);


                            //无评价量 统计范围，坐席的评价指标里面的```无评价量```
                            sql = "select count(uuid) from History where firsttime between @begin and @end and commtype= '无评价量' and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // These three counts are computed for every counted source, even when
                            // the rating block above was skipped.
                            item.generalcount =sh.ExecuteScalar<int>(sql, dic) ;


                            //满意 统计范围，坐席的评价指标里面的```满意```
                            sql = "select count(uuid) from History where firsttime between @begin and @end and commtype = '满意' and source = @source";
                             sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // Runs the same query as scoregeneral, so both fields hold equal
                            // values whenever the rating block runs.
                            item.goodcount = sh.ExecuteScalar<int>(sql, dic) ;


                            //非常满意 统计范围，坐席的评价指标里面的```非常满意```
                           sql = "select count(uuid) from History where firsttime between @begin and @end and commtype = '非常满意' and source = @source";
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // Runs the same query as scoregood.
                            item.bestcount =sh.ExecuteScalar<int>(sql, dic) ;

                            // An item is added only after all its queries succeed.
                            result.Add(item);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any failure drops every item gathered so far, not only the current
                        // source.
                        result = null;
                        LogHelper.Log("GetChatPageStatisticsList error：  " + ex.ToString());
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("HistoryData GetChatPageStatisticsList Error:" + ex.ToString());
            }finally
            {
                // Releases the read lock taken before the connection was opened.
                dataLock.ExitReadLock();
            }
                // An exception caught by the outer handler, such as a failed connection open,
                // leaves result null.
                return result;
        }
    }
}
