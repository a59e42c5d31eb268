// Stand-in for the outside HttpItem / HttpResult request library (here named AdvHttpHelper, namespace
// WCClient.Code.Common as its callers name it): only the members the client calls, over HttpWebRequest.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace WCClient.Code.Common
{
    public class HttpItem
    {
        public string URL { get; set; }
        public string Method { get; set; } = "GET";
        public string Accept { get; set; } = "text/html, application/xhtml+xml, */*";
        public string ContentType { get; set; } = "text/html";
        public string UserAgent { get; set; } = "Mozilla/5.0";
        public WebHeaderCollection Header { get; set; } = new WebHeaderCollection();
        /// <summary>The caller's PostDataType (declared in the client); the post is sent as a string.</summary>
        public Enum PostDataType { get; set; }
        public string Postdata { get; set; }
        public string PostdataString { get { return Postdata; } set { Postdata = value; } }
        public string PostDataString { get { return Postdata; } set { Postdata = value; } }
        public byte[] PostdataByte { get; set; }
        public Encoding PostEncoding { get; set; } = Encoding.UTF8;
        /// <summary>Encoding of the reply; HtmlEncoding names one ("" = UTF-8).</summary>
        public Encoding Encoding { get; set; }
        public string HtmlEncoding { get; set; }
        /// <summary>The caller's ResultType (declared in the client); the reply is read as a string.</summary>
        public Enum ResultType { get; set; }
        public bool Allowautoredirect { get; set; }
        public bool AutoRedirectCookie { get; set; }
        public bool UseCookie { get; set; }
        public bool KeepAlive { get; set; } = true;
        public bool IsToLower { get; set; }
        /// <summary>Milliseconds.</summary>
        public int Timeout { get; set; } = 100000;
        public int ReadWriteTimeout { get; set; } = 30000;
    }

    public class HttpResult
    {
        public string Html { get; set; }
    }

    public class AdvHttpHelper
    {
        public HttpResult HttpRequest(HttpItem item)
        {
            return GetHtml(item);
        }

        public HttpResult GetHtml(HttpItem item)
        {
            HttpResult result = new HttpResult();
            try
            {
                HttpWebRequest req = (HttpWebRequest)WebRequest.Create(item.URL);
                req.Method = (item.Method ?? "GET").ToUpperInvariant();
                req.Accept = item.Accept;
                req.ContentType = item.ContentType;
                req.UserAgent = item.UserAgent;
                req.KeepAlive = item.KeepAlive;
                req.AllowAutoRedirect = item.Allowautoredirect;
                req.Timeout = item.Timeout;
                req.ReadWriteTimeout = item.ReadWriteTimeout;
                if (item.Header != null)
                    foreach (string k in item.Header.AllKeys)
                        req.Headers[k] = item.Header[k];
                byte[] body = item.Postdata != null ? (item.PostEncoding ?? Encoding.UTF8).GetBytes(item.Postdata) : item.PostdataByte;
                if (req.Method != "GET" && body != null)
                {
                    req.ContentLength = body.Length;
                    using (Stream s = req.GetRequestStream())
                        s.Write(body, 0, body.Length);
                }
                HttpWebResponse resp;
                try
                {
                    resp = (HttpWebResponse)req.GetResponse();
                }
                catch (WebException we) when (we.Response != null)
                {
                    resp = (HttpWebResponse)we.Response;
                }
                using (resp)
                {
                    Encoding enc = item.Encoding ?? (string.IsNullOrEmpty(item.HtmlEncoding) ? Encoding.UTF8 : Encoding.GetEncoding(item.HtmlEncoding));
                    using (StreamReader r = new StreamReader(resp.GetResponseStream(), enc))
                        result.Html = r.ReadToEnd();
                }
                if (item.IsToLower) result.Html = result.Html.ToLower();
            }
            catch (Exception ex)
            {
                result.Html = ex.Message;
            }
            return result;
        }
    }
}
