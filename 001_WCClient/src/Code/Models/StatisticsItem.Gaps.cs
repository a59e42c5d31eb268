// Members of StatisticsItem that HistoryData.SourceStatistics (GetSourceStatistics, the statistics report's source rows) sets and no copy declares; types from its lines.
namespace WCClient.Code.Models
{
    public partial class StatisticsItem
    {
        public int TopZone { get; set; }
        public int AllEP { get; set; }
        public int TotalOnlineTime { get; set; }
        public double DayLastOnlineTime { get; set; }
        public int DispatchCount { get; set; }
        public int UsedEP { get; set; }
        public string ClickRate { get; set; }
        public string DispatchPercent { get; set; }
        public int LuckyCount { get; set; }
        public int ListenCount { get; set; }
        public int OnlyAttendEP { get; set; }
        public int OnlyPaomoEP { get; set; }
        public int OnlyWechatEP { get; set; }
        public string NewOrAttendRate { get; set; }
        public int AvgMinute { get; set; }
        public int ReLogin { get; set; }
        public int TotalGame { get; set; }
        public int TopPositionType { get; set; }
    }
}
