using System;

namespace WCClient.Code.Common
{
    /// <summary>
    /// The client's callers name LogHelper in this namespace; the logger itself is the screenshot
    /// program's (002_ScreenShot/src/Code/LogHelper.cs, compiled into the client too), whose static
    /// Log methods this class inherits. WriteLog, SaveErrorLog and LogText are the names other
    /// copies call the same one-line log by.
    /// </summary>
    public class LogHelper : ScreenShot.Code.LogHelper
    {
        public static void Error(string message, Exception ex)
        {
            Log(message + ex);
        }

        public static void Error(string message)
        {
            Log(message);
        }

        public static void WriteLog(string message)
        {
            Log(message);
        }

        public static void SaveErrorLog(string message)
        {
            Log(message);
        }

        public static void LogText(string message)
        {
            Log(message);
        }
    }
}
