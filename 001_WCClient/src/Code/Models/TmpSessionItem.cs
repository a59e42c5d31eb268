using System;

namespace WCClient.Code.Models
{
    public class TmpSessionItem
    {
        public long sessionid { get; set; }
        public string visitorid { get; set; }
    }
}
