/*
 * Serves local files to the embedded browser by intercepting its resource requests. URLs on the
 * htmlui host are mapped to files under ResPath, and URLs containing /quarilin/ are mapped to
 * files under WebResPath. Each file is loaded once into the WebResources cache, keyed by the
 * request URL, and then the request continues. Popups are cancelled, and their target is loaded in
 * the same browser unless it names findoc.png.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using Chromium.WebBrowser;
using Chromium.Event;
using CefCase;
using WCClient.Core;
using WCClient.UIHandlers;
using WCClient.Options;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        void m4button_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                bool statu = false;
                string url = null;

                // Requests containing this image path skip all mapping and go straight to
                // Continue.
                bool isPassThrough = e.Request.Url.IndexOf("21/110_11.png") > -1;
                if (!isPassThrough)
                {
                    // Framework URLs are never mapped to a file here.
                    bool isFrameworkUrl = e.Request.Url.Contains("/htmlui/CefCase/") ||
                        e.Request.Url.Contains("/htmlui/ui");
                    if (!isFrameworkUrl)
                    {
                        bool isResouceUrl = e.Request.Url.Contains("http://htmlui/");
                        if (isResouceUrl)
                        {
                            // Because of this cache check, a URL is read from disk only on its
                            // first request, and later requests reuse the stored entry.
                            bool exists = base.WebResources.ContainsKey(e.Request.Url);
                            if (!exists)
                            {
                                url = ResPath + e.Request.Url.Replace("http://htmlui/", "");
                                // If the file is missing or lies outside the root, no entry is
                                // added, but the request still continues.
                                statu = IsInsideFolder(ResPath, url) && File.Exists(url);
                                if (statu)
                                {
                                    WebResource webResource = WebResource.FromFile(url);
                                    if (webResource != null)
                                    {
                                        base.WebResources.Add(e.Request.Url, webResource);
                                    }
                                }
                            }
                        }
                        else
                        {
                            bool flag = e.Request.Url.Contains("/quarilin/");
                            if (flag)
                            {
                                bool exists = base.WebResources.ContainsKey(e.Request.Url);
                                if (!exists)
                                {
                                    // Same steps as the htmlui branch, applied against WebResPath.
                                    url = WebResPath + e.Request.Url.Replace("/quarilin/", "");
                                    statu = IsInsideFolder(WebResPath, url) && File.Exists(url);
                                    if (statu)
                                    {
                                        WebResource webResource = WebResource.FromFile(url);
                                        if (webResource != null)
                                        {
                                            base.WebResources.Add(e.Request.Url, webResource);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Reached on every path that does not throw; an exception is only logged and skips
                // this call.
                e.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                LOG.WXDebug(String.Format("{0}", ex.ToString()));
            }
        }

        private static bool IsInsideFolder(string baseFolder, string path)
        {
            try
            {
                // An empty or null base resolves to the current directory.
                string root = Path.GetFullPath(string.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) &&
                    !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
                {
                    // The trailing separator stops root "C:\res" from matching "C:\resources\x".
                    root += Path.DirectorySeparatorChar;
                }
                string full = Path.GetFullPath(path);
                // Ordinal, case-insensitive prefix test on fully resolved paths, so ".." segments
                // are already collapsed.
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // Any exception from path resolution, such as invalid characters, counts as
                // outside.
                return false;
            }
        }

        void m4button_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true cancels the popup window itself.
                e.SetReturnValue(true);
                bool flag = !e.TargetUrl.Contains("findoc.png");
                if (flag)
                {
                    // The target opens in the existing browser instead of a new window.
                    m4button.LoadUrl(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                LOG.WXDebug(string.Format("{0}", ex.ToString()));
            }
        }
    }
}
