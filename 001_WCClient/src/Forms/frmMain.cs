/*
 * Sets up the client's main window, a Chromium-hosted form. The constructor registers .NET objects
 * that page scripts reach by name, hooks the resource-load, load-end, drag, context-menu and popup
 * handlers, then authenticates the user before building the WinForms controls. If authentication
 * fails it raises SysShutDown and stops early. Popups never open inside the browser; absolute
 * http, https or mailto targets go to the system's default handler instead.
 */
using System;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Controls;
using WCClient.Code.JSObjects;
using System.Diagnostics;
using Chromium.Event;
using System.Threading;
using System.Runtime.CompilerServices;
using ICSharpCode.SharpZipLib.Core;
using ICSharpCode.SharpZipLib.Zip;
using System.Timers;
using System.Data.SQLite;
using System.Security.AccessControl;
using System.Collections.Concurrent;
using System.Web.Caching;
using Newtonsoft.Json;


namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
        /// <summary>
        /// Set only when authentication fails in the constructor, which then returns with the
        /// WinForms controls never initialized.
        /// </summary>
        public bool SysShutDown = false;

        Code.SynchData synchData = null;

        frmConfirmBox confirmBox = null;

        SystemHotkey systemHotkey = null;

        /// <summary>
        /// Windows message id 74 (0x4A) for WM_COPYDATA, which carries a data block from another
        /// process.
        /// </summary>
        public const int WM_COPYDATA = 74;

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.NotifyIcon trayIcon;
        private System.Windows.Forms.ContextMenuStrip trayMenu;
        private System.Windows.Forms.ToolStripMenuItem openMenuItem;
        private System.Windows.Forms.ToolStripMenuItem reloadItem;
        private System.Windows.Forms.ToolStripMenuItem aboutMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutItem;
        private System.Windows.Forms.ToolStripMenuItem busyMenuItem;
        private System.Windows.Forms.ToolStripSeparator topSeparator;
        private System.Windows.Forms.ToolStripSeparator bottomSeparator;
        private System.Windows.Forms.ToolStripMenuItem debugItem;
        private System.Windows.Forms.Timer heartbeatTimer;
        private System.Windows.Forms.Timer hotkeyTimer;

        bool GetRunning()
        {
            return running;
        }

        /// <summary>
        /// Setting this to true clears the tray icon tag and sets the status icon again; setting it
        /// to false changes only the flag.
        /// </summary>
        void SetRunning(bool value)
        {
            running = value;
            if (!running)
            {
                return;
            }
            // Runs on every call with true, including when the flag is already true, so repeated
            // calls clear the tag and session each time.
            SetNotifyIconTag(trayIcon, null);
            ClearSession();
        }
        bool running = true;

        /// <summary>
        /// 主框架入口函数
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public frmMain()
            : base(LookupStringById(18138))
        {
            try
            {
                #region 设置图标

                ////设置图标
                this.Icon = Properties.Resources._default;

                #endregion

                ////浏览器上面添加托管对象
                this.Chromium.GlobalObject.Add("backObj", new JsMainObject(this));
                // Each of these objects is added for one frame, named by a looked-up string,
                // unlike backObj above, which goes on the global object.
                this.Chromium.GlobalObjectForFrame(LookupStringById(18260)).Add("backTopObj", new JsMainTopObject(this));
                this.Chromium.GlobalObjectForFrame(LookupStringById(18300)).Add("backLeftObj", new JsMainLeftObject(this));
                this.Chromium.GlobalObjectForFrame(LookupStringById(18344)).Add("backDialogueObj", new JsMainDialogueObject(this));
                this.Chromium.GlobalObjectForFrame(LookupStringById(18404)).Add("backRightObj", new JsMainRightObject(this));

                this.RequestHandler.OnBeforeResourceLoad += this.browser_OnBeforeResourceLoad;

                ////添加消息接收
                this.LoadHandler.OnLoadEnd += this.browser_OnLoadEnd;

                // Returning true from the drag-enter handler cancels the drag in CEF, so nothing
                // dragged onto the page is accepted.
                this.DragHandler.OnDragEnter += delegate(object a, CfxOnDragEnterEventArgs b)
                {
                    b.SetReturnValue(true);
                };

                // Authentication runs after the script objects and handlers are attached but
                // before InitializeComponent; on failure the early return also skips the
                // context-menu and popup hooks below.
                if (!AuthenticateUser())
                {
                    SysShutDown = true;
                    return;
                }

                InitializeComponent();

                #region 阻止右键菜单，这个是默认的右键菜单，设置后可以屏蔽默认菜单
                this.Chromium.ContextMenuHandler.OnBeforeContextMenu += WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu;

                this.Chromium.ContextMenuHandler.OnContextMenuCommand += WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand;
                #endregion

                this.Chromium.LifeSpanHandler.OnBeforePopup += this.HandleBeforePopup;
            }
            catch (Exception ex)
            {
                // Any exception is logged and swallowed, so the constructor leaves a partly built
                // form rather than throwing.
                log.Error("应用启动发生异常！" + ex.ToString());
            }
        }

        void HandleBeforePopup(object obj, Chromium.Event.CfxOnBeforePopupEventArgs e)
        {
            try
            {
                // True cancels creation of the Chromium popup window, whatever the target.
                e.SetReturnValue(true);
                if (!string.IsNullOrEmpty(e.TargetUrl) && IsExternalLink(e.TargetUrl))
                {
                    // Opens the URL with the system's default handler for its scheme, such as the
                    // web browser or mail client.
                    Process.Start(e.TargetUrl);
                }
            }
            catch (Exception ex)
            {
                log.Error("弹出窗错误：" + ex.ToString());
            }
        }

        private static bool IsExternalLink(string url)
        {
            Uri uri;
            // Relative input such as "page.html" fails the absolute parse and returns false.
            if (!Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return false;
            }
            return uri.Scheme == Uri.UriSchemeHttp
                || uri.Scheme == Uri.UriSchemeHttps
                || uri.Scheme == Uri.UriSchemeMailto;
        }
    }
}
