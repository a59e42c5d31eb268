// Stand-in for the outside form-posting HttpHelper class (namespace WCClient.Code): only the members the
// client calls, a small working replacement over HttpWebRequest. Two call styles reach it: AddPostKey/
// AddPostFile/GetUrl/GetUrlStream with Error/ErrorMsg (RequestCommon, SynchData, SynchHistoryData) and
// SetHandle/Post with HasError/ErrorMessage (Code/WeiXin).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Web;

namespace WCClient.Code
{
    public class HttpHelper
    {
        public enum RetMode { String }

        private class PostFile { public string Name; public string FileName; public byte[] Data; }

        private readonly List<KeyValuePair<string, string>> keys = new List<KeyValuePair<string, string>>();
        private readonly List<PostFile> files = new List<PostFile>();
        // After a request the next AddPostKey/SetHandle starts a new form.
        private bool sent;

        /// <summary>2 posts multipart/form-data; any other value posts application/x-www-form-urlencoded.</summary>
        public int PostMode { get; set; }
        /// <summary>Seconds.</summary>
        public int Timeout { get; set; } = 100;
        public bool KeepAlive { get; set; }
        public bool HandleCookies { get; set; } = true;
        public RetMode Mode { get; set; }
        public bool UseBase64 { get; set; }

        public bool Error { get; private set; }
        public string ErrorMsg { get; private set; }
        public bool HasError { get { return Error; } }
        public string ErrorMessage { get { return ErrorMsg; } }

        public HttpWebRequest WebRequest { get; private set; }
        public HttpWebResponse WebResponse { get; private set; }

        private CookieContainer cookies = new CookieContainer();

        public static bool IsConnectionAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>Adds or replaces a form field; an empty key only starts a new form.</summary>
        public void AddPostKey(string key, string value)
        {
            NewFormIfSent();
            if (string.IsNullOrEmpty(key)) return;
            keys.RemoveAll(k => k.Key == key);
            keys.Add(new KeyValuePair<string, string>(key, value ?? ""));
        }

        public void SetHandle(string key, string value)
        {
            AddPostKey(key, value);
        }

        public bool AddPostFile(string name, string path)
        {
            try
            {
                return AddPostFile(name, File.ReadAllBytes(path), Path.GetFileName(path));
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
                return false;
            }
        }

        public bool AddPostFile(string name, byte[] data, string fileName)
        {
            if (data == null)
            {
                ErrorMsg = "no file data";
                return false;
            }
            AddPostFileChunk(name, Path.GetFileName(fileName), data);
            return true;
        }

        public void AddPostFileChunk(string name, string fileName, byte[] data)
        {
            NewFormIfSent();
            files.Add(new PostFile { Name = name, FileName = fileName, Data = data });
        }

        public string GetUrl(string url)
        {
            using (Stream s = Request(url, PostMode == 2))
            {
                if (s == null) return string.Empty;
                using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                    return r.ReadToEnd();
            }
        }

        /// <summary>The response as a StreamReader (null on error); the caller closes it.</summary>
        public TextReader GetUrlStream(string url)
        {
            Stream s = Request(url, PostMode == 2);
            return s == null ? null : new StreamReader(s, Encoding.UTF8);
        }

        public string Post(string url)
        {
            using (Stream s = Request(url, false))
            {
                if (s == null) return string.Empty;
                using (StreamReader r = new StreamReader(s, Encoding.UTF8))
                    return r.ReadToEnd();
            }
        }

        private void NewFormIfSent()
        {
            if (!sent) return;
            keys.Clear();
            files.Clear();
            sent = false;
        }

        private Stream Request(string url, bool multipart)
        {
            Error = false;
            ErrorMsg = null;
            sent = true;
            try
            {
                WebRequest = (HttpWebRequest)System.Net.WebRequest.Create(url);
                WebRequest.Timeout = Timeout * 1000;
                WebRequest.ReadWriteTimeout = Timeout * 1000;
                WebRequest.KeepAlive = KeepAlive;
                if (HandleCookies) WebRequest.CookieContainer = cookies;
                if (keys.Count > 0 || files.Count > 0)
                {
                    WebRequest.Method = "POST";
                    byte[] body;
                    if (multipart || files.Count > 0)
                    {
                        string boundary = "----" + DateTime.Now.Ticks.ToString("x");
                        WebRequest.ContentType = "multipart/form-data; boundary=" + boundary;
                        body = Multipart(boundary);
                    }
                    else
                    {
                        WebRequest.ContentType = "application/x-www-form-urlencoded";
                        StringBuilder sb = new StringBuilder();
                        foreach (KeyValuePair<string, string> k in keys)
                            sb.Append(sb.Length > 0 ? "&" : "").Append(HttpUtility.UrlEncode(k.Key)).Append('=').Append(HttpUtility.UrlEncode(k.Value));
                        body = Encoding.UTF8.GetBytes(sb.ToString());
                    }
                    WebRequest.ContentLength = body.Length;
                    using (Stream rs = WebRequest.GetRequestStream())
                        rs.Write(body, 0, body.Length);
                }
                WebResponse = (HttpWebResponse)WebRequest.GetResponse();
                return WebResponse.GetResponseStream();
            }
            catch (Exception ex)
            {
                Error = true;
                ErrorMsg = ex.Message;
                return null;
            }
        }

        private byte[] Multipart(string boundary)
        {
            MemoryStream ms = new MemoryStream();
            Action<string> write = t => { byte[] b = Encoding.UTF8.GetBytes(t); ms.Write(b, 0, b.Length); };
            foreach (KeyValuePair<string, string> k in keys)
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + k.Key + "\"\r\n\r\n" + k.Value + "\r\n");
            foreach (PostFile f in files)
            {
                write("--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + f.Name + "\"; filename=\"" + f.FileName +
                      "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
                ms.Write(f.Data, 0, f.Data.Length);
                write("\r\n");
            }
            write("--" + boundary + "--\r\n");
            return ms.ToArray();
        }
    }
}
