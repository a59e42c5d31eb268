/*
 * Handles events from the main window's embedded Chromium browser. Popups are cancelled, and http,
 * https or mailto targets are handed to the system's default handler. Requests whose URL contains
 * one of several custom prefixes are answered from local folders or built-in placeholder data
 * through the shared Chromium.WebResources map. GetPathInFolder keeps requested names inside their
 * configured folder. Chat files and avatars that are not on disk get a placeholder while a
 * background download starts. Each main-frame load end injects a script carrying a new id. The
 * file also chooses between the OAuth and login dialogs and tracks the QR code state.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Chromium.Remote;
using ChromiumUI;
using WCClient.Code.Opts;
using System.IO;
using Chromium.Remote.Event;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net.WebSockets;
using System.Security.Policy;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 弹出窗口回调，链接交给系统默认浏览器打开
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WebBrowser_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true cancels the popup, so no browser window is created. It is set
                // before any other step so the popup stays cancelled even if the URL is rejected
                // or Process.Start throws.
                e.SetReturnValue(true);
                Uri target;
                // Only absolute URLs with these three schemes are opened; relative URLs, file URLs
                // and other schemes do nothing.
                if (!e.TargetUrl.IsNullOrEmpty() && Uri.TryCreate(e.TargetUrl, UriKind.Absolute, out target)
                    && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps || target.Scheme == Uri.UriSchemeMailto))
                    System.Diagnostics.Process.Start(target.AbsoluteUri);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Main OnBeforePopup Error:" + ex.ToString());
            }
        }

        /// <summary>
        /// 网页资源请求回调，为本地资源地址提供数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WebBrowser_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                // Prefixes are tested in this order with Contains, so a URL holding several
                // prefixes goes to the first match. Every branch keys WebResources by the full
                // request URL, query included, and skips all work when that key already exists, so
                // later requests reuse the first result.
                if (e.Request.Url.Contains(FileResPrefix))//本地文件
                {
                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        // When the name leads outside Config.FilePath, for example "../x",
                        // GetPathInFolder returns null and the default file placeholder is served.
                        var fileName = e.Request.Url.Replace(FileResPrefix, "");
                        var filePath = GetPathInFolder(Config.FilePath, fileName);
                        var res = filePath == null ? null : Chromium.GetFileResource(filePath);
                        if (res == null)
                            res = Chromium.GetDataResource(DefaultRes.File, DefaultMimeType);
                        Chromium.WebResources.Add(e.Request.Url, res);
                    }
                }
                else if (e.Request.Url.Contains(MsgResPrefix))//聊天文件
                {
                    string url = e.Request.Url;
                    // The query is removed only for parsing and downloading; the cache key below
                    // still uses the full URL, so the same file with a different query is handled
                    // again.
                    if (url.IndexOf(QuerySeparator) > -1)
                        url = url.Substring(0, url.IndexOf(QuerySeparator));

                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        // Expects at least three slash-separated parts after the prefix, read as
                        // uin, message id and extension. With fewer parts the indexing throws, the
                        // catch reports it and nothing is added.
                        string[] data = url.Replace(MsgResPrefix, "").Split('/');
                        string uin = data[0];
                        string msgid = data[1];
                        string extension = data[2];
                        var msgPath = GetPathInFolder(Config.MsgPath, msgid + FileExtSeparator + extension);
                        var res = msgPath == null ? null : Chromium.GetFileResource(msgPath);
                        if (res == null)
                        {
                            // The placeholder is cached under this URL and this handler never
                            // replaces it. The download runs on a thread pool thread, and only
                            // when the target path stays inside Config.MsgPath.
                            res = Chromium.GetDataResource(DefaultRes.Image, DefaultMimeType);
                            if (msgPath != null)
                                new Action(() => DownloadMsgFile(url, uin, msgid, extension)).BeginInvoke(null, null);
                        }
                        Chromium.WebResources.Add(e.Request.Url, res);
                    }
                }
                else if (e.Request.Url.Contains(HeadImgPrefix))//联系人头像
                {
                    string url = e.Request.Url;
                    if (url.IndexOf(QuerySeparator) > -1)
                        url = url.Substring(0, url.IndexOf(QuerySeparator));

                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        string[] data = url.Replace(HeadImgPrefix, "").Split('/');
                        string uin = data[0];
                        string username = data[1];
                        // Contact avatars are never looked up on disk here: a placeholder is
                        // always served and a download is started.
                        var res = Chromium.GetDataResource(DefaultRes.HeadImg, DefaultMimeType);
                        new Action(() => DownloadHeadImg(url, uin, username)).BeginInvoke(null, null);
                        Chromium.WebResources.Add(e.Request.Url, res);
                    }
                }
                else if (e.Request.Url.Contains(MemberHeadImgPrefix))//群成员头像
                {
                    string url = e.Request.Url;
                    if (url.IndexOf(QuerySeparator) > -1)
                        url = url.Substring(0, url.IndexOf(QuerySeparator));

                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        // Same URL layout as contact avatars, uin then username, but the member
                        // download routine is used.
                        string[] data = url.Replace(MemberHeadImgPrefix, "").Split('/');
                        string uin = data[0];
                        string username = data[1];
                        var res = Chromium.GetDataResource(DefaultRes.HeadImg, DefaultMimeType);
                        new Action(() => DownloadMemberHeadImg(url, uin, username)).BeginInvoke(null, null);
                        Chromium.WebResources.Add(e.Request.Url, res);
                    }
                }
                else if (e.Request.Url.Contains(CacheResPrefix))//缓存文件
                {
                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        // Nothing is added when the path leaves the folder or the file is missing.
                        var path = GetPathInFolder(Config.CachePath, e.Request.Url.Replace(CacheResPrefix, ""));
                        if (path != null && File.Exists(path))
                        {
                            // GetPathInFolder already returns a full path, and Path.Combine
                            // returns its second argument when that argument is rooted, so this
                            // resolves to the same file.
                            var res = Chromium.GetFileResource(Path.Combine(Config.CachePath, path));
                            if (res != null)
                                Chromium.WebResources.Add(e.Request.Url, res);
                        }
                    }
                }
                else if (e.Request.Url.Contains(DataResPrefix))//数据文件
                {
                    if (!Chromium.WebResources.ContainsKey(e.Request.Url))
                    {
                        var path = GetPathInFolder(Config.DataPath, e.Request.Url.Replace(DataResPrefix, ""));
                        if (path != null && File.Exists(path))
                        {
                            var res = Chromium.GetFileResource(Path.Combine(Config.DataPath, path));
                            if (res != null)
                                Chromium.WebResources.Add(e.Request.Url, res);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors include malformed message or avatar URLs; the request is still continued
                // below.
                MessageBox.Show("添加网页资源出错！" + ex.ToString());
            }
            // Placed after the try/catch so the request always resumes; without this call the
            // resource load would wait forever.
            e.Callback.Continue(true);
        }

        /// <summary>
        /// 将相对路径合并到指定目录下，结果不在该目录内时返回 null
        /// </summary>
        /// <param name="basePath"></param>
        /// <param name="relativePath"></param>
        /// <returns></returns>
        private static string GetPathInFolder(string basePath, string relativePath)
        {
            // An empty or null base folder means the current directory.
            string root = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            string full = Path.GetFullPath(Path.Combine(root, relativePath));
            // A trailing separator stops a sibling such as "data2" from matching a root of "data".
            // It also means a request for the root folder itself returns null.
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                root += Path.DirectorySeparatorChar;
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase) ? full : null;
        }

        /// <summary>
        /// 当主框架页面加载完成时触发
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void WebBrowser_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the top frame is handled; load ends in sub-frames are ignored.
                if (e.Frame.IsMain)
                {
                    JObject data = new JObject();
                    data["id"] = Guid.NewGuid().ToString();
                    // The script is the head text, then JSON such as {"id":"<new guid>"}, then the
                    // tail text; each load gets a fresh guid.
                    ExecuteJavascript(PageJoinScriptHead + JsonConvert.SerializeObject(data, Formatting.None) + PageJoinScriptTail);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("检查到新页面出错！" + ex.ToString());
            }
        }

        bool LoginAuth()
        {
            // Uses the OAuth dialog only when both stored strings are non-empty and Auth_Aid is
            // non-zero; otherwise the login dialog is used. Both dialogs are modal and owned by
            // this form.
            if (!Config.Auth_Did.IsNullOrEmpty() && !Config.Auth_Code.IsNullOrEmpty() && Config.Auth_Aid != 0)
            {
                frmOAuth oauthForm = new frmOAuth();
                bool auOK = oauthForm.ShowDialog(this) == DialogResult.OK;
                return auOK;
            }
            frmLogin loginForm = new frmLogin();
            bool loginOK = loginForm.ShowDialog(this) == DialogResult.OK;
            return loginOK;
        }


        /// <summary>
        /// Backing field for IsQRCodeOK; assigning the field directly skips the callbacks.
        /// </summary>
        bool QRCodeOK = false;
        private bool IsQRCodeOK
        {
            get
            {
                return QRCodeOK;
            }
            set
            {
                QRCodeOK = value;
                // Each assignment of true runs both callbacks in this order, even when the value
                // was already true; assigning false only stores it.
                if (QRCodeOK)
                {
                    QRCodeOKCallback(null);
                    OnQRCodeOK();
                }
            }
        }
    }
}
