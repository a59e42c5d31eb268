using System.Linq;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Code.JSObjects
{
    public partial class JsMainDialogueObject
    {
        // Hidden-string accessors only JsMainDialogueObject.5 calls (the dialogs' filters and titles); like
        // the other DialogProvider.AccountService members each answers a placeholder made from its name.
        private static class DialogProvider
        {
            internal static class AccountService
            {
                internal static object GetAppContext() { return "#GetAppContext"; }
                internal static object GetHostContext() { return "#GetHostContext"; }
                internal static object GetSettingsProvider() { return "#GetSettingsProvider"; }
                internal static object GetDataStore() { return "#GetDataStore"; }
                internal static object GetCacheService() { return "#GetCacheService"; }
                internal static object GetGlobalState() { return "#GetGlobalState"; }
                internal static object GetServiceHost() { return "#GetServiceHost"; }
                internal static object GetAppCache() { return "#GetAppCache"; }
            }
        }
    }
}

namespace WCClient.Code.WeiXin.Services
{
    // Members of the WeChat-web model that JsMainDialogueObject.5's helpers name, written from those callers
    // (see WeChatSession.Gaps.cs: no WeChat-web account is ever online here, so no context or service exists).

    /// <summary>offline is 0, so an unset status reads as offline (values as Services/WXService.cs).</summary>
    public enum ChatStatus
    {
        offline = 0,
        online = 1
    }

    public partial class ChatContext
    {
        public ChatStatus Status { get; set; }

        public WXUser GetContactInAll(string userName)
        {
            return Talker.FirstOrDefault(u => u.UserName == userName);
        }
    }

    public static partial class GlobalContext
    {
        public static ChatContext GetChatContext(string userName)
        {
            return GetAllOnlineChatContexts().FirstOrDefault(c => c.GetContactInAll(userName) != null);
        }
    }

    /// <summary>A signed-in account's WeChat-web service; none is ever started here.</summary>
    public partial class ChatService
    {
        public string GetMediaURL(string msgId, string type, string userName)
        {
            return null;
        }
    }

    public static class GlobalService
    {
        public static object GetService(string userName)
        {
            return null;
        }
    }
}

namespace WCClient.Code.WeiXin
{
    public partial class WeiXinApp
    {
        private static readonly WeiXinApp instance = new WeiXinApp();

        public static WeiXinApp Instance
        {
            get { return instance; }
        }
    }
}
