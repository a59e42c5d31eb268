using System;
using System.Data;
using WCClient.Code.Models;

namespace WCClient.Code.DS
{
    /// <summary>Chats pinned to the top of the list.</summary>
    public class DSChatTopCache : DataSet
    {
        public ChatTopDataTable ChatTop { get; private set; }

        public DSChatTopCache() : base("DSChatTopCache")
        {
            Tables.Add(ChatTop = new ChatTopDataTable());
        }

        public class ChatTopDataTable : CacheTable
        {
            /// <summary>Column types as the CHATTOP table answers them, so its rows merge in.</summary>
            public ChatTopDataTable() : base("ChatTop", null)
            {
                Columns.Add("visitorid", typeof(string));
                Columns.Add("istop", typeof(long));
                Columns.Add("settime", typeof(DateTime));
                Columns.Add("operatorid", typeof(long));
                PrimaryKey = new DataColumn[] { Columns["visitorid"] };
            }
            public DataRow FindByvisitorid(string visitorid) { return FindByKey(visitorid); }
        }
    }
}
