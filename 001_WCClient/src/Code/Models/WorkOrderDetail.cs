/*
 * Pairs one work order id and source item with a message list; a new instance starts with id 0, a
 * null Source and an empty list.
 */
using System.Collections.Generic;

namespace WCClient.Code.Models
{
    public class WorkOrderDetail
    {
        public long id;
        public WorkOrderSourceItem Source;
        public List<WorkOrderMessageItem> MsgList;

        public WorkOrderDetail()
        {
            this.id = 0L;
            this.Source = null;
            this.MsgList = new List<WorkOrderMessageItem>();
        }
    }
}
