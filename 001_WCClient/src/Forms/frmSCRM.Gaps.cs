using System.Linq;
using System.Windows.Forms;
using Chromium.WebBrowser;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

// Members of frmSCRM that its built file and JsSCrmObject use and no file defines (written from the callers):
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

        public BrowserCore Browser
        {
            get { return this.Chromium; }
        }

        /// <summary>Calls the page function name with the arguments as JSON.</summary>
        public void ExecuteJSMethod(string name, params object[] args)
        {
            this.ExecuteJavascript(name + "(" + string.Join(",", args.Select(a => JsonConvert.SerializeObject(a, Formatting.None))) + ")");
        }

        public void ChangeTab(int index) { ExecuteJSMethod("changeTab", index); }
        public void ChangeImg(string cookie) { ExecuteJSMethod("changeImg", cookie); }
        public void SendKF(string cookie, string fileName, string type) { ExecuteJSMethod("sendKF", cookie, fileName, type); }
        public void RefreshLoginInfo(bool success, JObject info) { ExecuteJSMethod("refreshLoginInfo", success, info); }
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
