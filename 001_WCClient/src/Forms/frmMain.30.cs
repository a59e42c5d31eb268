/*
 * Serves the main window's embedded Chromium browser and tracks whether the window is active.
 * Before each resource load, URLs containing known markers are matched to local files, message
 * files or avatar placeholders, and the result is cached in Browser.WebResources under the request
 * URL. Missing message files and avatars get a placeholder image right away, and a background
 * fetch runs via BeginInvoke. Popups are sent to an external opener, and after the main frame
 * loads, the serialized client info is pushed into the page by script. EnsureAuthenticated picks
 * the OAuth dialog or the login dialog depending on whether stored authorization values are
 * present.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Chromium.Event;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        private bool IsActive()
        {
            return _isActive;
        }

        private void SetActive(bool value)
        {
            // The flag is stored before the early return, so deactivation only clears it. Each
            // call with true notifies the handler and refreshes status again, even if the window
            // was already active.
            _isActive = value;
            if (!_isActive)
            {
                return;
            }
            NotifyActivation(_activationHandler, null);
            RefreshOperatorStatus();
        }

        /// <summary>
        /// Returns the absolute path of relativePath under baseDirectory, or null if it resolves
        /// outside it. For example, root C:\data with "..\x.png" resolves to C:\x.png, which lacks
        /// the prefix C:\data\, so the result is null. An empty or null base falls back to the
        /// current directory.
        /// </summary>
        private static string ResolveInsideDirectory(string baseDirectory, string relativePath)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDirectory) ? "." : baseDirectory);
            string full = Path.GetFullPath(Path.Combine(root, relativePath));
            // The trailing separator is appended so that a sibling such as C:\data2\f is not
            // accepted as lying under C:\data. The comparison ignores case.
            string prefix = root.EndsWith(Path.DirectorySeparatorChar.ToString()) || root.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                ? root
                : root + Path.DirectorySeparatorChar;
            if (!full.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }
            return full;
        }

        private void HandleBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // The popup is denied script access to this window. Its target URL, if any, is
                // handed to OpenExternalUrl.
                e.NoJavascriptAccess = true;
                if (!string.IsNullOrEmpty(e.TargetUrl))
                {
                    OpenExternalUrl(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Concat(GetString(18886), ex.ToString()));
            }
        }

        /// <summary>
        /// Only the first branch whose marker occurs in the URL is handled. Each branch caches
        /// under the full URL, so a repeated request is served from Browser.WebResources without
        /// touching the disk again. URLs matching no marker are left untouched.
        /// </summary>
        private void HandleBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                string url = e.Request.Url;
                if (url.Contains(GetString(18966)))
                {
                    if (!Browser.WebResources.ContainsKey(url))
                    {
                        string fileName = url.Replace(GetString(18966), "");
                        string localPath = ResolveInsideDirectory(GetLocalResourceDirectory(), fileName);
                        WebResource resource = localPath == null ? null : CreateFileResource(Browser, localPath);
                        if (resource == null)
                        {
                            // A file name that escapes the resource directory, or a file that
                            // yields no resource, falls back to the default image.
                            resource = CreateImageResource(Browser, GetDefaultImage(), GetString(19044));
                        }
                        Browser.WebResources.Add(url, resource);
                    }
                }
                else if (url.Contains(GetString(19056)))
                {
                    ResourceRequest request = new ResourceRequest();
                    request.Owner = this;
                    request.url = url;
                    // The text from the GetString(19128) marker onward is cut off before parsing,
                    // but the cache key stays the untrimmed url.
                    if (request.url.IndexOf(GetString(19128)) > -1)
                    {
                        request.url = request.url.Substring(0, request.url.IndexOf(GetString(19128)));
                    }
                    if (!Browser.WebResources.ContainsKey(url))
                    {
                        ResourceInfo info = new ResourceInfo();
                        info.Request = request;
                        // The trimmed path is expected to hold three '/'-separated segments: uin,
                        // msgid and extension. Fewer segments throw IndexOutOfRangeException,
                        // which is logged by the outer catch.
                        string[] parts = info.Request.url.Replace(GetString(19056), "").Split(new char[] { '/' });
                        info.uin = parts[0];
                        info.msgid = parts[1];
                        info.extension = parts[2];
                        string messagePath = ResolveInsideDirectory(GetMessageFileDirectory(), info.msgid + GetString(19134) + info.extension);
                        WebResource resource = messagePath == null ? null : CreateFileResource(Browser, messagePath);
                        if (resource == null)
                        {
                            resource = CreateImageResource(Browser, GetMessageDefaultImage(), GetString(19044));
                            if (messagePath != null)
                            {
                                // The fetch starts only for a path inside the message directory.
                                // It runs on a thread-pool thread, while the placeholder is
                                // returned now.
                                new Action(info.Fetch).BeginInvoke(null, null);
                            }
                        }
                        Browser.WebResources.Add(url, resource);
                    }
                }
                else if (url.Contains(GetString(19140)))
                {
                    PageTarget page = new PageTarget();
                    page.Owner = this;
                    page.url = url;
                    if (page.url.IndexOf(GetString(19128)) > -1)
                    {
                        page.url = page.url.Substring(0, page.url.IndexOf(GetString(19128)));
                    }
                    if (!Browser.WebResources.ContainsKey(url))
                    {
                        SessionTarget session = new SessionTarget();
                        session.Page = page;
                        // Here two segments are expected, uin then username. The default avatar is
                        // always cached first, and the fetch runs in the background.
                        string[] parts = session.Page.url.Replace(GetString(19140), "").Split(new char[] { '/' });
                        session.uin = parts[0];
                        session.username = parts[1];
                        WebResource resource = CreateImageResource(Browser, GetDefaultAvatar(), GetString(19044));
                        new Action(session.Fetch).BeginInvoke(null, null);
                        Browser.WebResources.Add(url, resource);
                    }
                }
                else if (url.Contains(GetString(19228)))
                {
                    ResourceTarget target = new ResourceTarget();
                    target.Owner = this;
                    target.url = url;
                    if (target.url.IndexOf(GetString(19128)) > -1)
                    {
                        target.url = target.url.Substring(0, target.url.IndexOf(GetString(19128)));
                    }
                    if (!Browser.WebResources.ContainsKey(url))
                    {
                        UserSession user = new UserSession();
                        user.Target = target;
                        // Same two-segment layout as the branch above, filled through a
                        // UserSession rather than a SessionTarget.
                        string[] parts = user.Target.url.Replace(GetString(19228), "").Split(new char[] { '/' });
                        user.uin = parts[0];
                        user.username = parts[1];
                        WebResource resource = CreateImageResource(Browser, GetDefaultAvatar(), GetString(19044));
                        new Action(user.Fetch).BeginInvoke(null, null);
                        Browser.WebResources.Add(url, resource);
                    }
                }
                else if (url.Contains(GetString(13358)))
                {
                    if (!Browser.WebResources.ContainsKey(url))
                    {
                        // When the file is missing or resolves outside the cache directory,
                        // nothing is cached. The request continues unchanged, and the check is
                        // repeated on the next load of that URL.
                        string path = ResolveInsideDirectory(GetCacheDirectory(), url.Replace(GetString(13358), ""));
                        if (path != null && File.Exists(path))
                        {
                            // path is already absolute, so Path.Combine returns it unchanged.
                            WebResource resource = CreateFileResource(Browser, Path.Combine(GetCacheDirectory(), path));
                            if (resource != null)
                            {
                                Browser.WebResources.Add(url, resource);
                            }
                        }
                    }
                }
                else if (url.Contains(GetString(13424)))
                {
                    if (!Browser.WebResources.ContainsKey(url))
                    {
                        // Same rules as the cache branch, rooted at GetFileDirectory instead.
                        string path = ResolveInsideDirectory(GetFileDirectory(), url.Replace(GetString(13424), ""));
                        if (path != null && File.Exists(path))
                        {
                            WebResource resource = CreateFileResource(Browser, Path.Combine(GetFileDirectory(), path));
                            if (resource != null)
                            {
                                Browser.WebResources.Add(url, resource);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Concat(GetString(19332), ex.ToString()));
            }
            // Called after the try/catch, so the load continues even when a branch throws.
            e.Callback.Continue(true);
        }

        private void HandleLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Subframe loads are ignored.
                if (e.Frame.IsMain)
                {
                    JObject val = new JObject();
                    // The client info is serialized to a string and stored as one string property.
                    // The whole object is then spliced between two script fragments and executed.
                    val.Add(GetString(19424), JValue.CreateString(SerializeClientInfo(GetClientInfo())));
                    ExecuteJavascript(string.Concat(GetString(19454), val.ToString(Formatting.None), GetString(19506)));
                }
            }
            catch (Exception ex)
            {
                WriteLog(string.Concat(GetString(19512), ex.ToString()));
            }
        }

        private bool EnsureAuthenticated()
        {
            // All three stored values must be set, with Auth_Aid nonzero, to choose the OAuth
            // dialog. Otherwise the password login dialog is shown. Either way, the result is true
            // only when the dialog returns OK.
            bool hasAuthorization = !string.IsNullOrEmpty(WCClient.Code.Config.Auth_Did)
                && !string.IsNullOrEmpty(WCClient.Code.Config.Auth_Code)
                && WCClient.Code.Config.Auth_Aid != 0L;
            if (hasAuthorization)
            {
                frmOAuth oauthForm = new frmOAuth();
                return oauthForm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK;
            }
            frmLogin loginForm = new frmLogin();
            return loginForm.ShowDialog(this) == System.Windows.Forms.DialogResult.OK;
        }
    }
}
