/*
 * Two Chromium event handlers for the settings window. OnBeforeResourceLoad looks for request URLs
 * ending in the two dollar-wrapped script suffixes. For each one, it registers a local file under
 * the exact request URL in WebResources and then lets the request continue. OnBeforePopup stops
 * the browser from opening its own popup window and passes the target address to UrlOpen instead.
 */
using System;
using System.IO;
using System.Windows.Forms;
using WCClient;
using Newtonsoft.Json.Linq;

using Net.HtmlUI;
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using Chromium.Remote.Event;
using Chromium.Event;
using Chromium.WebBrowser.Event;
using WCClient.Resources;
using Settings;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        private void OnBeforeResourceLoad(object a, CfxOnBeforeResourceLoadEventArgs b)
        {
            try
            {
                // Requests that contain cdn/baby.js, or end with either debug script name, skip
                // the mapping and go straight to Continue.
                if (b.Request.Url.IndexOf("cdn/baby.js") < 0 && !b.Request.Url.EndsWith("libmagic_debug.js") && !b.Request.Url.EndsWith("base_wc_debug.js"))
                {
                    if (b.Request.Url.EndsWith("$AbulkMessage$.js"))
                    {
                        //添加javascript
                        if (!WebResources.ContainsKey(b.Request.Url))
                        {
                            // For "base$AbulkMessage$.js", removing the suffix leaves "base",
                            // which Logic.bulkMessage.GetResourcePath resolves to a path on disk.
                            var javascript_path = Logic.bulkMessage.GetResourcePath(b.Request.Url.Replace("$AbulkMessage$.js", ""));
                            if (File.Exists(javascript_path))
                            {
                                WebResource ws = WebResources.Get(Logic.bulkMessage.GetResourcePath(javascript_path));
                                if (ws != null)
                                {
                                    // Keying the entry by the full request URL lets later requests
                                    // for that URL match the ContainsKey check and skip the file
                                    // lookup.
                                    WebResources.Add(b.Request.Url, ws);
                                }
                            }
                        }
                    }
                    else if (b.Request.Url.EndsWith("$sendBulkMessage$.js"))
                    {
                        //添加javascript
                        if (!WebResources.ContainsKey(b.Request.Url))
                        {
                            // Same mapping as the branch above, but the path is resolved through
                            // MiscHelp.GetResourcePath.
                            var javascript_path = MiscHelp.GetResourcePath(b.Request.Url.Replace("$sendBulkMessage$.js", ""));
                            if (File.Exists(javascript_path))
                            {
                                WebResource ws = WebResources.Get(MiscHelp.GetResourcePath(javascript_path));
                                if (ws != null)
                                {
                                    WebResources.Add(b.Request.Url, ws);
                                }
                            }
                        }
                    }
                }

                // Continue(true) lets the request go ahead, whether or not a mapping was added
                // above.
                b.Callback.Continue(true);
            }
            catch (Exception ex)
            {
                Data.debug("error:onbeforeresourceload" + ex.ToString());
            }
        }

        private void OnBeforePopup(object a, CfxOnBeforePopupEventArgs b)
        {
            try
            {
                // A return value of true cancels the popup window that Chromium would otherwise
                // create.
                b.SetReturnValue(true);
                if (!string.IsNullOrEmpty(b.TargetUrl))
                {
                    UrlOpen(b.TargetUrl);
                }
            }
            catch (Exception ex)
            {

                // Errors are only written to the debug log.
                Data.debug("Error_OnBeforePopup" + ex.ToString());
            }


        }



    }
}
