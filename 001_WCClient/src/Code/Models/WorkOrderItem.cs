using System;

namespace WCClient.Code.Models
{
    /// <summary>
    /// 工单（本地表 WorkOrder；cc 存于列 carbons）
    /// </summary>
    public class WorkOrderItem
    {
        public long id { get; set; }
        public DateTime createtime { get; set; }
        public int state { get; set; }
        public long typeid { get; set; }
        public long creator { get; set; }
        public long allotoperatorid { get; set; }
        public long groupid { get; set; }
        public string cc { get; set; }
        public int channel { get; set; }
        public DateTime deadline { get; set; }
        public DateTime handletime { get; set; }
        public long handler { get; set; }
        public int replys { get; set; }
        public int level { get; set; }
        public string content { get; set; }
        public int contenttype { get; set; }
        public int isdel { get; set; }
        public long ticks { get; set; }
        public string visitorid { get; set; }
        public string sessionid { get; set; }
        public int accessway { get; set; }
    }
}
