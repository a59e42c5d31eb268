using System;

namespace WCClient.Code.Models
{
    public class TrackItem
    {
        public string trackid { get; set; }
        public long sessionid { get; set; }
        public string visitorid { get; set; }
        public DateTime createtime { get; set; }
        public string pagerefer { get; set; }
        public string pagetitle { get; set; }
        public string pageurl { get; set; }
        public int isdel { get; set; }
        public long ticks { get; set; }
        public long Ticks { get { return ticks; } set { ticks = value; } }
    }
}
