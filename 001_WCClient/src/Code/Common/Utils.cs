namespace WCClient.Code.Common
{
    public class Utils
    {
        public static string sprintf(string format, params object[] args)
        {
            return string.Format(format, args);
        }

        // frmMain.2.6's name for the one-line log (UpdateUserStatusDate, in frmMain.Joined.cs).
        public static void WriteFormiumLog(string message)
        {
            LogHelper.Log(message);
        }
    }
}
