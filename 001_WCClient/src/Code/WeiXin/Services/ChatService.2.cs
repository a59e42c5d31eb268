/*
 * Uploads a local file to the chat media endpoint as a form post, then provides many thin static
 * helpers that cast object arguments to concrete types and forward to framework or project calls.
 * UploadMedia reads three cookies from the shared httpService and builds a formatted request
 * descriptor from looked-up fragments and cookie values. It then posts the file once, or splits it
 * into fixed-size blocks and posts them in order. SetUploadParams adds the form fields common to
 * every post, and GetMediaType picks a type label from the extension. The helpers throw
 * InvalidCastException when handed an object of the wrong type.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using WCClient.Code.Common;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Code.WeiXin.Services
{
    /// <summary>
    /// 聊天服务
    /// </summary>
    public partial class ChatService
    {
        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="filename">全路径文件名</param>
        /// <param name="from">发送人</param>
        /// <param name="to">接受人</param>
        /// <returns>返回指示</returns>
        public JObject UploadMedia(String filename, String from, String to)
        {
            // Every failure inside, including a missing file, an I/O error or a cast error,
            // becomes a null return through the catch below, so callers cannot tell it apart from
            // a missing cookie.
            try
            {
                // The three cookie names come from the string table; the first is looked up by the
                // same id that SetUploadParams uses as a form field name, so that field carries
                // the cookie's value under the cookie's own name.
                Cookie ticketCookie = httpService.GetCookie((String)LookupString(101712));
                Cookie uinCookie = httpService.GetCookie((String)LookupString(101152));
                Cookie sidCookie = httpService.GetCookie((String)LookupString(101138));

                //进行状态的判断
                if (ticketCookie == null || uinCookie == null || sidCookie == null)
                {
                    // If any of the three cookies is absent, no request is sent at all.
                    return null;
                }

                // The FileInfo is only used for name, length and extension; existence is not
                // checked here, so a missing file fails in the hash or length call and ends in the
                // catch.
                FileInfo fi = new FileInfo(filename);

                // The MD5 of the file contents is lower-cased before it goes into the request
                // descriptor.
                String fileMd5 = (String)ToLowerText(ComputeMd5Hash(filename));
                // The format string is built by concatenating looked-up fragments with the base
                // request JSON, the sender, the receiver and the hash, in that order.
                String format = (String)JoinStrings(
                    new String[] {
                        (String)LookupString(104434), GetBaseRequestJson(),
                        (String)LookupString(107082), from,
                        (String)LookupString(104234), to,
                        (String)LookupString(107340), fileMd5,
                        (String)LookupString(107370)
                    });
                // Seven values fill the placeholders in order: the uinCookie value, passTicket,
                // the sidCookie value, a new client media id, the file length, a looked-up
                // constant and the file length again; a placeholder index beyond these seven
                // throws FormatException, which ends in the catch.
                String uploadRequest = (String)FormatWithArgs(format,
                    new Object[] {
                        uinCookie.Value, passTicket, sidCookie.Value, CreateClientMediaId(),
                        GetFileLength(fi).ToString(), LookupString(16536), GetFileLength(fi).ToString()
                    });

                // Holds the body of the last post; in the block path each reply overwrites the
                // previous one, so only the final block's reply is parsed.
                String resultdata = String.Empty;

                //最大524288
                Int32 LENGTH = 524288;

                //是否需要分片
                Boolean single = (GetFileLength(fi) <= LENGTH);

                // The test is less-or-equal, so a file of exactly 524288 bytes still goes in one
                // post, while 524289 bytes takes the block path.
                if (single)
                {
                    // The common form fields are added before the file part is attached.
                    SetUploadParams(fi, filename, uploadRequest, ticketCookie);

                    // If the file part cannot be attached, the upload is abandoned before any
                    // request is made.
                    if (!AddPostFile2(httpService, LookupString(63552), filename))
                    {
                        return null;
                    }

                    resultdata = (String)UploadMedia2(httpService, webwxuploadmedia_url);
                }
                else
                {
                    // GetBlockCount decides how many blocks of LENGTH bytes the file needs; the
                    // loop sends zero-based indices up to chunks minus one, so with 3 blocks it
                    // posts indices 0, 1 and 2, each alongside the total count.
                    Int32 chunks = GetBlockCount(filename, LENGTH);
                    Int32 chunk = 0;
                    while (chunk < chunks)
                    {
                        // The full set of common fields is added again for every block, followed
                        // by the block count and this block's index, so each post is a complete
                        // form on its own.
                        SetUploadParams(fi, filename, uploadRequest, ticketCookie);
                        AddPostKey2(httpService, LookupString(63500), chunks.ToString());
                        AddPostKey2(httpService, LookupString(63516), chunk.ToString());

                        // ReadBlock supplies the bytes of block number chunk, sent under the
                        // file's name; if attaching fails, null is returned even though earlier
                        // blocks have already been posted.
                        if (!AddPostFileChunk2(httpService, LookupString(63552), GetName(fi), ReadBlock(filename, LENGTH, chunk)))
                        {
                            return null;
                        }

                        // Blocks are posted strictly one after another, in ascending index order.
                        resultdata = (String)UploadMedia2(httpService, webwxuploadmedia_url);

                        chunk = chunk + 1;
                    }
                }

                // The final reply is parsed as JSON; a result that is not a JSON object turns into
                // null through the as cast.
                return DeserializeJson(resultdata) as JObject;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 设置上传参数
        /// </summary>
        private void SetUploadParams(FileInfo fi, String filename, String uploadRequest, Cookie ticketCookie)
        {
            // The first field is always sent with an empty value.
            AddPostKey2(httpService, LookupString(63452), "");
            // The value is a looked-up prefix followed by the current local second, 0 to 59,
            // unpadded; at 10:15:07 the suffix is "7".
            AddPostKey2(httpService, LookupString(30548), ConcatStrings(LookupString(106988), GetNow().Second.ToString()));
            // Name, MIME type and length describe the whole file, even when only one block is
            // being sent.
            AddPostKey2(httpService, LookupString(158), GetName(fi));
            AddPostKey2(httpService, LookupString(107008), GetMimeType(filename));
            AddPostKey2(httpService, LookupString(63488), GetFileLength(fi).ToString());
            // The media type label depends only on the extension, through GetMediaType.
            AddPostKey2(httpService, LookupString(107020), GetMediaType((String)GetExtension(fi)));
            // The formatted descriptor built in UploadMedia travels as a single field.
            AddPostKey2(httpService, LookupString(107042), uploadRequest);
            // Reads ticketCookie.Value without a null check; UploadMedia calls this only after
            // confirming the cookie exists.
            AddPostKey2(httpService, LookupString(101712), ticketCookie.Value);
            // The referer URL is decoded before being sent as a form value.
            AddPostKey2(httpService, LookupString(99110), DecodeUrl(refererUrl));
        }

        /// <summary>
        /// 判断媒体类型
        /// </summary>
        /// <param name="extension"></param>
        /// <returns></returns>
        private String GetMediaType(String extension)
        {
            // The four extensions are fetched from the string table on each call.
            String[] strArray = new String[] { (String)LookupString(90670), (String)LookupString(90682), (String)LookupString(90694), (String)LookupString(18646) };
            // Array.IndexOf uses ordinal, case-sensitive equality, so the extension must match one
            // of the four exactly, letter case included, to get the first label; anything else,
            // null included, gets the second.
            return (Array.IndexOf<String>(strArray, extension) > -1) ? (String)LookupString(107408) : (String)LookupString(107418);
        }

        /// <summary>
        /// Every literal string used by this class is fetched by numeric id through this lookup and
        /// returned as object, so callers cast it.
        /// </summary>
        internal static object LookupString(int id)
        {
            return StringTable.ResourceLookup.GetString(id);
        }

        /// <summary>
        /// A null argument counts as empty; a non-string argument throws InvalidCastException.
        /// </summary>
        internal static bool IsNullOrEmptyString(object text)
        {
            return String.IsNullOrEmpty((String)text);
        }

        internal static double NextRandomDouble(object random)
        {
            return ((Random)random).NextDouble();
        }

        /// <summary>
        /// Throws ArgumentOutOfRangeException if startIndex plus length runs past the end of the
        /// text.
        /// </summary>
        internal static object SubstringOf(object text, int startIndex, int length)
        {
            return ((String)text).Substring(startIndex, length);
        }

        internal static object ConcatStrings(object first, object second)
        {
            return String.Concat((String)first, (String)second);
        }

        /// <summary>
        /// Returns local time, not UTC.
        /// </summary>
        internal static DateTime GetNow()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// The result is negative when first is earlier than second.
        /// </summary>
        internal static TimeSpan SubtractDates(DateTime first, DateTime second)
        {
            return first - second;
        }

        internal static bool FileExists(object path)
        {
            return File.Exists((String)path);
        }

        internal static void DeleteFile(object path)
        {
            File.Delete((String)path);
        }

        internal static void SaveObjectToDisk(object path, object value)
        {
            CheckData.WriteObjectToDisk((String)path, value);
        }

        internal static void WriteLog(object message)
        {
            LogHelper.Log((String)message);
        }

        internal static object LoadObjectFromDisk(object path)
        {
            return CheckData.ReadObjectFromDisk((String)path);
        }

        internal static object SendGet(object http, object url)
        {
            return ((HttpService)http).SendGetRequest((String)url);
        }

        internal static void SetReferer(object http, object referer)
        {
            ((HttpService)http).Referer = (String)referer;
        }

        /// <summary>
        /// Unlike ConcatStrings, no cast is done, so any objects are converted with ToString and
        /// nulls become empty.
        /// </summary>
        internal static object ConcatObjects(object first, object second)
        {
            return String.Concat(first, second);
        }

        internal static object GetUtf8Encoding()
        {
            return Encoding.UTF8;
        }

        internal static object DecodeBytes(object encoding, object bytes)
        {
            return ((Encoding)encoding).GetString((byte[])bytes);
        }

        internal static object SplitString(object text, object separators, StringSplitOptions options)
        {
            return ((String)text).Split((String[])separators, options);
        }

        internal static object ImageFromStream(object stream)
        {
            return System.Drawing.Image.FromStream((Stream)stream);
        }

        /// <summary>
        /// Expects a string array; null elements are treated as empty.
        /// </summary>
        internal static object JoinStrings(object parts)
        {
            return String.Concat((String[])parts);
        }

        internal static bool ContainsText(object text, object value)
        {
            return ((String)text).Contains((String)value);
        }

        internal static object SplitByChars(object text, object separators)
        {
            return ((String)text).Split((char[])separators);
        }

        /// <summary>
        /// Throws FormatException if the text is not valid Base64.
        /// </summary>
        internal static object DecodeBase64(object text)
        {
            return Convert.FromBase64String((String)text);
        }

        internal static void WriteToStream(object stream, object buffer, int offset, int count)
        {
            ((Stream)stream).Write((byte[])buffer, offset, count);
        }

        internal static object GetDomain(object url)
        {
            return CheckData.GetDomain((String)url);
        }

        /// <summary>
        /// Returns -1 when the value is not found; the search is culture-sensitive.
        /// </summary>
        internal static int IndexOfText(object text, object value)
        {
            return ((String)text).IndexOf((String)value);
        }

        internal static object GetXmlTagValue(object xml, object tag)
        {
            return XMLHelper.GetTagValue((String)xml, (String)tag);
        }

        internal static int CheckInt(object value)
        {
            return CheckData.Check_Int(value);
        }

        internal static void SaveCookies(object http)
        {
            ((HttpService)http).WriteCookies();
        }

        internal static object GetCookie2(object http, object name)
        {
            return ((HttpService)http).GetCookie((String)name);
        }

        internal static object GetCookieValue(object cookie)
        {
            return ((Cookie)cookie).Value;
        }

        internal static DateTime GetCookieExpires(object cookie)
        {
            return ((Cookie)cookie).Expires;
        }

        internal static DateTime CheckDateTime(object value)
        {
            return CheckData.Check_DateTime(value);
        }

        internal static object ConcatThreeStrings(object first, object second, object third)
        {
            return String.Concat((String)first, (String)second, (String)third);
        }

        /// <summary>
        /// Throws FormatException when the format refers to an argument index above 1.
        /// </summary>
        internal static object FormatString(object format, object arg0, object arg1)
        {
            return String.Format((String)format, arg0, arg1);
        }

        internal static object UrlEncodeText(object text)
        {
            return System.Web.HttpUtility.UrlEncode((String)text);
        }

        internal static object ConcatObjectArray(object values)
        {
            return String.Concat((object[])values);
        }

        internal static object SendPostRequest(object http, object url, object data)
        {
            return ((HttpService)http).SendPostRequest1((String)url, (String)data);
        }

        /// <summary>
        /// Returns whatever type the JSON parses to, so callers must check or cast the result.
        /// </summary>
        internal static object DeserializeJson(object json)
        {
            return Newtonsoft.Json.JsonConvert.DeserializeObject((String)json);
        }

        internal static void ClearDictionary(object dictionary)
        {
            ((Dictionary<String, String>)dictionary).Clear();
        }

        /// <summary>
        /// Returns null when the key is absent instead of throwing.
        /// </summary>
        internal static object GetJObjectValue(object jobject, object key)
        {
            return ((JObject)jobject)[(String)key];
        }

        /// <summary>
        /// The key is passed as object, so an integer indexes a JArray and a string indexes a
        /// JObject.
        /// </summary>
        internal static object GetJTokenValue(object token, object key)
        {
            return ((JToken)token)[key];
        }

        internal static bool MoveNextEnumerator(object enumerator)
        {
            return ((System.Collections.IEnumerator)enumerator).MoveNext();
        }

        internal static void DisposeObject(object disposable)
        {
            ((IDisposable)disposable).Dispose();
        }

        internal static object ConcatFourStrings(object first, object second, object third, object fourth)
        {
            return String.Concat((String)first, (String)second, (String)third, (String)fourth);
        }

        internal static bool DownloadFile(object http, object url, int contentlength, object path)
        {
            return ((HttpService)http).DownLoadFile((String)url, contentlength, (String)path);
        }

        internal static object SendGetWithTimeout(object http, object url, int timeout)
        {
            return ((HttpService)http).SendGetRequest_TimeOut1((String)url, timeout);
        }

        internal static object TrimEndChars(object text, object chars)
        {
            return ((String)text).TrimEnd((char[])chars);
        }

        /// <summary>
        /// Throws FormatException when the format refers to more arguments than the array holds.
        /// </summary>
        internal static object FormatWithArgs(object format, object args)
        {
            return String.Format((String)format, (object[])args);
        }

        internal static object ConcatObjectsThree(object first, object second, object third)
        {
            return String.Concat(first, second, third);
        }

        internal static int GetDictionaryCount(object dictionary)
        {
            return ((Dictionary<String, String>)dictionary).Count;
        }

        /// <summary>
        /// Uses ordinal comparison; two nulls count as equal.
        /// </summary>
        internal static bool NotEqualStrings(object first, object second)
        {
            return (String)first != (String)second;
        }

        /// <summary>
        /// Culture-sensitive comparison in which null sorts before any string.
        /// </summary>
        internal static int CompareStrings(object first, object second)
        {
            return String.Compare((String)first, (String)second);
        }

        internal static object SendPostWithParams(object http, object url, object data)
        {
            return ((HttpService)http).SendPost((String)url, (String)data);
        }

        internal static void SetScene(object message, int value)
        {
            ((WXRequestMsg)message).Scene = value;
        }

        internal static void SetDeviceId(object param, object deviceId)
        {
            ((RequestParam)param).DeviceID = (String)deviceId;
        }

        internal static void SetSid(object param, object sid)
        {
            ((RequestParam)param).Sid = (String)sid;
        }
    }
}
