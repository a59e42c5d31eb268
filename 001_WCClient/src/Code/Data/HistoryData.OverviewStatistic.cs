/*
 * Reads a set of aggregate figures for the period from begin to end out of the SQLite store and
 * packs them into one OverviewItem. Each figure comes from a scalar query run through SQLiteHelper
 * on one connection and inside one transaction, and all queries share the same two parameters. A
 * read lock on dataLock is held for the whole call. Rates and averages are derived from earlier
 * figures only when their divisor is positive. Failures are logged, and a failure inside the query
 * block yields null rather than a partly filled item.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using WCClient.Code.Models;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        #region Read Overview

        [MethodImpl(MethodImplOptions.NoInlining)]
        public OverviewItem GetOverviewStatistic(DateTime begin, DateTime end)
        {
            OverviewItem result = null;

            // Without a connection string nothing is queried: the message is logged and null is
            // returned before any lock is taken.
            if (IsEmptyText(_ConnectionString))
            {
                LogMessage2(LookupText(220766));
                return result;
            }

            try
            {
                try
                {
                    // The lock is taken inside the try so that the finally below always releases
                    // it, even when opening the connection or starting the transaction throws.
                    AcquireReadLock(dataLock);
                    using (SQLiteConnection connection = new SQLiteConnection(_ConnectionString))
                    {
                        OpenConnection(connection);
                        using (SQLiteTransaction tran = (SQLiteTransaction)StartTransaction(connection))
                        {
                            // create command
                            using (SQLiteCommand command = new SQLiteCommand(connection))
                            {
                                SQLiteHelper helper = new SQLiteHelper(command);

                                try
                                {
                                    // One parameter set, keyed by looked-up names, is reused for
                                    // every query below, so each statement is bound to the same
                                    // begin and end values.
                                    Dictionary<string, object> param = new Dictionary<string, object>();
                                    param.Add(LookupText(14208), begin);
                                    param.Add(LookupText(14222), end);

                                    string sql;

                                    // The item is created before the first query so the setters
                                    // have a target; the catch below throws it away again if any
                                    // later query fails.
                                    result = new OverviewItem();

                                    sql = LookupText(220856);
                                    SetOverviewVisitorCount(result, helper.ExecuteScalar<int>(sql, param));

                                    sql = LookupText(221076);
                                    SetOverviewVisitCount(result, helper.ExecuteScalar<int>(sql, param));

                                    sql = LookupText(221264);
                                    SetOverviewChatCount(result, ToCheckedInt(helper.ExecuteScalar(sql, param)));

                                    sql = LookupText(221478);
                                    SetOverviewValidChatCount(result, helper.ExecuteScalar<int>(sql, param));

                                    bool hasVisitors = GetOverviewVisitorCount(result) > 0;
                                    // This check guards the division. With zero visitors the rate
                                    // setter is not called and the item keeps its default. For
                                    // example, 5 chats over 20 visitors gives 5 / 20 * 100 = 25,
                                    // which is formatted with a looked-up format string and joined
                                    // with a looked-up suffix.
                                    if (hasVisitors)
                                    {
                                        double chatRate = (ToDouble(GetOverviewChatCount(result)) / ToDouble(GetOverviewVisitorCount(result))) * 100d;
                                        SetOverviewChatRate(result, ConcatStrings(chatRate.ToString(LookupText(175524)), LookupText(85878)));
                                    }

                                    sql = LookupText(221704);
                                    SetOverviewInviteCount(result, helper.ExecuteScalar<int>(sql, param));

                                    hasVisitors = GetOverviewVisitorCount(result) > 0;
                                    if (hasVisitors)
                                    {
                                        double inviteRate = (ToDouble(GetOverviewInviteCount(result)) / ToDouble(GetOverviewVisitorCount(result))) * 100d;
                                        SetOverviewInviteRate(result, ConcatStrings(inviteRate.ToString(LookupText(175524)), LookupText(85878)));
                                    }

                                    sql = LookupText(221930);
                                    // These two scalars are read untyped, converted with
                                    // ToCheckedInt and summed into the message count; values of 12
                                    // and 3 store 15.
                                    int firstMessageCount = ToCheckedInt(helper.ExecuteScalar(sql, param));

                                    sql = LookupText(222124);
                                    int secondMessageCount = ToCheckedInt(helper.ExecuteScalar(sql, param));

                                    SetOverviewMessageCount(result, firstMessageCount + secondMessageCount);

                                    sql = LookupText(222318);
                                    int totalMessages = ToCheckedInt(helper.ExecuteScalar(sql, param));

                                    bool hasChats = GetOverviewChatCount(result) > 0;
                                    // Both averages divide by the chat count set earlier. For
                                    // example, 17 messages over 4 chats gives 4.25, which passes
                                    // through RoundUpValue before it is stored. With no chats
                                    // neither average is set.
                                    if (hasChats)
                                    {
                                        SetOverviewAverageMessageCount(result, RoundUpValue((double)totalMessages / (double)GetOverviewChatCount(result)));
                                    }

                                    sql = LookupText(222564);
                                    int totalDuration = ToCheckedInt(helper.ExecuteScalar(sql, param));

                                    hasChats = GetOverviewChatCount(result) > 0;
                                    if (hasChats)
                                    {
                                        SetOverviewAverageDuration(result, RoundUpValue((double)totalDuration / (double)GetOverviewChatCount(result)));
                                    }

                                    // The transaction is committed only after every query has
                                    // succeeded; the catch below rolls it back instead.
                                    CommitTransaction(tran);
                                }
                                catch (Exception ex)
                                {
                                    // The partly filled item is dropped so that a failed query
                                    // returns null instead of incomplete figures.
                                    result = null;
                                    LogMessage2(ConcatStrings(LookupText(222760), ex.ToString()));
                                    RollbackTransaction(tran);
                                }

                                CloseConnection(connection);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This catches failures outside the query block, such as opening the
                    // connection or starting the transaction, where result is still null.
                    LogMessage2(ConcatStrings(LookupText(222760), ex.ToString()));
                }
            }
            finally
            {
                ReleaseReadLock(dataLock);
            }

            return result;
        }
        #endregion
    }
}
