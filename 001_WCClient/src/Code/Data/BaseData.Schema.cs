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

        /// <summary>
        /// 新建库文件并执行建表脚本
        /// </summary>
        private void CreateDatabase(string scriptFile, string sqliteFile)
        {
            string script = File.ReadAllText(scriptFile);
            using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + sqliteFile))
            {
                conn.Open();
                using (SQLiteCommand cmd = new SQLiteCommand(script, conn))
                {
                    cmd.ExecuteNonQuery();
                }
            }
        }
    }
}
