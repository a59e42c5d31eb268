using WCClient.Code.Common;

// Members of frmWorkOrder that its built file uses and no built file defines (written from the callers).
namespace WCClient.Forms
{
    public partial class frmWorkOrder
    {
        // Called by JsWorkOrderDialogueObject (a reply typed in the order's chat, an action on an order); no file
        // holds a body under these names or another, so each only logs.
        public void ShowWorkOrderDetail(int index, string content, string files, bool isself, long orderid)
        {
            LogHelper.Log("frmWorkOrder.ShowWorkOrderDetail: no body in the code " + orderid);
        }

        public void JSCallBack(long orderid, string act, string text, object data)
        {
            LogHelper.Log("frmWorkOrder.JSCallBack: no body in the code " + orderid + " " + act);
        }
    }
}
