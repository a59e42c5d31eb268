/*
 * Declares the callback signature that receives a selected UnreadListItem.
 */
using System.Windows.Forms;
using WCClient.Resources;

namespace WCClient.Controls.ListBoxEx
{
    public delegate void UnreadSelectedEventHandler(UnreadListItem item);
}
