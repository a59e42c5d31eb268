/*
 * Declares frmSetting as a WinFormium subclass that adds no members of its own.
 */
using WCClient.utils;
using WCClient.Resources.Forms;
using WCClient.Code.JSObjects;
using WCClient.Code;
using Net.HtmlUI;
using System.Windows.Forms;
using ChromeUI.Forms;
namespace WCClient.Forms
{
    /// <summary>
    /// Every behavior of frmSetting comes from the WinFormium base class.
    /// </summary>
    public class frmSetting : Net.HtmlUI.WinFormium
    {
    }
}
