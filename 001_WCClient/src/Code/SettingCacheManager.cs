/*
 * Holds an in-memory typed DataSet of dictionary items, cached tokens and user tags, guarded by
 * one static ReaderWriterLockSlim, and hands its rows out as model objects. Dictionary rows are
 * loaded from DictionaryData on the first list read or the first add. Token and user-tag rows only
 * enter through AddCacheModel. Reads go through GetCacheList and GetCacheModel, and writes go
 * through AddCacheModel, RemoveCacheModel, ReloadCahce and Clear, each taking and releasing the
 * lock itself. The per-kind token getters read a cached TokenItem by kind number, fetch a new one
 * from the configured server when it is missing or near expiry, and store it back with
 * AddCacheModel; the matching Reset methods delete it so the next call fetches again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using WCClient.Code.DS;
using WCClient.Code.Common;
using WCClient.Code.Data;
using WCClient.Code.Models;
using System.Data.SQLite;
using System.Threading;
using System.Data.OleDb;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace WCClient.Code
{
    public partial class SettingCacheManager
    {
        /// <summary>
        /// One lock shared by every cache method, created with the default no-recursion policy, so
        /// a thread holding it must not enter another locking method; the token getters call
        /// GetCacheModel and AddCacheModel one after the other, each releasing the lock before the
        /// next takes it.
        /// </summary>
        private static ReaderWriterLockSlim _lock; //初始化

        /// <summary>
        /// Typed DataSet with Dictionary, Tokens and UserTag tables; it stays null until LoadCache
        /// runs, and nothing here sets it back to null, so after the first load the instance is
        /// only emptied or refilled.
        /// </summary>
        private static DSSettingCache caches;


        /// <summary>
        /// Runs once before the class is first used, so the lock exists before any method touches
        /// it and the cache starts unloaded.
        /// </summary>
        static SettingCacheManager()
        {

            caches = null;
            _lock = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// 清空缓存
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Clear()
        {
            try
            {
                // The write lock keeps readers from seeing tables half emptied.
                _lock.EnterWriteLock();

                // When the cache was never loaded there is nothing to empty, and Clear does not
                // create it.
                if (caches != null)
                {
                    // DataSet.Clear removes the rows of every table but keeps the instance, so
                    // caches stays non-null and later reads do not trigger LoadCache; dictionary
                    // rows come back only through ReloadCahce<DictionaryItem>.
                    caches.Clear();

                    // Commits the removal so HasChanges is false afterward.
                    caches.AcceptChanges();
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("加载缓存失败：" + ex.ToString());
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

       /// <summary>
       /// Builds the DataSet and fills only its Dictionary table; it takes no lock itself, so
       /// callers must already hold the write lock, as GetCacheList and AddCacheModel do.
       /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadCache()
        {
            //如果数据缓存不存在
            if (caches == null)
            {
                // caches is assigned before the query runs, so if GetDictionaryItemTable throws,
                // the exception reaches the caller's catch and caches stays a non-null set with an
                // empty Dictionary, which no later call reloads on its own.
                caches = new DSSettingCache();

                //字典
                DataTable dictionaryTable = new DictionaryData().GetDictionaryItemTable();

                //字典
                if (dictionaryTable != null && dictionaryTable.Rows.Count > 0)
                {
                    // Merge copies the rows into the typed Dictionary table; a null or empty
                    // result leaves the table empty.
                    caches.Dictionary.Merge(dictionaryTable);
                }

                // Marks the merged rows unchanged so later HasChanges checks see only edits made
                // after loading.
                caches.AcceptChanges();
            }
        }


        /// <summary>
        /// 获取缓存
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<T> GetCacheList<T>(string where = null, string orderby = "") where T : new()
        {

            // Returned as is on each path that finds nothing, so those paths give an empty list
            // rather than null.
            List<T> item = new List<T>();

            // The upgradeable read lets this call move to the write lock for the first load; only
            // one thread at a time can hold it, so concurrent GetCacheList calls run one by one
            // while plain readers in GetCacheModel still proceed.
            _lock.EnterUpgradeableReadLock();

            try
            {
                //如果缓存数据为空的
                if (caches == null)
                {
                    // Upgrading from the upgradeable lock; the null test is repeated under the
                    // write lock before loading.
                    _lock.EnterWriteLock();

                    try
                    {
                        //如果数据缓存不存在
                        if (caches == null)
                        {
                            LoadCache();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A load failure is only logged, and the method goes on with whatever
                        // caches now holds.
                        LogHelper.Log("加载缓存失败：" + ex.ToString());
                    }
                    finally
                    {
                        // Leaving the write lock returns to the upgradeable read state, which the
                        // outer finally releases.
                        _lock.ExitWriteLock();
                    }


                    //如果数据为空
                    if (caches == null)
                        return item;
                }

                // Dispatch uses the simple type name, so only a T named DictionaryItem yields
                // rows; any other T gets the empty list.
                string cacheName = typeof(T).Name;

                // where and orderby go straight to DataTable.Select as filter and sort, e.g.
                // "dictid=3" and "dictid DESC"; a null where selects all rows, and a malformed
                // expression throws and ends at the catch below.
                switch (cacheName)
                {
                    //字典
                    case "DictionaryItem":


                        //如果字典是空
                        if (caches.Dictionary == null || caches.Dictionary.Rows.Count == 0)
                            return item;

                        //赋值
                        item = ConvertHelper<T>.RowsToList(caches.Dictionary.Select(where, orderby));

                        break;
                }
            }
            catch (System.Exception ex)
            {
                // Any error is logged and the empty list is returned.
                LogHelper.Log("加载缓存失败：" + ex.ToString());
            }
            finally
            {
                _lock.ExitUpgradeableReadLock();
            }

            return item;

        }

        /// <summary>
        /// 重新加载缓存
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReloadCahce<T>()
        {
            try
            {
                // The write lock is held for the whole clear-and-refill so readers never see the
                // Dictionary empty mid-reload.
                _lock.EnterWriteLock();

                // Nothing is reloaded when the cache was never created; the return still passes
                // through finally, which releases the lock.
                if (caches == null)
                    return;

                // Only DictionaryItem has a reload branch; for any other T the method just accepts
                // pending changes.
                string cacheName = typeof(T).Name;

                switch (cacheName)
                {
                    //字典
                    case "DictionaryItem":
                        //先清空
                        if (caches.Dictionary.Count > 0)
                        {
                            // Emptying first means rows the source no longer returns are dropped,
                            // not kept beside the fresh ones.
                            caches.Dictionary.Clear();
                        }

                        //字典数据
                        DataTable dictionaryTable = new DictionaryData().GetDictionaryItemTable();

                        //有数据
                        if (dictionaryTable != null && dictionaryTable.Rows.Count > 0)
                        {
                            // If the query returns nothing, the Dictionary stays empty after the
                            // clear.
                            caches.Dictionary.Merge(dictionaryTable);
                        }
                        break;
                }
                //如果有修改 接受
                if (caches.HasChanges())
                    caches.AcceptChanges();
            }
            catch (System.Exception ex)
            {
                // If the query throws after the clear, the error is logged and the Dictionary is
                // left empty until the next reload.
                LogHelper.Log("加载缓存失败：" + ex.ToString());
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 获取缓存模型
        /// </summary>
        /// <param name="where">筛选条件</param>
        /// <param name="orderby"></param>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static T GetCacheModel<T>(string where = null, string orderby = "") where T : new()
        {
            // For TokenItem this is null, which the token getters treat as no cached token.
            T item = default(T);

            // A plain read lock lets many callers read at once; this method never loads the cache,
            // so before the first LoadCache or AddCacheModel every lookup returns default.
            _lock.EnterReadLock();

            try
            {
                if (caches == null)
                    return item;
                string cacheName = typeof(T).Name;

                // Three type names are served, each from its own table: the where and orderby
                // strings go to DataTable.Select and CheckData.RowsToModel builds the model from
                // the matched rows; an empty table returns default before selecting, and any other
                // name returns default.
                switch (cacheName)
                {
                    //字典
                    case "DictionaryItem":


                        //如果字典是空
                        if (caches.Dictionary == null || caches.Dictionary.Rows.Count == 0)
                            return item;

                        //赋值
                        item = CheckData.RowsToModel<T>(caches.Dictionary.Select(where, orderby));


                        break;

                    //Tokens
                    case "TokenItem":


                        //如果字典是空
                        if (caches.Tokens == null || caches.Tokens.Rows.Count == 0)
                            return item;

                        //赋值
                        item = CheckData.RowsToModel<T>(caches.Tokens.Select(where, orderby));


                        // Token rows exist only after AddCacheModel stored them; the getters below
                        // look them up with filters such as " kind=0".
                        break;

                    //用户标签
                    case "UserTag":


                        //如果字典是空
                        if (caches.UserTag == null || caches.UserTag.Rows.Count == 0)
                            return item;

                        //赋值
                        item = CheckData.RowsToModel<T>(caches.UserTag.Select(where, orderby));


                        break;

                }
            }
            catch (System.Exception ex)
            {
                // Errors such as an invalid filter are logged and default is returned.
                LogHelper.Log("获取缓存失败：" + ex.ToString());
            }
            finally
            {
                _lock.ExitReadLock();
            }

            return item;
        }

        /// <summary>
        /// 添加缓存
        /// </summary>
        /// <returns>如果添加成功 返回true 否则返回false</returns>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool AddCacheModel<T>(T item) where T : new()
        {

            // A null item is rejected before the lock is taken.
            if (item == null)
                return false;

            // The write lock covers the lazy load, the key lookup and the insert or update, so two
            // adds for the same key cannot interleave.
            _lock.EnterWriteLock();

            try
            {
                // Unlike GetCacheModel, adding loads the cache first, so storing the first token
                // also fills the Dictionary table from DictionaryData.
                if (caches == null)
                {
                    //加载缓存
                    LoadCache();
                }
                // Each supported type is keyed by one column, dictid for DictionaryItem, kind for
                // TokenItem and appid for UserTag; a row with that key is updated in place,
                // otherwise a new row is imported.
                string cacheName = typeof(T).Name;

                switch (cacheName)
                {

                    //字典
                    case "DictionaryItem":
                        // ChangeType gives the item as a DictionaryItem so its key can be read; a
                        // null result skips the branch.
                        DictionaryItem dictionaryItem = CheckData.ChangeType<DictionaryItem>(item);
                        if (dictionaryItem != null)
                        {
                            // Example: adding dictid 7 twice finds the first row here on the
                            // second call and updates it instead of adding a second row.
                            System.Data.DataRow row = caches.Dictionary.FindBydictid(dictionaryItem.dictid);
                            if (row != null)
                            {
                                CheckData.ModifyModel<T>(row, item, "");
                            }
                            else
                            {
                                //新增
                                caches.Dictionary.ImportRow(CheckData.ModelToRow<T>(item));
                            }
                        }
                        break;

                    //TOKEN
                    case "TokenItem":

                        TokenItem tokenItem = CheckData.ChangeType<TokenItem>(item);

                        if (tokenItem != null)
                        {
                            // Because tokens are keyed by kind, storing a new token for a kind
                            // that already has a row overwrites that row; this is how each getter
                            // below replaces its old token.
                            System.Data.DataRow row = caches.Tokens.FindBykind(tokenItem.kind);
                            if (row != null)
                            {
                                CheckData.ModifyModel<T>(row, item, "");
                            }
                            else
                            {
                                //新增
                                caches.Tokens.ImportRow(CheckData.ModelToRow<T>(item));
                            }
                        }
                        break;


                    //用户标签
                    case "UserTag":

                        UserTag userTag = CheckData.ChangeType<UserTag>(item);

                        if (userTag != null)
                        {
                            // UserTag rows are keyed by appid in the same way.
                            System.Data.DataRow row = caches.UserTag.FindByappid(userTag.appid);
                            if (row != null)
                            {
                                CheckData.ModifyModel<T>(row, item, "");
                            }
                            else
                            {
                                //新增
                                caches.UserTag.ImportRow(CheckData.ModelToRow<T>(item));
                            }
                        }

                        break;
                }
                //如果有修改 接受
                if (caches.HasChanges())
                    caches.AcceptChanges();
                // true is also returned when T has no branch or ChangeType gave null, since
                // nothing failed.
                return true;
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("添加缓存失败：" + ex.ToString());
                // Any exception is logged and reported as false; the lock is still released by
                // finally.
                return false;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }


        /// <summary>
        /// 移除缓存
        /// </summary>
        /// <param name="where">筛选条件</param>
        /// <returns>如果移除失败返回false 成功返回true</returns>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool RemoveCacheModel<T>(string where = null) where T : new()
        {

            _lock.EnterWriteLock();

            try
            {
                // No cache means nothing to remove, reported as false.
                if (caches == null)
                {
                    return false;
                }


                // Only TokenItem rows can be removed; for any other T the method returns true
                // without deleting anything.
                string cacheName = typeof(T).Name;

                switch (cacheName)
                {

                    //Tokens
                    case "TokenItem":

                        // A null where matches every token row, so every cached token would be
                        // deleted.
                        DataRow[] dataRows = caches.Tokens.Select(where);

                        // No match is reported as false, so a Reset for a kind with no cached
                        // token returns false.
                        if (dataRows == null || dataRows.Length == 0)
                            return false;

                        foreach (DataRow item in dataRows)
                        {
                            // Delete only marks rows as Deleted; the AcceptChanges below removes
                            // them from the table.
                            item.Delete();
                        }
                       
                        break;
                }

                //如果有修改 接受
                if (caches.HasChanges())
                    caches.AcceptChanges();
                return true;
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("移除缓存失败：" + ex.ToString());
                return false;
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// 获取公众号access_token
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static TokenItem GetMPAccessToken(bool refresh = true)
        {
            // Stays null when no usable token is found or when an error occurs before one is read.
            TokenItem tokenItem = null;
            try
            {
                // Kind 0 is the key this getter reads and writes; each getter below uses its own
                // kind number with the same flow.
                tokenItem = GetCacheModel<TokenItem>(" kind=0");

                //到时刷新
                bool refresh2 = true;

                // With no cached token refresh2 stays true, so a missing token is always fetched
                // when refresh is allowed.
                if (tokenItem != null)
                {
                    DateTime refreshTime = tokenItem.createtime;

                    // expires_in is added as milliseconds to createtime to get the expiry moment.
                    refreshTime = refreshTime.AddMilliseconds(tokenItem.expires_in);

                    // Refresh starts 20 minutes before expiry: createtime 10:00 with expires_in
                    // 7,200,000 gives expiry 12:00, so from 11:40 on refresh2 is true.
                    refresh2 = refreshTime.AddMinutes(-20) < DateTime.Now;
                }

                // With refresh false no request is made and the cached token is returned as found,
                // even past expiry, because the expiry check below sits inside this branch.
                refresh2 = refresh2 && refresh;

                if (refresh2)
                {
                    // The current tick count is appended so each request URL differs; server
                    // address and account id come from Config.
                    string url = Config.ServerURL + "/GetNewTokens.ashx?Action=GetAccessToken&AccountId=" + Config.AccountID + "&Efrom=WXin&martmd5=" + DateTime.Now.Ticks;

                    //远程刷新
                    string access_token = RequestCommon.HttpGetData(url, "GET");

                    // An empty response skips parsing and keeps the cached token, if any.
                    if (string.Compare("", access_token) != 0)
                    {
                        JObject jObject = JsonConvert.DeserializeObject(access_token) as JObject;

                        // A true states field is treated as failure: the server's errormsg is
                        // logged and the cached token is kept.
                        if (CheckData.Check_Bool(jObject["states"]))
                        {
                            LogHelper.Log("获取minpro_access_token出错：" + CheckData.Check_String(jObject["errormsg"]));
                        }
                        else
                        {
                            //获取最新的access_token
                            tokenItem = JsonConvert.DeserializeObject<TokenItem>(jObject["access_token"].ToString());

                            // The access_token property holds the token object; kind and
                            // createtime are set locally so the stored row matches the " kind=0"
                            // filter and its lifetime counts from now.
                            tokenItem.kind = 0;
                            tokenItem.createtime = DateTime.Now;
                            // AddCacheModel updates the existing kind 0 row or adds one; its
                            // result is not checked.
                            AddCacheModel(tokenItem);
                        }
                    }

                    //token 过期 清空
                    if (tokenItem != null && tokenItem.createtime.AddMilliseconds(tokenItem.expires_in) < DateTime.Now)
                    {
                        // Only a token already past expiry is dropped; one inside the 20-minute
                        // window is still returned, so a failed fetch near expiry falls back to
                        // the cached token.
                        tokenItem = null;//过期了
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors, such as a failed request or malformed JSON, are logged and whatever
                // tokenItem holds at that point is returned.
                LogHelper.Log("获取公众号access_token失败:" + ex.ToString());
            }

            return tokenItem;

        }


        /// <summary>
        /// 重置 公众号时间
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ResetMPAccessToken()
        {
            // Deletes the cached kind 0 row so the next GetMPAccessToken call finds nothing and
            // fetches again; returns false when no such row exists or the cache was never created.
            return RemoveCacheModel<TokenItem>(" kind=0");
        }


        /// <summary>
        /// 获取企业号access_token
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static TokenItem GetWAccessToken(bool refresh = true)
        {
            TokenItem tokenItem = null;
            try
            {
                // Same flow as GetMPAccessToken, keyed on kind 1.
                tokenItem = GetCacheModel<TokenItem>(" kind=1");

                //到时刷新
                bool refresh2 = true;

                if (tokenItem != null)
                {
                    DateTime refreshTime = tokenItem.createtime;

                    refreshTime = refreshTime.AddMilliseconds(tokenItem.expires_in);

                    refresh2 = refreshTime.AddMinutes(-20) < DateTime.Now;
                }

                refresh2 = refresh2 && refresh;

                if (refresh2)
                {
                    // The request is the same for every kind; only the kind assigned to the result
                    // below separates the tokens in the cache.
                    string url = Config.ServerURL + "/GetNewTokens.ashx?Action=GetAccessToken&AccountId=" + Config.AccountID + "&Efrom=WXin&martmd5=" + DateTime.Now.Ticks;

                    //远程刷新
                    string access_token = RequestCommon.HttpGetData(url, "GET");

                    if (string.Compare("", access_token) != 0)
                    {
                        JObject jObject = JsonConvert.DeserializeObject(access_token) as JObject;

                        if (CheckData.Check_Bool(jObject["states"]))
                        {
                            LogHelper.Log("获取公众号access_token失败:" + CheckData.Check_String(jObject["errormsg"]));
                        }
                        else
                        {
                            //获取最新的access_token
                            tokenItem = JsonConvert.DeserializeObject<TokenItem>(jObject["access_token"].ToString());

                            // Setting kind 1 makes AddCacheModel overwrite the kind 1 row rather
                            // than another kind's.
                            tokenItem.kind = 1;
                            tokenItem.createtime = DateTime.Now;
                            AddCacheModel(tokenItem);
                        }
                    }

                    //token 过期 清空
                    if (tokenItem != null && tokenItem.createtime.AddMilliseconds(tokenItem.expires_in) < DateTime.Now)
                    {
                        // A kind 1 token past expiry is not returned, even when the fetch failed.
                        tokenItem = null;//过期了
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and the token held so far, cached or new, is returned.
                LogHelper.Log("获取公众号access_token失败:" + ex.ToString());
            }

            return tokenItem;

        }


        /// <summary>
        /// 重置 企业号时间
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ResetWAccessToken()
        {
            // Removes the kind 1 row so the next GetWAccessToken call refetches; false when
            // nothing was cached.
            return RemoveCacheModel<TokenItem>(" kind=1");
        }


        /// <summary>
        /// 获取微博的access_token
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static TokenItem GetWeiboAccessToken(bool refresh = true)
        {
            TokenItem tokenItem = null;
            try
            {
                // Same flow, keyed on kind 2.
                tokenItem = GetCacheModel<TokenItem>(" kind=2");

                //到时刷新
                bool refresh2 = true;

                if (tokenItem != null)
                {
                    DateTime refreshTime = tokenItem.createtime;

                    refreshTime = refreshTime.AddMilliseconds(tokenItem.expires_in);

                    refresh2 = refreshTime.AddMinutes(-20) < DateTime.Now;
                }

                // Passing false returns the cached kind 2 token without any expiry check.
                refresh2 = refresh2 && refresh;

                if (refresh2)
                {
                    string url = Config.ServerURL + "/GetNewTokens.ashx?Action=GetAccessToken&AccountId=" + Config.AccountID + "&Efrom=WXin&martmd5=" + DateTime.Now.Ticks;

                    //远程刷新
                    string access_token = RequestCommon.HttpGetData(url, "GET");

                    if (string.Compare("", access_token) != 0)
                    {
                        JObject jObject = JsonConvert.DeserializeObject(access_token) as JObject;

                        if (CheckData.Check_Bool(jObject["states"]))
                        {
                            LogHelper.Log("获取minpro_access_token出错：" + CheckData.Check_String(jObject["errormsg"]));
                        }
                        else
                        {
                            //获取最新的access_token
                            tokenItem = JsonConvert.DeserializeObject<TokenItem>(jObject["access_token"].ToString());

                            // Kind 2 and the fetch time are stamped before storing, so the next
                            // lookup measures expiry from this moment.
                            tokenItem.kind = 2;
                            tokenItem.createtime = DateTime.Now;
                            AddCacheModel(tokenItem);
                        }
                    }

                    //token 过期 清空
                    if (tokenItem != null && tokenItem.createtime.AddMilliseconds(tokenItem.expires_in) < DateTime.Now)
                    {
                        // A kind 2 token past expiry is not returned.
                        tokenItem = null;//过期了
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogHelper.Log("获取公众号access_token失败:" + ex.ToString());
            }

            return tokenItem;

        }


        /// <summary>
        /// 重置 微博
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ResetWeiboAccessToken()
        {
            // Removes the kind 2 row so the next GetWeiboAccessToken call refetches; false when
            // nothing was cached.
            return RemoveCacheModel<TokenItem>(" kind=2");
        }

        /// <summary>
        /// 获取智慧APP的access_token
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static TokenItem GetIPlatformAccessToken(bool refresh = true)
        {
            TokenItem tokenItem = null;
            try
            {
                // Same flow, keyed on kind 3.
                tokenItem = GetCacheModel<TokenItem>(" kind=3");

                //到时刷新
                bool refresh2 = true;

                if (tokenItem != null)
                {
                    DateTime refreshTime = tokenItem.createtime;

                    refreshTime = refreshTime.AddMilliseconds(tokenItem.expires_in);

                    refresh2 = refreshTime.AddMinutes(-20) < DateTime.Now;
                }

                // Passing false returns the cached kind 3 token without any expiry check.
                refresh2 = refresh2 && refresh;

                if (refresh2)
                {
                    string url = Config.ServerURL + "/GetNewTokens.ashx?Action=GetAccessToken&AccountId=" + Config.AccountID + "&Efrom=WXin&martmd5=" + DateTime.Now.Ticks;

                    //远程刷新
                    string access_token = RequestCommon.HttpGetData(url, "GET");

                    if (string.Compare("", access_token) != 0)
                    {
                        JObject jObject = JsonConvert.DeserializeObject(access_token) as JObject;

                        if (CheckData.Check_Bool(jObject["states"]))
                        {
                            LogHelper.Log("获取minpro_access_token出错：" + CheckData.Check_String(jObject["errormsg"]));
                        }
                        else
                        {
                            //获取最新的access_token
                            tokenItem = JsonConvert.DeserializeObject<TokenItem>(jObject["access_token"].ToString());

                            // Kind 3 and the fetch time are stamped before storing.
                            tokenItem.kind = 3;
                            tokenItem.createtime = DateTime.Now;
                            AddCacheModel(tokenItem);
                        }
                    }

                    //token 过期 清空
                    if (tokenItem != null && tokenItem.createtime.AddMilliseconds(tokenItem.expires_in) < DateTime.Now)
                    {
                        // A kind 3 token past expiry is not returned.
                        tokenItem = null;//过期了
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and the token held so far is returned.
                LogHelper.Log("获取智慧APP的access_token失败:" + ex.ToString());
            }

            return tokenItem;

        }


        /// <summary>
        /// 重置 智慧APP
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ResetIPlatformAccessToken()
        {
            // Removes the kind 3 row so the next GetIPlatformAccessToken call refetches; false
            // when nothing was cached.
            return RemoveCacheModel<TokenItem>(" kind=3");
        }

        /// <summary>
        /// 获取SMS的access_token
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static TokenItem GetSMSAccessToken(bool refresh = true)
        {
            TokenItem tokenItem = null;
            try
            {
                // Same flow, keyed on kind 4.
                tokenItem = GetCacheModel<TokenItem>(" kind=4");

                //到时刷新
                bool refresh2 = true;

                if (tokenItem != null)
                {
                    DateTime refreshTime = tokenItem.createtime;

                    refreshTime = refreshTime.AddMilliseconds(tokenItem.expires_in);

                    // With expires_in 3,600,000 a token made at 9:00 expires at 10:00 and is
                    // refreshed from 9:40.
                    refresh2 = refreshTime.AddMinutes(-20) < DateTime.Now;
                }

                refresh2 = refresh2 && refresh;

                if (refresh2)
                {
                    string url = Config.ServerURL + "/GetNewTokens.ashx?Action=GetAccessToken&AccountId=" + Config.AccountID + "&Efrom=WXin&martmd5=" + DateTime.Now.Ticks;

                    //远程刷新
                    string access_token = RequestCommon.HttpGetData(url, "GET");

                    if (string.Compare("", access_token) != 0)
                    {
                        JObject jObject = JsonConvert.DeserializeObject(access_token) as JObject;

                        if (CheckData.Check_Bool(jObject["states"]))
                        {
                            LogHelper.Log("获取minpro_access_token出错：" + CheckData.Check_String(jObject["errormsg"]));
                        }
                        else
                        {
                            //获取最新的access_token
                            tokenItem = JsonConvert.DeserializeObject<TokenItem>(jObject["access_token"].ToString());

                            // Kind 4 and the fetch time are stamped before storing.
                            tokenItem.kind = 4;
                            tokenItem.createtime = DateTime.Now;
                            AddCacheModel(tokenItem);
                        }
                    }

                    //token 过期 清空
                    if (tokenItem != null && tokenItem.createtime.AddMilliseconds(tokenItem.expires_in) < DateTime.Now)
                    {
                        // A kind 4 token past expiry is not returned.
                        tokenItem = null;//过期了
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and the token held so far is returned.
                LogHelper.Log("获取SMS的access_token失败:" + ex.ToString());
            }

            return tokenItem;

        }


        /// <summary>
        /// 重置 SMS
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ResetSMSAccessToken()
        {
            // Removes the kind 4 row so the next GetSMSAccessToken call refetches; false when
            // nothing was cached.
            return RemoveCacheModel<TokenItem>(" kind=4");
        }

        /// <summary>
        /// 获取万名企业号access_token
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static TokenItem GetQYAccessToken(bool refresh = true)
        {
            TokenItem tokenItem = null;
            try
            {
                // Same flow, keyed on kind 5.
                tokenItem = GetCacheModel<TokenItem>(" kind=5");

                //到时刷新
                bool refresh2 = true;

                if (tokenItem != null)
                {
                    DateTime refreshTime = tokenItem.createtime;

                    refreshTime = refreshTime.AddMilliseconds(tokenItem.expires_in);

                    // Within 20 minutes of expiry, or once past it, the token is refetched when
                    // refresh is true.
                    refresh2 = refreshTime.AddMinutes(-20) < DateTime.Now;
                }

                refresh2 = refresh2 && refresh;

                if (refresh2)
                {
                    string url = Config.ServerURL + "/GetNewTokens.ashx?Action=GetAccessToken&AccountId=" + Config.AccountID + "&Efrom=WXin&martmd5=" + DateTime.Now.Ticks;

                    //远程刷新
                    string access_token = RequestCommon.HttpGetData(url, "GET");

                    if (string.Compare("", access_token) != 0)
                    {
                        JObject jObject = JsonConvert.DeserializeObject(access_token) as JObject;

                        if (CheckData.Check_Bool(jObject["states"]))
                        {
                            LogHelper.Log("获取minpro_access_token出错：" + CheckData.Check_String(jObject["errormsg"]));
                        }
                        else
                        {
                            //获取最新的access_token
                            tokenItem = JsonConvert.DeserializeObject<TokenItem>(jObject["access_token"].ToString());

                            tokenItem.kind = 5;
                            tokenItem.createtime = DateTime.Now;
                            // Stored under kind 5, replacing any earlier kind 5 row.
                            AddCacheModel(tokenItem);
                        }
                    }

                    //token 过期 清空
                    if (tokenItem != null && tokenItem.createtime.AddMilliseconds(tokenItem.expires_in) < DateTime.Now)
                    {
                        // A kind 5 token past expiry is not returned.
                        tokenItem = null;//过期了
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Errors are logged and the token held so far is returned.
                LogHelper.Log("获取万名企业号access_token失败:" + ex.ToString());
            }

            return tokenItem;

        }


        /// <summary>
        /// 重置 万名企业号
        /// </summary>
       [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool ResetQYAccessToken()
        {
            // Removes the kind 5 row so the next GetQYAccessToken call refetches; false when
            // nothing was cached.
            return RemoveCacheModel<TokenItem>(" kind=5");
        }
    }
}
