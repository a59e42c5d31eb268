using System.Windows.Forms;
using WCClient.Properties;
using WCClient.Code.Common;
using WCClient.Code;
using Net.HtmlUI;

namespace WCClient.Forms
{
    public partial class frmMain : Net.HtmlUI.Formium
    {
    }
}
