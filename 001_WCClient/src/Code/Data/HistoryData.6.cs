/*
 * Writes chat message rows into a SQLite history database, either one MessageItem at a time or in
 * bulk from a space-separated log file. Both paths take the class's dataLock write lock and open a
 * fresh connection from _ConnectionString. Inside one transaction, each first runs a scalar lookup
 * keyed by session id, then an insert whose thirteen parameters are built from the same lookup
 * keys. A row is inserted only when the lookup yields a nonzero value, which becomes the insert's
 * first parameter. Exceptions inside the try blocks are logged through LogMessage2 and reported as
 * a false return rather than rethrown.
 */
namespace WCClient.Code.Data
{
    using System;
    using System.Data;
    using System.Data.SQLite;
    using System.IO;
    using System.Text;
    using WCClient.Code.Models;

    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// Returns true once the insert has run; returns false when the connection string is empty,
        /// when the session lookup yields 0, or when a step throws. Unlike SaveReplyLogData, it
        /// waits on the write lock with no timeout.
        /// </summary>
        public bool AddMessageItem(MessageItem msg)
        {
            bool flag = false;
            // An empty connection string is logged and rejected before the lock is requested, so
            // the finally block is never reached on this path.
            if (IsEmptyText(this._ConnectionString))
            {
                LogMessage2(LookupText(220630));
                return flag;
            }
            try
            {
                // Held across the whole connect, lookup and insert sequence so other users of
                // dataLock cannot interleave with it; the finally block releases it.
                dataLock.EnterWriteLock();
                using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                {
                    connection.Open();
                    using (SQLiteTransaction transaction = (SQLiteTransaction) connection.BeginTransaction())
                    {
                        // "rename" carries the scalar lookup; its single Int64 parameter is bound
                        // to the message's session id.
                        using (SQLiteCommand rename = new SQLiteCommand(connection))
                        {
                            rename.CommandText = (string) LookupText(219740);
                            SQLiteParameter idParameter = new SQLiteParameter((string) LookupText(215900), DbType.Int64);
                            rename.Parameters.Add(idParameter);
                            using (SQLiteCommand command3 = new SQLiteCommand(connection))
                            {
                                SQLiteParameter parameter = new SQLiteParameter((string) LookupText(204232), DbType.Int64);
                                command3.Parameters.Add(parameter);
                                SQLiteParameter parameter2 = new SQLiteParameter((string) LookupText(217224), DbType.String);
                                command3.Parameters.Add(parameter2);
                                SQLiteParameter parameter3 = new SQLiteParameter((string) LookupText(204154), DbType.String);
                                command3.Parameters.Add(parameter3);
                                SQLiteParameter parameter4 = new SQLiteParameter((string) LookupText(217102), DbType.Int32);
                                command3.Parameters.Add(parameter4);
                                SQLiteParameter parameter5 = new SQLiteParameter((string) LookupText(217122), DbType.Int32);
                                command3.Parameters.Add(parameter5);
                                SQLiteParameter parameter6 = new SQLiteParameter((string) LookupText(216986), DbType.DateTime);
                                command3.Parameters.Add(parameter6);
                                SQLiteParameter parameter7 = new SQLiteParameter((string) LookupText(215900), DbType.Int64);
                                command3.Parameters.Add(parameter7);
                                SQLiteParameter parameter8 = new SQLiteParameter((string) LookupText(216944), DbType.String);
                                command3.Parameters.Add(parameter8);
                                SQLiteParameter parameter9 = new SQLiteParameter((string) LookupText(217150), DbType.String);
                                command3.Parameters.Add(parameter9);
                                SQLiteParameter parameter10 = new SQLiteParameter((string) LookupText(217168), DbType.String);
                                command3.Parameters.Add(parameter10);
                                SQLiteParameter parameter11 = new SQLiteParameter((string) LookupText(216468), DbType.String);
                                command3.Parameters.Add(parameter11);
                                SQLiteParameter parameter12 = new SQLiteParameter((string) LookupText(217194), DbType.String);
                                command3.Parameters.Add(parameter12);
                                SQLiteParameter parameter13 = new SQLiteParameter((string) LookupText(219862), DbType.Int32);
                                command3.Parameters.Add(parameter13);
                                command3.CommandText = (string) LookupText(219882);
                                long result = 0L;
                                // The session id feeds both this lookup and, further down, the
                                // insert's own session parameter under the same lookup key.
                                idParameter.Value = GetMessageSessionId(msg);
                                result = ToCheckedLong(rename.ExecuteScalar());
                                // Returning here skips Commit, so the transaction is disposed
                                // uncommitted and nothing is written; the caller gets false.
                                if (result == 0L)
                                {
                                    return flag;
                                }
                                // The nonzero lookup result, not the session id itself, fills the
                                // insert's first parameter.
                                parameter.Value = result;
                                parameter2.Value = GetMessageId(msg);
                                parameter3.Value = GetMessageContent(msg);
                                parameter4.Value = GetMessageType(msg);
                                parameter5.Value = GetMessageContentType(msg);
                                parameter6.Value = GetMessageCreateTime(msg);
                                parameter7.Value = GetMessageSessionId(msg);
                                parameter8.Value = GetMessageOther(msg);
                                parameter9.Value = GetMessageSender(msg);
                                parameter10.Value = GetMessageSenderName(msg);
                                parameter11.Value = GetMessageReceiver(msg);
                                // A single added message always stores an empty string and a fixed
                                // 1 in the last two parameters; the log import can replace the 1.
                                parameter12.Value = string.Empty;
                                parameter13.Value = 1;
                                command3.ExecuteNonQuery();
                                flag = true;
                            }
                        }
                        transaction.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                LogMessage2("AddMessageItem Error:" + exception.ToString());
            }
            finally
            {
                dataLock.ExitWriteLock();
            }
            return flag;
        }

        /// <summary>
        /// Imports every usable line of logfile in one transaction and returns true once that
        /// transaction commits. Any exception, such as a missing file, is logged and yields false
        /// with nothing committed.
        /// </summary>
        public bool SaveReplyLogData(string logfile)
        {
            bool flag = false;
            if (IsEmptyText(this._ConnectionString))
            {
                LogMessage2(LookupText(219658));
                return flag;
            }
            try
            {
                // Waits at most 10,000 ms (0x2710) for the write lock; on timeout the whole body
                // is skipped and false is returned without any log entry.
                if (dataLock.TryEnterWriteLock(0x2710))
                {
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        connection.Open();
                        using (SQLiteCommand command = new SQLiteCommand(connection))
                        {
                            // Runs one extra command on the connection before the transaction
                            // begins; its scalar result is discarded.
                            command.CommandText = (string) LookupText(82988);
                            command.ExecuteScalar();
                        }
                        // Every line's insert runs on this connection inside this single
                        // transaction, so the import is all or nothing: an exception on any line
                        // leaves the whole batch uncommitted.
                        using (SQLiteTransaction transaction = (SQLiteTransaction) connection.BeginTransaction())
                        {
                            using (SQLiteCommand command2 = new SQLiteCommand(connection))
                            {
                                command2.CommandText = (string) LookupText(219740);
                                SQLiteParameter parameter = new SQLiteParameter((string) LookupText(215900), DbType.Int64);
                                command2.Parameters.Add(parameter);
                                // Uses the same lookup and insert shapes and lookup keys as
                                // AddMessageItem, so both paths fill the same parameters.
                                using (SQLiteCommand command3 = new SQLiteCommand(connection))
                                {
                                    SQLiteParameter parameter2 = new SQLiteParameter((string) LookupText(204232), DbType.Int64);
                                    command3.Parameters.Add(parameter2);
                                    SQLiteParameter parameter3 = new SQLiteParameter((string) LookupText(217224), DbType.String);
                                    command3.Parameters.Add(parameter3);
                                    SQLiteParameter parameter4 = new SQLiteParameter((string) LookupText(204154), DbType.String);
                                    command3.Parameters.Add(parameter4);
                                    SQLiteParameter parameter5 = new SQLiteParameter((string) LookupText(217102), DbType.Int32);
                                    command3.Parameters.Add(parameter5);
                                    SQLiteParameter parameter6 = new SQLiteParameter((string) LookupText(217122), DbType.Int32);
                                    command3.Parameters.Add(parameter6);
                                    SQLiteParameter parameter7 = new SQLiteParameter((string) LookupText(216986), DbType.DateTime);
                                    command3.Parameters.Add(parameter7);
                                    SQLiteParameter parameter8 = new SQLiteParameter((string) LookupText(215900), DbType.Int64);
                                    command3.Parameters.Add(parameter8);
                                    SQLiteParameter parameter9 = new SQLiteParameter((string) LookupText(216944), DbType.String);
                                    command3.Parameters.Add(parameter9);
                                    SQLiteParameter parameter10 = new SQLiteParameter((string) LookupText(217150), DbType.String);
                                    command3.Parameters.Add(parameter10);
                                    SQLiteParameter parameter11 = new SQLiteParameter((string) LookupText(217168), DbType.String);
                                    command3.Parameters.Add(parameter11);
                                    SQLiteParameter parameter12 = new SQLiteParameter((string) LookupText(216468), DbType.String);
                                    command3.Parameters.Add(parameter12);
                                    SQLiteParameter parameter13 = new SQLiteParameter((string) LookupText(217194), DbType.String);
                                    command3.Parameters.Add(parameter13);
                                    SQLiteParameter parameter14 = new SQLiteParameter((string) LookupText(219862), DbType.Int32);
                                    command3.Parameters.Add(parameter14);
                                    command3.CommandText = (string) LookupText(219882);
                                    long num2 = 0L;
                                    long num3 = 0L;
                                    // FileShare.ReadWrite lets the file be opened even while
                                    // another handle has it open for writing.
                                    using (FileStream stream = new FileStream(logfile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                                    {
                                        using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
                                        {
                                            char[] separator = new char[] { ' ' };
                                            string str = null;
                                            // Each line is split on single spaces, so two adjacent
                                            // spaces produce an empty field and shift every later
                                            // position.
                                            while ((str = reader.ReadLine()) != null)
                                            {
                                                string[] strArray = str.Split(separator);
                                                // Lines with fewer than ten fields are skipped
                                                // silently. Only fields 0 through 9, plus an
                                                // optional field 10, are read.
                                                if (strArray.Length < 2)
                                                {
                                                    continue;
                                                }
                                                if (strArray.Length < 10)
                                                {
                                                    continue;
                                                }
                                                // Field 0 is the session id; it drives the lookup
                                                // and is also stored as the insert's session
                                                // parameter.
                                                num2 = ToCheckedLong(strArray[0]);
                                                parameter.Value = num2;
                                                num3 = ToCheckedLong(command2.ExecuteScalar());
                                                // A line whose session lookup yields 0 is skipped,
                                                // and the remaining lines are still processed.
                                                if (num3 == 0L)
                                                {
                                                    continue;
                                                }
                                                parameter2.Value = num3;
                                                // Field 8 is the message id, 4 the content, 5 and 6
                                                // the two Int32 values, 7 the timestamp, 9 the extra
                                                // text, 1 the sender, 2 the sender name and 3 the
                                                // receiver. Fields 2, 4 and 9 pass through DecodeUrl
                                                // before binding.
                                                parameter3.Value = strArray[8];
                                                parameter4.Value = DecodeUrl(strArray[4]);
                                                parameter5.Value = ToCheckedInt(strArray[5]);
                                                parameter6.Value = ToCheckedInt(strArray[6]);
                                                // Field 7 is taken as DateTime ticks: 0 gives
                                                // DateTime.MinValue, and a value outside the tick
                                                // range throws, which rolls back the entire import.
                                                parameter7.Value = new DateTime(ToCheckedLong(strArray[7]));
                                                parameter8.Value = num2;
                                                parameter9.Value = DecodeUrl(strArray[9]);
                                                parameter10.Value = strArray[1];
                                                parameter11.Value = DecodeUrl(strArray[2]);
                                                parameter12.Value = strArray[3];
                                                parameter13.Value = string.Empty;
                                                // Defaults to 1 as in AddMessageItem; a line with an
                                                // eleventh field such as "3" stores 3 instead.
                                                parameter14.Value = 1;
                                                if (strArray.Length > 10)
                                                {
                                                    parameter14.Value = ToCheckedInt(strArray[10]);
                                                }
                                                command3.ExecuteNonQuery();
                                            }
                                        }
                                        stream.Close();
                                    }
                                }
                            }
                            transaction.Commit();
                            // flag turns true only after Commit returns, so a failed commit still
                            // reports false.
                            flag = true;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                LogMessage2("SaveReplyLogData Error:" + exception.ToString());
            }
            finally
            {
                // Checked because the timed acquire may have failed, in which case there is no
                // lock to release.
                if (dataLock.IsWriteLockHeld)
                {
                    dataLock.ExitWriteLock();
                }
            }
            return flag;
        }
    }
}
