using System;

namespace WCClient.Code.Models
{
    public class StatisticsStateItem
    {
        public string operatorname { get; set; }
        public DateTime acttime { get; set; }
        public int state { get; set; }
        public string ip { get; set; }
        public string iplocation { get; set; }
        public int device { get; set; }
    }
}
