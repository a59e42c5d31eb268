using System;

namespace WCClient.Code.Models
{
    public class OperatorBaseInfo
    {
        public long operatorid { get; set; }
    }
}
