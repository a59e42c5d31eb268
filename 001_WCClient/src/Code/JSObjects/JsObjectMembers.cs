using WCClient.Code.Models;

namespace WCClient.Code.JSObjects
{
    // Members the built copies use and no copy declares (written from their callers).

    /// <summary>Language tag of a setting; every caller asks for the language-neutral one.</summary>
    public enum EnumLng
    {
        none
    }

    /// <summary>Start-up hook the obfuscated copies call before their first use; nothing to start here.</summary>
    internal static class InitHost
    {
        internal static class InitRunner
        {
            internal static void Initialize() { }
        }
    }

    /// <summary>Server paths of the material calls.</summary>
    public static class WOSUrls
    {
        public static string WOS_WeChat { get { return Config.WeChatHost + "/"; } }
    }

    /// <summary>Keys of the material page's arguments.</summary>
    public static class CommonString
    {
        public const string xtype = "xtype";
    }

    /// <summary>Texts the CRM page shows; the code hides them, so each answers a placeholder.</summary>
    internal static class ConfigStore
    {
        internal static class ConfigAccess
        {
            internal static object GetExportFileName() { return "#ExportFileName"; }
            internal static object GetSaveSuccessText() { return "#SaveSuccessText"; }
            internal static object GetUpdateSuccessText() { return "#UpdateSuccessText"; }
            internal static object GetLoadFailedText() { return "#LoadFailedText"; }
        }
    }

    /// <summary>Keeps a customer card the CRM page loaded or saved in the local CRM cache.</summary>
    internal static class CustomDataAccess
    {
        internal static void PushCardData(CustomItem visitor)
        {
            CRMCacheManager.AddCacheModel<CustomItem>(visitor);
        }
    }

    /// <summary>Keys of the main window's page arguments.</summary>
    public static class MainName
    {
        public const string PROP_EVALUATIONID = "evaluateid";
        public const string PARAMS_SESSIONID = "sessionid";
    }
}

namespace WCClient.Code.Models
{
    /// <summary>One group of the page's session list (JsMainRightObject reads id and tags).</summary>
    public class SessionGroup
    {
        public string id { get; set; }
        public string tags { get; set; }
    }
}
