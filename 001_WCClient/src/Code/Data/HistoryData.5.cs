/*
 * Imports a space-separated log file into the SQLite history database. Each line with at least 53
 * fields becomes one record row, plus one row per nested item entry and one per nested account
 * entry, all bound through reused parameterised commands. The method takes dataLock for writing,
 * opens its own connection and runs a preparatory statement. It then reads a scalar that seeds a
 * running ID counter, so each accepted line gets the next ID and its child rows carry that same
 * ID. All inserts for the file share one transaction, committed after the last line or rolled back
 * on the first exception. The method returns true only when that commit is reached.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using System.IO;
using WCClient.Code.Common;
namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {

        /// <summary>
        /// 保存历史记录
        /// </summary>
        /// <param name="logfile"></param>
        /// <returns></returns>
        public bool SaveHistoryData(string logfile)
        {
            // Result flag that stays false on every early return and on any caught exception; it
            // becomes true only after the transaction commits.
            bool bret = false;
            // Without a connection string nothing can be opened, so the method logs and returns
            // false before the lock is requested or the try/finally is entered.
            if (IsEmptyText(_ConnectionString))
            {
                LogMessage2(LookupText(211074));
                return bret;
            }
            try
            {
                try
                {
                    // Waits up to 10000 (in the unit TryAcquireWriteLock uses) for exclusive write
                    // access to dataLock. If it times out, the method gives up with false and does
                    // not touch the file or database.
                    if (!TryAcquireWriteLock(dataLock, 10000))
                    {
                        return bret;
                    }
                    // A fresh connection is opened per call and disposed at the end of the using
                    // block, so no connection state is shared with other callers.
                    using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                    {
                        OpenConnection(connection);
                        using (SQLiteCommand command_prepare = new SQLiteCommand(connection))
                        {
                            // Runs a preparatory statement before any reads or inserts; its scalar
                            // result is not kept.
                            SetCommandText(command_prepare, LookupText(82988));
                            ExecuteScalarQuery(command_prepare);
                        }
                        // Running ID counter. It is seeded from the scalar below and incremented
                        // once per accepted line, so if the scalar returns 120 the first stored
                        // line gets 121 and the next 122.
                        long ID = 0;
                        using (SQLiteCommand command_max = new SQLiteCommand(connection))
                        {
                            SetCommandText(command_max, LookupText(211154));
                            // The scalar result is converted with ToCheckedLong; an exception here
                            // is caught by the outer handler, which logs it and the method returns
                            // false.
                            ID = ToCheckedLong(ExecuteScalarQuery(command_max));
                        }
                        // One transaction and three insert commands cover the whole file, so a
                        // failure on any line discards rows already inserted for earlier lines.
                        using (SQLiteTransaction sqlTrans = (SQLiteTransaction)StartTransaction(connection))
                        using (SQLiteCommand command_insert_record = new SQLiteCommand(connection))
                        using (SQLiteCommand command_insert_account = new SQLiteCommand(connection))
                        using (SQLiteCommand command_insert_item = new SQLiteCommand(connection))
                        {
                            SetCommandText(command_insert_record, LookupText(211222));
                            SetCommandText(command_insert_account, LookupText(214818));
                            SetCommandText(command_insert_item, LookupText(215506));
                            // Parameter collections are fetched once and refilled for every line
                            // instead of creating new commands per row.
                            object recordParameters = GetParameters(command_insert_record);
                            object accountParameters = GetParameters(command_insert_account);
                            object itemParameters = GetParameters(command_insert_item);
                            try
                            {
                                // FileShare.ReadWrite lets the log file be opened even while
                                // another process still has it open for writing.
                                using (FileStream fs = (FileStream)OpenFileStream(logfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                {
                                    using (StreamReader sr = new StreamReader(fs, (Encoding)GetUtf8Encoding()))
                                    {
                                        // The same space separator splits both a whole line and
                                        // each nested item or account entry after its field is
                                        // decoded.
                                        char separator = ' ';
                                        while (true)
                                        {
                                            // A null from ReadTextLine marks end of file and ends
                                            // the loop; the commit follows only after every line
                                            // has been processed.
                                            string content = (string)ReadTextLine(sr);
                                            if (content == null)
                                            {
                                                break;
                                            }
                                            string[] contentarry = (string[])SplitString(content, new char[] { separator });
                                            // Lines with fewer than 53 fields are skipped silently
                                            // and do not consume an ID, because the ID is
                                            // incremented only after this check.
                                            if (contentarry.Length < 53)
                                            {
                                                continue;
                                            }
                                            // Clears values bound for the previous line so each
                                            // line starts from empty parameter collections.
                                            ClearParameters(recordParameters);
                                            ClearParameters(accountParameters);
                                            ClearParameters(itemParameters);
                                            ID++;
                                            // Field 0 and decoded field 1 are kept in locals
                                            // because they are also written into every item row
                                            // and account row of this line.
                                            long recordId = ToCheckedLong(contentarry[0]);
                                            AddParameterWithValue(recordParameters, LookupText(83042), ID);
                                            AddParameterWithValue(recordParameters, LookupText(215900), recordId);
                                            string recordKey = (string)DecodeUrl(contentarry[1]);
                                            AddParameterWithValue(recordParameters, LookupText(215924), recordKey);
                                            AddParameterWithValue(recordParameters, LookupText(215948), DecodeUrl(contentarry[2]));
                                            // Start and end times are kept for the duration
                                            // calculation further down. End time and fields 6 and
                                            // 7 are stored as DBNull when the parsed date equals
                                            // DateTime.MinValue.
                                            DateTime startTime = ParseTicksToDate(contentarry[3]);
                                            AddParameterWithValue(recordParameters, LookupText(215976), startTime);
                                            int recordType = ToCheckedInt(contentarry[4]);
                                            AddParameterWithValue(recordParameters, LookupText(216014), recordType);
                                            DateTime endTime = ParseTicksToDate(contentarry[5]);
                                            AddParameterWithValue(recordParameters, LookupText(216038), AreDatesEqual(endTime, DateTime.MinValue) ? (object)DBNull.Value : endTime);
                                            DateTime date = ParseTicksToDate(contentarry[6]);
                                            AddParameterWithValue(recordParameters, LookupText(216062), AreDatesEqual(date, DateTime.MinValue) ? (object)DBNull.Value : date);
                                            date = ParseTicksToDate(contentarry[7]);
                                            AddParameterWithValue(recordParameters, LookupText(216096), AreDatesEqual(date, DateTime.MinValue) ? (object)DBNull.Value : date);

                                            // These three URLs are read out of field order because
                                            // the search classification and the domain columns
                                            // below depend on them.
                                            string targetUrl = (string)DecodeUrl(contentarry[28]);
                                            string referrerUrl = (string)DecodeUrl(contentarry[25]);
                                            string searchUrl = (string)DecodeUrl(contentarry[27]);
                                            string searchDomain;
                                            string searchEngine;
                                            string searchKeyword;
                                            // The search domain and engine are looked up only when
                                            // a search URL exists. A keyword is extracted only if
                                            // GetSearchEngine returns a non-empty engine for that
                                            // domain; otherwise the keyword stays empty.
                                            if (!IsEmptyText(searchUrl))
                                            {
                                                searchDomain = (string)GetDomainOf(searchUrl);
                                                searchEngine = (string)GetSearchEngine(searchDomain);
                                                searchKeyword = IsEmptyText(searchEngine) ? "" : (string)GetSearchKeyword(searchUrl);
                                            }
                                            else
                                            {
                                                searchDomain = string.Empty;
                                                searchEngine = string.Empty;
                                                searchKeyword = string.Empty;
                                            }

                                            AddParameterWithValue(recordParameters, LookupText(216128), ToCheckedInt(contentarry[8]));
                                            AddParameterWithValue(recordParameters, LookupText(216154), ToCheckedInt(contentarry[9]));
                                            AddParameterWithValue(recordParameters, LookupText(216180), DecodeUrl(contentarry[10]));
                                            AddParameterWithValue(recordParameters, LookupText(216190), DecodeUrl(contentarry[11]));
                                            AddParameterWithValue(recordParameters, LookupText(216216), DecodeUrl(contentarry[12]));
                                            AddParameterWithValue(recordParameters, LookupText(216250), DecodeUrl(contentarry[13]));
                                            AddParameterWithValue(recordParameters, LookupText(216272), DecodeUrl(contentarry[14]));
                                            AddParameterWithValue(recordParameters, LookupText(216284), DecodeUrl(contentarry[15]));
                                            AddParameterWithValue(recordParameters, LookupText(216304), DecodeUrl(contentarry[16]));
                                            AddParameterWithValue(recordParameters, LookupText(216328), DecodeUrl(contentarry[17]));
                                            AddParameterWithValue(recordParameters, LookupText(216338), DecodeUrl(contentarry[18]));
                                            AddParameterWithValue(recordParameters, LookupText(216364), DecodeUrl(contentarry[19]));
                                            AddParameterWithValue(recordParameters, LookupText(216388), ToCheckedInt(contentarry[20]));
                                            AddParameterWithValue(recordParameters, LookupText(216416), ToCheckedInt(contentarry[21]));
                                            AddParameterWithValue(recordParameters, LookupText(216444), ToCheckedLong(contentarry[22]));
                                            AddParameterWithValue(recordParameters, LookupText(216468), ToCheckedLong(contentarry[23]));
                                            AddParameterWithValue(recordParameters, LookupText(216490), DecodeUrl(contentarry[24]));
                                            AddParameterWithValue(recordParameters, LookupText(216512), referrerUrl);
                                            AddParameterWithValue(recordParameters, LookupText(216532), DecodeUrl(contentarry[26]));
                                            AddParameterWithValue(recordParameters, LookupText(216556), searchUrl);
                                            AddParameterWithValue(recordParameters, LookupText(216580), searchKeyword);
                                            AddParameterWithValue(recordParameters, LookupText(216604), targetUrl);
                                            AddParameterWithValue(recordParameters, LookupText(216626), DecodeUrl(contentarry[29]));
                                            AddParameterWithValue(recordParameters, LookupText(216658), DecodeUrl(contentarry[30]));
                                            // Fields 30 and 31 are each stored twice: once fully
                                            // decoded, and once reduced by
                                            // StringHelper.GetSplitFirstString with the '|'
                                            // character.
                                            AddParameterWithValue(recordParameters, LookupText(216694), StringHelper.GetSplitFirstString((string)DecodeUrl(contentarry[30]), '|'));
                                            AddParameterWithValue(recordParameters, LookupText(216738), DecodeUrl(contentarry[31]));
                                            AddParameterWithValue(recordParameters, LookupText(216770), StringHelper.GetSplitFirstString((string)DecodeUrl(contentarry[31]), '|'));
                                            AddParameterWithValue(recordParameters, LookupText(216810), ToCheckedInt(contentarry[32]));
                                            AddParameterWithValue(recordParameters, LookupText(216842), ToCheckedInt(contentarry[33]));
                                            AddParameterWithValue(recordParameters, LookupText(216870), DecodeUrl(contentarry[34]));
                                            AddParameterWithValue(recordParameters, LookupText(216892), DecodeUrl(contentarry[35]));
                                            AddParameterWithValue(recordParameters, LookupText(216918), DecodeUrl(contentarry[36]));
                                            AddParameterWithValue(recordParameters, LookupText(216944), DecodeUrl(contentarry[37]));
                                            AddParameterWithValue(recordParameters, LookupText(216960), DecodeUrl(contentarry[38]));

                                            // Summary text built from every accepted item of this
                                            // line and stored in the record row after the item
                                            // loop.
                                            string itemLog = string.Empty;
                                            // Field 39 is URL-decoded as a whole, split on commas
                                            // into entries, each entry split on spaces, and
                                            // several subfields are decoded again individually.
                                            string itemText = (string)DecodeUrl(contentarry[39]);
                                            if (!IsEmptyText(itemText))
                                            {
                                                string[] items = (string[])SplitString(itemText, new char[] { ',' });
                                                foreach (string item in items)
                                                {
                                                    string[] itemFields = (string[])SplitString(item, new char[] { separator });
                                                    // Item entries with fewer than 5 subfields are
                                                    // skipped without an insert or a contribution to
                                                    // itemLog.
                                                    if (itemFields.Length < 5)
                                                    {
                                                        continue;
                                                    }
                                                    // Each item row is tied to its parent by the current
                                                    // ID, record id and record key. It is inserted
                                                    // before the record row itself, inside the same
                                                    // transaction.
                                                    AddParameterWithValue(itemParameters, LookupText(204232), ID);
                                                    // Subfield 0 is read as raw DateTime ticks via new
                                                    // DateTime, not through ParseTicksToDate; subfield 4
                                                    // is stored undecoded.
                                                    AddParameterWithValue(itemParameters, LookupText(216986), new DateTime(ToCheckedLong(itemFields[0])));
                                                    AddParameterWithValue(itemParameters, LookupText(216556), DecodeUrl(itemFields[1]));
                                                    AddParameterWithValue(itemParameters, LookupText(216532), DecodeUrl(itemFields[2]));
                                                    AddParameterWithValue(itemParameters, LookupText(216512), DecodeUrl(itemFields[3]));
                                                    AddParameterWithValue(itemParameters, LookupText(217012), itemFields[4]);
                                                    AddParameterWithValue(itemParameters, LookupText(215900), recordId);
                                                    AddParameterWithValue(itemParameters, LookupText(215924), recordKey);
                                                    ExecuteCommandNonQuery(command_insert_item);
                                                    // Appends decoded subfield 1, the LookupText(826)
                                                    // separator and a decoded combination of subfields 2
                                                    // and 3 to itemLog, one chunk per inserted item.
                                                    itemLog = (string)ConcatFourStrings(itemLog, DecodeUrl(itemFields[1]), LookupText(826), DecodeUrl(ConcatThreeStrings(itemFields[2], LookupText(826), DecodeUrl(itemFields[3]))));
                                                }
                                            }
                                            AddParameterWithValue(recordParameters, LookupText(217032), itemLog);
                                            // The record row receives itemLog and field 40 only
                                            // after all item rows have been written.
                                            AddParameterWithValue(recordParameters, LookupText(217062), ToCheckedInt(contentarry[40]));

                                            // These locals summarise the account entries of field
                                            // 41. The intervals start at -1 and the times at
                                            // DateTime.MinValue to mean "not seen yet", and they
                                            // keep those values if no valid entry exists.
                                            string accountNames = string.Empty;
                                            string mainAccountName = string.Empty;
                                            string otherAccountNames = string.Empty;
                                            string accountText = (string)DecodeUrl(contentarry[41]);
                                            long activeSeconds = 0L;
                                            int firstInterval = -1;
                                            int typeOneInterval = -1;
                                            DateTime firstTime = DateTime.MinValue;
                                            DateTime lastTime = DateTime.MinValue;
                                            DateTime firstTypeOneTime = DateTime.MinValue;
                                            DateTime typeOneTime = DateTime.MinValue;
                                            List<int> typeOneIntervals = new List<int>();
                                            if (!IsEmptyText(accountText))
                                            {
                                                int accountCount = 0;
                                                // Same decoding scheme as items: decode the field,
                                                // split on commas, then split each entry on spaces.
                                                string[] accounts = (string[])SplitString(accountText, new char[] { ',' });
                                                foreach (string account in accounts)
                                                {
                                                    string[] accountFields = (string[])SplitString(account, new char[] { separator });
                                                    // Account entries need at least 10 subfields;
                                                    // subfields 10 and 11 are optional and checked
                                                    // separately below.
                                                    if (accountFields.Length < 10)
                                                    {
                                                        continue;
                                                    }
                                                    date = ParseTicksToDate(accountFields[0]);
                                                    // The first valid entry sets both ends of the time
                                                    // span; later entries widen it, so entries need not
                                                    // be sorted by time.
                                                    if (accountCount == 0)
                                                    {
                                                        firstTime = lastTime = date;
                                                    }
                                                    else
                                                    {
                                                        if (IsEarlierThan(date, firstTime))
                                                        {
                                                            firstTime = date;
                                                        }
                                                        if (IsLaterThan(date, lastTime))
                                                        {
                                                            lastTime = date;
                                                        }
                                                    }
                                                    // The counter only tells the first valid entry apart
                                                    // from later ones; it is not stored.
                                                    accountCount++;
                                                    int accountType = ToCheckedInt(accountFields[2]);
                                                    string accountName = (string)DecodeUrl(accountFields[1]);
                                                    // When several entries have type 4, the last one
                                                    // wins the main account name.
                                                    if (accountType == 4)
                                                    {
                                                        mainAccountName = accountName;
                                                    }
                                                    // The name of every type 11 entry is appended to
                                                    // otherAccountNames together with the
                                                    // LookupText(826) separator.
                                                    if (accountType == 11)
                                                    {
                                                        otherAccountNames = (string)ConcatThreeStrings(otherAccountNames, accountName, LookupText(826));
                                                    }
                                                    // firstTypeOneTime keeps the earliest-processed type
                                                    // 1 time. typeOneTime holds the latest type 1 time
                                                    // still waiting for a following type 2 entry.
                                                    if (accountType == 1)
                                                    {
                                                        if (AreDatesEqual(firstTypeOneTime, DateTime.MinValue))
                                                        {
                                                            firstTypeOneTime = date;
                                                        }
                                                        typeOneTime = date;
                                                    }
                                                    // Each type 2 entry measures gaps back to earlier
                                                    // entries. Take entries at seconds 100 (type 1), 103
                                                    // (type 2), 110 (type 1) and 115 (type 2).
                                                    // firstInterval is 3, typeOneInterval is 3, and
                                                    // typeOneIntervals collects 3 and then 5.
                                                    if (accountType == 2)
                                                    {
                                                        if (firstInterval == -1)
                                                        {
                                                            // firstInterval is measured from the earliest time
                                                            // seen so far in processing order, not from the
                                                            // final earliest time, because firstTime can still
                                                            // move earlier afterwards.
                                                            firstInterval = (int)RoundUpValue(SubtractDates(date, firstTime).TotalSeconds);
                                                        }
                                                        if (typeOneInterval == -1 && AreDatesDifferent(firstTypeOneTime, DateTime.MinValue))
                                                        {
                                                            typeOneInterval = (int)RoundUpValue(SubtractDates(date, firstTypeOneTime).TotalSeconds);
                                                        }
                                                        // A pending type 1 time is consumed by the first
                                                        // type 2 entry after it and reset. A second type 2
                                                        // entry without a new type 1 between them adds
                                                        // nothing.
                                                        if (AreDatesDifferent(typeOneTime, DateTime.MinValue))
                                                        {
                                                            typeOneIntervals.Add((int)RoundUpValue(SubtractDates(date, typeOneTime).TotalSeconds));
                                                            typeOneTime = DateTime.MinValue;
                                                        }
                                                    }
                                                    // The account row repeats the parent's record id, ID
                                                    // and record key; subfield 9 is stored undecoded.
                                                    AddParameterWithValue(accountParameters, LookupText(215900), recordId);
                                                    AddParameterWithValue(accountParameters, LookupText(204232), ID);
                                                    AddParameterWithValue(accountParameters, LookupText(204154), accountName);
                                                    AddParameterWithValue(accountParameters, LookupText(217102), ToCheckedInt(accountFields[2]));
                                                    AddParameterWithValue(accountParameters, LookupText(217122), ToCheckedInt(accountFields[3]));
                                                    AddParameterWithValue(accountParameters, LookupText(216986), date);
                                                    AddParameterWithValue(accountParameters, LookupText(217150), DecodeUrl(accountFields[4]));
                                                    AddParameterWithValue(accountParameters, LookupText(217168), DecodeUrl(accountFields[5]));
                                                    AddParameterWithValue(accountParameters, LookupText(216468), DecodeUrl(accountFields[6]));
                                                    AddParameterWithValue(accountParameters, LookupText(217194), DecodeUrl(accountFields[7]));
                                                    AddParameterWithValue(accountParameters, LookupText(216944), DecodeUrl(accountFields[8]));
                                                    AddParameterWithValue(accountParameters, LookupText(217224), accountFields[9]);
                                                    // Older entries with only 10 or 11 subfields get an
                                                    // empty string and 0 for the missing optional
                                                    // columns instead of failing on the index.
                                                    AddParameterWithValue(accountParameters, LookupText(217240), accountFields.Length > 10 ? DecodeUrl(accountFields[10]) : string.Empty);
                                                    AddParameterWithValue(accountParameters, LookupText(217260), accountFields.Length > 11 ? ToCheckedInt(accountFields[11]) : 0);
                                                    AddParameterWithValue(accountParameters, LookupText(215924), recordKey);
                                                    ExecuteCommandNonQuery(command_insert_account);
                                                    // Every inserted account name is appended with the
                                                    // separator, regardless of its type.
                                                    accountNames = (string)ConcatThreeStrings(accountNames, accountName, LookupText(826));
                                                }
                                            }
                                            // activeSeconds is the span between the earliest and
                                            // latest account times. For the example times 100 to
                                            // 115 it is 15; it stays 0 when no valid account entry
                                            // existed.
                                            if (AreDatesDifferent(firstTime, DateTime.MinValue) && AreDatesDifferent(lastTime, DateTime.MinValue))
                                            {
                                                activeSeconds = (long)RoundUpValue(SubtractDates(lastTime, firstTime).TotalSeconds);
                                            }
                                            AddParameterWithValue(recordParameters, LookupText(217284), accountNames);
                                            AddParameterWithValue(recordParameters, LookupText(217306), mainAccountName);
                                            AddParameterWithValue(recordParameters, LookupText(217330), otherAccountNames);
                                            AddParameterWithValue(recordParameters, LookupText(217358), activeSeconds);
                                            AddParameterWithValue(recordParameters, LookupText(217378), AreDatesEqual(lastTime, DateTime.MinValue) ? (object)DBNull.Value : lastTime);
                                            // firstInterval and typeOneInterval are written as -1
                                            // when no matching type 2 entry was found.
                                            AddParameterWithValue(recordParameters, LookupText(217406), firstInterval);
                                            AddParameterWithValue(recordParameters, LookupText(217432), typeOneInterval);
                                            // The average of the collected intervals is truncated
                                            // by the int cast, so intervals 3 and 4 give 3; with
                                            // no intervals the column is 0.
                                            AddParameterWithValue(recordParameters, LookupText(217462), CountIntList(typeOneIntervals) == 0 ? 0 : (int)typeOneIntervals.Average());

                                            int score = ToCheckedInt(contentarry[42]);
                                            int scoreOther = ToCheckedInt(contentarry[43]);
                                            AddParameterWithValue(recordParameters, LookupText(217482), score);
                                            AddParameterWithValue(recordParameters, LookupText(217500), scoreOther);
                                            int level = ToCheckedInt(contentarry[44]);
                                            // Only a level of 2 from field 44 can be upgraded.
                                            // Meeting both "best" thresholds gives 4, otherwise
                                            // meeting both "good" thresholds gives 3, and any
                                            // other score pair keeps 2.
                                            if (level == 2)
                                            {
                                                if (score >= GetChatTypeBestValue() && scoreOther >= GetChatTypeBestOther())
                                                {
                                                    level = 4;
                                                }
                                                else if (score >= GetChatTypeGoodValue() && scoreOther >= GetChatTypeGoodOther())
                                                {
                                                    level = 3;
                                                }
                                            }
                                            AddParameterWithValue(recordParameters, LookupText(217518), level);
                                            AddParameterWithValue(recordParameters, LookupText(217546), ToCheckedInt(contentarry[45]));
                                            AddParameterWithValue(recordParameters, LookupText(217572), DecodeUrl(contentarry[46]));
                                            AddParameterWithValue(recordParameters, LookupText(217606), DecodeUrl(contentarry[47]));
                                            AddParameterWithValue(recordParameters, LookupText(217620), ToCheckedLong(contentarry[48]));
                                            date = ParseTicksToDate(contentarry[49]);
                                            AddParameterWithValue(recordParameters, LookupText(217648), AreDatesEqual(date, DateTime.MinValue) ? (object)DBNull.Value : date);
                                            AddParameterWithValue(recordParameters, LookupText(217680), DecodeUrl(contentarry[50]));
                                            AddParameterWithValue(recordParameters, LookupText(217702), DecodeUrl(contentarry[51]));
                                            AddParameterWithValue(recordParameters, LookupText(217732), ToCheckedInt(contentarry[52]));
                                            // This column is always written as 0 for imported
                                            // lines.
                                            AddParameterWithValue(recordParameters, LookupText(204200), 0);

                                            long duration = 0L;
                                            // Duration is computed only when the start precedes a
                                            // real end time. An end 330 seconds after the start
                                            // yields 330; a missing or earlier end leaves 0.
                                            if (IsEarlierThan(startTime, endTime) && IsLaterThan(endTime, DateTime.MinValue))
                                            {
                                                duration = (long)RoundUpValue(SubtractDates(endTime, startTime).TotalSeconds);
                                            }
                                            AddParameterWithValue(recordParameters, LookupText(217760), duration);
                                            // Search classification: 0 when there is no search
                                            // URL, 1 when a search engine was recognised, and 2
                                            // when a search URL exists but no engine matched.
                                            AddParameterWithValue(recordParameters, LookupText(217782), IsEmptyText(searchUrl) ? 0 : IsEmptyText(searchEngine) ? 2 : 1);
                                            AddParameterWithValue(recordParameters, LookupText(217804), GetDomainOf(referrerUrl));
                                            // Falls back to the bare search domain when no engine
                                            // name was found.
                                            AddParameterWithValue(recordParameters, LookupText(217836), !IsEmptyText(searchEngine) ? searchEngine : searchDomain);
                                            AddParameterWithValue(recordParameters, LookupText(217872), GetDomainOf(targetUrl));
                                            // Fields 53 to 56 are bound only when the line has at
                                            // least 57 fields; shorter lines get DBNull, so every
                                            // parameter the insert expects is still present.
                                            if (contentarry.Length > 56)
                                            {
                                                AddParameterWithValue(recordParameters, LookupText(217906), contentarry[53]);
                                                AddParameterWithValue(recordParameters, LookupText(217922), contentarry[54]);
                                                AddParameterWithValue(recordParameters, LookupText(217942), DecodeUrl(contentarry[55]));
                                                AddParameterWithValue(recordParameters, LookupText(217962), contentarry[56]);
                                            }
                                            else
                                            {
                                                AddParameterWithValue(recordParameters, LookupText(217906), DBNull.Value);
                                                AddParameterWithValue(recordParameters, LookupText(217922), DBNull.Value);
                                                AddParameterWithValue(recordParameters, LookupText(217942), DBNull.Value);
                                                AddParameterWithValue(recordParameters, LookupText(217962), DBNull.Value);
                                            }
                                            // Fields 57 to 62 need at least 63 fields and are
                                            // otherwise bound as DBNull.
                                            if (contentarry.Length > 62)
                                            {
                                                AddParameterWithValue(recordParameters, LookupText(217980), ToCheckedInt(contentarry[57]));
                                                AddParameterWithValue(recordParameters, LookupText(217992), DecodeUrl(contentarry[58]));
                                                AddParameterWithValue(recordParameters, LookupText(218012), DecodeUrl(contentarry[59]));
                                                AddParameterWithValue(recordParameters, LookupText(218034), DecodeUrl(contentarry[60]));
                                                AddParameterWithValue(recordParameters, LookupText(218048), DecodeUrl(contentarry[61]));
                                                AddParameterWithValue(recordParameters, LookupText(218066), DecodeUrl(contentarry[62]));
                                            }
                                            else
                                            {
                                                AddParameterWithValue(recordParameters, LookupText(217980), DBNull.Value);
                                                AddParameterWithValue(recordParameters, LookupText(217992), DBNull.Value);
                                                AddParameterWithValue(recordParameters, LookupText(218012), DBNull.Value);
                                                AddParameterWithValue(recordParameters, LookupText(218034), DBNull.Value);
                                                AddParameterWithValue(recordParameters, LookupText(218048), DBNull.Value);
                                                AddParameterWithValue(recordParameters, LookupText(218066), DBNull.Value);
                                            }
                                            // Field 63 is used only for record types 3, 4, 6 and 7
                                            // on lines with at least 64 fields; every other line
                                            // stores DBNull.
                                            if ((recordType == 3 || recordType == 4 || recordType == 6 || recordType == 7) && contentarry.Length > 63)
                                            {
                                                AddParameterWithValue(recordParameters, LookupText(218088), ToCheckedInt(contentarry[63]));
                                            }
                                            else
                                            {
                                                AddParameterWithValue(recordParameters, LookupText(218088), DBNull.Value);
                                            }
                                            // The record row is inserted last for its line, after
                                            // all of its item and account rows.
                                            ExecuteCommandNonQuery(command_insert_record);
                                        }
                                    }
                                    CloseStream(fs);
                                }
                                // Commit happens only after the whole file has been read. Reaching
                                // it is the only way the method returns true.
                                CommitTransaction(sqlTrans);
                                bret = true;
                            }
                            catch (Exception ee)
                            {
                                // Any failure while reading or inserting is logged with its full
                                // exception text, and the transaction is rolled back, so no line
                                // of this file stays stored.
                                LogMessage2(ConcatStrings(LookupText(218108), ee.ToString()));
                                RollbackTransaction(sqlTrans);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Catches failures outside the transaction scope, such as opening the
                    // connection, the preparatory statement or reading the starting ID; these are
                    // logged and false is returned.
                    LogMessage2(ConcatStrings(LookupText(218108), ex.ToString()));
                }
            }
            finally
            {
                // The finally block releases dataLock whenever control leaves the outer try,
                // including after a caught exception.
                ReleaseWriteLock(dataLock);
            }
            return bret;
        }
    }
}
