using System;

namespace WCClient.Code.Models
{
    // Members other copies of the main window read under other names; SessionID/session and MsgBody
    // are the sessionid and content this copy holds.
    public partial class MessageItem
    {
        public long SessionID { get { return sessionid; } set { sessionid = value; } }
        public long session { get { return sessionid; } set { sessionid = value; } }
        public string MsgBody { get { return content; } set { content = value; } }
        public long ID { get; set; }
        public string id { get; set; }
        public int msgstate { get; set; }
        public int SynchStatus { get; set; }
        public string operatorid { get; set; }
        public string operatorname { get; set; }
        public string client { get; set; }
        public string VisitorName { get; set; }
        public bool ismore { get; set; }
    }
}
