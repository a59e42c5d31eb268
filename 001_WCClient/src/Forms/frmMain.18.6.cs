namespace WCClient.Forms
{
	public partial class frmMain : Net.HtmlUI.Formium
	{
	}
}
