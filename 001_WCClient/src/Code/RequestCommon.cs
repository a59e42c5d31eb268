/*
 * Sends form posts through HttpHelper and returns either the server's response body or the
 * sentinel strings "requesterror" and "Fileerror". Most overloads put the operator ID, SID and act
 * first, then any caller fields and an optional file, which can come from a path or from bytes.
 * The chunked upload sends a file as one request per 512 KB block, all tagged with the same GUID
 * and MD5. It stops early when a JSON reply sets entrance. Three probe methods test a page URL, a
 * robot API URL and a chat API key, and each returns only a bool. Every call builds its own helper
 * or request and releases it in finally, so calls share nothing except the Config values they
 * read.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using System.Runtime.CompilerServices;
namespace WCClient.Code
{
    public partial class RequestCommon
    {
        /// <summary>
        /// 采用新方式访问获取动态内容
        /// </summary>
        /// <param name="url"></param>
        /// <param name="act"></param>
        /// <param name="dicData"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpGetData(string url, string act, Dictionary<string, string> dicData = null)
        {
            // The result is either the raw response body or "requesterror" after a transport
            // error, so callers must check for that sentinel before they parse the result.
            string str = string.Empty;
            HttpHelper http = new HttpHelper();
            try
            {
                http.PostMode = 2;
                http.Timeout = 30;

                // The Config operator ID and SID and the act value go in ahead of any caller keys,
                // so every request of this kind carries the same identity fields.
                http.AddPostKey("操作站点标识", Config.OperatorID.ToString());
                http.AddPostKey("手机SID", Config.SID.ToString());
                http.AddPostKey("act", act);

                if (dicData != null)
                {
                    foreach (KeyValuePair<string, string> item in dicData)
                    {
                        // Null values are sent as empty strings here, while the upload overloads
                        // below pass values through unchanged.
                        http.AddPostKey(item.Key, item.Value == null ? string.Empty : item.Value);
                    }
                }

                str = http.GetUrl(url);
                if (http.Error)
                {
                    str = "requesterror";
                    LogHelper.Log("HttpGetData|" + http.ErrorMsg);
                    return str;
                }

            }
            finally
            {
                // This cleanup also runs on the early error return and when the helper throws. It
                // closes the response and then aborts the request. Exceptions are not caught, so
                // they still reach the caller.
                if (http.WebResponse != null)
                    http.WebResponse.Close();

                if (http.WebRequest != null)
                    http.WebRequest.Abort();

            }

            return str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpGetData(string url, string act, string uploadfile, Dictionary<string, string> dicData = null)
{
    // This overload works like the dictionary-only one but can attach a file read from disk by
    // path. A null or empty path sends no file.
    string str = string.Empty;
    HttpHelper http = new HttpHelper();
    try
    {
        http.PostMode = 2;
        http.Timeout = 30;

        http.AddPostKey("操作站点标识", Config.OperatorID.ToString());
        http.AddPostKey("手机SID", Config.SID.ToString());
        http.AddPostKey("act", act);

        if (dicData != null)
        {
            foreach (KeyValuePair<string, string> item in dicData)
            {
                http.AddPostKey(item.Key, item.Value);
            }
        }

        if (!string.IsNullOrEmpty(uploadfile))
        {
            // If the file cannot be attached, no request is sent and "Fileerror" is returned.
            // Callers can therefore tell a local file problem apart from a network failure
            // ("requesterror").
            if (!http.AddPostFile("尚赛财务凭证", uploadfile))
            {
                str = "Fileerror";
                LogHelper.Log("HttpAddPostFile|" + http.ErrorMsg);
                return str;
            }
        }

        str = http.GetUrl(url);
        if (http.Error)
        {
            str = "requesterror";
            LogHelper.Log("HttpGetData|" + http.ErrorMsg);
            return str;
        }
    }
    finally
    {
        if (http.WebResponse != null)
        {
            http.WebResponse.Close();
        }
        if (http.WebRequest != null)
        {
            http.WebRequest.Abort();
        }
    }
    return str;
}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpChunkSendFile(string url, string act, string uploadfile, Dictionary<string, string> dicData = null)
        {
            // The file is uploaded as a series of independent requests, one per block, until the
            // server replies with entrance set or every block has been sent. There is no catch, so
            // a missing file or a reply that cannot be parsed throws after the finally cleanup.
            string str = string.Empty;
            HttpHelper http = new HttpHelper();

            try
            {
                http.PostMode = 2;
                // The timeout is doubled and keep-alive is set because this method makes repeated
                // requests through one helper instance.
                http.Timeout = 60;
                http.KeepAlive = true;


                // The MD5 and GUID are computed once and sent unchanged with every block, so the
                // server can group the blocks of one upload and check the assembled file. Hashing
                // and FileInfo.Length run before any request, so a bad path fails here.
                string filename_md5 = FileHelper.GetMD5Hash(uploadfile).ToLower();
                string operateguid = Guid.NewGuid().ToString("d");
                FileInfo f = new FileInfo(uploadfile);
                long filesize = f.Length;
                JObject j = null;



                //获取文件块总数
                int i = 0;
                // Blocks are 524,288 bytes (512 × 1024). With a blockcount of 3, the requests go
                // out with BlockIndex 0, 1 and 2. BlockSize is always sent as 524288, whatever
                // ReadBlock returns for that index.
                int blocksize = 1024 * 512;
                int blockcount = FileHelper.GetBlockCount(uploadfile, blocksize);
                // When blockcount is 0 the loop never runs, and the method returns the empty
                // string.
                while (i < blockcount)
                {
                    //用空来触发新请求



                    http.AddPostKey("", "");

                    // The previous block's response is closed and its request aborted before the
                    // next block's fields are added, so each pass starts without the last
                    // connection.
                    if (http.WebResponse != null)
                        http.WebResponse.Close();

                    if (http.WebRequest != null)
                        http.WebRequest.Abort();








                    // The identity, act, caller and upload fields are added again on every pass,
                    // so each block request is complete on its own.
                    http.AddPostKey("操作站点标识", Config.OperatorID.ToString());
                    http.AddPostKey("手机SID", Config.SID.ToString());
                    http.AddPostKey("act", act);
                    if (dicData != null)
                    {
                        foreach (KeyValuePair<string, string> item in dicData)
                        {
                            http.AddPostKey(item.Key, item.Value);
                        }
                    }


                    http.AddPostKey("OperateGUID", operateguid);
                    http.AddPostKey("FileMD5Hash", filename_md5);
                    http.AddPostKey("FileSize", filesize.ToString());
                    http.AddPostKey("BlockCount", blockcount.ToString());
                    http.AddPostKey("BlockIndex", i.ToString());
                    http.AddPostKey("BlockSize", blocksize.ToString());
                    // The bytes for block i are read from the file on this pass and attached under
                    // "Files" with the file's bare name.
                    http.AddPostFileChunk("Files", f.Name, FileHelper.ReadBlock(uploadfile, blocksize, i));

                    str = http.GetUrl(url);

                    if (http.Error)
                    {
                        str = "requesterror";
                        LogHelper.Log("HttpUploadChunked|" + http.ErrorMsg);
                        return str;
                    }

                    // Each reply is parsed as a JSON object. A true entrance ends the upload and
                    // returns its message text; anything else moves on to the next block. If all
                    // blocks pass without entrance, the raw body of the last reply is returned.
                    j = Newtonsoft.Json.JsonConvert.DeserializeObject(str) as JObject;
                    if (CheckData.Check_Bool(j["entrance"]))
                    {
                        str = CheckData.Check_String(j["message"]);
                        return str;
                    }
                    else
                    {
                        i++;
                    }
                }
            }
            finally
            {
                if (http.WebResponse != null)
                    http.WebResponse.Close();

                if (http.WebRequest != null)
                    http.WebRequest.Abort();

            }

            return str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpGetData(string url, string act, byte[] lcFile, string uploadfile, Dictionary<string, string> dicData = null)
{
    // The file content comes from memory here. uploadfile is only handed to the helper alongside
    // the bytes, and a null or empty array sends no file.
    string str = string.Empty;
    HttpHelper http = new HttpHelper();
    try
    {
        http.PostMode = 2;
        http.Timeout = 30;

        http.AddPostKey("操作站点标识", Config.OperatorID.ToString());
        http.AddPostKey("手机SID", Config.SID.ToString());
        http.AddPostKey("act", act);

        if (dicData != null)
        {
            foreach (KeyValuePair<string, string> item in dicData)
            {
                http.AddPostKey(item.Key, item.Value);
            }
        }

        if (lcFile != null && lcFile.Length > 0)
        {
            if (!http.AddPostFile("尚赛财务凭证", lcFile, uploadfile))
            {
                str = "Fileerror";
                LogHelper.Log("HttpAddPostFile|" + http.ErrorMsg);
                return str;
            }
        }

        str = http.GetUrl(url);
        if (http.Error)
        {
            str = "requesterror";
            LogHelper.Log("HttpGetData|" + http.ErrorMsg);
            return str;
        }
    }
    finally
    {
        if (http.WebResponse != null)
        {
            http.WebResponse.Close();
        }
        if (http.WebRequest != null)
        {
            http.WebRequest.Abort();
        }
    }
    return str;
}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpGetData(string url, string act, Dictionary<string, string> dicData, string uploadfile = "")
{
    // This version requires the dictionary and makes the path optional. It otherwise matches the
    // path-based overload, including the "Fileerror" and "requesterror" returns.
    string str = string.Empty;
    HttpHelper http = new HttpHelper();
    try
    {
        http.PostMode = 2;
        http.Timeout = 30;

        http.AddPostKey("操作站点标识", Config.OperatorID.ToString());
        http.AddPostKey("手机SID", Config.SID.ToString());
        http.AddPostKey("act", act);

        if (dicData != null)
        {
            foreach (KeyValuePair<string, string> item in dicData)
            {
                http.AddPostKey(item.Key, item.Value);
            }
        }

        if (!string.IsNullOrEmpty(uploadfile))
        {
            if (!http.AddPostFile("尚赛财务凭证", uploadfile))
            {
                str = "Fileerror";
                LogHelper.Log("HttpAddPostFile|" + http.ErrorMsg);
                return str;
            }
        }

        str = http.GetUrl(url);
        if (http.Error)
        {
            str = "requesterror";
            LogHelper.Log("HttpGetData|" + http.ErrorMsg);
            return str;
        }
    }
    finally
    {
        if (http.WebResponse != null)
        {
            http.WebResponse.Close();
        }
        if (http.WebRequest != null)
        {
            http.WebRequest.Abort();
        }
    }
    return str;
}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpGet(string url, string act, Dictionary<string, string> dicData = null, string uploadfile = "")
{
    // Unlike HttpGetData, this sends no operator ID or SID, only act plus the caller fields. Null
    // values become empty strings.
    string str = string.Empty;
    HttpHelper http = new HttpHelper();
    try
    {
        http.PostMode = 2;
        http.Timeout = 30;
        http.AddPostKey("act", act);
        if (dicData != null)
        {
            foreach (KeyValuePair<string, string> item in dicData)
            {
                http.AddPostKey(item.Key, item.Value == null ? string.Empty : item.Value);
            }
        }

        if (!string.IsNullOrEmpty(uploadfile))
        {
            if (!http.AddPostFile("尚赛财务凭证", uploadfile))
            {
                str = "Fileerror";
                LogHelper.Log(" 打开抓拍图片文件出现错误|HttpAddPostFile|" + http.ErrorMsg);
                return str;
            }
        }

        str = http.GetUrl(url);
        if (http.Error)
        {
            str = "requesterror";
            LogHelper.Log("HttpGetData connection error|" + http.ErrorMsg);
            return str;
        }
    }
    finally
    {
        if (http.WebResponse != null)
        {
            http.WebResponse.Close();
        }
        if (http.WebRequest != null)
        {
            http.WebRequest.Abort();
        }
    }
    return str;
}

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string HttpGet(string url, Dictionary<string, string> dicData = null)
        {
            // PostMode and Timeout are set only when a dictionary is given. With null, GetUrl runs
            // on the helper's own defaults and sends no fields.
            string str = string.Empty;
            HttpHelper http = new HttpHelper();
            try
            {
                if (dicData != null)
                {
                    http.PostMode = 2;
                    http.Timeout = 30;
                    foreach (KeyValuePair<string, string> item in dicData)
                    {
                        http.AddPostKey(item.Key, item.Value == null ? string.Empty : item.Value);
                    }
                }

                str = http.GetUrl(url);
                if (http.Error)
                {
                    str = "requesterror";
                    LogHelper.Log("HttpGetData connection error|" + http.ErrorMsg);
                    return str;
                }
            }
            finally
            {
                if (http.WebResponse != null)
                    http.WebResponse.Close();

                if (http.WebRequest != null)
                    http.WebRequest.Abort();

            }

            return str;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TestPageURL(string url, string prefix = null)
        {
            // A HEAD request answers true only for status 200, 301 or 302. Every exception is
            // logged and turned into false, so callers never see a throw.
            HttpWebRequest request = null; ;
            HttpWebResponse response = null;
            try
            {
                if (!string.IsNullOrEmpty(prefix) && string.Compare(prefix, url.Substring(0, prefix.Length)) == 0)
                {
                    url = url.Substring(prefix.Length);
                }
                request = (HttpWebRequest)WebRequest.Create(url);
                request.UserAgent = "user-agent:Mozilla/4.0 (compatible; MSIE 8.0; Windows NT 5.1; Trident/4.0; .NET4.0C; .NET4.0E; BTRS65182K; InfoPath.1)";
                request.Method = "HEAD";
                // HttpWebRequest.Timeout is in milliseconds, so the probe gives up after 5
                // seconds.
                request.Timeout = 5000;
                response = (HttpWebResponse)request.GetResponse();
                int urlCode = (int)response.StatusCode;
                if (urlCode == 200 || urlCode == 301 || urlCode == 302)
                {
                    return true;
                }
            }
            catch (System.Net.WebException webE)
            {
                // Error statuses such as 404 or 500 make GetResponse throw a WebException. Only
                // its Status value is logged.
                LogHelper.Log("主机域名检测错误" + webE.Status);
            }
            catch (Exception e)
            {
                LogHelper.Log("主机域名检测错误" + e.Message);
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (request != null)
                    request.Abort();
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TestRobotApiURL(string apiurl)
        {
            try
            {
                // An empty dictionary is posted to the URL. The URL passes only if the reply is a
                // JSON object that has both "code" and "glist", whatever their values.
                HttpModule module = new HttpModule();
                Dictionary<string, string> dic = new Dictionary<string, string>();
                string result = module.SendPostRequest(apiurl,dic);
                if (!string.IsNullOrEmpty(result))
                {
                    var jo = Newtonsoft.Json.JsonConvert.DeserializeObject(result) as JObject;
                    if (jo["code"] != null && jo["glist"]!=null)
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                // Parse failures, including a reply that is not a JSON object, land here and give
                // false.
                LogHelper.Log("TestRobotApiURL" + e.Message);
            }
            return false;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool TestTuringRobotApiKey(string apikey)
        {
            try
            {
                // An empty key returns false without any network call.
                if (string.IsNullOrEmpty(apikey))
                    return false;

                string APIURL = "http://openapi.tuling123.com/openapi/api/v2";

                // The JSON body is built by string concatenation, with the key placed inside
                // userInfo and a new GUID as userId on each call.
                string postinfo = "{\"perception\": {\"inputText\": {\"text\": \"[noapi]\"}},\"selfInfo\": {\"location\": {\"city\":\"北京\",\"province\":\"北京\",\"street\": \"信息路\"}},\"reqType\":0,\"userInfo\": {\"apiKey\": \"" + apikey + "\",\"userId\": \"" + Guid.NewGuid().ToString("d") + "\"}}";

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(APIURL);
                request.Method = "POST";
                request.Timeout = 5000;
                request.ContentType = "application/json;";
                byte[] payload;
                payload = System.Text.Encoding.UTF8.GetBytes(postinfo);
                // ContentLength is set to the UTF-8 byte count before the request stream is opened
                // and written.
                request.ContentLength = payload.Length;
                using (Stream writer = request.GetRequestStream())
                {
                    writer.Write(payload, 0, payload.Length);
                    writer.Close();
                }

                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                Stream s = response.GetResponseStream();
                using (StreamReader SR = new StreamReader(s, System.Text.Encoding.UTF8))
                {
                    //Streamreader读取流的内容 .
                    string content = SR.ReadToEnd();
                    SR.Close();


                    int intcode;

                    intcode = 0;



                    var jo = Newtonsoft.Json.JsonConvert.DeserializeObject(content) as JObject;

                    // The verdict rests only on intent.code. A reply without an intent object
                    // throws, and that exception becomes false in the catch below.
                    intcode = CheckData.Check_Int(jo["intent"]["code"]);

                    switch (intcode)
                    {
                        // Each listed code logs the full reply and fails the key. Any other code,
                        // including 0, is treated as a valid key.
                        case 5000:
                        case 4007:
                        case 6000:
                        case 4002:
                        case 4100:
                        case 4200:
                        case 4003:
                        case 4400:
                        case 4000:
                        case 4500:
                        case 4300:
                        case 4001:
                        case 4005:
                            LogHelper.Log("api key test code " + intcode + " error " + content);
                            return false;

                    }

                    return true;
                }
            }
            catch (Exception e)
            {
                LogHelper.Log("TestRobotApiKey" + e.Message);
            }
            return false;
        }
    }
}
