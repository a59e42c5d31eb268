using System.Configuration;
using System.Drawing;
using System.Windows.Forms;

namespace WCClient.Code
{
    /// <summary>
    /// 应用设置 (written from its callers, AppSettingsHost.IconProvider.*): the start mode comes from
    /// the program's config (appSettings "StartMode"; "url" = started from a boneanim:// link).
    /// </summary>
    public class AppSettingsHost
    {
        public static readonly AppSettingsHost IconProvider = new AppSettingsHost();

        public string AppTitle
        {
            get { return Config.AppTitle; }
        }

        public string Version
        {
            get { return Application.ProductVersion; }
        }

        public string GetStartMode()
        {
            return ConfigurationManager.AppSettings["StartMode"] ?? string.Empty;
        }

        // The licence information comes from the maker's licensing, which nothing here reaches: always refused
        // (frmInteractive then opens nothing).
        public string GetLicenseInfo()
        {
            return null;
        }

        public Icon GetIcon()
        {
            return Properties.Resources._default;
        }

        // The same icon under the other names the windows call it by (frmAbout, frmQuestion, frmRobotCard...).
        public Icon GetWindowIcon()
        {
            return GetIcon();
        }

        public Icon GetAppIcon()
        {
            return GetIcon();
        }

        public Icon logo
        {
            get { return GetIcon(); }
        }
    }
}
