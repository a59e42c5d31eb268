/*
 * Builds per-landing-domain visit statistics from the SQLite history table for a HistoryData
 * instance. The method takes a read lock on the shared dataLock and opens its own connection from
 * _ConnectionString. It first groups history rows by Land_page_domain, then runs a series of
 * scalar queries for each domain. Those queries all reuse one parameter dictionary and the same
 * optional where fragment. The result is a list of StatisticsItem, or null when the connection
 * string is unset, no grouped rows come back, or a query throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Runtime.CompilerServices;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {

        /// <summary>
        /// 根据时间范围获取数据库，按Land_page分组
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetLandPageDomainStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // list stays null until at least one grouped row exists, so callers receive null
            // rather than an empty list when the handler is uninitialized, when nothing matches
            // and when a query fails.
            List<StatisticsItem> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("HistoryDataHandler未初始化，GetLandPageDomainWeichuList失败");
                return list;
            }
            try
            {
                // The finally block below releases this read lock on every exit path, including
                // the early return from inside the using blocks.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand com = new SQLiteCommand())
                    {
                        conn.Open();
                        com.Connection = conn;
                        // SQLiteHelper wraps this one command, so every query below runs on the
                        // same open connection.
                        SQLiteHelper DBHelper = new SQLiteHelper(com);

                        try
                        {
                            // begin and end are bound as @begin and @end, but none of the SQL text
                            // written here refers to them; they only take effect if the caller's
                            // where fragment uses those parameter names.
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            dic.Add("@begin", begin);
                            dic.Add("@end", end);

                            #region 获取数据
                            string sql = string.Empty;
                            sql = @"select Land_page_domain, count(1) as cnt from history ";
                            // where is raw SQL text appended verbatim, so it must be a complete
                            // condition without the leading keyword, e.g. "visit_count > 0". The
                            // per-domain queries below append it after "and".
                            sql += string.IsNullOrEmpty(where) ? "" : "where " + where + " ";
                            sql += "group by Land_page_domain";

                            DataTable dt = DBHelper.Select(sql, dic);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return list;
                            }

                            list = new List<StatisticsItem>();
                            var domain = string.Empty;
                            foreach (DataRow row in dt.Rows)
                            {
                                domain = row["Land_page_domain"].ToString();
                                // Assigning through the indexer rather than Add lets the same
                                // dictionary carry a new @domain on each iteration without a
                                // duplicate-key exception.
                                dic["@domain"] = domain;

                                StatisticsItem si = new StatisticsItem();
                                si.source = domain;

                                // 访客数
                                sql = @"select count(1) as cnt from history where Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                // Domains whose row count is zero under the extra condition are
                                // skipped and get no entry in the list.
                                si.visitorcount = DBHelper.ExecuteScalar<int>(sql, dic);
                                if (si.visitorcount == 0)
                                {
                                    continue;
                                }

                                // 访问次数
                                sql = @"SELECT sum(visit_count) as cnt FROM history where Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                si.visitcount = DBHelper.ExecuteScalar<int>(sql, dic);

                                // 浏览页数
                                sql = @"select sum(visit_page_count) as cnt from history where Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                // The untyped ExecuteScalar result is converted with
                                // CheckData.Check_Int here rather than the generic overload,
                                // because sum() over the matching rows can come back as NULL.
                                si.pagecount = CheckData.Check_Int(DBHelper.ExecuteScalar(sql, dic));

                                // 平均浏览页数
                                if (si.visitcount > 0)
                                {
                                    // This rounds up: 7 pages over 3 visits gives ceiling(2.33) =
                                    // 3. The cast to double prevents integer division, and a
                                    // visitcount of 0 leaves avgpagecount at its default.
                                    si.avgpagecount = Math.Ceiling((double)si.pagecount / si.visitcount);
                                }

                                // 聊天次数
                                sql = @"select count(1) as cnt from history where Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                si.chatcount = DBHelper.ExecuteScalar<int>(sql, dic);

                                // 有效咨询数
                                sql = @"select sum(valid_chat_count) as cnt from history where Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                si.validchat = DBHelper.ExecuteScalar<int>(sql, dic);

                                // 综合转化率
                                if (si.visitcount > 0)
                                {
                                    // Produces a percent string with two decimals: 3 chats over 40
                                    // visits gives 0.075 * 100 = "7.50%". It is skipped when
                                    // visitcount is zero, so there is no division by zero.
                                    si.chatrate = ((CheckData.Check_Double(si.chatcount) / CheckData.Check_Double(si.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                // 有效聊天率
                                if (si.visitcount > 0)
                                {
                                    // Uses the same formula with valid chats: 5 over 40 visits
                                    // gives "12.50%".
                                    si.validrate = ((CheckData.Check_Double(si.validchat) / CheckData.Check_Double(si.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                // 发送消息数
                                sql = @"select sum(message_send_count) as cnt from history where Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                var messageSendCount = CheckData.Check_Int(DBHelper.ExecuteScalar(sql, dic));
                                sql = @"select sum(wechat_send_count) as cnt from history where Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                var wechatSendCount = CheckData.Check_Int(DBHelper.ExecuteScalar(sql, dic));
                                // The message count is the sum of two separately summed send
                                // counters, each converted through Check_Int first.
                                si.msgcount = messageSendCount + wechatSendCount;

                                // 满意度评价数
                                sql = @"select count(1) as cnt from history where visit_score is not null and visit_score<>'' and Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                si.scorecount = DBHelper.ExecuteScalar<int>(sql, dic);

                                // 满意度
                                if (si.scorecount > 0 && si.chatcount > 0)
                                {
                                    // The three rating buckets are queried only when there are
                                    // scored rows and chats. scorerate is (good + general + bad) /
                                    // chatcount, e.g. 4 + 1 + 1 ratings over 12 chats gives
                                    // "50.00%".
                                    sql = @"select count(1) from history where visit_score = '满意' and Land_page_domain=@domain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                    si.scoregood = DBHelper.ExecuteScalar<int>(sql, dic);
                                    sql = @"select count(1) from history where visit_score = '一般' and Land_page_domain=@domain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                    si.scoregeneral = DBHelper.ExecuteScalar<int>(sql, dic);
                                    sql = @"select count(1) from history where visit_score = '不满意' and Land_page_domain=@domain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                    si.scorebad = DBHelper.ExecuteScalar<int>(sql, dic);
                                    si.scorerate = ((CheckData.Check_Double(si.scoregood + si.scoregeneral + si.scorebad) / CheckData.Check_Double(si.chatcount)) * 100).ToString("0.00") + "%";
                                }

                                // 无效聊天
                                sql = @"select count(1) as cnt from history where is_invalidchat=1 and Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                si.invalidcount = DBHelper.ExecuteScalar<int>(sql, dic);

                                // 一般
                                sql = @"select count(1) as cnt from history where not(visit_score='满意' or visit_score='不满意') and is_invalidchat<>1 and Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                si.generalcount = DBHelper.ExecuteScalar<int>(sql, dic);

                                // 好的
                                sql = @"select count(1) as cnt from history where valid_chat_count between 1 and 5 and visit_page_count between 0 and 5 and Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                si.goodcount = DBHelper.ExecuteScalar<int>(sql, dic);

                                // 优质客户
                                sql = @"select count(1) as cnt from history where valid_chat_count>5 and visit_page_count>5 and(visit_score<>'不满意' or visit_score is null) and Land_page_domain=@domain ";
                                sql += string.IsNullOrEmpty(where) ? "" : @"and " + where + " ";
                                si.bestcount = DBHelper.ExecuteScalar<int>(sql, dic);

                                list.Add(si);
                            }
                            #endregion
                        }
                        catch (Exception ex)
                        {
                            // A failure in any query discards the partial results, so the caller
                            // gets null rather than a half-filled list. The lock is still released
                            // by the outer finally.
                            list = null;
                            LogHelper.Log("HistoryDataHandler.GetLandPageDomainVistitorContentList执行异常:" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures before the inner try, such as opening the connection, are logged here
                // and leave list null.
                LogHelper.Log("HistoryDataHandler.DisposeHistoryListViewAsync执行异常:" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return list;
        }

    }
}
