/*
 * Produces time-bucketed statistics from the SQLite history database: hourly rating counts from
 * the score table, and daily or hourly visitor, page-view and conversation figures from
 * visitor_channels, chat and CONTEXT. Each method follows the same path. It returns null when the
 * connection string is empty, takes the read side of the class's shared dataLock and opens a fresh
 * connection. It then steps a window forward from a truncated start until the start passes end,
 * running one scalar query per figure with @begin and @end bound to that window. The optional
 * where text is appended as an extra AND condition to every query, and each result is keyed by its
 * formatted window start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Localization.Messages;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 评价按小时统计
        /// </summary>
        public Dictionary<string, StatisticsScoreItem> StatisticAppraiseByHour(DateTime begin, DateTime end, string where = "")
        {
            // Null comes back both when the connection string is empty and when a query in the
            // loop throws, so null alone doesn't say which happened; an empty dictionary means no
            // hour in the range had a rating.
            Dictionary<string, StatisticsScoreItem> result = null;
            if (string.IsNullOrEmpty(base._ConnectionString))
            {
                LogHelper.Log("StatisticAppraiseByHour 未初始化");
                return result;
            }
            try
            {
                // The lock is entered inside the try, so the finally releases it after any later
                // exception, and it stays held for the whole loop of queries.
                dataLock.EnterReadLock();
                using (System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(_ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand sqlite_cmd = new System.Data.SQLite.SQLiteCommand())
                    {
                        connection.Open();
                        sqlite_cmd.Connection = connection;
                        // One helper wraps the single command and serves every query in the loop,
                        // all on the one open connection.
                        System.Data.SQLite.SQLiteHelper helper = new System.Data.SQLite.SQLiteHelper(sqlite_cmd);
                        try
                        {
                            Dictionary<string, object> dicParam = new Dictionary<string, object>();

                            result = new Dictionary<string, StatisticsScoreItem>();

                            //每一天或每一个时段
                            string sqlTxt = "";
                            // The start is cut back to midnight, not to its hour: a begin of 14:30
                            // makes 00:00 of that day the first window, so that day's earlier
                            // hours are counted too; with end at 16:10, 16:00 is the last window
                            // because the loop runs while the start is <= end.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                            while (begin <= end)
                            {
                                dicParam["@begin"] = begin;
                                // The window closes one second before the next hour, e.g. 14:00:00
                                // to 14:59:59, matching the inclusive <= in the SQL.
                                dicParam["@end"] = begin.AddHours(1).AddSeconds(-1);
                                StatisticsScoreItem item = new StatisticsScoreItem();
                                //总数
                                sqlTxt = @"select ifnull(sum(1),0) scorecount from score where CREATETIME>=@begin and CREATETIME<=@end";
                                // The caller's condition is wrapped in parentheses so an OR inside
                                // it cannot widen the time filter; it must only use columns of the
                                // score table.
                                sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.scorecount = helper.ExecuteScalar<int>(sqlTxt, dicParam);

                                // Hours with no ratings skip the three breakdown queries and are
                                // left out of the result entirely.
                                if (item.scorecount > 0)
                                {
                                    //好评
                                    sqlTxt = @"select ifnull(sum(1),0) scorecount from score where CREATETIME>=@begin and 
                                    CREATETIME<=@end and score=1";
                                    sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    // Score 1 counts as good, 2 and 3 as general, 4 and 5 as bad;
                                    // a row with any other score adds to scorecount but to none of
                                    // the three.
                                    item.scoregood = helper.ExecuteScalar<int>(sqlTxt, dicParam);
                                    //中评
                                    sqlTxt = @"select ifnull(sum(1),0) scorecount from score where CREATETIME>=@begin and 
                                    CREATETIME<=@end and score in(2,3)";
                                    sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    item.scoregeneral = helper.ExecuteScalar<int>(sqlTxt, dicParam);
                                    //差评
                                    sqlTxt = @"select ifnull(sum(1),0) scorecount from score where CREATETIME>=@begin and 
                                    CREATETIME<=@end and score in(4,5)";
                                    sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    item.scorebad = helper.ExecuteScalar<int>(sqlTxt, dicParam);
                                    //评价率
                                    item.scorerate = (CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) / CheckData.Check_Double(item.chatcount) * 100).ToString("###0.##");

                                    // The key is the hour start as yyyyMMddHH; keys can't collide
                                    // because begin advances by exactly one hour each pass.
                                    result.Add(begin.ToString("yyyyMMddHH"), item);
                                }

                                begin = begin.AddHours(1);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure partway through discards the partly filled dictionary, so
                            // the caller gets null rather than a subset of hours.
                            result = null;
                            LogHelper.Log("StatisticAppraiseByHour 查询失败" + ex.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch takes failures around the connection and lock; result is then
                // left as it was, null if the failure came before the dictionary was created.
                LogHelper.Log("StatisticAppraiseByHour 查询失败" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return result;
        }
        /// <summary>
        /// 访客时段统计按天
        /// </summary>
        public Dictionary<string, StatisticsVConversationItem> StatisticVConversationByDay(DateTime begin, DateTime end, string where = "")
        {
            // Same null contract as the hourly rating method: empty connection string or a failed
            // query.
            Dictionary<string, StatisticsVConversationItem> result = null;
            if (string.IsNullOrEmpty(base._ConnectionString))
            {
                LogHelper.Log("StatisticChannelByDay 未初始化");
                return result;
            }
            try
            {
                dataLock.EnterReadLock();
                using (System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(_ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand sqlite_cmd = new System.Data.SQLite.SQLiteCommand())
                    {
                        connection.Open();
                        sqlite_cmd.Connection = connection;
                        System.Data.SQLite.SQLiteHelper helper = new System.Data.SQLite.SQLiteHelper(sqlite_cmd);
                        try
                        {
                            Dictionary<string, object> dicParam = new Dictionary<string, object>();

                            result = new Dictionary<string, StatisticsVConversationItem>();

                            //每一天或每一个时段
                            string sqlTxt = "";
                            // Windows are whole days, 00:00:00 to 23:59:59; a begin on day 1 at
                            // 14:30 with end on day 3 at 09:00 gives three windows, days 1, 2 and
                            // 3.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                            while (begin <= end)
                            {
                                dicParam["@begin"] = begin;
                                dicParam["@end"] = begin.AddDays(1).AddSeconds(-1);
                                StatisticsVConversationItem item = new StatisticsVConversationItem();
                                //访客数
                                sqlTxt = @"select COUNT(DISTINCT WXID) from visitor_channels where CREATETIME>=@begin and CREATETIME<=@end";
                                // The same where text is also appended to the chat query below, so
                                // it must name columns valid in both visitor_channels and chat.
                                sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                // DISTINCT WXID counts each visitor once per window however many
                                // rows they have.
                                item.visitorcount = helper.ExecuteScalar<int>(sqlTxt, dicParam);
                                //pv
                                sqlTxt = "select ifnull(sum(COUNT),0) from visitor_channels where CREATETIME>=@begin and CREATETIME<=@end";
                                sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                // This sums the COUNT column, whereas the page count below counts
                                // rows, so the two differ whenever a row's COUNT isn't 1.
                                item.visitcount = helper.ExecuteScalar<int>(sqlTxt, dicParam);
                                //浏览数
                                sqlTxt = "select ifnull(COUNT(1),0) from visitor_channels where CREATETIME>=@begin and CREATETIME<=@end";
                                sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                // The untyped ExecuteScalar result is passed through Check_Int
                                // here, unlike the other figures.
                                item.pagecount = CheckData.Check_Int(helper.ExecuteScalar(sqlTxt, dicParam));
                                //会话数
                                sqlTxt = "select ifnull((case when MIN(CREATETIME)<@begin and MAX(CREATETIME)<@end then -- 开始时间在上一时段内 结束时间在当前时段内 插入当前时段0-当前时段最后值\r\nCOUNT(1)-1 when MIN(CREATETIME)>@begin and MAX(CREATETIME)<@end then -- 开始时间在当前时段内 结束时间在当前时段内 插入开始时间-当前时段最后值\r\nCOUNT(1) when MIN(CREATETIME)>=@begin and MAX(CREATETIME)>@end then\r\nCOUNT(1) -- 开始时间在当前时段内 结束时间大于当前时段 插入开始时间-当前时段59:59\r\nelse\r\n -1\r\nend),0) FROM chat where MESSAGEID in(select VALUE from CONTEXT where CREATETIME>=@begin and CREATETIME<=@end and VALUE is not null)";
                                sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.chatcount = helper.ExecuteScalar<int>(sqlTxt, dicParam);
                                //人均会话数
                                if (item.visitcount > 0)
                                {
                                    // Conversations per visit times 100, formatted with at most
                                    // two decimals and no trailing zeros: chatcount 3 and
                                    // visitcount 8 give 37.5, shown as "37.5". The visitcount
                                    // check above prevents dividing by zero.
                                    item.chatrate = (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount) * 100).ToString("###0.##");
                                }
                                else
                                {
                                    item.chatrate = "0";
                                }
                                // The display text uses a format pattern taken from
                                // MessageStrings, while the key below uses a fixed pattern so
                                // lookups don't depend on the language in use.
                                item.time = begin.ToString(MessageStrings.GetNote());

                                // Every day is added, even when all of its figures are zero,
                                // unlike the rating method, which skips empty hours.
                                result.Add(begin.ToString("yyyyMMdd"), item);

                                begin = begin.AddDays(1);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Partial results are dropped on failure, so callers never see a
                            // half-filled range.
                            result = null;
                            LogHelper.Log("StatisticChannelByDay 查询失败" + ex.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticChannelByDay 查询失败" + ex.ToString());
            }
            finally
            {
                // Released here on every path that reached the try, including failed queries.
                dataLock.ExitReadLock();
            }
            return result;
        }
        /// <summary>
        /// 访客时段统计按小时
        /// </summary>
        public Dictionary<string, StatisticsVConversationItem> StatisticVConversatioByHour(DateTime begin, DateTime end, string where = "")
        {
            Dictionary<string, StatisticsVConversationItem> result = null;
            if (string.IsNullOrEmpty(base._ConnectionString))
            {
                LogHelper.Log("StatisticChannelByDay 未初始化");
                return result;
            }
            try
            {
                dataLock.EnterReadLock();
                using (System.Data.SQLite.SQLiteConnection connection = new System.Data.SQLite.SQLiteConnection(_ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand sqlite_cmd = new System.Data.SQLite.SQLiteCommand())
                    {
                        connection.Open();
                        sqlite_cmd.Connection = connection;
                        System.Data.SQLite.SQLiteHelper helper = new System.Data.SQLite.SQLiteHelper(sqlite_cmd);
                        try
                        {
                            Dictionary<string, object> dicParam = new Dictionary<string, object>();

                            result = new Dictionary<string, StatisticsVConversationItem>();

                            string sqlTxt = "";
                            // Only minutes and seconds are cleared, so the start keeps its hour:
                            // 14:30 becomes 14:00, and with end at 16:10 the windows are 14:00,
                            // 15:00 and 16:00.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0);
                            while (begin <= end)
                            {
                                dicParam["@begin"] = begin;
                                // Each window runs from the full hour to 59:59 of the same hour.
                                dicParam["@end"] = begin.AddHours(1).AddSeconds(-1);
                                StatisticsVConversationItem item = new StatisticsVConversationItem();
                                //访客数
                                sqlTxt = @"select COUNT(DISTINCT WXID) from visitor_channels where CREATETIME>=@begin and CREATETIME<=@end";
                                sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.visitorcount = helper.ExecuteScalar<int>(sqlTxt, dicParam);
                                //pv
                                sqlTxt = "select ifnull(sum(COUNT),0) from visitor_channels where CREATETIME>=@begin and CREATETIME<=@end";
                                sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.visitcount = helper.ExecuteScalar<int>(sqlTxt, dicParam);
                                //浏览数
                                sqlTxt = "select ifnull(COUNT(1),0) from visitor_channels where CREATETIME>=@begin and CREATETIME<=@end";
                                sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.pagecount = CheckData.Check_Int(helper.ExecuteScalar(sqlTxt, dicParam));
                                //会话数
                                sqlTxt = "select ifnull((case when MIN(CREATETIME)<@begin and MAX(CREATETIME)<@end then -- 开始时间在上一时段内 结束时间在当前时段内 插入当前时段0-当前时段最后值\r\nCOUNT(1)-1 when MIN(CREATETIME)>@begin and MAX(CREATETIME)<@end then -- 开始时间在当前时段内 结束时间在当前时段内 插入开始时间-当前时段最后值\r\nCOUNT(1) when MIN(CREATETIME)>=@begin and MAX(CREATETIME)>@end then\r\nCOUNT(1) -- 开始时间在当前时段内 结束时间大于当前时段 插入开始时间-当前时段59:59\r\nelse\r\n -1\r\nend),0) FROM chat where MESSAGEID in(select VALUE from CONTEXT where CREATETIME>=@begin and CREATETIME<=@end)";
                                sqlTxt += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.chatcount = helper.ExecuteScalar<int>(sqlTxt, dicParam);
                                //人均会话数
                                if (item.visitcount > 0)
                                {
                                    // Same ratio as the daily method: chatcount divided by
                                    // visitcount, times 100.
                                    item.chatrate = (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount) * 100).ToString("###0.##");
                                }
                                else
                                {
                                    item.chatrate = "0";
                                }
                                // The label uses a different MessageStrings pattern from the daily
                                // method; the key stays yyyyMMddHH.
                                item.time = begin.ToString(MessageStrings.GetSummary());

                                // Every hour in the range gets an entry, including hours with no
                                // activity.
                                result.Add(begin.ToString("yyyyMMddHH"), item);

                                begin = begin.AddHours(1);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The dictionary is discarded on any query failure, giving null to the
                            // caller.
                            result = null;
                            LogHelper.Log("StatisticChannelByHour 查询失败" + ex.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("StatisticChannelByHour 查询失败" + ex.ToString());
            }
            finally
            {
                // The read lock is released even when opening the connection or a query throws.
                dataLock.ExitReadLock();
            }
            return result;
        }
    }
}
