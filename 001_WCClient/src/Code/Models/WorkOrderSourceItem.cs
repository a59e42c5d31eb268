namespace WCClient.Code.Models
{
    /// <summary>
    /// 工单来源
    /// </summary>
    public class WorkOrderSourceItem
    {
        public long id { get; set; }
    }
}
