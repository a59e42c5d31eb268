/*
 * Declares the callback signatures for setting updates, data sync success and failure, unread and
 * untreated counts, visitor chat selection, network errors and history sync progress. Handlers
 * take plain values such as counts, ids, a percent and messages, or a sender with event args.
 */
namespace WCClient.Code
{
    public delegate void SettingUpdateHandler(string name, object value);
    public delegate void OnSynchDataSuccessHandler(object sender, SynchDataSuccessEventArgs e);
    public delegate void OnSynchDataErrorHandler(object sender, SynchDataErrorEventArgs e);
    public delegate void IgnoreAllUnreadHandler();
    public delegate void UntreatedNotifyHandler(int count1,int count2);
    public delegate void UnreadNotifyHandler(int count);
    public delegate void SelectVisitorChatHandler(string visitorid);
    public delegate void NetworkErrorHandler(int count, string msg);
    public delegate void HistorySyncCompletedHandler();
    public delegate void HistorySyncFailHandler(object data);
    public delegate void HistorySyncCanceledHandler();
    public delegate void HistorySyncProgressHandler(int percent, string data);
    public delegate void SynchCompletedHandler();
}
