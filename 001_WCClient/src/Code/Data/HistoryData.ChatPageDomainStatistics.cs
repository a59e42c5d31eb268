/*
 * Builds per-URL chat-page statistics for a time window from the ChatPageInfo table of a SQLite
 * database. One grouped query lists the distinct Url values. For each URL, a series of scalar
 * queries then fills a StatisticsItem with visitor, visit, page, chat, message and rating figures
 * plus derived rates. These queries share one open connection and the same @begin/@end parameters.
 * The whole read holds dataLock's read lock, and the result is null when no connection string is
 * set, no rows match, or a query inside the loop throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Windows.Forms;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        #region 页面统计

        /// <summary>
        /// 获取页面统计列表[网站统计 - 全部 - 页面统计]
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="where">过滤条件</param>
        /// <returns></returns>
        public List<StatisticsItem> GetChatPageDomainStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // Stays null until rows are found, so callers get null, not an empty list, for no
            // data, no connection or an error.
            List<StatisticsItem> sdomain = null;
            // Without a connection string nothing is queried and the lock is never taken, which is
            // why this check sits before the try whose finally releases it.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库未连接！");
                return sdomain;
            }
            try
            {
                // Taken inside the try so the finally releases it; the read lock stays held across
                // every per-URL query below.
                dataLock.EnterReadLock();
                using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;

                        // One helper wraps the single command, so all queries below run one after
                        // another on this connection.
                        SQLiteHelper sh = new SQLiteHelper(command);
                        try
                        {
                            // The same dictionary is reused for every query in the loop, and each
                            // query's filter refers to both names.
                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            parameters.Add("@begin", begin);
                            parameters.Add("@end", end);
                            string sqlQuery = string.Empty;
                            // A row counts when its StartTime lies in [begin, end) or when EndTime
                            // is null. For example, begin 08:00 and end 09:00 include a row
                            // started at 08:59 but not one started at 09:00 unless its EndTime is
                            // null.
                            sqlQuery = "select Url [即时聊天页面] from ChatPageInfo where ((StartTime >= @begin and StartTime < @end) or EndTime is null)";
                            // The caller's where text is appended as SQL after "and"; a null or
                            // empty string adds nothing.
                            sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                            // Grouping by the alias yields one row per distinct Url, and those
                            // rows drive the loop.
                            sqlQuery += " group by [即时聊天页面]";

                            DataTable dt = sh.Select(sqlQuery, parameters);
                            // A null table or zero rows returns null rather than an empty list.
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return sdomain;
                            }
                            sdomain = new List<StatisticsItem>();
                            string key = string.Empty;
                            where = "((StartTime >= @begin and StartTime < @end) or EndTime is null)" + (string.IsNullOrEmpty(where) ? "" : " and " + where);
                            // By now where holds the time-window condition plus any caller filter,
                            // so each per-URL query below is limited the same way as the grouping
                            // query.
                            foreach (DataRow row in dt.Rows)
                            {
                                key = row["即时聊天页面"].ToString();
                                // Single quotes are doubled because the Url is placed inside a
                                // quoted SQL literal; a Url like a'b becomes a''b.
                                string safeKey = key.Replace("'", "''");
                                StatisticsItem item = new StatisticsItem();
                                item.source = key;
                                sqlQuery = "select count(distinct VisitGuid) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                // Distinct VisitGuid values give the visitor count; a URL with
                                // none in the window is skipped and never reaches the result list.
                                item.visitorcount = sh.ExecuteScalar<int>(sqlQuery, parameters);
                                if (item.visitorcount == 0)
                                {
                                    continue;
                                }
                                sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                item.visitcount = sh.ExecuteScalar<int>(sqlQuery, parameters);

                                sqlQuery = "select sum(PageCount) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                // sum yields NULL over no rows, so the untyped scalar is passed
                                // through Check_Int rather than read with ExecuteScalar<int>.
                                item.pagecount = CheckData.Check_Int(sh.ExecuteScalar(sqlQuery, parameters));
                                if (item.visitcount > 0)
                                {
                                    // Rounded up to a whole page: 7 pages over 3 visits gives
                                    // 2.33, shown as 3.
                                    item.avgpagecount = Math.Ceiling((double)item.pagecount / item.visitcount);
                                }

                                sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                item.chatcount = sh.ExecuteScalar<int>(sqlQuery, parameters);

                                sqlQuery = "select sum(ValidChat) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                item.validchat = sh.ExecuteScalar<int>(sqlQuery, parameters);
                                if (item.visitcount > 0)
                                {
                                    // Percentage with up to two decimals: 1 chat over 3 visits
                                    // gives 33.33%, while 2 over 4 gives 50% with no decimal
                                    // point.
                                    item.chatrate = ((CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.##") + "%";
                                }
                                if (item.visitcount > 0)
                                {
                                    // When visitcount is 0, validrate, chatrate and avgpagecount
                                    // all keep their defaults.
                                    item.validrate = ((CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.##") + "%";
                                }

                                sqlQuery = "select sum(MsgCount) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                int visiMsgCount = CheckData.Check_Int(sh.ExecuteScalar(sqlQuery, parameters));

                                sqlQuery = "select sum(RobMsgCount) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                int robMsgCount = CheckData.Check_Int(sh.ExecuteScalar(sqlQuery, parameters));

                                // The MsgCount and RobMsgCount sums are added into one msgcount.
                                item.msgcount = visiMsgCount + robMsgCount;

                                sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";

                                item.scorecount = sh.ExecuteScalar<int>(sqlQuery, parameters);
                                // Rating figures are filled only when both scorecount and
                                // chatcount are positive, so the division below never uses a zero
                                // chatcount; otherwise they keep their defaults.
                                if (item.scorecount > 0 && item.chatcount > 0)
                                {
                                    sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "'";
                                    sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";

                                    item.scoregood = sh.ExecuteScalar<int>(sqlQuery, parameters);
                                    sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "'";
                                    sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                    item.scoregeneral = sh.ExecuteScalar<int>(sqlQuery, parameters);
                                    sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "'";
                                    sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                    item.scorebad = sh.ExecuteScalar<int>(sqlQuery, parameters);
                                    // The three rating counts over chatcount as a percentage:
                                    // 2+1+1 over 8 chats gives 50%.
                                    item.scorerate = ((CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) / CheckData.Check_Double(item.chatcount)) * 100).ToString("0.##") + "%";
                                }

                                // Only rows with ValidChat = 0 are counted here, on top of the
                                // shared URL and window filter.
                                sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "' and ValidChat = 0";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";

                                item.invalidcount = sh.ExecuteScalar<int>(sqlQuery, parameters);
                                sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                item.generalcount = sh.ExecuteScalar<int>(sqlQuery, parameters);
                                sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";
                                item.goodcount = sh.ExecuteScalar<int>(sqlQuery, parameters);
                                sqlQuery = "select count(1) from ChatPageInfo where Url = '" + safeKey + "'";
                                sqlQuery += string.IsNullOrEmpty(where) ? "" : " and " + @where + " ";

                                item.bestcount = sh.ExecuteScalar<int>(sqlQuery, parameters);

                                // Items are added in the order the grouping query returned their
                                // URLs.
                                sdomain.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure inside the loop discards partial results, so callers
                            // never get a half-filled list.
                            sdomain = null;
                            LogHelper.Log("执行查询页面统计异常！" + ex.ToString());
                        }
                        // Closed explicitly here; the using blocks also dispose the connection and
                        // command afterwards.
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for failures outside the inner try, such as opening the connection,
                // before any item is built.
                LogHelper.Log("执行查询页面统计异常！" + ex.ToString());
            }
            finally
            {
                // Releases the read lock on every path, including the early returns inside the
                // using blocks.
                dataLock.ExitReadLock();
            }
            return sdomain;
        }
        #endregion
    }
}
