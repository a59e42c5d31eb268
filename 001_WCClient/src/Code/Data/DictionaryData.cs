/*
 * Reads and writes the local SQLite table SYS_DICTIONARY: the highest ticks value, the whole
 * table, one row by dictid, live rows filtered by kind, column updates for one row, and a batch
 * upsert of whole rows. Every method opens and closes its own connection. All methods share one
 * static reader/writer lock, so reads across all instances can run together while the two write
 * methods run alone. Each method logs failures and falls back to a default result instead of
 * throwing. A missing connection string returns that default before the lock is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Data;
using System.Threading;

namespace WCClient.Code.Data
{
    public class DictionaryData : BaseData
    {
        /// <summary>
        /// Static, so it guards the table for every DictionaryData instance in the process, not per
        /// object; the four read methods and GetGroupTagList take the read side, while
        /// UpdateDictionaryColumns and UpdateLocalDictionary take the write side.
        /// </summary>
        static ReaderWriterLockSlim rwls = new ReaderWriterLockSlim();

        /// <summary>
        /// 查询最大的ticks
        /// </summary>
        /// <returns></returns>
        public long GetMaxTicks()
        {
            // -1 is returned when the connection string is empty or opening the connection throws;
            // a failure inside the query also leaves it at -1 unless the scalar was already
            // converted.
            long ret = -1;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("DictionaryData.GetMaxTicks()->_ConnectionString有误");
                return ret;
            }

            try
            {
                // Entered inside the try so the finally below releases it on every path, including
                // exceptions from opening the connection.
                rwls.EnterReadLock();
                // On an empty table max() yields SQL NULL, so the value returned then depends on
                // how CheckData.Check_Long handles it.
                string sql = @"select max(t.ticks) from SYS_DICTIONARY t ";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;

                        SQLiteHelper sh = new SQLiteHelper(cmd);

                        // The inner catch keeps a failed query from skipping conn.Close; the outer
                        // catch handles failures in creating or opening the connection.
                        try
                        {
                            ret = CheckData.Check_Long(sh.ExecuteScalar(sql));
                        }
                        catch (Exception err) { LogHelper.Log("DictionaryData.GetMaxTicks()->" + err.ToString()); }

                        conn.Close();
                    }
                }

            }
            catch (Exception err)
            {
                LogHelper.Log("DictionaryData.GetMaxTicks()->" + err.ToString());
            }
            finally
            {
                rwls.ExitReadLock();
            }


            return ret;
        }
        /// <summary>
        /// 得到明细表的数据
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetDictionaryItemTable()
        {
            // Stays null when the connection string is empty or anything fails, so callers must
            // check for null rather than expect an empty table.
            System.Data.DataTable ret = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("DictionaryData.GetDictionaryItemTable()->_ConnectionString有误");
                return ret;
            }

            try
            {
                rwls.EnterReadLock();
                // Unlike the list methods, this returns every row including those marked isdel,
                // with no ordering.
                string sql = @"Select * from SYS_DICTIONARY ";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;

                        SQLiteHelper sh = new SQLiteHelper(cmd);

                        try
                        {
                            // The cast is kept from the original call shape; Select already yields
                            // a DataTable in GetDictionaryItem below.
                            ret = (System.Data.DataTable)sh.Select(sql);
                        }
                        catch (Exception err) { LogHelper.Log("DictionaryData.GetDictionaryItemTable()->" + err.ToString()); }

                        conn.Close();
                    }
                }

            }
            catch (Exception err)
            {
                LogHelper.Log("DictionaryData.GetDictionaryItemTable()->" + err.ToString());
            }
            finally
            {
                rwls.ExitReadLock();
            }


            return ret;
        }
        /// <summary>
        /// 根据dictid得到明细
        /// </summary>
        /// <param name="dictid"></param>
        /// <returns></returns>
        public WCClient.Code.Models.DictionaryItem GetDictionaryItem(long dictid)
        {
            // Null means no connection string, no matching row, or an error; the three cases are
            // not told apart to the caller.
            WCClient.Code.Models.DictionaryItem ret = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("DictionaryData.GetDictionaryItem()->_ConnectionString有误");
                return ret;
            }

            try
            {
                rwls.EnterReadLock();
                string sql = @"
Select * from SYS_DICTIONARY 
where dictid=@dictid;
";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        Dictionary<string, object> dicParams = new Dictionary<string, object>();
                        // Passed as a named parameter rather than spliced into the SQL text,
                        // matching @dictid in the query above.
                        dicParams.Add("dictid", dictid);
                        

                        SQLiteHelper sh = new SQLiteHelper(cmd);

                        try
                        {
                            System.Data.DataTable dt = sh.Select(sql, dicParams);

                            // Only the first row is mapped; if several rows shared a dictid the
                            // rest would be ignored.
                            if (dt != null && dt.Rows.Count > 0)
                                ret = WCClient.Code.Common.CheckData.RowToModel<WCClient.Code.Models.DictionaryItem>(dt.Rows[0]);
                        }
                        catch (Exception err) { LogHelper.Log("DictionaryData.GetDictionaryItem()->" + err.ToString()); }

                        conn.Close();
                    }
                }

            }
            catch (Exception err)
            {
                LogHelper.Log("DictionaryData.GetDictionaryItem()->" + err.ToString());
            }
            finally
            {
                rwls.ExitReadLock();
            }


            return ret;
        }
        /// <summary>
        /// 按kind得到明细表中未删除的数据
        /// </summary>
        /// <returns></returns>
        public List<WCClient.Code.Models.DictionaryItem> GetDictionaryItemList(int kind = 0)
        {
            // Null on error or missing connection string; an empty result set comes back as
            // whatever DataTableToList makes of an empty table.
            List<WCClient.Code.Models.DictionaryItem> ret = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("DictionaryData.GetDictionaryItemList()->_ConnectionString有误");
                return ret;
            }

            try
            {
                rwls.EnterReadLock();
                // Only a positive kind adds a filter; 0 or a negative value lists live rows of
                // every kind. For kind 3 the query becomes "where kind=3 and ifnull(isdel,0)=0
                // order by seq,name".
                string kindwhere = kind > 0 ? " kind=" + kind + " and " : "";
                // ifnull counts rows whose isdel is NULL as not deleted, so only rows with a
                // non-zero isdel are dropped. Sorting by seq then name gives a stable display
                // order for equal seq values.
                string sql = @"Select * from SYS_DICTIONARY where " + kindwhere + @" ifnull(isdel,0)=0 order by seq,name ";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;

                        SQLiteHelper sh = new SQLiteHelper(cmd);

                        try
                        {
                            System.Data.DataTable dt = sh.Select(sql);

                            // Converts every row of the table into a DictionaryItem list, the same
                            // conversion the enum overload and GetGroupTagList use.
                            ret = WCClient.Code.Common.ConvertHelper<WCClient.Code.Models.DictionaryItem>.DataTableToList(dt);
                        }
                        catch (Exception err) { LogHelper.Log("DictionaryData.GetDictionaryItemList()->" + err.ToString()); }

                        conn.Close();
                    }
                }

            }
            catch (Exception err)
            {
                LogHelper.Log("DictionaryData.GetDictionaryItemList()->" + err.ToString());
            }
            finally
            {
                rwls.ExitReadLock();
            }


            return ret;
        }
        /// <summary>
        /// 按kind得到明细表中未删除的数据
        /// </summary>
        /// <returns></returns>
        public List<WCClient.Code.Models.DictionaryItem> GetDictionaryItemList(EnumDictionaryKind kind = EnumDictionaryKind.unknown)
        {
            // Same result contract as the int overload: null on error or missing connection
            // string.
            List<WCClient.Code.Models.DictionaryItem> ret = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("DictionaryData.GetDictionaryItemList()->_ConnectionString有误");
                return ret;
            }

            try
            {
                rwls.EnterReadLock();
                // EnumDictionaryKind.unknown means no kind filter; any other member is written
                // into the SQL as its integer value, so this builds the same query as the int
                // overload given that number.
                string kindwhere = kind != EnumDictionaryKind.unknown ? " kind=" + (int)kind + " and " : "";
                string sql = @"Select * from SYS_DICTIONARY where " + kindwhere + @" ifnull(isdel,0)=0 order by seq,name ";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;

                        SQLiteHelper sh = new SQLiteHelper(cmd);

                        try
                        {
                            System.Data.DataTable dt = sh.Select(sql);

                            ret = WCClient.Code.Common.ConvertHelper<WCClient.Code.Models.DictionaryItem>.DataTableToList(dt);
                        }
                        catch (Exception err) { LogHelper.Log("DictionaryData.GetDictionaryItemList()->" + err.ToString()); }

                        conn.Close();
                    }
                }

            }
            catch (Exception err)
            {
                LogHelper.Log("DictionaryData.GetDictionaryItemList()->" + err.ToString());
            }
            finally
            {
                rwls.ExitReadLock();
            }


            return ret;
        }

        /// <summary>
        /// 返回所有群组标签
        /// </summary>
        /// <returns></returns>
        public List<WCClient.Code.Models.DictionaryItem> GetGroupTagList()
        {
            List<WCClient.Code.Models.DictionaryItem> ret = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("DictionaryData.GetGroupTagList()->_ConnectionString有误");
                return ret;
            }

            try
            {
                rwls.EnterReadLock();
                // Equivalent to calling the enum overload with EnumDictionaryKind.groupTag: live
                // rows of that kind, ordered by seq then name.
                string sql = @"Select * from SYS_DICTIONARY where kind=" + (int)EnumDictionaryKind.groupTag + @" and ifnull(isdel,0)=0 order by seq,name ";
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;

                        SQLiteHelper sh = new SQLiteHelper(cmd);

                        try
                        {
                            System.Data.DataTable dt = sh.Select(sql);

                            ret = WCClient.Code.Common.ConvertHelper<WCClient.Code.Models.DictionaryItem>.DataTableToList(dt);
                        }
                        catch (Exception err) { LogHelper.Log("DictionaryData.GetGroupTagList()->" + err.ToString()); }

                        conn.Close();
                    }
                }

            }
            catch (Exception err)
            {
                LogHelper.Log("DictionaryData.GetGroupTagList()->" + err.ToString());
            }
            finally
            {
                rwls.ExitReadLock();
            }


            return ret;
        }

        /// <summary>
        /// 更新明细表对应的dictid的数据的列
        /// </summary>
        /// <returns></returns>
        public bool UpdateDictionaryColumns(long dictid, Dictionary<string, object> dicData)
        {
            // Starts as true, so a missing connection string or empty data also reports success.
            // An exception in the outer block sets it to false. A failed Update is caught
            // just below, and also sets ret to false.
            bool ret = true;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("DictionaryData.UpdateDictionaryColumns()->_ConnectionString有误");
                return ret;
            }

            try
            {
                // The write lock waits until all readers have left, so no read method sees the row
                // midway through the update.
                rwls.EnterWriteLock();

                // Checked after taking the lock; the return still passes through the finally, so
                // the lock is released and true is reported without touching the database.
                if (dicData == null || dicData.Count == 0)
                    return ret;

                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;

                        SQLiteHelper sh = new SQLiteHelper(cmd);

                        try
                        {
                            // The table name, the column values in dicData, and the key column
                            // with its value are handed to SQLiteHelper.Update, so only the
                            // columns named in dicData change.
                            sh.Update(@"SYS_DICTIONARY", dicData, "dictid", dictid);
                        }
                        catch (Exception err) { ret = false; LogHelper.Log("DictionaryData.UpdateDictionaryColumns()->" + err.ToString()); }

                        conn.Close();
                    }
                }

            }
            catch (Exception err)
            {
                ret = false;
                LogHelper.Log("DictionaryData.UpdateDictionaryColumns()->" + err.ToString());
            }
            finally
            {
                rwls.ExitWriteLock();
            }

            return ret;
        }

        /// <summary>
        /// 批量更新本地字典表
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool UpdateLocalDictionary(List<WCClient.Code.Models.DictionaryItem> list)
        {
            // Becomes true only after the transaction commits; any earlier exception, including a
            // null list failing in the foreach, leaves it false.
            bool ret = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("DictionaryData.UpdateLocalDictionary()->_ConnectionString有误");
                return ret;
            }

            try
            {
                // Held for the whole batch, so no read sees a half-applied set of rows.
                rwls.EnterWriteLock();

                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    conn.Open();
                    // All rows go through one transaction. If any ExecuteNonQuery throws, Commit
                    // is skipped and disposing the uncommitted transaction rolls it back, so the
                    // batch is applied fully or not at all.
                    using (SQLiteTransaction st = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            cmd.CommandText = "";
                            // The nine parameters are created once and reused for every row; only
                            // their values change inside the loop, matching the @ names in the
                            // statement below.
                            SQLiteParameter p_dictid = new SQLiteParameter("@dictid", System.Data.DbType.Int64);
                            cmd.Parameters.Add(p_dictid);

                            SQLiteParameter p_name = new SQLiteParameter("@name", System.Data.DbType.String);
                            cmd.Parameters.Add(p_name);

                            SQLiteParameter p_content = new SQLiteParameter("@content", System.Data.DbType.String);
                            cmd.Parameters.Add(p_content);

                            SQLiteParameter p_kind = new SQLiteParameter("@kind", System.Data.DbType.Int32);
                            cmd.Parameters.Add(p_kind);

                            SQLiteParameter p_seq = new SQLiteParameter("@seq", System.Data.DbType.Int32);
                            cmd.Parameters.Add(p_seq);

                            SQLiteParameter p_isdel = new SQLiteParameter("@isdel", System.Data.DbType.Int32);
                            cmd.Parameters.Add(p_isdel);

                            SQLiteParameter p_ticks = new SQLiteParameter("@ticks", System.Data.DbType.Int64);
                            cmd.Parameters.Add(p_ticks);

                            SQLiteParameter p_pid = new SQLiteParameter("@pid", System.Data.DbType.Int64);
                            cmd.Parameters.Add(p_pid);

                            SQLiteParameter p_num = new SQLiteParameter("@num", System.Data.DbType.Int32);
                            cmd.Parameters.Add(p_num);

                            p_dictid.Value = p_name.Value = p_content.Value = p_kind.Value = p_seq.Value = p_isdel.Value = p_ticks.Value = p_pid.Value = p_num.Value = DBNull.Value;

                            // An empty list runs no statements, commits an empty transaction and
                            // still returns true.
                            foreach (WCClient.Code.Models.DictionaryItem item in list)
                            {
                                p_dictid.Value = item.dictid;
                                p_name.Value = item.name;
                                p_content.Value = item.content;
                                p_kind.Value = item.kind;
                                p_seq.Value = item.seq;
                                p_isdel.Value = item.isdel;
                                p_ticks.Value = item.ticks;
                                p_pid.Value = item.pid;
                                p_num.Value = item.num;

                                // In SQLite, "replace into" deletes any existing row that
                                // conflicts on a unique constraint and inserts the new one, so an
                                // incoming item overwrites a stored row rather than failing. All
                                // nine columns are written, including isdel and ticks, so soft
                                // deletes and ticks values are copied as given.
                                cmd.CommandText = @"replace into SYS_DICTIONARY (dictid, name, content, kind,seq,isdel,ticks,pid,num
) values (@dictid,  @name, @content, @kind, @seq,@isdel,@ticks,@pid,@num);
";
                                cmd.ExecuteNonQuery();
                            }




                        }

                        // Reached only when every item has been written without an exception.
                        st.Commit();

                        ret = true;
                    }
                }
            }
            catch (Exception err)
            {
                LogHelper.Log("DictionaryData.UpdateLocalDictionary()->" + err.ToString());
            }
            finally
            {
                // Released even when the transaction failed, after the using blocks have disposed
                // the transaction and connection.
                rwls.ExitWriteLock();
            }

            return ret;
        }
    }
}
