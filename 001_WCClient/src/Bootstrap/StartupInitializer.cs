namespace Bootstrap
{
    /// <summary>
    /// Written from its callers (SystemMenuHelper, BrowserBridge2, CaptureImageTool): the module start-up call
    /// they make before their own work. Nothing is left to prepare here, so it does nothing.
    /// </summary>
    internal static class StartupInitializer
    {
        internal static void Initialize()
        {
        }
    }
}
