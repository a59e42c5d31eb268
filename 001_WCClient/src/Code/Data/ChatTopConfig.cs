namespace WCClient.Code.Data
{
    /// <summary>Parameter names shared by the data classes' SQL.</summary>
    public static class BaseConfig
    {
        public const string parameter_visitorid = "@visitorid";
        public const string parameter_istop = "@istop";
        public const string parameter_settime = "@settime";
        public const string parameter_operatorid = "@operatorid";
    }

    /// <summary>SQL of the pinned chats (table CHATTOP in WCClient.sql).</summary>
    public static class ChatTopConfig
    {
        public const string insertSet = "INSERT OR REPLACE INTO CHATTOP(visitorid,istop,settime,operatorid) VALUES(@visitorid,@istop,@settime,@operatorid)";
        public const string RemoveItem = "DELETE FROM CHATTOP WHERE visitorid=@visitorid";
        public const string getItem = "SELECT visitorid,istop,settime,operatorid FROM CHATTOP WHERE visitorid=@visitorid";
        public const string getItemTable = "SELECT visitorid,istop,settime,operatorid FROM CHATTOP ORDER BY settime DESC LIMIT ";
    }
}
