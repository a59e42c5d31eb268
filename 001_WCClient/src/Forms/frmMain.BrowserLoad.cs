/*
 * Serves local files, media, avatars, plugin and asset content to the embedded Chromium browser by
 * intercepting resource requests, and handles the main form's load, login and startup steps.
 * browser_OnBeforeResourceLoad matches each request URL against looked-up prefixes, builds a
 * WebResource from a disk file or a built-in placeholder, and caches it in the browser's
 * WebResources under the full request URL. For missing media and for avatars it also starts a
 * background Download that is not awaited. IsNameInsideFolder screens names taken from URLs before
 * they are joined to a configured folder. After the main frame loads, the user info is pushed to
 * the page, and OnMainFormShown sets the titles before initializing the workspace.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using System.Xml;
using WCClient.Resources;
using Chromium.Event;
using System.IO;
using Chromium.WebBrowser;

namespace WCClient.Forms
{
    /// <summary>
    /// 主界面
    /// </summary>
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// OnBeforeResourceLoad
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void browser_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                BrowserCore browser = (BrowserCore)GetChromiumBrowser(this);

                #region 本地下载资源替换

                // The prefixes are tested in order and only the first match is handled; a URL that
                // matches none gets no cache entry and loads normally.
                if (e.Request.Url.StartsWith(LookupStringById(18568)))
                {
                    // Resources are cached by the full request URL, so a repeat request reuses the
                    // first entry and the later Add cannot hit a duplicate key.
                    if (browser.WebResources.ContainsKey(e.Request.Url) == false)
                    {
                        // Replace removes every occurrence of the prefix, not only the leading
                        // one, and what remains is treated as a name relative to Config.FilePath.
                        string fileName = e.Request.Url.Replace(LookupStringById(18568), "");
                        WebResource fileResource = null;
                        if (IsNameInsideFolder(fileName))
                        {
                            fileResource = browser.CreateWebResourceFromFile(FileHelper.GetPath(Config.FilePath, fileName));
                        }
                        // Reached when the name was rejected or no resource could be built from
                        // the file, so the page still receives the built-in default file.
                        if (fileResource == null)
                        {
                            fileResource = browser.CreateWebResource(Resource.DefaultFile, LookupStringById(18646));
                        }
                        browser.WebResources.Add(e.Request.Url, fileResource);
                    }
                }
                else if (e.Request.Url.StartsWith(LookupStringById(18658)))
                {
                    PageState page = new PageState();
                    page.form = this;
                    page.url = e.Request.Url;
                    // Everything from the looked-up marker onward is cut from the parsed path, but
                    // the cache key below still uses the untrimmed request URL.
                    if (page.url.IndexOf(LookupStringById(18730)) > -1)
                    {
                        page.url = page.url.Substring(0, page.url.IndexOf(LookupStringById(18730)));
                    }

                    if (browser.WebResources.ContainsKey(e.Request.Url) == false)
                    {
                        ResourceInfo info = new ResourceInfo();
                        info.page = page;
                        string mediaPath = info.page.url.Replace(LookupStringById(18658), "");
                        // For a trimmed path such as "u1/m2/jpg", uin is u1, msgid is m2 and
                        // extension is jpg; a path with fewer than three segments throws
                        // IndexOutOfRangeException, which the catch logs, and nothing is cached.
                        string[] mediaParts = mediaPath.Split(new char[] { '/' });
                        info.uin = mediaParts[0];
                        info.msgid = mediaParts[1];
                        info.extension = mediaParts[2];

                        string mediaName = info.msgid + LookupStringById(18736) + info.extension;
                        // The file name joins msgid and extension with a looked-up separator, and
                        // each piece as well as the joined name is screened, because any of them
                        // could carry a path segment.
                        bool mediaNameValid = IsNameInsideFolder(info.msgid) && IsNameInsideFolder(info.extension) && IsNameInsideFolder(mediaName);
                        WebResource mediaResource = null;
                        if (mediaNameValid)
                        {
                            mediaResource = browser.CreateWebResourceFromFile(FileHelper.GetPath(Config.MediaPath, mediaName));
                        }
                        if (mediaResource == null)
                        {
                            mediaResource = browser.CreateWebResource(Resource.DefaultMedia, LookupStringById(18646));
                            // A download starts only when the name passed screening and the file
                            // could not be loaded; the placeholder is served in the meantime.
                            if (mediaNameValid)
                            {
                                // BeginInvoke runs Download on a thread-pool thread with no
                                // callback or EndInvoke, so its result and any exception are not
                                // observed here.
                                new Action(info.Download).BeginInvoke(null, null);
                            }
                        }
                        browser.WebResources.Add(e.Request.Url, mediaResource);
                    }
                }
                else if (e.Request.Url.StartsWith(LookupStringById(18742)))
                {
                    LinkState link = new LinkState();
                    link.form = this;
                    link.url = e.Request.Url;
                    if (link.url.IndexOf(LookupStringById(18730)) > -1)
                    {
                        link.url = link.url.Substring(0, link.url.IndexOf(LookupStringById(18730)));
                    }

                    if (browser.WebResources.ContainsKey(e.Request.Url) == false)
                    {
                        AccountState account = new AccountState();
                        account.link = link;
                        // Unlike the media branch, the disk is not checked: uin and username come
                        // from the first two segments, the default avatar is served, and Download
                        // starts on the first request for each URL.
                        string accountPath = account.link.url.Replace(LookupStringById(18742), "");
                        string[] accountParts = accountPath.Split(new char[] { '/' });
                        account.uin = accountParts[0];
                        account.username = accountParts[1];

                        WebResource avatarResource = browser.CreateWebResource(Resource.DefaultAvatar, LookupStringById(18646));
                        new Action(account.Download).BeginInvoke(null, null);
                        browser.WebResources.Add(e.Request.Url, avatarResource);
                    }
                }
                else if (e.Request.Url.StartsWith(LookupStringById(18830)))
                {
                    UrlState urlState = new UrlState();
                    urlState.form = this;
                    urlState.url = e.Request.Url;
                    if (urlState.url.IndexOf(LookupStringById(18730)) > -1)
                    {
                        urlState.url = urlState.url.Substring(0, urlState.url.IndexOf(LookupStringById(18730)));
                    }

                    if (browser.WebResources.ContainsKey(e.Request.Url) == false)
                    {
                        SessionState session = new SessionState();
                        session.link = urlState;
                        // This follows the avatar branch but uses its own prefix and a
                        // SessionState, and it also serves the default avatar while Download runs.
                        string sessionPath = session.link.url.Replace(LookupStringById(18830), "");
                        string[] sessionParts = sessionPath.Split(new char[] { '/' });
                        session.uin = sessionParts[0];
                        session.username = sessionParts[1];

                        WebResource sessionResource = browser.CreateWebResource(Resource.DefaultAvatar, LookupStringById(18646));
                        new Action(session.Download).BeginInvoke(null, null);
                        browser.WebResources.Add(e.Request.Url, sessionResource);
                    }
                }
                else if (e.Request.Url.StartsWith(LookupStringById(13908)))
                {
                    if (browser.WebResources.ContainsKey(e.Request.Url) == false)
                    {
                        string pluginName = e.Request.Url.Replace(LookupStringById(13908), "");
                        string tempImgUrl = FileHelper.GetPath(Config.PluginPath, pluginName);
                        // The plugin and asset branches add a cache entry only when the screened
                        // name points to an existing file; otherwise nothing is cached and the
                        // request proceeds unchanged.
                        if (IsNameInsideFolder(pluginName) && File.Exists(tempImgUrl))
                        {
                            WebResource pluginResource = browser.CreateWebResourceFromFile(FileHelper.GetPath(Config.PluginPath, tempImgUrl));
                            if (pluginResource != null)
                            {
                                browser.WebResources.Add(e.Request.Url, pluginResource);
                            }
                        }
                    }
                }
                else if (e.Request.Url.StartsWith(LookupStringById(13974)))
                {
                    if (browser.WebResources.ContainsKey(e.Request.Url) == false)
                    {
                        string assetName = e.Request.Url.Replace(LookupStringById(13974), "");
                        string filePath = FileHelper.GetPath(Config.AssetsPath, assetName);
                        if (IsNameInsideFolder(assetName) && File.Exists(filePath))
                        {
                            WebResource imgResource = browser.CreateWebResourceFromFile(FileHelper.GetPath(Config.AssetsPath, filePath));
                            if (imgResource != null)
                            {
                                browser.WebResources.Add(e.Request.Url, imgResource);
                            }
                        }
                    }
                }

                #endregion
            }
            catch (Exception ex)
            {
                // Any exception, such as a short path in the split branches, is only written to
                // debug output, and execution falls through so the request is still continued.
                Debug.WriteLine(LookupStringById(18934) + ex.ToString());
            }

            //OnBeforeResourceLoad
            e.Callback.Continue(true);
        }

        /// <summary>
        /// OnLoadEnd
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void browser_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframe loads are skipped, so the user info is sent once for each main-document
                // load.
                if (e.Frame.IsMain == true)
                {
                    JObject mObject = new JObject();
                    // UserInfo is serialized to a JSON string and stored as a string value, so the
                    // page receives it encoded twice and must parse the inner string.
                    mObject.Add(LookupStringById(19026), JsonConvert.SerializeObject(Config.UserInfo));
                    // The compact JSON is placed between two looked-up strings before it is sent
                    // to the page.
                    this.SendToWeb(LookupStringById(19056) + mObject.ToString(Newtonsoft.Json.Formatting.None) + LookupStringById(19108));
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine(LookupStringById(19114) + ex.ToString());
            }
        }

        /// <summary>
        /// Returns false for names that could leave the target folder: invalid path characters,
        /// rooted paths, any colon, or a segment made only of dots and spaces, such as "..". Both
        /// the raw name and its percent-decoded form are checked, so "%2e%2e/x" is rejected as
        /// "../x". A null or empty name returns true.
        /// </summary>
        private static bool IsNameInsideFolder(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return true;
            }
            foreach (string candidate in new string[] { name, Uri.UnescapeDataString(name) })
            {
                if (candidate.IndexOfAny(Path.GetInvalidPathChars()) >= 0 || Path.IsPathRooted(candidate) || candidate.IndexOf(':') >= 0)
                {
                    return false;
                }
                foreach (string segment in candidate.Split(new char[] { '/', '\\' }))
                {
                    // Trailing dots and spaces are trimmed because Windows drops them from path
                    // segments, so ". " or "..." counts like ".."; empty segments from doubled
                    // slashes are allowed.
                    if (segment.Length > 0 && segment.TrimEnd('.', ' ').Length == 0)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Shows the login dialog when Auth_Did or Auth_Code is empty or Auth_Aid is zero, and
        /// otherwise the OAuth dialog; only a DialogResult.OK counts as authorized.
        /// </summary>
        private bool AuthenticateUser()
        {
            bool isAuthorized = false;
            if (string.IsNullOrEmpty(WCClient.Code.Config.Auth_Did) == true || string.IsNullOrEmpty(WCClient.Code.Config.Auth_Code) == true || WCClient.Code.Config.Auth_Aid == 0)
            {
                frmLogin mHtmlLogin = new frmLogin();
                if (mHtmlLogin.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    isAuthorized = true;
                }
            }
            else
            {
                frmOAuth mHtmlOAuth = new frmOAuth();
                if (mHtmlOAuth.ShowDialog(this) == System.Windows.Forms.DialogResult.OK)
                {
                    isAuthorized = true;
                }
            }
            return isAuthorized;
        }

        private void ClearSession()
        {
            UpdateUserStatusDate();
        }

        private void OnMainFormShown(object sender, EventArgs e)
        {
            // 窗体最大化 
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;

            // The tray icon and the page get the status before the titles are set and the workspace is initialized.
            ClearSession();

            //用户信息显示
            this.Text = string.Format(Resource.TitleFormat, Config.AppName, WCClient.Code.Config.AccountID
                , WCClient.Code.Config.OperatorName);

            //任务栏
            string trayText = string.Format(Resource.TrayTextFormat, Config.AppName, WCClient.Code.Config.AccountID
                , WCClient.Code.Config.OperatorName);
            // A tray icon takes at most 63 characters; a longer text throws.
            this.trayIcon.Text = trayText.Length > 63 ? trayText.Substring(0, 63) : trayText;

            // Workspace setup runs last, after the window title and tray text already show the
            // current account and operator.
            InitializeWorkspace();
        }
    }
}
