/*
 * Keeps a process-wide, in-memory cache of chat sessions, transfer sessions and cloud tasks in one
 * typed DataSet, guarded by one static reader-writer lock. Each generic method picks a DataTable
 * from the simple name of T: Client and VisitorItem map to ChatSession, SessionItem and
 * DummySessionItem to TransferSession, and DummyCloudTaskItem to CloudTask, and each method
 * handles its own subset of these names. Reads take the read lock and run DataTable.Select or
 * Compute with caller-supplied filter text. Writes take the write lock, insert or update rows by
 * key or delete them, then call AcceptChanges so no pending changes stay in the tables. Failures
 * are logged and returned as default, false, zero or empty results rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using WCClient.Code.DS;
using System.Threading;
using WCClient.Code.Models;
using WCClient.Code.Common;

namespace WCClient.Code
{
    public partial class SessionCacheManager
    {
        /// <summary>
        /// Shared by every method in this class: many readers may hold it at once, while a writer
        /// is exclusive. It is created with the default no-recursion policy, so code holding it
        /// must not call another method here that takes it again.
        /// </summary>
        static ReaderWriterLockSlim readWriteLock;
        /// <summary>
        /// The single typed DataSet holding the ChatSession, TransferSession and CloudTask tables.
        /// It is only read or changed under readWriteLock.
        /// </summary>
        static DSSessionCache ds;
        /// <summary>
        /// Runs once, before any static member is used, so the lock and the DataSet exist before
        /// the first call.
        /// </summary>
        static SessionCacheManager()
        {
            readWriteLock = new ReaderWriterLockSlim();
            ds = new DSSessionCache();
        }

        /// <summary>
        /// Empties every table under the write lock. A failure is logged and not rethrown, so
        /// callers cannot tell whether the cache was actually cleared.
        /// </summary>
        public static void Clear()
        {
            try
            {
                readWriteLock.EnterWriteLock();
                if (ds != null)
                {
                    // DataSet.Clear removes all rows from all tables. The AcceptChanges that
                    // follows leaves the set with no pending changes, as every other writer here
                    // does.
                    ds.Clear();
                    ds.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("清除缓存异常：" + ex.ToString());
            }
            finally { readWriteLock.ExitWriteLock(); }
        }
        #region 对DataTable的操作
        /// <summary>
        /// Returns one model built from the rows that match the filter, or default(T) when the
        /// table is empty, the type name is not handled, or an error occurs. A null where selects
        /// all rows, and orderby decides the order in which the rows reach CheckData.RowsToModel.
        /// </summary>
        public static T GetCacheModel<T>(string where = null , string orderby = "") where T : new()
        {
            T model = default(T);

            // The lock is taken before the try, so the finally only releases a lock that was
            // actually acquired. The early returns inside the try still pass through the finally.
            readWriteLock.EnterReadLock();
            try
            {
                string ModelType = typeof(T).Name;
                switch (ModelType)
                {
                    case "Client":
                        // The empty-table check returns default(T) without calling Select. Because
                        // writers always AcceptChanges, deleted rows are already gone and do not
                        // inflate Rows.Count.
                        if (ds.ChatSession == null || ds.ChatSession.Rows.Count == 0) return model;
                        model = CheckData.RowsToModel<T>(ds.ChatSession.Select(where, orderby));
                        break;
                    case "VisitorItem":
                        if (ds.ChatSession == null || ds.ChatSession.Rows.Count == 0) return model;
                        model = CheckData.RowsToModel<T>(ds.ChatSession.Select(where, orderby));
                        break;
                    case "SessionItem":
                    case "DummySessionItem":
                        // Sessions are stored as DummySessionItem rows (AddCacheModel), which go to TransferSession.
                        if (ds.TransferSession == null || ds.TransferSession.Rows.Count == 0) return model;
                        model = CheckData.RowsToModel<T>(ds.TransferSession.Select(where, orderby));
                        break;
                   
                    case "DummyCloudTaskItem":
                        if (ds.CloudTask == null || ds.CloudTask.Rows.Count == 0) return model;
                        model = CheckData.RowsToModel<T>(ds.CloudTask.Select(where, orderby));
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取缓存列表出错：" + ex.ToString());
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
            return model;
        }

        /// <summary>
        /// Inserts or updates one item, keyed by its visitor id, session id or task id depending on
        /// T. It returns false for a null item or when an exception is logged. A type name outside
        /// the cases changes nothing and still returns true.
        /// </summary>
        public static bool AddCacheModel<T>(T item) where T : new()
        {
            if (item == null) return false;

            readWriteLock.EnterWriteLock();
            try
            {
                DataRow row = null;

                string ModelType = typeof(T).Name;
                switch (ModelType)
                {
                    case "Client":
                        // The item is converted to DummySessionItem only to read its visitorid.
                        // The row itself is written from the original item of type T.
                        DummySessionItem dsiClient = CheckData.ChangeType<DummySessionItem>(item);
                        if (dsiClient != null)
                        {
                            // FindByvisitorid looks the row up by that key. A hit is updated in
                            // place, and a miss imports a new row built from the item, so repeated
                            // calls with the same visitor do not create duplicates.
                            row = ds.ChatSession.FindByvisitorid(dsiClient.visitorid);
                            if (row != null)
                            {
                                CheckData.ModifyModel<T>(row, item);
                            }
                            else
                            {
                                ds.ChatSession.ImportRow(CheckData.ModelToRow<T>(item));
                            }
                        }
                        break;
                    case "DummySessionItem":
                        // For this type the key is read through a TransferItem conversion, and
                        // sessionid decides between updating an existing TransferSession row and
                        // importing a new one.
                        TransferItem transfer = CheckData.ChangeType<TransferItem>(item);
                        if (transfer != null)
                        {
                            row = ds.TransferSession.FindBysessionid(transfer.sessionid);
                            if (row != null)
                            {
                                CheckData.ModifyModel<T>(row, item);
                            }
                            else
                            {
                                ds.TransferSession.ImportRow(CheckData.ModelToRow<T>(item));
                            }
                        }
                        break;
                    case "DummyCloudTaskItem":
                    
                        // Cloud tasks are keyed by id. The same find, then modify-or-import
                        // pattern applies to the CloudTask table.
                        DummyCloudTaskItem dct = CheckData.ChangeType<DummyCloudTaskItem>(item);
                        if (dct != null)
                        {
                            row = ds.CloudTask.FindByid(dct.id);
                            if (row != null)
                            {
                                CheckData.ModifyModel<T>(row, item);
                            }
                            else
                            {
                                ds.CloudTask.ImportRow(CheckData.ModelToRow<T>(item));
                            }
                        }
                        break;
                }

                // Committing right away keeps every row Unchanged, so later Select, Compute and
                // Rows.Count calls see only current data.
                if (ds.HasChanges()) ds.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("添加缓存信息出错：" + ex.ToString());
                return false;
            }
            finally { readWriteLock.ExitWriteLock(); }
        }

        /// <summary>
        /// 增加回话
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item">回话对象</param>
        /// <param name="isnew">是否是新增会话</param>
        /// <returns></returns>
        public static bool AddSessionCacheModel<T>(T item, ref bool isnew) where T : new() 
        {
            if (item == null) return false;
            readWriteLock.EnterWriteLock();
            try
            {
                string ModelType = typeof(T).Name;
               
                switch (ModelType)
                {
                    case "Client":
                        DummySessionItem dsiClient = CheckData.ChangeType<DummySessionItem>(item);
                        if (dsiClient != null)
                        {
                            DataRow row = ds.ChatSession.FindByvisitorid(dsiClient.visitorid);
                            if (row != null)
                            {
                                CheckData.ModifyModel<T>(row, item);
                            }
                            else
                            {
                                // Set only on the import branch. An update of an existing visitor
                                // row leaves isnew as the caller passed it.
                                isnew = true;
                                ds.ChatSession.ImportRow(CheckData.ModelToRow<T>(item));
                            }
                        }
                        break;
                }

                if (ds.HasChanges()) ds.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("添加缓存信息出错：" + ex.ToString());
                return false;
            }
            finally { readWriteLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Writes the item into ChatSession and returns the row's previous contents as a model. It
        /// returns default(T) when the visitor was not cached yet, when T is not Client, or on
        /// error. This lets a caller compare old and new values after a merge.
        /// </summary>
        public static T MergeSessionCacheModel<T>(T item) where T : new()
        {
            T model = default(T);
            if (item == null) return model;
            readWriteLock.EnterWriteLock();
            try
            {
                string ModelType = typeof(T).Name;
                switch (ModelType)
                {
                    case "Client":
                        DummySessionItem dsiClient = CheckData.ChangeType<DummySessionItem>(item);
                        if (dsiClient != null)
                        {
                            DataRow row = ds.ChatSession.FindByvisitorid(dsiClient.visitorid);
                            if (row != null)
                            {
                                // The snapshot is taken before ModifyModel. Reversing these two
                                // lines would return the already updated values.
                                model = CheckData.RowToModel<T>(row);
                                CheckData.ModifyModel<T>(row, item);
                            }
                            else
                            {
                                ds.ChatSession.ImportRow(CheckData.ModelToRow<T>(item));
                            }
                        }
                        break;
                }

                if (ds.HasChanges()) ds.AcceptChanges();
                return model;
            }
            catch(Exception ex)
            {
                LogHelper.Log("添加缓存信息出错：" + ex.ToString());
                return model;
            }
            finally { readWriteLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Client-only insert-or-update by visitorid without the isnew flag. Other type names
        /// change nothing and still return true.
        /// </summary>
        public static bool AddSessionCacheModel<T>(T item) where T : new()
        {
            if (item == null) return false;

            readWriteLock.EnterWriteLock();
            try
            {
                string ModelType = typeof(T).Name;
                switch (ModelType)
                {
                    case "Client":
                        DummySessionItem dsiClient = CheckData.ChangeType<DummySessionItem>(item);
                        if (dsiClient != null)
                        {
                            DataRow row = ds.ChatSession.FindByvisitorid(dsiClient.visitorid);
                            if (row != null)
                            {
                                CheckData.ModifyModel<T>(row, item);
                            }
                            else
                            {
                                ds.ChatSession.ImportRow(CheckData.ModelToRow<T>(item));
                            }
                        }
                        break;
                }

                if (ds.HasChanges()) ds.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("添加缓存信息出错：" + ex.ToString());
                return false;
            }
            finally { readWriteLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns the largest time value among matching rows: vlasttalktime for chat sessions,
        /// Ticks for transfer sessions. It returns 0 for an empty table, an unhandled type or an
        /// error.
        /// </summary>
        public static long GetMaxTicks<T>(string where = null) where T : new()
        {
            long ticks = 0;
            readWriteLock.EnterReadLock();
            try
            {
                string ModelType = typeof(T).Name;
                switch (ModelType)
                {
                    case "Client":
                        if (ds.ChatSession == null || ds.ChatSession.Rows.Count == 0) return ticks;
                        // DataTable.Compute gives DBNull when no row matches the filter, so the
                        // result for that case is whatever CheckData.Check_Long makes of DBNull.
                        ticks = CheckData.Check_Long(ds.ChatSession.Compute("Max(vlasttalktime)",where));
                        break;
                    case "VisitorItem":
                        if (ds.ChatSession == null || ds.ChatSession.Rows.Count == 0) return ticks;
                        ticks = CheckData.Check_Long(ds.ChatSession.Compute("Max(vlasttalktime)", where));
                        break;
                    case "DummySessionItem":
                        if (ds.TransferSession == null || ds.TransferSession.Rows.Count == 0) return ticks;
                        ticks = CheckData.Check_Long(ds.TransferSession.Compute("Max(Ticks)", where));
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取缓存列表最新时间出错：" + ex.ToString());
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
            return ticks;
        }

        /// <summary>
        /// 更新满足条件的缓存行
        /// </summary>
        /// <typeparam name="T">执行对象</typeparam>
        /// <param name="dicData">要更新的列名和值</param>
        /// <param name="where">筛选条件</param>
        /// <returns></returns>
        public static bool UpdateCacheModel<T>(Dictionary<string, object> dicData, string where = null) where T : new()
        {
            readWriteLock.EnterWriteLock();
            try
            {
                string ModelType = typeof(T).Name;
                switch (ModelType)
                {
                    case "Client":
                        DataColumnCollection dcc = ds.ChatSession.Columns;
                        DataRow[] Clientdrs = ds.ChatSession.Select(where);

                        // Returning false here also exits before AcceptChanges, which is harmless
                        // because nothing has been changed yet.
                        if (Clientdrs == null || Clientdrs.Length == 0) return false;
                        foreach (DataRow drValue in Clientdrs)
                        {
                            for (int i = 0; i < dcc.Count; i++)
                            {
                                object outObj = "";
                                // The loop runs over the table's columns and probes the dictionary
                                // for each one, so the cost is rows × columns, however many
                                // entries dicData holds.
                                if (dicData.TryGetValue(dcc[i].ColumnName, out outObj))
                                {
                                    // Assigning a value whose type does not fit the column throws.
                                    // The catch then logs it and returns false, and rows updated
                                    // before the failure keep their new values.
                                    drValue[dcc[i].ColumnName] = outObj;
                                }
                            }
                        }
                        break;
                    case "VisitorItem":
                         dcc = ds.ChatSession.Columns;
                        DataRow[] vitorItemdrs = ds.ChatSession.Select(where);

                        if (vitorItemdrs == null || vitorItemdrs.Length == 0) return false;
                        foreach (DataRow drValue in vitorItemdrs)
                        {
                            for (int i = 0; i < dcc.Count; i++)
                            {
                                object outObj = "";
                                if (dicData.TryGetValue(dcc[i].ColumnName, out outObj))
                                {
                                    drValue[dcc[i].ColumnName] = outObj;
                                }
                            }
                        }
                        break;
                    // SessionItem updates go to TransferSession, the same table that GetCacheModel
                    // and GetCacheList read for that type.
                    case "SessionItem":
                        dcc = ds.TransferSession.Columns;
                        DataRow[] sessionDrs = ds.TransferSession.Select(where);

                        if (sessionDrs == null || sessionDrs.Length == 0) return false;
                        foreach (DataRow drValue in sessionDrs)
                        {
                            for (int i = 0; i < dcc.Count; i++)
                            {
                                object outObj = "";
                                if (dicData.TryGetValue(dcc[i].ColumnName, out outObj))
                                {
                                    drValue[dcc[i].ColumnName] = outObj;
                                }
                            }
                        }
                        break;
                    
                    case "DummyCloudTaskItem":
                        dcc = ds.CloudTask.Columns;
                        DataRow[] cloudTaskDrs = ds.CloudTask.Select(where);

                        if (cloudTaskDrs == null || cloudTaskDrs.Length == 0) return false;
                        foreach (DataRow drValue in cloudTaskDrs)
                        {
                            for (int i = 0; i < dcc.Count; i++)
                            {
                                object outObj = "";
                                if (dicData.TryGetValue(dcc[i].ColumnName, out outObj))
                                {
                                    drValue[dcc[i].ColumnName] = outObj;
                                }
                            }
                        }
                        break;
                }

                // AcceptChanges commits all edits made in the loop at once, leaving no pending row
                // versions behind.
                if (ds.HasChanges()) ds.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("更新缓存信息出错：" + ex.ToString());
                return false;
            }
            finally { readWriteLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Returns a new list of models for the matching rows in orderby order. The result is never
        /// null: it is an empty list for an empty table, an unmatched filter, an unhandled type or
        /// an error.
        /// </summary>
        public static List<T> GetCacheList<T>(string where = null, string orderby = "") where T : new()
        {
            List<T> list = new List<T>();
            readWriteLock.EnterReadLock();
            try
            {
                string ModelType = typeof(T).Name;
                switch (ModelType)
                {
                    case "Client":
                        if (ds.ChatSession == null || ds.ChatSession.Rows.Count == 0) return list;
                        list = ConvertHelper<T>.RowsToList(ds.ChatSession.Select(where, orderby));
                        break;
                    case "SessionItem":
                    case "DummySessionItem":
                        if (ds.TransferSession == null || ds.TransferSession.Rows.Count == 0)
                            return list;
                        list = ConvertHelper<T>.RowsToList(ds.TransferSession.Select(where, orderby));
                        break;
                    case "VisitorItem":
                        if (ds.ChatSession == null || ds.ChatSession.Rows.Count == 0) return list;
                        list = ConvertHelper<T>.RowsToList(ds.ChatSession.Select(where, orderby));
                        break;

                    case "DummyCloudTaskItem":
                        if (ds.CloudTask == null || ds.CloudTask.Rows.Count == 0) return list;
                        list = ConvertHelper<T>.RowsToList(ds.CloudTask.Select(where, orderby));
                        break;
                    default:
                        // A type name obtained from the resource lookup is also read from
                        // ChatSession. Any other name leaves the list empty.
                        if (ModelType == StringTable.ResourceLookup.GDW0hjWIw4Y(65098))
                        {
                            if (ds.ChatSession == null || ds.ChatSession.Rows.Count == 0) return list;
                            list = ConvertHelper<T>.RowsToList(ds.ChatSession.Select(where, orderby));
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取缓存列表出错：" + ex.ToString());
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
            return list;
        }

        /// <summary>
        /// Deletes every row matching the filter and returns true. It returns false when nothing
        /// matches or on error, and a null where deletes the whole table for that type.
        /// </summary>
        public static bool RemoveCacheModel<T>(string where = null) where T : new()
        {
            readWriteLock.EnterWriteLock();
            try
            {
                string ModelType = typeof(T).Name;
                switch (ModelType)
                {
                    case "Client":
                        DataColumnCollection dcc = ds.ChatSession.Columns;
                        DataRow[] Clientdrs = ds.ChatSession.Select(where);
                        if (Clientdrs == null || Clientdrs.Length == 0) return false;
                        for (int i = 0; i < Clientdrs.Length; i++)
                            Clientdrs[i].Delete();
                        break;
                    case "DummySessionItem":
                        dcc = ds.TransferSession.Columns;
                        DataRow[] TransferSessiondrs = ds.TransferSession.Select(where);
                        if (TransferSessiondrs == null || TransferSessiondrs.Length == 0) return false;
                        for (int i = 0; i < TransferSessiondrs.Length; i++)
                            TransferSessiondrs[i].Delete();
                        break;

                    case "DummyCloudTaskItem":
                        dcc = ds.CloudTask.Columns;
                        DataRow[] cloudTaskDrs = ds.CloudTask.Select(where);
                        if (cloudTaskDrs == null || cloudTaskDrs.Length == 0) return false;
                        for (int i = 0; i < cloudTaskDrs.Length; i++)
                            cloudTaskDrs[i].Delete();
                        break;
                }
                if (ds.HasChanges()) ds.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("移除缓存信息出错：" + ex.ToString());
                return false;
            }
            finally { readWriteLock.ExitWriteLock(); }
        }

        /// <summary>
        /// Counts matching rows by their id column, only for DummySessionItem (TransferSession) and
        /// VisitorItem (ChatSession). Every other type, an empty table or an error yields 0.
        /// </summary>
        public static int GetCacheCount<T>(string where = null) where T : new()
        {
            int count = 0;
            readWriteLock.EnterReadLock();
            try
            {
                string ModelType = typeof(T).Name;
                switch (ModelType)
                {
                    case "DummySessionItem":
                        if (ds.TransferSession == null || ds.TransferSession.Rows.Count == 0)
                            return count;
                        // Count(id) counts rows whose id is not null, so with a non-null key it
                        // equals the number of rows matching the filter.
                        count = CheckData.Check_Int(ds.TransferSession.Compute("Count(id)", where));
                        break;
                    case "VisitorItem":
                        if (ds.ChatSession == null || ds.ChatSession.Rows.Count == 0) return count;
                        count = CheckData.Check_Int(ds.ChatSession.Compute("Count(id)", where));
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取缓存列表出错：" + ex.ToString());
            }
            finally
            {
                readWriteLock.ExitReadLock();
            }
            return count;
        }

        /// <summary>
        /// Removes chat sessions whose last talk time is earlier than timeout, together with their
        /// transfer-session rows and the related message and track caches. It returns the distinct
        /// vipuid values of the removed sessions.
        /// </summary>
        public static List<string> ClearTimeoutSessions(DateTime timeout)
        {
            List<string> list = new List<string>();
            readWriteLock.EnterWriteLock();
            try
            {
                // The filter compares against DateTime.ToString output embedded in quotes, so the
                // comparison depends on how the DataTable expression parser reads that text in the
                // current culture. Rows come newest first.
                DataRow[] drs = ds.ChatSession.Select("vlasttalktime<'" + timeout.ToString() + "'", "vlasttalktime desc");
                if (drs.Length == 0) return list;
                long vistoruid = 0;
                String vipuid = string.Empty;
                for (int i = 0; i < drs.Length; i++)
                {
                    // Both fields are read before the row is deleted. Reading a column of a row
                    // already marked Deleted throws DeletedRowInaccessibleException.
                    vistoruid = CheckData.Check_Long(drs[i]["vistoruid"]);
                    vipuid = CheckData.Check_String(drs[i]["vipuid"]);
                    // One vipuid can own several timed-out visitor rows, so the Contains check
                    // keeps each vipuid once. For example, rows (1, "a"), (2, "a") and (3, "b")
                    // return ["a", "b"].
                    if (!list.Contains(vipuid))
                    {
                        list.Add(vipuid);
                    }
                    drs[i].Delete();

                    // These calls run while this class's write lock is still held, so neither may
                    // call back into a SessionCacheManager method that takes the lock.
                    MessageCacheManager.ClearMessages(vistoruid, vipuid);
                    TrackCacheManager.ClearTracks(vistoruid, vipuid);


                    // Transfer rows are matched on both vistoruid and the quoted vipuid, so only
                    // that visitor's rows for that vipuid are removed. A vipuid containing a quote
                    // character would break this filter text and fall into the catch.
                    DataRow[] transferDrs = ds.TransferSession.Select("vistoruid=" + vistoruid + " and vipuid='" + vipuid + "'");
                    for (int j = 0; j < transferDrs.Length; j++)
                    {
                        transferDrs[j].Delete();
                    }
                }



                // One AcceptChanges commits every deletion at once. If an exception stops the loop
                // earlier, the deletions made so far stay pending and are not committed here.
                if (ds.HasChanges()) ds.AcceptChanges();
            }
            catch (Exception ex)
            {
                LogHelper.Log("清理在线会话超时出错：" + ex.ToString());
            }
            finally { readWriteLock.ExitWriteLock(); }
            return list;
        }

        #endregion
    }
}
