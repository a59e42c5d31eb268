using System;

namespace WCClient.Code.Models
{
    public class TransferItem
    {
        public string id { get; set; }
        public long sessionid { get; set; }
    }
}
