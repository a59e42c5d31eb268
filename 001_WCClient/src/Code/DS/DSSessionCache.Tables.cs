using System.Data;
using WCClient.Code.Models;

namespace WCClient.Code.DS
{
    /// <summary>Sessions, transfer requests and cloud tasks held in memory while the program runs.</summary>
    public class DSSessionCache : DataSet
    {
        public ChatSessionDataTable ChatSession { get; private set; }
        public TransferSessionDataTable TransferSession { get; private set; }
        public CloudTaskDataTable CloudTask { get; private set; }

        public DSSessionCache() : base("DSSessionCache")
        {
            Tables.Add(ChatSession = new ChatSessionDataTable());
            Tables.Add(TransferSession = new TransferSessionDataTable());
            Tables.Add(CloudTask = new CloudTaskDataTable());
        }

        public class ChatSessionDataTable : CacheTable
        {
            public ChatSessionDataTable() : base("ChatSession", "visitorid", typeof(DummySessionItem)) { }
            public DataRow FindByvisitorid(string visitorid) { return FindByKey(visitorid); }
        }

        public class TransferSessionDataTable : CacheTable
        {
            public TransferSessionDataTable() : base("TransferSession", "sessionid", typeof(TransferItem), typeof(DummySessionItem)) { }
            public DataRow FindBysessionid(long sessionid) { return FindByKey(sessionid); }
        }

        public class CloudTaskDataTable : CacheTable
        {
            public CloudTaskDataTable() : base("CloudTask", "id", typeof(DummyCloudTaskItem)) { }
            public DataRow FindByid(string id) { return FindByKey(id); }
        }
    }
}
