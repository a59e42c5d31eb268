using System;

namespace WCClient.Code.Models
{
    public class DummyOperatorItem
    {
        public long operatorid { get; set; }
    }
}
