using System.IO;
using WCClient.Code.Common;
using WCClient.Code.Models;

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

    /// <summary>
    /// The saves of the downloaded history, edit, operator and reply logs that SynchHistoryData calls.
    /// Their bodies stand only in HistoryData.2/.3/.4, which cannot compile: they call helpers that no file
    /// defines (not built, see README); so here nothing is kept and the save reports failure.
    /// </summary>
    public partial class HistoryData
    {
        public bool SaveHistoryData(Stream ms, HistorySynMarkItem mark, bool zip = false) { return NotKept("SaveHistoryData"); }
        public bool SaveEditLogData(Stream ms, HistorySynMarkItem mark) { return NotKept("SaveEditLogData"); }
        public bool SaveOperatorLogData(Stream ms, HistorySynMarkItem mark) { return NotKept("SaveOperatorLogData"); }
        public bool SaveReplyLogData(Stream ms, HistorySynMarkItem mark) { return NotKept("SaveReplyLogData"); }

        private static bool NotKept(string name)
        {
            LogHelper.Log(name + ": blocked by hidden strings, nothing kept");
            return false;
        }
    }
}
