using System.ComponentModel;

namespace WCClient.Forms
{
// Members moved here with their lines from copies that are not built, because a built file of
// frmLeaveMessage uses them and a written stand-in stood for them in frmLeaveMessage.Gaps.cs (deleted):
// components (from frmLeaveMessage.cs, used by frmLeaveMessage.Window.cs's Dispose).
	public partial class frmLeaveMessage
	{
		private IContainer components = null;
	}
}
