using Net.HtmlUI;

// Members of frmSettingEditCompanyInfo that its built file uses and no built file defines (written from the callers).
namespace WCClient.Forms
{
    public partial class frmSettingEditCompanyInfo
    {
        private static void LoadStartPage(Formium form, string url)
        {
            form.LoadUrl(url);
        }
    }
}
