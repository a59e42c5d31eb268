/*
 * Builds per-source visit statistics from the visit_history table for a time window. A first query
 * lists the distinct _source values whose begintime falls between begin and end, plus an optional
 * caller condition. Then, for each source, a series of scalar queries on one open connection fills
 * a StatisticsItem with counts, a page sum and derived percentages. The whole run holds dataLock's
 * read lock. The caller gets null when there is no connection string, no matching rows or any
 * error, and otherwise one item per source with a non-zero visitor count.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SQLite;
using WCClient.Code.Common;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 获取来源搜索引擎域名统计列表
        /// </summary>
        public List<Models.StatisticsItem> GetSourceSearchEngineDomainStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // list stays null on every early exit, so callers must test for null rather than for
            // an empty list.
            List<Models.StatisticsItem> list = null;
            // Without a connection string the method logs and returns before the lock is taken, so
            // there is no lock to release on this path.
            if (string.IsNullOrEmpty(base._ConnectionString))
            {
                Common.LogHelper.Log("当前渠道没有数据库连接!");
                return list;
            }
            try
            {
                // The outer finally releases this lock, and that also covers the early return when
                // the grouped query finds nothing.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(base._ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        // Every query below goes through this helper, so all of them share one
                        // command and one open connection.
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            // These two parameters stay in the dictionary for every later query,
                            // and @source is added to the same dictionary inside the loop.
                            parms.Add("@begin", begin);
                            parms.Add("@end", end);
                            string sql = string.Empty;
                            sql = @"select _source from visit_history where begintime>=@begin and begintime<= @end ";
                            // where is raw SQL appended after an "and", so it must be a valid
                            // condition on visit_history and may refer to @begin and @end, but it
                            // cannot bring parameters of its own.
                            sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                            sql += @" group by _source";
                            // group by returns each distinct _source once, and a NULL source comes
                            // back as DBNull.
                            DataTable dt = helper.Select(sql, parms);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                // A window with no rows gives null, not an empty list.
                                return list;
                            }
                            list = new List<Models.StatisticsItem>();
                            where = @"begintime>=@begin and begintime<= @end" + (string.IsNullOrEmpty(where) ? "" : @" and " + where);
                            // From here on, where carries the date range as well as the caller's
                            // condition, so each per-source query is limited to the same window as
                            // the first query.
                            string name = string.Empty;
                            foreach (DataRow row in dt.Rows)
                            {
                                // DBNull.ToString() gives an empty string, so a NULL source is
                                // queried as _source='' and normally counts zero, which drops it
                                // at the visitorcount check.
                                name = row["_source"].ToString();
                                // The indexer adds @source on the first pass and overwrites it on
                                // later passes.
                                parms["@source"] = name;
                                Models.StatisticsItem item = new Models.StatisticsItem();
                                item.source = name;
                                sql = @"select count([8e03a77c]) from visit_history where _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                // count(column) counts only the non-null values of that column
                                // among the matching rows.
                                item.visitorcount = helper.ExecuteScalar<int>(sql, parms);
                                // A source with no counted visitors is skipped and never added to
                                // the list.
                                if (item.visitorcount == 0)
                                {
                                    continue;
                                }
                                sql = @"select count([53bf3bd2]) from visit_history where _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                item.visitcount = helper.ExecuteScalar<int>(sql, parms);
                                sql = @"select sum(_visitedpage) from visit_history where _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                // The sum goes through Check_Int rather than ExecuteScalar<int>,
                                // like the two message counts below.
                                item.pagecount = Common.CheckData.Check_Int(helper.ExecuteScalar(sql, parms));
                                if (item.visitcount > 0)
                                {
                                    // Ceiling rounds up: 7 pages over 3 visits is 2.33, which is
                                    // stored as 3. The visitcount guard avoids a division by zero.
                                    item.avgpagecount = Math.Ceiling((double)item.pagecount / (double)item.visitcount);
                                }
                                sql = @"select count(hasChat) from visit_history where hasChat=1 and _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                item.chatcount = helper.ExecuteScalar<int>(sql, parms);
                                sql = @"select count(hasChat) from visit_history where hasChat=2 and _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                item.validchat = helper.ExecuteScalar<int>(sql, parms);
                                if (item.visitcount > 0)
                                {
                                    // Example: 1 chat in 3 visits gives "33.33%". Format "f2" uses
                                    // the current culture's decimal separator.
                                    item.chatrate = ((Common.CheckData.Check_Double(item.chatcount) / Common.CheckData.Check_Double(item.visitcount)) * 100).ToString("f2") + "%";
                                }
                                if (item.visitcount > 0)
                                {
                                    item.validrate = ((Common.CheckData.Check_Double(item.validchat) / Common.CheckData.Check_Double(item.visitcount)) * 100).ToString("f2") + "%";
                                }
                                sql = @"select count([09fd6980]) from visit_history where [09fd6980]>0 and _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                // msgcount adds the numbers of rows in which each of the two
                                // bracketed columns is positive, so it counts rows, not summed
                                // values.
                                int _sendcount = Common.CheckData.Check_Int(helper.ExecuteScalar(sql, parms));
                                sql = @"select count([3b64bc3a]) from visit_history where [3b64bc3a]>0 and _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                int _receivecount = Common.CheckData.Check_Int(helper.ExecuteScalar(sql, parms));
                                item.msgcount = _sendcount + _receivecount;
                                sql = @"select count(score) from visit_history where score>0 and _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                item.scorecount = helper.ExecuteScalar<int>(sql, parms);
                                // The score breakdown runs only when both counts are positive;
                                // otherwise those three fields and scorerate keep StatisticsItem's
                                // initial values.
                                if (item.scorecount > 0 && item.chatcount > 0)
                                {
                                    sql = @"select count(score) from visit_history where score=3 and _source=@source ";
                                    sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                    item.scoregood = helper.ExecuteScalar<int>(sql, parms);
                                    sql = @"select count(score) from visit_history where score=2 and _source=@source ";
                                    sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                    item.scoregeneral = helper.ExecuteScalar<int>(sql, parms);
                                    sql = @"select count(score) from visit_history where score=1 and _source=@source ";
                                    sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                    item.scorebad = helper.ExecuteScalar<int>(sql, parms);
                                    // The rate divides rows scored 1 to 3 by chatcount, not by
                                    // scorecount: 2 scored rows with 4 chats gives "50.00%".
                                    item.scorerate = ((Common.CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) / Common.CheckData.Check_Double(item.chatcount)) * 100).ToString("f2") + "%";
                                }
                                sql = @"select count(hasChat) from visit_history where hasChat=3 and _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                // The hasChat=3 rows are counted apart from the hasChat=1 and
                                // hasChat=2 counts above.
                                item.invalidcount = helper.ExecuteScalar<int>(sql, parms);
                                sql = @"select count(evaluate) from visit_history where evaluate=3 and _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                // The evaluate values are not stored in numeric order: 3 goes to
                                // generalcount, 1 to goodcount and 2 to bestcount.
                                item.generalcount = helper.ExecuteScalar<int>(sql, parms);
                                sql = @"select count(evaluate) from visit_history where evaluate=1 and _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                item.goodcount = helper.ExecuteScalar<int>(sql, parms);
                                sql = @"select count(evaluate) from visit_history where evaluate=2 and _source=@source ";
                                sql += string.IsNullOrEmpty(where) ? "" : @" and " + where;
                                item.bestcount = helper.ExecuteScalar<int>(sql, parms);
                                list.Add(item);
                            }
                        }
                        catch (Exception x)
                        {
                            // A failure on any query discards the items already built, so the
                            // caller never gets a half-filled list.
                            list = null;
                            Common.LogHelper.Log(@"获取来源搜索引擎域名统计列表失败：" + x.ToString());
                        }
                        conn.Close();
                    }
                }

            }
            catch (Exception x)
            {
                // Errors from opening the connection arrive here, and list is still null at that
                // point.
                Common.LogHelper.Log(@"获取来源搜索引擎域名统计列表失败：" + x.ToString());
            }
            finally
            {
                // This runs on every path after the try is entered, including the early return
                // inside it.
                dataLock.ExitReadLock();
            }
            // The result is null after any failure or empty window, and otherwise it holds the
            // sources that passed the visitor check.
            return list;
        }
    }
}
