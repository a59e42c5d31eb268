namespace WCClient.Code.Data
{
    /// <summary>
    /// 表名（HistoryData.cs 的同步标记查询用到）
    /// </summary>
    public static class TableName
    {
        public const string HISTORY_SYN_MARK = "HistorySynMark";
    }

    /// <summary>
    /// HistorySynMark 表的列名
    /// </summary>
    public static class HistorySynMarkColumn
    {
        public const string DateMarker = "DateMarker";
    }
}
