using System;
using System.Data;
using System.Reflection;

namespace WCClient.Code.DS
{
    /// <summary>
    /// A table of a cache DataSet: one column for each public property of the models stored in it
    /// (the cache managers import rows built from those models by column name), keyed on one column.
    /// </summary>
    public class CacheTable : DataTable
    {
        public CacheTable(string name, string key, params Type[] models) : base(name)
        {
            foreach (Type model in models)
            {
                foreach (PropertyInfo p in model.GetProperties())
                {
                    if (HasColumn(p.Name)) continue;
                    Columns.Add(p.Name, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType);
                }
            }
            if (key != null)
            {
                PrimaryKey = new DataColumn[] { Columns[key] };
            }
        }

        /// <summary>Names are matched exactly: models carry members differing only in case.</summary>
        private bool HasColumn(string name)
        {
            foreach (DataColumn c in Columns)
            {
                if (c.ColumnName == name) return true;
            }
            return false;
        }

        public int Count { get { return Rows.Count; } }

        protected DataRow FindByKey(object value)
        {
            return Rows.Find(value);
        }
    }
}
