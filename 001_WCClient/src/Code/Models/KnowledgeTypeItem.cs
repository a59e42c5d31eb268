using System;

namespace WCClient.Code.Models
{
    public class KnowledgeTypeItem
    {
        public long id { get; set; }
        public string name { get; set; }
        public long pid { get; set; }
        public int seq { get; set; }
        public long ticks { get; set; }
        public int isdel { get; set; }
        public DateTime createtime { get; set; }
        public long operatorid { get; set; }
    }
}
