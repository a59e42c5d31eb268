using System;

namespace WCClient.Code.Models
{
    /// <summary>A session as the sync and the cache rebuild (frmMain.CacheSync) fill it; Ticks is ticks.</summary>
    public class DummySessionItem : SessionItem
    {
        public long Ticks { get { return ticks; } set { ticks = value; } }
        public int ServiceStatus { get; set; }
        public string OriginTag { get; set; }
        public string OriginUrl { get; set; }
        public DateTime LastTalkTime { get; set; }
        public string OperatorName { get; set; }
        public string VisitorHost { get; set; }
        public string VisitorIP { get; set; }
        public string VisitorID { get; set; }
        public string UserID { get; set; }
        public string CountryCode { get; set; }
        public string VisitorCollectKey { get; set; }
        public string VisitorProvince { get; set; }
        public string VisitorCity { get; set; }
        public string VisitorCityRegion { get; set; }
        public DateTime VisitorFirstVisitTime { get; set; }
        public DateTime VisitorLastVisitTime { get; set; }
        public int VisitorCount { get; set; }
        public string VisitorBrowser { get; set; }
        public string VisitorOS { get; set; }
        public string VisitorRefferHost { get; set; }
        public string VisitorKeyword { get; set; }
        public int GroupID { get; set; }
        public int TalkedCount { get; set; }
        public DateTime EnteredTime { get; set; }
        public DateTime AcceptedTime { get; set; }
        public DateTime LastVisitorMsgTime { get; set; }
        public DateTime LastOperatorMsgTime { get; set; }
    }
}
