namespace WCClient.Code.Models
{
    /// <summary>
    /// 工单来源（只作类型引用，没有成员被读写）
    /// </summary>
    public class WorkOrderSourceItem
    {
    }
}
