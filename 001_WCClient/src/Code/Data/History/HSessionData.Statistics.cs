/*
 * Computes session statistics for a time window from the SQLite Historys and Message tables,
 * returning them as one StatisticsServiceItem. It runs a series of count and sum queries on one
 * connection under a read lock on qMBZwWSU34c. Each query filters on CreateTime between the two
 * bounds, and any caller-supplied condition text is appended verbatim. The statustype string
 * selects which groups of figures are filled in, and each percentage is computed against the total
 * count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCClient.Code.Models;
using System.Data.SQLite;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Data.History
{
    public partial class HSessionData : BaseData
    {
        /// <summary>
        /// Returns null when the connection string is empty or a query throws. Otherwise it returns
        /// an item whose fields are filled only for the statustype groups that ran.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatisticsServiceItem GetServiceStatisticsList(DateTime begin, DateTime end, string where, string statustype)
        {
            StatisticsServiceItem item = null;
            if (!String.IsNullOrEmpty(_ConnectionString))
            {
                try
                {
                    // The read lock stays held for the whole query sequence and is released in the
                    // outer finally, including when an exception occurs.
                    qMBZwWSU34c.EnterReadLock();
                    using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                    {
                        using (SQLiteCommand comm = new SQLiteCommand())
                        {
                            // The connection is opened and the command is bound to it before
                            // SQLiteHelper wraps the command, so every query below runs on this
                            // one connection.
                            BeginConnect(conn);
                            InitialCommand(comm, conn);
                            SQLiteHelper helper = new SQLiteHelper(comm);
                            try
                            {
                                // The same two parameters, BeginDateTime and EndDateTime, serve
                                // every query below, so no later query adds its own.
                                var p = new Dictionary<string, Object>();
                                string sql = "";
                                item = new StatisticsServiceItem();
                                {
                                    p.Add("BeginDateTime", begin);
                                    p.Add("EndDateTime", end);

                                    sql = @"SELECT count(*) from Historys where
        CreateTime
   BETWEEN @BeginDateTime and @EndDateTime ";
                                    // The where text is inserted as raw SQL after " and ", so it
                                    // must be a complete predicate over Historys columns.
                                    sql += String.IsNullOrEmpty(where) ? "" : string.Format(" and {0} ", where);
                                    item.TotalCount = helper.ExecuteScalar<int>(sql, p);

                                    // Every rate divides by TotalCount, so all further queries are
                                    // skipped at zero, leaving only TotalCount set.
                                    if (item.TotalCount > 0)
                                    {
                                        sql = @"SELECT count(*) from Historys where
    SessionRefuseType!='' and SessionRefuseType IS NOT NULL
    and  CreateTime
    BETWEEN @BeginDateTime and @EndDateTime ";
                                        sql += String.IsNullOrEmpty(where) ? "" : string.Format(" and {0} ", where);
                                        item.ChatRefuseCount = helper.ExecuteScalar<int>(sql, p);
                                        // For example, 3 refused out of 40 gives 3/40*100 = 7.5,
                                        // which formats as "7.50%".
                                        item.ChatRefuseCountRate = (((double)item.ChatRefuseCount / (double)item.TotalCount)*100).ToString("0.00")+"%";


                                        // statustype is compared as an exact string, so "1" runs
                                        // only this block. An empty or null value runs every
                                        // block.
                                        if (String.IsNullOrEmpty(statustype) || statustype == "1")
                                        {
                                            sql = @"SELECT count(*) from Historys where
    SessionStatusType=0  
    and SessionRefuseType is  null
    and  CreateTime
    BETWEEN @BeginDateTime and @EndDateTime ";
                                            sql += String.IsNullOrEmpty(where) ? "" : string.Format(" and {0} ", where);
                                            int waitCount = (item.ChatRefuseCount > 0) ? 1 : 0;
                                            item.WaitingChatCount = helper.ExecuteScalar<int>(sql, p) + waitCount;
                                            item.WaitingChatCountRate = (((double)item.WaitingChatCount / (double)item.TotalCount)*100).ToString("0.00")+"%";
                                        }
                               
                                        if (String.IsNullOrEmpty(statustype) || statustype == "1,2")
                                        {
                                            sql = @"SELECT count(*) from Historys where
    SessionStatusType=1  
    and  CreateTime
    BETWEEN @BeginDateTime and @EndDateTime and Ksuid is not null";
                                            sql += String.IsNullOrEmpty(where) ? "" : string.Format(" and {0} ", where);
                                            item.IngChatCount = helper.ExecuteScalar<int>(sql, p);
                                            item.IngChatCountRate = (((double)item.IngChatCount  /(double)item.TotalCount)*100).ToString("0.00")+"%";


                                            if (item.IngChatCount > 0)
                                            {
                                                // Counts messages per Ksuid for the matching
                                                // sessions and then sums those counts. The result is
                                                // a total, not a per-session average.
                                                sql = @"SELECT sum(MessageCount) from (SELECT count(*) as MessageCount from Message where
                        ServerMessageID in (select ServerMessageID from Historys where SessionStatusType != 2  and CreateTime
                         BETWEEN @BeginDateTime and @EndDateTime  ";
                                                sql += String.IsNullOrEmpty(where) ? "" : string.Format(" and {0} ", where);
                                                // The caller's condition is placed inside the
                                                // ServerMessageID subquery, before its closing
                                                // parenthesis, so it filters Historys rows rather
                                                // than Message rows.
                                                sql += ") group by Ksuid)";
                                                item.IngChatAverageMessage = helper.ExecuteScalar<int>(sql, p);
                                            }

                                            if (item.IngChatCount > 0)
                                            {
                                                // The CreateTime difference is multiplied by
                                                // 24*60*60, so it is treated as days and converted
                                                // to seconds. The seconds are then summed across the
                                                // Ksuid groups.
                                                sql = @"SELECT sum(ChatXH) from (SELECT (max(CreateTime)-min(CreateTime))*24*60*60 as ChatXH from Message where
                        ServerMessageID in (select ServerMessageID from Historys where SessionStatusType != 2  and CreateTime
                        BETWEEN @BeginDateTime and @EndDateTime and Ksuid is not null";
                                                sql += String.IsNullOrEmpty(where) ? "" : string.Format(" and {0} ", where);
                                                // Only Ksuid groups whose message span exceeds 180
                                                // seconds count toward the sum.
                                                sql += ") group by Ksuid having (max(CreateTime)-min(CreateTime))*24*60*60>180)";
                                                item.IngChatAverageXH = helper.ExecuteScalar<int>(sql, p);
                                            }
                                        }
                                       

                                        if (String.IsNullOrEmpty(statustype) || statustype == "1,2,3")
                                        {
                                            // The outer count wraps a UNION ALL of refused
                                            // sessions and single-contact in-progress sessions. A
                                            // row that matches both parts is counted twice.
                                            sql = "select count(*) from (";
                                            sql += @"SELECT * from Historys where
     SessionRefuseType!='' and SessionRefuseType IS NOT NULL
     and  CreateTime
     BETWEEN @BeginDateTime and @EndDateTime and SessionStartType == 1  and SessionStartSource  not like '%NoServer%'
     union all";

                                            // The Ksuid subquery scans all of Historys without the
                                            // date range, so a Ksuid with an earlier session
                                            // outside the window is excluded.
                                            sql += @" SELECT * from Historys where SessionStatusType=1  
                     and  CreateTime
                     BETWEEN @BeginDateTime and @EndDateTime and SessionStartType == 1  and SessionStartSource  not like '%NoServer%' and Ksuid in (SELECT Ksuid from Historys group by Ksuid  having count(*)<=1) )";
                                            // Here the caller's condition is applied with " where
                                            // " to the outer derived table, not joined with " and
                                            // ".
                                            sql += String.IsNullOrEmpty(where) ? "" : string.Format(" where {0} ", where);
                                            item.LeastTwoChatCount = helper.ExecuteScalar<int>(sql, p);
                                            item.LeastTwoChatCountRate = (((double)item.LeastTwoChatCount / (double)item.TotalCount)*100).ToString("0.00")+"%";
                                        }
                                    }
                                }
                            }
                            catch (Exception error)
                            {
                                // A failure in any query discards all partial results, so the
                                // method returns null.
                                item = null;
                                LogError(string.Format("GetClientSlowClickCount - err:{0}",error.ToString()));
                            }
                            EndConnect(conn);
                        }
                    }
                }
                catch (Exception error)
                {
                    // Errors from opening the connection or taking the lock are only logged, and
                    // item keeps whatever value it had.
                    LogError(string.Format("GetClientSlowClickCount - err:{0}",error.ToString()));
                }
                finally
                {
                    qMBZwWSU34c.ExitReadLock();
                }

                return item;
            }

            // With no connection string, no lock is taken and no query runs, so the method returns
            // null.
            LogError(string.Format("GetClientSlowClickCount - connection is empty"));
           
            return item;
        }
    }
}
