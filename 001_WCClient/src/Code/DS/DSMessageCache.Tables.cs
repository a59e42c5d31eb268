using System.Data;
using WCClient.Code.Models;

namespace WCClient.Code.DS
{
    /// <summary>Messages of the open sessions, and older messages fetched on demand.</summary>
    public partial class DSMessageCache : DataSet
    {
        public ChatMessageDataTable ChatMessage { get; private set; }
        public MoreMessageDataTable MoreMessage { get; private set; }

        public DSMessageCache() : base("DSMessageCache")
        {
            Tables.Add(ChatMessage = new ChatMessageDataTable());
            Tables.Add(MoreMessage = new MoreMessageDataTable());
        }

        public class ChatMessageDataTable : CacheTable
        {
            public ChatMessageDataTable() : base("ChatMessage", "msgid", typeof(MessageItem)) { }
            public DataRow FindBymsgid(string msgid) { return FindByKey(msgid); }
        }

        public class MoreMessageDataTable : CacheTable
        {
            public MoreMessageDataTable() : base("MoreMessage", "msgid", typeof(TmpMessageItem)) { }
            public DataRow FindBymsgid(string msgid) { return FindByKey(msgid); }
        }
    }
}
