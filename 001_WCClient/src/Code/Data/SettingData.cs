/*
 * Reads and writes name/value rows of a SQLite SETTING table, either as one setting, as a batch
 * from a dictionary, or all at once mapped onto a UserSetting object. Every method opens its own
 * connection from _ConnectionString and runs its SQL through an SQLiteHelper wrapped around a
 * fresh command. A static reader-writer lock shared by all instances serializes the two update
 * methods against each other and against reads, while several GetSettingItem calls may read
 * together. Failures are logged and reported through the return value, not thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using WCClient.Code.Common;
using System.Threading;
using System.IO;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public class SettingData : BaseData
    {
        /// <summary>
        /// Static, so the lock is shared by every SettingData instance. Writes from different
        /// instances therefore still exclude each other and any running read.
        /// </summary>
        private static ReaderWriterLockSlim m_ReadWriteLock;

        /// <summary>
        /// Runs once before first use of the class, so the lock exists before any method can enter
        /// it.
        /// </summary>
        static SettingData()
        {
            m_ReadWriteLock = new ReaderWriterLockSlim() ;
        }
        /// <summary>
        /// 更新设置数据
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public bool UpdateSetting(string name, object value)
        {
            bool result = false;
            // Returns before the try block, so the finally never calls ExitWriteLock for a lock
            // that was never entered.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                WCClient.Code.Common.LogHelper.Log("error no database file");
                return false;
            }
            try
            {
                // A ReaderWriterLockSlim built with the default constructor does not allow
                // recursion. A thread that already holds this lock and calls in again gets a
                // LockRecursionException.
                m_ReadWriteLock.EnterWriteLock();
                string sql = string.Empty;
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd=new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection= conn;
                        SQLiteHelper sqlh = new SQLiteHelper(cmd);
                        try
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            dic.Add("@NAME", name);
                            dic.Add("@VALUE", value);
                            sql = "select count(*) from SETTING where name=@NAME";
                            // Upsert by count. With an existing row for the name the count is 1,
                            // so the UPDATE runs; with none it is 0, so the INSERT runs. Holding
                            // the write lock keeps other callers of this class from slipping a
                            // write in between the check and the write.
                            if (CheckData.Check_Int(sqlh.ExecuteScalar(sql, dic)) > 0)
                            {
                                sql = "update setting set VALUE=@VALUE where NAME=@NAME";
                                sqlh.Execute(sql, dic);
                            }
                            else
                            {
                                sql = "insert into setting(NAME,VALUE)VALUES(@NAME,@VALUE)";
                                sqlh.Execute(sql, dic);
                            }
                            // Set only after both statements finish without throwing. Any failure
                            // leaves it false and is logged by the catch below.
                            result = true;
                        }
                        catch (Exception e1)
                        {
                            LogHelper.Log("insert setting" + e1.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                // Catches failures outside the inner try, such as opening the connection.
                LogHelper.Log("insert setting" + e.ToString());
            }
            finally
            {
                m_ReadWriteLock.ExitWriteLock();
            }
            return result;
        }
        /// <summary>
        /// 将字典类型的设置项更新到数据库
        /// </summary>
        /// <param name="settings"></param>
        /// <returns></returns>
        public bool UpdateSettings(Dictionary<string, object> settings)
        {
            bool result = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                WCClient.Code.Common.LogHelper.Log("error no database file");
                return result;
            }
            try
            {

                m_ReadWriteLock.EnterWriteLock();
                try
                {
                    // Marks the account cache directory as just written. Any failure here is
                    // swallowed, so the settings update still goes ahead.
                    System.IO.Directory.SetLastWriteTime(Config.AccountCacheDir, DateTime.Now);
                }
                catch { }
                string sql = string.Empty;
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper sqlh = new SQLiteHelper(cmd);
                        try
                        {
                            // One parameter dictionary is reused for every pair. It is cleared
                            // first each time so each name and value replaces the previous pair's.
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            // Each pair is written as its own statement, not inside a transaction.
                            // If one pair fails, pairs already written stay in the table and the
                            // method returns false. An empty dictionary writes nothing and returns
                            // true. A null dictionary throws here, is logged, and returns false.
                            foreach (KeyValuePair<string, object> pair in settings)
                            {
                                dic.Clear();
                                dic.Add("@NAME", pair.Key);
                                dic.Add("@VALUE", pair.Value);
                                sql = "select count(*) from SETTING where name=@NAME";
                                if (CheckData.Check_Int(sqlh.ExecuteScalar(sql, dic)) > 0)
                                {
                                    sql = "update SETTING set VALUE=@VALUE WHERE NAME=@NAME";
                                    sqlh.Execute(sql, dic);
                                }
                                else
                                {
                                    sql = "insert into setting(NAME,VALUE)VALUES(@NAME,@VALUE)";
                                    sqlh.Execute(sql, dic);
                                }
                            }
                            result = true;
                        }
                        catch (Exception e1)
                        {
                            LogHelper.Log("insert setting" + e1.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                WCClient.Code.Common.LogHelper.Log("insert setting" + e.ToString());
            }
            finally
            {
                m_ReadWriteLock.ExitWriteLock();
            }
            return result;
        }
        /// <summary>
        /// 获取配置项
        /// </summary>
        /// <returns></returns>
        public UserSetting GetSettingItem()
        {
            // Created before any checks, so callers always get an object back. It is left in its
            // default state when the database is unavailable or the query fails.
            UserSetting item = new UserSetting();
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                WCClient.Code.Common.LogHelper.Log("error no database file");
                return item;
            }
            try
            {
                // A read lock lets several reads run at once but waits while either update method
                // holds the write lock.
                m_ReadWriteLock.EnterReadLock();
                string sql = ("select NAME,VALUE from SETTING");
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {                       

                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper sqlh = new SQLiteHelper(cmd);
                        try
                        {
                            DataTable dt = (DataTable)sqlh.Select(sql);

                            if (dt != null)
                            {
                                if (dt.Rows.Count > 0)
                                {
                                    foreach (DataRow dr in dt.Rows)
                                    {
                                        // Each row is handed to CheckData.SetField, keyed by its
                                        // NAME text with the raw VALUE, to fill in the matching
                                        // part of the UserSetting.
                                        CheckData.SetField<UserSetting>(item, dr["NAME"].ToString(), dr["VALUE"]);
                                    }
                                }
                            }

                        }
                        catch (Exception e1)
                        {
                            // An error partway through the rows is logged. Rows applied before the
                            // error stay set on the returned item.
                            LogHelper.Log("getsetting data" + e1.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("getsetting data" + e.ToString());
            }
            finally
            {
                m_ReadWriteLock.ExitReadLock();
            }

            return item;
        }
    }
}
