using System;

namespace WCClient.Code.Common
{
    /// <summary>Kinds of the lists kept by name in the setting cache.</summary>
    public enum EntityType
    {
        Activity
    }

    /// <summary>Texts of the pages' progress and result messages: no language files ship, so each answers its name.</summary>
    public static class LangHelper
    {
        public static string GetSearchingText() { return "GetSearchingText"; }
        public static string GetLoadingText() { return "GetLoadingText"; }
        public static string LoadFailText() { return "LoadFailText"; }
        public static string SaveSuccessText() { return "SaveSuccessText"; }
        public static string SaveFailText() { return "SaveFailText"; }
    }

    public static class TipsHelper
    {
        public static string GetSearchRangeTip() { return "GetSearchRangeTip"; }
    }

    /// <summary>Window texts by key: no language files ship, so the key answers.</summary>
    public static class LanguageHelper
    {
        public static string GetText(string key) { return key; }
    }
}
