/*
 * Translates text by calling the translate.google.cn web endpoint. GoogleTranslate first makes
 * sure a cookie container and a page-scraped key are cached in static fields, refreshing them
 * every three hours or after any failure. It builds a JScript expression from the escaped text and
 * the key, runs it through hash128 to get the tk value, and requests the translation. It then
 * joins the translated pieces from the JSON reply. GetResultHtml performs both HTTP GETs and
 * shares the cookie container, so cookies from the first page carry into the translation request.
 */
using System;
using System.Text;
using System.Net;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using MSScriptControl;

namespace WCClient.Code.Common
{
    public class Translate
    {
        /// <summary>
        /// Created again on every refresh, so each cached key stays paired with the cookies from
        /// the page it was scraped from.
        /// </summary>
        static CookieContainer Request;//谷歌翻译需要用到

        static string Urlkey = string.Empty;//谷歌翻译需要用到

        /// <summary>
        /// Expiry time of the cached key; MinValue forces a refresh on the first call and after an
        /// exception.
        /// </summary>
        static DateTime Urltime = DateTime.MinValue;//谷歌翻译需要用到

        /// <summary>
        /// 谷歌翻译
        /// </summary>
        /// <param name="text">要翻译的文本</param>
        /// <param name="fromLanguage">输入文本语言</param>
        /// <param name="toLanguage">输出文本语言</param>
        public static string GoogleTranslate(string text, string fromLanguage, string toLanguage)
        {
            try
            {
                // If the regex finds no match, Urlkey keeps its previous value (empty at first),
                // but the expiry is still pushed three hours ahead.
                if (Request == null || DateTime.Now > Urltime)//谷歌翻译需要
                {
                    Request = new CookieContainer();
                    string url = "https://translate.google.cn";

                    string result = GetResultHtml(url, Request, "");

                    Regex re = new Regex(@"private \$key \=\'([^\']*)\'\;");
                    Match text_match = re.Match(result);
                    if (text_match.Success)
                    {
                        Urlkey = text_match.Groups[1].Value;
                    }
                    Urltime = DateTime.Now.AddHours(3);
                }
                // Backslashes are escaped first so the backslashes added by later replacements are
                // not doubled; the result sits inside a single-quoted JScript literal, e.g. it's
                // becomes it\'s, giving the expression 1'it\'s',key.
                string safeText = (text ?? string.Empty).Replace("\\", "\\\\").Replace("'", "\\'").Replace("\"", "\\\"").Replace("\r", "\\r").Replace("\n", "\\n");
                string hash = "1'" + safeText + "'," + Urlkey + "";

                // hash128 loads the second argument as script and evaluates the built expression;
                // the string it returns is sent as tk.
                hash = hash128(hash, "'s1OgTKJlxlJG");//谷歌翻译需要用到

                string tranlateUrl = "https://translate.google.cn/translate_a/single?" +
                                    "client=t" +
                                    "&sl=" + fromLanguage +
                                    "&tl=" + toLanguage +
                                    "&hl=zh-CN" +
                                    "&dt=at" +
                                    "&dt=bd" +
                                    "&dt=ex" +
                                    "&dt=ld" +
                                    "&dt=md" +
                                    "&dt=qca" +
                                    "&dt=rw" +
                                    "&dt=rm" +
                                    "&dt=sos" +
                                    "&dt=ss" +
                                    "&dt=t" +
                                    "&otf=2" +
                                    "&ssel=6" +
                                    "&tsel=3" +
                                    "&xid=38610225" +
                                    "&kc=0" +
                                    "&tk=" + hash +//哈希码
                                    "&q=" + HttpUtility.UrlEncode(text);
                string tran = GetResultHtml(tranlateUrl, Request, "https://translate.google.cn");
                dynamic tranobj = JsonConvert.DeserializeObject(tran);
                string transText = string.Empty;


                // Each entry of the first top-level array contributes its element 0, and null ones
                // are skipped; e.g. [[["Hello","你好"],["World","世界"]]] yields "HelloWorld".
                if (tranobj.Count > 0 && tranobj[0].Count > 0)
                {
                    foreach (var tt in tranobj[0])
                    {
                        if (tt[0] != null)
                        {
                            transText += tt[0];
                        }
                    }
                }
                return transText;
            }
            catch (Exception ex)
            {
                // Clearing the expiry makes the next call fetch a new cookie container and key
                // before translating.
                Urltime = DateTime.MinValue;
                LogHelper.Log("谷歌翻译异常：" + ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// 谷歌翻译哈希算法--Microsoft Script Control实现
        /// </summary>
        private static string hash128(object a, object b)
        {
            // A new script engine is built on every call, so no script state carries over between
            // hashes; errors propagate to GoogleTranslate's catch, which logs them and returns
            // null.
            try
            {
                ScriptControl sc = new ScriptControlClass();
                sc.UseSafeSubset = true;
                sc.Language = "jscript";
                sc.AddCode((string)b);
                return sc.Eval((string)a).ToString();
            }
            catch (Exception e)
            {
                throw e;
            }
        }

        /// <summary>
        /// 通过http get方式获取字符串
        /// </summary>
        /// <param name="url">目标地址 url </param>
        /// <param name="cookie">cookie容器</param>
        /// <param name="referer">来源</param>
        public static string GetResultHtml(string url, CookieContainer cookie, string referer)
        {
            HttpWebRequest request;
            string html = "";
            // Errors from GetResponse, such as the 20-second timeout or HTTP error statuses, are
            // not caught here; the body is always decoded as UTF-8, whatever charset the server
            // declares.
            request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "GET";
            request.CookieContainer = cookie;
            request.Referer = referer;
            request.Timeout = 20000;
            request.Headers.Add("Accept-Language: en-US");
            request.Accept = "*/*";
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2)";
            using (HttpWebResponse httpWebResponse = request.GetResponse() as HttpWebResponse)
            {
                using (StreamReader streamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    html = streamReader.ReadToEnd();
                    streamReader.Close();
                    httpWebResponse.Close();
                }
            }
            return html;
        }
    }
}
