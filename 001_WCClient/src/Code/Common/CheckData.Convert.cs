using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json.Linq;

namespace WCClient.Code.Common
{
    /// <summary>
    /// 数据转换：取值转换（空值、转换失败得默认值），模型与数据行互转
    /// </summary>
    public partial class CheckData
    {
        public static string Check_String(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            return value.ToString();
        }

        public static int Check_Int(object value)
        {
            if (value == null || value is DBNull) return 0;
            if (value is bool) return (bool)value ? 1 : 0;
            int result;
            if (int.TryParse(value.ToString(), out result)) return result;
            double d;
            if (double.TryParse(value.ToString(), out d) && d >= int.MinValue && d <= int.MaxValue) return (int)d;
            return 0;
        }

        public static long Check_Long(object value)
        {
            if (value == null || value is DBNull) return 0;
            long result;
            if (long.TryParse(value.ToString(), out result)) return result;
            double d;
            if (double.TryParse(value.ToString(), out d) && d >= long.MinValue && d <= long.MaxValue) return (long)d;
            return 0;
        }

        public static double Check_Double(object value)
        {
            if (value == null || value is DBNull) return 0;
            double result;
            return double.TryParse(value.ToString(), out result) ? result : 0;
        }

        public static bool Check_Bool(object value)
        {
            if (value == null || value is DBNull) return false;
            bool result;
            if (bool.TryParse(value.ToString(), out result)) return result;
            return Check_Long(value) != 0;
        }

        public static DateTime Check_DateTime(object value)
        {
            if (value == null || value is DBNull) return DateTime.MinValue;
            if (value is DateTime) return (DateTime)value;
            DateTime result;
            return DateTime.TryParse(value.ToString(), out result) ? result : DateTime.MinValue;
        }

