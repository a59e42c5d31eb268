/*
 * Hosts the settings page in an embedded Chromium browser and connects it to the C# side. Init
 * registers a JavaScript binding object and the browser event handlers, then points the browser at
 * the local settings page. Page requests under "/cache/" are resolved to files inside the
 * configured cache folders before loading. Every resource request is answered by a handler that
 * streams the shared bytes buffer, with a separate read offset for each handler. When the main
 * frame finishes loading, configuration URLs are pushed into the page and the current user's role
 * data is written to the JavaScript console.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection.Emit;
using System.Resources;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Authentication;
using System.Windows.Forms;
using Chromium;
using Chromium.Event;
using Chromium.Remote;
using Chromium.Remote.Event;
using Chromium.WebBrowser;
using Chromium.WebBrowser.Event;
using Chromium.WebBrowser.Extensions;
using Net.HtmlUI;
using Net.HtmlUI.Controls;
using Net.HtmlUI.Event;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Forms.JsBindFunction;
using WCClient.Properties;
using WCClient.Resources;

namespace WCClient.Forms
{
   public partial class frmSetting : WinFormium
   {
      /// <summary>
      /// Sets the form's size limits and layout, and starts it centered and maximized. The title
      /// uses the first prefix when Language is "zh-CN", or when Language is anything but "en-US"
      /// and the installed UI culture is "zh-CN". Because &amp;&amp; binds tighter than ||, the
      /// second test runs only when the first is false.
      /// </summary>
      private void InitializeComponent()
      {
     
         this.SuspendLayout();

         this.AutoScaleDimensions = new SizeF(8, 15);
    
         this.AutoScaleMode = AutoScaleMode.Font;
        
         this.ClientSize = new Size(1342, 713);
         this.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);

         this.MinimumSize = new Size(1360, 760);
         this.Name = "frmSetting";
    
         this.StartPosition = FormStartPosition.CenterScreen;

         this.Text = Settings.Default.Language
                        .ToString() == "zh-CN" || Settings.Default.Language
                        .ToString() != "en-US" && CultureInfo.InstalledUICulture.Name == "zh-CN"
                        ? "dalletra V" + Config.Version + " - " + AppGlobal.AppHost.AppTitle
             : "EVRARA" + Config.Version + " - " + AppGlobal.AppHost.AppTitle;

         this.WindowState = FormWindowState.Maximized;
         this.Load += new EventHandler(this.frmSetting_Load);

         this.ResumeLayout(false);
      }

      protected override void Dispose(bool disposing)
      {
         if (disposing && this.components != null)
            this.components.Dispose();
         base.Dispose(disposing);
      }

      /// <summary>
      /// All handlers are subscribed before Url is assigned, so the first page load already goes
      /// through them.
      /// </summary>
      private void Init()
      {
      
         // Exposes a CSharpBindingForSetting instance to page scripts as the global object
         // "csharp".
         this.Chromium.GlobalObject.Add("csharp",
            (JSProperty) new JSObject<CSharpBindingForSetting>(new CSharpBindingForSetting(this), "csharp"));
         this.LoadHandler.OnLoadEnd += new CfxOnLoadEndEventHandler(this.LoadHandler_OnLoadEnd);
         this.RequestHandler.GetResourceHandler +=
            new CfxGetResourceHandlerEventHandler(this.RequestHandler_GetResourceHandler);
         this.Chromium.ContextMenuHandler.OnBeforeContextMenu +=
            new CfxOnBeforeContextMenuEventHandler(this.FrmSetting_OnBeforeContextMenu);
         this.Chromium.ContextMenuHandler.OnContextMenuCommand +=
            new CfxOnContextMenuCommandEventHandler(this.FrmSetting_OnContextMenuCommand);
         this.Chromium.LifeSpanHandler.OnBeforePopup += new CfxOnBeforePopupEventHandler(this.LifeSpanHandler_OnBeforePopup);
         this.DragHandler.OnDragEnter += new CfxOnDragEnterEventHandler(this.DragHandler_OnDragEnter);
         this.RequestHandler.OnBeforeResourceLoad +=
            new CfxOnBeforeResourceLoadEventHandler(this.RequestHandler_OnBeforeResourceLoad);
         // The tick count makes the query string different on each open, so an earlier cached copy
         // of the page is not reused.
         this.Url = "views/setting.html?r=" + (object) DateTime.Now.Ticks;
        
         this.DragToMoveForm(this, 101);

      }

      private void RequestHandler_OnBeforeResourceLoad(object sender, CfxOnBeforeResourceLoadEventArgs e)
      {
         // Only URLs containing "/cache/" are examined; every other request continues unchanged.
         if (e.Request.Url.IndexOf("/cache/") > -1)
         {
            // Adding 7 skips the "/cache/" marker itself. For example, ".../cache/video/a/b.mp4"
            // gives "video/a/b.mp4", and Substring(6) plus the slash replacement gives "a\b.mp4"
            // under CacheVideoDir.
            string str1 = e.Request.Url.Substring(e.Request.Url.IndexOf("/cache/") + 7);
            string str2;
            string baseDir;
            if (str1.StartsWith("video/"))
            {
               baseDir = Config.CacheVideoDir;
               str2 = Path.Combine(baseDir, str1.Substring(6).Replace("/", "\\"));
            }
            else if (str1.StartsWith("voice/"))
            {
               baseDir = Config.CacheVoiceDir;
               str2 = Path.Combine(baseDir, str1.Substring(6).Replace("/", "\\"));
            }
            else
            {
               // The first segment becomes a subfolder of CacheDir, so "img/x.png" maps to
               // CacheDir\img\x.png. With no slash, slash is -1, the subfolder is empty, and
               // Substring(0) keeps the whole name.
               int slash = str1.IndexOf("/");
               string str3 = slash < 0 ? "" : str1.Substring(0, slash);
               baseDir = Config.CacheDir;
               str2 = Path.Combine(baseDir, str3, str1.Substring(slash + 1));
            }

            // The request continues in both branches. LoadRequest is called only when the resolved
            // path lies under the chosen base folder and the file exists.
            if (IsInsideFolder(baseDir, str2) && File.Exists(str2))
            {
               this.LoadRequest(e.Request.Url, str2);
               e.Callback.Continue(true);
            }
            else
               e.Callback.Continue(true);
         }
         else
            e.Callback.Continue(true);
      }

      /// <summary>
      /// Compares fully resolved paths without regard to case. An empty base folder is treated as
      /// the current directory, and any exception from path resolution yields false.
      /// </summary>
      private static bool IsInsideFolder(string baseDir, string path)
      {
         try
         {
            string root = Path.GetFullPath(string.IsNullOrEmpty(baseDir) ? "." : baseDir);
            // The trailing separator prevents a sibling folder such as "cache2" from matching the
            // base "cache".
            if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
               root += Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
         }
         catch (Exception)
         {
            return false;
         }
      }

      private void DragHandler_OnDragEnter(object sender, CfxOnDragEnterEventArgs e)
      {
         // Returning false leaves CEF's default drag handling in place.
         e.SetReturnValue(false);
      }

      private void LifeSpanHandler_OnBeforePopup(object sender, CfxOnBeforePopupEventArgs e)
      {
         // Returning true cancels the popup window. A non-empty target URL is handed to
         // CheckData.OpenBrowser instead.
         e.SetReturnValue(true);
         if (string.IsNullOrEmpty(e.TargetUrl))
            return;
         CheckData.OpenBrowser(e.TargetUrl);
      }

      /// <summary>
      /// Builds a new handler for each request, and all of them serve the same bytes field. Each
      /// handler instance, passed as sender, is the key for its own read position.
      /// </summary>
      private void RequestHandler_GetResourceHandler(object sender, CfxGetResourceHandlerEventArgs e)
      {
         CfxResourceHandler cfxResourceHandler = new CfxResourceHandler();
         cfxResourceHandler.ProcessRequest +=
            new CfxProcessRequestEventHandler(this.cfxResourceHandler_ProcessRequest);
         cfxResourceHandler.GetResponseHeaders +=
            new CfxGetResponseHeadersEventHandler(this.cfxResourceHandler_GetResponseHeaders);
         cfxResourceHandler.ReadResponse += new CfxReadResponseEventHandler(this.cfxResourceHandler_ReadResponse);
         e.SetReturnValue(cfxResourceHandler);
      }

      private void cfxResourceHandler_GetResponseHeaders(object sender, CfxGetResponseHeadersEventArgs e)
      {
         // The reported length must match the bytes field that ReadResponse later copies.
         e.ResponseLength = (long) this.bytes.Length;
         e.Response.MimeType = "";
         e.Response.Status = 200;
      }

      private void cfxResourceHandler_ProcessRequest(object sender, CfxProcessRequestEventArgs e)
      {
         // The request is accepted at once, since the response data is already held in the bytes
         // field.
         e.Callback.Continue();
         e.SetReturnValue(true);
      }

      /// <summary>
      /// Tracks how far each resource handler has read. It is guarded by a lock and cleared once a
      /// handler has nothing left to read.
      /// </summary>
      private readonly System.Collections.Generic.Dictionary<object, int> readOffsets = new System.Collections.Generic.Dictionary<object, int>();

      private void cfxResourceHandler_ReadResponse(object sender, CfxReadResponseEventArgs e)
      {
         int offset;
         lock (this.readOffsets) this.readOffsets.TryGetValue(sender, out offset);
         // A handler without an entry starts at offset 0. For a 10-byte buffer read 4 bytes at a
         // time, the counts are 4, 4, 2 and then 0.
         int count = Math.Min(e.BytesToRead, this.bytes.Length - offset);
         if (count > 0)
            Marshal.Copy(this.bytes, offset, e.DataOut, count);
         lock (this.readOffsets)
         {
            if (count > 0)
               this.readOffsets[sender] = offset + count;
            else
               this.readOffsets.Remove(sender);
         }
         // The read that returns 0 removes the offset entry and returns false, which ends the
         // response. Max clamps a negative count to 0.
         e.BytesRead = Math.Max(count, 0);
         e.SetReturnValue(count > 0);
      }

      private void FrmSetting_OnContextMenuCommand(object sender, CfxOnContextMenuCommandEventArgs e)
      {
         // The DevTools command is ignored unless AppGlobal.DevToolsEnabled allows it, even though
         // the menu item is always added.
         if (!AppGlobal.DevToolsEnabled())
            return;
         switch (e.CommandId)
         {
            case CfxMenuCommandId.DevTools:
               this.ShowDevTools();
               break;
         }
      }

      private void FrmSetting_OnBeforeContextMenu(object sender, CfxOnBeforeContextMenuEventArgs e)
      {
         e.Model.AddSeparator();
         string language = Settings.Default.Language.ToString();
         // Uses the same language test as the window title to choose the label for the DevTools
         // menu item.
         if (language == "zh-CN" || language != "en-US" && CultureInfo.InstalledUICulture.Name == "zh-CN")
         {
            e.Model.AddItem(CfxMenuCommandId.DevTools, "开发者工具(&I)\tF12");
         }
         else
         {
            e.Model.AddItem(CfxMenuCommandId.DevTools, "Developer Tools(&I)\tF12");
         }
      }

      private void LoadHandler_OnLoadEnd(object sender, CfxOnLoadEndEventArgs e)
      {
         // Subframe loads are ignored, so the data binding runs once for each main page load.
         if (!e.Frame.IsMain)
            return;
         object obj = new
         {
            SettingServerUrl = Config.ServerDomain,
            FileUrl = Config.UploadURL,
            StyleUrl = Config.StyleURL,
            FaceUrl = Config.FaceURL,
            AvatarUrl = Config.AvatarURL
         };
         // Passes the configured server, upload, style, face and avatar URLs to the page's
         // Chrome.BindData, applied to the body element.
         this.ExecuteJavascript("Chrome.BindData($('body'), " + JsonConvert.SerializeObject(obj) + ");");
         // Logging stops at the first missing level: user info, then role, then appPermissions.
         // The four permission fields are turned into strings and logged only when all three
         // levels are present.
         if (AppGlobal.UserInfo == null)
            return;
         this.ChromeJSConsoleLog(JToken.FromObject((object) AppGlobal.UserInfo));
         if (AppGlobal.UserInfo.role == null)
            return;
         this.ChromeJSConsoleLog(JToken.FromObject((object) AppGlobal.UserInfo.role));
         if (AppGlobal.UserInfo.role.appPermissions == null)
            return;
         this.ChromeJSConsoleLog(JToken.FromObject((object) AppGlobal.UserInfo.role.appPermissions));
         this.ChromeJSConsoleLog(JToken.FromObject((object) PermissionHelper.GetAccountPermissionString(AppGlobal.UserInfo.role.permission)));
         this.ChromeJSConsoleLog(JToken.FromObject((object) PermissionHelper.GetOperatorPermissionString(AppGlobal.UserInfo.role.permission1)));
         this.ChromeJSConsoleLog(JToken.FromObject((object) PermissionHelper.GetGZHPermissionString(AppGlobal.UserInfo.role.permission2)));
         this.ChromeJSConsoleLog(JToken.FromObject((object) PermissionHelper.GetXCXPermissionString(AppGlobal.UserInfo.role.permission3)));
      }

      public EnumLoginStatus curStatus { set; get; }
   }
}
