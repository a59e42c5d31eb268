using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Text;

namespace WCClient.Code
{
    /// <summary>
    /// 表单方式提交请求
    /// </summary>
    public class HttpModule
    {
        public string SendPostRequest(string url, Dictionary<string, string> data)
        {
            NameValueCollection form = new NameValueCollection();
            foreach (KeyValuePair<string, string> item in data)
            {
                form.Add(item.Key, item.Value);
            }
            using (WebClient client = new WebClient())
            {
                return Encoding.UTF8.GetString(client.UploadValues(url, form));
            }
        }
    }
}
