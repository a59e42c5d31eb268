/*
 * When the form loads, frmSetting_Load sets the window icon and subscribes the browser's
 * context-menu, popup, drag-enter and before-resource-load handlers. It then calls RegCallEvents
 * for the resource handler and the load-end hook.
 */
using System;
using System.Drawing;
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
using System.Windows.Forms;
using System.Security.Cryptography;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code;

using ChromeUI;

namespace WCClient.Forms
{
    public partial class frmSetting : WinFormium
    {
        private void frmSetting_Load(object sender, EventArgs e)
        {

            this.Icon = (Icon)AppInfo.GetAppIcon();
            this.Chromium.ContextMenuHandler.OnBeforeContextMenu += new CfxOnBeforeContextMenuEventHandler(this.Handler_OnBeforeContextMenu);
            this.Chromium.ContextMenuHandler.OnContextMenuCommand += new CfxOnContextMenuCommandEventHandler(this.Handler_OnContextMenuCommand);
            this.Chromium.LifeSpanHandler.OnBeforePopup += new CfxOnBeforePopupEventHandler(this.LifeSpanHandler_OnBeforePopup);
            this.DragHandler.OnDragEnter += new CfxOnDragEnterEventHandler(this.DragHandler_OnDragEnter);
            // This handler lets every request continue. RegCallEvents adds a second
            // OnBeforeResourceLoad handler right after it, so both run for each resource load.
            this.RequestHandler.OnBeforeResourceLoad += new CfxOnBeforeResourceLoadEventHandler(this.RequestHandler_OnBeforeResourceLoad);
            this.RegCallEvents();
        }

    }
}
