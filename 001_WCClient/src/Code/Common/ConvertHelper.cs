using System.Collections.Generic;
using System.Data;
using System.Reflection;

namespace WCClient.Code.Common
{
    /// <summary>
    /// 数据表与模型列表互转（列名对应属性名）
    /// </summary>
    public class ConvertHelper<T> where T : new()
    {
        public static List<T> DataTableToList(DataTable dt)
        {
            List<T> list = new List<T>();
            if (dt == null) return list;
            foreach (DataRow row in dt.Rows)
            {
                list.Add(CheckData.RowToModel<T>(row));
            }
            return list;
        }

        public static List<T> RowsToList(DataRow[] rows)
        {
            List<T> list = new List<T>();
            if (rows == null) return list;
            foreach (DataRow row in rows)
            {
                list.Add(CheckData.RowToModel<T>(row));
            }
            return list;
        }

        public static DataTable ListToTable(List<T> list)
        {
            DataTable dt = new DataTable(typeof(T).Name);
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (PropertyInfo p in props)
            {
                dt.Columns.Add(p.Name, System.Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
            }
            foreach (T item in list)
            {
                DataRow row = dt.NewRow();
                foreach (PropertyInfo p in props)
                {
                    row[p.Name] = p.GetValue(item, null) ?? System.DBNull.Value;
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
    }
}
