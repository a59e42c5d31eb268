/*
 * Reads and updates the local SQLite history tables: an evaluation report, single and paged
 * hsessionitem lookups, a column update for one session, and tmpsessionitem/tmpmessageitem history
 * lookups. Every public method follows the same shape. It returns early when _ConnectionString is
 * empty, takes dataLock (read lock for queries, write lock for the update), opens a fresh
 * SQLiteConnection, drives it through an SQLiteHelper bound to one SQLiteCommand, and releases the
 * lock in finally. Errors are logged through LogHelper and not rethrown, so callers see a null,
 * empty or partial result, or false from UpdateColumns. The report and the paged queries also run
 * a count(1) statement with the same WHERE text and parameter dictionary, clearing the command's
 * parameters between the two statements. Caller-supplied sql, where and order fragments are
 * concatenated into the statement text as given.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Data.SQLite;
using System.Data;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 评价报表
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="recount"></param>
        /// <returns></returns>
        public List<EvaluateReportItem> EvaluateReport(string begin, string end,ref int recount)
        {
            // Stays null rather than empty on an empty connection string or any failure, so
            // callers must null-check the result.
            List<EvaluateReportItem> ret = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接为空");
                return ret;
            }
            try
            {
                // UpdateColumns takes the write lock on the same dataLock, so this read waits
                // while an update is in progress and the update waits for readers. Entering inside
                // the try pairs it with the ExitReadLock in finally.
                dataLock.EnterReadLock();
                // A new connection is opened per call and disposed by the using blocks, so no
                // connection state carries over between calls.
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlcmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlcmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlcmd);
                        try 
                        {
                            // The always-true 1=1 lets each optional filter be appended as " and
                            // ..." whether or not an earlier filter was added.
                            string selectsql = @"select * from evaluatereportitem where 1=1";
                            string selectcountsql = @"select count(1) from evaluatereportitem where 1=1";
                            Dictionary<string, object> para = new Dictionary<string, object>();
                            // An empty or null begin or end drops that bound. With both empty,
                            // every row is returned up to the limit.
                            if (!string.IsNullOrEmpty(begin))
                            {
                                selectsql += @" and begintime>=@begin";
                                selectcountsql += @" and begintime>=@begin";
                                para.Add("begin", begin);
                            }
                            if (!string.IsNullOrEmpty(end))
                            {
                                selectsql += @" and endtime<=@end";
                                selectcountsql += @" and endtime<=@end";
                                para.Add("end", end);
                            }
                            selectsql += " order by begintime asc"; 
                            // Fixed window of at most 200000 rows starting at the first, so
                            // recount can exceed the number of items returned.
                            selectsql += " limit " + 200000;
                            selectsql += " offset " + (0);

                            // The count runs first with the same WHERE text and parameters. If it
                            // throws, recount keeps the caller's value and ret stays null.
                            recount = CheckData.Check_Int(helper.ExecuteScalar(selectcountsql, para));
                            // Empties the shared command's parameter collection before the select
                            // reuses it with the same para dictionary.
                            sqlcmd.Parameters.Clear();
                            DataTable dt = helper.Select(selectsql, para);
                            List<EvaluateReportItem> list = ConvertHelper<EvaluateReportItem>.DataTableToList(dt);                         
                            ret = list;
                        }
                        catch (Exception ex)
                        {
                            ret = null;
                            LogHelper.Log("查询EvaluateReport出错：" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex1)
            {
                LogHelper.Log("查询EvaluateReport出错：" + ex1.ToString());
            }
            finally 
            {
                dataLock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// Loads the hsessionitem row whose sessionid matches, mapped through CheckData.RowToModel.
        /// Returns null when no row matches, the connection string is empty or the query fails, and
        /// the caller cannot tell these cases apart.
        /// </summary>
        public HSessionItem GetHSessionItem(long sessionid)
        {
            HSessionItem item = null;
         
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接为空");
                return item;
            }
            try
            {
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlcmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlcmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlcmd);
                        try
                        {
                            string selectsql = @"select * from hsessionitem where sessionid=@sessionid limit 1";

                            Dictionary<string, object> para = new Dictionary<string, object>();
                            para.Add("sessionid", sessionid);

                            DataTable dt = helper.Select(selectsql, para);
                            // With limit 1 there is at most one row. When there is none, item
                            // stays null.
                            if (dt.Rows.Count > 0)
                            {
                                item = CheckData.RowToModel<HSessionItem>(dt.Rows[0]);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("查询HSessionItem出错" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("查询HSessionItem出错" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return item;
        }

        /// <summary>
        /// Writes the dicData column/value pairs onto the hsessionitem row keyed by sessionid
        /// through SQLiteHelper.Update. Returns false only when an exception is caught.
        /// </summary>
        public bool UpdateColumns(long sessionid, Dictionary<string, object> dicData)
        {
            // Starts true, so the early exits below (empty connection string, null or empty
            // dicData, sessionid 0) all report success without writing anything.
            bool ret = true;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接为空");
                return ret;
            }
            if (null == dicData || 0 == dicData.Count) return ret;
            if (0 == sessionid) return ret;
            try
            {
                // The write lock excludes every query in this class for the duration, because they
                // all take the read lock on this same dataLock.
                dataLock.EnterWriteLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlcmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlcmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlcmd);
                        try
                        {
                            // sessionid is passed as both the key column name and its value,
                            // identifying the single row to change.
                            helper.Update(@"hsessionitem", dicData, "sessionid", sessionid);
                        }
                        catch (Exception ex)
                        {
                            ret = false;
                            LogHelper.Log("更新hsessionitem出错" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                ret = false;
                LogHelper.Log("更新hsessionitem出错" + ex.ToString());
            }
            finally 
            {
                dataLock.ExitWriteLock();
            }
            return ret;
        }

        /// <summary>
        /// 获取指定时间段的历史记录，按时间倒序排列
        /// </summary>
        /// <param name="currPage"></param>
        /// <param name="pageSize"></param>
        /// <param name="recordCount">记录总数</param>
        /// <param name="begintime">开始时间</param>
        /// <param name="endtime">结束时间，不含</param>
        /// <returns></returns>
        public List<HSessionItem> GetHSessionList(int currPage, int pageSize, ref int recordCount, DateTime begintime, DateTime endtime, string sql, string order)
        {
            // Starts as an empty list, so an empty connection string or a failure before the
            // select yields an empty list, not null.
            List<HSessionItem> ret = new List<HSessionItem>() ;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接为空");
                return ret;
            }
            try
            {
                dataLock.EnterReadLock();
                using(SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using(SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        command.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(command);
                        try
                        {
                            // DateTime.MinValue means no lower bound. The placeholder 1=1 replaces
                            // the begintime filter so the " and " appends below stay valid. Both
                            // statements get the same condition, so recordCount matches the rows
                            // being paged.
                            string sqlSelect = @"select * from hsessionitem where " + (begintime == DateTime.MinValue ? "1=1" : "begintime>=@begintime");
                            string sqlCount = @"select count(1) from hsessionitem where " + (begintime == DateTime.MinValue ? "1=1" : "begintime>=@begintime");
                          
                            // sql is an extra condition joined with " and " to both statements, so
                            // the count reflects it too.
                            if (!string.IsNullOrEmpty(sql))
                            {
                                sqlSelect += " and " + sql;
                                sqlCount += " and " + sql;
                            }

                            // order is appended with no separator, so it must carry its own
                            // leading space and keywords, e.g. " order by begintime desc". Without
                            // it, SQL gives no guaranteed row order.
                            if (!string.IsNullOrEmpty(order))
                            {
                                sqlSelect += order;
                            }

                            // Offset is (currPage - 1) * pageSize. For example, currPage 3 and
                            // pageSize 20 give limit 20 offset 40, which is rows 41 to 60;
                            // currPage 1 gives offset 0.
                            sqlSelect += @" limit " + pageSize + " offset " + ((CheckData.Check_Int(currPage) - 1) * CheckData.Check_Int(pageSize));

                            Dictionary<string, object> para = new Dictionary<string, object>();
                            // Both values are always bound. The built text references @begintime
                            // only when begintime is not MinValue, and @endtime only if the
                            // caller's sql fragment uses it.
                            para.Add("begintime", begintime);
                            para.Add("endtime", endtime);

                            // Here the select runs before the count. If the count throws, ret
                            // already holds the page while recordCount keeps the caller's value.
                            DataTable dt = helper.Select(sqlSelect, para);
                            ret = ConvertHelper<HSessionItem>.DataTableToList(dt);

                            command.Parameters.Clear();

                            recordCount = CheckData.Check_Int(helper.ExecuteScalar(sqlCount, para));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("获取历史记录出错" + ex.ToString());
                        }
                        conn.Close();//加了那么关闭
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取历史记录出错" + ex.ToString());
            }
            finally 
            {
                dataLock.ExitReadLock();                
            }
            return ret;
        }

        /// <summary>
        /// 获取指定时间段的历史记录，按时间倒序排列
        /// </summary>
        /// <param name="currPage"></param>
        /// <param name="pageSize"></param>
        /// <param name="recordCount">记录总数</param>
        /// <param name="begintime">开始时间</param>
        /// <param name="endtime">结束时间，不含</param>
        /// <returns></returns>
        public DataTable GetHSessionDataTable(int currPage, int pageSize, ref int recordCount, ref int recordTotalPage, DateTime begintime, DateTime endtime, string sql, string order)
        {
            // Builds the same kind of paged query as GetHSessionList but returns the raw DataTable
            // plus a page count. Stays null on an empty connection string or when the select
            // fails.
            DataTable ret = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接为空");
                return ret;
            }
            try
            {
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        command.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(command);
                        try
                        {
                            // Unlike GetHSessionList, the begintime filter is always applied and
                            // has no DateTime.MinValue bypass.
                            string sqlSelect = @"select * from hsessionitem where begintime>=@begintime";

                            string sqlCount = @"select count(1) from hsessionitem where begintime>=@begintime";

                            if (!string.IsNullOrEmpty(sql))
                            {
                                sqlSelect += " and " + sql;

                                sqlCount += " and " + sql;
                            }

                            if (!string.IsNullOrEmpty(order))
                            {
                                sqlSelect += order;
                            }

                            // Same offset arithmetic as GetHSessionList: page n starts after (n -
                            // 1) * pageSize rows.
                            sqlSelect += @" limit " + pageSize + " offset " + ((CheckData.Check_Int(currPage) - 1) * CheckData.Check_Int(pageSize));

                            Dictionary<string, object> para = new Dictionary<string, object>();
                            para.Add("begintime", begintime);
                            para.Add("endtime", endtime);

                            ret = helper.Select(sqlSelect, para);

                            command.Parameters.Clear();

                            // The count shares the WHERE text, including the caller's sql, but not
                            // the order or limit, so it is the total across all pages.
                            recordCount = CheckData.Check_Int(helper.ExecuteScalar(sqlCount, para));

                            // Rounds up so a partial last page counts. For example, 45 records at
                            // pageSize 20 gives 2.25, which becomes 3, while 40 records gives
                            // exactly 2.
                            recordTotalPage = (int)Math.Ceiling((double)((double)recordCount / (double)pageSize));
                            
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("获取历史记录出错" + ex.ToString());
                        }
                        conn.Close();//加了那么关闭
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取历史记录出错" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// 获取指定访客之间的历史会话
        /// </summary>
        /// <param name="visitorid">访客ID</param>
        /// <param name="initiator">发起方ID</param>
        /// <param name="receiver">接收方ID</param>
        /// <returns>key：session；value：message</returns>
        public Dictionary<TmpSessionItem, List<TmpMessageItem>> GetHistory(string visitorid, long initiator = 0, long receiver = 0)
        {
            // Maps each matching session to its messages. The dictionary stays empty on an empty
            // connection string, when no sessions match, when no session has messages, or on a
            // failure before any entry is added.
            Dictionary<TmpSessionItem, List<TmpMessageItem>> ret = new Dictionary<TmpSessionItem, List<TmpMessageItem>>();
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接为空");
                return ret;
            }
            try
            {
                dataLock.EnterReadLock();
                string sqlSelectSession = @"select * from tmpsessionitem where visitorid=@visitorid";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlcmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlcmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlcmd);
                        try
                        {
                            Dictionary<string, object> para = new Dictionary<string, object>();
                            // visitorid is used only when both initiator and receiver are 0. If
                            // either is nonzero, the query matches the exact initiator/receiver
                            // pair and ignores visitorid, so passing just one id still requires
                            // the other column to equal 0.
                            if (initiator == 0 && receiver == 0)
                            {
                                para.Add("visitorid", visitorid);
                            }
                            else
                            {
                                sqlSelectSession = @"select * from tmpsessionitem where initiator=@initiator and receiver=@receiver";
                                para.Add("initiator", initiator);
                                para.Add("receiver", receiver);
                            }

                            DataTable dtSession = helper.Select(sqlSelectSession, para);
                            List<TmpSessionItem> listSession = ConvertHelper<TmpSessionItem>.DataTableToList(dtSession);
                            if (listSession != null && listSession.Count > 0)
                            {
                                // Removes the session-query parameters so the message query binds
                                // only @sessionid.
                                para.Clear();
                                string sqlSelectMessage = @"select * from tmpmessageitem where sessionid=@sessionid";
                                foreach (TmpSessionItem item in listSession)
                                {
                                    // The indexer overwrites the same key on each pass. Each
                                    // session gets its own message query on the same open
                                    // connection.
                                    para["sessionid"] = item.sessionid;
                                    dtSession = helper.Select(sqlSelectMessage, para);
                                    List<TmpMessageItem> listMessage = ConvertHelper<TmpMessageItem>.DataTableToList(dtSession);
                                    // Sessions with no messages are left out of the result
                                    // entirely.
                                    if (listMessage != null && listMessage.Count > 0)
                                    {
                                        ret.Add(item, listMessage);
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("获取历史记录（GetHistory）出错" + ex.ToString());
                        }
                        conn.Close();//加了那么关闭
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取历史记录（GetHistory）出错" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// 获取指定访客GUID下的会话列表
        /// </summary>
        /// <param name="visitorid">访客ID</param>
        /// <param name="initiator">发起方ID</param>
        /// <param name="receiver">接收方ID</param>
        /// <returns></returns>
        public List<TmpSessionItem> GetHistorySessions(string visitorid, string where, long initiator = 0, long receiver = 0)
        {
            // Returns the matching sessions without their messages, newest begintime first. The
            // list stays empty on an empty connection string or a failure.
            List<TmpSessionItem> ret = new List<TmpSessionItem>();
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接为空");
                return ret;
            }
            try
            {
                dataLock.EnterReadLock();
                string sqlSelectSession = @"select * from tmpsessionitem where visitorid=@visitorid";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlcmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlcmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlcmd);
                        try
                        {
                            Dictionary<string, object> para = new Dictionary<string, object>();
                            // Same selection rule as GetHistory: visitorid only when both ids are
                            // 0, otherwise the initiator/receiver pair.
                            if (initiator == 0 && receiver == 0)
                            {
                                para.Add("visitorid", visitorid);
                            }
                            else
                            {
                                sqlSelectSession = @"select * from tmpsessionitem where initiator=@initiator and receiver=@receiver";
                                para.Add("initiator", initiator);
                                para.Add("receiver", receiver);
                            }

                            // where is joined with " and " after the base filter and before the
                            // appended order by, so it must be a plain condition without its own
                            // ordering clause.
                            if (!string.IsNullOrEmpty(where))
                            {
                                sqlSelectSession += " and " + where;
                            }

                            sqlSelectSession += @" order by begintime desc";
                            DataTable dtSession = helper.Select(sqlSelectSession, para);
                            ret = ConvertHelper<TmpSessionItem>.DataTableToList(dtSession);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("获取会话列表（GetHistorySessions）出错" + ex.ToString());
                        }
                        conn.Close();//加了那么关闭
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取会话列表（GetHistorySessions）出错" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return ret;
        }
    }
}
