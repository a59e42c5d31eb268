/*
 * Stores, removes and reads chat pin records for visitors in an SQLite database, using
 * parameterised SQL from ChatTopConfig with parameter names from BaseConfig. All four methods
 * first require the inherited connection string to be non-empty; otherwise they log and return
 * false or null. Each call opens and closes its own connection inside one shared static
 * reader/writer lock. Set and remove take the write lock and run inside a transaction. The two
 * readers take the read lock, so they can run at the same time as each other but never alongside a
 * write. Failures are logged and never rethrown.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SQLite;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public class ChatTopData:BaseData
    {
        /// <summary>
        /// Static, so one lock guards the database file for every ChatTopData instance; a read
        /// waits until no thread holds the write lock.
        /// </summary>
        static ReaderWriterLockSlim rwLock = new ReaderWriterLockSlim();       

        /// <summary>
        /// 置顶记录
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool SetChatTopItem(ChatTopItem item)
        {
            bool b = false;
            // A null or empty connection string returns false here before any lock is taken.
            bool Configb = string.IsNullOrEmpty(_ConnectionString);
            if (Configb)
            {
                LogHelper.Log("未初始化");
                return b;
            }
            #region 正式
            // A null item returns false with nothing logged and no lock taken.
            if (item != null)
            {
                try
                {
                    // Entered inside the try so that the finally block releases it on every path,
                    // including failures to open the connection.
                    rwLock.EnterWriteLock();
                    using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                    {
                        using (SQLiteCommand cmd = new SQLiteCommand())
                        {
                            conn.Open();
                            cmd.Connection = conn;
                            SQLiteHelper sh = new SQLiteHelper(cmd);
                            // The insert runs in its own transaction so that a failed Execute is
                            // rolled back rather than left half-applied.
                            sh.BeginTransaction();
                            try
                            {
                                string strSql = "";
                                Dictionary<string, object> dict = new Dictionary<string, object>();
                                // The four values are bound under BaseConfig parameter names that
                                // the insertSet SQL must use; a missing key there would fail at
                                // Execute and end in a rollback.
                                dict.Add(BaseConfig.parameter_visitorid, item.visitorid);
                                dict.Add(BaseConfig.parameter_istop, item.istop);
                                dict.Add(BaseConfig.parameter_settime, item.settime);
                                dict.Add(BaseConfig.parameter_operatorid, item.operatorid);
                                strSql = ChatTopConfig.insertSet;
                                sh.Execute(strSql, dict);
                                sh.Commit();
                                // Set only after Commit returns, so true means the row was
                                // committed.
                                b = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("SetChatTopItem执行出错：" + ex.ToString());
                                // b stays false. If Rollback itself throws, the outer catch logs
                                // it, and the using blocks still dispose the connection.
                                sh.Rollback();
                            }
                            conn.Close();
                        }
                    }
                }
                catch (Exception e0)
                {
                    LogHelper.Log("SetChatTopItem执行出错：" + e0.ToString());
                }
                finally
                {
                    rwLock.ExitWriteLock();
                }
            }
            #endregion
            return b;
        }

        /// <summary>
        /// 删除聊天置顶
        /// </summary>
        /// <param name="visitorid"></param>
        /// <returns></returns>
        public bool RemoveChatTopItem(string visitorid)
        {
            // Success depends only on the statement running; removing a visitorid that has no pin
            // still commits and returns true.
            bool b = false;
            bool Configb = string.IsNullOrEmpty(_ConnectionString);
            if (Configb)
            {
                LogHelper.Log("未初始化");
                return b;
            }
            #region 正式
            try
            {
                rwLock.EnterWriteLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        sh.BeginTransaction();
                        try
                        {
                            string strSql = "";
                            strSql = ChatTopConfig.RemoveItem;
                            Dictionary<string, object> dict = new Dictionary<string, object>();
                            // visitorid is bound as given, including null, and the RemoveItem SQL
                            // decides what matches.
                            dict.Add(BaseConfig.parameter_visitorid, visitorid);
                            sh.Execute(strSql, dict);
                            sh.Commit();
                            b = true;
                        }
                        catch (Exception e0)
                        {
                            LogHelper.Log("RemoveChatTopItem：" + e0.ToString());
                            sh.Rollback();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception e0)
            {
                LogHelper.Log("RemoveChatTopItem：" + e0.ToString());
            }
            finally
            {
                rwLock.ExitWriteLock();
            }
            #endregion
            return b;
        }

        /// <summary>
        /// 读取一条记录
        /// </summary>
        /// <param name="visitorid"></param>
        /// <returns></returns>
        public ChatTopItem GetChatTopItem(string visitorid)
        {
            ChatTopItem item = null;
            bool Configb = string.IsNullOrEmpty(_ConnectionString);
            if (Configb)
            {
                LogHelper.Log("未初始化");
                return item;
            }
            #region 正式
            try
            {
                // Read lock: several GetChatTopItem or GetChatTopItemTable calls may overlap, but
                // not a Set or Remove.
                rwLock.EnterReadLock();
                string strSql = ChatTopConfig.getItem;
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        Dictionary<string, object> dict = new Dictionary<string, object>();
                        dict.Add(BaseConfig.parameter_visitorid, visitorid);
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        try
                        {
                            DataTable dt = sh.Select(strSql, dict);
                            // Returns null both when no row matches and when the query fails, so
                            // callers cannot tell the two apart.
                            if (dt != null && dt.Rows.Count > 0)
                            {
                                // Only the first row is mapped. Any further rows with the same
                                // visitorid are ignored.
                                item = dt.Rows[0].RowToModel<ChatTopItem>();                               
                            }
                        }
                        catch (Exception e0)
                        {
                            LogHelper.Log("GetChatTopItem：" + e0.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception e0)
            {
                LogHelper.Log("GetChatTopItem：" + e0.ToString());
            }
            finally
            {
                rwLock.ExitReadLock();
            }
            #endregion
            return item;
        }

        /// <summary>
        /// 获取聊天置顶Table
        /// </summary>
        /// <param name="maxcount"></param>
        /// <returns></returns>
        public DataTable GetChatTopItemTable(int maxcount = 500)
        {
            DataTable dt = null;
            bool Configb = string.IsNullOrEmpty(_ConnectionString);
            if (Configb)
            {
                LogHelper.Log("未初始化");
                return dt;
            }
            #region 正式
            try
            {
                rwLock.EnterReadLock();
                // maxcount is appended to the end of the SQL text rather than bound as a
                // parameter. With the default 500, the statement is getItemTable followed directly
                // by 500. Because it is an int, only digits and a leading minus sign can reach the
                // SQL.
                string strSql = ChatTopConfig.getItemTable + maxcount;
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        try
                        {
                            // Uses the Select overload without a parameter dictionary, since the
                            // only variable part is already in the text.
                            dt=sh.Select(strSql);
                        }
                        catch (Exception e0)
                        {
                            LogHelper.Log("GetChatTopItemTable：" + e0.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception e0)
            {
                LogHelper.Log("GetChatTopItemTable：" + e0.ToString());
            }
            finally
            {
                // Released even when opening the connection throws, so a failed read never blocks
                // later writers.
                rwLock.ExitReadLock();
            }
            #endregion
            return dt;
        }
    }
}
