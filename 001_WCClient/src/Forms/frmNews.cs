/*
 * Hosts a Chromium-based window that loads a local news page and pushes the signed-in operator's
 * settings into it. Handlers registered in InitializeWebBrower block the context menu and drag-in,
 * and cancel popups, passing their target URL to CheckData.OpenBrowser. After each page load they
 * build a JSON object from Config and call the page's posUser function with it. For three account
 * IDs, the Load event adds a custom system-menu item, and WndProc opens the developer tools when
 * that item is chosen.
 */
using System;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using WCClient.Code;
using Chromium.Event;
using App.SystemMenu;

namespace WCClient.Forms
{
    public partial class frmNews : WinFormium
    {
        public frmNews()
        {
            InitializeComponent();
            // Handlers are registered before LoadUrl so the first page load already raises
            // OnLoadEnd and follows the popup and menu rules.
            InitializeWebBrower();
            this.LoadUrl("ui/News/index.html");
        }

        protected override void WndProc(ref Message m)
        {
            // The base call runs first so ordinary system commands keep working; the custom id
            // matches the item added in frmNews_Load.
            base.WndProc(ref m);
            if (m.Msg == SystemMenuHelper.WmSysCommand && (int)m.WParam == SystemMenuHelper.CustomItemId)
            {
                Chromium.ShowDevTools();
            }
        }

        protected override void InitializeWebBrower()
        {
            base.Text = "";

            try
            {
                // Returning true marks the context-menu events as handled by this code.
                Chromium.ContextMenuHandler.OnBeforeContextMenu += delegate (object o, CfxOnBeforeContextMenuEventArgs args)
                {
                    args.SetReturnValue(true);
                };
                Chromium.ContextMenuHandler.OnContextMenuCommand += delegate (object o, CfxOnContextMenuCommandEventArgs args)
                {
                    args.SetReturnValue(true);
                };

                Chromium.LifeSpanHandler.OnBeforePopup += delegate (object sender, CfxOnBeforePopupEventArgs args)
                {
                    try
                    {
                        // In CEF, returning true cancels the popup, so no second Chromium window
                        // opens; a non-empty target is handed to OpenBrowser instead.
                        args.SetReturnValue(true);

                        if (!string.IsNullOrEmpty(args.TargetUrl))
                        {
                            Code.Common.CheckData.OpenBrowser(args.TargetUrl);
                        }
                    }
                    catch (Exception ex)
                    {
                        Code.Common.LogHelper.Log("LifeSpanHandler.OnBeforePopup " + ex.ToString());
                    }
                };

                RequestHandler.OnBeforeResourceLoad += delegate (object sender, CfxOnBeforeResourceLoadEventArgs args)
                {
                    try
                    {
                        // Every resource request is allowed to continue unchanged.
                        args.Callback.Continue(true);
                    }
                    catch (Exception ex)
                    {
                        Code.Common.LogHelper.Log("RequestHandler.OnBeforeResourceLoad " + ex.ToString());
                    }
                };

                DragHandler.OnDragEnter += delegate (object a, CfxOnDragEnterEventArgs args)
                {
                    // Returning true cancels drags entering the page.
                    args.SetReturnValue(true);
                };
                // OnLoadEnd can fire for each frame and each navigation, so posUser may be called
                // more than once and must already be defined by the loaded page.
                LoadHandler.OnLoadEnd += delegate (object sender, CfxOnLoadEndEventArgs e)
                {
                    try
                    {
                        JObject i_data = new JObject();

                        i_data.Add("OperatorID", Code.Config.OperatorID);
                        i_data.Add("AccountID", Code.Config.AccountID);
                        i_data.Add("OperatorName", Code.Config.OperatorName);
                        i_data.Add("Avatar", Code.Config.Avatar);
                        i_data.Add("WebSocketServerURL", Code.Config.ServerURL);
                        i_data.Add("GroupID", Code.Config.GroupID);
                        i_data.Add("FaceURL", Code.Config.FaceURL);
                        i_data.Add("AvatarURL", Code.Config.AvatarURL);
                        i_data.Add("AppName", AppSettingsHost.IconProvider.AppTitle);
                        i_data.Add("UploadURL", Code.Config.UploadURL);
                        i_data.Add("WeChatHost", Code.Config.WeChatHost);
                        i_data.Add("MPHost", Code.Config.MPHost);

                        // The role is looked up in the cache by RoleID as a string; if it is not
                        // cached, RoleName is sent as an empty string.
                        Code.Models.RoleItem roleItem = OperatorCacheManager.GetCacheModel<Code.Models.RoleItem>("" + Config.RoleID, "");
                        i_data.Add("RoleName", roleItem == null ? "" : PermissionHelper.GetOperatorPermissionString(roleItem.permission));

                        // The compact JSON text is a valid JavaScript object literal, so it is
                        // pasted straight in as the call's argument.
                        this.ExecuteJavascript("posUser(" + JsonConvert.SerializeObject(i_data, Formatting.None) + ");");
                    }
                    catch (Exception ex)
                    {
                        Code.Common.LogHelper.Log("LoadHandler.OnLoadEnd " + ex.ToString());
                    }
                };
            }
            catch (Exception ex)
            {
                // This catch only covers handler registration; each handler catches and logs its
                // own exceptions under its own prefix.
                Code.Common.LogHelper.Log("InitializeWebBrower " + ex.ToString());
            }

        }

        private void frmNews_Load(object sender, EventArgs e)
        {
            // Only these three account IDs get the custom system-menu item, so only they can reach
            // the developer-tools branch in WndProc.
            if (Config.AccountID == 100005 || Config.AccountID == 100162 || Config.AccountID == 100000)
            {
                SystemMenuHelper.AddMenuItems(this);
            }
        }
    }
}
