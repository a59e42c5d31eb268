/*
 * Derives from JSObject and holds the frmRecentChat form passed to its constructor.
 */
using Chromium.WebBrowser;
using WCClient.Forms;
using System.Windows.Forms;

namespace WCClient.Code.JSObjects
{
    public class JsRecentChatObject : JSObject
    {
        /// <summary>
        /// Internal, so only this assembly can create it; the form is stored without a null check.
        /// </summary>
        internal JsRecentChatObject(frmRecentChat frm)
        {
            this.frmRecentchat = frm;
        }
        /// <summary>
        /// The public setter lets callers replace the stored form after construction.
        /// </summary>
        public frmRecentChat frmRecentchat{ get; set; }
    }
}
