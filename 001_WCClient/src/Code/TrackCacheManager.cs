/*
 * Keeps a process-wide, in-memory cache of track rows in a single typed dataset table, ChatTrack,
 * which callers add to, query and delete from using DataTable filter and sort expressions. Every
 * public method goes through one static ReaderWriterLockSlim: queries take the read lock so they
 * can run together, while adding, deleting and clearing take the write lock alone. The generic
 * methods choose their branch from the runtime name of T, so a type without a matching case is
 * skipped. Each write ends with AcceptChanges, which leaves rows in the Unchanged state between
 * calls. Errors are logged and returned as false, zero or an empty list instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.DS;
using WCClient.Code.Models;

namespace WCClient.Code
{
    public class TrackCacheManager
    {
        /// <summary>
        /// The static constructor runs once, before the class is first used, so the lock and the
        /// dataset exist before any method touches them.
        /// </summary>
        static TrackCacheManager()
        {
            _lockSlim = new ReaderWriterLockSlim();
            _TrackCacheDS = new DSTrackCache();
        }

        /// <summary>
        /// A ReaderWriterLockSlim is non-recursive by default, so none of these methods may call
        /// another one while it holds the lock.
        /// </summary>
        private static ReaderWriterLockSlim _lockSlim;

        private static DSTrackCache _TrackCacheDS;

        /// <summary>
        /// 清除数据集对象中所有数据
        /// </summary>
        public static void Clear()
        {
            try
            {
                _lockSlim.EnterWriteLock();
                if (_TrackCacheDS != null)
                {
                    // Clearing and then calling AcceptChanges leaves an empty table with no
                    // pending changes, the same settled state the other writers leave behind.
                    _TrackCacheDS.Clear();
                    _TrackCacheDS.AcceptChanges();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("清除所有对象缓存错误：" + ex.ToString());
            }
            finally
            {
                _lockSlim.ExitWriteLock();
            }
        }

        #region 关于轨迹数据的缓存

        /// <summary>
        /// 缓存并且筛选轨迹数据
        /// </summary>
        public static bool AddCacheModel<T>(T item) where T : new()
        {
            if (item == null)
            {
                return false;
            }
            _lockSlim.EnterWriteLock();
            try
            {
                string tName = typeof(T).Name;
                // Only "TrackItem" adds a row; any other T still returns true even though nothing
                // was cached.
                switch (tName)
                {
                    case "TrackItem":
                        // ImportRow copies the converted row into ChatTrack.
                        _TrackCacheDS.ChatTrack.ImportRow(CheckData.ModelToRow(item));
                        break;
                }
                if (_TrackCacheDS.HasChanges())
                {
                    // Committing marks the imported row Unchanged, so a later Delete followed by
                    // AcceptChanges removes it completely.
                    _TrackCacheDS.AcceptChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("向轨迹数据缓存添加数据出错：" + ex.ToString());
                return false;
            }
            finally
            {
                _lockSlim.ExitWriteLock();
            }
        }
        /// <summary>
        /// 获取最大时间
        /// </summary>
        public static long GetMaxTicks<T>(string where = null) where T : new()
        {
            long result = 0;
            _lockSlim.EnterReadLock();
            try
            {
                string tName = typeof(T).Name;
                switch (tName)
                {
                    case "TrackItem":
                        // Returns 0 when the table is empty; 0 is also returned for other types or
                        // when an error occurs.
                        if (_TrackCacheDS.ChatTrack == null || _TrackCacheDS.ChatTrack.Rows.Count == 0) return result;
                        // where is a DataTable filter expression; a null filter takes the maximum
                        // over every row.
                        result = CheckData.Check_Long(_TrackCacheDS.ChatTrack.Compute("Max(ticks)", where));
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取轨迹缓存最大时间错误：" + ex.ToString());
            }
            finally
            {
                _lockSlim.ExitReadLock();
            }
            return result;
        }
        /// <summary>
        /// 获取对象缓存数据
        /// </summary>
        public static List<T> GetCacheList<T>(string where = null, string orderby = "") where T : new()
        {
            List<T> TList = new List<T>();
            _lockSlim.EnterReadLock();
            try
            {
                string tName = typeof(T).Name;
                switch (tName)
                {
                    case "TrackItem"://当前会话缓存
                        if (_TrackCacheDS.ChatTrack == null || _TrackCacheDS.ChatTrack.Rows.Count == 0) return TList;
                        // Select applies the filter and sort strings, and a null where selects
                        // every row. TList is replaced only after conversion succeeds, so an
                        // exception returns the empty list.
                        TList = ConvertHelper<T>.RowsToList(_TrackCacheDS.ChatTrack.Select(where, orderby));
                        break;
                    // RecentModel reads the same ChatTrack rows as TrackItem, converted into
                    // RecentModel instances.
                    case "RecentModel"://最近聊过的缓存
                        if (_TrackCacheDS.ChatTrack == null || _TrackCacheDS.ChatTrack.Rows.Count == 0) return TList;
                        TList = ConvertHelper<T>.RowsToList(_TrackCacheDS.ChatTrack.Select(where, orderby));
                        break;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取轨迹缓存数据出错：" + ex.ToString());
            }
            finally
            {
                _lockSlim.ExitReadLock();
            }
            return TList;
        }

        /// <summary>
        /// maxticks is left unchanged when nothing matches or when an error occurs.
        /// </summary>
        public static List<TrackItem> GetDisplayTracks(string where, ref long maxticks, string orderby = "ticks ASC")
        {
            List<TrackItem> trackItems = new List<TrackItem>();
            _lockSlim.EnterReadLock();
            try
            {
                if (_TrackCacheDS.ChatTrack == null || _TrackCacheDS.ChatTrack.Rows.Count == 0) return trackItems;
                trackItems = ConvertHelper<TrackItem>.RowsToList(_TrackCacheDS.ChatTrack.Select(where, orderby));
                if (trackItems.Count > 0)
                {
                    // With the default ascending sort the last item holds the largest ticks: rows
                    // with ticks 100, 250 and 400 set maxticks to 400. With any other orderby it
                    // is simply the last row's value.
                    maxticks = trackItems[trackItems.Count-1].ticks;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取轨迹缓存数据出错：" + ex.ToString());
            }
            finally
            {
                _lockSlim.ExitReadLock();
            }
            return trackItems;
        }

        /// <summary>
        /// 删除项
        /// </summary>
        public static bool RemoveCacheModel<T>(string where = null) where T : new()
        {
            _lockSlim.EnterWriteLock();
            try
            {
                string tName = typeof(T).Name;
                switch (tName)
                {
                    case "TrackItem":
                        var cols = _TrackCacheDS.ChatTrack.Columns;
                        var trs = _TrackCacheDS.ChatTrack.Select(where);
                        // Unlike ClearTracks, no match returns false, while a T with no case
                        // returns true.
                        if (trs == null || trs.Length == 0) return false;
                        for (int i = 0; i < trs.Length; i++)
                        {
                            // Delete marks each accepted row as Deleted, and the AcceptChanges
                            // below then removes those rows from the table.
                            trs[i].Delete();
                        }
                        break;
                }
                if (_TrackCacheDS.HasChanges())
                {
                    _TrackCacheDS.AcceptChanges();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("删除轨迹数据缓存出错：" + ex.ToString());
                return false;
            }
            finally
            {
                _lockSlim.ExitWriteLock();
            }
        }
        #endregion
        /// <summary>
        /// 清除指定会话的所有轨迹数据
        /// </summary>
        public static bool ClearTracks(long sessionid, string visitorid)
        {
            List<string> sessionids = new List<string>();
            _lockSlim.EnterWriteLock();
            try
            {
                // sessionid goes in as a bare number and visitorid as a quoted literal with its
                // single quotes doubled, so a'b becomes 'a''b'; a null visitorid becomes the empty
                // string.
                var trackRows = _TrackCacheDS.ChatTrack.Select("ConnectID=" + sessionid + " And VisitorID='" + (visitorid ?? string.Empty).Replace("'", "''") + "'");
                for (int i = 0; i < trackRows.Length; i++)
                {
                    trackRows[i].Delete();
                }
                if (_TrackCacheDS.HasChanges()) _TrackCacheDS.AcceptChanges();
                // Returns true even when no rows matched.
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("清空指定会话的所有信息错误：" + ex.ToString());
                return false;
            }
            finally
            {
                _lockSlim.ExitWriteLock();
            }
        }
    }
}
