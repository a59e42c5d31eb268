/*
 * Imports a stream of space-separated history lines into SQLite inside one transaction. Each line
 * with enough fields becomes one main row, plus zero or more extra rows and detail rows, all tied
 * together by a new id that counts up from the largest id read at the start. The
 * HistorySynMarkItem carries the read position: when zip is true, its stored line count is used to
 * skip lines already imported. After the loop that count is advanced and written back in the same
 * transaction, so rows and position commit or roll back together. Derived values such as referer
 * domain, search engine, staying time, response timings and chat classification are computed per
 * line. The method returns true only after a successful commit.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;

using WCClient.Code.Models;
using WCClient.Code.Common;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// The attribute stops the JIT from inlining this method into its callers, so it always
        /// runs as its own stack frame.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public bool SaveHistoryData(Stream ms, HistorySynMarkItem mark, bool zip = false)
        {
            // This stays false on every early exit and on any caught exception; it only becomes
            // true right after the transaction commits.
            bool ret = false;

            // With no connection string the method logs and returns false before trying the lock,
            // so nothing is read from the stream and no rows are written.
            if (IsEmptyText(_ConnectionString))
            {
                LogMessage2(LookupText(211074));
                return ret;
            }

            try
            {
                // The write lock on dataLock is tried with a limit of 10000; if it is not
                // obtained, the method returns false without opening a connection or reading the
                // stream.
                if (!TryAcquireWriteLock(dataLock, 10000))
                {
                    return ret;
                }

                // A fresh connection is opened for each call and disposed when the method
                // finishes, so no connection state carries over between imports.
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    conn.Open();

                    using (var cmd = new SQLiteCommand(conn))
                    {
                        // This statement runs on the new connection before the id lookup and
                        // outside the transaction, and its result is discarded.
                        cmd.CommandText = (string)LookupText(82988);
                        cmd.ExecuteScalar();
                    }

                    long maxOid = 0;
                    // The current largest id is read once, before the transaction starts, and is
                    // then only incremented in memory. For example, if it returns 100 and three
                    // lines are accepted, their rows get ids 101, 102 and 103.
                    using (var cmd = new SQLiteCommand(conn))
                    {
                        cmd.CommandText = (string)LookupText(211154);
                        maxOid = ToCheckedLong(cmd.ExecuteScalar());
                    }

                    // Every insert and the mark update below share this transaction, so a failure
                    // on any line undoes the whole batch, including lines that were already
                    // written.
                    using (SQLiteTransaction sqlTransaction = conn.BeginTransaction())
                    {
                        // The three insert commands are created once and reused for every line.
                        // Their parameters are cleared and rebound each time instead of building
                        // new command objects.
                        using (var cmdHistoryInfo = new SQLiteCommand(conn))
                        {
                            cmdHistoryInfo.CommandText = (string)LookupText(211222);
                            using (var cmdDetail = new SQLiteCommand(conn))
                            {
                                cmdDetail.CommandText = (string)LookupText(214818);
                                using (var cmdExtra = new SQLiteCommand(conn))
                                {
                                    cmdExtra.CommandText = (string)LookupText(215506);
                                    // The mark command gets four typed parameters once here. Their
                                    // values are only filled in after the whole stream has been
                                    // read.
                                    using (var cmdMark = new SQLiteCommand(conn))
                                    {
                                        try
                                        {
                                            SQLiteParameter pDataMonth = new SQLiteParameter((string)LookupText(206976), DbType.DateTime);
                                            cmdMark.Parameters.Add(pDataMonth);

                                            SQLiteParameter pHistoryNumber = new SQLiteParameter((string)LookupText(207000), DbType.Int32);
                                            cmdMark.Parameters.Add(pHistoryNumber);

                                            SQLiteParameter pReadLine = new SQLiteParameter((string)LookupText(207032), DbType.Int32);
                                            cmdMark.Parameters.Add(pReadLine);

                                            SQLiteParameter pTicks = new SQLiteParameter((string)LookupText(207068), DbType.Int64);
                                            cmdMark.Parameters.Add(pTicks);

                                            // This counts every line read after the skipped ones,
                                            // including lines later dropped for having too few
                                            // fields, so the stored position moves past those
                                            // lines too.
                                            int readCount = 0;
                                            // The mark's stored line count is read here, but it is
                                            // only used to skip lines when zip is true.
                                            int skipCount = GetHistoryReadLine(mark);
                                            string allNames = string.Empty;
                                            string type4Name = string.Empty;
                                            string type11Names = string.Empty;
                                            string extendText = string.Empty;
                                            string itemName = string.Empty;
                                            int itemType = 0;
                                            // The reader decodes the stream as UTF-8. Disposing it
                                            // also closes the caller's stream, so ms cannot be
                                            // read again after this method.
                                            using (var sr = new StreamReader(ms, Encoding.UTF8))
                                            {
                                                // A single space separates the top-level fields of a
                                                // line and also the sub-fields of each
                                                // comma-separated item in the extra and detail
                                                // lists.
                                                char splitChar = ' ';

                                                string line;
                                                while ((line = sr.ReadLine()) != null)
                                                {
                                                    // Skipping only happens in zip mode. Example: with a
                                                    // stored count of 40 and 50 lines in the stream, the
                                                    // first 40 are skipped, readCount ends at 10, and
                                                    // the stored count becomes 50. Without zip, all 50
                                                    // lines are read and the count becomes 90.
                                                    if (zip && skipCount > 0)
                                                    {
                                                        skipCount--;
                                                        continue;
                                                    }

                                                    readCount++;
                                                    string[] split = line.Split(splitChar);

                                                    // A line with fewer than 53 fields is dropped
                                                    // without writing any row and without using an id.
                                                    if (split.Length < 53)
                                                    {
                                                        continue;
                                                    }

                                                    // Parameters from the previous line are cleared so
                                                    // each line binds a fresh, complete set on all three
                                                    // commands.
                                                    cmdHistoryInfo.Parameters.Clear();
                                                    cmdDetail.Parameters.Clear();
                                                    cmdExtra.Parameters.Clear();

                                                    // The new id is taken only after the field-count
                                                    // check, so ids stay consecutive across accepted
                                                    // lines. The same id is used on this line's main,
                                                    // extra and detail rows.
                                                    maxOid++;
                                                    // Field 0 is stored unchanged on the main row and
                                                    // repeated on every extra and detail row of this
                                                    // line.
                                                    long recordId = ToCheckedLong(split[0]);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(83042), maxOid);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(215900), recordId);
                                                    // The decoded field 1 is kept in a variable because
                                                    // it is also written on every extra and detail row
                                                    // of this line.
                                                    string accountId = (string)DecodeUrl(split[1]);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(215924), accountId);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(215948), DecodeUrl(split[2]));

                                                    // The start time is kept for the staying-time
                                                    // calculation further down.
                                                    DateTime startTime = ParseTicksToDate(split[3]);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(215976), startTime);
                                                    int recordType = ToCheckedInt(split[4]);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216014), recordType);

                                                    // A parsed value of DateTime.MinValue is treated as
                                                    // no time, and NULL is stored instead. The end time
                                                    // is also kept for the staying-time check further
                                                    // down.
                                                    DateTime endTime = ParseTicksToDate(split[5]);
                                                    if (endTime == DateTime.MinValue)
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216038), DBNull.Value);
                                                    }
                                                    else
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216038), endTime);
                                                    }

                                                    // The variable time is reused for fields 6, 7 and 49
                                                    // and for each detail item's time, so its value
                                                    // always belongs to the latest parse.
                                                    DateTime time = ParseTicksToDate(split[6]);
                                                    if (time == DateTime.MinValue)
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216062), DBNull.Value);
                                                    }
                                                    else
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216062), time);
                                                    }

                                                    time = ParseTicksToDate(split[7]);
                                                    if (time == DateTime.MinValue)
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216096), DBNull.Value);
                                                    }
                                                    else
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216096), time);
                                                    }

                                                    // The page, source and referer URLs (fields 28, 25
                                                    // and 27) are decoded ahead of the fields that come
                                                    // before them, because the referer-based values are
                                                    // needed before those parameters are bound.
                                                    string pageUrl = (string)DecodeUrl(split[28]);
                                                    string sourceUrl = (string)DecodeUrl(split[25]);
                                                    string refererUrl = (string)DecodeUrl(split[27]);
                                                    string refererDomain;
                                                    string searchEngine;
                                                    string searchKeyword;
                                                    // Domain, search engine and keyword are only derived
                                                    // when a referer is present. The keyword is only
                                                    // looked up when the referer domain maps to a
                                                    // non-empty search engine; otherwise all three stay
                                                    // empty.
                                                    if (!IsEmptyText(refererUrl))
                                                    {
                                                        refererDomain = (string)GetDomainOf(refererUrl);
                                                        searchEngine = (string)GetSearchEngine(refererDomain);
                                                        searchKeyword = IsEmptyText(searchEngine) ? "" : (string)GetSearchKeyword(refererUrl);
                                                    }
                                                    else
                                                    {
                                                        refererDomain = string.Empty;
                                                        searchEngine = string.Empty;
                                                        searchKeyword = string.Empty;
                                                    }

                                                    // Fields 8 through 38 are bound in order. Fields 8,
                                                    // 9, 20, 21, 32 and 33 are parsed as ints, fields 22
                                                    // and 23 as longs, and the rest are URL-decoded
                                                    // text.
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216128), ToCheckedInt(split[8]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216154), ToCheckedInt(split[9]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216180), DecodeUrl(split[10]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216190), DecodeUrl(split[11]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216216), DecodeUrl(split[12]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216250), DecodeUrl(split[13]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216272), DecodeUrl(split[14]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216284), DecodeUrl(split[15]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216304), DecodeUrl(split[16]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216328), DecodeUrl(split[17]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216338), DecodeUrl(split[18]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216364), DecodeUrl(split[19]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216388), ToCheckedInt(split[20]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216416), ToCheckedInt(split[21]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216444), ToCheckedLong(split[22]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216468), ToCheckedLong(split[23]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216490), DecodeUrl(split[24]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216512), sourceUrl);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216532), DecodeUrl(split[26]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216556), refererUrl);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216580), searchKeyword);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216604), pageUrl);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216626), DecodeUrl(split[29]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216658), DecodeUrl(split[30]));
                                                    // Besides the full decoded field 30, this also
                                                    // stores the result of GetSplitFirstString on the
                                                    // same text with '|'. Field 31 is handled the same
                                                    // way two lines below.
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216694), StringHelper.GetSplitFirstString((string)DecodeUrl(split[30]), '|'));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216738), DecodeUrl(split[31]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216770), StringHelper.GetSplitFirstString((string)DecodeUrl(split[31]), '|'));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216810), ToCheckedInt(split[32]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216842), ToCheckedInt(split[33]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216870), DecodeUrl(split[34]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216892), DecodeUrl(split[35]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216918), DecodeUrl(split[36]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216944), DecodeUrl(split[37]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(216960), DecodeUrl(split[38]));

                                                    // These accumulators are declared outside the read
                                                    // loop, so they must be reset here for each line or
                                                    // text from earlier lines would leak into later
                                                    // rows.
                                                    extendText = string.Empty;
                                                    // Field 39 holds comma-separated items, each made of
                                                    // space-separated sub-fields, and each accepted item
                                                    // becomes one extra row.
                                                    string extendList = (string)DecodeUrl(split[39]);
                                                    if (!IsEmptyText(extendList))
                                                    {
                                                        string[] extendItems = extendList.Split(',');
                                                        if (extendItems.Length != 0)
                                                        {
                                                            foreach (string extendItem in extendItems)
                                                            {
                                                                string[] extendFields = extendItem.Split(splitChar);
                                                                // An item with fewer than 5 sub-fields is skipped
                                                                // without writing an extra row or adding anything to
                                                                // the summary text.
                                                                if (extendFields.Length < 5)
                                                                {
                                                                    continue;
                                                                }

                                                                // Each extra row carries this line's new id plus the
                                                                // record id and account id, linking it to the main
                                                                // row inserted at the end of the line.
                                                                cmdExtra.Parameters.Clear();
                                                                cmdExtra.Parameters.AddWithValue((string)LookupText(204232), maxOid);
                                                                // The first sub-field is passed straight to the
                                                                // DateTime ticks constructor. A negative or
                                                                // too-large value throws, which is caught below and
                                                                // rolls back the whole batch.
                                                                cmdExtra.Parameters.AddWithValue((string)LookupText(216986), new DateTime(ToCheckedLong(extendFields[0])));
                                                                cmdExtra.Parameters.AddWithValue((string)LookupText(216556), DecodeUrl(extendFields[1]));
                                                                cmdExtra.Parameters.AddWithValue((string)LookupText(216532), DecodeUrl(extendFields[2]));
                                                                cmdExtra.Parameters.AddWithValue((string)LookupText(216512), DecodeUrl(extendFields[3]));
                                                                cmdExtra.Parameters.AddWithValue((string)LookupText(217012), extendFields[4]);
                                                                cmdExtra.Parameters.AddWithValue((string)LookupText(215900), recordId);
                                                                cmdExtra.Parameters.AddWithValue((string)LookupText(215924), accountId);
                                                                // Extra rows are inserted before their main row; the
                                                                // transaction keeps them together either way.
                                                                cmdExtra.ExecuteNonQuery();

                                                                // Each accepted item appends its decoded parts with
                                                                // the LookupText(826) separator to the summary,
                                                                // which is stored on the main row just below.
                                                                extendText = extendText + DecodeUrl(extendFields[1]) + LookupText(826) + DecodeUrl(extendFields[2] + LookupText(826) + DecodeUrl(extendFields[3]));
                                                            }
                                                        }
                                                    }

                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217032), extendText);
                                                    // Field 40 is parsed as an int and bound on the main
                                                    // row.
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217062), ToCheckedInt(split[40]));

                                                    // The name accumulators are reset per line for the
                                                    // same reason as the summary text above.
                                                    allNames = string.Empty;
                                                    type4Name = string.Empty;
                                                    type11Names = string.Empty;
                                                    // Field 41 holds the detail items: comma-separated,
                                                    // each split by spaces, with at least 10 sub-fields
                                                    // required.
                                                    string detailList = (string)DecodeUrl(split[41]);
                                                    // These timing values start at sentinels: 0 for
                                                    // duration, -1 for first response and first reply,
                                                    // and DateTime.MinValue for the times. A line whose
                                                    // detail items never set them keeps these values on
                                                    // its row.
                                                    long durationSeconds = 0;
                                                    int firstResponseSeconds = -1;
                                                    int firstReplySeconds = -1;
                                                    int chatValue = 0;
                                                    int chatOther = 0;
                                                    int chatType = 0;
                                                    DateTime firstTime = DateTime.MinValue;
                                                    DateTime lastTime = DateTime.MinValue;
                                                    DateTime firstAskTime = DateTime.MinValue;
                                                    DateTime pendingTime = DateTime.MinValue;
                                                    // This list collects one gap in seconds for each
                                                    // reply that follows a pending ask. Its average
                                                    // becomes the main row's response-time value.
                                                    List<int> responseTimes = new List<int>();
                                                    if (!IsEmptyText(detailList))
                                                    {
                                                        // detailIndex counts only accepted items, so the
                                                        // first item with enough sub-fields sets both the
                                                        // earliest and the latest time, even when earlier
                                                        // items were skipped.
                                                        int detailIndex = 0;
                                                        foreach (string detailItem in detailList.Split(','))
                                                        {
                                                            string[] fields = detailItem.Split(splitChar);
                                                            // An item with fewer than 10 sub-fields is skipped
                                                            // completely: no detail row, no name, and no effect
                                                            // on the timing values.
                                                            if (fields.Length < 10)
                                                            {
                                                                continue;
                                                            }

                                                            time = ParseTicksToDate(fields[0]);
                                                            if (detailIndex == 0)
                                                            {
                                                                firstTime = lastTime = time;
                                                            }
                                                            else
                                                            {
                                                                // Items are not assumed to be in time order; the
                                                                // earliest and latest times are tracked separately
                                                                // so the duration covers the full span.
                                                                if (time < firstTime)
                                                                {
                                                                    firstTime = time;
                                                                }
                                                                if (time > lastTime)
                                                                {
                                                                    lastTime = time;
                                                                }
                                                            }
                                                            detailIndex++;

                                                            // The item type chooses how the item feeds the
                                                            // accumulators; the same sub-field is parsed again
                                                            // for the detail row below.
                                                            itemType = ToCheckedInt(fields[2]);
                                                            itemName = (string)DecodeUrl(fields[1]);
                                                            // For type 4 the last such item's name wins. For
                                                            // type 11 every name is appended, each followed by
                                                            // the LookupText(826) separator.
                                                            if (itemType == 4)
                                                            {
                                                                type4Name = itemName;
                                                            }
                                                            if (itemType == 11)
                                                            {
                                                                type11Names = type11Names + itemName + LookupText(826);
                                                            }
                                                            // Type 1 marks an ask. The first ask time is kept
                                                            // only once, and the pending time is overwritten by
                                                            // each later ask, so back-to-back asks measure the
                                                            // gap from the latest one.
                                                            if (itemType == 1)
                                                            {
                                                                if (firstAskTime == DateTime.MinValue)
                                                                {
                                                                    firstAskTime = time;
                                                                }
                                                                pendingTime = time;
                                                            }
                                                            // Type 2 is a reply. Example: an ask at 0s, a reply
                                                            // at 5s, an ask at 20s and a reply at 50s give a
                                                            // first response and first reply of 5 and response
                                                            // gaps of 5 and 30, each passed through
                                                            // RoundUpValue. A reply with no pending ask adds no
                                                            // gap.
                                                            if (itemType == 2)
                                                            {
                                                                if (firstResponseSeconds == -1)
                                                                {
                                                                    // The first response is measured from the earliest
                                                                    // time seen so far, which may be a non-ask item. The
                                                                    // first reply is only set once an ask has been seen.
                                                                    firstResponseSeconds = (int)RoundUpValue((time - firstTime).TotalSeconds);
                                                                }
                                                                if (firstReplySeconds == -1 && firstAskTime != DateTime.MinValue)
                                                                {
                                                                    firstReplySeconds = (int)RoundUpValue((time - firstAskTime).TotalSeconds);
                                                                }
                                                                if (pendingTime != DateTime.MinValue)
                                                                {
                                                                    responseTimes.Add((int)RoundUpValue((time - pendingTime).TotalSeconds));
                                                                    // Clearing the pending time means a second reply in
                                                                    // a row adds no gap until a new ask appears.
                                                                    pendingTime = DateTime.MinValue;
                                                                }
                                                            }

                                                            // One detail row is written per accepted item. It
                                                            // carries the record id, this line's new id, the
                                                            // decoded name and the numeric type.
                                                            cmdDetail.Parameters.Clear();
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(215900), recordId);
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(204232), maxOid);
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(204154), itemName);
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(217102), ToCheckedInt(fields[2]));
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(217122), ToCheckedInt(fields[3]));
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(216986), time);
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(217150), DecodeUrl(fields[4]));
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(217168), DecodeUrl(fields[5]));
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(216468), DecodeUrl(fields[6]));
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(217194), DecodeUrl(fields[7]));
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(216944), DecodeUrl(fields[8]));
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(217224), fields[9]);
                                                            // Sub-fields 10 and 11 are optional; shorter items
                                                            // store an empty string and 0 instead.
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(217240), fields.Length > 10 ? DecodeUrl(fields[10]) : string.Empty);
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(217260), fields.Length > 11 ? ToCheckedInt(fields[11]) : 0);
                                                            cmdDetail.Parameters.AddWithValue((string)LookupText(215924), accountId);
                                                            cmdDetail.ExecuteNonQuery();

                                                            // Every accepted item's name is appended, followed
                                                            // by the separator, so a non-empty list always ends
                                                            // with the separator.
                                                            allNames = allNames + itemName + LookupText(826);
                                                        }
                                                    }

                                                    // The duration is computed only when at least one
                                                    // detail item set the times; otherwise it stays 0.
                                                    // With the example above it is the 50-second span,
                                                    // passed through RoundUpValue.
                                                    if (firstTime != DateTime.MinValue && lastTime != DateTime.MinValue)
                                                    {
                                                        durationSeconds = (long)RoundUpValue((lastTime - firstTime).TotalSeconds);
                                                    }

                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217284), allNames);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217306), type4Name);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217330), type11Names);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217358), durationSeconds);
                                                    // The latest time is stored as NULL when no detail
                                                    // item was accepted.
                                                    if (lastTime == DateTime.MinValue)
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217378), DBNull.Value);
                                                    }
                                                    else
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217378), lastTime);
                                                    }
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217406), firstResponseSeconds);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217432), firstReplySeconds);
                                                    // With no measured gaps the stored average is 0.
                                                    // Otherwise the mean is cast to int, which
                                                    // truncates: gaps of 5 and 30 average 17.5 and store
                                                    // 17.
                                                    if (responseTimes.Count == 0)
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217462), 0);
                                                    }
                                                    else
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217462), (int)responseTimes.Average());
                                                    }

                                                    chatValue = ToCheckedInt(split[42]);
                                                    chatOther = ToCheckedInt(split[43]);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217482), chatValue);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217500), chatOther);

                                                    // Only an incoming chat type of 2 is reclassified.
                                                    // It becomes 4 when both values reach the best
                                                    // thresholds, 3 when both reach the good thresholds,
                                                    // and stays 2 otherwise. With hypothetical
                                                    // thresholds of 8/8 for best and 5/5 for good,
                                                    // values 9 and 6 give 3. Other types are stored as
                                                    // they are.
                                                    chatType = ToCheckedInt(split[44]);
                                                    if (chatType == 2)
                                                    {
                                                        if (chatValue >= GetChatTypeBestValue() && chatOther >= GetChatTypeBestOther())
                                                        {
                                                            chatType = 4;
                                                        }
                                                        else if (chatValue >= GetChatTypeGoodValue() && chatOther >= GetChatTypeGoodOther())
                                                        {
                                                            chatType = 3;
                                                        }
                                                        else
                                                        {
                                                            chatType = 2;
                                                        }
                                                    }
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217518), chatType);
                                                    // Fields 45 through 52 follow. Field 49 is a time,
                                                    // which is stored as NULL when it parses to
                                                    // DateTime.MinValue.
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217546), ToCheckedInt(split[45]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217572), DecodeUrl(split[46]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217606), DecodeUrl(split[47]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217620), ToCheckedLong(split[48]));

                                                    time = ParseTicksToDate(split[49]);
                                                    if (time == DateTime.MinValue)
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217648), DBNull.Value);
                                                    }
                                                    else
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217648), time);
                                                    }
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217680), DecodeUrl(split[50]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217702), DecodeUrl(split[51]));
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217732), ToCheckedInt(split[52]));
                                                    // This parameter is always bound to the constant 0
                                                    // for imported rows.
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(204200), 0);

                                                    long stayingSeconds = 0;
                                                    // The staying time is computed only when the end
                                                    // time is present and later than the start;
                                                    // otherwise 0 is stored. For example, a start of
                                                    // 10:00:00 and an end of 10:02:30 give 150 seconds,
                                                    // passed through RoundUpValue.
                                                    if (startTime < endTime && endTime > DateTime.MinValue)
                                                    {
                                                        stayingSeconds = (long)RoundUpValue((endTime - startTime).TotalSeconds);
                                                    }
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217760), stayingSeconds);
                                                    // The referer category is 0 with no referer, 1 when
                                                    // the referer maps to a search engine, and 2 for any
                                                    // other referer.
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217782), IsEmptyText(refererUrl) ? 0 : IsEmptyText(searchEngine) ? 2 : 1);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217804), GetDomainOf(sourceUrl));
                                                    // The search engine name is stored when one was
                                                    // found; otherwise the bare referer domain is
                                                    // stored, which is empty when there is no referer.
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217836), !IsEmptyText(searchEngine) ? searchEngine : refererDomain);
                                                    cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217872), GetDomainOf(pageUrl));

                                                    // A length above 56 means indexes 53 through 56
                                                    // exist. Lines with 53 to 56 fields bind NULL for
                                                    // these four, so every line binds the same parameter
                                                    // names.
                                                    if (split.Length > 56)
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217906), split[53]);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217922), split[54]);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217942), DecodeUrl(split[55]));
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217962), split[56]);
                                                    }
                                                    else
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217906), DBNull.Value);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217922), DBNull.Value);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217942), DBNull.Value);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217962), DBNull.Value);
                                                    }

                                                    // A length above 62 means indexes 57 through 62
                                                    // exist. A line with 57 to 62 fields fills the
                                                    // previous group but gets NULL for all six of these.
                                                    if (split.Length > 62)
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217980), ToCheckedInt(split[57]));
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217992), DecodeUrl(split[58]));
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218012), DecodeUrl(split[59]));
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218034), DecodeUrl(split[60]));
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218048), DecodeUrl(split[61]));
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218066), DecodeUrl(split[62]));
                                                    }
                                                    else
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217980), DBNull.Value);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(217992), DBNull.Value);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218012), DBNull.Value);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218034), DBNull.Value);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218048), DBNull.Value);
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218066), DBNull.Value);
                                                    }

                                                    // Field 63 is stored only for record types 3, 4, 6
                                                    // and 7, and only when the line has more than 63
                                                    // fields; every other line stores NULL.
                                                    if ((recordType == 3 || recordType == 4 || recordType == 6 || recordType == 7) && split.Length > 63)
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218088), ToCheckedInt(split[63]));
                                                    }
                                                    else
                                                    {
                                                        cmdHistoryInfo.Parameters.AddWithValue((string)LookupText(218088), DBNull.Value);
                                                    }

                                                    // The main row is inserted last, after its extra and
                                                    // detail rows, once all derived values are known.
                                                    cmdHistoryInfo.ExecuteNonQuery();
                                                }
                                            }

                                            // The position is advanced by every line read after
                                            // the skipped ones, then copied with the other mark
                                            // values into the four parameters bound earlier.
                                            SetHistoryReadLine(mark, GetHistoryReadLine(mark) + readCount);
                                            pDataMonth.Value = GetDataMonth(mark);
                                            pHistoryNumber.Value = GetHistoryNumber(mark);
                                            pReadLine.Value = GetHistoryReadLine(mark);
                                            pTicks.Value = GetHistoryTicks(mark);
                                            cmdMark.CommandText = (string)LookupText(206198);
                                            // The second mark statement runs only when the first
                                            // affects no rows. Both use the same four parameter
                                            // values.
                                            if (cmdMark.ExecuteNonQuery() == 0)
                                            {
                                                cmdMark.CommandText = (string)LookupText(206496);
                                                cmdMark.ExecuteNonQuery();
                                            }

                                            // Committing here makes the imported rows and the new
                                            // read position visible together.
                                            sqlTransaction.Commit();
                                            ret = true;
                                        }
                                        catch (Exception ex)
                                        {
                                            // Any failure after the transaction starts lands here.
                                            // The error is logged, and the rollback discards every
                                            // row of this batch along with the mark change, so the
                                            // method returns false.
                                            LogMessage2(LookupText(218108) + ex.ToString());
                                            sqlTransaction.Rollback();
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches failures outside the inner block, such as opening the connection,
                // the two opening statements or starting the transaction. These are logged and the
                // method returns false.
                LogMessage2(LookupText(218108) + ex.ToString());
            }
            finally
            {
                // The lock is released on every path that reaches the try block, including the
                // early return when it could not be obtained.
                ReleaseWriteLock(dataLock);
            }

            // The result is true only when the commit succeeded.
            return ret;
        }
    }
}
