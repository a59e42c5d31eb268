/*
 * Intercepts the embedded browser's resource loading for this form. RegCallEvents wires three
 * handlers. The first is a pre-load filter that maps relative "file/" URLs to local files and
 * cancels paths that could leave their folder. The second is a handler factory that answers "htm"
 * URLs with the text of Config.CacheHtml. The third is OpenLogin, which runs when a load ends.
 * Each created handler is then driven through ProcessRequest, GetResponseHeaders and repeated
 * ReadResponse calls, and readOffsets records how many bytes each handler has delivered so far.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Web;
using System.Web.Configuration;
using Net.HtmlUI;
using Chromium;
using Chromium.WebBrowser;
using Chromium.Event;
using Chromium.WebBrowser.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Resources;
using System.Drawing.Imaging;
using System.Timers;
using ThoughtWorks.QRCode.Codec;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Security.Cryptography;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code;
using ChromeUI;

namespace WCClient.Forms
{
    partial class frmSetting
    {


        #region Custom Code

        private void RegCallEvents()
        {
            this.RequestHandler.GetResourceHandler += Chromium_GetResourceHandler;
            this.RequestHandler.OnBeforeResourceLoad += Chromium_OnBeforeResourceLoad;
            this.LoadHandler.OnLoadEnd += OpenLogin;
        }

        #endregion


        #region CfxRequestHandler

        //每个资源处理器已读取的字节数
        private readonly Dictionary<object, int> readOffsets = new Dictionary<object, int>();

        //在加载资源前拦截
        private void Chromium_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            if (e.Request.Url.IndexOf("file/") > 0)
            {
                string urlUnit = e.Request.Url.Split(new string[] { "file/" }, StringSplitOptions.None)[1];
                if (!IsRelativeFilePath(urlUnit))
                {
                    // Continue(false) cancels the request, so a rejected path is never mapped to a
                    // local file.
                    e.Callback.Continue(false);
                    return;
                }
                //强制解析向路径
                e.Request.Url = this.Chromium.GetLocalFile(urlUnit);
            }

            // For this one stylesheet URL the method downloads it through DownLoadFile and returns
            // without calling the request callback.
            if (e.Request.Url.StartsWith("http://imgcache.qq.com/open_proj/proj_qcloud_v2/mc_2014/css/min/header.fe.min.css"))
            {
                DownLoadFile.DownloadHtml(e.Request.Url);
                return;
            }

            CfxRequestCallback cfxcallback = e.Callback;
            cfxcallback.Continue(true);
        }

        //本地文件路径只能是相对路径，且不能跳出所在目录
        private static bool IsRelativeFilePath(string urlUnit)
        {
            string pathPart = urlUnit;
            // Query and fragment are cut off first, so a "?" or "#" in them cannot affect the
            // checks; "a/b.css?v=1" is checked as "a/b.css".
            int queryIndex = pathPart.IndexOfAny(new char[] { '?', '#' });
            if (queryIndex >= 0)
            {
                pathPart = pathPart.Substring(0, queryIndex);
            }
            // The checks run on the decoded text, so an encoded "%2e%2e" is caught as "..".
            string decoded = Uri.UnescapeDataString(pathPart);
            // A colon rules out drive letters and schemes such as "C:" and "http:", and a leading
            // slash or backslash rules out rooted paths.
            if (decoded.Contains(":") || decoded.StartsWith("/") || decoded.StartsWith("\\"))
            {
                return false;
            }
            foreach (string segment in decoded.Split('/', '\\'))
            {
                // Any segment of two or more characters made only of dots and spaces is rejected,
                // such as "..", "..." or ". .". A single "." is still allowed; "a/./b" passes
                // while "a/../b" fails.
                if (segment.Length > 1 && segment.Trim('.', ' ').Length == 0)
                {
                    return false;
                }
            }
            return true;
        }

        //自定义(需要返回资源)
        private void Chromium_GetResourceHandler(object sender, CfxGetResourceHandlerEventArgs e)
        {
            // Only URLs ending in "htm" get the cached HTML below; returning null lets the
            // browser load scripts, styles, images and every other resource itself.
            if (!e.Request.Url.EndsWith("htm"))
            {
                e.SetReturnValue(null);
                return;
            }
            // Each htm request gets its own handler object, and that object is the sender key its
            // reads use in readOffsets.
            var handler = new CfxResourceHandler();
            handler.ProcessRequest += Handler_ProcessRequest;
            handler.GetResponseHeaders += Handler_GetResponseHeaders;
            handler.ReadResponse += Handler_ReadResponse;
            e.SetReturnValue(handler);
        }

        /// <summary>
        /// 请求转发（html）
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Handler_ProcessRequest(object sender, CfxProcessRequestEventArgs e)
        {
            CfxCallback cfxcallback = e.Callback;
            cfxcallback.Continue();
            e.SetReturnValue(true);
        }

        /// <summary>
        /// 获取响应头
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Handler_GetResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
        {
            // A length of -1 leaves the size unknown, so the browser keeps calling ReadResponse
            // until it returns false.
            e.ResponseLength = -1;
            CfxResponse localResponse = e.Response;
            localResponse.MimeType = "text/html";
            localResponse.Status = 200;
        }

        /// <summary>
        /// 读取响应
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Handler_ReadResponse(object sender, CfxReadResponseEventArgs e)
        {
            string path = Config.CacheHtml;

            // The UTF-8 bytes of the Config.CacheHtml string itself are the response body.
            byte[] content = Encoding.UTF8.GetBytes(path);

            int offset;
            // On the first call no entry exists and TryGetValue leaves offset at 0. The dictionary
            // is shared by all handlers, so every access is made under the lock.
            lock (readOffsets) { readOffsets.TryGetValue(sender, out offset); }
            // With 10000 bytes and BytesToRead 4096, calls deliver 4096, 4096 and 1808 bytes, and
            // the fourth call gets 0.
            int count = Math.Min(content.Length - offset, e.BytesToRead);
            if (count <= 0)
            {
                // When the content is used up, the handler's entry is removed and false ends the
                // response.
                lock (readOffsets) { readOffsets.Remove(sender); }
                e.BytesRead = 0;
                e.SetReturnValue(false);
                return;
            }
            Marshal.Copy(content, offset, e.DataOut, count);
            e.BytesRead = count;
            lock (readOffsets) { readOffsets[sender] = offset + count; }
            e.SetReturnValue(true);
        }

        #endregion
    }
}
