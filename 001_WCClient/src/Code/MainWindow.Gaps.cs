// Gaps: names only the built frmMain copies (frmMain.SessionActions, frmMain.ShowWindows) use and no file defines, written from those
// callers. The server actions go the program's own way (Config.ServerURL + /WebService.asmx/WCProcess, as the undo
// and evaluate requests in frmMain.EvaluationClosures do), with the action name and values the caller passes.
using System.Collections.Generic;

namespace WCClient.Code
{
    /// <summary>Session states as frmMain.SessionActions names them, on the values of EnumSessionStatus.</summary>
    public enum SessionStatus
    {
        排队中 = (int)EnumSessionStatus.waiting,
        对话中 = (int)EnumSessionStatus.chatting,
        已完成 = (int)EnumSessionStatus.completed
    }

    /// <summary>
    /// The session and tag caches are DataTables (SessionCacheManager/SettingCacheManager), so a key is the row filter
    /// on the visitor: KEY + visitorid + CacheFileExt reads "visitorid = '...'".
    /// </summary>
    public static class CacheConfig
    {
        public const string SessionItemCacheKey = "visitorid = '";
        public const string UserTagCacheKey = "visitorid = '";
        public const string CacheFileExt = "'";
        public const string StatusCode = "errcode";
        public const string Data = "data";
    }

    public static class FormControlName
    {
        public const string chatwechatmobile = "chatwechatmobile";
    }

    public static class NetworkService
    {
        public static string AcceptTransferChat(string sessionids)
        {
            return Process("AcceptTransferChat", new Dictionary<string, string> { { "sessionids", sessionids } });
        }

        public static string RejectTransferChat(string sessionids)
        {
            return Process("RejectTransferChat", new Dictionary<string, string> { { "sessionids", sessionids } });
        }

        internal static string Process(string tag, Dictionary<string, string> value)
        {
            var url = Config.ServerURL + "/WebService.asmx/WCProcess?tag=" + tag + "&accountid=" + Config.AccountID;
            return RequestCommon.HttpGetData(url, tag, value);
        }
    }

    public static class SessionHelper
    {
        public static string SetVisitorBlack(System.Windows.Forms.Form owner, string visitorid, int expirekind)
        {
            return NetworkService.Process("SetVisitorBlack", new Dictionary<string, string> { { "visitorid", visitorid }, { "expirekind", expirekind.ToString() } });
        }
    }
}
