/*
 * Pairs an updated WorkOrderItem with one message item; both start null, so readers must check
 * each.
 */
namespace WCClient.Code.Models
{
    public class WorkOrderUpdateMsg
    {
        public WorkOrderItem update;
        public WorkOrderMessageItem msg;

        public WorkOrderUpdateMsg()
        {
            this.update = null;
            this.msg = null;
        }
    }
}
