using System;

namespace WCClient.Code.Models
{
    public class KnowledageStudyItem
    {
        public long Id { get; set; }
    }
}
