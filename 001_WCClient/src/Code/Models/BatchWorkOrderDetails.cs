/*
 * Groups a list of work order source items with a list of message items; the constructor creates
 * both empty, so neither starts null.
 */
using System.Collections.Generic;

namespace WCClient.Code.Models
{
    public class BatchWorkOrderDetails
    {
        public List<WorkOrderSourceItem> SourceList;
        public List<WorkOrderMessageItem> MsgList;

        public BatchWorkOrderDetails()
        {
            this.SourceList = new List<WorkOrderSourceItem>();
            this.MsgList = new List<WorkOrderMessageItem>();
        }
    }
}
