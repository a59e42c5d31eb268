/*
 * Builds per-source statistics from the history_personchat table of the history SQLite database
 * for an inserttime window. It first collects the distinct non-empty source values, then runs a
 * series of scalar queries for each one, all sharing one parameter dictionary. The results fill a
 * StatisticsItem with visitor, visit, page, chat, message and score counts, plus a derived average
 * and percentage strings. All queries run under the read side of dataLock, on one connection that
 * is opened and closed inside the method. If the connection string is empty, no source matches, or
 * an exception occurs, the caller gets null rather than an empty list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 获取关键词统计列表
        /// </summary>
        /// <param name="where">前置AND或OR</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetKeyWordStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // Stays null unless at least one source row is found, so null means both "nothing to
            // report" and failure to the caller.
            List<StatisticsItem> items = null;
            // Without a connection string no connection can be built, so the method logs and
            // returns null before the lock is touched.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("历史数据库未初始化");
                return items;
            }
            try
            {
                // The read lock lets readers run together while excluding any holder of the write
                // lock; the finally block releases it on every later path, including the early
                // return when no sources exist.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        // Every query below goes through this one helper bound to the open
                        // command, so they all share the same connection.
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        try
                        {
                            // This one dictionary backs every query: begintime and endtime are
                            // bound as parameters here, and "key" is added per source in the loop.
                            Dictionary<string, object> dics = new Dictionary<string, object>();
                            dics.Add("begintime", begin);
                            dics.Add("endtime", end);
                            string whereStr = string.Empty;
                            whereStr = "SELECT source FROM history_personchat WHERE source IS NOT NULL AND source<>''";
                            // The caller's condition is spliced in as SQL text, not as a
                            // parameter, and is appended the same way to every later query, so
                            // every figure is limited by the same condition.
                            whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                            // Both time bounds are inclusive, and GROUP BY source yields one row
                            // per distinct source value.
                            whereStr += " AND inserttime >= @begintime AND inserttime <= @endtime GROUP BY source";
                            DataTable dt= sh.Select(whereStr, dics);
                            // No sources in the window yields null, not an empty list.
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return items;
                            }
                            items = new List<StatisticsItem>();
                            string source = string.Empty;
                            foreach (DataRow row in dt.Rows)
                            {
                                source = row["source"].ToString();
                                StatisticsItem item = new StatisticsItem();
                                item.source = source;
                                // The first pass adds "key" and later passes overwrite it,
                                // rebinding @key to the current source.
                                dics["key"] = source;

                                // Counts distinct websitegroup_id values for this source as its
                                // visitors.
                                whereStr = "SELECT count(distinct(websitegroup_id)) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                item.visitorcount = sh.ExecuteScalar<int>(whereStr, dics);
                                // A source with zero visitors is skipped and never added to the
                                // list.
                                if(item.visitorcount==0)
                                {
                                    continue;
                                }
                                // The visit count is the number of distinct row ids for this
                                // source.
                                whereStr = "SELECT count(distinct(id)) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                item.visitcount = sh.ExecuteScalar<int>(whereStr, dics);

                                whereStr = "SELECT sum(page_count) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                // SQLite's sum yields NULL when there is nothing to add, so the
                                // raw scalar goes through CheckData.Check_Int instead of the typed
                                // overload.
                                item.pagecount = CheckData.Check_Int(sh.ExecuteScalar(whereStr, dics));
                                if (item.visitcount > 0)
                                {
                                    // The average is rounded up: 7 pages over 3 visits gives 2.33,
                                    // stored as 3. The guard avoids dividing by zero and leaves
                                    // avgpagecount at its default.
                                    item.avgpagecount = Math.Ceiling((double)item.pagecount / (double)item.visitcount);
                                }
                                whereStr = "SELECT count(*) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                item.chatcount = sh.ExecuteScalar<int>(whereStr, dics);
                                // DISTINCT applies to the whole concatenated expression, so each
                                // websitegroup_id and seat_id pair is counted once.
                                whereStr = "SELECT count(distinct(websitegroup_id)||'|'||seat_id) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                item.validchat = sh.ExecuteScalar<int>(whereStr, dics);
                                if (item.visitcount > 0)
                                {
                                    // Formatted as a two-decimal percentage string: 5 chats over
                                    // 20 visits gives "25.00%". The rate is left unset when
                                    // visitcount is 0.
                                    item.chatrate = ((CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }
                                if (item.visitcount > 0)
                                {
                                    // Same formula using validchat: 3 over 20 visits gives
                                    // "15.00%".
                                    item.validrate = ((CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }
                                whereStr = "SELECT sum(sendmsg_total) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                var visitormsgs = CheckData.Check_Int(sh.ExecuteScalar(whereStr, dics));
                                whereStr = "SELECT sum(reply_msgnum) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                var wmsg = CheckData.Check_Int(sh.ExecuteScalar(whereStr, dics));
                                // The message total is the sum of the sendmsg_total and
                                // reply_msgnum column sums.
                                item.msgcount = visitormsgs + wmsg;
                                whereStr = "SELECT count(*) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                item.scorecount = sh.ExecuteScalar<int>(whereStr, dics);
                                // The three score queries and scorerate run only when both counts
                                // are positive; otherwise those fields keep their defaults. For
                                // example, 2 + 1 + 1 over a chatcount of 8 gives "50.00%".
                                if (item.scorecount > 0 && item.chatcount > 0)
                                {
                                    whereStr = "SELECT count(*) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                    whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                    item.scoregood = sh.ExecuteScalar<int>(whereStr, dics);
                                    whereStr = "SELECT count(*) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                    whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                    item.scoregeneral = sh.ExecuteScalar<int>(whereStr, dics);
                                    whereStr = "SELECT count(*) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                    whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                    item.scorebad = sh.ExecuteScalar<int>(whereStr, dics);
                                    item.scorerate = ((CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) / CheckData.Check_Double(item.chatcount)) * 100).ToString("0.00") + "%";
                                }
                                whereStr = "SELECT count(*) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                // Each of the four remaining counts is a count(*) of this source's
                                // rows in the window under the caller's condition.
                                item.invalidcount = sh.ExecuteScalar<int>(whereStr, dics);
                                whereStr = "SELECT count(*) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                item.generalcount = sh.ExecuteScalar<int>(whereStr, dics);
                                whereStr = "SELECT count(*) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                item.goodcount = sh.ExecuteScalar<int>(whereStr, dics);
                                whereStr = "SELECT count(*) FROM history_personchat WHERE inserttime >= @begintime AND inserttime <= @endtime AND source=@key";
                                whereStr += string.IsNullOrEmpty(where) ? "" : " AND " + where + "";
                                item.bestcount = sh.ExecuteScalar<int>(whereStr, dics);
                                // Only sources that passed the zero-visitor check reach this
                                // point.
                                items.Add(item);
                            }

                        }
                        catch (Exception ex)
                        {
                            // An exception from any query discards the partial list, so the caller
                            // receives null instead of incomplete statistics.
                            items = null;
                            LogHelper.Log("历史对话查询失败：" + ex.ToString());
                        }

                        // The connection is closed explicitly before the using blocks dispose the
                        // command and the connection.
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as opening the connection; items
                // keeps whatever value it had.
                LogHelper.Log("历史对话查询失败：" + ex.ToString());
            }
            finally
            {
                // Releases the read lock taken above, whether the method returns early, completes,
                // or catches an exception.
                dataLock.ExitReadLock();
            }
            // The result is either a list holding one item for each source with visitors, or null.
            return items;
        }
        
    }
}
