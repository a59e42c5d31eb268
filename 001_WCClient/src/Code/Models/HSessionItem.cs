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
    }
}
