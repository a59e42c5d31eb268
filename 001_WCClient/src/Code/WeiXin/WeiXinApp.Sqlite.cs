namespace WCClient.Code.WeiXin
{
    public partial class WeiXinApp
    {
        /// <summary>
        /// Written from its callers (CacheMsgManage): the connection string of a message cache file, in the form
        /// BaseData.GetSQLiteConnectionString uses.
        /// </summary>
        public static string GetSQLiteConnectionString(string sqlitePath)
        {
            return "Data Source=" + sqlitePath + ";Default Timeout=60000;SyncMode=Off;Pooling=true";
        }
    }
}
