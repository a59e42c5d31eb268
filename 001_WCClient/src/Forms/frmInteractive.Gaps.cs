using WCClient.Code.Models;

// Members of frmInteractive that its JS objects use and no built file defines (written from the callers).
namespace WCClient.Forms
{
    public partial class frmInteractive
    {
        /// <summary>互动平台账号 (JsInterHomeObject keeps it after sign-in and hands it to the page)</summary>
        public IPAccountItem IPAccount { get; set; }
    }
}
