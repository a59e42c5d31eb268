/*
 * Handles part of a Chromium-hosted main window: it cancels popups and opens web targets in the
 * system shell, and answers certain request URLs from local files or embedded placeholder images
 * before they load. It also sends the cached user to page script once the main frame has loaded,
 * and chooses an OAuth or a login dialog for sign-in. Resource interception fills
 * Browser.WebResources, keyed by the full request URL, so each matching URL is resolved once. For
 * attachment and head URLs it stores a placeholder and starts a background loader. Each handler
 * catches exceptions and writes them to the console.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Chromium.Event;
using Chromium.WebBrowser;
using WCClient.Code;
using WCClient.Resources;
using System.Threading;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// Setting false only stores the flag. Setting true queues topMostCallback on a pool thread
        /// with null state, then calls ActivateTopMost on the caller's thread.
        /// </summary>
        bool TopMost
        {
            get
            {
                return topMost;
            }
            set
            {
                topMost = value;
                if (!topMost)
                {
                    return;
                }
                ThreadPool.QueueUserWorkItem(topMostCallback, null);
                ActivateTopMost();
            }
        }
        private void Browser_CfxOnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // Returning true cancels the popup, so Chromium opens no window of its own. Only
                // http or https targets are then handed to the shell's default handler.
                e.SetReturnValue(true);
                if (!TextUtil.IsEmpty(e.TargetUrl) && IsWebUrl(e.TargetUrl))
                {
                    // Show the url which will be opened in the new window.
                    Process.Start(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("CfxOnBeforePopup: " + ex.ToString());
            }
        }
        private static bool IsWebUrl(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri)
                && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);
        }
        private void Browser_CfxOnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
        {
            try
            {
                // The prefix is stripped and the remainder is looked up under Config.FilePath. If
                // the load yields null, the embedded file icon is cached instead, so a missing
                // file still shows an image.
                if (e.Request.Url.StartsWith(API.IMG_Post_Local))
                {
                    if (!Browser.WebResources.ContainsKey(e.Request.Url))
                    {
                        string localPath = e.Request.Url.Replace(API.IMG_Post_Local, "");
                        var localFile = Browser.LoadFileResource(Path.Combine(Config.FilePath, localPath));
                        if (localFile == null)
                        {
                            localFile = Browser.CreateResource(ManifestResource.FileIcon, "image/png");
                        }
                        Browser.WebResources.Add(e.Request.Url, localFile);
                    }
                }
                else if (e.Request.Url.StartsWith("webwxadownloadattachment"))
                {
                    string imageUrl = e.Request.Url;
                    // The query is cut only for parsing. The cache key stays e.Request.Url with
                    // its query, so the same path with a different query is resolved again.
                    if (imageUrl.IndexOf("?") > -1)
                    {
                        imageUrl = imageUrl.Substring(0, imageUrl.IndexOf("?"));
                    }
                    if (!Browser.WebResources.ContainsKey(e.Request.Url))
                    {
                        // "webwxadownloadattachment123/456/jpg" splits into uin "123", msgid "456"
                        // and extension "jpg", and is read from Config.ImagePath as "456.jpg".
                        // With fewer than three segments the indexing throws. The catch below logs
                        // that, and the request still continues.
                        var urls = imageUrl.Replace("webwxadownloadattachment", "").Split(new char[] { '/' });
                        string uin = urls[0];
                        string msgid = urls[1];
                        string extension = urls[2];
                        var mediaFile = Browser.LoadFileResource(Path.Combine(Config.ImagePath, msgid + "." + extension));
                        if (mediaFile == null)
                        {
                            mediaFile = Browser.CreateResource(ManifestResource.ImageDefault, "image/png");
                            // Delegate BeginInvoke runs the loader on a pool thread. The
                            // placeholder is served immediately and the request is not held.
                            new Action(() => LoadMessageImage(imageUrl, uin, msgid, extension)).BeginInvoke(null, null);
                        }
                        Browser.WebResources.Add(e.Request.Url, mediaFile);
                    }
                }
                else if (e.Request.Url.StartsWith("getheadimg"))
                {
                    string headUrl = e.Request.Url;
                    if (headUrl.IndexOf("?") > -1)
                    {
                        headUrl = headUrl.Substring(0, headUrl.IndexOf("?"));
                    }
                    if (!Browser.WebResources.ContainsKey(e.Request.Url))
                    {
                        // "getheadimg42/alice" gives uin "42" and username "alice". The default
                        // head is always served first, and LoadContactHead runs in the background.
                        var urls = headUrl.Replace("getheadimg", "").Split(new char[] { '/' });
                        string uin = urls[0];
                        string username = urls[1];
                        var headImage = Browser.CreateResource(ManifestResource.HeadDefault, "image/png");
                        new Action(() => LoadContactHead(headUrl, uin, username)).BeginInvoke(null, null);
                        Browser.WebResources.Add(e.Request.Url, headImage);
                    }
                }
                else if (e.Request.Url.StartsWith("http://bin/"))
                {
                    string memberUrl = e.Request.Url;
                    if (memberUrl.IndexOf("?") > -1)
                    {
                        memberUrl = memberUrl.Substring(0, memberUrl.IndexOf("?"));
                    }
                    if (!Browser.WebResources.ContainsKey(e.Request.Url))
                    {
                        var urls = memberUrl.Replace("http://bin/", "").Split(new char[] { '/' });
                        string uin = urls[0];
                        string username = urls[1];
                        var memberImage = Browser.CreateResource(ManifestResource.HeadDefault, "image/png");
                        new Action(() => LoadMemberHead(memberUrl, uin, username)).BeginInvoke(null, null);
                        Browser.WebResources.Add(e.Request.Url, memberImage);
                    }
                }
                else if (e.Request.Url.StartsWith("https://ajax.googleapis.com"))
                {
                    if (!Browser.WebResources.ContainsKey(e.Request.Url))
                    {
                        // If no matching file exists under Config.LibPath, nothing is cached and
                        // the request goes on to the network unchanged.
                        string libFile = Path.Combine(Config.LibPath, e.Request.Url.Replace("https://ajax.googleapis.com", ""));
                        if (File.Exists(libFile))
                        {
                            var webResource = Browser.LoadFileResource(Path.Combine(Config.LibPath, libFile));
                            if (webResource != null)
                            {
                                Browser.WebResources.Add(e.Request.Url, webResource);
                            }
                        }
                    }
                }
                else if (e.Request.Url.StartsWith(Panel.BaseApi))
                {
                    if (!Browser.WebResources.ContainsKey(e.Request.Url))
                    {
                        // Plugin URLs follow the library branch: the Panel.BaseApi prefix is
                        // stripped and the rest is looked up under Config.PluginPath. A missing
                        // file leaves the request untouched.
                        string pluginFile = Path.Combine(Config.PluginPath, e.Request.Url.Replace(Panel.BaseApi, ""));
                        if (File.Exists(pluginFile))
                        {
                            var webResource = Browser.LoadFileResource(Path.Combine(Config.PluginPath, pluginFile));
                            if (webResource != null)
                            {
                                Browser.WebResources.Add(e.Request.Url, webResource);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Resource Load Error: " + ex.ToString());
            } 
            // This runs after every branch and after any exception, so each request is released.
            // URLs with a cached entry get it, and the rest load normally.
            e.Callback.Continue(true);
        }
        private void HTML_CfxOnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
        {
            try
            {
                // Only the main frame triggers this, so subframe loads do not call LoadConfig
                // again.
                if (e.Frame.IsMain)
                {
                    JObject jd = new JObject();
                    jd.Add("User", DataCache.WxUser.ToString());
                    // The script call becomes LoadConfig({"User":"..."}). WxUser is sent through
                    // its ToString as a single string value.
                    ExecuteJavascript("LoadConfig("+JsonConvert.SerializeObject(jd, Formatting.None)+")");
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("HTML_CfxOnLoadEnd: " + ex.ToString());
            }
        }
        private bool CheckUser()
        {
            // OAuth is used only when both stored strings are non-empty and Auth_Aid is non-zero.
            // Otherwise the login form is shown. Either way the result is true only for
            // DialogResult.OK.
            if (!TextUtil.IsEmpty(Config.Auth_Did) && !TextUtil.IsEmpty(Config.Auth_Code) && Config.Auth_Aid != 0)
            {
                frmOAuth oAuth = new frmOAuth();
                return oAuth.ShowDialog(this) == DialogResult.OK;
            }
            frmLogin frm = new frmLogin();
            bool success = frm.ShowDialog(this) == DialogResult.OK;
            return success;
        }
    }
}
