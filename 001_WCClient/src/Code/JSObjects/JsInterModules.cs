using Chromium.WebBrowser;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Interactive-centre modules frmInteractive creates whose repo copies cannot compile
    // (JsInterFormObject*.cs: no copy has a constructor or registers a function; helper classes no file holds).
    // Written from that caller only, as the settings modules in JsSettingModules.cs: the page gets the
    // object and no functions.
    public class JsInterFormObject : JSObject
    {
        internal JsInterFormObject(frmInteractive frm)
        {
        }
    }
}
