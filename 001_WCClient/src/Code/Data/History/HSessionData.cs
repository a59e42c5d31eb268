/*
 * Reads and updates chat session history in a SQLite database, using the SESSION and TMP_SESSION
 * tables, and returns typed models or raw DataTables. Every public method first checks the
 * _ConnectionString field. It then opens its own short-lived SQLiteConnection and runs its SQL
 * through an SQLiteHelper built around a fresh command. All instances share one static
 * reader/writer lock: queries take the shared read lock and updates take the exclusive write lock,
 * so an update waits until running reads finish. Errors are logged through LogHelper and turned
 * into a plain return value (null, an empty list, false or zero) instead of reaching the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.SQLite;
using WCClient.Code.Common;

namespace WCClient.Code.Data.History
{
    public partial class HSessionData : BaseData
    {
        /// <summary>
        /// Static, so one lock guards database access from every HSessionData instance: many
        /// readers may hold it at once, but a writer excludes all of them.
        /// </summary>
        static System.Threading.ReaderWriterLockSlim _lock = new System.Threading.ReaderWriterLockSlim();
        /// <summary>
        /// 获取会话
        /// </summary>
        /// <param name="sessionid"></param>
        /// <returns></returns>
        public Code.Models.HSessionItem GetHSessionItem(long sessionid)
        {
            Code.Models.HSessionItem result = null;
            // On an empty connection string, nothing is locked or released and null is returned.
            // Null is also returned when no SESSION row has this id or the query fails.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("getsession数据库连接字符串为空");
            }
            else
            {
                try
                {
                    // Read lock only, so other lookups and list queries can run at the same time,
                    // while the update methods wait until it is released.
                    _lock.EnterReadLock();
                    using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper hp = new SQLiteHelper(cmd);
                        try
                        {
                            string sql = @"SELECT sessionid,createtime,sessionstatus,initiator,receiver,eventname,initiatorip,receiverip FROM SESSION WHERE SESSIONID=@SESSIONID";
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            dic.Add("SESSIONID", sessionid);
                            DataTable dt = hp.Select(sql, dic);
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // Only the first returned row is mapped into the model, through
                                // CheckData.RowToModel.
                                result = Code.Common.CheckData.RowToModel<Code.Models.HSessionItem>(dt.Rows[0]);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Query errors are caught here so conn.Close still runs. The outer
                            // catch handles failures from opening the connection itself.
                            LogHelper.Log("获取session出错：" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
                catch (Exception ex)
                {

                    LogHelper.Log("获取session出错：" + ex.ToString());
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
            return result;
        }

        /// <summary>
        /// 修改会话多个字段 格式[列,值]
        /// </summary>
        /// <param name="dic"></param>
        /// <param name="dicData"></param>
        /// <returns></returns>
        public bool UpdateColumns(Dictionary<string, object> dic, Dictionary<string, object> dicData)
        {
            // Starts as true, so an empty connection string or an empty or null dictionary returns
            // true without touching the database. Only an exception turns it into false.
            bool result = true;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("updatehsession数据库连接字符串为空");
                return result;
            }

            if (dicData == null || dicData.Count == 0 || dic == null || dic.Count == 0)
                return result;

            try
            {
                // The write lock is exclusive: it blocks until every current reader of this class
                // has left, and it keeps new readers out until the finally releases it.
                _lock.EnterWriteLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper hp = new SQLiteHelper(cmd);
                    try
                    {
                        // dicData is passed before dic, the same Value-then-Key order the batch
                        // overload uses for each entry.
                        hp.Update("SESSION", dicData, dic);
                    }
                    catch (Exception ex)
                    {
                        result = false;
                        LogHelper.Log("修改会话DicAndDic出错：" + ex.ToString());
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                result = false;
                LogHelper.Log("修改会话DicAndDic出错：" + ex.ToString());
            }
            finally
            {
                _lock.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// 批量修改会话 字典1是修改依据，字典2是修改值 格式[列,值]
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool UpdateColumns(Dictionary<Dictionary<string, object>, Dictionary<string, object>> list)
        {
            // Same meaning of true as the single-entry overload: nothing to do still counts as
            // success.
            bool result = true;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("updatehsession数据库连接字符串为空");
                return result;
            }

            if (list == null || list.Count == 0)
                return result;

            try
            {
                _lock.EnterWriteLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    conn.Open();
                    // All entries run inside one transaction, so they are either committed
                    // together or, after the first failure, rolled back together.
                    using (SQLiteTransaction tran = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand())
                            {
                                cmd.Connection = conn;
                                SQLiteHelper hp = new SQLiteHelper(cmd);
                                foreach (var item in list)
                                {
                                    // Each entry is one UPDATE on SESSION: the key dictionary and
                                    // the value dictionary are handed to the helper as a pair. A
                                    // list of three entries issues three statements before the
                                    // single commit.
                                    hp.Update("SESSION", item.Value, item.Key);
                                }
                            }

                            tran.Commit();
                            result = true;
                        }
                        catch (Exception)
                        {
                            result = false;
                            tran.Rollback();
                            // Rethrown after the rollback so the outer catch logs the error and
                            // the method returns false.
                            throw;
                        }
                        finally
                        {
                            // This finally closes the connection and releases the write lock
                            // whether the commit succeeded or the rollback rethrew, so the lock is
                            // gone before the outer catch runs.
                            tran.Dispose();
                            if (conn.State == ConnectionState.Open)
                                conn.Close();
                            _lock.ExitWriteLock();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                LogHelper.Log("修改会话DicAndDic出错：" + ex.ToString());
            }
            finally
            {
                // Guards against a second release: once the inner finally has run, the lock is no
                // longer held and ExitWriteLock would throw. The lock is still held here only when
                // something failed before the inner try, such as conn.Open or BeginTransaction
                // throwing.
                if (_lock.IsWriteLockHeld)
                    _lock.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// 获取历史会话列表
        /// </summary>
        /// <param name="currPage"></param>
        /// <param name="pageSize"></param>
        /// <param name="recordCount"></param>
        /// <param name="begintime"></param>
        /// <param name="endtime"></param>
        /// <param name="sql"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public List<Code.Models.HSessionItem> GetHSessionList(int currPage,int pageSize, ref int recordCount, DateTime begintime, DateTime endtime, string sql, string order)
        {
            // Returns an empty list on an empty connection string or any error. In those cases
            // recordCount keeps whatever value the caller passed in.
            List<Code.Models.HSessionItem> result = new List<Code.Models.HSessionItem>();
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("getsession数据库连接字符串为空");
                return result;
            }

            try
            {
                _lock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper hp = new SQLiteHelper(cmd);
                    try
                    {
                        // Here the createtime range is always part of both queries, even when
                        // begintime is DateTime.MinValue.
                        string sql2 = @"SELECT sessionid,createtime,sessionstatus,initiator,receiver,eventname,initiatorip,receiverip FROM SESSION WHERE createtime>=@begintime and createtime<@endtime" + (begintime == DateTime.MinValue ? "" : "");
                        string sqlcount = @"SELECT count(*) FROM SESSION WHERE createtime>=@begintime and createtime<@endtime" + (begintime == DateTime.MinValue ? "" : "");
                        // sql is a raw condition joined with AND to both the page query and the
                        // count query, so recordCount counts the same filtered set. It is inserted
                        // as text, not as a parameter, and must be a valid SQLite expression.
                        if (!string.IsNullOrEmpty(sql))
                        {
                            sql2 += " AND " + sql;
                            sqlcount += " AND " + sql;
                        }
                        // The sort order goes only on the page query, because it cannot change the
                        // count.
                        if (!string.IsNullOrEmpty(order))
                        {
                            sql2 += " ORDER BY " + order;
                        }

                        // currPage is 1-based: currPage 3 with pageSize 20 gives "limit 20 OFFSET
                        // 40", which returns rows 41 to 60 of the filtered set.
                        sql2 += " limit " + pageSize + " OFFSET " + ((CheckData.Check_Int(currPage) - 1) * CheckData.Check_Int(pageSize));

                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        dic.Add("@begintime", begintime);
                        dic.Add("@endtime", endtime);

                        DataTable dt = hp.Select(sql2, dic);
                        result = Code.Common.ConvertHelper<Code.Models.HSessionItem>.DataTableToList(dt);
                        // Clears the parameters the Select left on the shared command, so the
                        // count query can bind @begintime and @endtime again from the same
                        // dictionary.
                        cmd.Parameters.Clear();

                        // recordCount is the total before paging, so the caller can work out the
                        // number of pages.
                        recordCount = CheckData.Check_Int(hp.ExecuteScalar(sqlcount, dic));
                    }
                    catch (Exception ex)
                    {

                        LogHelper.Log("获取历史会话列表出错：" + ex.ToString());
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {

                LogHelper.Log("获取历史会话列表出错：" + ex.ToString());
            }
            finally
            {
                _lock.ExitReadLock();
            }

            return result;
        }


        /// <summary>
        /// 获取历史会话详细数据
        /// </summary>
        /// <param name="visitorid"></param>
        /// <returns></returns>
        public List<Code.Models.TmpSessionData> GetHistoryData(string visitorid, long initiator = 0, long receiver = 0)
        {
            // Builds one TmpSessionData per matching session, with its messages and tracks
            // attached. The list is empty on an empty connection string, when no session matches,
            // or on an error before the first session is added.
            List<Code.Models.TmpSessionData> result = new List<Code.Models.TmpSessionData>();
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("getallsession数据库连接字符串为空");
                return result;
            }

            try
            {
                _lock.EnterReadLock();
                string sql = @"SELECT sessionid,visitorid,createtime,receiver,eventname, initiatorname,nickname,contanctname,contanctphone,ipaddress,countrycn,sessionstatus,initiator,receivername,receiverip,initiatorip,clientpath,referrer,productname,comfrom,isintitiative FROM TMP_SESSION WHERE visitorid=@VISITORID AND isintitiative=1 ORDER BY CREATETIME ASC";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper hp = new SQLiteHelper(cmd);
                    try
                    {
                        try
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            // With initiator and receiver both 0, visitorid picks the rows.
                            // Otherwise visitorid is ignored and the pair must match exactly, so
                            // initiator 5 with receiver 0 only finds rows whose receiver is 0.
                            if (initiator == 0 && receiver == 0)
                            {
                                dic.Add("VISITORID", visitorid);
                            }
                            else
                            {
                                sql = @"SELECT sessionid,visitorid,createtime,receiver,eventname, initiatorname,nickname,contanctname,contanctphone,ipaddress,countrycn,sessionstatus,initiator,receivername,receiverip,initiatorip,clientpath,referrer,productname,comfrom,isintitiative FROM TMP_SESSION WHERE initiator=@INITIATOR AND receiver=@RECEIVER AND isintitiative=1 ORDER BY CREATETIME ASC";
                                dic.Add("INITIATOR", initiator);
                                dic.Add("RECEIVER", receiver);
                            }
                            DataTable dt = hp.Select(sql, dic);
                            List<Code.Models.TmpSessionItem> _listsession = Code.Common.ConvertHelper<Code.Models.TmpSessionItem>.DataTableToList(dt);
                            
                            if (_listsession == null || _listsession.Count == 0)
                                return result;
                            dic.Clear();
                            // Each session makes two more lookups, through HMessageData and
                            // HTrackData, while this call still holds the read lock and keeps its
                            // own connection open. Ten sessions therefore mean twenty extra calls.
                            foreach (var item in _listsession)
                            {
                                Code.Models.TmpSessionData model = new Code.Models.TmpSessionData();
                                model.session = item;
                                model.msgs = new List<Code.Models.TmpMessageItem>();
                                model.tracks = new List<Code.Models.TmpTrackItem>();

                                //获取聊天记录
                                List<Code.Models.TmpMessageItem> _listmsgs = new HMessageData().GetHistoryMessages(item.sessionid);
                                // A null or empty result leaves model.msgs as an empty list, never
                                // null. The same holds for tracks below.
                                if (_listmsgs != null && _listmsgs.Count > 0)
                                {
                                    model.msgs.AddRange(_listmsgs);
                                }
                                //获取轨迹
                                List<Code.Models.TmpTrackItem> _listtrack = new HTrackData().GetTrackItem(item.sessionid);
                                if (_listtrack != null && _listtrack.Count > 0)
                                {
                                    model.tracks.AddRange(_listtrack);
                                }

                                result.Add(model);
                            }
                        }
                        catch (Exception ex)
                        {

                            // If a lookup throws partway through, the sessions already added stay
                            // in result, so the caller can receive a partial list without any sign
                            // of the error.
                            LogHelper.Log("获取历史会话详细数据出错：" + ex.ToString());
                        }
                    }
                    finally
                    {
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {

                LogHelper.Log("获取历史会话详细数据出错：" + ex.ToString());
            }
            finally
            {
                _lock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// 获取历史会话详细数据
        /// </summary>
        /// <param name="begintime"></param>
        /// <param name="endtime"></param>
        /// <param name="sql"></param>
        /// <param name="order"></param>
        /// <param name="max"></param>
        /// <param name="min"></param>
        /// <returns></returns>
        public DataTable GetHistoryData(DateTime begintime, DateTime endtime, string sql, string order, int max=60000,int min=0)
        {
            // Null, not an empty table, is returned on an empty connection string or on any
            // failure, so callers must check for null.
            DataTable result = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("getallsession数据库连接字符串为空");
                return result;
            }

            try
            {
                _lock.EnterReadLock();
                // The time filter is used only when both bounds are set. Passing DateTime.MinValue
                // for either one lists sessions from any time.
                bool useTime = begintime != DateTime.MinValue && endtime != DateTime.MinValue;

                // The LEFT JOIN keeps sessions whose receiver has no T_USER row; for those rows
                // ACCOUNT and TRUENAME come back as DBNull.
                string sqlcmd = @"SELECT u.ACCOUNT,u.TRUENAME,s.visitorid,s.createtime,s.receiver," +
                            "s.eventname, s.sessionstatus," +
                             "s.initiatorname,s.nickname,s.contanctname,s.contanctphone,s.ipaddress,s.countrycn,s.initiator," +
                             "s.receivername,s.receiverip,s.initiatorip,s.clientpath,s.referrer,s.productname,s.comfrom,s.isintitiative FROM TMP_SESSION AS s LEFT JOIN T_USER AS u ON s.receiver=u.uid " +
                            " WHERE s.isintitiative=1";

                if (useTime)
                {
                    sqlcmd += " AND s.createtime>=@begintime and s.createtime<@endtime ";
                }
                if (!string.IsNullOrEmpty(sql))
                {
                    sqlcmd += " AND " + sql;
                }
                // order is appended exactly as given, with no ORDER BY keyword added, so the
                // caller must pass the whole clause, including a leading space.
                if (!string.IsNullOrEmpty(order))
                {
                    sqlcmd += order;
                }

                // min acts as a 1-based page number and max as the page size: min 2 with max 100
                // gives "limit 100 OFFSET 100", which returns rows 101 to 200.
                sqlcmd += " limit " + max + " OFFSET " + ((CheckData.Check_Int(min) - 1) * CheckData.Check_Int(max));

                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper hp = new SQLiteHelper(cmd);
                    try
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        // The parameters are added only when the SQL text contains @begintime and
                        // @endtime, which is when useTime is true.
                        if (useTime)
                        {
                            dic.Add("@begintime", begintime);
                            dic.Add("@endtime", endtime);
                        }
                        result = hp.Select(sqlcmd, dic);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("获取历史会话详细数据出错：" + ex.ToString());
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {

                LogHelper.Log("获取历史会话详细数据出错：" + ex.ToString());
            }
            finally
            {
                _lock.ExitReadLock();
            }

            return result;
        }


        /// <summary>
        /// Counts the rows that the DataTable overload of GetHistoryData would select for the same
        /// time range and condition, ignoring paging, and returns that count. recordTotalPage
        /// receives how many pages of pageSize rows that makes.
        /// </summary>
        public int GetHistoryDataPage(int pageSize, DateTime begintime, DateTime endtime, string sql, ref int recordTotalPage)
        {
            // Stays 0 on an empty connection string or an error. recordTotalPage is then left as
            // the caller passed it.
            int max = 0;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
               LogHelper.Log("getallsessionpage数据库连接字符串为空");
                return max;
            }

            try
            {
                _lock.EnterReadLock();
                bool useTime = begintime != DateTime.MinValue && endtime != DateTime.MinValue;
                // Uses the same join, isintitiative filter and optional conditions as
                // GetHistoryData, so this total matches the rows that method pages through.
                string sqlcmd = @"SELECT count(1) FROM TMP_SESSION AS s LEFT JOIN T_USER AS u ON s.receiver=u.uid WHERE s.isintitiative=1";

                if (useTime)
                {
                    sqlcmd += " AND s.createtime>=@begintime and s.createtime<@endtime ";
                }
                if (!string.IsNullOrEmpty(sql))
                {
                    sqlcmd += " AND " + sql;
                }

                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper hp = new SQLiteHelper(cmd);
                    try
                    {

                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        if (useTime)
                        {
                            dic.Add("@begintime", begintime);
                            dic.Add("@endtime", endtime);
                        }
                        cmd.Parameters.Clear();
                        max = CheckData.Check_Int(hp.ExecuteScalar(sqlcmd, dic));
                        // Rounds up: 45 rows with pageSize 20 give 3 pages, and 40 rows give
                        // exactly 2.
                        recordTotalPage = (int)(Math.Ceiling((double)max / pageSize));
                    }
                    catch (Exception ex)
                    {

                        LogHelper.Log("获取历史会话列表出错：" + ex.ToString());
                    }

                    conn.Close();
                }
            }
            catch (Exception ex)
            {

                LogHelper.Log("获取历史会话列表出错：" + ex.ToString());
            }
            finally
            {
                _lock.ExitReadLock();
            }

            return max;
        }
    }
}
