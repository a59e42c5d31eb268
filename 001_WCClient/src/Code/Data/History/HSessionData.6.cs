/*
 * Builds per-search-keyword traffic and chat statistics from the cc_tracksession table. It first
 * collects the distinct SearchKey values whose VisitTime falls between begin and end. For each key
 * it then runs a series of scalar count and sum queries, each filtered by that key and the
 * optional where fragment, and fills one StatisticsItem. The statustype argument switches the
 * session-status, message-count and score groups on or off. All database work runs while
 * qMBZwWSU34c's read lock is held, and the method returns null rather than an empty list whenever
 * it produces nothing.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Runtime.CompilerServices;
using WCClient.Code.Common;
using System.Data.SQLite;
using WCClient.Code.Models;
#endregion

namespace WCClient.Code.Data.History
{
    public partial class HSessionData : BaseData
    {
        #region 关键字统计
        /// <summary>
        /// 关键字统计列表
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetKeyWordStatisticsList(DateTime begin, DateTime end, string where,string statustype)
        {
            // list stays null on a missing connection string, on an empty key query or after any
            // exception, so callers must check for null, not just for an empty list.
            List<StatisticsItem> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("_ConnectionString没有设置！");
                return list;
            }
            try
            {
                // The read lock is entered before the connection opens and released only in the
                // finally block, so every query below runs inside it.
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand comm = new SQLiteCommand())
                    {
                        conn.Open();
                        comm.Connection = conn;
                        SQLiteHelper sqlh = new SQLiteHelper(comm);
                        try
                        {
                            // This one dictionary is passed to every query, so @Begin and @End
                            // stay in it when the per-key queries run, and @SearchKey is added
                            // later for each row.
                            Dictionary<string, object> pars = new Dictionary<string, object>();
                            pars.Add("@Begin", begin);
                            pars.Add("@End", end);
                            string sql = "select SearchKey from cc_tracksession where VisitTime>=@Begin and VisitTime<=@End";
                            // The where fragment is spliced in verbatim as an extra AND clause,
                            // and the same fragment is appended to every later query so that all
                            // counts share one filter.
                            sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                            // Grouping yields exactly one row per distinct SearchKey, which drives
                            // one StatisticsItem per key.
                            sql += " group by SearchKey";
                            DataTable dt = sqlh.Select(sql, pars);
                            if (dt == null || dt.Rows.Count == 0) return list;
                            list = new List<StatisticsItem>();
                            string keywordname = string.Empty;
                            foreach (DataRow dr in dt.Rows)
                            {
                                keywordname = dr["SearchKey"].ToString();
                                StatisticsItem entity = new StatisticsItem();
                                entity.searchkey = keywordname;
                                // The indexer sets or overwrites the key, so reusing @SearchKey on
                                // the next row does not throw the duplicate-key error that Add
                                // would.
                                pars["@SearchKey"] = keywordname;

                                sql = "select count(distinct VisitorId) from cc_tracksession where SearchKey=@SearchKey";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                entity.visitorcount = sqlh.ExecuteScalar<int>(sql, pars);
                                // A key with zero distinct visitors is skipped entirely and never
                                // added to the list.
                                if (entity.visitorcount == 0) continue;

                                sql = "select count(0) from cc_tracksession where SearchKey=@SearchKey";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                entity.visitcount = sqlh.ExecuteScalar<int>(sql, pars);

                                sql = "select sum(PageCount) from cc_tracksession where SearchKey=@SearchKey";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                // SUM yields NULL when no rows match, so the untyped scalar is
                                // handed to CheckData.Check_Int instead of going through
                                // ExecuteScalar<int>.
                                entity.pagecount = CheckData.Check_Int(sqlh.ExecuteScalar(sql, pars));

                                sql = "select count(distinct IpLong) from cc_tracksession where SearchKey=@SearchKey";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                entity.ipcount = sqlh.ExecuteScalar<int>(sql, pars);
                                // The average is rounded up, e.g. pagecount 7 over visitorcount 3
                                // gives 2.33, then 3; when either value is zero, avgpagecount
                                // keeps its default.
                                if (entity.pagecount > 0 && entity.visitorcount > 0) entity.avgpagecount = Math.Ceiling((double)entity.pagecount / (double)entity.visitorcount);

                                sql = "select count(0) from cc_tracksession where PageCount=1 and SearchKey=@SearchKey";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                entity.jumpcount = sqlh.ExecuteScalar<int>(sql, pars);
                                // Bounce rate is single-page sessions over all sessions, formatted
                                // with two decimals in the current culture, e.g. 3 of 8 gives
                                // "37.50%".
                                if (entity.jumpcount > 0 && entity.visitcount > 0) entity.jumprate = (CheckData.Check_Double(entity.jumpcount) / CheckData.Check_Double(entity.visitcount) * 100).ToString("F2") + "%";

                                sql = "select count(0) from cc_tracksession where ButtonClickCount>0 and SearchKey=@SearchKey";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                entity.customcount = sqlh.ExecuteScalar<int>(sql, pars);
                                // This rate and the chat rate below divide by distinct visitors
                                // rather than by sessions, e.g. 5 clicking sessions over 20
                                // visitors gives "25.00%".
                                if (entity.customcount > 0 && entity.visitorcount > 0) entity.customrate = (CheckData.Check_Double(entity.customcount) / CheckData.Check_Double(entity.visitorcount) * 100).ToString("F2") + "%";

                                sql = "select count(0) from cc_tracksession where SessionCount>0 and SearchKey=@SearchKey";
                                sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                entity.chatcount = sqlh.ExecuteScalar<int>(sql, pars);
                                if (entity.chatcount > 0 && entity.visitorcount > 0) entity.chatrate = (CheckData.Check_Double(entity.chatcount) / CheckData.Check_Double(entity.visitorcount) * 100).ToString("F2") + "%";

                                //全部会话
                                if (statustype=="" || statustype=="all" || statustype.IndexOf("invalidcount") > -1)
                                {
                                    // Each query in this group counts one SessionStatus value into
                                    // the field of the matching name.
                                    sql = "select count(0) from cc_tracksession where SessionStatus=4 and SearchKey=@SearchKey";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                    entity.invalidcount = sqlh.ExecuteScalar<int>(sql, pars);

                                    sql = "select count(0) from cc_tracksession where SessionStatus=1 and SearchKey=@SearchKey";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                    entity.generalcount = sqlh.ExecuteScalar<int>(sql, pars);

                                    sql = "select count(0) from cc_tracksession where SessionStatus=2 and SearchKey=@SearchKey";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                    entity.goodcount = sqlh.ExecuteScalar<int>(sql, pars);

                                    sql = "select count(0) from cc_tracksession where SessionStatus=3 and SearchKey=@SearchKey";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                    entity.bestcount = sqlh.ExecuteScalar<int>(sql, pars);

                                    sql = "select count(0) from cc_tracksession where SessionStatus in(2,3) and SearchKey=@SearchKey";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                }

                                //消息数                                                       
                                if (statustype == "" || statustype == "all" || statustype.IndexOf("vcount") > -1)
                                {
                                    sql = "select SUM(VCount) from cc_tracksession where SearchKey=@SearchKey";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                    entity.vcount = CheckData.Check_Int(sqlh.ExecuteScalar(sql, pars));
                                    sql = "select SUM(OCount) from cc_tracksession where SearchKey=@SearchKey";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                    entity.ocount = CheckData.Check_Int(sqlh.ExecuteScalar(sql, pars));
                                    // The message total is the sum of the two SUM columns, e.g.
                                    // vcount 12 and ocount 9 give msgcount 21.
                                    entity.msgcount = entity.vcount + entity.ocount;
                                }

                                if (statustype == "" || statustype == "all" || statustype.IndexOf("scorecount") > -1)
                                {
                                    sql = "select count(0) from cc_tracksession where VScore is not null and VScore>0 and SearchKey=@SearchKey";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                    entity.scorecount = sqlh.ExecuteScalar<int>(sql, pars);
                                    // The score breakdown runs only when some session has a
                                    // positive score and chatcount, which is computed above for
                                    // every key, is non-zero, so the rate below never divides by
                                    // zero.
                                    if (entity.scorecount > 0 && entity.chatcount > 0)
                                    {
                                        sql = "select count(0) from cc_tracksession where VScore=4 and SearchKey=@SearchKey";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                        entity.scoregood = sqlh.ExecuteScalar<int>(sql, pars);

                                        sql = "select count(0) from cc_tracksession where VScore=5 and SearchKey=@SearchKey";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                        entity.scoregeneral = sqlh.ExecuteScalar<int>(sql, pars);

                                        sql = "select count(0) from cc_tracksession where VScore=6 and SearchKey=@SearchKey";
                                        sql += string.IsNullOrEmpty(where) ? "" : " and " + where + "";
                                        entity.scorebad = sqlh.ExecuteScalar<int>(sql, pars);

                                        // The numerator is the sum of the three VScore buckets,
                                        // not scorecount, and the denominator is chatcount, e.g.
                                        // 2+1+1 over 10 gives "40.00%".
                                        entity.scorerate = (CheckData.Check_Double(entity.scoregood + entity.scoregeneral + entity.scorebad) / CheckData.Check_Double(entity.chatcount) * 100).ToString("F2") + "%";
                                    }
                                }
                                // Items are appended in the row order the group-by query returned.
                                list.Add(entity);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any failure inside the per-key loop discards the entries already
                            // gathered and returns null.
                            list = null;
                            LogHelper.Log("HSessionData.GetSessionList:" + ex.ToString());
                        }
                        // The explicit Close happens before the using blocks dispose the command
                        // and the connection.
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch is reached by failures outside the inner try, such as opening the
                // connection, and in that case list is still null.
                LogHelper.Log("HSessionData.GetSessionList:" + ex.ToString());
            }
            finally
            {
                // The finally block releases the read lock on every path, including the early
                // returns inside the using blocks.
                qMBZwWSU34c.ExitReadLock();
            }
            return list;
        }
        #endregion
    }
}
