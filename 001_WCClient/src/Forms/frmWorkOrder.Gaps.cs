using System.Collections.Generic;
using System.ComponentModel;
using WCClient.Code.Models;

// Members of frmWorkOrder that its built file uses and no built file defines (written from the callers).
namespace WCClient.Forms
{
    public partial class frmWorkOrder
    {
        private IContainer components = null;
        private Dictionary<long, WorkOrderItem> cachelist = new Dictionary<long, WorkOrderItem>();
        private Dictionary<long, WorkOrderSourceItem> cachesourcelist = new Dictionary<long, WorkOrderSourceItem>();
    }
}
