namespace WCClient.Code.WeiXin.Models
{
    /// <summary>
    /// Written from its callers (WXMsg.RecommendInfo, GlobalHelper): the recommended contact of a card message.
    /// </summary>
    public class RecommendMsg
    {
        public string NickName { get; set; }
    }
}
