/*
 * Keeps operator, role and group records in one shared typed DataSet held in memory, guarded by a
 * single reader-writer lock so that many lookups can run at once while updates, inserts and Clear
 * run alone. Callers choose the table through the generic type argument: each method switches on
 * the type's simple name, and a name it does not list is passed over. Reads filter and sort rows
 * with DataTable.Select expressions and turn them into model objects through ConvertHelper or
 * CheckData. Writes change rows in place or upsert them by primary key, then call AcceptChanges so
 * the cache holds no pending row states.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.DS;
using WCClient.Code.Models;

namespace WCClient.Code
{
    /// <summary>
    /// Description:业务类模块数据本地缓存管理
    /// </summary>
    public class OperatorCacheManager
    {
        /// <summary>
        /// 读写锁对象
        /// </summary>
        private static ReaderWriterLockSlim rwLock = null;

        /// <summary>
        /// 缓存的数据类型
        /// </summary>
        private static DSOperatorCache cacheDs = null;

        /// <summary>
        /// Runs once before any static member is used, so the lock and the DataSet exist before the
        /// first call; the shown code never assigns these fields again.
        /// </summary>
        static OperatorCacheManager()
        {
            rwLock = new ReaderWriterLockSlim();
            cacheDs = new DSOperatorCache();
        }

        /// <summary>
        /// 清除缓存数据
        /// </summary>
        public static void Clear()
        {
            // A failure while clearing is only logged, so Clear never throws to its caller.
            try
            {
                rwLock.EnterWriteLock();
                if (cacheDs != null)
                {
                    cacheDs.Clear();
                    // AcceptChanges after Clear leaves no pending deletions behind, so a later
                    // HasChanges check sees only new edits.
                    cacheDs.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("清空用户缓存失败：" + ex.ToString());
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }
        #region 缓存用户表
        /// <summary>
        /// 更新缓存数据—修改
        /// </summary>
        /// <typeparam name="T">类型名称</typeparam>
        /// <param name="dicData">修改的字段字典</param>
        public static bool UpdateCacheModel<T>(Dictionary<string, object> dicData, string where = null) where T : new()
        {
            // The lock is taken before the try, so the finally block releases it only after it has
            // been acquired.
            rwLock.EnterWriteLock();
            try
            {
                string modelName = typeof(T).Name;
                // Only DummyOperatorItem and OperatorItem change data here, and both edit the
                // Operators table; any other type name falls through and still returns true.
                switch (modelName)
                {
                    case "DummyOperatorItem":
                        {
                            var columns = cacheDs.Operators.Columns;
                            // A null where makes Select return every row, so the update then
                            // applies to all operators; if nothing matches, the method returns
                            // false and the finally block still releases the lock.
                            var dr = cacheDs.Operators.Select(where);
                            if (dr == null || dr.Length == 0) return false;
                            foreach (var itemDr in dr)
                            {
                                // Each column whose name appears as a key in dicData gets that
                                // value, and keys that match no column are ignored; for example, a
                                // dictionary with a matching column key and one unknown key
                                // changes only that one column on every selected row.
                                for (int j = 0; j < columns.Count; j++)
                                {
                                    object value = "";
                                    if (dicData.TryGetValue(columns[j].ColumnName, out value))
                                    {
                                        // A value the column cannot hold throws here; it is caught
                                        // below and logged, and rows already changed keep their
                                        // new values.
                                        itemDr[columns[j].ColumnName] = value;
                                    }
                                }
                            }
                        }; break;
                    case "OperatorItem":
                        {
                            var columns = cacheDs.Operators.Columns;
                            var dr = cacheDs.Operators.Select(where);
                            if (dr == null || dr.Length == 0) return false;
                            foreach (var itemDr in dr)
                            {
                                for (int j = 0; j < columns.Count; j++)
                                {
                                    object value = "";
                                    if (dicData.TryGetValue(columns[j].ColumnName, out value))
                                    {
                                        itemDr[columns[j].ColumnName] = value;
                                    }
                                }
                            }
                        }; break;
                    default:break;
                }
                // Commits the edits so the changed rows read back as unchanged current data.
                if (cacheDs.HasChanges()) cacheDs.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("【UpdateCacheModel】更新用户缓存数据失败：" + ex.ToString());
                // Errors are logged and reported as false rather than thrown.
                return false;
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 获取缓存的操作员列表
        /// </summary>
        /// <param name="where">查询条件</param>
        /// <param name="orderby">排序方式</param>
        /// <returns>操作员集合</returns>
        public static List<T> GetCacheList<T>(string where = null, string orderby = "") where T : new()
        {
            // The list is created before the lock, so early returns, unknown types and failures
            // all give the caller an empty list and never null.
            List<T> list = new List<T>();
            rwLock.EnterReadLock();
            try
            {
                string modelName = typeof(T).Name;
                // Four operator-shaped types read the Operators table, RoleItem reads
                // OperatorRoles and OperatorGroupItem reads OperatorGroups; each returns early
                // when its table is empty.
                switch (modelName)
                {
                    case "DummyOperatorItem":
                        {
                            if (cacheDs.Operators == null || cacheDs.Operators.Rows.Count == 0) return list;
                            // Select takes a filter and a sort expression; with where null and
                            // orderby empty it returns all rows in the table's own order, and an
                            // expression such as "operatorid DESC" sorts them.
                            list = ConvertHelper<T>.RowsToList(cacheDs.Operators.Select(where, orderby));
                        }; break;
                    case "OperatorItem":
                        {
                            if (cacheDs.Operators == null || cacheDs.Operators.Rows.Count == 0) return list;
                            list = ConvertHelper<T>.RowsToList(cacheDs.Operators.Select(where, orderby));
                        }; break;
                    case "RoleItem":
                        {
                            if (cacheDs.OperatorRoles == null || cacheDs.OperatorRoles.Rows.Count == 0) return list;
                            list = ConvertHelper<T>.RowsToList(cacheDs.OperatorRoles.Select(where, orderby));
                        }; break;
                    case "OperatorGroupItem":
                        {
                            if (cacheDs.OperatorGroups == null || cacheDs.OperatorGroups.Rows.Count == 0) return list;
                            list = ConvertHelper<T>.RowsToList(cacheDs.OperatorGroups.Select(where, orderby));
                        }; break;
                    case "OperatorBaseInfo":
                        {
                            if (cacheDs.Operators == null || cacheDs.Operators.Rows.Count == 0) return list;
                            list = ConvertHelper<T>.RowsToList(cacheDs.Operators.Select(where, orderby));
                        }; break;
                    case "SimpleOperatorItem":
                        {
                            if (cacheDs.Operators == null || cacheDs.Operators.Rows.Count == 0) return list;
                            list = ConvertHelper<T>.RowsToList(cacheDs.Operators.Select(where, orderby));
                        }; break;
                    default: break;
                }
            }
            catch (Exception ex)
            {
                // An exception is logged and not rethrown; because list is only assigned after the
                // conversion finishes, the caller then receives the empty list.
                LogHelper.Log("【GetCacheList】加载用户缓存数据失败：" + ex.ToString());
            }
            finally
            {
                rwLock.ExitReadLock();
            }
            return list;
        }

        /// <summary>
        /// 获取缓存的操作员列表，排序置顶登录用户
        /// </summary>
        /// <returns>操作员集合</returns>
        public static List<SimpleOperatorItem> GetOperators()
        {
            // Reads every operator with no filter or sort.
            List<SimpleOperatorItem> list = GetCacheList<SimpleOperatorItem>();
            // 置顶当前登录的用户，方便工作人员切换操作员时使用
            int index = -1;
            // Finds the first entry whose operatorid equals Config.OperatorID.
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].operatorid == Config.OperatorID)
                {
                    index = i;
                    break;
                }
            }
            // Moves that entry to the front and keeps the rest in order: with A, B, C where C is
            // the logged-in operator, the result is C, A, B. If no entry matches, the list comes
            // back unchanged.
            if (index > -1)
            {
                var temp = list[index];
                list.RemoveAt(index);
                list.Insert(0, temp);
            }
            return list;
        }

        /// <summary>
        /// 获取缓存的用户实体
        /// </summary>
        /// <param name="where">查询条件</param>
        /// <param name="orderby">排序方式</param>
        /// <returns>用户实体</returns>
        public static T GetCacheModel<T>(string where = null, string orderby = "") where T : new()
        {
            // default(T) is returned when the table is empty, the type name is not handled, or an
            // error occurs, so reference types come back as null.
            T item = default(T);
            rwLock.EnterReadLock();
            try
            {
                string modelName = typeof(T).Name;
                switch (modelName)
                {
                    case "DummyOperatorItem":
                        {
                            if (cacheDs.Operators == null || cacheDs.Operators.Rows.Count == 0) return item;
                            // The whole array of matching rows is handed to CheckData.RowsToModel,
                            // which builds the single model that is returned.
                            item = CheckData.RowsToModel<T>(cacheDs.Operators.Select(where, orderby));
                        }; break;
                    case "OperatorItem":
                        {
                            if (cacheDs.Operators == null || cacheDs.Operators.Rows.Count == 0) return item;
                            item = CheckData.RowsToModel<T>(cacheDs.Operators.Select(where, orderby));
                        }; break;
                    case "RoleItem":
                        {
                            if (cacheDs.OperatorRoles == null || cacheDs.OperatorRoles.Rows.Count == 0) return item;
                            item = CheckData.RowsToModel<T>(cacheDs.OperatorRoles.Select(where, orderby));
                        }; break;
                    case "OperatorGroupItem":
                        {
                            if (cacheDs.OperatorGroups == null || cacheDs.OperatorGroups.Rows.Count == 0) return item;
                            item = CheckData.RowsToModel<T>(cacheDs.OperatorGroups.Select(where, orderby));
                        }; break;
                    case "OperatorBaseInfo":
                        {
                            if (cacheDs.Operators == null || cacheDs.Operators.Rows.Count == 0) return item;
                            item = CheckData.RowsToModel<T>(cacheDs.Operators.Select(where, orderby));
                        }; break;
                    case "SimpleOperatorItem":
                        {
                            if (cacheDs.Operators == null || cacheDs.Operators.Rows.Count == 0) return item;
                            item = CheckData.RowsToModel<T>(cacheDs.Operators.Select(where, orderby));
                        }; break;
                    default: break;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and the default value returned, as in GetCacheList.
                LogHelper.Log("【GetCacheModel】加载用户缓存数据失败：" + ex.ToString());
            }
            finally
            {
                rwLock.ExitReadLock();
            }
            return item;
        }

        /// <summary>
        /// 更新缓存数据
        /// </summary>
        /// <typeparam name="T">类型名称</typeparam>
        /// <param name="item">用户对象</param>
        /// <returns>缓存结果</returns>
        public static bool AddCacheModel<T>(T item) where T : new()
        {
            // A null item returns false without taking the lock.
            if (item == null) return false;
            rwLock.EnterWriteLock();
            try
            {
                string modelName = typeof(T).Name;
                // Handles DummyOperatorItem, RoleItem, OperatorGroupItem and OperatorBaseInfo;
                // OperatorItem and SimpleOperatorItem are not listed here, so adding them returns
                // true with nothing cached.
                switch (modelName)
                {
                    case "DummyOperatorItem":
                        {
                            // The item is converted to the concrete type only to read its key; a
                            // null conversion skips the item.
                            var temp = CheckData.ChangeType<DummyOperatorItem>(item);
                            if (temp != null)
                            {
                                // Upsert by primary key: an existing operator row is updated in
                                // place from the item, otherwise a new row built from the item is
                                // imported, so adding the same operatorid twice leaves one row.
                                var row = cacheDs.Operators.FindByoperatorid(temp.operatorid);
                                if (row != null)
                                {
                                    CheckData.ModifyModel<T>(row, item);
                                }
                                else
                                {
                                    cacheDs.Operators.ImportRow(CheckData.ModelToRow<T>(item));
                                }
                            }
                        }; break;
                    case "RoleItem":
                        {
                            var temp = CheckData.ChangeType<RoleItem>(item);
                            if (temp != null)
                            {
                                var row = cacheDs.OperatorRoles.FindByroleid(temp.roleid);
                                if (row != null)
                                {
                                    CheckData.ModifyModel<T>(row, item);
                                }
                                else
                                {
                                    cacheDs.OperatorRoles.ImportRow(CheckData.ModelToRow<T>(item));
                                }
                            }
                        }; break;
                    case "OperatorGroupItem":
                        {
                            var temp = CheckData.ChangeType<OperatorGroupItem>(item);
                            if (temp != null)
                            {
                                var row = cacheDs.OperatorGroups.FindBygroupid(temp.groupid);
                                if (row != null)
                                {
                                    CheckData.ModifyModel<T>(row, item);
                                }
                                else
                                {
                                    cacheDs.OperatorGroups.ImportRow(CheckData.ModelToRow<T>(item));
                                }
                            }
                        }; break;
                    case "OperatorBaseInfo":
                        {
                            var temp = CheckData.ChangeType<OperatorBaseInfo>(item);
                            if (temp != null)
                            {
                                var row = cacheDs.Operators.FindByoperatorid(temp.operatorid);
                                if (row != null)
                                {
                                    CheckData.ModifyModel<T>(row, item);
                                }
                                else
                                {
                                    cacheDs.Operators.ImportRow(CheckData.ModelToRow<T>(item));
                                }
                            }
                        }; break;
                    default: break;
                }
                // Commits the inserts and edits so later reads and HasChanges checks start from a
                // clean state.
                if (cacheDs.HasChanges()) cacheDs.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, failures here reach the caller; the finally block
                // still releases the write lock.
                throw ex;
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 增加一组操作员到缓存
        /// </summary>
        /// <param name="list">待缓存的操作员集合</param>
        public static void AddListToCache<T>(List<T> list) where T : new()
        {
            // A null or empty list does nothing.
            if (list == null || list.Count == 0) return;
            foreach (var item in list)
            {
                // Each item takes and releases the write lock on its own, so readers can see a
                // list that is only partly added, and an exception from one item stops the loop
                // while earlier items stay cached; the bool result is not checked.
                AddCacheModel(item);
            }
        }
        #endregion
    }
}
