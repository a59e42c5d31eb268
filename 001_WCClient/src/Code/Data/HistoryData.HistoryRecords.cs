/*
 * Reads chat history out of the local SQLite database for the client's history views. Every
 * instance method follows one pattern: check the connection string, take dataLock in read mode,
 * open a fresh connection, run selects through SQLiteHelper and map the rows with ConvertHelper.
 * Each method logs and swallows any exception, so callers get an empty, null or partial result
 * instead of an error. GetHistoryRecord is the static entry point: it merges sessions from TmpData
 * with those stored here, then fetches each session's messages from whichever store that session
 * came from. The date-filtered GetHistoryData and GetHistoryDataPage share the same filters, so
 * one can count sessions and pages while the other fetches a page.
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
        //获取接入会话聊天记录
        /// <summary>
        /// 获取接入会话聊天记录
        /// </summary>
        /// <param name="visitorid">访客编号</param>
        /// <param name="initiator">发起人</param>
        /// <param name="receiver">接收人</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Dictionary<TmpSessionItem, List<TmpMessageItem>> GetHistoryRecord(string visitorid, long initiator = 0, long receiver = 0)
        {
            // Only sessions with at least one message are added. The dictionary is returned even
            // when an exception is caught midway, so it may hold only the sessions read before the
            // failure.
            Dictionary<TmpSessionItem, List<TmpMessageItem>> dicrecords = new Dictionary<TmpSessionItem, List<TmpMessageItem>>();
            try
            {
                // Stays empty when the operator may see every session, so no operator filter is
                // appended to either session query.
                string strClauseOfOperatorId = string.Empty;
                //首先对该坐席是否有查看全部会话的权限进行判断
                if (!PermissionHelper.CheckPermission(Config.Permission, EnumOperatorPermission.Bit4))
                {
                    // Single quotes in the operator name are doubled so the name stays inside the
                    // SQL string literal. A null name becomes an empty string, which matches
                    // sessions whose operatorname is empty.
                    strClauseOfOperatorId = " and operatorname = '" + (Config.OperatorName ?? string.Empty).Replace("'", "''") + "'";
                }
                // Stored sessions come first, so when both sources hold the same sessionid the one
                // from this class is kept and the TmpData copy is skipped below.
                List<TmpSessionItem> tmpsessionlist = new HistoryData().GetHistorySessions(visitorid, strClauseOfOperatorId, initiator, receiver);
                List<TmpSessionItem> histmpsessionlist = new TmpData().GetHistorySessions(visitorid, strClauseOfOperatorId, initiator, receiver);
                if (histmpsessionlist != null)
                {
                    foreach (TmpSessionItem item in histmpsessionlist)
                    {
                        // A linear search for each item, so merging n stored and m temporary
                        // sessions costs about n×m comparisons.
                        if (tmpsessionlist.Find(tsi => tsi.sessionid == item.sessionid) == null)
                        {
                            tmpsessionlist.Add(item);
                        }
                    }
                }
                //添加完毕需要重新排序（按会话开始时间倒序）
                tmpsessionlist = tmpsessionlist.OrderByDescending(m => m.begintime).ToList();
                List<TmpMessageItem> messages = null;
                foreach (TmpSessionItem tmpsessionitem in tmpsessionlist)
                {
                    // Reset on each pass so a session never carries over the previous session's
                    // messages.
                    messages = null;
                    //区别历史数据与当日临时数据
                    if (tmpsessionitem.datasource == 0)
                    {
                        // A datasource of 0 reads from this class's history message table. Any
                        // other value sends the lookup to TmpData.
                        messages = new HistoryData().GetMessageBySessionId(tmpsessionitem.sessionid.ToString());
                    }
                    else
                    {
                        messages = new TmpData().GetMessageBySessionId(tmpsessionitem.sessionid.ToString());
                    }
                    if (messages == null || messages.Count == 0)
                    {
                        // Sessions with no messages are left out entirely, so the dictionary can
                        // have fewer entries than the merged session list.
                        continue;
                    }
                    // Entries are added in the begintime-descending order of the sorted list.
                    dicrecords.Add(tmpsessionitem, messages);
                }
            }
            catch (Exception ex)
            {
                // Any failure lands here, including one from the permission check or from either
                // data source, and the partly filled dictionary is still returned.
                LogHelper.Log("GetHistoryRecord error!" + ex.ToString());
            }
            return dicrecords;
        }

        //获取会话中指定部分的一页聊天记录
        /// <summary>
        /// 获取会话中指定部分的一页聊天记录
        /// </summary>
        /// <param name="visitorid">客户编号</param>
        /// <param name="begintime">起始时间</param>
        /// <param name="maxcount">获取条数</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<TmpMessageItem> GetHistoryMessages(string visitorid, DateTime begintime, int maxcount = 50)
        {
            List<TmpMessageItem> messages = null;
            // With no connection string this returns null without touching the lock, whereas the
            // list-returning methods hand back an empty list.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetHistoryMessages error: _ConnectionString is empty!");
                return messages;
            }
            //读数据库时用读锁
            try
            {
                // Taken in read mode for the whole span of connecting, querying and closing; the
                // finally below releases it on every path.
                dataLock.EnterReadLock();
                string strSql = string.Empty;

                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        //设置要执行的命令语句
                        command.Connection = conn;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            Dictionary<string, object> dicparams = new Dictionary<string, object>();
                            dicparams.Add("visitorid", visitorid);
                            dicparams.Add("begintime", begintime);

                            // Reads tb_tmp_message, not a history table. Only messages strictly
                            // newer than begintime are kept, and distinct collapses rows identical
                            // in every column.
                            strSql = "select distinct * from tb_tmp_message where visitorid=@visitorid and postdatetime>@begintime";
                            // Newest first and capped: with maxcount 50 and 120 newer messages,
                            // the caller gets the latest 50 in descending order, not the 50 right
                            // after begintime.
                            strSql += " order by postdatetime desc limit " + maxcount;
                            DataTable dt = db.Select(strSql, dicparams);
                            messages = ConvertHelper<TmpMessageItem>.DataTableToList(dt);
                        }
                        catch (Exception ex)
                        {
                            // An inner failure leaves messages null; execution still reaches the
                            // Close on the next line.
                            LogHelper.Log("GetHistoryMessages error!" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetHistoryMessages error!" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return messages;
        }

        //获取与数据库存储一致的历史聊天记录(MessageId=0时不返回)
        /// <summary>
        /// 获取与数据库存储一致的历史聊天记录(MessageId=0时不返回)
        /// </summary>
        /// <param name="visitorid">客户编号</param>
        /// <param name="initiator">发起人</param>
        /// <param name="receiver">接收人</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<TmpSessionData> GetHistoryData(string visitorid, long initiator = 0, long receiver = 0)
        {
            // Returned as is on every failure path, so callers see an empty or partly filled list
            // rather than null.
            List<TmpSessionData> data = new List<TmpSessionData>();
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetHistoryData error: _ConnectionString is empty!");
                return data;
            }
            //读数据库时用读锁
            try
            {
                dataLock.EnterReadLock();
                string strSql = "";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        //设置要执行的命令语句
                        command.Connection = conn;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            Dictionary<string, object> dicparams = new Dictionary<string, object>();
                            // Both ids zero (the defaults) means look up by visitor. Any other
                            // pair switches to the conversation between the two ids, and visitorid
                            // is then ignored.
                            if (initiator == 0 && receiver == 0)
                            {
                                strSql = "select * from tb_history_session where visitorid=@visitorid";
                                dicparams.Add("visitorid", visitorid);
                            }
                            else
                            {
                                // Matches either direction, so initiator 7 and receiver 9 also
                                // find sessions that 9 started with 7. If only one id is non-zero,
                                // the other side is matched against 0.
                                strSql = "select * from tb_history_session where (initiator=@initiator and receiver=@receiver) or (initiator=@receiver and receiver=@initiator)";
                                dicparams.Add("initiator", initiator);
                                dicparams.Add("receiver", receiver);
                            }
                            DataTable dt = db.Select(strSql, dicparams);
                            List<TmpSessionItem> sessions = ConvertHelper<TmpSessionItem>.DataTableToList(dt);
                            if (sessions == null || sessions.Count == 0)
                            {
                                // Returning here still runs both finally blocks, so the connection
                                // is closed and the read lock released.
                                return data;
                            }
                            // Cleared once. Then sessionid is set with the indexer on each pass,
                            // which overwrites the previous value where Add would throw on the
                            // second session.
                            dicparams.Clear();
                            foreach (TmpSessionItem session in sessions)
                            {
                                TmpSessionData tmpsession = new TmpSessionData();
                                tmpsession.session = session;
                                // Both lists are created up front, so every TmpSessionData has
                                // non-null msgs and tracks even when a session has no rows.
                                tmpsession.msgs = new List<TmpMessageItem>();
                                tmpsession.tracks = new List<TmpTrackItem>();
                                dicparams["sessionid"] = session.sessionid;
                                //获取session下所有messages
                                strSql = "select * from tb_history_message where sessionid=@sessionid order by postdatetime asc;";
                                dt = db.Select(strSql, dicparams);
                                List<TmpMessageItem> msgs = ConvertHelper<TmpMessageItem>.DataTableToList(dt);
                                if (msgs != null && msgs.Count > 0)
                                {
                                    tmpsession.msgs.AddRange(msgs);
                                }
                                //获取session下所有tracks
                                strSql = "select * from tb_history_track where sessionid=@sessionid;";
                                dt = db.Select(strSql, dicparams);
                                List<TmpTrackItem> tracks = ConvertHelper<TmpTrackItem>.DataTableToList(dt);
                                if (tracks != null && tracks.Count > 0)
                                {
                                    tmpsession.tracks.AddRange(tracks);
                                }
                                // Sessions are appended one at a time, so an exception in a later
                                // iteration leaves the earlier sessions in data.
                                data.Add(tmpsession);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetHistoryData error!" + ex.ToString());
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetHistoryData error!" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return data;
        }

        //获取历史记录数据
        /// <summary>
        /// 获取历史记录数据
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public DataTable GetHistoryData(DateTime begintime, DateTime endtime, string sql, string order, int max = 60000, int min = 0)
        {
            // Stays null when the connection string is empty or the query fails.
            DataTable dt = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetHistoryData error: _ConnectionString is empty!");
                return dt;
            }
            //读数据库时用读锁
            try
            {
                dataLock.EnterReadLock();
                string strSql = string.Empty;

                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        //设置要执行的命令语句
                        command.Connection = conn;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            Dictionary<string, object> dicparams = new Dictionary<string, object>();

                            // The "where 1=1" lets every optional filter below be appended the
                            // same way with " and ".
                            strSql = "select * from tb_history_session where 1=1";
                            // DateTime.MinValue turns a bound off. begintime is exclusive and
                            // endtime inclusive.
                            if (begintime != DateTime.MinValue)
                            {
                                dicparams.Add("begintime", begintime);
                                strSql = strSql + " and begintime>@begintime";
                            }
                            if (endtime != DateTime.MinValue)
                            {
                                dicparams.Add("endtime", endtime);
                                strSql = strSql + " and endtime<=@endtime";
                            }
                            if (!string.IsNullOrEmpty(sql))
                            {
                                // sql and order are spliced in as raw SQL text rather than bound
                                // as parameters, so callers pass ready-made clauses.
                                strSql = strSql + " and " + sql;
                            }
                            // Grouping by sessionid yields one row per session even if the table
                            // holds several rows for it, in line with the distinct count in
                            // GetHistoryDataPage.
                            strSql = strSql + " group by sessionid";
                            if (!string.IsNullOrEmpty(order))
                            {
                                strSql = strSql + " order by " + order;
                            }
                            // min is a 1-based page number and max is the page size: min 3 with
                            // max 50 gives "limit 100,50", which skips 100 sessions and returns
                            // the next 50.
                            strSql = strSql + " limit " + (min - 1) * max + "," + max + "";
                            dt = db.Select(strSql, dicparams);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetHistoryData error!" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetHistoryData error!" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return dt;
        }

        //根据条件分页获取记录
        /// <summary>
        /// 获取分页记录
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetHistoryDataPage(int pageSize, DateTime begintime, DateTime endtime, string sql, ref int recordTotalPage)
        {
            // Receives the number of matching sessions, which is what the method returns; the page
            // count goes out through recordTotalPage.
            int curpage = 0;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetHistoryDataPage error");
                return curpage;
            }
            //读数据库时用读锁
            try
            {
                dataLock.EnterReadLock();
                string strSql = string.Empty;

                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        //设置要执行的命令语句
                        command.Connection = conn;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            Dictionary<string, object> dicparams = new Dictionary<string, object>();

                            // Uses the same filters as the paged GetHistoryData query, and counts
                            // distinct sessionid so the total lines up with that query's group by.
                            strSql = "select count(distinct sessionid) from tb_history_session where 1=1";
                            if (begintime != DateTime.MinValue)
                            {
                                dicparams.Add("begintime", begintime);
                                strSql = strSql + " and begintime>@begintime";
                            }
                            if (endtime != DateTime.MinValue)
                            {
                                dicparams.Add("endtime", endtime);
                                strSql = strSql + " and endtime<=@endtime";
                            }
                            if (!string.IsNullOrEmpty(sql))
                            {
                                strSql = strSql + " and " + sql;
                            }
                            // Leaves the command with no parameters before the helper runs the
                            // count with dicparams.
                            command.Parameters.Clear();
                            curpage = Convert.ToInt32(db.ExecuteScalar(strSql, dicparams));
                            // Rounded up: 101 sessions with pageSize 50 gives ceil(2.02) = 3
                            // pages. If the count query throws, recordTotalPage keeps whatever
                            // value the caller passed in.
                            recordTotalPage = (int)Math.Ceiling((double)curpage / (double)pageSize);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetHistoryDataPage error!" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetHistoryDataPage error!" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return curpage;
        }

        //获取与数据库存储一致的消息（MessageId=0时不返回）
        /// <summary>
        /// 返回该会话内容的消息列表,按时间排序，如果messageid等于0，将不包含在返回结果内
        /// </summary>
        /// <param name="sessionid"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<TmpMessageItem> GetMessageBySessionId(string sessionid)
        {
            // Starts as an empty list, which is what comes back when there is no connection string
            // or the query fails before conversion.
            List<TmpMessageItem> messages = new List<TmpMessageItem>();
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetHistoryData error: _ConnectionString is empty!");
                return messages;
            }
            //读数据库时用读锁
            try
            {
                dataLock.EnterReadLock();
                string strSql = "";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        //设置要执行的命令语句
                        command.Connection = conn;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            Dictionary<string, object> dicparams = new Dictionary<string, object>();
                            // Bound as the string the caller passes; GetHistoryRecord supplies the
                            // session's id converted with ToString.
                            dicparams["sessionid"] = sessionid;
                            // Returns every row for the session in post-time order, with no filter
                            // on message id.
                            strSql = "select * from tb_history_message where sessionid=@sessionid order by postdatetime asc;";
                            DataTable dt = db.Select(strSql, dicparams);
                            messages = ConvertHelper<TmpMessageItem>.DataTableToList(dt);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetHistoryData error!" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetHistoryData error!" + ex.ToString());
            }
            finally
            {
                // Released in finally so that a failed query never leaves the read lock held.
                dataLock.ExitReadLock();
            }
            return messages;
        }
    }
}
