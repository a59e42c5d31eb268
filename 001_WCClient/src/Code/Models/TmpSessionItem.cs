using System;

namespace WCClient.Code.Models
{
    public class TmpSessionItem
    {
        public long sessionid { get; set; }
        public string visitorid { get; set; }
        public DateTime begintime { get; set; }
        /// <summary>0: a session of the history data; otherwise one of the day's temporary data.</summary>
        public int datasource { get; set; }
    }
}
