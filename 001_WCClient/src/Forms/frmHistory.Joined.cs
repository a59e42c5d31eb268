namespace WCClient.Forms
{
// Members moved here with their lines from copies that are not built, because a built file of
// frmHistory uses them and a written stand-in stood for them in frmHistory.Gaps.cs:
// components (from frmHistory.Designer.cs, used by frmHistory.Window.cs's Dispose).
    partial class frmHistory
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
    }
}
