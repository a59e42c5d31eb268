using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // The host window field and the no-op start-up hook the built copy calls and no copy declares.
    public partial class JsWeAppShareMaterialObject
    {
        private frmWeAppShareMaterial shareMaterialForm;

        private static void RunStartupHook(object obj)
        {
        }
    }
}
