/*
 * Builds visit statistics from the SQLite history database that the partial HSessionData class
 * reaches through _ConnectionString, either per traffic source or per day. Both methods share one
 * pattern: return null when no connection string is set, take the shared qMBZwWSU34c read lock,
 * open a fresh connection wrapped in SQLiteHelper, then run one scalar COUNT or SUM query per
 * metric. Each query gets the caller's extra where fragment appended in parentheses.
 * GetChatPageStatisticsList first finds the distinct sources and fills one StatisticsItem per
 * source, while StatisticVConver walks the range day by day and keys one StatisticsVConverItem per
 * day.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using WCClient.Code.Common;
using System.Data.SQLite;
using WCClient.Code.Models;
using ICSharpCode.SharpZipLib.Zip;

namespace WCClient.Code.Data.History {
    /// <summary>
    /// 会话分析数据层
    /// </summary>
    public partial class HSessionData : WCClient.Code.Data.BaseData {
        /// <summary>
        /// 获取会话统计列表
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="where">其他查询条件</param>
        /// <param name="statustype">状态类型：invalid只加载不有效字段，score只加载评价相关字段</param>
        /// <returns></returns>
        public List<StatisticsItem> GetChatPageStatisticsList(DateTime begin , DateTime end , string where , string statustype) {
            // Stays null on every failure path, so callers must treat null as "no data or error"
            // rather than expecting an empty list.
            List<StatisticsItem> statistics = null;
            // With no connection string the history database has not been loaded, so the method
            // logs and returns null before the lock is taken.
            if (string.IsNullOrEmpty(this._ConnectionString)) {
                LogHelper.Log("ERROR:未加载历史表！");
                return statistics;
            }
            try {
                // The read lock is held for the whole query batch and released in the finally
                // block, which also runs on the early return when no sources are found.
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString)) {
                    using (SQLiteCommand command = new SQLiteCommand()) {
                        connection.Open();
                        command.Connection = connection;
                        SQLiteHelper sh = new SQLiteHelper(command);
                        try {
                            Dictionary<string , Object> pars = new Dictionary<string , Object>();
                            pars.Add("@begin" , begin);
                            pars.Add("@end" , end);
                            // The inner join keeps only sessions that have a sessionsource row.
                            // Grouping by b.source yields one row per distinct source, and that
                            // row drives the per-source loop below.
                            string sql = "select b.* from session as a inner join sessionsource as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end";
                            // The caller's where text is wrapped in parentheses so that an OR
                            // inside it cannot escape the date-range conditions. The same suffix
                            // is repeated on every later query so that all metrics use one filter.
                            sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                            sql += " group by b.source";
                            DataTable dt = sh.Select(sql , pars);
                            // No matching sessions returns null rather than an empty list.
                            if (null == dt || dt.Rows.Count == 0)
                                return statistics;
                            statistics = new List<StatisticsItem>();
                            string source = string.Empty;
                            foreach (DataRow dr in dt.Rows) {
                                source = dr["source"].ToString();
                                StatisticsItem si = new StatisticsItem();
                                si.source = source;
                                // The same parameter dictionary is reused for every query. Setting
                                // @source by indexer overwrites the previous source's value
                                // instead of throwing on a duplicate key.
                                pars["@source"] = source;
                                //访客数
                                sql = "select count(distinct a.guestid) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.visitorcount = sh.ExecuteScalar<int>(sql , pars);
                                // A source with zero distinct visitors is skipped and never added
                                // to the list, so the result holds only sources with at least one
                                // visitor.
                                if (si.visitorcount == 0)
                                    continue;
                                //访问次数
                                sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.visitcount = sh.ExecuteScalar<int>(sql , pars);
                                //总浏览页
                                sql = "select sum(a.pagecount) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.pagecount = CheckData.Check_Int(sh.ExecuteScalar(sql , pars));
                                //IP数
                                sql = "select count(distinct ip) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.ipcount = sh.ExecuteScalar<int>(sql , pars);
                                //平均浏览页
                                if (si.pagecount > 0 && si.visitorcount > 0) {
                                    // The average is pages per distinct visitor, rounded up. For
                                    // example, 7 pages over 3 visitors gives 2.33, which is stored
                                    // as 3.
                                    si.avgpagecount = Math.Ceiling((double)si.pagecount / (double)si.visitorcount);
                                }
                                //跳出
                                sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and a.pagecount=1";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.jumpcount = sh.ExecuteScalar<int>(sql , pars);
                                if (si.jumpcount > 0 && si.visitcount > 0) {
                                    // Formatted as a percentage string with two decimals. For
                                    // example, 1 bounce over 8 visits gives "12.50%". When either
                                    // count is zero the rate is never assigned.
                                    si.jumprate = ((double)(CheckData.Check_Double(si.jumpcount) / CheckData.Check_Double(si.visitcount)) * 100).ToString("F2") + "%";
                                }
                                //自定义过滤数
                                sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and (a.status='4' or a.status='-4')";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.customcount = sh.ExecuteScalar<int>(sql , pars);
                                if (si.customcount > 0 && si.visitorcount > 0) {
                                    si.customrate = ((double)(CheckData.Check_Double(si.customcount) / CheckData.Check_Double(si.visitorcount)) * 100).ToString("F2") + "%";
                                }
                                //聊天数
                                sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and (a.status='2' or a.status='-2' or a.status='3' or a.status='-3')";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                si.chatcount = sh.ExecuteScalar<int>(sql , pars);
                                if (si.chatcount > 0 && si.visitorcount > 0) {
                                    si.chatrate = ((double)(CheckData.Check_Double(si.chatcount) / CheckData.Check_Double(si.visitorcount)) * 100).ToString("F2") + "%";
                                }
                                //有效及无效聊天数
                                if (statustype == "" || statustype == "all" || statustype.IndexOf("invalid") > -1) {
                                    //无效
                                    sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and (a.status='-1' or a.status='-4' or a.status='-2' or a.status='-3')";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    si.invalidcount = sh.ExecuteScalar<int>(sql , pars);
                                    //一般
                                    sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and (a.status='2' or a.status='3')";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    si.generalcount = sh.ExecuteScalar<int>(sql , pars);
                                    //良好
                                    sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and (a.status='1')";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    si.goodcount = sh.ExecuteScalar<int>(sql , pars);
                                    //优秀
                                    sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and (a.status='0')";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    si.bestcount = sh.ExecuteScalar<int>(sql , pars);
                                }
                                if (statustype == "" || statustype == "all" || statustype.IndexOf("msg") > -1) {
                                    //访客消息数
                                    sql = "select Count(1) from sessiondetail as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.time>=@begin and a.time<=@end and a.type=0";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    si.vcount = CheckData.Check_Int(sh.ExecuteScalar(sql , pars));
                                    //坐席消息数
                                    sql = "select Count(1) from sessiondetail as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.time>=@begin and a.time<=@end and a.type=1";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    si.ocount = CheckData.Check_Int(sh.ExecuteScalar(sql , pars));
                                    //消息总数
                                    si.msgcount = si.vcount + si.ocount;
                                }
                                if (statustype == "" || statustype == "all" || statustype.IndexOf("score") > -1) {
                                    //评价次数
                                    sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and a.score>=0";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                    si.scorecount = sh.ExecuteScalar<int>(sql , pars);
                                    // The three breakdown queries and the rate run only when there
                                    // are both ratings and chats, which also keeps the rate's
                                    // divisor non-zero.
                                    if (si.scorecount > 0 && si.chatcount > 0) {
                                        //满意次数
                                        sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and (a.score='0')";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                        si.scoregood = sh.ExecuteScalar<int>(sql , pars);
                                        //一般次数
                                        sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and (a.score='1')";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                        si.scoregeneral = sh.ExecuteScalar<int>(sql , pars);
                                        //不满次数
                                        sql = "select Count(1) from session as a inner join ( select * from sessionsource where source=@source) as b on a.guestid=b.guestid where a.begintime>=@begin and a.begintime<=@end and (a.score='2')";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                        si.scorebad = sh.ExecuteScalar<int>(sql , pars);
                                        //评价率
                                        si.scorerate = ((double)(CheckData.Check_Double(si.scoregood + si.scoregeneral + si.scorebad) / CheckData.Check_Double(si.chatcount)) * 100).ToString("F2") + "%";
                                    }
                                }
                                // The item is added only after all selected groups are filled;
                                // groups that were not selected keep their default values.
                                statistics.Add(si);
                            }
                        } catch (Exception ex) {
                            // One failing query discards every source gathered so far, so the
                            // result is either complete or null.
                            statistics = null;
                            LogHelper.Log("ERROR:" + ex.ToString());
                        }
                        connection.Close();
                    }
                }
            } catch (Exception ex) {
                // The outer catch handles failures from opening the connection. statistics is
                // still null at that point, so null is returned.
                LogHelper.Log("ERROR:" + ex.ToString());
            }
            finally {
                qMBZwWSU34c.ExitReadLock();
            }
            return statistics;
        }
        /// <summary>
        /// 访问转化统计
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="where">其他查询条件</param>
        /// <returns></returns>
        public Dictionary<string , StatisticsVConverItem> StatisticVConver(DateTime begin , DateTime end , string where = ""){
            // Null signals a missing database or a query error. On success the dictionary is keyed
            // by day in yyyyMMdd form.
            Dictionary<string , StatisticsVConverItem> statistics = null;
            if (string.IsNullOrEmpty(this._ConnectionString)){
                LogHelper.Log("ERROR:未加载历史表！");
                return statistics;
            }
            try{
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString)){
                    using (SQLiteCommand command = new SQLiteCommand()){
                        connection.Open();
                        command.Connection = connection;
                        SQLiteHelper sh = new SQLiteHelper(command);
                        try {
                            Dictionary<string , Object> pars = new Dictionary<string , Object>();
                            statistics = new Dictionary<string , StatisticsVConverItem>();
                            string sql = string.Empty;
                            // The start is truncated to midnight so each bucket covers a whole
                            // calendar day. A start of 14:30 becomes 00:00 of that same day.
                            begin = new DateTime(begin.Year , begin.Month , begin.Day , 0 , 0 , 0);
                            // The loop includes every day whose midnight is not after end. An end
                            // at 09:00 still yields a full bucket for that day, reaching past end
                            // to 23:59:59.
                            for (; begin <= end; begin = begin.AddDays(1))
                            {
                                pars["@begin"] = begin;
                                // The day window runs from midnight to one second before the next
                                // midnight, inclusive on both ends to match the >= and <= in the
                                // queries.
                                pars["@end"] = begin.AddDays(1).AddSeconds(-1);
                                StatisticsVConverItem item = new StatisticsVConverItem();
                                //访客数
                                sql = "select count(guestid) from session where begintime>=@begin and begintime<=@end";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.visitorcount = sh.ExecuteScalar<int>(sql , pars);
                                //有效发言数
                                sql = "select count(guestid) from session where begintime>=@begin and begintime<=@end and challengenumber>1";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.validcustom = sh.ExecuteScalar<int>(sql , pars);
                                //新会话数
                                sql = "select count(guestid) from session where begintime>=@begin and begintime<=@end and challengenumber=1";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.newdialogue = sh.ExecuteScalar<int>(sql , pars);
                                //老会话数
                                sql = "select count(guestid) from session where begintime>=@begin and begintime<=@end and challengenumber>1";
                                sql += string.IsNullOrEmpty(where) ? "" : " and (" + where + ")";
                                item.olddialogue = sh.ExecuteScalar<int>(sql , pars);
                                //老会话转化率
                                if (item.olddialogue > 0 && item.visitorcount > 0) {
                                    // Same percentage format as above. For example, 3 returning
                                    // sessions out of 12 give "25.00%". The value is left unset
                                    // when either count is zero.
                                    item.olddialoguechat = ((double)(CheckData.Check_Double(item.olddialogue) / CheckData.Check_Double(item.visitorcount)) * 100).ToString("F2") + "%";
                                }
                                // The display label uses the format held in LanguageUtil.Key_102,
                                // while the dictionary key below uses a fixed yyyyMMdd form.
                                item.time = begin.ToString(LanguageUtil.Key_102);
                                // Each iteration advances begin by one day, so every key is unique
                                // and Add cannot hit a duplicate.
                                statistics.Add(begin.ToString("yyyyMMdd") , item);
                            }
                        } catch (Exception ex) {
                            // A failure on any day drops the days already collected and returns
                            // null.
                            statistics = null;
                            LogHelper.Log("ERROR:" + ex.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex){
                LogHelper.Log("ERROR:" + ex.ToString());
            }
            finally{
                // The read lock is released here on every path, including after an exception.
                qMBZwWSU34c.ExitReadLock();
            }
            return statistics;
        }
    }
}
