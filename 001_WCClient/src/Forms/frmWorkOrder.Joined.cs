using System.Collections.Generic;
using System.ComponentModel;
using WCClient.Code.Models;

namespace WCClient.Forms
{
// Members moved here with their lines from copies that are not built, because a built file of
// frmWorkOrder uses them and a written stand-in stood for them in frmWorkOrder.Gaps.cs:
// components, cachelist, cachesourcelist (from frmWorkOrder.7.cs, used by frmWorkOrder.cs).
    public partial class frmWorkOrder
    {
        private IContainer components = null;

        private Dictionary<long, WorkOrderItem> cachelist = new Dictionary<long, WorkOrderItem>();
        private Dictionary<long, WorkOrderSourceItem> cachesourcelist = new Dictionary<long, WorkOrderSourceItem>();
    }
}
