using System.ComponentModel;

// Members of frmLeaveMessage that its built file uses and no built file defines (written from the callers).
namespace WCClient.Forms
{
    public partial class frmLeaveMessage
    {
        private IContainer components = null;
    }
}
