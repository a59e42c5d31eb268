/*
 * Declares the OnTelsaRen callback signatures for login success and failure, logout, sent,
 * received and send-result messages, chat and chat list updates, contact updates, going offline
 * and data sync. Most carry a uin string alongside the payload. The chat update handler gives act
 * a default of 0, so a direct invocation may omit it.
 */
using WCClient.Code.WeiXin.Models;

namespace WCClient.Code.WeiXin
{
    public delegate void OnTelsaRenLoginSuccessHandler();
    public delegate void OnTelsaRenLoginFailHandler(string err);
    public delegate void OnTelsaRenLogoutHandler(string msg);
    public delegate void OnTelsaRenMsgRecvedEventHandler(WXMsg msg, string uin);
    public delegate void OnTelsaRenMsgSentEventHandler(WXMsg msg, string uin);
    public delegate void OnTelsaRenMsgSentResultEventHandler(WXMsg msg, int status, string uin);
    public delegate void OnTelsaRenChatUpdateEventHandler(string uin, WXUser user, int act = 0);
    public delegate void OnTelsaRenChatListUpdateHandler(string uin);
    public delegate void OnTelsaRenWXOfflineHandler(string uin);
    public delegate void OnTelsaRenWXSyncEventHandler(string uin, WXMsg msg);
    public delegate void OnTelsaRenSynchDataSuccessHandler(object sender, SynchDataSuccessEventArgs e);
    public delegate void OnTelsaRenSynchDataErrorHandler(object sender, SynchDataErrorEventArgs e);
    public delegate void OnTelsaRenContactUpdateHandler(string uin);
}
