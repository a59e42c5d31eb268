/*
 * Builds per-source visitor statistics for a time window from the SQLite "user" table. The method
 * first finds the distinct non-empty source values whose EndTime falls between begin and end. For
 * each source it then runs a series of scalar queries that count visitors, visits, pages, chats,
 * valid chats, messages, ratings and invalid consultations, and fills one StatisticsItem. Every
 * query reuses one parameter dictionary, and the optional where fragment is appended after "AND".
 * All the work runs under the shared dataLock read lock, and a failure while querying yields null
 * rather than a partial list.
 */
using System.Collections.Generic;
using System.Data;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 获取按来源统计列表
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetSourceDirectStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // The result stays null when there is no connection string, when no source matches, or
            // when querying throws, so callers must treat null as "no data" in each of these
            // cases.
            List<StatisticsItem> result = null;
            // Without a connection string no connection can be opened, so the method logs and
            // returns before it takes the read lock.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("RQB2AGUAbgB0ACgAQwBvAG4AbgBlAGMAdABpAG8AbgBTAHQAcgBpAG4AZwAgAGYAdQBjAGsAKQAiAA==".CC_Base64_Decode());
                return result;
            }
            try
            {
                // The read lock lets other readers of dataLock run at the same time while holding
                // off writers; the outer finally releases it on every path, including the early
                // return when no sources are found.
                dataLock.EnterReadLock();
                using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand command = new SQLiteCommand())
                {
                    //打开数据库
                    connection.Open();
                    command.Connection = connection;
                    // The helper wraps this single command, so every following query runs on the
                    // same open connection.
                    SQLiteHelper sqlControler = new SQLiteHelper(command);

                    try
                    {
                        //构建SQL参数
                        Dictionary<string, object> parmaList = new Dictionary<string, object>();
                        // The keys match the @begin and @end placeholders, and the same dictionary
                        // is passed to every query in the loop.
                        parmaList.Add("begin", begin);
                        parmaList.Add("end", end);

                        //获取有用户来源的记录集合，并且集合中无重复
                        string sql = string.Empty;

                        // Both bounds are inclusive. DISTINCT means each source produces at most
                        // one StatisticsItem.
                        sql = "SELECT Distinct source FROM user where " +
                            "EndTime >= @begin AND EndTime <= @end ";

                        //附加条件
                        sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                        //排除主服客服来源
                        sql += "AND source<>''";

                        DataTable dt = sqlControler.Select(sql, parmaList);
                        // No matching source returns null, not an empty list.
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            return result;
                        }
                        else
                        {
                            result = new List<StatisticsItem>();
                            string source = string.Empty;
                            foreach (DataRow dr in dt.Rows)
                            {
                                source = dr["source"].ToString();
                                // The indexer adds the "source" key on the first row and
                                // overwrites it on later rows, which Dictionary.Add would refuse.
                                parmaList["source"] = source;

                                //来源名称
                                StatisticsItem item = new StatisticsItem();
                                item.source = source;

                                //统计访客人数[访客人数：独立识别客户来源且没有重复的“客户ID”的个数]
                                sql = "SELECT COUNT(Distinct UserId) FROM user where " +
                                    "EndTime >= @begin AND EndTime <= @end AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                // Visitors are distinct UserId values, so one user with three
                                // sessions from this source counts as one visitor.
                                item.visitorcount = sqlControler.ExecuteScalar<int>(sql, parmaList);
                                // A source with no visitors is skipped entirely: none of the
                                // remaining queries run and no item is added.
                                if (item.visitorcount == 0) continue;

                                //统计访客人次[访客人次：独立识别客服客户来源且没有重复的“时间接待编号”的个数]
                                sql = "SELECT COUNT(Id) FROM user WHERE " +
                                    "EndTime >= @begin AND EndTime <= @end AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                // Visits count rows, so the same user with three sessions
                                // contributes three visits but only one visitor.
                                item.visitcount = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                //统计访问页面数[访问页面数：所有得“客服客户来源”接待中，客户访问的页面总数]
                                sql = "SELECT SUM(OpenUrlCount) FROM user where " +
                                    "EndTime >= @begin AND EndTime <= @end AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                // SUM returns NULL when no row has a value, so the untyped
                                // ExecuteScalar result goes through CheckData.Check_Int rather
                                // than ExecuteScalar<int>.
                                item.pagecount = CheckData.Check_Int(sqlControler.ExecuteScalar(sql, parmaList));

                                //统计人均访问[人均访问页面数：单个客户所访问的页面总数，除以客户人数]
                                if (item.visitcount > 0)
                                {
                                    // Math.Ceiling rounds the average up, e.g. 7 pages over 3
                                    // visits is 2.33, stored as 3.
                                    item.avgpagecount = Math.Ceiling((double)item.pagecount / (double)item.visitcount);
                                }

                                //统计总对话数[总对话数：独立识别客服客户来源且满足总对话记录的个数]
                                sql = "SELECT COUNT(Id) FROM user where " +
                                    "EndTime >= @begin AND EndTime <= @end AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                item.chatcount = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                //统计有效对话数[有效对话数：独立识别客服客户来源且有效对话记录的个数]
                                sql = "SELECT COUNT(Id) FROM user where " +
                                    "EndTime >= @begin AND EndTime <= @end" +
                                    " AND (MessageCount>=6 OR ScoreRecord IS NOT NULL OR LeaveMsg IS NOT NULL) AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                // A chat counts as valid when it has at least 6 messages, or a
                                // non-NULL score record, or a non-NULL leave message.
                                item.validchat = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                //统计总对话率[总对话率：独立识别客服客户来源的总对话数总量，除以访客人次数]
                                if (item.visitcount > 0)
                                {
                                    // This is a formatted percentage string with two decimals,
                                    // e.g. 4 chats over 5 visits gives "80.00%". The guard
                                    // prevents a division by zero.
                                    item.chatrate = (CheckData.Check_Double(item.chatcount) /
                                        CheckData.Check_Double(item.visitcount) * 100).ToString("0.00") + "%";
                                }

                                //统计有效对话率[有效对话率：独立识别客服客户来源的有效对话数总量，除以访客人次数]
                                if (item.visitcount > 0)
                                {
                                    // The valid-chat rate uses the same visit count as its
                                    // denominator, e.g. 2 valid chats over 8 visits gives
                                    // "25.00%".
                                    item.validrate = (CheckData.Check_Double(item.validchat) /
                                        CheckData.Check_Double(item.visitcount) * 100).ToString("0.00") + "%";
                                }

                                //统计响应问题个数：客户发送消息次数总和
                                //客户发送消息次数UserMessageCount, 若为空则计算 客户的消息总数
                                sql = "SELECT sum(case when UserMessageCount is null " +
                                        "then (select count(Id) from usermessage where userId = user.UserId) " +
                                        "else UserMessageCount end) " +
                                        "FROM user Where " +
                                        "EndTime >= @begin AND EndTime <= @end AND source = @source ";
                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";
                                // For each row, the stored UserMessageCount is used when present.
                                // Otherwise a correlated subquery counts that user's rows in
                                // usermessage, and the results are summed.
                                int sum客户发送的消息总数 = CheckData.Check_Int(sqlControler.ExecuteScalar(sql, parmaList));
                                //客户人工发送消息次数UserManualMessageCount, 若为空则计算 客户的消息总数
                                sql = "SELECT sum(case when UserManualMessageCount is null " +
                                        "then (select count(Id) from usermessage where userId = user.UserId) " +
                                        "else UserManualMessageCount end) " +
                                        "FROM user Where " +
                                        "EndTime >= @begin AND EndTime <= @end AND source = @source ";
                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";
                                // This sum uses UserManualMessageCount with the same usermessage
                                // fallback. A row where both columns are NULL therefore
                                // contributes its usermessage count to both sums.
                                int sum客户发送的消息总数2 = CheckData.Check_Int(sqlControler.ExecuteScalar(sql, parmaList));

                                // msgcount is the total of the two sums, e.g. 10 + 4 = 14.
                                item.msgcount = sum客户发送的消息总数 + sum客户发送的消息总数2;

                                //统计评价数[评价数：只统计评价记录不为空的个数]
                                sql = "SELECT COUNT(Id)  FROM user where " +
                                    "EndTime >= @begin AND EndTime <= @end" +
                                    " AND ScoreRecord!='无' AND ScoreRecord!='' AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                // Rows whose ScoreRecord is '无' or an empty string are excluded.
                                // NULL ScoreRecord rows are excluded as well, because a comparison
                                // with NULL is never true in SQL.
                                item.scorecount = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                //统计每个来源好中点评价数[好中点评价数]
                                if (item.scorecount > 0 && item.chatcount > 0)
                                {
                                    //统计好评数[好评数：只统计评价类型为非常好或一般好的个数]
                                    sql = "SELECT COUNT(Id)  FROM user where " +
                                        "EndTime >= @begin AND EndTime <= @end" +
                                        " AND ScoreType=" + (int)ScoreType.NiceScore + " AND source = @source ";
                                    //附加条件
                                    sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                    // The ScoreType values are cast to int and concatenated into
                                    // the SQL as literals, while begin, end and source stay
                                    // parameters.
                                    item.scoregood = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                    //统计中评数[中评数：只统计评价类型为不不满意的个数]
                                    sql = "SELECT COUNT(Id)  FROM user where " +
                                        "EndTime >= @begin AND EndTime <= @end" +
                                        " AND ScoreType=" + (int)ScoreType.NotsatisfiedScore + " AND source = @source ";
                                    //附加条件
                                    sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                    item.scoregeneral = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                    //统计差评数[差评数：只统计评价类型为非常不满的个数]
                                    sql = "SELECT COUNT(Id)  FROM user where " +
                                        "EndTime >= @begin AND EndTime <= @end" +
                                        " AND ScoreType=" + (int)ScoreType.VeryUnsatisfiedScore + " AND source = @source ";
                                    //附加条件
                                    sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                    item.scorebad = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                    // The rating rate is all rated chats over total chats, e.g. (3
                                    // + 1 + 1) / 20 * 100 gives "25.00%".
                                    item.scorerate = ((double)(CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) /
                                                CheckData.Check_Double(item.chatcount)) * 100).ToString("0.00") + "%";
                                }

                                //统计无效咨询数[无效咨询数：只统计无效记录的个数]
                                sql = "SELECT COUNT(Id)  FROM user where " +
                                    "EndTime >= @begin AND EndTime <= @end" +
                                    " AND IsInvaild=1 AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                // Invalid consultations are the rows flagged IsInvaild=1, whatever
                                // their reason type.
                                item.invalidcount = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                //统计无效分类一般数[无效分类一般数：只统计无效记录的个数]
                                sql = "SELECT COUNT(Id)  FROM user where " +
                                    "EndTime >= @begin AND EndTime <= @end" +
                                    " AND IsInvaild=1 AND InvaildReasonType=" + (int)InvaildReasonType.InvaildType_General + " AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                // The next three counts split the invalid rows by
                                // InvaildReasonType. An invalid row with any other reason type is
                                // counted in invalidcount but in none of the three.
                                item.generalcount = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                //统计无效分类良好数[无效分类良好数：只统计无效记录的个数]
                                sql = "SELECT COUNT(Id)  FROM user where " +
                                    "EndTime >= @begin AND EndTime <= @end" +
                                    " AND IsInvaild=1 AND InvaildReasonType=" + (int)InvaildReasonType.InvaildType_Good + " AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                item.goodcount = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                //统计无效分类优秀数[无效分类优秀数：只统计无效记录的个数]
                                sql = "SELECT COUNT(Id)  FROM user where " +
                                    "EndTime >= @begin AND EndTime <= @end" +
                                    " AND IsInvaild=1 AND InvaildReasonType=" + (int)InvaildReasonType.InvaildType_Best + " AND source = @source ";

                                //附加条件
                                sql += string.IsNullOrEmpty(where) ? "" : "AND " + where + " ";

                                item.bestcount = sqlControler.ExecuteScalar<int>(sql, parmaList);

                                // Only sources that have at least one visitor reach this point.
                                result.Add(item);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Discarding the partly built list means a caller never receives
                        // statistics for some sources while others are missing.
                        result = null;//异常时将查询结果置空
                        LogHelper.Log("Class: HistoryData;Exception: " + ex.ToString());
                    }

                    //关闭数据库
                    connection.Close();
                }
            }
            catch (Exception ex)
            {
                // This catch handles failures from taking the lock or from opening and disposing
                // the connection; result is returned unchanged.
                LogHelper.Log("Class: HistoryData;Exception: " + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            // The return value is either a list with one item per source that has visitors, or
            // null.
            return result;
        }
    }
}
