using System;

namespace WCClient.Code.Models
{
    // Members other copies of the main window and its scripts read under other names; VisitorId,
    // VisitorName and unReadCount are the visitorid, visitorname and unread this copy holds.
    public partial class SessionItem
    {
        public string VisitorId { get { return visitorid; } set { visitorid = value; } }
        public string VisitorName { get { return visitorname; } set { visitorname = value; } }
        public int unReadCount { get { return unread; } set { unread = value; } }
        public string id { get; set; }
        public int clienttype { get; set; }
        public string archived { get; set; }
        public string NClob { get; set; }
        public string Mobile { get; set; }
        public string Email { get; set; }
        public string Company { get; set; }
        public string Remark { get; set; }
    }
}
