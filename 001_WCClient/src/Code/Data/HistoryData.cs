/*
 * Reads and upserts rows of the HistorySynMark table in a SQLite database, keyed by a date marker,
 * with a package number, a last time and a memory-complete flag. Each method opens its own
 * connection from the inherited _ConnectionString. All of them share one static
 * ReaderWriterLockSlim: the reader takes the read lock and the three writers take the write lock.
 * Writers use the same upsert pattern: UPDATE by DateMarker, then INSERT only when the update
 * changed zero rows. Errors are logged and swallowed, so callers see null or false rather than
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    /// <summary>
    ///数据库
    /// </summary>
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// Static, so one lock covers every HistoryData instance: many readers may hold it
        /// together, but a writer holds it alone. It uses the default no-recursion policy, so code
        /// holding the lock must not call another of these methods on the same thread, or entering
        /// the lock throws.
        /// </summary>
        private static ReaderWriterLockSlim dataLock = new ReaderWriterLockSlim();

        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="dm"></param>
        /// <returns></returns>
        public HistorySynMarkItem GetHistorySynMarkItem(DateTime dm)
        {
            // Stays null when the connection string is empty or the query throws; otherwise it
            // becomes either the stored row or a fresh item for the date.
            HistorySynMarkItem item = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("读取更新标记遇到问题：数据库不存在");
                return item;
            }

            try
            {
                //加锁，多线程同步
                dataLock.EnterReadLock();
                string sql = "select * from " + TableName.HISTORY_SYN_MARK + " where " + HistorySynMarkColumn.DateMarker + " = @DateMarker";
                using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        Dictionary<string, object> list = new Dictionary<string, object>();
                        // The key must match the @DateMarker placeholder in sql; the DateTime is
                        // bound as a parameter rather than spliced into the text.
                        list.Add("@DateMarker", dm);

                        SQLiteHelper helper = new SQLiteHelper(command);
                        try
                        {
                            DataTable dataTable = helper.Select(sql, list);
                            //检查结果集是否有数据
                            if ((dataTable != null) && (dataTable.Rows.Count > 0))
                            {
                                // Only the first row is converted; any further rows with the same
                                // DateMarker are ignored.
                                item = dataTable.Rows[0].RowToModel<HistorySynMarkItem>();
                            }
                            else //没有数据
                            {
                                // A missing date still yields a non-null item, carrying the
                                // requested date and default values for its other fields; nothing
                                // is written to the database here.
                                item = new HistorySynMarkItem();

                                item.DateMarker = dm;
                            }

                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("读取更新标记遇到错误：" + ex.ToString());
                        }
                        //断开连接
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("读取更新标记遇到错误：" + ex.ToString());
            }
            finally
            {
                //解除锁。读解锁
                dataLock.ExitReadLock();
            }
            return item;
        }

        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="mark"></param>
        /// <returns></returns>
        public Boolean UpdateHistorySynMarkItem(HistorySynMarkItem mark)
        {
            // False on an empty connection string, on any exception, or when neither statement
            // changed a row.
            bool result = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("记录保存状态遇到问题：更新标记，数据库不存在");
                return result;
            }
            try
            {
                //加锁，多线程同步
                dataLock.EnterWriteLock();
                string sql = string.Empty;
                using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                {
                    connection.Open();
                    // The UPDATE and any fallback INSERT share one transaction, so they are
                    // committed together or rolled back together.
                    using (SQLiteTransaction tran = connection.BeginTransaction())
                    {
                        using (SQLiteCommand command = new SQLiteCommand(connection))
                        {
                            Dictionary<string, object> list = new Dictionary<string, object>();
                            // All four parameters are supplied once and reused by both statements;
                            // the INSERT needs every one of them.
                            list.Add("@DateMarker", mark.DateMarker);
                            list.Add("@PackageNumber", mark.PackageNumber);
                            list.Add("@LastTime", mark.LastTime);
                            list.Add("@IsMemComplete", mark.IsMemComplete);

                            SQLiteHelper helper = new SQLiteHelper(command);
                            try
                            {
                                sql = "UPDATE HistorySynMark SET PackageNumber=@PackageNumber,LastTime=@LastTime,IsMemComplete=@IsMemComplete where DateMarker=@DateMarker";
                                int count = helper.ExecuteNonQuery(sql, list);
                                // Zero updated rows means no row exists for this date yet. For
                                // example, the first save for a date gives UPDATE 0 then INSERT 1,
                                // and a later save gives UPDATE 1.
                                if (count == 0)
                                {
                                    sql = "insert into HistorySynMark([DateMarker],[PackageNumber],[LastTime],[IsMemComplete])values(@DateMarker,@PackageNumber,@LastTime,@IsMemComplete)";
                                    count = helper.ExecuteNonQuery(sql, list);
                                }
                                tran.Commit();
                                // Uses the count of whichever statement ran last, so an update of
                                // one existing row and a fresh insert both report true.
                                result = count > 0;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("更新更新标记遇到错误：" + ex.ToString());
                                // Runs only when a statement or the commit throws, discarding
                                // whatever part of the upsert had run.
                                tran.Rollback();
                            }
                            //断开连接
                            connection.Close();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("更新更新标记遇到错误：" + ex.ToString());
            }
            finally
            {
                //解除锁。写解锁
                dataLock.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// Writes rather than reads: it upserts PackageNumber and LastTime for the date and leaves
        /// IsMemComplete unchanged on update and unset on insert. It returns true when a row was
        /// changed. No transaction is used, so each statement commits on its own, and the static
        /// write lock keeps other callers in this process from interleaving.
        /// </summary>
        private bool HasDatedHistoryRecord(DateTime date, int package, long lasttime)
        {
            bool result = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("记录更新状态遇到问题：保存内存，数据库不存在");
                return result;
            }
            try
            {
                //加锁，多线程同步
                dataLock.EnterWriteLock();
                string sql = string.Empty;
                using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        Dictionary<string, object> list = new Dictionary<string, object>();
                        list.Add("@DateMarker", date);
                        list.Add("@PackageNumber", package);
                        list.Add("@LastTime", lasttime);

                        SQLiteHelper helper = new SQLiteHelper(command);
                        try
                        {
                            sql = "UPDATE HistorySynMark SET PackageNumber=@PackageNumber,LastTime=@LastTime where DateMarker=@DateMarker";
                            int rows = 0;
                            rows = helper.ExecuteNonQuery(sql, list);
                            // On an existing date the UPDATE returns its row count and the INSERT
                            // is skipped; otherwise the INSERT adds the row with only these three
                            // columns.
                            if (rows == 0)
                            {
                                sql = "insert into HistorySynMark([DateMarker],[PackageNumber],[LastTime])values(@DateMarker,@PackageNumber,@LastTime)";
                                rows = helper.ExecuteNonQuery(sql, list);
                            }
                            // Stays false when the first statement throws, because the catch below
                            // only logs.
                            result = rows > 0;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("更新更新标记遇到错误：" + ex.ToString());
                        }
                        //断开连接
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("更新更新标记遇到错误：" + ex.ToString());
            }
            finally
            {
                //解除锁。写解锁
                dataLock.ExitWriteLock();
            }

            return result;
        }

        /// <summary>
        /// Performs the same upsert as HasDatedHistoryRecord, with the same parameters, statements
        /// and return rule; only the log text for an empty connection string differs.
        /// </summary>
        private bool HasKeyedHistoryRecord(DateTime date, int package, long lasttime)
        {
            bool result = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("记录保存状态遇到问题：更新标记，数据库不存在");
                return result;
            }
            try
            {
                //加锁，多线程同步
                dataLock.EnterWriteLock();
                string sql = string.Empty;
                using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        Dictionary<string, object> list = new Dictionary<string, object>();
                        list.Add("@DateMarker", date);
                        list.Add("@PackageNumber", package);
                        list.Add("@LastTime", lasttime);


                        SQLiteHelper helper = new SQLiteHelper(command);
                        try
                        {
                            int rows = 0;
                            sql = "UPDATE HistorySynMark SET PackageNumber=@PackageNumber,LastTime=@LastTime where DateMarker=@DateMarker";
                            rows = helper.ExecuteNonQuery(sql, list);
                            // Zero rows means the date has no record yet, so the three-column
                            // INSERT creates it and its result count decides the return value.
                            if (rows == 0)
                            {
                                sql = "insert into HistorySynMark([DateMarker],[PackageNumber],[LastTime])values(@DateMarker,@PackageNumber,@LastTime)";
                                rows = helper.ExecuteNonQuery(sql, list);
                            }
                            result = rows > 0;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("更新更新标记遇到错误：" + ex.ToString());
                        }
                        //断开连接
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("更新更新标记遇到错误：" + ex.ToString());
            }
            finally
            {
                //解除锁。写解锁
                dataLock.ExitWriteLock();
            }

            return result;
        }
    }
}
