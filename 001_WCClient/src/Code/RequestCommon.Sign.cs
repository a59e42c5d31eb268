using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WCClient.Code.Common;

namespace WCClient.Code
{
    public partial class RequestCommon
    {
        /// <summary>Seconds since 1970-01-01 (UTC), as text.</summary>
        public static string getTimeStamp()
        {
            return ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString();
        }

        /// <summary>MD5 of the entries already in input, ordered by key, as key=value joined by '&amp;'.</summary>
        public static string getSign(Dictionary<string, string> input)
        {
            StringBuilder sb = new StringBuilder();
            foreach (KeyValuePair<string, string> kv in input.OrderBy(k => k.Key, StringComparer.Ordinal))
            {
                if (sb.Length > 0) sb.Append('&');
                sb.Append(kv.Key).Append('=').Append(kv.Value);
            }
            return Encryption.GetMD5(sb.ToString());
        }
    }
}
