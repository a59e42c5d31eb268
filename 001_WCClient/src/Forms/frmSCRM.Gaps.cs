using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;

// Members of frmSCRM that its built file and JsSCrmObject(.cs) use and no file defines (written from the callers):
// each hands the call on to the page function of the same name.
namespace WCClient.Forms
{
    public partial class frmSCRM
    {
        /// <summary>The open SCRM window, or a new one.</summary>
        public static frmSCRM Instance
        {
            get
            {
                frmSCRM open = Application.OpenForms.OfType<frmSCRM>().FirstOrDefault();
                return open ?? new frmSCRM();
            }
        }

        /// <summary>Calls the page function name with the arguments as JSON.</summary>
        public void ExecuteJSMethod(string name, params object[] args)
        {
            this.ExecuteJavascript(name + "(" + string.Join(",", args.Select(a => JsonConvert.SerializeObject(a, Formatting.None))) + ")");
        }

        public void setChatView(string visitorid) { ExecuteJSMethod("setChatView", visitorid); }
        public void setHeaderFilter(string filter) { ExecuteJSMethod("setHeaderFilter", filter); }
        public void setFooterFilter(string filter) { ExecuteJSMethod("setFooterFilter", filter); }
        public void setRightMainFilter(string filter) { ExecuteJSMethod("setRightMainFilter", filter); }

        private void OnBeforeContextMenu(object sender, Chromium.Event.CfxOnBeforeContextMenuEventArgs e)
        {
            WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnBeforeContextMenu(sender, e);
        }

        private void OnContextMenuCommand(object sender, Chromium.Event.CfxOnContextMenuCommandEventArgs e)
        {
            WCClient.Code.CustomMenuHandler.ContextMenuHandler_OnContextMenuCommand(sender, e);
        }
    }

    /// <summary>frmSCRM reads its title from the language setting: the title in that language (Language.AppTitle).</summary>
    internal static class LanguageSettingExtensions
    {
        public static string AppTitle(this string language)
        {
            return WCClient.Code.Language.AppTitle;
        }
    }
}
