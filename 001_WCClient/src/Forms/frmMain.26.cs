/*
 * Hosts an embedded Chromium browser in the main window and maps requests for several fixed
 * pseudo-hosts to local files or built-in placeholder images. Message, avatar and member images
 * are served as placeholders first, and background downloads are started for them. Popups are
 * cancelled, and only absolute http or https targets are handed to the operating system. After the
 * main frame loads, the current URL is pushed into the page through UpdateResponse. IsUnder
 * confines the file lookups to their configured root folders.
 */
#region

using Chromium;
using Chromium.Event;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using ICSharpCode.SharpZipLib.Zip;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Chromium.Remote;
using WCClient;
using WCClient.Code;
using WCClient.DB;
using WCClient.Protocol;
using WCClient.Protocol.NetScene;
using Utility = WCClient.Code.Utility;
using Log = WCClient.Code.Log;

#endregion

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region Properties

        /// <summary>
        /// The setter stores the value first. Only when the value is true does it call
        /// startedCallback(null) and then OnStarted, in that order. Setting it to true twice runs
        /// both calls twice, and setting it to false notifies nothing.
        /// </summary>
        bool HasStarted
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return this.hasStarted_;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                this.hasStarted_ = value;
                var flag = this.hasStarted_;
                if (flag)
                {
                    this.startedCallback(null);
                    this.OnStarted();
                }
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Returning true from CEF's OnBeforePopup cancels the new browser window, so a link is
        /// never opened inside the app. At most it is passed to the system's default handler.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnBeforePopup(object a, CfxOnBeforePopupEventArgs b)
        {
            try
            {
                // The return value is set before any parsing, so the popup stays cancelled even if
                // URL handling throws and the catch only logs.
                b.SetReturnValue(true);
                bool flag = !string.IsNullOrWhiteSpace(b.TargetUrl);
                if (flag)
                {
                    Uri target;
                    // Only absolute URLs with the http or https scheme are launched. Relative,
                    // file, javascript or other schemes are dropped without a message.
                    if (Uri.TryCreate(b.TargetUrl, UriKind.Absolute, out target)
                        && (target.Scheme == Uri.UriSchemeHttp || target.Scheme == Uri.UriSchemeHttps))
                    {
                        Process.Start(target.AbsoluteUri);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.DebugOut("OnBeforePopup:" + ex.ToString());
            }
        }

        /// <summary>
        /// Each branch registers at most one entry in Chromium.WebResources, keyed by the full
        /// request URL including any query. A URL that is already cached is skipped, so a later
        /// identical request reuses that entry.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnBeforeResourceLoad(object a, CfxOnBeforeResourceLoadEventArgs b)
        {
            try
            {
                var flag = b.Request.Url.StartsWith("http://res.example/");
                if (flag)
                {
                    if (!this.Chromium.WebResources.ContainsKey(b.Request.Url))
                    {
                        var name = b.Request.Url.Replace("http://res.example/", "");
                        // The name after the prefix is resolved under ResourcePath. A name such as
                        // "../x.png" resolves outside the root, so it is refused and the default
                        // resource is used, as it is when loading returns null.
                        var rr = IsUnder(Config.ResourcePath, Path.Combine(Config.ResourcePath, name)) ? this.Chromium.LoadFileResource(Path.Combine(Config.ResourcePath, name)) : null;
                        if (rr == null)
                        {
                            rr = this.Chromium.LoadDataResource(ImageResources.DefaultResource, "image/jpeg");
                        }
                        this.Chromium.WebResources.Add(b.Request.Url, rr);
                    }
                }
                else if (b.Request.Url.StartsWith("http://msgimg.example/"))
                {
                    var url = b.Request.Url;
                    // The query is cut off only for splitting the path. Two URLs that differ only
                    // in their query therefore load the same file but get separate cache entries.
                    if (url.IndexOf("?") > -1)
                    {
                        url = url.Substring(0, url.IndexOf("?"));
                    }

                    if (!this.Chromium.WebResources.ContainsKey(b.Request.Url))
                    {
                        var array = url.Replace("http://msgimg.example/", "").Split(new char[] {'/'});
                        var uin = array [0];
                        var msgid = array [1];
                        var extension = array [2];
                        var res = this.Chromium.LoadFileResource(Path.Combine(Config.MsgImagePath, msgid + "." + extension));
                        if (res == null)
                        {
                            res = this.Chromium.LoadDataResource(ImageResources.DefaultImage, "image/jpeg");
                            // The placeholder is registered at once while BeginInvoke runs the
                            // download on a thread-pool thread, so the page load is not held up by
                            // the network.
                            new Action(delegate
                            {
                                this.DownloadMessageImage(url, uin, msgid, extension);
                            }).BeginInvoke(null, null);
                        }
                        this.Chromium.WebResources.Add(b.Request.Url, res);
                    }
                }
                else if (b.Request.Url.StartsWith("http://headimg.example/"))
                {
                    var url = b.Request.Url;
                    if (url.IndexOf("?") > -1)
                    {
                        url = url.Substring(0, url.IndexOf("?"));
                    }

                    if (!this.Chromium.WebResources.ContainsKey(b.Request.Url))
                    {
                        var array = url.Replace("http://headimg.example/", "").Split(new char[] {'/'});
                        var uin = array [0];
                        var username = array [1];
                        // Avatars are never looked up on disk here. The first request for a URL is
                        // always answered with the default avatar and starts a download.
                        var res = this.Chromium.LoadDataResource(ImageResources.DefaultAvatar, "image/jpeg");
                        new Action(delegate
                        {
                            this.DownloadHeadImage(url, uin, username);
                        }).BeginInvoke(null, null);
                        this.Chromium.WebResources.Add(b.Request.Url, res);
                    }
                }
                else if (b.Request.Url.StartsWith("http://memberimg.example/"))
                {
                    var url = b.Request.Url;
                    if (url.IndexOf("?") > -1)
                    {
                        url = url.Substring(0, url.IndexOf("?"));
                    }

                    if (!this.Chromium.WebResources.ContainsKey(b.Request.Url))
                    {
                        // Member avatars follow the same two-segment uin/username form and the
                        // same placeholder-then-download flow as head images.
                        var array = url.Replace("http://memberimg.example/", "").Split(new char[] {'/'});
                        var uin = array [0];
                        var username = array [1];
                        var res = this.Chromium.LoadDataResource(ImageResources.DefaultAvatar, "image/jpeg");
                        new Action(delegate
                        {
                            this.DownloadMemberHeadImage(url, uin, username);
                        }).BeginInvoke(null, null);
                        this.Chromium.WebResources.Add(b.Request.Url, res);
                    }
                }
                else if (b.Request.Url.StartsWith("http://file.example/"))
                {
                    if (!this.Chromium.WebResources.ContainsKey(b.Request.Url))
                    {
                        var path = Path.Combine(Config.FilePath, b.Request.Url.Replace("http://file.example/", ""));
                        // A file is registered only if it exists and resolves under FilePath.
                        // Otherwise nothing is added and the request continues without a
                        // registered resource.
                        if (File.Exists(path) && IsUnder(Config.FilePath, path))
                        {
                            var res = this.Chromium.LoadFileResource(Path.Combine(Config.FilePath, path));
                            if (res != null)
                            {
                                this.Chromium.WebResources.Add(b.Request.Url, res);
                            }
                        }
                    }
                }
                else if (b.Request.Url.StartsWith("http://emoji.example/"))
                {
                    if (!this.Chromium.WebResources.ContainsKey(b.Request.Url))
                    {
                        var path = Path.Combine(Config.EmojiPath, b.Request.Url.Replace("http://emoji.example/", ""));
                        // The emoji branch uses the same existence and root check as the file
                        // branch, with EmojiPath as its root.
                        if (File.Exists(path) && IsUnder(Config.EmojiPath, path))
                        {
                            var res = this.Chromium.LoadFileResource(Path.Combine(Config.EmojiPath, path));
                            if (res != null)
                            {
                                this.Chromium.WebResources.Add(b.Request.Url, res);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.DebugOut("OnBeforeResourceLoad:" + ex.ToString());
            }

            // The callback is outside the try, so the request always continues, even after an
            // exception or for hosts that match no branch.
            b.Callback.Continue(true);
        }
        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        void OnLoadEnd(object a, CfxOnLoadEndEventArgs b)
        {
            try
            {
                // Subframe loads are ignored, so UpdateResponse runs once for each main-document
                // load.
                var flag = b.Frame.IsMain;
                if (flag)
                {
                    var obj = new JObject();
                    obj["url"] = WCGlobal.Current.Url;
                    // Compact JSON such as {"url":"..."} is inserted as a JavaScript object
                    // literal argument. This relies on the JSON text also being valid script.
                    this.ExecuteJavascript("UpdateResponse(" + obj.ToString(Formatting.None) + ")");
                }
            }
            catch (Exception ex)
            {
                Log.DebugOut("OnLoadEnd:" + ex.ToString());
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool ShowLogin()
        {
            // The OAuth dialog is chosen only when Auth_Did and Auth_Code are both non-blank and
            // Auth_Aid is non-zero. If any of them is missing, the plain login form is used.
            bool flag = !string.IsNullOrWhiteSpace(WCClient.Code.Config.Auth_Did) && !string.IsNullOrWhiteSpace(WCClient.Code.Config.Auth_Code) && WCClient.Code.Config.Auth_Aid != 0L;
            bool result;
            if (flag)
            {
                frmOAuth frmOAuth = new frmOAuth();
                // The dialog is modal and owned by this form. Only DialogResult.OK counts as
                // success, so Cancel or closing the window yields false.
                result = frmOAuth.ShowDialog(this) == DialogResult.OK;
            }
            else
            {
                frmLogin frmLogin = new frmLogin();
                result = frmLogin.ShowDialog(this) == DialogResult.OK;
            }
            return result;
        }

        private static bool IsUnder(string root, string path)
        {
            var full = Path.GetFullPath(path);
            // The root is normalised to end in exactly one separator. For root "C:\data",
            // "C:\data\a.png" passes, while "C:\data2\a.png" fails because the separator is part
            // of the prefix. The root folder itself also fails.
            var dir = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // The comparison ignores case, which matches Windows path semantics but would also
            // accept a path that differs from the root only in case on a case-sensitive file
            // system.
            return full.StartsWith(dir, StringComparison.OrdinalIgnoreCase);
        }
    }
}
