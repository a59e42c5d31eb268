/*
 * Stores and reads chat messages in the SQLite table HMessage and computes two per-operator counts
 * from it. Each public method opens its own SQLiteConnection, runs SQL through SQLiteHelper, turns
 * query results into TmpMessageItem lists with ConvertHelper, and closes the connection. All
 * methods share the static rwLock, so readers of any HMessageData instance may run together while
 * a writer runs alone. Failures are logged through LogHelper rather than thrown: query methods
 * return null (or an empty list), and insert methods return false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code.Service.System;

namespace WCClient.Code.Data.History
{
    /// <summary>
    /// 消息表
    /// </summary>
    public class HMessageData : BaseData
    {
        /// <summary>
        /// 读写锁，允许多个线程同时读取、一个线程写入
        /// </summary>
        static readonly System.Threading.ReaderWriterLockSlim rwLock = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// 查询某个访客的历史消息
        /// </summary>
        /// <param name="visitorid">查询某个访客的历史消息</param>
        /// <param name="begintime">开始日期</param>
        /// <param name="maxcount">最大限制条数</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<TmpMessageItem> GetHistoryMessages(string visitorid, DateTime begintime, int maxcount = 50)
        {
            // Stays null when the connection string is empty or the query throws, so callers must
            // handle a null result as well as an empty list.
            List<TmpMessageItem> list = null;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("==数据连接字符串为空==");
                return list;
            }

            // The lock is taken before the try so that the finally only releases a lock this
            // thread actually acquired. The lock does not allow recursion, so these methods must
            // not be called while the same thread already holds it.
            rwLock.EnterReadLock();

            try
            {
                string sql = string.Empty;
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlCmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlCmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlCmd);
                        try
                        {
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            parms.Add("@visitorid", visitorid);
                            parms.Add("@begintime", begintime);
                            // Filters on sendername, not on a visitor id column, and uses strict
                            // greater-than, so a row whose createtime equals begintime is left
                            // out. Results are oldest first.
                            sql = "select msgid,content,msgtype,contenttype,createtime,sender,sendername,sessionid from HMessage where createtime>@begintime and sendername=@visitorid order by createtime";
                            // maxcount is an int, so it is appended as plain digits; the default
                            // 50 gives "limit 50", returning at most the 50 oldest matching rows
                            // after begintime.
                            sql += " limit " + maxcount;
                            DataTable dt = helper.Select(sql, parms);
                            list = ConvertHelper<TmpMessageItem>.DataTableToList(dt);
                        }
                        catch (Exception ce)
                        {
                            // A failing select or conversion is logged here and list keeps its
                            // earlier value, so the method still returns normally and releases the
                            // lock.
                            LogHelper.Log("==查询某个访客的历史消息==" + ce.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("==查询某个访客的历史消息==" + ex.ToString());
            }
            finally
            {
                rwLock.ExitReadLock();
            }

            return list;
        }

        /// <summary>
        /// 添加会话消息
        /// </summary>
        /// <param name="msgitem">消息对象</param>
        /// <returns>true 成功 false 失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddMessageItem(HMessageItem msgitem)
        {
            // Set to true only after Execute returns without throwing, so false covers both the
            // empty connection string and any exception.
            bool flag = false;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log(IoResource.NullSQLiteConnectionString);
                return false;
            }
          
            // Writers take the exclusive lock, which waits until all readers in this class have
            // left.
            rwLock.EnterWriteLock();

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        // OR IGNORE makes SQLite skip a row that breaks a uniqueness or other
                        // constraint without raising an error, so a duplicate message can still
                        // report success. This insert writes logtype but not appdata, interrupt,
                        // clientdata or visitorid; those columns get their table defaults.
                        string sql = "INSERT OR IGNORE INTO HMessage (sessionid,content,msgtype,contenttype,createtime,sender,sendername,receiver,receivername,other,msgid,logtype) VALUES (@sessionid,@content,@msgtype,@contenttype,@createtime,@sender,@sendername,@receiver,@receivername,@other,@msgid,@logtype)";
                        Dictionary<string, object> where = new Dictionary<string, object>();
                        where.Add("@sessionid", msgitem.sessionid);
                        where.Add("@content", msgitem.content);
                        where.Add("@msgtype", msgitem.msgtype);
                        where.Add("@contenttype", msgitem.contenttype);
                        where.Add("@createtime", msgitem.createtime);
                        where.Add("@sender", msgitem.sender);
                        where.Add("@sendername", msgitem.sendername);
                        where.Add("@receiver", msgitem.receiver);
                        where.Add("@receivername", msgitem.receivername);
                        where.Add("@other", msgitem.other);
                        where.Add("@msgid", msgitem.msgid);
                        where.Add("@logtype", msgitem.logtype);
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        helper.Execute(sql, where);
                        // true means the statement ran, not that a row was added, because an
                        // ignored duplicate also reaches this line.
                        flag = true;
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("添加会话消息" + ex.ToString());
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
            return flag;
        }

        /// <summary>
        /// 批量添加会话消息
        /// </summary>
        /// <param name="list">会话消息列表</param>
        /// <returns>true 成功 false 失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddHMessageList(List<HMessageItem> list)
        {
            bool flag = false;
            // A null or empty list returns false right away, without taking the lock or opening
            // the database.
            if (list == null || list.Count == 0) return flag;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log(IoResource.NullSQLiteConnectionString);
                return flag;
            }
            rwLock.EnterWriteLock();

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    conn.Open();
                    // All rows go in one transaction, so either the whole batch is committed or
                    // none of it is.
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand())
                            {
                                cmd.Connection = conn;
                                string strSql = "";
                                // Unlike AddMessageItem, this column list includes appdata,
                                // interrupt, clientdata and visitorid but not logtype, so rows
                                // added here take the table's default logtype.
                                strSql = "insert or ignore into HMessage (sessionid,content,msgtype,contenttype,createtime,sender,sendername,receiver,receivername,other,msgid,appdata,interrupt,clientdata,visitorid) values (@sessionid,@content,@msgtype,@contenttype,@createtime,@sender,@sendername,@receiver,@receivername,@other,@msgid,@appdata,@interrupt,@clientdata,@visitorid)";
                                SQLiteHelper helper = new SQLiteHelper(cmd);
                                // One dictionary and one helper serve every row; the dictionary is
                                // cleared at the top of each loop pass so values from the previous
                                // message do not carry over.
                                Dictionary<string, object> where = new Dictionary<string, object>();
                                foreach (HMessageItem ss in list)
                                {
                                    where.Clear();
                                    where.Add("@sessionid", ss.sessionid);
                                    where.Add("@content", ss.content);
                                    where.Add("@msgtype", ss.msgtype);
                                    where.Add("@contenttype", ss.contenttype);
                                    where.Add("@createtime", ss.createtime);
                                    where.Add("@sender", ss.sender);
                                    where.Add("@sendername", ss.sendername);
                                    where.Add("@receiver", ss.receiver);
                                    where.Add("@receivername", ss.receivername);
                                    where.Add("@other", ss.other);
                                    where.Add("@msgid", ss.msgid);
                                    where.Add("@appdata", ss.appdata);
                                    where.Add("@interrupt", ss.interrupt);
                                    where.Add("@clientdata", ss.clientdata);
                                    where.Add("@visitorid", ss.visitorid);
                                    // If any row throws, the loop stops and the catch below rolls
                                    // back rows already inserted in this batch.
                                    helper.Execute(strSql, where);
                                }
                            }
                            // Reached only after every row executed, so flag turns true only when
                            // the whole batch is committed.
                            trans.Commit();
                            flag = true;
                        }
                        catch (Exception)
                        {
                            flag = false;
                            // After the rollback, the exception is rethrown to the outer catch,
                            // which logs it. The method then returns false instead of letting the
                            // error escape.
                            trans.Rollback();
                            throw;
                        }
                        finally
                        {
                            trans.Dispose();
                            // Closes the connection on both success and failure, before the
                            // enclosing using blocks dispose it.
                            if (conn.State == ConnectionState.Open) conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("批量添加会话消息" + ex.ToString());
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
            // false covers a null or empty list, a missing connection string, and any failed row
            // in the batch.
            return flag;
        }


        /// <summary>
        /// 批量添加会话消息
        /// </summary>
        /// <param name="list">会话消息列表</param>
        /// <returns>true 成功 false 失败</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddHMessageListByReply(List<HMessageItem> list)
        {
            bool flag = false;
            // The same early exit as AddHMessageList: nothing is written for a null or empty list.
            if (list == null || list.Count == 0) return flag;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log(IoResource.NullSQLiteConnectionString);
                return flag;
            }
           
            rwLock.EnterWriteLock();

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    conn.Open();
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand())
                            {
                                cmd.Connection = conn;
                                string strSql = "";
                                // Differs from AddHMessageList only in the columns: it writes
                                // logtype and leaves out clientdata. Rows still pass through OR
                                // IGNORE, so duplicates are skipped silently.
                                strSql = "insert or ignore into HMessage (sessionid,content,msgtype,contenttype,createtime,sender,sendername,receiver,receivername,other,msgid,appdata,interrupt,visitorid,logtype) values (@sessionid,@content,@msgtype,@contenttype,@createtime,@sender,@sendername,@receiver,@receivername,@other,@msgid,@appdata,@interrupt,@visitorid,@logtype)";
                                SQLiteHelper helper = new SQLiteHelper(cmd);
                                Dictionary<string, object> where = new Dictionary<string, object>();
                                foreach (HMessageItem ss in list)
                                {
                                    where.Clear();
                                    where.Add("@sessionid", ss.sessionid);
                                    where.Add("@content", ss.content);
                                    where.Add("@msgtype", ss.msgtype);
                                    where.Add("@contenttype", ss.contenttype);
                                    where.Add("@createtime", ss.createtime);
                                    where.Add("@sender", ss.sender);
                                    where.Add("@sendername", ss.sendername);
                                    where.Add("@receiver", ss.receiver);
                                    where.Add("@receivername", ss.receivername);
                                    where.Add("@other", ss.other);
                                    where.Add("@msgid", ss.msgid);
                                    where.Add("@appdata", ss.appdata);
                                    where.Add("@interrupt", ss.interrupt);
                                    where.Add("@visitorid", ss.visitorid);
                                    where.Add("@logtype", ss.logtype);
                                    helper.Execute(strSql, where);
                                }
                            }
                            // Commits the whole reply batch at once. Any failure in the loop skips
                            // this line and is rolled back in the catch below.
                            trans.Commit();
                            flag = true;
                        }
                        catch (Exception)
                        {
                            flag = false;
                            trans.Rollback();
                            // Rethrown so the outer catch logs the error and the method returns
                            // false.
                            throw;
                        }
                        finally
                        {
                            trans.Dispose();
                            if (conn.State == ConnectionState.Open) conn.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("批量添加会话消息" + ex.ToString());
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
            return flag;
        }

        /// <summary>
        ///查询指定会话的历史消息记录
        /// </summary>
        /// <param name="sessionid">会话id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<TmpMessageItem> GetHistoryMessages(long sessionid)
        {
            // As in the other GetHistoryMessages overload, the result is null on an empty
            // connection string or a failed query.
            List<TmpMessageItem> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("==数据连接字符串为空==");
                return list;
            }

            rwLock.EnterReadLock();

            try
            {
                string sql = string.Empty;
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlCmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlCmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlCmd);
                        try
                        {
                            // Returns every message of the session, newest first, with no row
                            // limit. Rows whose contenttype is 1, 5, 7 or 10 are excluded, and
                            // sessionid is not among the selected columns.
                            sql = "select msgid,content,msgtype,contenttype,createtime,sender,sendername from HMessage where sessionid=@sessionid and contenttype not in(1,5,7,10) order by createtime desc ";
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            parms.Add("@sessionid", sessionid);
                            // The long sessionid is bound as a parameter rather than written into
                            // the SQL text.
                            DataTable dt = helper.Select(sql, parms);
                            list = ConvertHelper<TmpMessageItem>.DataTableToList(dt);
                        }
                        catch (Exception ce)
                        {
                            LogHelper.Log("==查询某个访客的历史消息==" + ce.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("==查询某个访客的历史消息==" + ex.ToString());
            }
            finally
            {
                rwLock.ExitReadLock();
            }

            // May be null; callers cannot tell a failed query from an empty connection string by
            // the return value alone.
            return list;
        }

        /// <summary>
        /// 查找指定会话消息
        /// </summary>
        /// <param name="sessionid">会话sessionid</param>
        /// <returns>最近50条会话消息</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<TmpMessageItem> GetMessageBySessionId(string sessionid)
        {
            // Starts as an empty list, so the empty connection string case and a failing select
            // both return an empty list rather than null.
            List<TmpMessageItem> msgInfolist = new List<TmpMessageItem>();
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("==sqlite数据库连接字符串为空==");
                return msgInfolist;
            }
            rwLock.EnterReadLock();

            try
            {
                string sql = "";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlCmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlCmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlCmd);
                        try
                        {
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            parms["@sessionid"] = sessionid;
                            // Adds a logtype filter (only 1 or 2) to the contenttype exclusion
                            // used by GetHistoryMessages(long), and keeps only the 50 newest rows,
                            // newest first.
                            sql = "select a.msgid,a.sender,a.sendername,a.msgtype,a.contenttype,a.content,a.createtime from HMessage a where a.sessionid=@sessionid  and contenttype not in(1,5,7,10) and logtype in (1,2)  order by createtime desc limit 50";
                            DataTable dt = helper.Select(sql, parms);
                            msgInfolist = ConvertHelper<TmpMessageItem>.DataTableToList(dt);
                        }
                        catch (Exception ce)
                        {
                            LogHelper.Log("==查询单个会话信息==" + ce.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("==查询单个会话信息==" + ex.ToString());
            }
            finally
            {
                rwLock.ExitReadLock();
            }
            // An empty list means either no matching rows or a logged failure.
            return msgInfolist;
        }


        /// <summary>
        /// 转接统计
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="operatorid">客服id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatisticsTransferItem GetTransferStatistics(DateTime begin, DateTime end, long operatorid)
        {
            // Assigned only inside the inner try, so a failure to open the connection also leaves
            // the result null.
            StatisticsTransferItem item = null;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("==sqlite字符串为空==");
                return item;
            }
            rwLock.EnterReadLock();

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlCmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlCmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlCmd);
                        try
                        {
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            string sql = string.Empty;
                            // Counts contenttype 10 rows with logtype 1 inside the open interval
                            // between begin and end. operatorid is a long, so its digits are
                            // quoted into the text and compared to both sendername and receiver.
                            sql = "select count(*) from HMessage where  contenttype in(10) and createtime>@begin and createtime<@end and logtype=1  and sendername='" + operatorid + "'";
                            sql += " and receiver='" + operatorid + "'";
                            // Both bounds use strict comparisons, so rows stamped exactly at begin
                            // or end are not counted.
                            parms.Add("@begin", begin);
                            parms.Add("@end", end);
                            // Created before the first count runs; if either count throws, the
                            // catch below resets it to null, so a partly filled result is never
                            // returned.
                            item = new StatisticsTransferItem();
                            item.transferchat = CheckData.Check_Int(helper.ExecuteScalar(sql, parms));
                            sql = string.Empty;
                            // The same filter as the first count but with logtype 4. It reuses
                            // parms, which still holds @begin and @end.
                            sql = "select count(*) from HMessage where  contenttype in(10) and createtime>@begin and createtime<@end and logtype=4  and sendername='" + operatorid + "'";
                            sql += " and receiver='" + operatorid + "'";
                            item.transferedchat = CheckData.Check_Int(helper.ExecuteScalar(sql, parms));
                        }
                        catch (Exception cste)
                        {
                            // Discards any count already set so callers see null rather than a
                            // half-filled item.
                            item = null;
                            LogHelper.Log("==查询转接统计==" + cste.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("==查询转接统计==" + ex.ToString());
            }
            finally
            {
                rwLock.ExitReadLock();
            }
            return item;
        }

        /// <summary>
        /// 查询统计机器人消息接待数
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="operatorid">客服id</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public StatisticMessageRobot GetRobotMessage(DateTime begin, DateTime end, string operatorid)
        {
            // Like GetTransferStatistics, this returns null unless both counts succeed.
            StatisticMessageRobot item = null;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("==sqlite数据库连接字符串为空==");
                return item;
            }
            rwLock.EnterReadLock();

            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand sqlCmd = new SQLiteCommand())
                    {
                        conn.Open();
                        sqlCmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(sqlCmd);
                        try
                        {
                            Dictionary<string, object> parms = new Dictionary<string, object>();
                            string sql = string.Empty;
                            // Expands the comma-separated operatorid into named parameters that go
                            // into parms before @begin and @end. Those names start with @op, so
                            // they cannot collide.
                            string operatorParms = BuildInParameters(operatorid, parms);
                            // contenttype 12 counts go to directcount; sender must match one of
                            // the ids produced by BuildInParameters.
                            sql = "select count(*) from HMessage where  contenttype in(12) and createtime>@begin and createtime<@end and logtype=1 and sender in (" + operatorParms + ")";
                            parms.Add("@begin", begin);
                            parms.Add("@end", end);
                            item = new StatisticMessageRobot();
                            // CheckData.Check_Int turns the scalar count into the int stored on
                            // the item.
                            item.directcount = CheckData.Check_Int(helper.ExecuteScalar(sql, parms));
                            sql = string.Empty;
                            // Same filter with contenttype 13 for unknowncount. The same parms,
                            // holding the @op values and both dates, is reused.
                            sql = "select count(*) from HMessage where contenttype in(13) and createtime>@begin and createtime<@end and logtype=1  and sender in (" + operatorParms + ")";
                            item.unknowncount = CheckData.Check_Int(helper.ExecuteScalar(sql, parms));
                            // Derived from the two counts, for example 3 direct and 2 unknown give
                            // an answercount of 5.
                            item.answercount = item.directcount + item.unknowncount;
                        }
                        catch (Exception ste)
                        {
                            // As in GetTransferStatistics, a failure in either count returns null
                            // instead of a partial item.
                            item = null;
                            LogHelper.Log("==查询统计转接会话数==" + ste.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("==查询统计转接会话数==" + ex.ToString());
            }
            finally
            {
                rwLock.ExitReadLock();
            }
            return item;
        }

        /// <summary>
        /// 将逗号分隔的id列表转换为参数列表
        /// </summary>
        /// <param name="ids">逗号分隔的id</param>
        /// <param name="parms">参数集合</param>
        /// <returns>参数名列表</returns>
        private static string BuildInParameters(string ids, Dictionary<string, object> parms)
        {
            // A null ids string is treated as empty. Split then yields one empty part, so the
            // result is a single parameter, "@op0", bound to an empty string.
            string[] parts = (ids ?? string.Empty).Split(',');
            List<string> names = new List<string>();
            for (int n = 0; n < parts.Length; n++)
            {
                // Names are numbered by position, so "101,102" becomes @op0 and @op1. Assigning
                // through the indexer overwrites any earlier entry with the same name rather than
                // throwing.
                string name = "@op" + n;
                // Whitespace is trimmed before quotes, so " '102' " becomes 102. Trim('\'') strips
                // every leading and trailing single quote.
                string value = parts[n].Trim().Trim('\'');
                long number;
                // Numeric parts are bound as long and others as strings. For example "101,abc"
                // binds @op0 to the number 101 and @op1 to the text "abc".
                if (long.TryParse(value, out number))
                    parms[name] = number;
                else
                    parms[name] = value;
                names.Add(name);
            }
            // Returns the names joined with commas, such as "@op0,@op1", ready to place inside the
            // SQL in (...) list.
            return string.Join(",", names.ToArray());
        }
    }
}
