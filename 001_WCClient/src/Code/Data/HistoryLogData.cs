/*
 * Stores synchronised log text for a month in local files and keeps, per month in SQLite tables, a
 * running count of the lines stored for each log kind. GetHistorySynMarkItem reads the history
 * mark for a month. UpdateHistorySynMarkItem and the four Save methods write marks with an
 * update-then-insert keyed on datamonth. Each Save method copies a UTF-8 text stream line by line
 * into a uniquely named .log.tmp file in Config.CacheTmpLogDir, renames it to .log, adds the
 * copied line count to the matching readline field of the passed mark, and stores that mark. All
 * methods share one static reader-writer lock, so marks can be read concurrently but are written
 * one at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using WCClient.Code.Models;
using System.IO;
using WCClient.Code.Common;
using System.Threading;

namespace WCClient.Code.Data
{
    /// <summary>
    /// Every public method opens its own SQLiteConnection from _ConnectionString, which comes from
    /// BaseData, and reports failure by logging and returning null or false rather than throwing.
    /// </summary>
    public class HistoryLogData : BaseData
    {
        /// <summary>
        /// Static, so the lock is shared by every HistoryLogData instance in the process. Reads
        /// take it in read mode and all mark or file writes take it in write mode.
        /// </summary>
        private static ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();

        /// <summary>
        /// 获取日志读取标记
        /// </summary>
        /// <param name="dm"></param>
        /// <returns></returns>
        public HistorySynMarkItem GetHistorySynMarkItem(DateTime dm)
        {
            // Stays null when the connection string is empty or any exception is caught, so
            // callers must tell null (failure) apart from a fresh item (no row yet).
            HistorySynMarkItem ret = null;

            // Returns before the try, so the read lock is never entered and the finally never
            // tries to exit a lock that is not held.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetHistorySynMarkItem: ConnectionString is empty");
                return ret;
            }

            try
            {
                // The read lock lets several readers run at once but waits while any Save or
                // Update method holds the write lock.
                rwLock.EnterReadLock();
                string query_cmd = "select * from HistorySynMark where datamonth=@datamonth";
                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        Dictionary<string, object> param = new Dictionary<string, object>();
                        // The DateTime is passed as a parameter, so the row matches only if
                        // datamonth was stored the same way by the update and insert statements
                        // below.
                        param.Add("@datamonth", dm);
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            var dt = helper.Select(query_cmd, param);
                            // If several rows share the month, only the first one returned is
                            // mapped into the model.
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                ret = CheckData.RowToModel<HistorySynMarkItem>(dt.Rows[0]);
                            }
                            else
                            {
                                // With no stored row, the caller gets a new mark with only
                                // datamonth set and the other fields at their defaults. It can be
                                // passed straight to the Save or Update methods, whose update will
                                // then fall through to an insert.
                                ret = new HistorySynMarkItem();
                                ret.datamonth = dm;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetHistorySynMarkItem(DateTime dm)" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetHistorySynMarkItem(DateTime dm)" + ex.ToString());
            }
            finally
            {
                // Always paired with the EnterReadLock above.
                rwLock.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// 更新日志读取标记
        /// </summary>
        /// <param name="mark"></param>
        /// <returns></returns>
        public bool UpdateHistorySynMarkItem(HistorySynMarkItem mark)
        {
            // True only when the update or the fallback insert reported at least one affected row
            // and the transaction committed.
            bool ret = false;

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("UpdateHistorySynMarkItem: ConnectionString is empty");
                return ret;
            }

            try
            {
                // Unlike the Save methods, this waits for the write lock with no timeout.
                rwLock.EnterWriteLock();
                string insert_cmd = string.Empty;
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    conn.Open();
                    using (SQLiteTransaction tran = (SQLiteTransaction)conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            Dictionary<string, object> param = new Dictionary<string, object>();
                            // One parameter set serves both statements below, because the update
                            // and the insert use the same four names.
                            param.Add("@datamonth", mark.datamonth);
                            param.Add("@historynumber", mark.historynumber);
                            param.Add("@historyreadline", mark.historyreadline);
                            param.Add("@historyticks", mark.historyticks);
                            SQLiteHelper helper = new SQLiteHelper(cmd);
                            try
                            {
                                //更新历史数据日志
                                insert_cmd = "update HistorySynMark set [historynumber]=@historynumber,[historyreadline]=@historyreadline,[historyticks]=@historyticks where datamonth=@datamonth";
                                // The update followed by an insert on zero affected rows acts as
                                // an upsert on datamonth. The write lock keeps another writer from
                                // inserting the same month between the two statements.
                                int count = helper.ExecuteNonQuery(insert_cmd, param);
                                if (count == 0)
                                {
                                    //插入新的日志数据
                                    insert_cmd = "insert into HistorySynMark([datamonth],[historynumber],[historyreadline],[historyticks])values(@datamonth,@historynumber,@historyreadline,@historyticks)";
                                    count = helper.ExecuteNonQuery(insert_cmd, param);
                                }
                                // Commits whichever statement succeeded. If either statement
                                // throws, control skips to the catch and the rollback instead.
                                tran.Commit();
                                ret = count > 0;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("UpdateHistorySynMarkItem(HistorySynMarkItem item)" + ex.ToString());
                                tran.Rollback();
                            }
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateHistorySynMarkItem(HistorySynMarkItem item)" + ex.ToString());
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
            return ret;
        }

        /// <summary>
        /// Copies the history stream to a new .log file and moves mark.historyreadline forward by
        /// the number of lines written. When zip is true, the first mark.historyreadline lines of
        /// the stream are taken as already stored and skipped. Returns true only after the mark has
        /// been committed.
        /// </summary>
        public bool SaveHistoryData(Stream ms, HistorySynMarkItem mark, bool zip = false)
        {
            bool ret = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("SaveHistoryData: ConnectionString is empty");
                return ret;
            }

            try{
                // Waits at most 10000 ms (10 seconds) for the write lock. On timeout nothing is
                // read or written, the stream is left as it is, and the method returns false.
                if (rwLock.TryEnterWriteLock(10000))
                {
                    using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                    {
                        conn.Open();
                        using(SQLiteTransaction tran = (SQLiteTransaction)conn.BeginTransaction()){
                            using (SQLiteCommand cmd = new SQLiteCommand(conn))
                            {
                                try
                                {
                                    // Parameters are declared with fixed DbTypes before any file
                                    // work and only receive values after the line count is known.
                                    SQLiteParameter p1 = new SQLiteParameter("@datamonth", System.Data.DbType.DateTime);
                                    cmd.Parameters.Add(p1);
                                    SQLiteParameter p2 = new SQLiteParameter("@historynumber", System.Data.DbType.Int32);
                                    cmd.Parameters.Add(p2);
                                    SQLiteParameter p3 = new SQLiteParameter("@historyreadline", System.Data.DbType.Int32);
                                    cmd.Parameters.Add(p3);
                                    SQLiteParameter p4 = new SQLiteParameter("@historyticks", System.Data.DbType.Int64);
                                    cmd.Parameters.Add(p4);
                                    int h = 0;
                                    // Local copy of the resume point, so skipping lines does not
                                    // change the mark itself.
                                    int resumelines = mark.historyreadline;
                                    // A GUID in the name gives each call its own file, so
                                    // concurrent or repeated saves never append to each other's
                                    // output.
                                    string tmpfile = Path.Combine(Config.CacheTmpLogDir, "history_" + Guid.NewGuid().ToString("N") + ".log.tmp");
                                    using (StreamWriter sw = File.AppendText(tmpfile))
                                    {
                                        try
                                        {
                                            // Disposing this reader also closes the caller's
                                            // stream ms, so the stream cannot be reused after the
                                            // call.
                                            using (var r = new StreamReader(ms, Encoding.UTF8))
                                            {
                                                string line;
                                                while (true)
                                                {
                                                    if ((line = r.ReadLine()) != null)
                                                    {
                                                        if (zip && resumelines > 0)
                                                        {
                                                            resumelines--;
                                                            continue;
                                                        }
                                                        // h counts only lines written to the file, not
                                                        // skipped ones.
                                                        h++;
                                                        sw.WriteLine(line);
                                                    }
                                                    else
                                                    {
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                        catch (Exception ex)
                                        {
                                            // A read failure is logged and not rethrown. Lines
                                            // written so far stay in the file, h keeps their
                                            // count, and the method still renames the file and
                                            // commits the mark.
                                            LogHelper.Log("SaveHistoryData(Stream ms, HistorySynMarkItem mark, bool zip = false)" + ex.ToString());
                                        }
                                        sw.Flush();
                                        sw.Close();
                                    }
                                    // The rename to .log happens only after the writer is flushed
                                    // and closed, so a file with the final .log name is already
                                    // complete.
                                    if (File.Exists(tmpfile))
                                    {
                                        // Replace removes ".tmp", turning history_<guid>.log.tmp
                                        // into history_<guid>.log.
                                        File.Move(tmpfile, tmpfile.Replace(".tmp", ""));
                                    }

                                    // Continuing the example: with zip true, 100 + 50 gives 150.
                                    // With zip false, 100 + 150 gives 250. The mark object is
                                    // changed in memory before the database write, and a later
                                    // rollback does not undo this change or the renamed file.
                                    mark.historyreadline = mark.historyreadline + h;

                                    // historynumber and historyticks are stored exactly as the
                                    // caller set them; only historyreadline is changed here.
                                    p1.Value = mark.datamonth;
                                    p2.Value = mark.historynumber;
                                    p3.Value = mark.historyreadline;
                                    p4.Value = mark.historyticks;
                                    cmd.CommandText = "update HistorySynMark set [historynumber]=@historynumber,[historyreadline]=@historyreadline,[historyticks]=@historyticks where datamonth=@datamonth";
                                    // Same update-then-insert on datamonth as in
                                    // UpdateHistorySynMarkItem, run within this method's own
                                    // transaction.
                                    if (cmd.ExecuteNonQuery() == 0)
                                    {
                                        cmd.CommandText = "insert into HistorySynMark([datamonth],[historynumber],[historyreadline],[historyticks])values(@datamonth,@historynumber,@historyreadline,@historyticks)";
                                        cmd.ExecuteNonQuery();
                                    }
                                    // ret becomes true only after a successful commit. Any
                                    // exception from the rename or the database lands in the catch
                                    // below and rolls back the mark update.
                                    tran.Commit();
                                    ret = true;
                                }
                                catch (Exception ex)
                                {
                                    LogHelper.Log("SaveHistoryData(Stream ms, HistorySynMarkItem mark, bool zip = false)" + ex.ToString());
                                    tran.Rollback();
                                }
                            }
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SaveHistoryData(Stream ms, HistorySynMarkItem mark, bool zip = false)" + ex.ToString());
            }
            finally
            {
                // Checked because the lock is not held when TryEnterWriteLock timed out, and
                // exiting it then would throw.
                if (rwLock.IsWriteLockHeld) rwLock.ExitWriteLock();
            }

            // False when the connection string is empty, the lock wait timed out, or an exception
            // reached a catch.
            return ret;
        }

        /// <summary>
        /// 保存编辑日志
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="mark"></param>
        /// <returns></returns>
        public bool SaveEditLogData(Stream ms, HistorySynMarkItem mark)
        {
            // Same flow as SaveHistoryData, but every stream line is written with no resume skip.
            // The running count goes to mark.editlogreadline and is stored in EditLogSynMark,
            // while the history fields of mark are left alone.
            bool ret = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("SaveEditLogData: ConnectionString is empty");
                return ret;
            }
            try
            {
                if (rwLock.TryEnterWriteLock(10000))
                {
                    using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                    {
                        conn.Open();
                        using (SQLiteCommand presetcmd = new SQLiteCommand(conn))
                        {
                            presetcmd.CommandText = "PRAGMA synchronous=OFF";
                            presetcmd.ExecuteScalar();
                        }
                        using (SQLiteTransaction tran = (SQLiteTransaction)conn.BeginTransaction())
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand(conn))
                            {
                                // Only three parameters here: the edit-log mark has no number
                                // column, unlike HistorySynMark.
                                SQLiteParameter p1 = new SQLiteParameter("@datamonth", System.Data.DbType.DateTime);
                                cmd.Parameters.Add(p1);
                                SQLiteParameter p2 = new SQLiteParameter("@editlogreadline", System.Data.DbType.Int32);
                                cmd.Parameters.Add(p2);
                                SQLiteParameter p3 = new SQLiteParameter("@editlogticks", System.Data.DbType.Int64);
                                cmd.Parameters.Add(p3);
                                int h = 0;
                                //先把编辑日志存到一个tmp临时文件中
                                string tmpfile = Path.Combine(Config.CacheTmpLogDir, "editlog_" + Guid.NewGuid().ToString("N") + ".log.tmp");
                                using (StreamWriter sw = File.AppendText(tmpfile))
                                {
                                    try
                                    {
                                        // No zip check or resume counter here, so the whole stream
                                        // is always appended and counted.
                                        using (var r = new StreamReader(ms, Encoding.UTF8))
                                        {
                                            string line;
                                            while (true)
                                            {
                                                if ((line = r.ReadLine()) != null)
                                                {
                                                    h++;
                                                    sw.WriteLine(line);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Logged and swallowed like in SaveHistoryData: a partial
                                        // copy is still renamed and counted.
                                        LogHelper.Log("SaveEditLogData(Stream ms, HistorySynMarkItem mark)" + ex.ToString());
                                    }
                                    sw.Flush();
                                    sw.Close();
                                }
                                if (File.Exists(tmpfile))
                                {
                                    File.Move(tmpfile, tmpfile.Replace(".tmp", ""));
                                }

                                // Example: editlogreadline = 40 and the stream has 12 lines, so it
                                // becomes 52 before being stored.
                                mark.editlogreadline = mark.editlogreadline + h;

                                p1.Value = mark.datamonth;
                                p2.Value = mark.editlogreadline;
                                p3.Value = mark.editlogticks;
                                // Upsert on datamonth into EditLogSynMark, using the same pattern
                                // as the history mark.
                                cmd.CommandText = "update EditLogSynMark set [editlogreadline]=@editlogreadline,[editlogticks]=@editlogticks where datamonth=@datamonth";
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.CommandText = "insert into EditLogSynMark([datamonth],[editlogreadline],[editlogticks])values(@datamonth,@editlogreadline,@editlogticks)";
                                    cmd.ExecuteNonQuery();
                                }
                                ret = true;
                            }
                            // Commit sits outside the command block and has no catch of its own.
                            // If anything above throws, control jumps to the outer catch without
                            // reaching this call, and ret stays false.
                            tran.Commit();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SaveEditLogData(Stream ms, HistorySynMarkItem mark)" + ex.ToString());
            }
            finally
            {
                // Exits only if TryEnterWriteLock above succeeded.
                if (rwLock.IsWriteLockHeld) rwLock.ExitWriteLock();
            }

            return ret;
        }

        /// <summary>
        /// 保存操作员日志
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="mark"></param>
        /// <returns></returns>
        public bool SaveOperatorLogData(Stream ms, HistorySynMarkItem mark)
        {
            bool ret = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("SaveOperatorLogData: ConnectionString is empty");
                return ret;
            }
            try
            {
                // Shares the static lock with every other method, so an operator-log save waits up
                // to 10 seconds for any running history, edit or reply save.
                if (rwLock.TryEnterWriteLock(10000))
                {
                    using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                    {
                        conn.Open();
                        using (SQLiteTransaction tran = (SQLiteTransaction)conn.BeginTransaction())
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand(conn))
                            {
                                SQLiteParameter p1 = new SQLiteParameter("@datamonth", System.Data.DbType.DateTime);
                                cmd.Parameters.Add(p1);
                                SQLiteParameter p2 = new SQLiteParameter("@operatorlogreadline", System.Data.DbType.Int32);
                                cmd.Parameters.Add(p2);
                                SQLiteParameter p3 = new SQLiteParameter("@operatorlogticks", System.Data.DbType.Int64);
                                cmd.Parameters.Add(p3);
                                int h = 0;
                                //先把操作员日志存到一个tmp临时文件中
                                string tmpfile = Path.Combine(Config.CacheTmpLogDir, "operatorlog_" + Guid.NewGuid().ToString("N") + ".log.tmp");
                                using (StreamWriter sw = File.AppendText(tmpfile))
                                {
                                    try
                                    {
                                        using (var r = new StreamReader(ms, Encoding.UTF8))
                                        {
                                            string line;
                                            while (true)
                                            {
                                                if ((line = r.ReadLine()) != null)
                                                {
                                                    h++;
                                                    sw.WriteLine(line);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.Log("SaveOperatorLogData(Stream ms, HistorySynMarkItem mark)" + ex.ToString());
                                    }
                                    sw.Flush();
                                    sw.Close();
                                }
                                if (File.Exists(tmpfile))
                                {
                                    File.Move(tmpfile, tmpfile.Replace(".tmp", ""));
                                }
                                // Adds the number of lines copied in this call to the stored
                                // running total, for example 7 + 3 = 10.
                                mark.operatorlogreadline = mark.operatorlogreadline + h;

                                p1.Value = mark.datamonth;
                                p2.Value = mark.operatorlogreadline;
                                p3.Value = mark.operatorlogticks;
                                // Upsert on datamonth into OperatorLogSynMark, storing the new
                                // total and the caller's operatorlogticks.
                                cmd.CommandText = "update OperatorLogSynMark set [operatorlogreadline]=@operatorlogreadline,[operatorlogticks]=@operatorlogticks where datamonth=@datamonth";
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.CommandText = "insert into OperatorLogSynMark([datamonth],[operatorlogreadline],[operatorlogticks])values(@datamonth,@operatorlogreadline,@operatorlogticks)";
                                    cmd.ExecuteNonQuery();
                                }
                                ret = true;
                            }
                            // Reached only if no exception was thrown inside the command block;
                            // otherwise the transaction is disposed without a commit.
                            tran.Commit();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SaveOperatorLogData(Stream ms, HistorySynMarkItem mark)" + ex.ToString());
            }
            finally
            {
                if (rwLock.IsWriteLockHeld) rwLock.ExitWriteLock();
            }

            return ret;
        }

        /// <summary>
        /// 保存回复日志
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="mark"></param>
        /// <returns></returns>
        public bool SaveReplyLogData(Stream ms, HistorySynMarkItem mark)
        {
            // Same flow as SaveOperatorLogData for reply logs: the full stream goes to a replylog_
            // file, and the line count is added to mark.replylogreadline and stored in
            // ReplyLogSynMark.
            bool ret = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("SaveReplyLogData: ConnectionString is empty");
                return ret;
            }
            try
            {
                // Waits up to 10 seconds for the shared write lock; on timeout it returns false
                // without reading the stream.
                if (rwLock.TryEnterWriteLock(10000))
                {
                    using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                    {
                        conn.Open();
                        using (SQLiteTransaction tran = (SQLiteTransaction)conn.BeginTransaction())
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand(conn))
                            {
                                SQLiteParameter p1 = new SQLiteParameter("@datamonth", System.Data.DbType.DateTime);
                                cmd.Parameters.Add(p1);
                                SQLiteParameter p2 = new SQLiteParameter("@replylogreadline", System.Data.DbType.Int32);
                                cmd.Parameters.Add(p2);
                                SQLiteParameter p3 = new SQLiteParameter("@replylogticks", System.Data.DbType.Int64);
                                cmd.Parameters.Add(p3);
                                int h = 0;
                                string tmpfile = Path.Combine(Config.CacheTmpLogDir, "replylog_" + Guid.NewGuid().ToString("N") + ".log.tmp");
                                using (StreamWriter sw = File.AppendText(tmpfile))
                                {
                                    try
                                    {
                                        using (var r = new StreamReader(ms, Encoding.UTF8))
                                        {
                                            string line;
                                            while (true)
                                            {
                                                if ((line = r.ReadLine()) != null)
                                                {
                                                    h++;
                                                    sw.WriteLine(line);
                                                }
                                                else
                                                {
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failure while reading is logged and the partial file
                                        // is still renamed and counted.
                                        LogHelper.Log("SaveReplyLogData(Stream ms, HistorySynMarkItem mark)" + ex.ToString());
                                    }
                                    sw.Flush();
                                    sw.Close();
                                }
                                if (File.Exists(tmpfile))
                                {
                                    File.Move(tmpfile, tmpfile.Replace(".tmp", ""));
                                }

                                // Adds this call's line count to the stored running total, for
                                // example 0 + 25 = 25 on the first save of a month.
                                mark.replylogreadline = mark.replylogreadline + h;

                                p1.Value = mark.datamonth;
                                p2.Value = mark.replylogreadline;
                                p3.Value = mark.replylogticks;
                                // Upsert on datamonth into ReplyLogSynMark, storing the new total
                                // and the caller's replylogticks.
                                cmd.CommandText = "update ReplyLogSynMark set [replylogreadline]=@replylogreadline,[replylogticks]=@replylogticks where datamonth=@datamonth";
                                if (cmd.ExecuteNonQuery() == 0)
                                {
                                    cmd.CommandText = "insert into ReplyLogSynMark([datamonth],[replylogreadline],[replylogticks])values(@datamonth,@replylogreadline,@replylogticks)";
                                    cmd.ExecuteNonQuery();
                                }
                                ret = true;
                            }
                            // Commit happens only when no exception was thrown above; otherwise
                            // the outer catch logs it and ret stays false.
                            tran.Commit();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("SaveReplyLogData(Stream ms, HistorySynMarkItem mark)" + ex.ToString());
            }
            finally
            {
                // Releases the lock only when this call actually acquired it.
                if (rwLock.IsWriteLockHeld) rwLock.ExitWriteLock();
            }

            // True only when the file was written, the mark stored and the transaction committed.
            return ret;
        }
    }
}
