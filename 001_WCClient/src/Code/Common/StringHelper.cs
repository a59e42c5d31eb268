using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;

namespace WCClient.Code.Common
{
    /// <summary>
    /// 字符串处理
    /// </summary>
    public class StringHelper
    {
        /// <summary>
        /// 拼入 SQL 字符串常量的值：单引号加倍
        /// </summary>
        public static string StripSQLInjection(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        public static string SqlSafeString(string value, bool removeWildcards)
        {
            string s = StripSQLInjection(value);
            return removeWildcards ? s.Replace("%", "").Replace("_", "") : s;
        }

        /// <summary>
        /// 由 Guid 得到的数字串
        /// </summary>
        public static string GetGuidLongString()
        {
            return BitConverter.ToInt64(Guid.NewGuid().ToByteArray(), 0).ToString();
        }

        /// <summary>
        /// 把 value 合并进以 separator 分隔的列表，已有时不重复
        /// </summary>
        public static string MergeString(string source, string value, string separator)
        {
            if (string.IsNullOrEmpty(source)) return value;
            if (string.IsNullOrEmpty(value)) return source;
            List<string> list = new List<string>(source.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries));
            if (!list.Contains(value)) list.Add(value);
            return string.Join(separator, list.ToArray());
        }

        public static string HtmlToTxt(string html)
        {
            return CheckData.HtmlToText(html);
        }

        public static string GetSplitFirstString(string value, char separator)
        {
            if (string.IsNullOrEmpty(value)) return string.Empty;
            return value.Split(separator)[0];
        }

        public static bool NotNullOrEmpty(string value)
        {
            return !string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// 解析 a=1&amp;b=2 形式的参数（值已解码）
        /// </summary>
        public static Dictionary<string, string> GetURLParameters(string query)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(query)) return result;
            int q = query.IndexOf('?');
            if (q > -1) query = query.Substring(q + 1);
            foreach (string pair in query.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i = pair.IndexOf('=');
                string key = i > -1 ? pair.Substring(0, i) : pair;
                string value = i > -1 ? HttpUtility.UrlDecode(pair.Substring(i + 1)) : string.Empty;
                result[key] = value;
            }
            return result;
        }

        /// <summary>
        /// 网址的主机名，不是网址时为空
        /// </summary>
        public static string GetHost(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) ? uri.Host : string.Empty;
        }

        /// <summary>
        /// 隐藏电话号码中间四位
        /// </summary>
        public static string PartTelphone(string telephone)
        {
            if (string.IsNullOrEmpty(telephone) || telephone.Length < 7) return telephone;
            return telephone.Substring(0, 3) + "****" + telephone.Substring(telephone.Length - 4);
        }

        public static string Base64_Encode(object value)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(Convert.ToString(value)));
        }
    }
}
