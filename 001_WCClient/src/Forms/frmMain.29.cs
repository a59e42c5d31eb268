/*
 * Handles the embedded Chromium browser's events for the main form (page readiness, popups,
 * resource requests and end-of-load script injection) and chooses which sign-in dialog to show.
 * OnBeforeResourceLoad matches each request URL against a series of prefixes. The first time it
 * sees a URL, it stores a WebResource under that exact URL in the browser core's WebResources
 * dictionary. The resource is read from a cache or content directory, or is a built-in default
 * image while a background download runs. That dictionary persists across requests, so each URL is
 * resolved once. IsInsideDirectory checks every path built from a URL before any file is loaded
 * from it.
 */
using Chromium;
using Chromium.Event;
using Chromium.WebBrowser;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Management;
using System.Web;
using System.Windows.Forms;
using WCClient.Code;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Setting this to true stores the flag and then fires the ready notifications; setting it
        /// to false only stores it. Setting true twice fires the notifications twice.
        /// </summary>
        private bool IsPageReady
        {
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return isPageReady; }
            [System.Runtime.CompilerServices.MethodImpl(
                System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            set
            {
                isPageReady = value;
                bool _value = isPageReady;
                if (!_value) return;
                // The callback runs before OnPageReady, so anything the callback sets up is in
                // place when the ready handler executes.
                pageReadyCallback(null);
                OnPageReady();
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // The popup result is set before the target is handled, so it is in effect even
                // when the target is empty or OpenUrl throws.
                SetPopupResult(e, true);
                // With an empty target URL nothing is opened.
                bool hasTarget = !IsEmptyText(GetTargetUrl(e));
                if (hasTarget)
                {
                    OpenUrl(GetTargetUrl(e));
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so the browser event handler itself
                // never throws.
                WriteLog(JoinText(GetString(18886), ex.ToString()));
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                // The branches are else-if, so only the first prefix that matches is handled. The
                // order of these checks decides which handler wins when prefixes overlap.
                if (MatchesUrl(e.Request.Url, GetString(18966)))
                {
                    // The dictionary key is the full request URL, so a URL that is already
                    // registered skips all work here.
                    if (!((BrowserCore)GetBrowserCore(this)).WebResources.ContainsKey(e.Request.Url))
                    {
                        string text = (string)ReplaceText(e.Request.Url, GetString(18966), "");
                        // A path that resolves outside the media cache gets no file load and falls
                        // through to the default resource.
                        WebResource webResource = IsInsideDirectory(MediaCacheDirectory(), CombinePath(MediaCacheDirectory(), text))
                            ? (WebResource)LoadResource(GetBrowserCore(this), CombinePath(MediaCacheDirectory(), text))
                            : null;
                        if (webResource == null)
                        {
                            webResource = (WebResource)CreateResource(GetBrowserCore(this), DefaultMediaResource(), GetString(19044));
                        }
                        ((BrowserCore)GetBrowserCore(this)).WebResources.Add(e.Request.Url, webResource);
                    }
                }
                else if (MatchesUrl(e.Request.Url, GetString(19056)))
                {
                    // The request object keeps a trimmed URL for the download, while the
                    // dictionary below still uses the untrimmed e.Request.Url as its key.
                    frmMain.MessageImageRequest request = new frmMain.MessageImageRequest();
                    request.owner = this;
                    request.url = e.Request.Url;
                    if (IndexOfText(request.url, GetString(19128)) > -1)
                    {
                        // The URL is cut at the first occurrence of the marker string, dropping
                        // the marker and everything after it.
                        request.url = (string)SubstringText(request.url, 0, IndexOfText(request.url, GetString(19128)));
                    }
                    if (!((BrowserCore)GetBrowserCore(this)).WebResources.ContainsKey(e.Request.Url))
                    {
                        frmMain.MessageImageDownload download = new frmMain.MessageImageDownload();
                        download.request = request;
                        string text2 = (string)ReplaceText(download.request.url, GetString(19056), "");
                        // If the text left after the prefix is removed is "a/b/c", then uin is
                        // "a", msgid is "b" and extension is "c". Fewer than three segments throw
                        // an index error, which the outer catch logs.
                        string[] array = (string[])SplitText(text2, new char[] { '/' });
                        download.uin = array[0];
                        download.msgid = array[1];
                        download.extension = array[2];
                        // The cache file name is msgid, a separator string and extension, checked
                        // against the image cache directory.
                        bool inImageCache = IsInsideDirectory(ImageCacheDirectory(), CombinePath(ImageCacheDirectory(), ConcatText(download.msgid, GetString(19134), download.extension)));
                        WebResource webResource = inImageCache
                            ? (WebResource)LoadResource(GetBrowserCore(this), CombinePath(ImageCacheDirectory(), ConcatText(download.msgid, GetString(19134), download.extension)))
                            : null;
                        if (webResource == null)
                        {
                            webResource = (WebResource)CreateResource(GetBrowserCore(this), DefaultImageResource(), GetString(19044));
                            // A download starts only when the cache path stayed inside the cache
                            // directory and no cached file loaded. A path outside the directory
                            // just gets the placeholder.
                            if (inImageCache)
                            {
                                StartAsync(new Action(download.Download), null, null);
                            }
                        }
                        ((BrowserCore)GetBrowserCore(this)).WebResources.Add(e.Request.Url, webResource);
                    }
                }
                else if (MatchesUrl(e.Request.Url, GetString(19140)))
                {
                    frmMain.HeadImageRequest request = new frmMain.HeadImageRequest();
                    request.owner = this;
                    request.url = e.Request.Url;
                    if (IndexOfText(request.url, GetString(19128)) > -1)
                    {
                        request.url = (string)SubstringText(request.url, 0, IndexOfText(request.url, GetString(19128)));
                    }
                    if (!((BrowserCore)GetBrowserCore(this)).WebResources.ContainsKey(e.Request.Url))
                    {
                        frmMain.HeadImageDownload download = new frmMain.HeadImageDownload();
                        download.request = request;
                        string text3 = (string)ReplaceText(download.request.url, GetString(19140), "");
                        string[] array2 = (string[])SplitText(text3, new char[] { '/' });
                        download.uin = array2[0];
                        download.username = array2[1];
                        // Head images are never read from disk here. A default head resource is
                        // registered at once and the download always starts.
                        WebResource webResource = (WebResource)CreateResource(GetBrowserCore(this), DefaultHeadResource(), GetString(19044));
                        StartAsync(new Action(download.Download), null, null);
                        ((BrowserCore)GetBrowserCore(this)).WebResources.Add(e.Request.Url, webResource);
                    }
                }
                else if (MatchesUrl(e.Request.Url, GetString(19228)))
                {
                    frmMain.ContactImageRequest request = new frmMain.ContactImageRequest();
                    request.owner = this;
                    request.url = e.Request.Url;
                    if (IndexOfText(request.url, GetString(19128)) > -1)
                    {
                        request.url = (string)SubstringText(request.url, 0, IndexOfText(request.url, GetString(19128)));
                    }
                    if (!((BrowserCore)GetBrowserCore(this)).WebResources.ContainsKey(e.Request.Url))
                    {
                        frmMain.ContactImageDownload download = new frmMain.ContactImageDownload();
                        download.request = request;
                        string text4 = (string)ReplaceText(download.request.url, GetString(19228), "");
                        string[] array3 = (string[])SplitText(text4, new char[] { '/' });
                        download.uin = array3[0];
                        download.username = array3[1];
                        // Contact images follow the same pattern as head images and use the same
                        // default head resource.
                        WebResource webResource = (WebResource)CreateResource(GetBrowserCore(this), DefaultHeadResource(), GetString(19044));
                        StartAsync(new Action(download.Download), null, null);
                        ((BrowserCore)GetBrowserCore(this)).WebResources.Add(e.Request.Url, webResource);
                    }
                }
                else if (MatchesUrl(e.Request.Url, GetString(13358)))
                {
                    if (!((BrowserCore)GetBrowserCore(this)).WebResources.ContainsKey(e.Request.Url))
                    {
                        string text5 = (string)CombinePath(LocalFileDirectory(), ReplaceText(e.Request.Url, GetString(13358), ""));
                        // The resource is added only when the path stays inside the directory, the
                        // file exists and loading returns a result. Otherwise nothing is
                        // registered, and the same URL is checked again on its next request.
                        if (IsInsideDirectory(LocalFileDirectory(), text5) && FileExists(text5))
                        {
                            WebResource webResource = (WebResource)LoadResource(GetBrowserCore(this), CombinePath(LocalFileDirectory(), text5));
                            if (webResource != null)
                            {
                                ((BrowserCore)GetBrowserCore(this)).WebResources.Add(e.Request.Url, webResource);
                            }
                        }
                    }
                }
                else if (MatchesUrl(e.Request.Url, GetString(13424)))
                {
                    if (!((BrowserCore)GetBrowserCore(this)).WebResources.ContainsKey(e.Request.Url))
                    {
                        string text6 = (string)CombinePath(StaticFileDirectory(), ReplaceText(e.Request.Url, GetString(13424), ""));
                        if (IsInsideDirectory(StaticFileDirectory(), text6) && FileExists(text6))
                        {
                            WebResource webResource = (WebResource)LoadResource(GetBrowserCore(this), CombinePath(StaticFileDirectory(), text6));
                            if (webResource != null)
                            {
                                ((BrowserCore)GetBrowserCore(this)).WebResources.Add(e.Request.Url, webResource);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the branches above, such as a malformed URL or a duplicate key,
                // is logged and processing continues.
                WriteLog(JoinText(GetString(19332), ex.ToString()));
            }
            // This sits outside the try block, so the request is continued even when resolving a
            // resource fails.
            ContinueRequest(GetCallback(e), true);
        }
        /// <summary>
        /// Both paths are turned into absolute paths before comparing, so ".." segments cannot
        /// escape the base. For example, base "C:\cache" with path "C:\cache\..\x" resolves to
        /// "C:\x" and returns false.
        /// </summary>
        private static bool IsInsideDirectory(object baseDirectory, object path)
        {
            string root = Convert.ToString(baseDirectory);
            // An empty or null base directory is treated as the current working directory.
            root = System.IO.Path.GetFullPath(string.IsNullOrEmpty(root) ? "." : root);
            // The trailing separator stops a sibling such as "C:\cache2\a" from matching base
            // "C:\cache".
            if (!root.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString()))
            {
                root += System.IO.Path.DirectorySeparatorChar;
            }
            string full = System.IO.Path.GetFullPath(Convert.ToString(path));
            // The comparison ignores case, matching case-insensitive Windows file systems.
            return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the main frame's load triggers the script, so sub-frame loads are ignored.
                bool frame = IsMainFrame(GetFrame(e));
                if (frame)
                {
                    JObject jObject = new JObject();
                    // The object holds one property, whose value is read from the value source
                    // when the load ends.
                    AddProperty(jObject, GetString(19424), ToJValue(ReadValue(GetValueSource())));
                    // The JSON is serialized without indentation and placed between two script
                    // fragments to form a single script string run in the page.
                    ExecuteScript(this, ConcatText(GetString(19454), ToJsonText(jObject, Formatting.None), GetString(19506)));
                }
            }
            catch (Exception ex)
            {
                WriteLog(JoinText(GetString(19512), ex.ToString()));
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool Authorize()
        {
            // The OAuth dialog is used only when both auth strings are non-empty and the numeric
            // id is non-zero. Otherwise the login dialog is used.
            if (!IsEmptyText(Config.Auth_Did) && !IsEmptyText(Config.Auth_Code) && Config.Auth_Aid != 0L)
            {
                frmOAuth frmOAuth = new frmOAuth();
                // Only DialogResult.OK counts as success. Closing or cancelling the dialog returns
                // false.
                return frmOAuth.ShowDialog(this) == DialogResult.OK;
            }
            frmLogin frmLogin = new frmLogin();
            return frmLogin.ShowDialog(this) == DialogResult.OK;
        }
    }
}
