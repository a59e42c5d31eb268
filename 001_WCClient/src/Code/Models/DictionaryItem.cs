using System;

namespace WCClient.Code.Models
{
    /// <summary>
    /// 字典项（分组、标签、类型等，本地表 SYS_DICTIONARY）
    /// </summary>
    public class DictionaryItem
    {
        public long dictid { get; set; }
        public string name { get; set; }
        public string content { get; set; }
        public int kind { get; set; }
        public int seq { get; set; }
        public int isdel { get; set; }
        public long ticks { get; set; }
        public long pid { get; set; }
        public int num { get; set; }
    }
}
