using System;

namespace WCClient.Code.Models
{
    /// <summary>
    /// 客户标签（本地表 custag）
    /// </summary>
    public class CustomTagItem
    {
        public long id { get; set; }
        public long tagid { get; set; }
        public string customid { get; set; }
        public DateTime createtime { get; set; }
        public long operatorid { get; set; }
        public long ticks { get; set; }
        public int isdel { get; set; }
    }
}
