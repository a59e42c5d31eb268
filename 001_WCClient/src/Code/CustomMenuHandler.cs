using Chromium.Event;

namespace WCClient.Code
{
    /// <summary>
    /// 自定义右键菜单 (written from its callers, which hook both handlers "so the default browser
    /// menu is replaced"): the default menu is cleared and no command is run.
    /// </summary>
    public static class CustomMenuHandler
    {
        public static void ContextMenuHandler_OnBeforeContextMenu(object sender, CfxOnBeforeContextMenuEventArgs e)
        {
            e.Model.Clear();
        }

        public static void ContextMenuHandler_OnContextMenuCommand(object sender, CfxOnContextMenuCommandEventArgs e)
        {
        }
    }
}
