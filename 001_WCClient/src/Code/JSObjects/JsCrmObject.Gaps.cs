using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // The host window field the built copy uses and no copy declares.
    public partial class JsCrmObject
    {
        private frmCRM crmForm;
    }
}
