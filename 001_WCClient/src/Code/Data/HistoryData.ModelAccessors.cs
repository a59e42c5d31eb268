/*
 * Gives code that holds values typed as object a way to read and write fields on the overview,
 * statistics, channel, message, track and session models, and to use string, JSON, SQLite and
 * config helpers. Each accessor casts its argument to one fixed type and then touches one field or
 * calls one library member. A value of another type throws InvalidCastException. A null item
 * throws when its field is reached. The helpers keep no state of their own; the only outside value
 * read is Config.UploadURL.
 */
using System;
using System.Data.SQLite;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// Each overview setter writes its value as given, with no range check, so a negative or
        /// inflated count is stored unchanged.
        /// </summary>
        internal static void SetOverviewPageCount(object item, int value) => ((WCClient.Code.Models.OverviewItem)item).pagecount = value;

        internal static void SetOverviewChatCount(object item, int value) => ((WCClient.Code.Models.OverviewItem)item).chatcount = value;

        internal static int GetOverviewVisitCount(object item) => ((WCClient.Code.Models.OverviewItem)item).visitcount;

        internal static int GetOverviewChatCount(object item) => ((WCClient.Code.Models.OverviewItem)item).chatcount;

        /// <summary>
        /// Null or non-numeric input is handled however CheckData.Check_Double handles it; this
        /// wrapper only forwards the value.
        /// </summary>
        internal static double GetCheckedDouble(object value) {
            return WCClient.Code.Common.CheckData.Check_Double(value);
        }

        /// <summary>
        /// The (string) cast lets null through and stores it. A boxed number or any other
        /// non-string throws InvalidCastException instead of being formatted, so callers must build
        /// the rate text first.
        /// </summary>
        internal static void SetOverviewChatRate(object item, object value) => ((WCClient.Code.Models.OverviewItem)item).chatrate = (string)value;

        internal static void SetOverviewValidChat(object item, int value) => ((WCClient.Code.Models.OverviewItem)item).validchat = value;

        internal static int GetOverviewValidChat(object item) => ((WCClient.Code.Models.OverviewItem)item).validchat;

        internal static void SetOverviewValidRate(object item, object value) => ((WCClient.Code.Models.OverviewItem)item).validrate = (string)value;

        internal static void SetOverviewMsgCount(object item, int value) => ((WCClient.Code.Models.OverviewItem)item).msgcount = value;

        /// <summary>
        /// The averages are stored as double exactly as passed, so the caller does any division and
        /// rounding beforehand.
        /// </summary>
        internal static void SetOverviewAvgReportTime(object item, double value) => ((WCClient.Code.Models.OverviewItem)item).avgrptime = value;

        internal static void SetOverviewAvgSpan(object item, double value) => ((WCClient.Code.Models.OverviewItem)item).avgspan = value;

        /// <summary>
        /// The statistics accessors mirror the overview ones field for field but cast to
        /// StatisticsItem, so passing an OverviewItem here throws.
        /// </summary>
        internal static void SetStatisticsVisitorCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).visitorcount = value;

        internal static int GetStatisticsVisitorCount(object item) => ((WCClient.Code.Models.StatisticsItem)item).visitorcount;

        internal static void SetStatisticsVisitCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).visitcount = value;

        internal static void SetStatisticsPageCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).pagecount = value;

        internal static int GetStatisticsVisitCount(object item) => ((WCClient.Code.Models.StatisticsItem)item).visitcount;

        internal static int GetStatisticsPageCount(object item) => ((WCClient.Code.Models.StatisticsItem)item).pagecount;

        internal static void SetStatisticsAvgPageCount(object item, double value) => ((WCClient.Code.Models.StatisticsItem)item).avgpagecount = value;

        internal static void SetStatisticsChatCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).chatcount = value;

        internal static void SetStatisticsValidChat(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).validchat = value;

        internal static int GetStatisticsChatCount(object item) => ((WCClient.Code.Models.StatisticsItem)item).chatcount;

        internal static void SetStatisticsChatRate(object item, object value) => ((WCClient.Code.Models.StatisticsItem)item).chatrate = (string)value;

        internal static int GetStatisticsValidChat(object item) => ((WCClient.Code.Models.StatisticsItem)item).validchat;

        internal static void SetStatisticsValidRate(object item, object value) => ((WCClient.Code.Models.StatisticsItem)item).validrate = (string)value;

        internal static void SetStatisticsMsgCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).msgcount = value;

        /// <summary>
        /// The score fields take plain ints. Nothing here requires good, general and bad to add up
        /// to the score count.
        /// </summary>
        internal static void SetStatisticsScoreCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).scorecount = value;

        internal static int GetStatisticsScoreCount(object item) => ((WCClient.Code.Models.StatisticsItem)item).scorecount;

        internal static void SetStatisticsScoreGood(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).scoregood = value;

        internal static void SetStatisticsScoreGeneral(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).scoregeneral = value;

        internal static void SetStatisticsScoreBad(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).scorebad = value;

        internal static int GetStatisticsScoreGood(object item) => ((WCClient.Code.Models.StatisticsItem)item).scoregood;

        internal static int GetStatisticsScoreGeneral(object item) => ((WCClient.Code.Models.StatisticsItem)item).scoregeneral;

        internal static int GetStatisticsScoreBad(object item) => ((WCClient.Code.Models.StatisticsItem)item).scorebad;

        /// <summary>
        /// As with the other rate setters, only a string or null is accepted.
        /// </summary>
        internal static void SetStatisticsScoreRate(object item, object value) => ((WCClient.Code.Models.StatisticsItem)item).scorerate = (string)value;

        internal static void SetStatisticsInvalidCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).invalidcount = value;

        internal static void SetStatisticsGeneralCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).generalcount = value;

        internal static void SetStatisticsGoodCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).goodcount = value;

        internal static void SetStatisticsBestCount(object item, int value) => ((WCClient.Code.Models.StatisticsItem)item).bestcount = value;

        /// <summary>
        /// The channel accessors cast to StatisticsChannelItem and cover visits, pages and chats,
        /// with no score fields.
        /// </summary>
        internal static void SetChannelVisitorCount(object item, int value) => ((WCClient.Code.Models.StatisticsChannelItem)item).visitorcount = value;

        internal static int GetChannelVisitorCount(object item) => ((WCClient.Code.Models.StatisticsChannelItem)item).visitorcount;

        internal static void SetChannelVisitCount(object item, int value) => ((WCClient.Code.Models.StatisticsChannelItem)item).visitcount = value;

        internal static void SetChannelPageCount(object item, int value) => ((WCClient.Code.Models.StatisticsChannelItem)item).pagecount = value;

        internal static void SetChannelChatCount(object item, int value) => ((WCClient.Code.Models.StatisticsChannelItem)item).chatcount = value;

        internal static void SetChannelValidChat(object item, int value) => ((WCClient.Code.Models.StatisticsChannelItem)item).validchat = value;

        internal static int GetChannelVisitCount(object item) => ((WCClient.Code.Models.StatisticsChannelItem)item).visitcount;

        internal static int GetChannelChatCount(object item) => ((WCClient.Code.Models.StatisticsChannelItem)item).chatcount;

        internal static void SetChannelChatRate(object item, object value) => ((WCClient.Code.Models.StatisticsChannelItem)item).chatrate = (string)value;

        internal static int GetChannelValidChat(object item) => ((WCClient.Code.Models.StatisticsChannelItem)item).validchat;

        internal static void SetChannelValidRate(object item, object value) => ((WCClient.Code.Models.StatisticsChannelItem)item).validrate = (string)value;

        internal static void SetChannelMsgCount(object item, int value) => ((WCClient.Code.Models.StatisticsChannelItem)item).msgcount = value;

        /// <summary>
        /// The cast to object[] also accepts a string[] through array covariance. Null elements add
        /// nothing, so {"a", null, 3} gives "a3".
        /// </summary>
        internal static object ConcatObjects(object values) {
            return string.Concat((object[])values);
        }

        /// <summary>
        /// A null argument counts as an empty string, so ("x", null, "y") gives "xy".
        /// </summary>
        internal static object ConcatThree(object first, object second, object third) {
            return string.Concat(first, second, third);
        }

        /// <summary>
        /// The TmpMessageItem readers return the raw field values. The content and other fields
        /// come back untyped, so callers cast them again.
        /// </summary>
        internal static int GetMessageContentType2(object message) => ((WCClient.Code.Models.TmpMessageItem)message).contenttype;

        internal static object GetMessageContent2(object message) => ((WCClient.Code.Models.TmpMessageItem)message).content;

        /// <summary>
        /// IndexOf(string) compares using the current culture. It returns -1 when the value is
        /// absent and 0 when the value is empty, and a null value throws ArgumentNullException.
        /// </summary>
        internal static int IndexOfSubstring(object text, object value) => ((string)text).IndexOf((string)value);

        /// <summary>
        /// Reads the static Config.UploadURL at call time, so a later change to it shows up in the
        /// next call.
        /// </summary>
        internal static object GetUploadUrl() {
            return Config.UploadURL;
        }

        internal static object GetMessageOther2(object message) => ((WCClient.Code.Models.TmpMessageItem)message).other;

        /// <summary>
        /// A null string throws ArgumentNullException, non-numeric text throws FormatException, and
        /// a value outside the long range throws OverflowException. For example, "2048" yields
        /// 2048.
        /// </summary>
        internal static long ParseLong(object text) {
            return long.Parse((string)text);
        }

        /// <summary>
        /// How the byte count becomes display text is decided entirely by FileHelper.CountSize.
        /// </summary>
        internal static object FormatFileSize(long Size) {
            return WCClient.Code.Common.FileHelper.CountSize(Size);
        }

        /// <summary>
        /// Unlike ConcatObjects, this needs a real string[]; an object[] holding strings throws
        /// InvalidCastException.
        /// </summary>
        internal static object ConcatStrings(object values) {
            return string.Concat((string[])values);
        }

        /// <summary>
        /// Counts only direct children: the properties of a JObject or the elements of a JArray,
        /// not nested tokens.
        /// </summary>
        internal static int GetJsonCount(object container) => ((Newtonsoft.Json.Linq.JContainer)container).Count;

        /// <summary>
        /// An index outside 0 to Count-1 throws ArgumentOutOfRangeException rather than returning
        /// null.
        /// </summary>
        internal static object GetJsonArrayItem(object array, int index) => ((Newtonsoft.Json.Linq.JArray)array)[index];

        /// <summary>
        /// The key's meaning depends on the token's runtime type: a JObject looks it up as a
        /// property name and a JArray as an index.
        /// </summary>
        internal static object GetJsonTokenItem(object token, object key) => ((Newtonsoft.Json.Linq.JToken)token)[key];

        internal static object GetMessageId2(object message) => ((WCClient.Code.Models.TmpMessageItem)message).msgid;

        /// <summary>
        /// A missing property returns null rather than throwing, so callers must check the result
        /// before reading further.
        /// </summary>
        internal static object GetJsonObjectValue(object json, object propertyName) => ((Newtonsoft.Json.Linq.JObject)json)[(string)propertyName];

        /// <summary>
        /// Any null or non-string handling is left to CheckData.Check_String.
        /// </summary>
        internal static object GetCheckedString(object value) {
            return WCClient.Code.Common.CheckData.Check_String(value);
        }

        /// <summary>
        /// A null text throws, so callers pass strings that are already checked.
        /// </summary>
        internal static int GetStringLength(object text) => ((string)text).Length;

        /// <summary>
        /// startIndex plus length must not exceed the text's length. For example, ("abcdef", 2, 3)
        /// gives "cde", while ("abc", 2, 3) throws ArgumentOutOfRangeException.
        /// </summary>
        internal static object GetSubstring(object text, int startIndex, int length) => ((string)text).Substring(startIndex, length);

        /// <summary>
        /// The SQL text goes to SQLiteHelper.Select unchanged, and the result comes back boxed as
        /// object for the caller to cast.
        /// </summary>
        internal static object SelectByQuery(object helper, object sql) => ((System.Data.SQLite.SQLiteHelper)helper).Select((string)sql);

        internal static object GetPageReferrer(object track) => ((WCClient.Code.Models.HTrackItem)track).pagerefer;

        /// <summary>
        /// pid is read as a long, so callers compare it without conversion.
        /// </summary>
        internal static long GetHTrackPid(object track) => ((WCClient.Code.Models.HTrackItem)track).pid;

        /// <summary>
        /// As with ConcatThree, null parts become empty, so (null, 5) gives "5".
        /// </summary>
        internal static object ConcatPair(object first, object second) {
            return string.Concat(first, second);
        }

        internal static object GetSessionIp(object session) => ((WCClient.Code.Models.HSessionItem)session).ip;

        /// <summary>
        /// Debug.WriteLine is conditional on the DEBUG symbol, so in builds without it this call
        /// produces no output.
        /// </summary>
        internal static void WriteDebugLine(object message) {
            System.Diagnostics.Debug.WriteLine((string)message);
        }
    }
}
