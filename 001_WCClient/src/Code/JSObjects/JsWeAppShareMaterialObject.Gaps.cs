using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // The host window field and the no-op start-up hook the built copy calls and no copy declares.
    public partial class JsWeAppShareMaterialObject
    {
        private frmWeAppShareMaterial WI00Bul7QTr;

        private static void ViCQnEdQt13JHLE4oWv5(object obj)
        {
        }
    }
}
