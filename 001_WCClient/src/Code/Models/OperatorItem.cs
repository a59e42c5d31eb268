using System;

namespace WCClient.Code.Models
{
    public class OperatorItem
    {
        public long operatorid { get; set; }
        public string NickName { get; set; }
        public int role { get; set; }
    }
}
