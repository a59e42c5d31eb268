/*
 * Holds the outcome that EditRemark posts to the form's UI thread; PushCard hands the visitor to
 * CustomDataAccess.
 */
namespace WCClient.Forms
{
    using WCClient.Code;
    using WCClient.Code.Models;

    public partial class frmMain
    {

        private sealed class PushCardState
        {
            internal CustomItem visitor;
            internal bool success;

            internal void PushCard()
            {
                // A push needs both the success flag and a non-null visitor.
                if (this.success && (this.visitor != null))
                {
                    CustomDataAccess.PushCardData(this.visitor);
                }
            }
        }

        private sealed class EmptyState
        {
        }
    }
}
