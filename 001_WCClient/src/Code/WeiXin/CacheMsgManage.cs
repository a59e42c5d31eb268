/*
 * Keeps a local SQLite cache of chat messages in a table named Data inside one database file under
 * the account cache directory. It can insert one or many messages, delete by MsgId, and read
 * messages back as pages or as a full filtered list. Every public method first resolves the file
 * path through getDatabaseFile, which may create the file by copying a template, and only then
 * takes the shared static reader/writer lock: the write lock for inserts and deletes, the read
 * lock for queries. Each call opens its own connection, and failures are logged and turned into a
 * false result or an empty list instead of being thrown. The query methods splice caller-supplied
 * filter and ordering text into the SQL and map each row into a CacheMsgItem field by field.
 */
using System;
using System.IO;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Code.WeiXin
{
    public class CacheMsgManage
    {
        /// <summary>
        /// One lock guards every access to the cache file in this process. It uses the default
        /// no-recursion policy, and getDatabaseFile can take the write lock itself, so each public
        /// method resolves the path before entering the lock.
        /// </summary>
        private static ReaderWriterLockSlim accountCacheDBLocker = new ReaderWriterLockSlim();
        #region 获取账号数据库文件地址
        /// <summary>
        /// 获取账号数据库文件地址
        /// </summary>
        /// <param name="isCreate">是否创建</param>
        /// <returns></returns>
        private static string getDatabaseFile(bool isCreate)
        {
            // Returns the full path of the cache database, or null in two cases: the file is
            // missing and isCreate is false, or any step fails. The returned path is the file
            // every other method opens.
            try
            {
                // The path is built by plain concatenation, so AccountCacheDir must end with a
                // directory separator for the file to land inside that directory.
                string dbFile = Config.AccountCacheDir;
                dbFile = dbFile + "MsgCacheList.db";
                // The creation branch runs only when the file is absent and the caller asked for
                // creation; every caller in this class passes true.
                if (File.Exists(dbFile) == false && isCreate)
                {
                    //检测模板
                    string tmplFile = Path.Combine(Config.AccountCacheDir, "MsgCacheList.db");
                    // If a database already sits at the Path.Combine location, it is given the
                    // AppMsgType column and copied to dbFile. Otherwise the copy bundled under the
                    // application's Config folder is used.
                    if (File.Exists(tmplFile))
                    {
                        try
                        {
                            // The write lock keeps readers and writers in this process off the
                            // file while its schema is changed and copied.
                            accountCacheDBLocker.EnterWriteLock();
                            using (SQLiteConnection conn = new SQLiteConnection(WeiXinApp.GetSQLiteConnectionString(tmplFile)))
                            {
                                using (SQLiteCommand cmd = new SQLiteCommand())
                                {
                                    conn.Open();
                                    cmd.Connection = conn;
                                    SQLiteHelper helper = new SQLiteHelper(cmd);
                                    try
                                    {
                                        // This column map, passed to AddTableColumns for table
                                        // Data, names AppMsgType as int, the column the insert and
                                        // read methods rely on.
                                        Dictionary<string, string> dic = new Dictionary<string, string>();
                                        dic.Add("AppMsgType", "int");
                                        helper.AddTableColumns("Data", dic);
                                        // The copy runs after the column step, while the
                                        // connection is still open. If either step throws, dbFile
                                        // becomes null and no path is handed back.
                                        File.Copy(tmplFile, dbFile);
                                    }
                                    finally
                                    {
                                        conn.Close();
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A null result tells callers to give up; SaveMsg and the other
                            // methods then return false or an empty list.
                            dbFile = null;
                            LogHelper.Log("获取账号数据库文件地址 " + ex.ToString());
                        }
                        finally
                        {
                            accountCacheDBLocker.ExitWriteLock();
                        }
                        return dbFile;
                    }
                    else
                    {
                        // In the fallback, the database shipped in the application's Config folder
                        // is copied as is, with no column step and without the lock. A copy
                        // failure lands in the outer catch and yields null.
                        File.Copy(Application.StartupPath + "/Config/MsgCacheList.db", dbFile);
                        return dbFile;
                    }
                }
                else if (File.Exists(dbFile))
                {
                    // An existing file with any attribute set, such as read-only or hidden, is
                    // reset to Normal, which clears those flags before SQLite opens it for
                    // writing.
                    if (File.GetAttributes(dbFile) != FileAttributes.Normal)
                        File.SetAttributes(dbFile, FileAttributes.Normal);
                    return dbFile;
                }
                else
                {
                    // This branch is reached only when the file is absent and isCreate is false.
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("获取账号数据库文件地址 " + ex.ToString());
                return null;
            }
        }
        #endregion
        #region 保存消息
        /// <summary>
        /// Inserts one row into Data per item and returns true only when every insert ran. A null
        /// or empty list, or a missing database file, returns false without the lock ever being
        /// taken.
        /// </summary>
        public static bool SaveMsgs(List<CacheMsgItem> list)
        {
            bool flag = false;
            try
            {
                if (list == null || list.Count == 0)
                {
                    return flag;
                }
                // The path is resolved before taking the write lock, because getDatabaseFile may
                // take that same lock and the lock does not allow re-entry.
                string dbFile = getDatabaseFile(true);
                if (dbFile == null)
                {
                    return flag;
                }
                // The lock is held until the finally block, so all inserts for the list happen
                // under one exclusive hold.
                accountCacheDBLocker.EnterWriteLock();
                using (SQLiteConnection conn = new SQLiteConnection(WeiXinApp.GetSQLiteConnectionString(dbFile)))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {

                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        // All 13 values are bound as parameters. id is not in the column list, so
                        // its value is whatever the table assigns.
                        string strSQL = "insert into Data(MsgId, CreateTime, Content, Type,Owner,OwnerNickName,NickName,DisplayName,Kind,OperatorID,OperatorName,GroupUser,AppMsgType)values(@MsgId, @CreateTime, @Content, @Type,@Owner,@OwnerNickName,@NickName,@DisplayName,@Kind,@OperatorID,@OperatorName,@GroupUser,@AppMsgType)";
                        // One dictionary is reused for every item; each pass overwrites all 13
                        // keys, so no value carries over from one item to the next.
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        try
                        {
                            // The inserts are not wrapped in a transaction. If item 3 of 5 fails,
                            // items 1 and 2 stay in the table, items 3 to 5 are not written, and
                            // the result is false.
                            foreach (CacheMsgItem item in list)
                            {
                                dic["@MsgId"] = item.MsgId;
                                dic["@CreateTime"] = item.CreateTime;
                                dic["@Content"] = item.Content;
                                dic["@Type"] = item.Type;
                                dic["@Owner"] = item.Owner;
                                dic["@OwnerNickName"] = item.OwnerNickName;
                                dic["@NickName"] = item.NickName;
                                dic["@DisplayName"] = item.DisplayName;
                                dic["@Kind"] = item.Kind;
                                dic["@OperatorID"] = item.OperatorID;
                                dic["@OperatorName"] = item.OperatorName;
                                dic["@GroupUser"] = item.GroupUser;
                                dic["@AppMsgType"] = item.AppMsgType;
                                helper.ExecuteScalar(strSQL, dic);
                            }
                            // The result becomes true only after the whole loop has finished.
                            flag = true;
                        }
                        catch (Exception ex)
                        {
                            // Insert errors are caught here so the connection is still closed
                            // below.
                            LogHelper.Log("[SaveMsg]-cache " + ex.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("[SaveMsg]-cache " + ex.ToString());
            }
            finally
            {
                // The early returns and any failure before EnterWriteLock also pass through this
                // finally, so the lock is released only if this thread actually holds it.
                if (accountCacheDBLocker.IsWriteLockHeld)
                    accountCacheDBLocker.ExitWriteLock();
            }
            return flag;
        }
        /// <summary>
        /// Single-message form of SaveMsgs, with the same SQL, lock and return rules; a null msg
        /// returns false.
        /// </summary>
        public static bool SaveMsg(CacheMsgItem msg)
        {
            
            bool flag=false;
            try
            {
                if (msg == null)
                {
                    return flag;
                }
                // As in SaveMsgs, the path is resolved before the lock is entered.
                string dbFile = getDatabaseFile(true);
                if (dbFile == null)
                {
                    return flag;
                }
                accountCacheDBLocker.EnterWriteLock();
                using (SQLiteConnection conn = new SQLiteConnection(WeiXinApp.GetSQLiteConnectionString(dbFile)))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {

                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        string strSQL = "insert into Data(MsgId, CreateTime, Content, Type,Owner,OwnerNickName,NickName,DisplayName,Kind,OperatorID,OperatorName,GroupUser,AppMsgType)values(@MsgId, @CreateTime, @Content, @Type,@Owner,@OwnerNickName,@NickName,@DisplayName,@Kind,@OperatorID,@OperatorName,@GroupUser,@AppMsgType)";
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        try
                        {
                            dic["@MsgId"] = msg.MsgId;
                            dic["@CreateTime"] = msg.CreateTime;
                            dic["@Content"] = msg.Content;
                            dic["@Type"] = msg.Type;
                            dic["@Owner"] = msg.Owner;
                            dic["@OwnerNickName"] = msg.OwnerNickName;
                            dic["@NickName"] = msg.NickName;
                            dic["@DisplayName"] = msg.DisplayName;
                            dic["@Kind"] = msg.Kind;
                            dic["@OperatorID"] = msg.OperatorID;
                            dic["@OperatorName"] = msg.OperatorName;
                            dic["@GroupUser"] = msg.GroupUser;
                            dic["@AppMsgType"] = msg.AppMsgType;

                            helper.ExecuteScalar(strSQL, dic);
                            // True means the insert ran without throwing; the number of affected
                            // rows is not checked.
                            flag = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("[SaveMsg]-cache " + ex.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("[SaveMsg]-cache " + ex.ToString());
            }
            finally
            {
                if (accountCacheDBLocker.IsWriteLockHeld)
                    accountCacheDBLocker.ExitWriteLock();
            }
            return flag;
        }
        /// <summary>
        /// Removes every row whose MsgId equals msgid; a null or empty id returns false. Like the
        /// other methods, it creates the database file first if it is missing.
        /// </summary>
        public static bool DeleteMsg(string msgid)
        {
            bool flag = false;
            try
            {
                if (string.IsNullOrEmpty(msgid))
                {
                    return flag;
                }
                string dbFile = getDatabaseFile(true);
                if (dbFile == null)
                {
                    return flag;
                }
                accountCacheDBLocker.EnterWriteLock();

                using (SQLiteConnection conn = new SQLiteConnection(WeiXinApp.GetSQLiteConnectionString(dbFile)))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {

                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        string strSQL = "delete from Data where MsgId=@MsgId";
                        Dictionary<string, object> dic = new Dictionary<string, object>();
                        try
                        {
                            dic["@MsgId"] = msgid;
                            helper.ExecuteScalar(strSQL, dic);
                            // The result is true even when no row matched, since only a thrown
                            // error makes it false.
                            flag = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("[DeleteMsg]-cache " + ex.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("[DeleteMsg]-cache " + ex.ToString());
            }
            finally
            {
                if (accountCacheDBLocker.IsWriteLockHeld)
                    accountCacheDBLocker.ExitWriteLock();
            }
            return flag;
        }
        #endregion

        #region 获取消息
        /// <summary>
        /// Returns one page of rows from Data, and through recordCount the number of rows matching
        /// the filter across all pages. sql is raw WHERE-clause text without the keyword. order is
        /// appended exactly as given, so the caller supplies the whole ordering clause, including
        /// "order by".
        /// </summary>
        public static List<CacheMsgItem> GetCacheData(int currPage, int pageSize, ref int recordCount, string sql, string order)
        {
            List<CacheMsgItem> list = new List<CacheMsgItem>();
            try
            {
                // Even a read creates the database file when it is missing.
                string dbFile = getDatabaseFile(true);
                if (dbFile == null)
                {
                    return list;
                }
                // With the read lock, several queries may run at once, but none while a save,
                // delete or template copy holds the write lock.
                accountCacheDBLocker.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(WeiXinApp.GetSQLiteConnectionString(dbFile)))
                {
                    conn.Open();
                    // The page query and the count query both run inside this one transaction on
                    // the same connection.
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            string strSql = "select * from Data ";
                            // The count query gets the same filter but no order or limit, so it
                            // counts every matching row rather than only the page.
                            string strSqlCount = "select count(*) from Data ";
                            if (!string.IsNullOrEmpty(sql))
                            {
                                strSql = strSql + " where " + sql;
                                strSqlCount = strSqlCount + " where " + sql;
                            }
                            if (!string.IsNullOrEmpty(order))
                            {
                                strSql += order;
                            }
                            // The offset is (currPage - 1) * pageSize, with pages starting at 1.
                            // For example, currPage 3 with pageSize 20 gives limit 20 offset 40,
                            // which is rows 41 to 60.
                            strSql = strSql + " limit " + pageSize + " offset " + ((CheckData.Check_Int(currPage) - 1) * CheckData.Check_Int(pageSize));
                            cmd.CommandText = strSql;
                            using (SQLiteDataReader sdr = cmd.ExecuteReader())
                            {
                                // Each row is mapped by column name and every value goes through
                                // CheckData. id is read back from the table even though the
                                // inserts never set it.
                                while (sdr.Read())
                                {
                                    CacheMsgItem item = new CacheMsgItem();
                                    item.id = CheckData.Check_Int(sdr["id"]);
                                    item.Owner = CheckData.Check_String(sdr["Owner"]);
                                    item.Kind = CheckData.Check_Int(sdr["Kind"]);
                                    item.MsgId = CheckData.Check_String(sdr["MsgId"]);
                                    item.OwnerNickName = CheckData.Check_String(sdr["OwnerNickName"]);
                                    item.NickName = CheckData.Check_String(sdr["NickName"]);
                                    item.DisplayName = CheckData.Check_String(sdr["DisplayName"]);
                                    item.CreateTime = CheckData.Check_DateTime(sdr["CreateTime"]);
                                    item.Content = CheckData.Check_String(sdr["Content"]);
                                    item.Type = CheckData.Check_Int(sdr["Type"]);
                                    item.OperatorID = CheckData.Check_Int(sdr["OperatorID"]);
                                    item.OperatorName = CheckData.Check_String(sdr["OperatorName"]);
                                    item.GroupUser = CheckData.Check_String(sdr["GroupUser"]);
                                    item.AppMsgType = CheckData.Check_Int(sdr["AppMsgType"]);
                                    list.Add(item);
                                }
                            }
                            cmd.CommandText = strSqlCount;
                            // recordCount is assigned only here, so when the call fails earlier
                            // the caller's value is left unchanged.
                            recordCount = CheckData.Check_Int(cmd.ExecuteScalar());

                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // On failure, any rows already read stay in the returned list.
                LogHelper.Log("[GetCacheMsgList]-cache " + ex.ToString());
            }
            finally
            {
                // As in the write methods, the lock is released only if held, since the early
                // return for a missing file comes before the lock is taken.
                if (accountCacheDBLocker.IsReadLockHeld)
                    accountCacheDBLocker.ExitReadLock();
            }
            return list;
        }
        /// <summary>
        /// Jumps to the last page. It counts matching rows first, sets currPage to the final page
        /// number, and returns that page's rows; recordCount and currPage both come back through
        /// ref.
        /// </summary>
        public static List<CacheMsgItem> GetCacheDataLastPage(ref int currPage, int pageSize, ref int recordCount, string sql, string order)
        {
            List<CacheMsgItem> list = new List<CacheMsgItem>();
            string strSqlCount = "select count(*) from Data ";
            try
            {
                string dbFile = getDatabaseFile(true);
                if (dbFile == null)
                {
                    return list;
                }
                accountCacheDBLocker.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(WeiXinApp.GetSQLiteConnectionString(dbFile)))
                {
                    conn.Open();
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            string strSql = "select * from Data ";
                            
                            if (!string.IsNullOrEmpty(sql))
                            {
                                strSql = strSql + " where " + sql;
                                strSqlCount = strSqlCount + " where " + sql;
                            }
                            if (!string.IsNullOrEmpty(order))
                            {
                                strSql += order;
                            }
                            // Here the count runs before the page query, because the page number
                            // depends on it.
                            cmd.CommandText = strSqlCount;
                            recordCount = CheckData.Check_Int(cmd.ExecuteScalar());
                            // An empty result keeps currPage at 1, so the offset below is 0 rather
                            // than negative.
                            if (recordCount == 0)
                            {
                                currPage = 1;
                            }
                            else
                            {
                                // The last page is ceil(recordCount / pageSize). For example, 45
                                // rows at 20 per page gives ceil(2.25) = 3, so offset 40, and the
                                // page holds the remaining 5 rows.
                                currPage = (int)Math.Ceiling((double)recordCount / pageSize);
                            }
                            // Same offset formula as GetCacheData, now using the computed page.
                            strSql = strSql + " limit " + pageSize + " offset " + ((CheckData.Check_Int(currPage) - 1) * CheckData.Check_Int(pageSize));
                            cmd.CommandText = strSql;
                            using (SQLiteDataReader sdr = cmd.ExecuteReader())
                            {
                                while (sdr.Read())
                                {
                                    CacheMsgItem item = new CacheMsgItem();
                                    item.id = CheckData.Check_Int(sdr["id"]);
                                    item.Owner = CheckData.Check_String(sdr["Owner"]);
                                    item.Kind = CheckData.Check_Int(sdr["Kind"]);
                                    item.MsgId = CheckData.Check_String(sdr["MsgId"]);
                                    item.OwnerNickName = CheckData.Check_String(sdr["OwnerNickName"]);
                                    item.NickName = CheckData.Check_String(sdr["NickName"]);
                                    item.DisplayName = CheckData.Check_String(sdr["DisplayName"]);
                                    item.CreateTime = CheckData.Check_DateTime(sdr["CreateTime"]);
                                    item.Content = CheckData.Check_String(sdr["Content"]);
                                    item.Type = CheckData.Check_Int(sdr["Type"]);
                                    item.OperatorID = CheckData.Check_Int(sdr["OperatorID"]);
                                    item.OperatorName = CheckData.Check_String(sdr["OperatorName"]);
                                    item.GroupUser = CheckData.Check_String(sdr["GroupUser"]);
                                    item.AppMsgType = CheckData.Check_Int(sdr["AppMsgType"]);
                                    list.Add(item);
                                }
                            }

                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // If the count succeeded but the page query failed, currPage and recordCount
                // already hold their new values while the list is empty.
                LogHelper.Log("[GetCacheMsgList]-cache " + ex.ToString());
            }
            finally
            {
                if (accountCacheDBLocker.IsReadLockHeld)
                    accountCacheDBLocker.ExitReadLock();
            }
            return list;
        }
        /// <summary>
        /// Despite the name, returns every row matching sql in the given order, with no limit,
        /// offset or count. The filter and order text follow the same rules as in GetCacheData.
        /// </summary>
        public static List<CacheMsgItem> GetCacheDataLastPage(string sql, string order)
        {
            List<CacheMsgItem> list = new List<CacheMsgItem>();
            try
            {
                string dbFile = getDatabaseFile(true);
                if (dbFile == null)
                {
                    return list;
                }
                accountCacheDBLocker.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(WeiXinApp.GetSQLiteConnectionString(dbFile)))
                {
                    conn.Open();
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand(conn))
                        {
                            string strSql = "select * from Data ";                            
                            if (!string.IsNullOrEmpty(sql))
                            {
                                strSql = strSql + " where " + sql; 
                            }
                            if (!string.IsNullOrEmpty(order))
                            {
                                strSql += order;
                            }                            
                            // Without a limit, the whole matching set is loaded into one list in
                            // memory.
                            cmd.CommandText = strSql;
                            using (SQLiteDataReader sdr = cmd.ExecuteReader())
                            {
                                while (sdr.Read())
                                {
                                    CacheMsgItem item = new CacheMsgItem();
                                    item.id = CheckData.Check_Int(sdr["id"]);
                                    item.Owner = CheckData.Check_String(sdr["Owner"]);
                                    item.Kind = CheckData.Check_Int(sdr["Kind"]);
                                    item.MsgId = CheckData.Check_String(sdr["MsgId"]);
                                    item.OwnerNickName = CheckData.Check_String(sdr["OwnerNickName"]);
                                    item.NickName = CheckData.Check_String(sdr["NickName"]);
                                    item.DisplayName = CheckData.Check_String(sdr["DisplayName"]);
                                    item.CreateTime = CheckData.Check_DateTime(sdr["CreateTime"]);
                                    item.Content = CheckData.Check_String(sdr["Content"]);
                                    item.Type = CheckData.Check_Int(sdr["Type"]);
                                    item.OperatorID = CheckData.Check_Int(sdr["OperatorID"]);
                                    item.OperatorName = CheckData.Check_String(sdr["OperatorName"]);
                                    item.GroupUser = CheckData.Check_String(sdr["GroupUser"]);
                                    item.AppMsgType = CheckData.Check_Int(sdr["AppMsgType"]);
                                    list.Add(item);
                                }
                            }

                        }
                        trans.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("[GetCacheMsgList]-cache " + ex.ToString());
            }
            finally
            {
                if (accountCacheDBLocker.IsReadLockHeld)
                    accountCacheDBLocker.ExitReadLock();
            }
            return list;
        }
        #endregion
    }
}
