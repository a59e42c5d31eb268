/*
 * Keeps one sync-marker row per month in the SQLite table historysynmark and lets callers read it
 * or save the progress of one log kind (session history, edit log, operator log or reply log). All
 * instances share one static reader/writer lock, so reads can overlap while each update runs
 * alone. Each update opens its own connection and, inside a transaction, counts the rows for the
 * month and then updates or inserts. Each update writes only its own kind's columns, so progress
 * saved for the other kinds is kept. Errors are logged, never thrown, and reach the caller as a
 * null item or false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;

using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data.History
{
    /// <summary>
    /// Every public method checks the inherited _ConnectionString first and returns null or false
    /// at once if it is empty, without touching the lock.
    /// </summary>
    public class HSynMarkData : BaseData
    {
        /// <summary>
        /// The lock is static, so every instance in the process shares it whatever its connection
        /// string. The count-then-write sequence of one update therefore cannot interleave with
        /// another instance's update or with a read.
        /// </summary>
        static ReaderWriterLockSlim _locker = new ReaderWriterLockSlim();
        ////////////////////////////////////////////////
        //
        // 用于存储各个数据库文件的同步标记
        //
        ////////////////////////////////////////////////
        /// <summary>
        /// 获取同步日期信息
        /// </summary>
        public HistorySynMarkItem GetSynMarkItem(DateTime dm)
        {
            // Stays null when the query or the row mapping fails, so null means an error, not "no
            // marker yet".
            HistorySynMarkItem result = null;
            if (string.IsNullOrEmpty(base._ConnectionString))
            {
                LogHelper.Log("Get SynMarkItem error: _ConnectionString is empty!");
                return result;
            }
            try
            {
                // The read lock lets several readers run at once but waits while any update holds
                // the write lock. A reader therefore never sees a month between the count and the
                // insert.
                _locker.EnterReadLock();

                string sql = "select * from historysynmark where datamonth=@datamonth ";

                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;

                        Dictionary<string, object> dicParam = new Dictionary<string, object>();

                        // The row is matched by plain equality on datamonth, so dm must equal the
                        // value stored when the row was written. A DateTime differing in any part
                        // finds no row.
                        dicParam.Add("datamonth", dm);

                        SQLiteHelper client = new SQLiteHelper(cmd);

                        try
                        {
                            DataTable dt = client.Select(sql, dicParam);
                            // A null table is treated like an empty one. If duplicate rows exist
                            // for the month, only the first returned is mapped.
                            if (dt?.Rows.Count > 0)
                            {
                                result = CheckData.RowToModel<HistorySynMarkItem>(dt.Rows[0]);
                            }
                            else 
                            {
                                // A month with no row gives a fresh item instead of null. Callers
                                // then get a non-null item whenever the query succeeds, with
                                // counters at HistorySynMarkItem's defaults.
                                result = new HistorySynMarkItem();
                            }
                            // The key is set even on the fresh item, so passing it straight to an
                            // Update method inserts a row for exactly this month.
                            result.datamonth = dm;
                        }
                        catch (Exception e)
                        {
                            LogHelper.Log("GetSynMarkItem:" + e.ToString());
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the query itself, such as a connection that cannot be
                // opened. The result stays null.
                LogHelper.Log("GetSynMarkItem error:" + e.ToString());
            }
            finally
            {
                _locker.ExitReadLock();
            }

            return result;
        }


        /// <summary>
        /// 会话历史记录表，同步信息
        /// </summary>
        public bool UpdateSessionSynMarkItem(HistorySynMarkItem mark)
        {
            bool result = false;
            if (string.IsNullOrEmpty(base._ConnectionString))
            {
                LogHelper.Log("Update Sessionsynmark error: _ConnectionString is empty!");
                return result;
            }

            try
            {
                // The write lock is exclusive and is held across both the count and the write.
                // Without it, two callers could both see a count of 0 and both insert a row for
                // the same month.
                _locker.EnterWriteLock();

                string sql = string.Empty;
                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                {
                    conn.Open();

                    // The count and the write share one transaction. Changes become durable only
                    // at Commit, and any error before that is rolled back.
                    using (SQLiteTransaction tran = (SQLiteTransaction)conn.BeginTransaction())
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        // One parameter set serves both statements. The count query uses only
                        // @datamonth.
                        dic.Add("datamonth", mark.datamonth);
                        dic.Add("historynumber", mark.historynumber);
                        dic.Add("historyreadline", mark.historyreadline);
                        dic.Add("historyticks", mark.historyticks);

                        SQLiteHelper client = new SQLiteHelper(cmd);
                        try
                        {
                            int i = 0;
                            sql = "select count(*) from historysynmark where datamonth=@datamonth ";
                            DataTable dtCount = client.Select(sql, dic);
                            // count(*) always returns exactly one row, so Rows[0][0] is present
                            // even when the month has no marker.
                            i = Convert.ToInt32(dtCount.Rows[0][0]);
                            bool bExist = (i > 0);

                            if (bExist)
                            {
                                // Only the session-history columns change. The edit, operator and
                                // reply columns of the same row keep their saved values.
                                sql = "update historysynmark set historynumber=@historynumber, historyreadline=@historyreadline, historyticks=@historyticks ";
                                sql += "where datamonth=@datamonth ";
                                i = client.ExecuteNonQuery(sql, dic);
                            }
                            else
                            {
                                // A new row gets only these four columns. The other log kinds'
                                // columns take the table's defaults until their own Update method
                                // runs.
                                sql = "insert into historysynmark (datamonth, historynumber, historyreadline, historyticks) ";
                                sql += "values(@datamonth,@historynumber,@historyreadline,@historyticks)";
                                i = client.ExecuteNonQuery(sql, dic);
                            }

                            tran.Commit();

                            // The result comes from the affected-row count of the write, not from
                            // the existence check. An update matching two duplicate rows returns 2
                            // and still yields true.
                            result = i > 0;
                        }
                        catch (Exception e)
                        {
                            LogHelper.Log("Update Sessionsynmark error:" + e.ToString());

                            // The write is undone and result stays false, so the caller can retry
                            // with the same mark.
                            tran.Rollback();
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Reached when Open or BeginTransaction fails before the inner try. Nothing was
                // written and false is returned.
                LogHelper.Log("Update Sessionsynmark error:" + e.ToString());
            }
            finally
            {
                // Always released here, including after an early failure, so a failed update does
                // not block later reads and writes.
                _locker.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// Same count-then-update-or-insert pattern as UpdateSessionSynMarkItem, but it saves only
        /// the edit-log read position and ticks for mark.datamonth.
        /// </summary>
        public bool UpdateEditLogSynMarkItem(HistorySynMarkItem mark)
        {
            bool result = false;
            if (string.IsNullOrEmpty(base._ConnectionString))
            {
                LogHelper.Log("Update EditLog error: _ConnectionString is empty!");
                return result;
            }

            try
            {
                _locker.EnterWriteLock();

                string sql = string.Empty;
                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                {
                    conn.Open();

                    using (SQLiteTransaction tran = (SQLiteTransaction)conn.BeginTransaction())
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();

                        dic.Add("datamonth", mark.datamonth);
                        dic.Add("editlogreadline", mark.editlogreadline);
                        dic.Add("editlogticks", mark.editlogticks);

                        SQLiteHelper client = new SQLiteHelper(cmd);
                        try
                        {
                            int i = 0;
                            sql = "select count(*) from historysynmark where datamonth=@datamonth ";
                            DataTable dtCount = client.Select(sql, dic);
                            // A value of 0 means this month has never been written by any of the
                            // update methods.
                            i = Convert.ToInt32(dtCount.Rows[0][0]);
                            bool bExist = (i > 0);

                            if (bExist)
                            {
                                // Leaves the session, operator and reply columns as they are.
                                sql = "update historysynmark set editlogreadline=@editlogreadline, editlogticks=@editlogticks ";
                                sql += "where datamonth=@datamonth ";
                                i = client.ExecuteNonQuery(sql, dic);
                            }
                            else
                            {
                                // On first insert the history columns stay at the table defaults.
                                // A later GetSynMarkItem for the month then maps those defaults
                                // into the item.
                                sql = "insert into historysynmark (datamonth, editlogreadline, editlogticks) ";
                                sql += "values(@datamonth,@editlogreadline,@editlogticks)";
                                i = client.ExecuteNonQuery(sql, dic);
                            }

                            tran.Commit();

                            // True when the update or insert touched at least one row, after a
                            // successful commit.
                            result = i > 0;
                        }
                        catch (Exception e)
                        {
                            LogHelper.Log("Update EditLog error:" + e.ToString());
                            tran.Rollback();
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("Update EditLog error:" + e.ToString());
            }
            finally
            {
                _locker.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// Same pattern again, limited to the operator-log read position and ticks, and guarded by
        /// the same shared write lock.
        /// </summary>
        public bool UpdateOperatorLogSynMarkItem(HistorySynMarkItem mark)
        {
            bool result = false;
            if (string.IsNullOrEmpty(base._ConnectionString))
            {
                LogHelper.Log("Update OperatorLog error: _ConnectionString is empty!");
                return result;
            }

            try
            {
                _locker.EnterWriteLock();

                string sql = string.Empty;
                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                {
                    conn.Open();

                    using (SQLiteTransaction tran = (SQLiteTransaction)conn.BeginTransaction())
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();

                        dic.Add("datamonth", mark.datamonth);
                        dic.Add("operatorlogreadline", mark.operatorlogreadline);
                        dic.Add("operatorlogticks", mark.operatorlogticks);

                        SQLiteHelper client = new SQLiteHelper(cmd);
                        try
                        {
                            int i = 0;
                            sql = "select count(*) from historysynmark where datamonth=@datamonth ";
                            DataTable dtCount = client.Select(sql, dic);
                            // If the month already has a row, even one created by another log
                            // kind's update, it is updated rather than duplicated.
                            i = Convert.ToInt32(dtCount.Rows[0][0]);
                            bool bExist = (i > 0);

                            if (bExist)
                            {
                                // Only the operator-log columns change, so the other kinds'
                                // progress for this month is kept.
                                sql = "update historysynmark set operatorlogreadline=@operatorlogreadline, operatorlogticks=@operatorlogticks ";
                                sql += "where datamonth=@datamonth ";
                                i = client.ExecuteNonQuery(sql, dic);
                            }
                            else
                            {
                                sql = "insert into historysynmark (datamonth, operatorlogreadline, operatorlogticks) ";
                                sql += "values(@datamonth,@operatorlogreadline,@operatorlogticks)";
                                i = client.ExecuteNonQuery(sql, dic);
                            }

                            tran.Commit();

                            // An update whose WHERE matched no row would give 0 here. That cannot
                            // follow a positive count within the same locked transaction.
                            result = i > 0;
                        }
                        catch (Exception e)
                        {
                            LogHelper.Log("Update OperatorLog error:" + e.ToString());
                            tran.Rollback();
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("Update OperatorLog error:" + e.ToString());
            }
            finally
            {
                _locker.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// Same pattern for the reply log: only replylogreadline and replylogticks are written for
        /// mark.datamonth.
        /// </summary>
        public bool UpdateReplyLogSynMarkItem(HistorySynMarkItem mark)
        {
            bool result = false;
            if (string.IsNullOrEmpty(base._ConnectionString))
            {
                LogHelper.Log("Update ReplyLog error: _ConnectionString is empty!");
                return result;
            }

            try
            {
                _locker.EnterWriteLock();

                string sql = string.Empty;
                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                {
                    conn.Open();

                    using (SQLiteTransaction tran = (SQLiteTransaction)conn.BeginTransaction())
                    using (SQLiteCommand cmd = new SQLiteCommand(conn))
                    {
                        Dictionary<string, object> dic = new Dictionary<string, object>();

                        dic.Add("datamonth", mark.datamonth);
                        dic.Add("replylogreadline", mark.replylogreadline);
                        dic.Add("replylogticks", mark.replylogticks);

                        SQLiteHelper client = new SQLiteHelper(cmd);
                        try
                        {
                            int i = 0;
                            sql = "select count(*) from historysynmark where datamonth=@datamonth ";
                            DataTable dtCount = client.Select(sql, dic);
                            // The count query reads the same parameter set as the write but uses
                            // only @datamonth.
                            i = Convert.ToInt32(dtCount.Rows[0][0]);
                            bool bExist = (i > 0);

                            if (bExist)
                            {
                                // Leaves the history, edit and operator columns untouched.
                                sql = "update historysynmark set replylogreadline=@replylogreadline, replylogticks=@replylogticks ";
                                sql += "where datamonth=@datamonth ";
                                i = client.ExecuteNonQuery(sql, dic);
                            }
                            else
                            {
                                sql = "insert into historysynmark (datamonth, replylogreadline, replylogticks) ";
                                sql += "values(@datamonth,@replylogreadline,@replylogticks)";
                                i = client.ExecuteNonQuery(sql, dic);
                            }

                            tran.Commit();

                            // False here means the write affected no rows. Errors are reported
                            // separately through the catch below, which also leaves false.
                            result = i > 0;
                        }
                        catch (Exception e)
                        {
                            LogHelper.Log("Update ReplyLog error:" + e.ToString());
                            tran.Rollback();
                        }
                        finally
                        {
                            conn.Close();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("Update ReplyLog error:" + e.ToString());
            }
            finally
            {
                // Released on every exit path, success or failure, so waiting readers and writers
                // can proceed.
                _locker.ExitWriteLock();
            }

            return result;
        }
    }
}
