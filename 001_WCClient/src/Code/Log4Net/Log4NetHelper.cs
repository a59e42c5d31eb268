// Written from its caller JsFastReplyObject.cs (Log4NetHelper.Error): the log helper of the namespace it names, handing on to LogHelper.
using WCClient.Code.Common;

namespace WCClient.Code.Log4Net
{
    public static class Log4NetHelper
    {
        public static void Error(string text)
        {
            LogHelper.Log(text);
        }
    }
}
