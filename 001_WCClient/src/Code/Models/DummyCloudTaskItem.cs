using System;

namespace WCClient.Code.Models
{
    public class DummyCloudTaskItem
    {
        public string id { get; set; }
    }
}
