namespace WCClient.Code.Common
{
    public class Utils
    {
        public static string sprintf(string format, params object[] args)
        {
            return string.Format(format, args);
        }
    }
}
