// Hidden-value lookup JsInterRedObject.3.cs/.4.cs call (ModuleRegistry.ModuleLocator), written like Code/HiddenStrings.cs: each answers a placeholder.
namespace ModuleRegistry
{
    public static class ModuleLocator
    {
        public static string GetSessionId() { return "#GetSessionId"; }
        public static string GetSessionToken() { return "#GetSessionToken"; }
        public static string GetUserName() { return "#GetUserName"; }
        public static string HFZi64sC61() { return "#HFZi64sC61"; }
        public static string MxyiT3bO6y() { return "#MxyiT3bO6y"; }
    }
}
