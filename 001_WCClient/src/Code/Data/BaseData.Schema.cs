using System.Data.SQLite;
using System.IO;

namespace WCClient.Code.Data
{
    public partial class BaseData
    {
        /// <summary>The schema script beside the program, and the account database it creates.</summary>
        public const string SchemaFile = "WCClient.sql";
        public const string DatabaseFile = "WCClient.db";

        /// <summary>
        /// 当前账号本地库的连接串；库文件不可用时为空
        /// </summary>
        private string GetAccountConnectionString()
        {
            string sqliteFile = GetSqliteFile(SchemaFile, DatabaseFile);
            return string.IsNullOrEmpty(sqliteFile) ? string.Empty : GetSQLiteConnectionString(sqliteFile);
        }

        private static readonly object createLock = new object();

        /// <summary>
        /// 新建库文件并执行建表脚本：一次一个线程，在旁边的临时文件里建好再移到位，别的线程看不到建了一半的库
        /// </summary>
        private void CreateDatabase(string scriptFile, string sqliteFile)
        {
            lock (createLock)
            {
                if (File.Exists(sqliteFile))
                {
                    return;
                }
                string script = File.ReadAllText(scriptFile);
                string tempFile = sqliteFile + ".new";
                File.Delete(tempFile);
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + tempFile))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(script, conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                File.Move(tempFile, sqliteFile);
            }
        }
    }
}