        public static bool StringIsNullOrEmpty(string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// 按类型转换值，转换失败得该类型默认值
        /// </summary>
        private static object ToType(object value, Type type)
        {
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (value == null || value is DBNull) return t.IsValueType ? Activator.CreateInstance(t) : null;
            if (t.IsInstanceOfType(value)) return value;
            if (t == typeof(string)) return Check_String(value);
            if (t == typeof(int)) return Check_Int(value);
            if (t == typeof(long)) return Check_Long(value);
            if (t == typeof(double)) return Check_Double(value);
            if (t == typeof(bool)) return Check_Bool(value);
            if (t == typeof(DateTime)) return Check_DateTime(value);
            if (value is JToken) return ((JToken)value).ToObject(t);
            try
            {
                if (t.IsEnum) return Enum.ToObject(t, Check_Long(value));
                return Convert.ChangeType(value, t);
            }
            catch
            {
                return t.IsValueType ? Activator.CreateInstance(t) : null;
            }
        }

        /// <summary>
        /// 给对象名为 name 的属性或字段赋值；没有该成员时不做任何事
        /// </summary>
        public static void SetField<T>(T item, string name, object value)
        {
            if (item == null || string.IsNullOrEmpty(name)) return;
            PropertyInfo p = typeof(T).GetProperty(name);
            if (p != null && p.CanWrite)
            {
                p.SetValue(item, ToType(value, p.PropertyType), null);
                return;
            }
            FieldInfo f = typeof(T).GetField(name);
            if (f != null && !f.IsInitOnly)
            {
                f.SetValue(item, ToType(value, f.FieldType));
            }
        }

        /// <summary>
        /// 数据行转模型：列名对应的属性取该列的值
        /// </summary>
        public static T RowToModel<T>(DataRow row) where T : new()
        {
            T item = new T();
            foreach (DataColumn col in row.Table.Columns)
            {
                SetField<T>(item, col.ColumnName, row[col]);
            }
            return item;
        }

        /// <summary>
        /// 取第一行转为模型，没有行时得 default(T)
        /// </summary>
        public static T RowsToModel<T>(DataRow[] rows) where T : new()
        {
            if (rows == null || rows.Length == 0) return default(T);
            return RowToModel<T>(rows[0]);
        }

        /// <summary>
        /// 模型转为数据行（列为模型的公共属性），供 ImportRow 按列名导入
        /// </summary>
        public static DataRow ModelToRow<T>(T item)
        {
            DataTable dt = new DataTable(typeof(T).Name);
            PropertyInfo[] props = typeof(T).GetProperties();
            foreach (PropertyInfo p in props)
            {
                Type t = Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType;
                dt.Columns.Add(p.Name, t);
            }
            DataRow row = dt.NewRow();
            foreach (PropertyInfo p in props)
            {
                object v = p.GetValue(item, null);
                row[p.Name] = v ?? DBNull.Value;
            }
            dt.Rows.Add(row);
            return row;
        }

        /// <summary>
        /// 用模型的属性值更新数据行中同名的列
        /// </summary>
        public static void ModifyModel<T>(DataRow row, T item)
        {
            foreach (PropertyInfo p in typeof(T).GetProperties())
            {
                if (!row.Table.Columns.Contains(p.Name)) continue;
                DataColumn col = row.Table.Columns[p.Name];
                if (col.ReadOnly) continue;
                object v = p.GetValue(item, null);
                row[col] = v == null ? DBNull.Value : ToType(v, col.DataType);
            }
        }

        /// <summary>
        /// 同上，名为 keep 的列保持原值（"" 则全部更新）
        /// </summary>
        public static void ModifyModel<T>(DataRow row, T item, string keep)
        {
            foreach (PropertyInfo p in typeof(T).GetProperties())
            {
                if (p.Name == keep || !row.Table.Columns.Contains(p.Name)) continue;
                DataColumn col = row.Table.Columns[p.Name];
                if (col.ReadOnly) continue;
                object v = p.GetValue(item, null);
                row[col] = v == null ? DBNull.Value : ToType(v, col.DataType);
            }
        }

        /// <summary>
        /// 密码强度：至少 8 位，且同时含字母和数字
        /// </summary>
        public static bool VerifyPassword(string password)
        {
            return !string.IsNullOrEmpty(password) && password.Length >= 8
                && Regex.IsMatch(password, "[A-Za-z]") && Regex.IsMatch(password, "[0-9]");
        }

        /// <summary>
        /// 同名属性复制到新类型
        /// </summary>
        public static T ChangeType<T>(object item) where T : new()
        {
            if (item == null) return default(T);
            T result = new T();
            foreach (PropertyInfo p in item.GetType().GetProperties())
            {
                if (p.CanRead && p.GetIndexParameters().Length == 0)
                {
                    SetField<T>(result, p.Name, p.GetValue(item, null));
                }
            }
            return result;
        }

        /// <summary>
        /// JSON 对象中属于模型 T 的属性转为字典
        /// </summary>
        public static Dictionary<string, object> JObjectToDic<T>(JObject obj)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            foreach (PropertyInfo p in typeof(T).GetProperties())
            {
                JToken v;
                if (obj.TryGetValue(p.Name, StringComparison.OrdinalIgnoreCase, out v))
                {
                    dic[p.Name] = ToType(v, p.PropertyType);
                }
            }
            return dic;
        }

        /// <summary>
        /// 去掉 HTML 标记并还原实体
        /// </summary>
        public static string HtmlToText(string html)
        {
            if (string.IsNullOrEmpty(html)) return string.Empty;
            return HttpUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", ""));
        }

        /// <summary>
        /// 内容是否为图片（img 标记）
        /// </summary>
        public static bool IsPicContent(string content)
        {
            return !string.IsNullOrEmpty(content) && Regex.IsMatch(content, "<img\\b[^>]*>", RegexOptions.IgnoreCase);
        }

        /// <summary>
        /// 扩展名是否为图片
        /// </summary>
        public static bool IsImage(string ext)
        {
            return Config.ImageExtensions.Split('|').Contains(ext);
        }

