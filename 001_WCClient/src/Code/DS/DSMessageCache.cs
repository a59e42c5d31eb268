namespace WCClient.Code.DS {
    
    
    public partial class DSMessageCache
    {
    }
}
