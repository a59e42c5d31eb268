/*
 * Each static helper in this part of HSessionData does exactly one thing: a cast followed by a
 * single library call, a field read or a field write. Parameters and results are mostly typed as
 * object, so other members of the class can pass values along untyped and leave the casting to
 * these helpers. The helpers fall into three groups: string and Json.NET operations, reads of
 * TmpMessageItem fields, and get/set pairs for VConverItem and StatisticsServiceItem fields. None
 * of them keeps state of its own, so they can be called in any order. Every one is marked
 * NoInlining, so the JIT keeps each as a separate call.
 */
namespace WCClient.Code.Data.History
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Web;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using WCClient.Code.Common;
    using WCClient.Code.Models;

    public partial class HSessionData : BaseData
    {
        /// <summary>
        /// Rounds toward positive infinity: 2.1 gives 3, -2.1 gives -2, and 4.0 stays 4. NaN and
        /// infinities come back unchanged.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double Ceiling(double value)
        {
            return Math.Ceiling(value);
        }

        /// <summary>
        /// Each argument is cast to string, so a non-string argument throws InvalidCastException. A
        /// null argument counts as empty, so ("a", null, "b", null) gives "ab".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatFour(object first, object second, object third, object fourth)
        {
            return string.Concat((string)first, (string)second, (string)third, (string)fourth);
        }

        /// <summary>
        /// Reads the content field. An argument that is not a TmpMessageItem throws
        /// InvalidCastException, and a null item throws NullReferenceException. The other
        /// TmpMessageItem readers below behave the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMessageContent(object item)
        {
            return ((TmpMessageItem)item).content;
        }

        /// <summary>
        /// Turns %XX escapes and '+' back into characters, decoding as UTF-8 by default, so
        /// "a%20b+c" becomes "a b c".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object UrlDecode(object text)
        {
            return HttpUtility.UrlDecode((string)text);
        }

        /// <summary>
        /// No target type is given, so Json.NET returns a JToken tree (a JObject, JArray or JValue)
        /// boxed as object. The JSON helpers below cast that result. Malformed text throws
        /// JsonReaderException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object DeserializeJson(object text)
        {
            return JsonConvert.DeserializeObject((string)text);
        }

        /// <summary>
        /// Returns the key of a single JProperty, for example one met while walking a JObject's
        /// properties.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPropertyName(object property)
        {
            return ((JProperty)property).Name;
        }

        /// <summary>
        /// The value is a JToken, which can itself be a nested JObject or JArray and can then go to
        /// the indexer helpers.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetPropertyValue(object property)
        {
            return ((JProperty)property).Value;
        }

        /// <summary>
        /// Joins a string array with no separator, so {"a","b"} gives "ab". Null elements count as
        /// empty.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatStrings(object parts)
        {
            return string.Concat((string[])parts);
        }

        /// <summary>
        /// Returns false once the enumerator has moved past the last element; Current must not be
        /// read after that.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MoveNext(object enumerator)
        {
            return ((IEnumerator)enumerator).MoveNext();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetContentType(object item)
        {
            return ((TmpMessageItem)item).contenttype;
        }

        /// <summary>
        /// This IndexOf overload is culture-sensitive. It returns the zero-based position, -1 when
        /// value is absent, and 0 when value is empty. For example, ("abc", "c") gives 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int IndexOfText(object text, object value)
        {
            return ((string)text).IndexOf((string)value);
        }

        /// <summary>
        /// Returns Config.UploadURL boxed as object, with no cast or check.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetUploadUrl()
        {
            return Config.UploadURL;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMessageOther(object item)
        {
            return ((TmpMessageItem)item).other;
        }

        /// <summary>
        /// Splits on any of the given characters and keeps empty entries between adjacent
        /// separators: "a,,b" split on ',' gives {"a", "", "b"}.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SplitText(object text, object separators)
        {
            return ((string)text).Split((char[])separators);
        }

        /// <summary>
        /// "42" gives 42. Non-numeric text throws FormatException, a value outside the Int64 range
        /// throws OverflowException, and null throws ArgumentNullException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static long ParseLong(object text)
        {
            return long.Parse((string)text);
        }

        /// <summary>
        /// Passes the long straight to FileHelper.CountSize and returns its result untyped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CountFileSize(long size)
        {
            return FileHelper.CountSize(size);
        }

        /// <summary>
        /// Counts only direct children: properties for a JObject, elements for a JArray. Nested
        /// tokens are not counted.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetContainerCount(object container)
        {
            return ((JContainer)container).Count;
        }

        /// <summary>
        /// The index is zero-based. An index outside 0..Count-1 throws ArgumentOutOfRangeException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetArrayItem(object array, int index)
        {
            return ((JArray)array)[index];
        }

        /// <summary>
        /// The key goes to JToken's object indexer. It must be a string for a JObject or an int for
        /// a JArray; on a plain JValue the indexer throws InvalidOperationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetTokenItem(object token, object key)
        {
            return ((JToken)token)[key];
        }

        /// <summary>
        /// Calls ToString on each element and skips nulls, so {"id=", 5, null} gives "id=5".
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object ConcatObjects(object parts)
        {
            return string.Concat((object[])parts);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetMessageId(object item)
        {
            return ((TmpMessageItem)item).msgid;
        }

        /// <summary>
        /// This string indexer returns null for a missing key instead of throwing, so callers must
        /// handle a null result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetObjectItem(object jsonObject, object key)
        {
            return ((JObject)jsonObject)[(string)key];
        }

        /// <summary>
        /// Forwards the value to CheckData.Check_String unchanged and returns its result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object CheckString(object value)
        {
            return CheckData.Check_String(value);
        }

        /// <summary>
        /// Counts UTF-16 code units, so a character outside the Basic Multilingual Plane counts as
        /// 2.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetTextLength(object text)
        {
            return ((string)text).Length;
        }

        /// <summary>
        /// ("abcdef", 2, 3) gives "cde". If startIndex plus length exceeds the text's Length,
        /// ArgumentOutOfRangeException is thrown.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object SubstringOf(object text, int startIndex, int length)
        {
            return ((string)text).Substring(startIndex, length);
        }

        /// <summary>
        /// The cast is to List&lt;string&gt;, so a list of any other element type throws
        /// InvalidCastException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetListCount(object list)
        {
            return ((List<string>)list).Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static object GetClientData(object item)
        {
            return ((TmpMessageItem)item).clientdata;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMessageType(object item)
        {
            return ((TmpMessageItem)item).msgtype;
        }

        /// <summary>
        /// Writes the field directly with no range check. The other VConverItem setters below do
        /// the same, so any validation has to happen before the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetVisitorCount(object item, int value)
        {
            ((VConverItem)item).visitorcount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetNewDialogue(object item, int value)
        {
            ((VConverItem)item).newdialogue = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetOldDialogue(object item, int value)
        {
            ((VConverItem)item).olddialogue = value;
        }

        /// <summary>
        /// Reads the field back as stored. The value is not recomputed, so it reflects the last
        /// value written through the matching setter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetNewDialogue(object item)
        {
            return ((VConverItem)item).newdialogue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetOldDialogue(object item)
        {
            return ((VConverItem)item).olddialogue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetSumDialogue(object item, int value)
        {
            ((VConverItem)item).sumdialogue = value;
        }

        /// <summary>
        /// Writes chatcount on a StatisticsServiceItem directly. The other StatisticsServiceItem
        /// setters in this file follow the same pattern and throw InvalidCastException for any
        /// other item type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetChatCount(object item, int value)
        {
            ((StatisticsServiceItem)item).chatcount = value;
        }

        /// <summary>
        /// The == operator on strings compares ordinally and is case-sensitive. Two nulls are
        /// equal, but null and "" are not.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool StringEquals(object first, object second)
        {
            return (string)first == (string)second;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetInvalidCount(object item, int value)
        {
            ((StatisticsServiceItem)item).invalidcount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetGeneralCount(object item, int value)
        {
            ((StatisticsServiceItem)item).generalcount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetGoodCount(object item, int value)
        {
            ((StatisticsServiceItem)item).goodcount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetBestCount(object item, int value)
        {
            ((StatisticsServiceItem)item).bestcount = value;
        }

        /// <summary>
        /// Returns the stored chatcount. Nothing here derives it from the other counters.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetChatCount(object item)
        {
            return ((StatisticsServiceItem)item).chatcount;
        }

        /// <summary>
        /// Takes a double and assigns it unchanged, with no rounding; Ceiling above is the only
        /// rounding helper here.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAvgSpan(object item, double value)
        {
            ((StatisticsServiceItem)item).avgspan = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetAvgResponseTime(object item, double value)
        {
            ((StatisticsServiceItem)item).avgrptime = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetResponseTime(object item, int value)
        {
            ((StatisticsServiceItem)item).responsetime = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetResponseTime(object item)
        {
            return ((StatisticsServiceItem)item).responsetime;
        }

        /// <summary>
        /// Forwards the value to CheckData.Check_Double and returns its double result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static double CheckDouble(object value)
        {
            return CheckData.Check_Double(value);
        }

        /// <summary>
        /// Casts the value to string before storing it, so a null value stores null and a
        /// non-string value throws InvalidCastException. The other string-valued setters below
        /// behave the same way.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetResponseRate(object item, object value)
        {
            ((StatisticsServiceItem)item).resprate = (string)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMissChat(object item, int value)
        {
            ((StatisticsServiceItem)item).misschat = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetMissChat(object item)
        {
            return ((StatisticsServiceItem)item).misschat;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMissChatRate(object item, object value)
        {
            ((StatisticsServiceItem)item).misschatrate = (string)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDelayChat(object item, int value)
        {
            ((StatisticsServiceItem)item).delaychat = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetDelayChat(object item)
        {
            return ((StatisticsServiceItem)item).delaychat;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetDelayChatRate(object item, object value)
        {
            ((StatisticsServiceItem)item).delaychatrate = (string)value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetVCount(object item, int value)
        {
            ((StatisticsServiceItem)item).vcount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetOCount(object item, int value)
        {
            ((StatisticsServiceItem)item).ocount = value;
        }

        /// <summary>
        /// The VCount and OCount getters return the stored fields as they are, with no relation
        /// enforced between them.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetVCount(object item)
        {
            return ((StatisticsServiceItem)item).vcount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetOCount(object item)
        {
            return ((StatisticsServiceItem)item).ocount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetMessageCount(object item, int value)
        {
            ((StatisticsServiceItem)item).msgcount = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetScoreCount(object item, int value)
        {
            ((StatisticsServiceItem)item).scorecount = value;
        }

        /// <summary>
        /// Returns the stored scorecount. The separate scoregood, scoregeneral and scorebad fields
        /// are not summed or checked against it.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetScoreCount(object item)
        {
            return ((StatisticsServiceItem)item).scorecount;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetScoreGood(object item, int value)
        {
            ((StatisticsServiceItem)item).scoregood = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetScoreGeneral(object item, int value)
        {
            ((StatisticsServiceItem)item).scoregeneral = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetScoreBad(object item, int value)
        {
            ((StatisticsServiceItem)item).scorebad = value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetScoreGood(object item)
        {
            return ((StatisticsServiceItem)item).scoregood;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetScoreGeneral(object item)
        {
            return ((StatisticsServiceItem)item).scoregeneral;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static int GetScoreBad(object item)
        {
            return ((StatisticsServiceItem)item).scorebad;
        }

        /// <summary>
        /// Stores scorerate as a string, so any formatting of the rate is done by the caller before
        /// this call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetScoreRate(object item, object value)
        {
            ((StatisticsServiceItem)item).scorerate = (string)value;
        }
    }
}
