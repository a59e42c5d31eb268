// Stand-in for the outside SQLiteHelper class (namespace System.Data.SQLite, not part of the provider):
// a small helper over an SQLiteCommand of the real provider, written from its callers. Values always go in
// as parameters; a parameter name may be given with or without its '@'.
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json.Linq;

namespace System.Data.SQLite
{
    public class SQLiteHelper
    {
        private readonly SQLiteCommand cmd;

        public SQLiteHelper(SQLiteCommand command)
        {
            cmd = command;
        }

        private void Prepare(string sql, Dictionary<string, object> parameters)
        {
            cmd.CommandText = sql;
            cmd.Parameters.Clear();
            if (parameters == null) return;
            foreach (KeyValuePair<string, object> p in parameters)
                cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
        }

        public DataTable Select(string sql, Dictionary<string, object> parameters = null)
        {
            Prepare(sql, parameters);
            DataTable dt = new DataTable();
            using (SQLiteDataAdapter da = new SQLiteDataAdapter(cmd))
                da.Fill(dt);
            return dt;
        }

        public DataTable ExecuteDataTable(string sql)
        {
            return Select(sql);
        }

        public int ExecuteNonQuery(string sql, Dictionary<string, object> parameters = null)
        {
            Prepare(sql, parameters);
            return cmd.ExecuteNonQuery();
        }

        public int Execute(string sql, Dictionary<string, object> parameters = null)
        {
            return ExecuteNonQuery(sql, parameters);
        }

        public object ExecuteScalar(string sql, Dictionary<string, object> parameters = null)
        {
            Prepare(sql, parameters);
            return cmd.ExecuteScalar();
        }

        public T ExecuteScalar<T>(string sql, Dictionary<string, object> parameters = null)
        {
            object o = ExecuteScalar(sql, parameters);
            if (o == null || o is DBNull) return default(T);
            return (T)Convert.ChangeType(o, typeof(T));
        }

        /// <summary>UPDATE table SET each data column WHERE colCond = varCond.</summary>
        public int Update(string table, Dictionary<string, object> data, string colCond, object varCond)
        {
            return Update(table, data, new Dictionary<string, object> { { colCond, varCond } });
        }

        /// <summary>UPDATE table SET each data column WHERE every cond column equals its value.</summary>
        public int Update(string table, Dictionary<string, object> data, Dictionary<string, object> cond)
        {
            StringBuilder sb = new StringBuilder("UPDATE [" + table + "] SET ");
            Dictionary<string, object> pars = new Dictionary<string, object>();
            int i = 0;
            foreach (KeyValuePair<string, object> kv in data)
            {
                sb.Append(i > 0 ? "," : "").Append("[" + kv.Key + "]=@v" + i);
                pars.Add("@v" + i, kv.Value);
                i++;
            }
            i = 0;
            foreach (KeyValuePair<string, object> kv in cond)
            {
                sb.Append(i == 0 ? " WHERE " : " AND ").Append("[" + kv.Key + "]=@c" + i);
                pars.Add("@c" + i, kv.Value);
                i++;
            }
            return ExecuteNonQuery(sb.ToString(), pars);
        }

        public void BeginTransaction()
        {
            cmd.Transaction = cmd.Connection.BeginTransaction();
        }

        public void Commit()
        {
            cmd.Transaction.Commit();
            cmd.Transaction = null;
        }

        public void Rollback()
        {
            cmd.Transaction.Rollback();
            cmd.Transaction = null;
        }

        /// <summary>Adds each column (name, type) that the table does not have yet.</summary>
        public void AddTableColumns(string table, Dictionary<string, string> columns)
        {
            DataTable info = Select("PRAGMA table_info([" + table + "])");
            HashSet<string> have = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (DataRow r in info.Rows)
                have.Add(r["name"].ToString());
            foreach (KeyValuePair<string, string> c in columns)
                if (!have.Contains(c.Key))
                    ExecuteNonQuery("ALTER TABLE [" + table + "] ADD COLUMN [" + c.Key + "] " + c.Value);
        }

        /// <summary>Opens the database file with oldPassword and changes its password to newPassword.</summary>
        public static void ResetPassword(string file, string newPassword, string oldPassword)
        {
            string cs = "Data Source=" + file + (string.IsNullOrEmpty(oldPassword) ? "" : ";Password=" + oldPassword);
            using (SQLiteConnection conn = new SQLiteConnection(cs))
            {
                conn.Open();
                conn.ChangePassword(newPassword);
            }
        }

        /// <summary>The one caller names no database (only the SQL and a number), so there is nothing to run it on.</summary>
        public static JArray executeDataJSONArray(string sql, int mode)
        {
            throw new NotSupportedException("executeDataJSONArray: the caller names no database");
        }
    }
}
