using System;

namespace WCClient.Code.Models
{
    // Members the main window's cache rebuild reads (frmMain.CacheSync); NickName, Province, City and GroupID
    // are the nickname, province, city and groupid this copy holds.
    public partial class RecentItem
    {
        public string NickName { get { return nickname; } set { nickname = value; } }
        public string Province { get { return province; } set { province = value; } }
        public string City { get { return city; } set { city = value; } }
        public int GroupID { get { return groupid; } set { groupid = value; } }
        public string UserID { get; set; }
        public string AccountID { get; set; }
        public string CurrentURL { get; set; }
        public string VisitorHost { get; set; }
        public string IPAddress { get; set; }
        public string CountryCode { get; set; }
        public string CollectKey { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime OriginTime { get; set; }
        public int VisitCount { get; set; }
        public string NClob { get; set; }
        public string Browser { get; set; }
        public string OS { get; set; }
        public string RefferHost { get; set; }
        public string Keyword { get; set; }
        public int TalkedCount { get; set; }
    }
}
