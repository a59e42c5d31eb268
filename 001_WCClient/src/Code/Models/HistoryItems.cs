using System;

namespace WCClient.Code.Models
{
    /// <summary>
    /// 历史同步标记：HistoryData 按日期记包号，SynchHistoryData 按月记各下载步骤的位置
    /// </summary>
    public class HistorySynMarkItem
    {
        public DateTime DateMarker { get; set; }
        public int PackageNumber { get; set; }
        public long LastTime { get; set; }
        public int IsMemComplete { get; set; }
        public int historynumber { get; set; }
        public int historyreadline { get; set; }
        public long historyticks { get; set; }
        public int editlogreadline { get; set; }
        public long editlogticks { get; set; }
        public int operatorlogreadline { get; set; }
        public long operatorlogticks { get; set; }
        public int replylogreadline { get; set; }
        public long replylogticks { get; set; }
    }

    /// <summary>
    /// 历史消息（HMessage 表的一行）
    /// </summary>
    public class HMessageItem
    {
        public long sessionid { get; set; }
        public string content { get; set; }
        public int msgtype { get; set; }
        public int contenttype { get; set; }
        public DateTime createtime { get; set; }
        public string sender { get; set; }
        public string sendername { get; set; }
        public string receiver { get; set; }
        public string receivername { get; set; }
        public string other { get; set; }
        public string msgid { get; set; }
        public int logtype { get; set; }
        public string appdata { get; set; }
        public int interrupt { get; set; }
        public string clientdata { get; set; }
        public string visitorid { get; set; }
    }

    /// <summary>
    /// 机器人消息统计
    /// </summary>
    public class StatisticMessageRobot
    {
        public int directcount { get; set; }
        public int unknowncount { get; set; }
        public int answercount { get; set; }
    }

    /// <summary>
    /// 评价报表的一行（evaluatereportitem 表）
    /// </summary>
    public class EvaluateReportItem
    {
        public string begintime { get; set; }
        public string endtime { get; set; }
        public long evaluateid { get; set; }
        public int dialoguenum { get; set; }
    }
}
