// Gaps: the few members of the WeChat-web object model (WXUser, ChatContext, GlobalContext) that the built
// frmMain copies call (frmMain.SessionActions SaveWeChatCustomInfo, frmMain.ComponentsAndSync RefreshOnlineSessions), written from those
// callers only. The repo's own WXUser/ChatContext/ChatService files cannot be built (their helpers are defined
// nowhere). The contexts are the accounts signed in to WeChat web, an outside service nothing here reaches, so
// the list of online contexts is empty.
using System.Collections.Generic;
using System.Linq;
using WCClient.Code.WeiXin.Models;

namespace WCClient.Code.WeiXin.Models
{
    public partial class ChatWXUser
    {
        public string UserName { get; set; }
        public string UserKey { get; set; }
        public long UpdateTime { get; set; }
        public bool IsMp { get; set; }
    }

    public partial class WXUser : ChatWXUser
    {
        public long Seq { get; set; }
        public object Clone()
        {
            return this.MemberwiseClone();
        }
    }

    public class HongBao { }

    public class WechatBasedSearchLbsResult { }
}

namespace WCClient.Code.WeiXin.Services
{
    public partial class ChatContext
    {
        public string Referer { get; set; }
        public List<WXUser> Talker { get; } = new List<WXUser>();

        public List<object> GetLatestContacts()
        {
            return Talker.Cast<object>().ToList();
        }
    }

    public static partial class GlobalContext
    {
        static readonly List<ChatContext> OnlineChatContexts = new List<ChatContext>();

        public static List<ChatContext> GetAllOnlineChatContexts()
        {
            return OnlineChatContexts.ToList();
        }
    }

    public static partial class WeiXinHelper
    {
        public static ChatContext FindChatContext(string referer)
        {
            return GlobalContext.GetAllOnlineChatContexts().FirstOrDefault(c => c.Referer == referer);
        }
    }
}

namespace WCClient.Code.WeiXin.Services
{
    // Members that JsMainDialogueObject.ScriptHelpers's helpers name, written from those callers: no WeChat-web account
    // is ever online here, so no context or service exists. ChatStatus is Services/WXService.cs's.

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
