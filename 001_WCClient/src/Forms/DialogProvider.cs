/// <summary>
/// Hidden-string lookup for the dialogs' texts and file filters: the code hides these strings,
/// so each member answers a placeholder made from its name.
/// </summary>
internal static class DialogProvider
{
    internal static class AccountService
    {
        internal const string COMMON_ADD_AVATAR_BIG = "#COMMON_ADD_AVATAR_BIG";
        internal const string COMMON_ADD_JS_error = "#COMMON_ADD_JS_error";
        internal const string COMMON_STAFF_AVATAR_DLGTP = "#COMMON_STAFF_AVATAR_DLGTP";

        internal static object GetConfirmTitle() { return "#GetConfirmTitle"; }
        internal static object GetExportFilter() { return "#GetExportFilter"; }
        internal static object GetFileFilter() { return "#GetFileFilter"; }
        internal static object GetAccountInfo() { return "#GetAccountInfo"; }
        internal static object GetTokenValue() { return "#GetTokenValue"; }
        internal static object ujgwhHdRMF() { return "#ujgwhHdRMF"; }
        internal static string GetImageFilter() { return "#GetImageFilter"; }
        internal static string GetImageTooLargeMessage() { return "#GetImageTooLargeMessage"; }
        internal static object GetPermissionDeniedText() { return "#GetPermissionDeniedText"; }
        internal static string GetSessionValue() { return "#GetSessionValue"; }
        internal static object MPp3VL9yfA() { return "#MPp3VL9yfA"; }
        internal static object TLT39yrq4c() { return "#TLT39yrq4c"; }
        internal static object YoV3WIorUi() { return "#YoV3WIorUi"; }
        internal static string b3k3vZRVvx() { return "#b3k3vZRVvx"; }
        internal static object i9l3uj7JW5() { return "#i9l3uj7JW5"; }
        internal static object iY33z4JygE() { return "#iY33z4JygE"; }
        internal static object KsDwFPGer6() { return "#KsDwFPGer6"; }
        internal static object n3U3de6xQ1() { return "#n3U3de6xQ1"; }
        internal static object GetAppContext() { return "#GetAppContext"; }
        internal static object GetHostContext() { return "#GetHostContext"; }
        internal static object GetSettingsProvider() { return "#GetSettingsProvider"; }
        internal static object GetDataStore() { return "#GetDataStore"; }
        internal static object GetCacheService() { return "#GetCacheService"; }
        internal static object GetGlobalState() { return "#GetGlobalState"; }
        internal static object GetServiceHost() { return "#GetServiceHost"; }
        internal static object GetAppCache() { return "#GetAppCache"; }
        internal static object GetSharedContextValue() { return "#GetSharedContextValue"; }
        internal static object GetSharedState() { return "#GetSharedState"; }
    }
}
