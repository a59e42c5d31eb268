// Stand-in for the servers the client talks to (Config.ServerURL and the other hosts its config points here):
// one HttpListener program on 127.0.0.1 that keeps what is posted (memory + data.json) and answers reads from it.
// Usage: Server.exe [port=8875] [datadir=./server-data]
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Server
{
    /// <summary>One request: path, query, form fields (urlencoded, multipart or JSON body) and uploaded files.</summary>
    public class Req
    {
        public string Method, Path, RawUrl, Body = "";
        public NameValueCollection Query = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public NameValueCollection Form = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public JObject Json;
        public List<Tuple<string, string, byte[]>> Files = new List<Tuple<string, string, byte[]>>();
        public string[] Seg;

        /// <summary>A field from the form, then the JSON body, then the query string; null when absent.</summary>
        public string P(params string[] names)
        {
            foreach (var n in names)
            {
                if (Form[n] != null) return Form[n];
                var t = Json?.GetValue(n, StringComparison.OrdinalIgnoreCase);
                if (t != null) return t.Type == JTokenType.String ? (string)t : t.ToString(Formatting.None);
                if (Query[n] != null) return Query[n];
            }
            return null;
        }
        public long L(params string[] names) { long v; return long.TryParse(P(names), out v) ? v : 0; }

        /// <summary>All fields as one JSON object (JSON body first, form fields over it).</summary>
        public JObject All()
        {
            var o = Json != null ? (JObject)Json.DeepClone() : new JObject();
            foreach (string k in Form.AllKeys) if (k != null) o[k] = Form[k];
            return o;
        }

        public static Req Read(HttpListenerRequest r)
        {
            var q = new Req { Method = r.HttpMethod, RawUrl = r.RawUrl };
            string raw = r.RawUrl;
            int qi = raw.IndexOf('?');
            string path = qi >= 0 ? raw.Substring(0, qi) : raw;
            if (qi >= 0) q.Query.Add(HttpUtility.ParseQueryString(raw.Substring(qi + 1), Encoding.UTF8));
            path = HttpUtility.UrlDecode(path);
            while (path.Contains("//")) path = path.Replace("//", "/");
            q.Path = path.Length > 1 ? path.TrimEnd('/').ToLowerInvariant() : "/";
            q.Seg = q.Path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            byte[] body;
            using (var ms = new MemoryStream()) { r.InputStream.CopyTo(ms); body = ms.ToArray(); }
            string ct = r.ContentType ?? "";
            if (ct.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
                ReadMultipart(q, body, ct);
            else if (body.Length > 0)
            {
                q.Body = Encoding.UTF8.GetString(body);
                string t = q.Body.TrimStart();
                if (t.StartsWith("{"))
                {
                    try { q.Json = JObject.Parse(t); } catch { }
                }
                else if (t.Contains("="))
                    q.Form.Add(HttpUtility.ParseQueryString(q.Body, Encoding.UTF8));
            }
            return q;
        }

        static void ReadMultipart(Req q, byte[] body, string ct)
        {
            string boundary = "--" + ct.Substring(ct.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase) + 9).Trim('"', ' ');
            var enc = Encoding.GetEncoding(28591); // byte-preserving view of the body
            string all = enc.GetString(body);
            foreach (var part in all.Split(new[] { boundary }, StringSplitOptions.None))
            {
                int he = part.IndexOf("\r\n\r\n");
                if (he < 0) continue;
                string head = Encoding.UTF8.GetString(enc.GetBytes(part.Substring(0, he)));
                string data = part.Substring(he + 4);
                if (data.EndsWith("\r\n")) data = data.Substring(0, data.Length - 2);
                string name = Attr(head, "name"), file = Attr(head, "filename");
                if (name == null) continue;
                if (file != null) q.Files.Add(Tuple.Create(name, file, enc.GetBytes(data)));
                else q.Form.Add(name, Encoding.UTF8.GetString(enc.GetBytes(data)));
            }
        }

        static string Attr(string head, string key)
        {
            int i = head.IndexOf(" " + key + "=\"", StringComparison.OrdinalIgnoreCase);
            if (i < 0) i = head.IndexOf(";" + key + "=\"", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return null;
            i += key.Length + 3;
            return head.Substring(i, head.IndexOf('"', i) - i);
        }
    }

    /// <summary>What is kept: one JSON object, named collections of records, saved to data.json on each change.</summary>
    public static class Store
    {
        public static JObject Root = new JObject();
        public static string Dir;
        static readonly object gate = new object();

        public static void Load(string dir)
        {
            Dir = dir;
            Directory.CreateDirectory(Path.Combine(dir, "files"));
            string f = Path.Combine(dir, "data.json");
            if (File.Exists(f)) Root = JObject.Parse(File.ReadAllText(f));
        }

        public static void Save()
        {
            lock (gate) File.WriteAllText(Path.Combine(Dir, "data.json"), Root.ToString());
        }

        public static JArray Coll(string name)
        {
            lock (gate)
            {
                if (!(Root[name] is JArray a)) Root[name] = a = new JArray();
                return a;
            }
        }

        public static JObject Obj(string name)
        {
            lock (gate)
            {
                if (!(Root[name] is JObject o)) Root[name] = o = new JObject();
                return o;
            }
        }

        /// <summary>A rising number for ids and ticks; survives a restart.</summary>
        public static long Next(string counter = "seq")
        {
            lock (gate)
            {
                long v = (long?)Root["counters"]?[counter] ?? 0;
                long now = DateTime.Now.Ticks;
                v = counter == "ticks" ? Math.Max(v + 1, now) : v + 1;
                Obj("counters")[counter] = v;
                return v;
            }
        }

        public static IEnumerable<JObject> All(string name, long accountid = 0)
        {
            lock (gate) return Coll(name).OfType<JObject>().Where(o => accountid == 0 || (long?)o["accountid"] == accountid).ToList();
        }

        public static JObject Find(string name, string key, string value)
        {
            lock (gate) return Coll(name).OfType<JObject>().FirstOrDefault(o => string.Equals((string)o.GetValue(key, StringComparison.OrdinalIgnoreCase), value, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Adds or replaces (by the key field) a record, stamping an id and ticks when missing.</summary>
        public static JObject Put(string name, JObject item, string key = "id")
        {
            lock (gate)
            {
                key = item.Properties().FirstOrDefault(p => string.Equals(p.Name, key, StringComparison.OrdinalIgnoreCase))?.Name ?? key;
                if (string.IsNullOrEmpty((string)item[key]) || (string)item[key] == "0") item[key] = Next();
                item["ticks"] = Next("ticks");
                var old = Find(name, key, (string)item[key]);
                if (old == null && item["createtime"] == null) item["createtime"] = DateTime.Now;
                if (old != null) { old.Merge(item, new JsonMergeSettings { MergeArrayHandling = MergeArrayHandling.Replace }); item = old; }
                else Coll(name).Add(item);
                Save();
                return item;
            }
        }

        public static bool Remove(string name, string key, string value)
        {
            lock (gate)
            {
                var old = Find(name, key, value);
                if (old == null) return false;
                old.Remove();
                Save();
                return true;
            }
        }

        /// <summary>Keeps an uploaded file under datadir/files and answers the URL it is served at.</summary>
        public static string SaveFile(Req q, string name, byte[] data)
        {
            string stored = Next("file") + "_" + Path.GetFileName(name ?? "file");
            File.WriteAllBytes(Path.Combine(Dir, "files", stored), data);
            return "/files/" + Uri.EscapeDataString(stored);
        }
    }

    public static class Program
    {
        public static JArray Accounts = new JArray();
        public static int Port = 8875;

        public static void Main(string[] args)
        {
            if (args.Length > 0) Port = int.Parse(args[0]);
            string dir = args.Length > 1 ? args[1] : Path.Combine(Environment.CurrentDirectory, "server-data");
            Store.Load(dir);
            string acc = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
            if (File.Exists(acc)) Accounts = JArray.Parse(File.ReadAllText(acc));
            var l = new HttpListener();
            l.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            l.Start();
            Console.WriteLine("server on http://127.0.0.1:" + Port + "/ data in " + dir);
            while (true)
            {
                var ctx = l.GetContext();
                System.Threading.ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            byte[] outp;
            string type = "application/json; charset=utf-8";
            Req q = null;
            try
            {
                q = Req.Read(ctx.Request);
                object r = Routes.Dispatch(q);
                if (r == null) { status = 404; r = "not served: " + q.Path; type = "text/plain; charset=utf-8"; }
                if (r is byte[] b) { outp = b; type = "application/octet-stream"; }
                else if (r is string s) { outp = Encoding.UTF8.GetBytes(s); if (!s.StartsWith("{") && !s.StartsWith("[")) type = "text/plain; charset=utf-8"; }
                else outp = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(r, Formatting.None));
            }
            catch (Exception ex)
            {
                status = 500;
                outp = Encoding.UTF8.GetBytes(ex.Message);
            }
            Console.WriteLine("{0} {1} {2} -> {3} {4}b", DateTime.Now.ToString("HH:mm:ss"), ctx.Request.HttpMethod, ctx.Request.RawUrl, status, outp.Length);
            try
            {
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = type;
                ctx.Response.ContentLength64 = outp.Length;
                ctx.Response.OutputStream.Write(outp, 0, outp.Length);
                ctx.Response.Close();
            }
            catch { }
        }

        /// <summary>The account a request names (accountid, AccountID, uid ...), else the first in accounts.json.</summary>
        public static JObject Account(Req q)
        {
            long id = q.L("accountid", "account_id", "uid", "wxaccountid", "comid");
            return Accounts.OfType<JObject>().FirstOrDefault(a => (long)a["accountid"] == id) ?? Accounts.OfType<JObject>().FirstOrDefault();
        }
        public static long AccountId(Req q) { return (long?)Account(q)?["accountid"] ?? 0; }
    }
}
