using System;

namespace WCClient.Code.Models
{
    public class HSessionItem
    {
        public long sessionid { get; set; }
        public string visitorid { get; set; }
        public string visitorname { get; set; }
        public string nickname { get; set; }
        public int accessway { get; set; }
        public string appid { get; set; }
        public string appname { get; set; }
        public string openid { get; set; }
        public int sex { get; set; }
        public string province { get; set; }
        public string city { get; set; }
        public DateTime createtime { get; set; }
        public int sessionstatus { get; set; }
        public long initiator { get; set; }
        public long receiver { get; set; }
        public string eventname { get; set; }
        public string initiatorip { get; set; }
        public string receiverip { get; set; }
        public string ip { get; set; }
    }
}
