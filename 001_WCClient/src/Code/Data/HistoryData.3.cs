/*
 * Imports two kinds of space-separated text logs from a stream into the SQLite history database:
 * product-comment edit commands and operator log records. Each method returns false at once when
 * no connection string is set, waits up to ten seconds for the shared dataLock write lock, and
 * clears HistorySyncLog. It then inserts one row per usable line inside a single transaction.
 * Afterwards it advances the matching read-line counter on the HistorySynMarkItem by the number of
 * lines read and stores that counter, with the month and ticks values, in HistorySynMark. Any
 * exception is traced and reported as false, and the finally block releases the lock only when
 * this thread still holds it.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.Data;
using System.IO;
using WCClient.Code.Models;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        #region 编辑评论日志
        /// <summary>
        /// Reads comment-edit lines and routes each one by its first field to one of three prepared
        /// insert commands. Only exact, case-sensitive command names are acted on. Other names and
        /// short lines are counted but write nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveEditLogData(Stream ms,HistorySynMarkItem mark)
        {
            bool ret = false;
            bool bIsEmpty = String.IsNullOrEmpty(_ConnectionString);
            if (bIsEmpty)
            {
                Trace.WriteLine("Check log database has no table,crete now...");
                return false;
            }
            try
            {
                // Gives up after 10000 ms and returns false without touching the database. Nothing
                // has been acquired yet, so the finally block has no lock to release.
                if (!dataLock.TryEnterWriteLock(10000))
                {
                    return ret;
                }
                using (var cn = new SQLiteConnection(_ConnectionString))
                {
                    cn.Open();
                    using (var organizationCmd = new SQLiteCommand(cn))
                    {
                        // This delete runs before the transaction begins, so it stays applied even
                        // if the later inserts are rolled back.
                        organizationCmd.CommandText = "delete from HistorySyncLog";
                        organizationCmd.ExecuteScalar();
                    }
                    // All inserts and the HistorySynMark update share this transaction. If an
                    // exception skips Commit, disposing the transaction discards every row written
                    // in this call.
                    using (var tran = (SQLiteTransaction)cn.BeginTransaction())
                    {
                        using (var masterCmd = new SQLiteCommand(cn))
                        {
                            // The commands are built once with their parameter objects kept in
                            // locals. Each line only sets values and executes, so the SQL is never
                            // rebuilt inside the loop.
                            var masterKeyId = new SQLiteParameter("@Local_Id", DbType.Int64);
                            masterCmd.Parameters.Add(masterKeyId);
                            masterCmd.CommandText = @"insert into HistorySyncLog ('Local_Id') values (@Local_Id)";

                            using (var recruitEmpCmd = new SQLiteCommand(cn))
                            {
                                var empId = new SQLiteParameter("@Uid", DbType.String);
                                recruitEmpCmd.Parameters.Add(empId);
                                var rd_id = new SQLiteParameter("@Rd_Id", DbType.String);
                                recruitEmpCmd.Parameters.Add(rd_id);
                                recruitEmpCmd.Parameters.Add(new SQLiteParameter("@Local_Id", DbType.Int64));
                                recruitEmpCmd.Parameters.Add(new SQLiteParameter("@Cid", DbType.Int32));
                                recruitEmpCmd.Parameters.Add(new SQLiteParameter("@Ccontent", DbType.String));
                                recruitEmpCmd.Parameters.Add(new SQLiteParameter("@Ccreatetime", DbType.DateTime));
                                recruitEmpCmd.CommandText = "insert into Log_GoodsCmt " +
                                    "(Local_Id,Cid,Ccontent,Uid,Rd_Id,Ccreatetime) values (@Local_Id,@Cid,@Ccontent,@Uid,@Rd_Id,@Ccreatetime)";

                                // Each removal line becomes a HistoryOpreation row with Cmd fixed
                                // at 24, alongside the line's local id, comment id and content.
                                using (var historyOpreation = new SQLiteCommand(cn))
                                {
                                    var localId = new SQLiteParameter("@Local_Id", DbType.Int64);
                                    historyOpreation.Parameters.Add(localId);
                                    var cid = new SQLiteParameter("@Cid", DbType.Int32);
                                    historyOpreation.Parameters.Add(cid);
                                    var cContent = new SQLiteParameter("@Ccontent", DbType.String);
                                    historyOpreation.Parameters.Add(cContent);
                                    // Operation_Time is bound once when the command is built, so
                                    // every row inserted by one call gets the same timestamp.
                                    historyOpreation.Parameters.Add(new SQLiteParameter("@Operation_Time", DateTime.Now));
                                    historyOpreation.CommandText = @"insert into HistoryOpreation 
                                                                         ('Cmd','Operation_Time','Local_Id','ObjId','ObjContent') 
                                                                         values (24,@Operation_Time,@Local_Id,@Cid,@Ccontent)";

                                    // Counts every line read, including skipped ones, so the
                                    // stored read position matches how far the stream was
                                    // consumed.
                                    int nCount = 0;

                                    // Disposing the StreamReader also closes the caller's stream,
                                    // so the stream cannot be reused after this call.
                                    using (var sr = new StreamReader(ms, System.Text.Encoding.UTF8))
                                    {
                                        String line;
                                        while ((line = sr.ReadLine()) != null)
                                        {
                                            nCount++;
                                            // Splits on single spaces, so two spaces in a row
                                            // yield an empty field. Values containing spaces must
                                            // therefore arrive URL-encoded, which is why the text
                                            // fields are passed through UrlDecode.
                                            String[] sumArray = line.Split(' ');
                                            if (sumArray.Length < 2)
                                            {
                                                continue;
                                            }
                                            // The add command only needs field 1, which is written
                                            // to HistorySyncLog as Local_Id.
                                            if (String.Compare(sumArray[0], "comment/add_goods_comment_mobile") == 0)
                                            {
                                                masterKeyId.Value = ToCheckedLong(sumArray[1]);
                                                masterCmd.ExecuteNonQuery();
                                            }
                                            else if (String.Compare(sumArray[0], "comment/update_goods_comment_mobile") == 0)
                                            {
                                                if (sumArray.Length < 4)
                                                {
                                                    continue;
                                                }
                                                // Fields 1 and 2 are URL-decoded into Uid and Rd_Id.
                                                // Field 3 is required by the length check above but
                                                // is not read here.
                                                empId.Value = System.Web.HttpUtility.UrlDecode(sumArray[1]);
                                                rd_id.Value = System.Web.HttpUtility.UrlDecode(sumArray[2]);
                                                recruitEmpCmd.ExecuteNonQuery();
                                            }
                                            else if (String.Compare(sumArray[0], "comment/del_goods_comment_info") == 0)
                                            {
                                                if (sumArray.Length < 6)
                                                {
                                                    continue;
                                                }
                                                // Example: "comment/del_goods_comment_info a b 17 5
                                                // hello%20world" binds Local_Id 17, Cid 5 and
                                                // Ccontent "hello world". Fields 1 and 2 are
                                                // ignored.
                                                localId.Value = ToCheckedLong(sumArray[3]);
                                                cid.Value = ToCheckedInt(sumArray[4]);
                                                cContent.Value = System.Web.HttpUtility.UrlDecode(sumArray[5]);
                                                historyOpreation.ExecuteNonQuery();
                                            }
                                        }
                                    }

                                    // The mark is advanced in memory first, so the parameters
                                    // below read back the new total. For example, a stored 100
                                    // plus 25 lines read gives 125.
                                    SetEditLogReadLine(mark, GetEditLogReadLine(mark) + nCount);
                                    using (var doingMarkCmd = new SQLiteCommand(cn))
                                    {
                                        doingMarkCmd.Parameters.Add(new SQLiteParameter("@Updated_Time", GetDataMonth(mark)));
                                        doingMarkCmd.Parameters.Add(new SQLiteParameter("@Local_Id", GetEditLogReadLine(mark)));
                                        doingMarkCmd.Parameters.Add(new SQLiteParameter("@Max_Local_Id", GetEditLogTicks(mark)));
                                        // The update has no WHERE clause, so HistorySynMark is
                                        // treated as a single-row table and every row gets these
                                        // values. The parameter names @Local_Id and @Max_Local_Id
                                        // carry the read line and the ticks, not ids.
                                        doingMarkCmd.CommandText = "update HistorySynMark set Updated_Time=@Updated_Time, editlogreadline=@Local_Id,editlogticks=@Max_Local_Id";
                                        if (doingMarkCmd.ExecuteNonQuery() == 0)
                                        {
                                            // Runs only when the update touched no rows, which
                                            // creates the first mark row. Columns that are not
                                            // listed get their table defaults.
                                            doingMarkCmd.CommandText = "insert into  HistorySynMark (Updated_Time,editlogreadline,editlogticks) Values(@Updated_Time,@Local_Id,@Max_Local_Id)";
                                            doingMarkCmd.ExecuteNonQuery();
                                        }
                                        ret = true;
                                    }
                                }
                            }
                        }
                        tran.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                // The error is only traced. The method then returns whatever ret holds, which is
                // false unless the mark step has already finished.
                Trace.WriteLine("[Exception: " + e.ToString());
            }
            finally
            {
                // The lock is released only when held, because the timeout path and early
                // exceptions reach this block without ever owning it.
                if (dataLock.IsWriteLockHeld)
                {
                    dataLock.ExitWriteLock();
                }
            }
            return ret;
        }
        #endregion

        #region 编辑操作日志
        /// <summary>
        /// Imports operator log lines into Log_GoodsCtrl, one row per line that has at least ten
        /// fields. It then advances and stores the operator-log read counter in the same way the
        /// edit-log import does.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SaveOperatorLogData(Stream ms, HistorySynMarkItem mark)
        {
            bool ret = false;
            bool bIsEmpty = String.IsNullOrEmpty(_ConnectionString);
            if (bIsEmpty)
            {
                Trace.WriteLine("Check log database has no table,crete now...");
                return false;
            }
            try
            {
                // Same ten-second wait as the edit-log import. Because both methods share
                // dataLock, the two imports never write at the same time.
                if (!dataLock.TryEnterWriteLock(10000))
                {
                    return ret;
                }
                using (var cn = new SQLiteConnection(_ConnectionString))
                {
                    cn.Open();
                    using (var organizationCmd = new SQLiteCommand(cn))
                    {
                        // This also clears HistorySyncLog outside the transaction, exactly as the
                        // edit-log import does.
                        organizationCmd.CommandText = "delete from HistorySyncLog";
                        organizationCmd.ExecuteScalar();
                    }
                    // Every Log_GoodsCtrl insert and the mark update commit together, or none of
                    // them do.
                    using (var tran = (SQLiteTransaction)cn.BeginTransaction())
                    {
                        using (var masterCmd = new SQLiteCommand(cn))
                        {
                            // The parameters follow the column order of the insert below. Each
                            // line only reassigns their values before executing.
                            var cMemo = new SQLiteParameter("@Cmemo", DbType.String);
                            masterCmd.Parameters.Add(cMemo);
                            var cContent = new SQLiteParameter("@Ccontent", DbType.String);
                            masterCmd.Parameters.Add(cContent);
                            var cLocation = new SQLiteParameter("@Ccurlocation", DbType.String);
                            masterCmd.Parameters.Add(cLocation);
                            var cTime = new SQLiteParameter("@Ctime", DbType.DateTime);
                            masterCmd.Parameters.Add(cTime);
                            var cType = new SQLiteParameter("@Ctype", DbType.Int32);
                            masterCmd.Parameters.Add(cType);
                            var cId = new SQLiteParameter("@Cid", DbType.Int32);
                            masterCmd.Parameters.Add(cId);
                            var cStatus = new SQLiteParameter("@Cstatus", DbType.Int32);
                            masterCmd.Parameters.Add(cStatus);
                            var cOperator = new SQLiteParameter("@Coperator", DbType.String);
                            masterCmd.Parameters.Add(cOperator);
                            var cRdid = new SQLiteParameter("@Crd_Id", DbType.String);
                            masterCmd.Parameters.Add(cRdid);
                            var cReturn = new SQLiteParameter("@Returncontent", DbType.String);
                            masterCmd.Parameters.Add(cReturn);
                            masterCmd.Parameters.Add(new SQLiteParameter("@Isshow", DbType.Int32));
                            masterCmd.CommandText = @"insert into Log_GoodsCtrl ('Cmemo','Ccontent','Ccurlocation','Ctime','Ctype'
                                                                             ,'Cid','Cstatus','Coperator','Crd_Id','Returncontent','Isshow')
                                                                        Values (@Cmemo,@Ccontent,@Ccurlocation,@Ctime,@Ctype
                                                                             ,@Cid,@Cstatus,@Coperator,@Crd_Id,@Returncontent,@Isshow)";

                            // Incremented before the field check, so short lines still move the
                            // stored read position forward.
                            int nCount = 0;
                            using (var sr = new StreamReader(ms, System.Text.Encoding.UTF8))
                            {
                                String line;
                                while ((line = sr.ReadLine()) != null)
                                {
                                    nCount++;
                                    String[] sumArray = line.Split(' ');
                                    // Lines with fewer than ten fields are skipped. Fields beyond
                                    // index 9 are ignored.
                                    if (sumArray.Length < 10)
                                    {
                                        continue;
                                    }
                                    cMemo.Value = System.Web.HttpUtility.UrlDecode(sumArray[0]);
                                    cContent.Value = System.Web.HttpUtility.UrlDecode(sumArray[1]);
                                    cLocation.Value = System.Web.HttpUtility.UrlDecode(sumArray[2]);
                                    // Field 3 is converted by ParseTicksToDate. Fields 4 to 6 go
                                    // through ToCheckedInt into Ctype, Cid and Cstatus. The text
                                    // fields 0 to 2 and 7 to 9 are URL-decoded.
                                    cTime.Value = ParseTicksToDate(sumArray[3]);
                                    cType.Value = ToCheckedInt(sumArray[4]);
                                    cId.Value = ToCheckedInt(sumArray[5]);
                                    cStatus.Value = ToCheckedInt(sumArray[6]);
                                    cOperator.Value = System.Web.HttpUtility.UrlDecode(sumArray[7]);
                                    cRdid.Value = System.Web.HttpUtility.UrlDecode(sumArray[8]);
                                    cReturn.Value = System.Web.HttpUtility.UrlDecode(sumArray[9]);

                                    // One Log_GoodsCtrl row is written per accepted line, using
                                    // the values bound just above.
                                    masterCmd.ExecuteNonQuery();
                                }
                            }
                            // The counter is set on the mark before it is read back for @Local_Id.
                            // For example, a stored 40 plus 10 lines gives 50.
                            SetOperatorLogReadLine(mark, GetOperatorLogReadLine(mark) + nCount);
                            using (var doingMarkCmd = new SQLiteCommand(cn))
                            {
                                doingMarkCmd.Parameters.Add(new SQLiteParameter("@Updated_Time", GetDataMonth(mark)));
                                doingMarkCmd.Parameters.Add(new SQLiteParameter("@Local_Id", GetOperatorLogReadLine(mark)));
                                doingMarkCmd.Parameters.Add(new SQLiteParameter("@Max_Local_Id", GetOperatorLogTicks(mark)));
                                // This writes only the operator-log columns plus Updated_Time,
                                // leaving the edit-log columns of the mark row unchanged.
                                doingMarkCmd.CommandText = "update HistorySynMark set Updated_Time=@Updated_Time, operatorlogreadline=@Local_Id,operatorlogticks=@Max_Local_Id";
                                if (doingMarkCmd.ExecuteNonQuery() == 0)
                                {
                                    // When no mark row exists yet, it is created here. The
                                    // edit-log columns are left at their defaults.
                                    doingMarkCmd.CommandText = "insert into  HistorySynMark (Updated_Time,operatorlogreadline,operatorlogticks) Values(@Updated_Time,@Local_Id,@Max_Local_Id)";
                                    doingMarkCmd.ExecuteNonQuery();
                                }
                                ret = true;
                            }
                        }
                        tran.Commit();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from parsing, SQL or the stream are traced here and the method
                // reports false unless ret was already set.
                Trace.WriteLine("[Exception: " + e.ToString());
            }
            finally
            {
                // The lock is released only if this thread still owns it, which covers both the
                // timeout path and the normal path.
                if (dataLock.IsWriteLockHeld)
                {
                    dataLock.ExitWriteLock();
                }
            }
            return ret;
        }
        #endregion
    }
}
