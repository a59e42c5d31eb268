/*
 * Keeps a process-wide, in-memory cache of customer records in the CRM table of one typed DataSet,
 * guarded by a single reader-writer lock. Read methods take the read lock, filter the table with a
 * DataTable.Select expression and turn the matching rows into models. Write methods take the write
 * lock, change rows and then call AcceptChanges, so the cache is left with no pending row states.
 * Work is done only when typeof(T).Name equals SysDefine.StringCustomItemList; for any other type
 * the methods return default, empty or true without touching the table. The GetCustomItem
 * overloads check the cache first, fall back to SynchCommonData.GetCrmItem, and cache what they
 * find; errors are logged and swallowed rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.DS;
using WCClient.Code.Models;

namespace WCClient.Code
{
    /// <summary>
    /// 缓存管理，方便查询
    /// </summary>
    public class CRMCacheManager
    {
        /// <summary>
        /// Shared by every method. ReaderWriterLockSlim created this way does not allow recursion,
        /// so a method must not call another locking method while it still holds the lock;
        /// GetCustomItem calls GetCacheModel and AddCacheModel one after the other, never nested.
        /// </summary>
        private static System.Threading.ReaderWriterLockSlim accessLock;

        /// <summary>
        /// 联系人缓存
        /// </summary>
        private static DSCRMCache dsCache;

        /// <summary>
        /// 功能说明:静态构造函数
        /// 创建日期:2014.03.05
        /// </summary>
        static CRMCacheManager()
        {
            // The static constructor runs once before first use, so every method can rely on both
            // fields being non-null.
            accessLock = new System.Threading.ReaderWriterLockSlim();
            dsCache = new DSCRMCache();
        }

        /// <summary>
        /// 清空缓存内容
        /// </summary>
        public static void Clear()
        {
            try
            {
                accessLock.EnterWriteLock();

                if (dsCache != null)
                {
                    // Removes all rows; AcceptChanges then discards the resulting deleted-row
                    // states so the table is really empty.
                    dsCache.Clear();
                    dsCache.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("清空缓存内容异常。" + ex.ToString());
            }
            finally
            {
                accessLock.ExitWriteLock(); ;
            }
        }

        /// <summary>
        /// 功能说明:获取实体对象。
        /// 创建日期:2014.01.07
        /// 日    期:2014.03.12 优化
        /// 返 回 值:泛型类
        /// 参数说明:
        ///          where:条件
        ///          orderby：排序
        /// </summary>
        public static T GetCacheModel<T>(string where = null, string orderby = "") where T : new()
        {
            T model = default(T);
            // The lock is taken before the try, so the finally that releases it runs only once the
            // lock is held.
            accessLock.EnterReadLock();

            try
            {
                var typeCaption = typeof(T).Name;


                // Types are matched by simple class name only, so any other model type skips the
                // table and gets default(T).
                if (typeCaption == SysDefine.StringCustomItemList)
                {
                    if (null == dsCache.CRM || dsCache.CRM.Rows.Count == 0)
                        return model;
                   
                    // A null where selects all rows and an empty orderby keeps the table's own
                    // order. The return inside try still runs the finally and releases the read
                    // lock.
                    model = CheckData.RowsToModel<T>(dsCache.CRM.Select(where, orderby));                
                    return model;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("异常:获取实体对象。" + ex.ToString());
            }
            finally
            {
                accessLock.ExitReadLock(); ;
            }

            return model;

        }

        /// <summary>
        /// 新增缓存类
        /// </summary>
        public static bool AddCacheModel<T>(T item) where T : new()
        {
            // Checked before taking the lock, so a null item returns false without blocking
            // writers.
            if (null == item)
                return false;

            accessLock.EnterWriteLock();

            try
            {
                DataRow customRow = null;
                var typeCaption = typeof(T).Name;
                if (typeCaption == SysDefine.StringCustomItemList)
                {
                    CustomItem c = CheckData.ChangeType<CustomItem>(item);
                    // FindBy on a typed table looks up by primary key, so each customid exists at
                    // most once: a match is updated in place, otherwise a new row is imported.
                    customRow = dsCache.CRM.FindBycustomid(c.customid);
                    if (null != customRow)
                    {
                        CheckData.ModifyModel<T>(customRow, item);
                    }
                    else
                    {
                        dsCache.CRM.ImportRow(CheckData.ModelToRow<CustomItem>(c));
                    }

                }
                // Commits the insert or update so later Select calls see plain unchanged rows.
                if (dsCache.HasChanges())
                    dsCache.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("异常:新增缓存类。" + ex.ToString());
                return false;
            }
            finally
            {
                accessLock.ExitWriteLock();
            }

        }

        /// <summary>
        /// 更新缓存对象的内容
        /// </summary>
        /// <returns></returns>
        public static bool UpdateCacheModel<T>(Dictionary<string, object> dicData, string where = null) where T : new()
        {
            // Returns false when the filter matches no row; returns true after updating, and also
            // true for unhandled types.
            accessLock.EnterWriteLock();
            try
            {
                var typeCaption = typeof(T).Name;
                if (typeCaption == SysDefine.StringCustomItemList)
                {
                    DataColumnCollection dcs = dsCache.CRM.Columns;
                    // A null where selects every row, so all cached customers are updated.
                    var s = dsCache.CRM.Select(where);
                    if (null == s || s.Length == 0)
                        return false;

                    foreach (var row in s)
                    {
                        // Only columns whose name is a key in dicData are written; other columns
                        // keep their values and keys with no matching column are ignored. Example:
                        // {"name":"A","foo":1} sets name to "A" on each matched row and ignores
                        // foo.
                        for (int i = 0; i < dcs.Count; i++)
                        {
                            object newValue = "";
                            if (dicData.TryGetValue(dcs[i].ColumnName, out newValue))
                            {
                                row[dcs[i].ColumnName] = newValue;
                            }
                        }
                    }
                }

                if (dsCache.HasChanges())
                    dsCache.AcceptChanges();
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("错误：更新缓存对象的内容" + ex.ToString());
                return false;
            }
            finally
            {
                accessLock.ExitWriteLock(); ;
            }

        }

        /// <summary>
        /// 功能说明:获取缓存内实体对象集合
        /// 创建日期:2014.03.05
        /// 返 回 值:泛型类
        /// 参数说明:
        ///          where:条件
        ///          orderby：排序
        /// </summary>
        public static List<T> GetCacheList<T>(string where = null, string orderby = "") where T : new()
        {
            // Starts empty, so callers get an empty list when the table has no rows or when an
            // exception is logged.
            List<T> lstModels = new List<T>();
            accessLock.EnterReadLock();
            try
            {
                var typeCaption = typeof(T).Name;

                if (typeCaption == SysDefine.StringCustomItemList)
                {
                    if (null == dsCache.CRM || dsCache.CRM.Rows.Count == 0)
                        return lstModels;

                    lstModels = ConvertHelper<T>.RowsToList(dsCache.CRM.Select(where, orderby));                                     
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取缓存内实体对象集合。" + ex.ToString());
            }
            finally
            {
                accessLock.ExitReadLock();
            }

            return lstModels;

        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted DataTable filter literal,
        /// e.g. O'Neil becomes O''Neil; null is passed through as null.
        /// </summary>
        private static string EscapeFilterValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Looks the visitor up in the cache, then in SynchCommonData.GetCrmItem, and finally
        /// builds a new record; whatever was found or built after a cache miss is added to the
        /// cache.
        /// </summary>
        public static CustomItem GetCustomItem(SessionItem session)
        {
            CustomItem item = null;
            try
            {
                string customid = session.visitorid;
                item = GetCacheModel<CustomItem>("customid='" + EscapeFilterValue(customid) + "'", "");
                // Remembers the cache miss before item is reassigned, so only records that were
                // not already cached are added.
                bool bNew = item == null;
                if (item == null)
                {
                    bool isbook;
                    item = SynchCommonData.GetCrmItem(session.visitorid, out isbook);
                    // When isbook is set, the record from GetCrmItem is returned as is and is not
                    // cached.
                    if (isbook)
                        return item;
                    if (item == null)
                    {
                        item = new CustomItem();
                        item.customid = session.visitorid;
                        // Uses the nickname when it is non-empty, otherwise the visitor name.
                        item.name = string.IsNullOrEmpty(session.nickname) ? session.visitorname : session.nickname;
                        item.createtime = item.updatetime = DateTime.Now;
                    }
                }
                if (bNew)
                {
                    AddCacheModel<CustomItem>(item);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("CRMCacheManager.GetCustomItem" + ex.ToString());
            }
            // After a logged exception this returns whatever item held at that point, which may be
            // null.
            return item;
        }
        /// <summary>
        /// Same lookup as the SessionItem overload, reading visitorid, nickname and visitorname
        /// from an HSessionItem.
        /// </summary>
        public static CustomItem GetCustomItem(HSessionItem session)
        {
            CustomItem item = null;
            try
            {
                string customid = session.visitorid;
                item = GetCacheModel<CustomItem>("customid='" + EscapeFilterValue(customid) + "'", "");
                bool bNew = item == null;
                if (item == null)
                {
                    bool isbook;
                    item = SynchCommonData.GetCrmItem(session.visitorid, out isbook);
                    if (isbook)
                        return item;
                    if (item == null)
                    {
                        item = new CustomItem();
                        item.customid = session.visitorid;
                        item.name = string.IsNullOrEmpty(session.nickname) ? session.visitorname : session.nickname;
                        item.createtime = item.updatetime = DateTime.Now;
                    }
                }
                if (bNew)
                {
                    AddCacheModel<CustomItem>(item);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("CRMCacheManager.GetCustomItem" + ex.ToString());
            }
            return item;
        }

        /// <summary>
        /// Same lookup order, but the id and the name for a newly built record come from the
        /// caller.
        /// </summary>
        public static CustomItem GetCustomItem(string customid, string name)
        {
            CustomItem item = null;
            try
            {
                item = GetCacheModel<CustomItem>("customid='" + EscapeFilterValue(customid) + "'", "");
                bool bNew = item == null;

                if (item == null)
                {
                    bool isbook;
                    item = SynchCommonData.GetCrmItem(customid, out isbook);
                    if (isbook)
                        return item;
                    if (item == null)
                    {
                        item = new CustomItem();
                        item.customid = customid;
                        item.name = name;
                        item.createtime = item.updatetime = DateTime.Now;
                    }
                }
                if (bNew)
                {
                    AddCacheModel<CustomItem>(item);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("CRMCacheManager.GetCustomItem" + ex.ToString());
            }
            return item;
        }

        /// <summary>
        /// Unlike the other overloads, this returns null when neither the cache nor GetCrmItem has
        /// the customer and never builds a new record.
        /// </summary>
        public static CustomItem GetCustomItem(string customid)
        {
            CustomItem item = null;
            try
            {
                item = GetCacheModel<CustomItem>("customid='" + EscapeFilterValue(customid) + "'", "");
                bool bNew = item == null;
                if (item == null)
                {
                    bool isbook;
                    item = SynchCommonData.GetCrmItem(customid, out isbook);
                    if (isbook)
                        return item;
                    if (null == item)
                        return null;
                    // Only a record found by GetCrmItem with isbook false is cached here.
                    AddCacheModel<CustomItem>(item);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("CRMCacheManager.GetCustomItem" + ex.ToString());
            }
            return item;
        }

    }
}
