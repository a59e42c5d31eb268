

// Members of frmSCRM that its built file uses and no built file defines (written from the callers).
namespace WCClient.Forms
{
    public partial class frmSCRM
    {
        private void OnBeforeContextMenu(object sender, Chromium.Event.CfxOnBeforeContextMenuEventArgs e)
        {
            WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu(sender, e);
        }

        private void OnContextMenuCommand(object sender, Chromium.Event.CfxOnContextMenuCommandEventArgs e)
        {
            WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand(sender, e);
        }
    }
}
