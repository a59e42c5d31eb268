using System;

namespace WCClient.Code.Models
{
    public class OperatorGroupItem
    {
        public long groupid { get; set; }
    }
}
