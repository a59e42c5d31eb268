/*
 * Locates or creates account SQLite database files and builds connection strings for them.
 * GetSqliteFile resolves a directory, creates the database from a template script when it is
 * absent, and returns the full path, or null on failure. The UserHistoryPwd flag steers password
 * handling there and the secret chosen in GetSQLiteConnectionString.
 */
using System;
using System.IO;
using WCClient.Code.Common;
using System.Data.SQLite;
namespace WCClient.Code.Data
{
    /// <summary>
    /// 数据库操作基础类
    /// </summary>
    public partial class BaseData
    {
        public string _ConnectionString;
        public bool UserHistoryPwd;
        public BaseData()
        {
            // The flag is set before the connection string is built, so any use of it during
            // construction sees false.
            UserHistoryPwd = false;
            _ConnectionString = GetAccountConnectionString();
        }
        /// <summary>
        /// 获取sqlite数据库文件
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public virtual string GetSqliteFile(string template, string filename, string path = null)
        {
            string sqliteFile = string.Empty;
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    // With no path given, files go under the account cache directory.
                    sqliteFile = Config.AccountCacheDir;
                }
                else
                {
                    sqliteFile = path;
                }

                if (!Directory.Exists(sqliteFile))
                {
                    Directory.CreateDirectory(sqliteFile);
                }
                // The filename is appended by plain concatenation, so the directory value must
                // already end with a path separator.
                sqliteFile += filename;
                if (!File.Exists(sqliteFile))
                {
                    // The database is created from the schema script only when it is missing, so an
                    // existing account database is never overwritten.
                    CreateDatabase(Config.AppStartPath + template, sqliteFile);
                    // Only a newly created database gets its password reset, using the history
                    // password and the decrypted key.
                    if (UserHistoryPwd)
                    {
                        SQLiteHelper.ResetPassword(sqliteFile, Config.HistoryPWD, Encryption.Decrypt("AES1", Config.EncryptKey));
                    }
                }
                else if (File.Exists(sqliteFile))
                {
                    // Any attribute other than Normal, such as read-only, is cleared before the
                    // file is used.
                    if (File.GetAttributes(sqliteFile) != FileAttributes.Normal)
                    {
                        File.SetAttributes(sqliteFile, FileAttributes.Normal);
                    }
                }
                else
                {
                    sqliteFile = null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("sqlite初始化失败：" + ex);
                // Callers receive null rather than an exception when setup fails.
                sqliteFile = null;
            }
            return sqliteFile;
        }
        /// <summary>
        /// 获取sqlite数据库连接字符串
        /// </summary>
        /// <param name="sqlitePath"></param>
        /// <returns></returns>
        public virtual string GetSQLiteConnectionString(string sqlitePath)
        {
            string connectionString = "Data Source=" + sqlitePath + ";Default Timeout=60000;SyncMode=Off;Pooling=true";

            // The flag picks the secret passed to string.Format: normally the decrypted key,
            // otherwise Config.HistoryPWD.
            if (!UserHistoryPwd)
            {
                connectionString = string.Format(connectionString, Encryption.Decrypt("AES1", Config.EncryptKey));
            }
            else
            {
                connectionString = string.Format(connectionString, Config.HistoryPWD);
            }
            return connectionString;
        }
    }
}
