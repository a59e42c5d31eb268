using Net.HtmlUI;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
    }
}
