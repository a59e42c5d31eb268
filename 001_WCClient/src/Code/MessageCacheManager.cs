/*
 * Keeps a process-wide, in-memory cache of chat messages in two tables of one typed DataSet:
 * ChatMessage holds the messages shown on the page and MoreMessage holds extra messages kept per
 * visitor. Every public method takes the one static reader/writer lock, a read lock for queries
 * and a write lock for changes, so threads share the cache without tearing rows. The generic
 * methods choose a table by the simple name of the type argument, and a type they do not list
 * touches no table. Each write ends with AcceptChanges, so deleted rows are dropped at once and no
 * pending changes are left between calls. Exceptions are logged and swallowed, and callers get a
 * default, empty, null or false result instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WCClient.Code.DS;
using System.Data;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Threading;

namespace WCClient.Code
{
    /// <summary>
    /// 聊天记录缓存管理
    /// 消息类型：
    /// 10000-系统消息；
    /// 1-文本消息；2-图片消息；
    /// 3-语音消息；4-视频消息；
    /// 5-地理位置消息；6-应用消息
    /// </summary>
    public partial class MessageCacheManager
    {
       /// <summary>
       /// One lock for the whole cache: many reads can run together, while add, update, remove and
       /// clear wait for sole access. A ReaderWriterLockSlim built this way does not allow
       /// recursion, so a method holding it must not call another public method of this class.
       /// </summary>
       private static System.Threading.ReaderWriterLockSlim _rwLock = new ReaderWriterLockSlim();
       private static DSMessageCache _dsCache=null;
       static MessageCacheManager()
       {
           // Built once before first use, which is why the other methods use _dsCache without a
           // null check.
           _dsCache = new DSMessageCache();
       }
        /// <summary>
        /// 转义筛选表达式中的字符串值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeFilterValue(string value)
        {
            // Doubles each single quote so a value placed inside '...' in a DataTable filter stays
            // one string literal, e.g. a'b becomes a''b. A null value stays null, and
            // concatenating it gives an empty string, so the filter compares with ''.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// 用于页面加载时，清除缓存的windows obj  的引用，避免针对控件的跨线程操作异常
        /// </summary>
        public static void Clear()
        {
            try
            {
                _rwLock.EnterWriteLock();
                if (_dsCache != null)
                { 
                    //缓存中清除消息
                    _dsCache.Clear();
                    // Commits the cleared state so HasChanges is false afterwards, matching what
                    // every other write leaves behind.
                    _dsCache.AcceptChanges();
                }
            }
            catch (Exception exp)
            {
                LogHelper.Log("缓存清除异常:" + exp.ToString());
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// 从CHATMESSAGE表查询数据
        /// </summary>
        /// <typeparam name="T">模型内结构对应数据表的列名</typeparam>
        /// <param name="where"></param>
        /// <param name="orderby"></param>
        /// <returns></returns>
        public static T GetCacheModel<T>(string where = null, string orderby = "") where T : new()
        {
            var result = default(T);
            // The lock is taken before the try, so the finally block only releases a lock this
            // call holds; an early return inside the try still passes through it.
            _rwLock.EnterReadLock();
            try
            {
                var tbName = typeof(T).Name;
                // MessageItem reads ChatMessage and TmpMessageItem reads MoreMessage; any other
                // type name leaves the result at default(T).
                switch (tbName)
                {
                    case "MessageItem":
                        // An empty table returns default(T) without running the filter.
                        if (_dsCache.ChatMessage == null
                            || _dsCache.ChatMessage.Rows.Count == 0) return result;
                        // The where and orderby strings are DataTable filter and sort expressions
                        // used as given, so callers must quote and escape values themselves; a
                        // null where matches every row. A malformed expression throws, is logged,
                        // and default(T) is returned.
                        result = CheckData.RowsToModel<T>(_dsCache.ChatMessage.Select(where, orderby));
                        break;
                    case "TmpMessageItem":
                        if (_dsCache.MoreMessage == null
                           || _dsCache.MoreMessage.Rows.Count == 0) return result;
                        result = CheckData.RowsToModel<T>(_dsCache.MoreMessage.Select(where, orderby));
                        break;
                }
            }
            catch (Exception exp)
            {
                LogHelper.Log("缓存获取模型异常:" + exp.ToString());
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
            return result;
        }
        /// <summary>
        /// 向缓存
        /// CHATMESSAGE表添加数据，
        /// 底层使用dataset的AcceptChange方法合并
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="item"></param>
        /// <returns></returns>
        public static bool AddCacheModel<T>(T item) where T : new()
        {
            // A null item returns false before the lock is taken.
            if (item == null) return false;
            _rwLock.EnterWriteLock();
            try
            {
                DataRow row = null;
               
                var tbName = typeof(T).Name;
                
                switch (tbName)
                {
                    case "MessageItem":
                        var _temp = CheckData.ChangeType<MessageItem>(item);
                        //当前操作员发送的消息
                        if (!string.IsNullOrEmpty(_temp.clientmsgid) && string.Compare(_temp.sender,Config.OperatorID.ToString())==0)
                        {
                            //根据客户端消息id删除本地缓存中的旧记录，存在旧记录时更新状态(自己发的)
                            var _rows = _dsCache.ChatMessage.Select("clientmsgid='" + EscapeFilterValue(_temp.clientmsgid) + "' AND sender='"+Config.OperatorID+"'");
                            // For a message the operator sent, any cached copy with the same
                            // client message id is deleted so the incoming copy replaces it, even
                            // when the two carry different msgid values.
                            foreach (var item2 in _rows)
                            {
                                item2.Delete();
                            }
                            // state becomes 5 on the incoming item only when at least one earlier
                            // copy was found and deleted.
                            if (_rows.Length > 0)
                                _temp.state = 5;
                        }

                        // FindBymsgid looks the row up by the msgid key: a row already there is
                        // changed in place from item, otherwise a new row built from the model is
                        // imported.
                        row = _dsCache.ChatMessage.FindBymsgid(_temp.msgid);
                        if (row != null)
                        {
                            CheckData.ModifyModel(row, item);
                        }
                        else
                        {
                            _dsCache.ChatMessage.ImportRow(CheckData.ModelToRow<MessageItem>(_temp));
                        }
                        break;
                }
                // AcceptChanges removes the rows deleted above and commits the import or update.
                if (_dsCache.HasChanges())
                    _dsCache.AcceptChanges();
                // Also returns true when T is not MessageItem, even though nothing was stored.
                return true;
            }
            catch (Exception exp)
            {
                LogHelper.Log("向缓存添加一条数据异常:" + exp.ToString());
                return false;
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// 求某一列的最大值
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="where"></param>
        /// <returns></returns>
        public static long GetMaxTicks<T>(string where=null) where T : new()
        {
            var result = 0L;
            _rwLock.EnterReadLock();
            try
            {
                var tbName = typeof(T).Name;
                switch (tbName)
                {
                    case "MessageItem":
                        if (_dsCache.ChatMessage == null
                            || _dsCache.ChatMessage.Rows.Count == 0) return result;
                        // Takes the largest ticks among the rows the filter matches, e.g. rows
                        // with ticks 100 and 250 give 250. An empty table returns 0 before
                        // computing, and any type other than MessageItem also gives 0.
                        result = CheckData.Check_Long(_dsCache.ChatMessage.Compute("max(ticks)", where));
                        break;
                }
            }
            catch (Exception exp)
            {
                LogHelper.Log("缓存获取模型异常:" + exp.ToString());
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
            return result;
        }
        /// <summary>
        /// 根据条件更新数据
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="dicData"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        public static bool UpdateCacheModel<T>(Dictionary<string,object> dicData,string where=null) where T : new()
        {
            _rwLock.EnterWriteLock();
            try
            {
                var tbName = typeof(T).Name;
              
                DataColumnCollection cols;
                DataRow []rows;
                switch (tbName)
                {
                    case "MessageItem":
                        cols = _dsCache.ChatMessage.Columns;
                        rows = _dsCache.ChatMessage.Select(where);
                        // No matching row returns false; the finally block still releases the
                        // write lock.
                        if (rows == null || rows.Length == 0) return false;
                        foreach (var row in rows)
                        {
                            // Only columns whose names appear as keys in dicData are written;
                            // other keys are ignored. E.g. {"state": 3} with where "msgid=7" sets
                            // state on that one row, and a null where selects every row, so every
                            // row is updated. A value the column cannot hold throws, and the
                            // method logs and returns false.
                            for (int i = 0; i < cols.Count; i++)
	                        {
                                object _val = "";
                                if (dicData.TryGetValue(cols[i].ColumnName, out _val))
                                {
		                            row[cols[i].ColumnName] = _val;
                                }
	                        }
                        }
                        
                        break;
                    // Same per-column update, applied to the MoreMessage table.
                    case "TmpMessageItem":
                        cols = _dsCache.MoreMessage.Columns;
                        rows = _dsCache.MoreMessage.Select(where);
                        if (rows == null || rows.Length == 0) return false;
                        foreach (var row in rows)
                        {
                            for (int i = 0; i < cols.Count; i++)
                            {
                                object _val = "";
                                if (dicData.TryGetValue(cols[i].ColumnName, out _val))
                                {
                                    row[cols[i].ColumnName] = _val;
                                }
                            }
                        }
                        break;
                }
                if (_dsCache.HasChanges())
                    _dsCache.AcceptChanges();
                return true;
            }
            catch (Exception exp)
            {
                LogHelper.Log("缓存更新数据异常:" + exp.ToString());
                return false;
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// 从缓存取所有记录列表
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="where"></param>
        /// <param name="orderby"></param>
        /// <returns></returns>
        public static List<T> GetCacheList<T>(string where = null, string orderby = "") where T : new()
        {
            // Starts as an empty list, so an empty table, an unlisted type or an exception all
            // return an empty list.
            var result = new List<T>();
            _rwLock.EnterReadLock();
            try
            {
                var tbName = typeof(T).Name;
                switch (tbName)
                {
                    case "MessageItem":
                        if (_dsCache.ChatMessage == null
                            || _dsCache.ChatMessage.Rows.Count == 0) return result;
                        result = ConvertHelper<T>.RowsToList(_dsCache.ChatMessage.Select(where, orderby));
                        break;
                    // ChatSession has no table of its own; its objects are converted from the
                    // ChatMessage rows selected by the same filter.
                    case "ChatSession":
                        if (_dsCache.ChatMessage == null
                            || _dsCache.ChatMessage.Rows.Count == 0) return result;
                        result = ConvertHelper<T>.RowsToList(_dsCache.ChatMessage.Select(where, orderby));
                        break;
                    case "TmpMessageItem":
                        if (_dsCache.MoreMessage == null
                           || _dsCache.MoreMessage.Rows.Count == 0) return result;
                        result = ConvertHelper<T>.RowsToList(_dsCache.MoreMessage.Select(where, orderby));
                        break;
                }
            }
            catch (Exception exp)
            {
                LogHelper.Log("缓存获取数据列表:" + exp.ToString());
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
            return result;
        }
        /// <summary>
        /// 从消息表，取符合条件的消息记录，页面显示此记录
        /// </summary>
        /// <param name="where"></param>
        /// <param name="maxticks">有记录时，设为结果中最后一条记录的ticks</param>
        /// <param name="orderby"></param>
        /// <returns></returns>
        public static List<MessageItem> GetDisplayMessages(string where, ref long maxticks,string orderby ="ticks ASC")
        {
            var result = new List<MessageItem>();
            _rwLock.EnterReadLock();
            try
            {
                if (_dsCache.ChatMessage == null
                    || _dsCache.ChatMessage.Rows.Count == 0)
                {
                    return result;
                }
                // The default order is ticks ascending, so the last element holds the largest
                // ticks.
                result = ConvertHelper<MessageItem>.RowsToList(_dsCache.ChatMessage.Select(where, orderby));
                if (result.Count > 0)
                {
                    // With rows 100, 180 and 250 in ascending order, maxticks becomes 250. When
                    // nothing matches, the value the caller passed in is left unchanged. With a
                    // different orderby the last row need not have the largest ticks.
                    maxticks = result[result.Count - 1].ticks;
                }
            }
            catch (Exception exp)
            {
                LogHelper.Log("缓存获取记录列表:" + exp.ToString());
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
            return result;
        }
       /// <summary>
       /// 从缓存移除记录
       /// </summary>
       /// <typeparam name="T"></typeparam>
       /// <param name="where"></param>
       /// <returns></returns>
        public static bool RemoveCacheModel<T>(string where = null) where T : new()
        {
            
            _rwLock.EnterWriteLock();
            try
            {
                var tbName = typeof(T).Name;

                DataColumnCollection cols;
                DataRow[] rows;
                switch (tbName)
                {
                    case "MessageItem":
                        cols = _dsCache.ChatMessage.Columns;
                        // A null where selects every row, so every cached message is deleted.
                        rows = _dsCache.ChatMessage.Select(where);
                        // Returns false when nothing matched, unlike ClearMessages, which returns
                        // true either way.
                        if (rows == null || rows.Length == 0) return false;
                        for (int i = 0; i < rows.Length; i++)
                            rows[i].Delete();
                        break;
                }
                // AcceptChanges removes the deleted rows from the table for good.
                if (_dsCache.HasChanges())
                    _dsCache.AcceptChanges();
                return true;
            }
            catch (Exception exp)
            {
                LogHelper.Log("缓存更新数据异常:" + exp.ToString());
                return false;
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// 清除当前访客在CHATMESSAGE表缓存的消息
        /// </summary>
        /// <param name="sessionid"></param>
        /// <param name="visitorid"></param>
        /// <returns></returns>
        public static bool ClearMessages(long sessionid,string visitorid)
        {
            _rwLock.EnterWriteLock();
            try
            {
                // sessionid goes into the filter as a number and visitorid as an escaped, quoted
                // string.
                var rows = _dsCache.ChatMessage.Select("sessionid=" + sessionid + " AND visitorid='" + EscapeFilterValue(visitorid) + "'");
                for (int i = 0; i < rows.Length;i++ )
                    rows[i].Delete();
                if (_dsCache.HasChanges())
                    _dsCache.AcceptChanges();
                return true;
            }
            catch (Exception exp)
            {
                LogHelper.Log("缓存更新数据异常:" + exp.ToString());
                return false;
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// 缓存额外的消息
        /// </summary>
        /// <param name="messages"></param>
        /// <param name="visitorid"></param>
        public static bool CacheMoreMesages(List<TmpMessageItem> messages,string visitorid)
        {
            // A null list returns false; an empty list takes the lock, changes nothing and returns
            // true.
            if (messages == null) return false;
            _rwLock.EnterWriteLock();
            try
            {
                DataRow row = null;

                foreach (var item in messages)
                {
                    // Messages whose msgid is already in MoreMessage are skipped and existing rows
                    // are not updated. A msgid repeated within the same batch is found after its
                    // first import, so it is stored only once.
                    row = _dsCache.MoreMessage.FindBymsgid(item.msgid);
                    if (row == null)
                    {
                        _dsCache.MoreMessage.ImportRow(CheckData.ModelToRow<TmpMessageItem>(item));
                    }
                }
                
                if (_dsCache.HasChanges())
                    _dsCache.AcceptChanges();
                return true;
            }
            catch (Exception exp)
            {
                LogHelper.Log("向额外缓存添加一组数据异常:" + exp.ToString());
                return false;
            }
            finally
            {
                _rwLock.ExitWriteLock();
            }
        }
        /// <summary>
        /// 从额外的消息
        /// </summary>
        /// <param name="visitorid"></param>
        public static List<MessageItem> GetMoreMesages(string visitorid)
        {
            // Returns null rather than an empty list when MoreMessage is empty or an exception
            // occurs, so callers must check for null.
            List<MessageItem> result=null;
            _rwLock.EnterReadLock();
            try
            {
                if (_dsCache.MoreMessage == null||_dsCache.MoreMessage.Rows.Count==0)
                {
                    return result;
                }
                // Keeps only the given visitor's rows, oldest first, and converts them to
                // MessageItem, although they are stored from TmpMessageItem models.
                result = ConvertHelper<MessageItem>.RowsToList(_dsCache.MoreMessage.Select("visitorid='" + EscapeFilterValue(visitorid)+ "'", "ticks ASC"));
            }
            catch (Exception exp)
            {
                LogHelper.Log("从额外缓存取数据异常:" + exp.ToString());
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
            return result;
        }

        /// <summary>
        /// 从额外的消息队列中取出消息
        /// </summary>
        /// <param name="where"></param>
        /// <param name="orderby"></param>
        public static MessageItem GetMoreMessageItem(string where = null, string orderby = "")
        {
            MessageItem result = null;
            _rwLock.EnterReadLock();
            try
            {
                if (_dsCache.MoreMessage == null || _dsCache.MoreMessage.Rows.Count == 0)
                {
                    return null;
                }
                // Reads MoreMessage but converts to MessageItem, whereas GetCacheModel reads that
                // table only for TmpMessageItem; an empty table returns null before the filter
                // runs.
                result = CheckData.RowsToModel<MessageItem>(_dsCache.MoreMessage.Select(where, orderby));
            }
            catch (Exception exp)
            {
                LogHelper.Log("从额外缓存取数据异常:" + exp.ToString());
            }
            finally
            {
                _rwLock.ExitReadLock();
            }
            return result;
        }
    }
}
