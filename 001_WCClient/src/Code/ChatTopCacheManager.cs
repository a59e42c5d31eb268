/*
 * Keeps an in-process, static copy of chat-top (pinned visitor) items in a typed DataSet, loaded
 * once from the data layer and shared by all callers through one ReaderWriterLockSlim. The
 * SetChatTop and CancelChatTop methods write to the database first and touch the cache only when
 * that write reports success, so the cache follows the stored state. SetCacheModel,
 * RemoveCacheModel and GetCacheModel work on the cached table directly, each under the lock. Init
 * must run while the write lock is held.
 */
using System;
using System.Linq;
using System.Data;
using WCClient.Code.Common;
using System.Threading;

namespace WCClient.Code
{
    public class ChatTopCacheManager
    {
        /// <summary>
        /// Shared by every caller; null means not loaded yet, and Init fills it on the first read
        /// or write that needs it.
        /// </summary>
        private static DS.DSChatTopCache _dataset= null;
        private static ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();
        /// <summary>
        /// 清除缓存
        /// </summary>
        public static void Clear()
        {
            try
            {
                rwLock.EnterWriteLock();
                if (_dataset != null)
                {
                    // Rows are emptied but the instance is kept, so Init will not reload from the
                    // database later; reads then return null until rows are added again.
                    _dataset.Clear();
                    _dataset.AcceptChanges();
                }
            }
            catch (Exception exp)
            {
                LogHelper.Log("[CACHE ERROR]." + exp.ToString());
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// Loads once: a non-null dataset is left as is. Callers hold the write lock, because two
        /// threads running this together could each create and fill a dataset.
        /// </summary>
        private static void Init()
        {
            if (_dataset == null)
            {
                _dataset = new DS.DSChatTopCache();
                DataTable dt = new Data.ChatTopData().GetChatTopItemTable(500);
                if (dt != null && dt.Rows.Count > 0)
                {
                    _dataset.ChatTop.Merge(dt);
                }
                // Marks loaded rows as unchanged so the HasChanges checks in later edits only see
                // those edits.
                _dataset.AcceptChanges();
            }
        }

        /// <summary>
        /// 修复修改缓存中的某个model值。
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool SetCacheModel(Models.ChatTopItem item)
        {
            if (item == null)
            {
                return false;
            }

            if (true)
            {
                rwLock.EnterWriteLock();
                try
                {
                    if (_dataset == null)
                    {
                        Init();
                    }
                    // Looks the row up by its visitorid key, so each visitor has at most one
                    // cached row: an existing row is updated in place, otherwise a new row is
                    // imported.
                    DataRow row = _dataset.ChatTop.FindByvisitorid(item.visitorid);
                    
                    if (row != null)
                        CheckData.ModifyModel<Models.ChatTopItem>(row, item);
                    else
                        _dataset.ChatTop.ImportRow(CheckData.ModelToRow<Models.ChatTopItem>(item));
                    if (_dataset.HasChanges())
                        _dataset.AcceptChanges();
                    return true;
                }
                catch (Exception exp)
                {
                    LogHelper.Log("[CACHE ERROR]." + exp.ToString());
                    return false;
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
        }

        public static bool RemoveCacheModel(string where = null)
        {
            // Write lock because rows are deleted; readers wait until AcceptChanges has removed
            // them.
            rwLock.EnterWriteLock();
            try
            {
                // Nothing loaded means nothing to remove, which counts as success; a loaded table
                // with no matching rows returns false.
                if (_dataset == null)
                {
                    return true;
                }
                DataRow[] rows = _dataset.ChatTop.Select(where);
                if (rows == null || rows.Length == 0)
                    return false;
                for (int i = 0; i < rows.Length; i++)
                    rows[i].Delete();
                // Delete only marks rows; AcceptChanges removes them from the table so Rows.Count
                // in GetCacheModel counts only live rows.
                if (_dataset.HasChanges())
                    _dataset.AcceptChanges();
                return true;
            }
            catch (Exception exp)
            {
                LogHelper.Log("[CACHE ERROR]." + exp.ToString());
                return false;
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
        }

        public static Models.ChatTopItem GetCacheModel(string where = null, string orderby = "")
        {
            Models.ChatTopItem rtn = null;
            // Upgradeable read lets most calls read without blocking other readers, while still
            // allowing a switch to the write lock for the first load.
            rwLock.EnterUpgradeableReadLock();
            try
            {
                if (_dataset == null)
                {
                    rwLock.EnterWriteLock();
                    try
                    {
                        // Checked again after taking the write lock because another thread may
                        // have loaded the dataset between the first check and this point.
                        if (_dataset == null)
                        {
                            Init();
                        }
                    }
                    catch (Exception exp)
                    {
                        LogHelper.Log("[CACHE ERROR]." + exp.ToString());
                    }
                    finally
                    {
                        rwLock.ExitWriteLock();
                    }
                    // If Init threw before creating the dataset, the error is logged and the
                    // caller gets null.
                    if (_dataset == null)
                    {
                        return null;
                    }
                }
                if (_dataset.ChatTop == null || _dataset.ChatTop.Rows.Count == 0)
                    return null;

                // The filter and sort strings go straight to DataTable.Select, so they must use
                // DataTable expression syntax.
                rtn = CheckData.RowsToModel<Models.ChatTopItem>(_dataset.ChatTop.Select(where, orderby));
            }
            catch (Exception exp)
            {
                LogHelper.Log("[CACHE ERROR]." + exp.ToString());
            }
            finally
            {
                rwLock.ExitUpgradeableReadLock();
            }
            return rtn;
        }

        /// <summary>
        /// 设置置顶
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool SetChatTop(Models.ChatTopItem item)
        {
            bool rtn = false;

            if (true)
            {
                Data.ChatTopData dal = new WCClient.Code.Data.ChatTopData();
                try
                {
                    // Cache is updated only after the database accepts the item; a failed or
                    // throwing write leaves the cache unchanged and returns false.
                    bool result = dal.SetChatTopItem(item);//DB
                    if (result)
                    {
                        rtn = SetCacheModel(item);//cache
                    }
                }
                catch (Exception exp)
                {
                    LogHelper.Log("[CACHE ERROR]." + exp.ToString());
                    rtn = false;
                }
            }
            return rtn;
        }

        public static bool SetChatTop(string visitorid, long istop, int operatorid = 0)
        {
            bool rtn = false;

            if (true)
            {
                Data.ChatTopData dal = new WCClient.Code.Data.ChatTopData();
                // Builds a model with only visitorid, istop and operatorid set; that model is what
                // goes to the database and into the cache.
                WCClient.Code.Models.ChatTopItem tmp = new WCClient.Code.Models.ChatTopItem();
                try
                {
                    tmp.visitorid = visitorid;
                 
                    tmp.istop = istop;
                    tmp.operatorid = operatorid;
                    bool result = dal.SetChatTopItem(tmp);//DB

                    if (result)
                    {
                        rtn = SetCacheModel(tmp);//cache
                    }
                }
                catch (Exception exp)
                {
                    LogHelper.Log("[CACHE ERROR]." + exp.ToString());
                    rtn = false;
                }
            }
            return rtn;
        }

        /// <summary>
        /// 取消置顶
        /// </summary>
        /// <param name="visitorid"></param>
        /// <returns></returns>
        public static bool CancelChatTop(string visitorid)
        {
            bool rtn = false;

            {
                Data.ChatTopData dal = new WCClient.Code.Data.ChatTopData();
                try
                {
                    bool result = dal.RemoveChatTopItem(visitorid);
                    if (result)
                    {
                        // Builds a DataTable filter; single quotes are doubled as that syntax
                        // requires, e.g. O'Neil becomes visitorid='O''Neil', and a null id becomes
                        // visitorid=''.
                        rtn = RemoveCacheModel("visitorid" + "='" + (visitorid ?? "").Replace("'", "''") + "'");
                    }
                }
                catch (Exception exp)
                {
                    LogHelper.Log("[CACHE ERROR]." + exp.ToString());
                    rtn = false;
                }
            }

            return rtn;
        }
    }
}
