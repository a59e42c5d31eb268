/*
 * Extends normal message handling: after the base WndProc runs, a private message whose WParam
 * asks for dev tools opens the browser's developer tools.
 */
using System.Windows.Forms;

namespace WCClient.Forms
{
    public partial class frmCRM
    {
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == Code.Common.FWinConfig.winmsg_Base_Private && (int)m.WParam == Code.Common.FWinConfig.winmsg_ShowDevTools)
            {
                this.Chromium.ShowDevTools();
            }
        }
    }
}
