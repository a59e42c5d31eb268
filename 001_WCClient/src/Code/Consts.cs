using Newtonsoft.Json.Converters;

namespace WCClient.Code
{
    /// <summary>
    /// Names shared by the windows and their pages. No list of their values ships: each name
    /// answers itself.
    /// </summary>
    public static class Consts
    {
        /// <summary>Dates in the JSON handed to the pages.</summary>
        public static readonly IsoDateTimeConverter DateTimeConverter = new IsoDateTimeConverter { DateTimeFormat = "yyyy-MM-dd HH:mm:ss" };

        public const string Count = "Count";
        public const string Data = "Data";
        public const string Error = "Error";
        public const string False = "False";
        public const string List = "List";
        public const string Result = "Result";
        public const string SearchType = "SearchType";
        public const string Session = "Session";
        public const string Total = "Total";
        public const string Type = "Type";
        public const string JSCBGetHistoryRecord = "JSCBGetHistoryRecord";
        public const string JSCBRequest = "JSCBRequest";
        public const string JSGetHistoryRecord = "JSGetHistoryRecord";
        public const string JSRequest = "JSRequest";
        public const string f_Sessions_OperatorID = "f_Sessions_OperatorID";
    }
}
