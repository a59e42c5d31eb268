namespace WCClient.Code.Models
{
    /// <summary>
    /// 统计数字（访问、对话、评价等）
    /// </summary>
    public partial class StatisticsItem
    {
        public int visitcount { get; set; }
        public int chatcount { get; set; }
        public int visitorcount { get; set; }
        public int pagecount { get; set; }
        public int scorecount { get; set; }
        public int scoregood { get; set; }
        public int scoregeneral { get; set; }
        public int scorebad { get; set; }
        public int validchat { get; set; }
        public int msgcount { get; set; }
        public int invalidcount { get; set; }
        public int generalcount { get; set; }
        public int goodcount { get; set; }
        public int bestcount { get; set; }
        public int jumpcount { get; set; }
        public int customcount { get; set; }
        public int vcount { get; set; }
        public int ocount { get; set; }
        public int ipcount { get; set; }
        public string chatrate { get; set; }
        public string scorerate { get; set; }
        public double avgpagecount { get; set; }
        public string validrate { get; set; }
        public string jumprate { get; set; }
        public string customrate { get; set; }
        public string source { get; set; }
        public string searchkey { get; set; }
        public string operatorname { get; set; }
    }
}
