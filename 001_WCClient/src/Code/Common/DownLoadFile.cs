/*
 * Fetches files and images over HTTP with HttpWebRequest and either writes them to disk or returns
 * their bytes. Each method is independent and shares only the static user-agent string. Every
 * file-writing method copies the response in 512-byte chunks. DownloadFile(path, url) and SaveFile
 * resume an existing file with a Range request, falling back to a full rewrite when the server
 * does not answer with 206. The image methods choose a file extension from the response
 * Content-Type and skip writing when a file with that name already exists.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;

namespace WCClient.Code.Common
{
    public class DownLoadFile
    {
        /// <summary>
        /// Sent only by the byte-array DownloadFile overload; the other methods send the request
        /// without setting a user agent.
        /// </summary>
        public static string _UserAgent = "Mozilla/5.0 (iPhone; U; CPU iPhone OS 3_0 like Mac OS X; en-us) AppleWebKit/528.18 (KHTML, like Gecko) Version/4.0 Mobile/7A341 Safari/528.16";

        #region DownloadFile

        /// <summary>
        /// Downloads fileUrl into strFileName, appending to any bytes already there. Directory
        /// creation and opening the file happen before the try block, so exceptions from them reach
        /// the caller instead of producing false.
        /// </summary>
        public static bool DownloadFile(string strFileName, string fileUrl)
        {
            System.IO.FileStream outStream;
            long lStartPos = 0;
            if (!Directory.Exists(Path.GetDirectoryName(strFileName)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(strFileName));
            }
            // Resume case: opening the file leaves the position at 0, so seeking by its length
            // from Current lands at the end. For example, an existing 1000-byte file gives
            // lStartPos 1000 and writing continues at offset 1000.
            if (File.Exists(strFileName))
            {
                outStream = File.OpenWrite(strFileName);
                lStartPos = outStream.Length;
                outStream.Seek(lStartPos, SeekOrigin.Current);
            }
            else
                outStream = new System.IO.FileStream(strFileName, System.IO.FileMode.Create);
            try
            {
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(fileUrl);
                if (lStartPos > 0)
                {
                    // Asks the server only for bytes from lStartPos onward, so a 1000-byte partial
                    // file requests bytes 1000 to the end.
                    request.AddRange((int)lStartPos);
                }
                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
                // A server that ignores the range sends the whole file with a status other than
                // 206, so the existing bytes are discarded and the body is written from offset 0
                // to avoid duplicating the start.
                if (lStartPos > 0 && response.StatusCode != HttpStatusCode.PartialContent)
                {
                    outStream.SetLength(0);
                    outStream.Seek(0, SeekOrigin.Begin);
                }
                Stream j = response.GetResponseStream();
                byte[] bArr = new byte[512];
                int size = j.Read(bArr, 0, 512);
                while (size > 0)
                {
                    outStream.Write(bArr, 0, size);
                    size = j.Read(bArr, 0, 512);

                }
                outStream.Close();
                j.Close();
                return true;
            }
            catch (Exception ex)
            {
                // Only the exception message is logged; the caller sees false.
                LogHelper.Log(ex.Message);
                outStream.Close();
                return false;
            }

        }

        /// <summary>
        /// Does the same resumable download as DownloadFile(strFileName, fileUrl), with the url
        /// first. Unlike that method it does not create the target directory and logs nothing on
        /// failure.
        /// </summary>
        public static bool SaveFile(string fileUrl, string strFileName)
        {
            System.IO.FileStream outStream;
            long lStartPos = 0;
            if (File.Exists(strFileName))
            {
                outStream = File.OpenWrite(strFileName);
                lStartPos = outStream.Length;
                outStream.Seek(lStartPos, SeekOrigin.Current);
            }
            else
                outStream = new System.IO.FileStream(strFileName, System.IO.FileMode.Create);
            try
            {
                System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(fileUrl);
                if (lStartPos > 0)
                {
                    request.AddRange((int)lStartPos);
                }

                System.Net.HttpWebResponse response = (System.Net.HttpWebResponse)request.GetResponse();
                if (lStartPos > 0 && response.StatusCode != HttpStatusCode.PartialContent)
                {
                    outStream.SetLength(0);
                    outStream.Seek(0, SeekOrigin.Begin);
                }
                Stream j = response.GetResponseStream();
                byte[] bArr = new byte[512];
                int size = j.Read(bArr, 0, bArr.Length);
                while (size > 0)
                {
                    outStream.Write(bArr, 0, size);
                    size = j.Read(bArr, 0, bArr.Length);
                }
                outStream.Close();
                j.Close();
                return true;
            }
            catch (Exception)
            {
                outStream.Close();
                return false;
            }

        }
        /// <summary>
        /// Returns the whole response body as a byte array sized from Content-Length, or null when
        /// that length is 0 or not sent (reported as -1). Errors are rethrown to the caller instead
        /// of being turned into a return value.
        /// </summary>
        public static byte[] DownloadFile(string url)
        {
            try
            {
                var fileReq = (HttpWebRequest)WebRequest.Create(url);
                fileReq.UserAgent = _UserAgent;
                fileReq.Accept = "image/gif, image/x-xbitmap, image/jpeg, image/pjpeg, application/x-shockwave-flash, application/x-silverlight, application/x-shockwave-flash, application/vnd.ms-excel, application/vnd.ms-powerpoint, application/msword, application/x-silverlight-2-b2, application/x-silverlight-2, */*";
                // Turning off Expect100Continue on the service point affects later requests to the
                // same host, not only this one.
                fileReq.ServicePoint.Expect100Continue = false;
                fileReq.Method = "GET";
                fileReq.Timeout = 10000;
                fileReq.KeepAlive = true;
                var fileResp = (HttpWebResponse)fileReq.GetResponse();
                System.IO.Stream strm = fileResp.GetResponseStream();

                int iSizeH = 0, iSizeI = 0, iSize = (int)fileResp.ContentLength;
                if (iSize < 1)
                {
                    fileResp.Close();
                    return null;
                }
                // The array is allocated up front, so a body shorter than Content-Length leaves
                // the unread tail as zeros.
                byte[] by = new byte[iSize];

                // Read may return fewer bytes than asked, so the loop tracks the remaining count
                // (iSize) and the write offset (iSizeI). For example, with Content-Length 3000 and
                // a first read of 1024, iSize becomes 1976 and the next read fills from offset
                // 1024. A read of 0 ends the loop early.
                while (iSize > 0)
                {
                    iSizeH = strm.Read(by, iSizeI, iSize);
                    if (iSizeH == 0)
                    {
                        break;
                    }
                    iSize = iSize - iSizeH;
                    iSizeI = iSizeI + iSizeH;
                }

                strm.Close();
                fileResp.Close();
                return by;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Caches an image under savepath using the value of Encryption.GetMD5(url) as the file
        /// name and returns the full saved path, or an empty string on any failure.
        /// </summary>
        public static string DownloadMPImage(string url, string savepath)
        {
            string result = string.Empty;
            bool is_image;
            System.IO.FileStream fs = null;
            if (!Directory.Exists(savepath))
            {
                Directory.CreateDirectory(savepath);
            }
            try
            {
                string fileget = Encryption.GetMD5(url);

                string extension = string.Empty;
                // A url ending in .jpeg or .jpg allows a cache hit with no request at all. For any
                // other url the extension stays empty, so this check looks for a file with no
                // extension.
                if (url.EndsWith(".jpeg"))
                {

                    extension = ".jpeg";
                }
                else if (url.EndsWith(".jpg"))
                {

                    extension = ".jpg";
                }
                if (File.Exists(Path.Combine(savepath, fileget + extension)))
                {
                    result = Path.Combine(savepath, fileget + extension);
                    return result;
                }

                // The body goes into a .tmp file first, and only a completed download is renamed
                // to the final name, so a partial file never shows up under the name that the
                // cache checks use.
                string tempFile = Path.Combine(savepath, fileget + ".tmp");
                fs = new FileStream(tempFile, FileMode.Create);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    string contentType = response.ContentType;
                    // An empty Content-Type maps to .jpeg here. The name-based DownloadImage
                    // overload maps the same case to .jpg.
                    if (string.IsNullOrEmpty(contentType))
                    {

                        extension = ".jpeg";
                    }
                    else
                    {
                        // Substring checks are made in order, so image/png gives .png, image/jpeg
                        // gives .jpeg, and any other type, such as image/gif, gives .jpg.
                        if (contentType.IndexOf("png") > -1)
                        {

                            extension = ".png";
                        }
                        else if (contentType.IndexOf("jpeg") > -1)
                        {

                            extension = ".jpeg";
                        }
                        else
                        {

                            extension = ".jpg";
                        }
                    }
                    // A second cache check uses the extension taken from the response, since the
                    // url suffix may not have matched the actual content type.
                    is_image = File.Exists(Path.Combine(savepath, fileget + extension));
                    if (!is_image)
                    {
                        Stream responseStream = response.GetResponseStream();
                        byte[] buff = new byte[512];
                        int read = responseStream.Read(buff, 0, buff.Length);
                        while (read > 0)
                        {
                            fs.Write(buff, 0, read);
                            read = responseStream.Read(buff, 0, buff.Length);
                        }
                        responseStream.Close();
                        fs.Close();
                        // File.Move needs fs closed first; the rename also fails if the target
                        // name appeared since the check above.
                        File.Move(tempFile, Path.Combine(savepath, fileget + extension));
                        result = Path.Combine(savepath, fileget + extension);
                        return result;
                    }
                    fs.Close();
                    result = Path.Combine(savepath, fileget + extension);
                    return result;
                }
            }
            catch
            {
                if (fs != null)
                {
                    fs.Close();
                }                
                result = string.Empty;
            }
            return result;

        }
        /// <summary>
        /// Saves an image as name plus an extension derived from Content-Type and returns only that
        /// file name, not the full path. It returns an empty string on failure after logging the
        /// url and exception.
        /// </summary>
        public static string DownloadImage(string url, string savepath, string name)
        {
            string result = string.Empty;
            bool is_image;
            string extension;
            string path;
            System.IO.FileStream fs = null;
            if (!Directory.Exists(savepath))
            {
                Directory.CreateDirectory(savepath);
            }
            try
            {
                // Unlike DownloadMPImage, the temp file is only created once a download is
                // actually needed.
                string tempFile = Path.Combine(savepath, name + ".tmp");
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    string contentType = response.ContentType;
                    if (string.IsNullOrEmpty(contentType))
                    {
                        extension = ".jpg";
                    }
                    else
                    {
                        if (contentType.IndexOf("png") > -1)
                        {
                            extension = ".png";
                        }
                        else if (contentType.IndexOf("jpeg") > -1)
                        {
                            extension = ".jpeg";
                        }
                        else
                        {

                            extension = ".jpg";
                        }
                    }
                    path = name + extension;
                    // When the file already exists, the request has still been sent but the body
                    // is not read, and the existing name is returned.
                    is_image = File.Exists(Path.Combine(savepath, name + extension));
                    if (!is_image)
                    {
                        fs = new FileStream(tempFile, FileMode.Create);
                        Stream responseStream = response.GetResponseStream();
                        byte[] buff = new byte[512];
                        int read = responseStream.Read(buff, 0, buff.Length);
                        while (read > 0)
                        {
                            fs.Write(buff, 0, read);
                            read = responseStream.Read(buff, 0, buff.Length);
                        }
                        responseStream.Close();
                        fs.Close();
                        File.Move(tempFile, Path.Combine(savepath, name + extension));
                        result = path;
                        return result;
                    }
                    result = name + extension;
                    return result;
                }
            }
            catch (Exception ex)
            {
                if (fs != null)
                {
                    fs.Close();
                }
                LogHelper.Log("DownloadImage(name):" + url + "---error:" + ex.ToString());
            }
            return result;
        }
        /// <summary>
        /// Overwrites path with the response body and reports success as a bool. FileMode.Create
        /// truncates any existing file before the request is even sent, so a failed request leaves
        /// an empty file behind.
        /// </summary>
        public static bool DownloadImage(string url, string path)
        {
            System.IO.FileStream fs = null;
            try
            {
                fs = new FileStream(path, FileMode.Create);
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    Stream responseStream = response.GetResponseStream();
                    byte[] buff = new byte[512];
                    int read = responseStream.Read(buff, 0, buff.Length);
                    while (read > 0)
                    {
                        fs.Write(buff, 0, read);
                        read = responseStream.Read(buff, 0, buff.Length);
                    }
                    fs.Close();
                    responseStream.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                if (fs != null)
                {
                    fs.Close();
                }
                LogHelper.Log("DownloadImage(path):" + url + "---error:" + ex.ToString());
                return false;
            }


        }

        /// <summary>
        /// Saves url to savefile unless savefile already exists, in which case it returns true
        /// without writing. The request is sent before that existence check, so an unreachable url
        /// returns false even when the file is present.
        /// </summary>
        public static bool Download(string url, string savefile)
        {
            System.IO.FileStream fs = null;
            try
            {
                byte[] buffer = new byte[512];
                HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
                using (HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse())
                {
                    bool bsave_exist = File.Exists(savefile);
                    if (bsave_exist)
                    {
                        return true;
                    }
                    fs = new FileStream(savefile, FileMode.Create);
                    Stream responseStream = response.GetResponseStream();
                    int read = responseStream.Read(buffer, 0, buffer.Length);
                    while (read > 0)
                    {
                        fs.Write(buffer, 0, read);
                        read = responseStream.Read(buffer, 0, buffer.Length);
                    }
                    fs.Close();
                    responseStream.Close();
                    return true;
                }

            }
            catch (Exception ex)
            {
                // fs is non-null only once the file has been created, so the delete removes a
                // partly written file and never touches a file that existed beforehand.
                if (fs != null)
                {
                    fs.Close();
                    File.Delete(savefile);
                }
                LogHelper.Log("Download:" + url + "---error:" + ex.ToString());
                return false;
            }

        }
        #endregion
    }
}