        /// <summary>
        /// 返回 content 中出现的关键词（以 | 或 , 分隔）
        /// </summary>
        public static List<string> MatchKeyWords(string content, string keywords)
        {
            List<string> found = new List<string>();
            if (string.IsNullOrEmpty(content) || string.IsNullOrEmpty(keywords)) return found;
            foreach (string k in keywords.Split(new char[] { '|', ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (content.IndexOf(k, StringComparison.OrdinalIgnoreCase) > -1 && !found.Contains(k)) found.Add(k);
            }
            return found;
        }

        /// <summary>
        /// 用系统浏览器打开网址
        /// </summary>
        public static void OpenBrowser(string url)
        {
            if (string.IsNullOrEmpty(url)) return;
            try
            {
                Process.Start(url);
            }
            catch (Exception ex)
            {
                LogHelper.Log("OpenBrowser " + url + " " + ex);
            }
        }

        /// <summary>
        /// 快捷键文字（如 "Ctrl+Alt+A"）转为 修饰键值 与 键值；不能识别时返回 false
        /// </summary>
        public static bool Check_ShortCut(string text, ref int modifiers, ref int key)
        {
            if (string.IsNullOrEmpty(text)) return false;
            int mod = 0;
            int k = 0;
            foreach (string part in text.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string s = part.Trim();
                if (string.Compare(s, "Alt", true) == 0) mod |= 1;
                else if (string.Compare(s, "Ctrl", true) == 0 || string.Compare(s, "Control", true) == 0) mod |= 2;
                else if (string.Compare(s, "Shift", true) == 0) mod |= 4;
                else
                {
                    System.Windows.Forms.Keys kv;
                    if (k != 0 || !Enum.TryParse(s, true, out kv)) return false;
                    k = (int)kv;
                }
            }
            if (mod == 0 || k == 0) return false;
            modifiers = mod;
            key = k;
            return true;
        }

        /// <summary>
        /// 保存的快捷键（"修饰键值,键值"）转为显示文字
        /// </summary>
        public static string HotKeyString(string value)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            string[] arr = value.Split(',');
            if (arr.Length != 2) return value;
            int mod = Check_Int(arr[0]);
            int key = Check_Int(arr[1]);
            string text = string.Empty;
            if ((mod & 2) != 0) text += "Ctrl+";
            if ((mod & 1) != 0) text += "Alt+";
            if ((mod & 4) != 0) text += "Shift+";
            return text + ((System.Windows.Forms.Keys)key).ToString();
        }

        /// <summary>
        /// 是否为搜索引擎的结果跳转链接
        /// </summary>
        private static bool IsSearchResultUrl(string url)
        {
            return url.IndexOf("so.com/link?m=") > 0 || url.IndexOf("baidu.com/link?url=") > 0 || url.IndexOf("sogou.com/link?url=") > 0;
        }

        /// <summary>
        /// 取链接中名为 name 的参数值（不解码），没有时为空
        /// </summary>
        public static string GetBaiDuParam(string name, string url)
        {
            Match m = Regex.Match(url, "(?<=[?&]" + Regex.Escape(name) + "=)[^&]*", RegexOptions.IgnoreCase);
            return m.Success ? m.Value : string.Empty;
        }

        /// <summary>The domain a search engine's referrer addresses carry; "" for none.</summary>
        public static string GetSearchEngineDomain(SearchEngine engine)
        {
            switch (engine)
            {
                case SearchEngine.baidu: return "baidu.com";
                case SearchEngine.google: return "google.";
                case SearchEngine.so360: return "so.com";
                case SearchEngine.sogou: return "sogou.com";
                case SearchEngine.soso: return "soso.com";
                case SearchEngine.yahoo: return "yahoo.";
                case SearchEngine.youdao: return "youdao.com";
                case SearchEngine.bing: return "bing.com";
                case SearchEngine.haosou: return "haosou.com";
                case SearchEngine.easou: return "easou.com";
                case SearchEngine.sm: return "sm.cn";
                default: return string.Empty;
            }
        }

        /// <summary>Sets the program setting of this name, converted to the setting's type (saved by the caller).</summary>
        public static void UpdatePropertyValue(string name, object value)
        {
            Properties.Settings.Default[name] = Convert.ChangeType(value, Properties.Settings.Default.Properties[name].PropertyType);
        }
    }

    public static class DataRowExtensions
    {
        /// <summary>
        /// 数据行转模型
        /// </summary>
        public static T RowToModel<T>(this DataRow row) where T : new()
        {
            return CheckData.RowToModel<T>(row);
        }
    }
}

