using Chromium.WebBrowser;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// The main window's page object ("backObj"); frmMain registers it for every frame.
    /// </summary>
    public class JsMainObject : JSObject
    {
        private frmMain mainForm;

        internal JsMainObject(frmMain frm)
        {
            this.mainForm = frm;
        }
    }
}
