/*
 * Builds per-domain traffic statistics from the historical session SQLite database for sessions
 * created between two times. GetLandPageDomainStatisticsList first lists the distinct non-null
 * landing-page domains of matching sessions, joined to their visitor records. It then runs a
 * series of scalar count queries for each domain and derives rates from them. Extra filters come
 * from the caller's where fragment, which is added to every query, and statustype decides which
 * optional groups of counts are filled. All database work happens inside the read lock of
 * qMBZwWSU34c, which is released in finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using WCClient.Code.Models;
using WCClient.Code.Common;

namespace WCClient.Code.Data.History
{
    /// <summary>
    /// 会话数据-历史
    /// </summary>
    public partial class HSessionData : BaseData
    {
        #region 其他

        /// <summary>
        /// 来路域名统计
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public List<StatisticsItem> GetLandPageDomainStatisticsList(DateTime begin, DateTime end, string where,string statustype)
        {
            // The result stays null on three paths: an empty connection string, no domain rows
            // from the first query, or an exception caught by either catch block.
            List<StatisticsItem> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("历史会话数据连接串为空");
                return list;
            }

            try
            {
                // The read lock covers the whole query run, including the early return when there
                // are no domain rows; finally releases it on every path out of the try.
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection sqliteConnection = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqliteCommand = new SQLiteCommand())
                    {
                        sqliteConnection.Open();
                        sqliteCommand.Connection = sqliteConnection;
                        // One helper wraps the single open command, so every query below runs on
                        // the same connection, one after another.
                        SQLiteHelper sqliteHelper = new SQLiteHelper(sqliteCommand);
                        try
                        {
                            // The same dictionary is passed to every query, so @begin and @end
                            // keep the same values throughout; both bounds are inclusive.
                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            parameters.Add("begin", begin);
                            parameters.Add("end", end);
                            //统计
                            string sql = @"select r.landpagedomain  from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id  where s.createtime>=@begin and s.createtime<=@end ";
                            // The where fragment is inserted as raw SQL after an added "and", so
                            // it must not start with "and". It can only use columns reachable
                            // through the aliases s and r (and b in the queries that join
                            // t_visitbody).
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            // Grouping by domain gives one row per distinct landing-page domain;
                            // rows whose domain is null, such as sessions without a matching
                            // visitor record, are dropped.
                            sql += " group by r.landpagedomain having r.landpagedomain is not null";
                            DataTable visitorDataTable = sqliteHelper.Select(sql, parameters);
                            if (visitorDataTable == null || visitorDataTable.Rows.Count == 0)
                            {
                                // No matching domains gives null rather than an empty list;
                                // leaving here still disposes the connection and releases the
                                // lock.
                                return list;
                            }
                            list = new List<StatisticsItem>();
                            string landpagedomain = string.Empty;
                            foreach (DataRow row in visitorDataTable.Rows)
                            {
                                landpagedomain = row["landpagedomain"].ToString();
                                // The indexer adds the key on the first row and overwrites it
                                // later, so each query in this pass filters on the current domain.
                                parameters["landpagedomain"] = landpagedomain;
                                StatisticsItem sitem = new StatisticsItem();
                                sitem.source = landpagedomain;
                                //访客数
                                sql = @"select count(distinct s.visitorsrecordid) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id  where s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Visitors are counted as distinct visitorsrecordid values, so
                                // repeat sessions by the same visitor count once.
                                sitem.visitorcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                // A domain that counts no visitors is skipped.
                                if (sitem.visitorcount == 0)
                                {
                                    continue;
                                }
                                //访问量
                                sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id  where s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Visits count sessions, so visitcount is always at least
                                // visitorcount for the same filters.
                                sitem.visitcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                //页面数 pagecount
                                sql = @"select count(b.step) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id left join t_visitbody b on s.id=b.sessionid where b.step=1 and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Counts visit-body rows with step 1. Because b.step=1 is in the
                                // where clause, sessions with no body rows drop out even though
                                // the join is a left join.
                                sitem.pagecount = CheckData.Check_Int(sqliteHelper.ExecuteScalar(sql, parameters));
                                //IP数
                                sql = @"select count(distinct ipregionid) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // IP count is the number of distinct ipregionid values among the
                                // domain's sessions.
                                sitem.ipcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                if (sitem.pagecount > 0 && sitem.visitorcount > 0)
                                {
                                    // Pages per visitor is rounded up, for example 7 pages over 3
                                    // visitors gives 2.33, which becomes 3. It stays unset when
                                    // either count is zero, which also avoids dividing by zero.
                                    sitem.avgpagecount = Math.Ceiling((double)sitem.pagecount / (double)sitem.visitorcount);
                                }
                                //跳出数
                                sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where s.isjump=1 and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                sitem.jumpcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                if (sitem.jumpcount > 0 && sitem.visitcount > 0)
                                {
                                    // Bounce rate uses visits as the base, for example 2 jump
                                    // sessions out of 8 visits gives "25.00%".
                                    sitem.jumprate = ((Convert.ToDouble(sitem.jumpcount) / Convert.ToDouble(sitem.visitcount)) * 100).ToString("0.00") + "%";
                                }
                                //询盘数
                                sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where (consulttype is not null and consulttype<>'') and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                sitem.customcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                if (sitem.customcount > 0 && sitem.visitorcount > 0)
                                {
                                    // Inquiry rate divides by visitors, not visits: 3 sessions
                                    // with a non-empty consulttype over 12 visitors gives
                                    // "25.00%".
                                    sitem.customrate = ((Convert.ToDouble(sitem.customcount) / Convert.ToDouble(sitem.visitorcount)) * 100).ToString("0.00") + "%";
                                }
                                //对话数
                                sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where chatstatus<>-1 and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Chat count is the number of sessions whose chatstatus is not -1;
                                // it is also the base for chatrate and later for scorerate.
                                sitem.chatcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                if (sitem.chatcount > 0 && sitem.visitorcount > 0)
                                {
                                    sitem.chatrate = ((Convert.ToDouble(sitem.chatcount) / Convert.ToDouble(sitem.visitorcount)) * 100).ToString("0.00") + "%";
                                }
                                // Each optional group runs when statustype is empty, equals
                                // Code_all, or contains the group's code as a substring; otherwise
                                // its fields are left unset. A null statustype throws at IndexOf,
                                // and the inner catch then turns the whole result into null.
                                if (statustype == "" || statustype == GlobalConfig.Code_all || (statustype.IndexOf(GlobalConfig.Code_Invalid) > -1))
                                {
                                    //无效数
                                    sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where Status=-1 and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    // Invalid sessions are those with Status=-1; unlike the good
                                    // and best counts, this query does not exclude chatstatus -1.
                                    sitem.invalidcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                    //一般数
                                    sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where type in (2,3) and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    // The general count covers type values 2 and 3 with no
                                    // chatstatus condition, while the good and best counts below
                                    // (type 4 and 5) also require chatstatus<>-1.
                                    sitem.generalcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                    //较好数
                                    sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where type=4 and chatstatus<>-1 and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    sitem.goodcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                    //优质数
                                    sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where type=5 and chatstatus<>-1 and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    sitem.bestcount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                }
                                //消息
                                if (statustype == "" || statustype == GlobalConfig.Code_all || (statustype.IndexOf(GlobalConfig.Code_Chat) > -1))
                                {
                                    //访客消息
                                    sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id left join t_visitbody b on s.id=b.sessionid where b.actiontype=" + (int)SessionBodyModel.ActionTypeEnum.ChatContent + " and b.userType=" + (int)SessionBodyModel.UserTypeEnum.User + " and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    // The enum values are written into the SQL as integer
                                    // literals. Because t_visitbody is joined, count(s.id) counts
                                    // message rows, so a session with five visitor chat messages
                                    // adds five.
                                    sitem.vcount = CheckData.Check_Int(sqliteHelper.ExecuteScalar(sql, parameters));
                                    //客服消息
                                    sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id left join t_visitbody b on s.id=b.sessionid where b.actiontype=" + (int)SessionBodyModel.ActionTypeEnum.ChatContent + " and b.userType=" + (int)SessionBodyModel.UserTypeEnum.Worker + " and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    // msgcount is only filled inside this block, as the sum of
                                    // visitor and worker message counts.
                                    sitem.ocount = CheckData.Check_Int(sqliteHelper.ExecuteScalar(sql, parameters));
                                    //消息总数
                                    sitem.msgcount = sitem.vcount + sitem.ocount;
                                }
                                //满意度
                                if (statustype == "" || statustype == GlobalConfig.Code_all || (statustype.IndexOf(GlobalConfig.Code_Score) > -1))
                                {
                                    //评价数
                                    sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where s.score!='' and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                    // score!='' is false for a NULL score in SQLite, so sessions
                                    // with a NULL score are not counted as rated.
                                    sitem.scorecount = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                    // The three score queries and scorerate run only when there
                                    // are both rated sessions and chats, so the division below
                                    // never divides by zero. scorerate is (good + general + bad)
                                    // over chatcount, for example 3+1+1 over 10 chats gives
                                    // "50.00%".
                                    if (sitem.scorecount > 0 && sitem.chatcount > 0)
                                    {
                                        //满意
                                        sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where s.score='" + GlobalConfig.ScoreCode.ScoreGood + "' and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                        sitem.scoregood = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                        //一般
                                        sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where s.score='" + GlobalConfig.ScoreCode.ScoreGeneral + "' and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                        sitem.scoregeneral = sqliteHelper.ExecuteScalar<int>(sql, parameters);
                                        //不满意
                                        sql = @"select count(s.id) from t_session s left join t_visitorsrecord r on s.visitorsrecordid=r.id where s.score='" + GlobalConfig.ScoreCode.ScoreBad + "' and s.createtime>=@begin and s.createtime<=@end and r.landpagedomain=@landpagedomain ";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                        sitem.scorebad = sqliteHelper.ExecuteScalar<int>(sql, parameters);                                        
                                        //满意度
                                        sitem.scorerate = ((Convert.ToDouble(sitem.scoregood + sitem.scoregeneral + sitem.scorebad) / Convert.ToDouble(sitem.chatcount)) * 100).ToString("0.00") + "%";
                                    }
                                }
                                // Domains skipped for having zero visitors are never added, so the
                                // list can come back empty even though domain rows were found.
                                list.Add(sitem);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure in any query discards all items already built, so the
                            // caller gets null rather than a partial list.
                            list = null;
                            LogHelper.Log("历史会话数据来路域名统计sql异常：" + ex.ToString());
                        }
                        sqliteConnection.Close();//一定要关闭否则导致的下次出现数据库锁定                    
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch covers failures outside the inner block, such as opening the
                // connection; list is still null here.
                LogHelper.Log("历史会话数据来路域名统计sql异常：" + ex.ToString());
            }
            finally
            {
                // Released even after an exception or an early return, so later users of the same
                // lock are not blocked.
                qMBZwWSU34c.ExitReadLock();
            }

            // Non-null only when every query succeeded; it holds one item per domain that had at
            // least one visitor.
            return list;
        }
        #endregion
    }
}
