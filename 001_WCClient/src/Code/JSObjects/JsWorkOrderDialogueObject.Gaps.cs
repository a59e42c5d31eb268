using Chromium.Remote.Event;
using WCClient.Code.Data;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // No copy of JsWorkOrderDialogueObject has a constructor or declares the host field; these are the
    // members the built copies (JsWorkOrderDialogueObject.cs, .SyncAndPush, .UpdateAndDetail) call and no file holds.
    public partial class JsWorkOrderDialogueObject
    {
        // The host window; .cs names it workOrderForm, .SyncAndPush and .UpdateAndDetail YlT0NqptDM4 (pointed at workOrderForm).
        private frmWorkOrder workOrderForm;

        // The local work-order store .SyncAndPush writes an updated order to.
        private WorkOrderData workOrderData = new WorkOrderData();

        internal JsWorkOrderDialogueObject(frmWorkOrder frm)
        {
            this.workOrderForm = frm;
            // No copy names the page functions; each handler is offered under its own name.
            AddFunction("HandleSaveReply").Execute += new CfrV8HandlerExecuteEventHandler(HandleSaveReply);
            AddFunction("HandleActionRequest").Execute += new CfrV8HandlerExecuteEventHandler(HandleActionRequest);
            AddFunction("HandleItemRequest").Execute += new CfrV8HandlerExecuteEventHandler(HandleItemRequest);
        }

        private sealed partial class ActionContext
        {
            public JsWorkOrderDialogueObject Owner;
        }

        // A text the code hides (the operator tip after an update).
        private static class Session2
        {
            internal static class OperatorInfoProvider
            {
                internal static string o4bvCPPKs5() => "#o4bvCPPKs5";
            }
        }
    }
}
