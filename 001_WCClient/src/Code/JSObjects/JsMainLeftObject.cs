using Chromium.WebBrowser;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    /// <summary>
    /// The main window's left frame object ("backLeftObj").
    /// </summary>
    public class JsMainLeftObject : JSObject
    {
        private frmMain mainForm;

        internal JsMainLeftObject(frmMain frm)
        {
            this.mainForm = frm;
        }
    }
}
