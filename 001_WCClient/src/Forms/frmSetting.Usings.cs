using WCClient.Code.JSObjects;
using WCClient.Code;
using Net.HtmlUI;
using System.Windows.Forms;
namespace WCClient.Forms
{
    /// <summary>
    /// This part declares no members; the window's members stand in the other built parts of frmSetting.
    /// </summary>
    public partial class frmSetting : Net.HtmlUI.WinFormium
    {
    }
}
