namespace WCClient.Code.Service.System
{
    /// <summary>
    /// HMessageData 记录日志用到的提示文字
    /// </summary>
    public static class IoResource
    {
        public const string NullSQLiteConnectionString = "==sqlite数据库连接字符串为空==";
    }
}
