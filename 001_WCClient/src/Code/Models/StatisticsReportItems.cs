namespace WCClient.Code.Models
{
    // Report statistics rows the history queries fill and the report object sums (written from their callers).
    public class StatisticsChannelItem
    {
        public int visitcount { get; set; }
        public int visitorcount { get; set; }
        public int pagecount { get; set; }
        public int chatcount { get; set; }
        public int validchat { get; set; }
        public int msgcount { get; set; }
        public string chatrate { get; set; }
        public string validrate { get; set; }
        public string source { get; set; }
        public int accessway { get; set; }
    }

    public class StatisticsChannelSubTotalItem
    {
        public int visitcount { get; set; }
        public int visitorcount { get; set; }
        public int pagecount { get; set; }
        public int chatcount { get; set; }
        public int msgcount { get; set; }
        public string chatrate { get; set; }
    }

    public class StatisticsChannelTotalItem
    {
        public int visitcount { get; set; }
        public int chatcount { get; set; }
        public int desktopvisitcount { get; set; }
        public int desktopchatcount { get; set; }
        public int mobilevisitcount { get; set; }
        public int mobilechatcount { get; set; }
        public int mpvisitcount { get; set; }
        public int mpchatcount { get; set; }
        public int appletvisitcount { get; set; }
        public int appletchatcount { get; set; }
        public string desktopvisitrate { get; set; }
        public string desktopchatrate { get; set; }
        public string mobilevisitrate { get; set; }
        public string mobilechatrate { get; set; }
        public string mpvisitrate { get; set; }
        public string mpchatrate { get; set; }
        public string appletvisitrate { get; set; }
        public string appletchatrate { get; set; }
    }

    public class StatisticsTotalItem
    {
        public int visitcount { get; set; }
        public int visitorcount { get; set; }
        public int pagecount { get; set; }
        public int chatcount { get; set; }
        public int validchat { get; set; }
        public int msgcount { get; set; }
        public int scorecount { get; set; }
        public int scoregood { get; set; }
        public int scoregeneral { get; set; }
        public int scorebad { get; set; }
        public int invalidcount { get; set; }
        public int generalcount { get; set; }
        public int goodcount { get; set; }
        public int bestcount { get; set; }
        public string chatrate { get; set; }
        public string validrate { get; set; }
        public string scorerate { get; set; }
    }

    public class StatisticsVConversationItem
    {
        public string time { get; set; }
        public int visitcount { get; set; }
        public int visitorcount { get; set; }
        public int pagecount { get; set; }
        public int chatcount { get; set; }
        public string chatrate { get; set; }
    }

    public class StatisticsStateDetailItem
    {
        public string operatorname { get; set; }
        public int state { get; set; }
        public System.DateTime acttime { get; set; }
        public double span { get; set; }
        public string ip { get; set; }
        public string iplocation { get; set; }
    }

    public class OverviewItem
    {
        public int visitorcount { get; set; }
        public int visitcount { get; set; }
        public int chatcount { get; set; }
        public int validchat { get; set; }
        public int invitecount { get; set; }
        public int msgcount { get; set; }
        public string chatrate { get; set; }
        public string inviterate { get; set; }
        public double avgmsgcount { get; set; }
        public double avgspan { get; set; }
        public int pagecount { get; set; }
        public string validrate { get; set; }
        public double avgrptime { get; set; }
    }
}
