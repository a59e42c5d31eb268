namespace WCClient.Code.Models
{
    /// <summary>
    /// 工单来源
    /// </summary>
    public class WorkOrderSourceItem
    {
        public string id { get; set; }
    }
}
