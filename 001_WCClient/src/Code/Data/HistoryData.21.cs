/*
 * Builds per-operator report rows from the SQLite history: one method counts chats, replies,
 * messages, transfers, waits and ratings for each chat server name, and the other adds up the
 * seconds each log operator spent in each status. Both follow the same path. Each refuses to run
 * without a connection string, takes dataLock in read mode and opens one connection. It then lists
 * the distinct names and runs a series of queries through one SQLiteHelper, rebinding
 * @operatorname for each name. A caller-supplied where fragment is spliced into most queries. Any
 * exception is logged and yields null instead of a partial list, and null is also returned when no
 * names match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;

using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// Returns one StatisticsServiceItem per distinct chat.servername, in name order. Each
        /// figure comes from its own scalar query on the same open connection, up to eighteen
        /// queries per name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public List<StatisticsServiceItem> GetServiceStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            List<StatisticsServiceItem> result = null;
            // Checked before the lock is taken, so an unconfigured instance logs and returns null
            // without touching dataLock.
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log(LanguageHelper.GetText("historydata_3"));
                return result;
            }

            try
            {
                // Held in read mode for the whole report; the finally below releases it on every
                // path, including the early return when no names are found.
                dataLock.EnterReadLock();

                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        // One helper wraps the single command, so every query below runs in
                        // sequence on this one connection.
                        SQLiteHelper helper = new SQLiteHelper(cmd);

                        try
                        {

                            // The built-in SQL never uses @begin and @end; they are bound so the
                            // where fragment can refer to them, for example as BETWEEN @begin AND
                            // @end.
                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            parameters.Add("@begin", begin);
                            parameters.Add("@end", end);
                            string sql = string.Empty;
                            sql = "SELECT DISTINCT servername FROM chat";
                            // The where fragment is raw SQL, appended after WHERE here and after
                            // AND in the per-name queries. It must be a complete boolean
                            // expression that is valid against chat and against the tables joined
                            // below.
                            sql += string.IsNullOrEmpty(where) ? "" : " WHERE " + where;
                            sql += " ORDER BY servername;";

                            DataTable dt = helper.Select(sql, parameters);

                            // When no name matches, the method returns null rather than an empty
                            // list.
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return result;
                            }
                            else
                            {
                                result = new List<StatisticsServiceItem>();
                            }

                            string operatorname = string.Empty;
                            foreach (DataRow dr in dt.Rows)
                            {
                                operatorname = dr["servername"].ToString();

                                StatisticsServiceItem item = new StatisticsServiceItem();
                                item.operatorname = operatorname;
                                // The dictionary is reused for every name; assigning by key
                                // overwrites the previous operator's value, where Add would throw
                                // on the existing key.
                                parameters["@operatorname"] = operatorname;

                                //计算总对话数
                                sql = @"SELECT COUNT(id) FROM chat WHERE servername = @operatorname ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // Total chats for this name within the where filter; it is the
                                // denominator for the miss, delay, wait, reply and overall rating
                                // figures below.
                                item.chatcount = helper.ExecuteScalar<int>(sql, parameters);

                                //计算有效对话数
                                sql = @"SELECT COUNT(id) FROM chat WHERE servername = @operatorname AND visitormsgcount>0 ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // A chat counts as valid when the visitor sent at least one
                                // message.
                                item.validchat = helper.ExecuteScalar<int>(sql, parameters);

                                //计算未回复的客人
                                sql = @"SELECT COUNT(id) FROM chat WHERE servername = @operatorname AND rpcount=0 AND visitormsgcount>0 ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // Missed chats are valid chats with rpcount=0.
                                item.misschat = helper.ExecuteScalar<int>(sql, parameters);

                                // Guarded so a zero count never divides. For example, 3 missed of
                                // 8 chats gives 3/8*100 = 37.5, formatted with two decimals as
                                // 37.50%, using the current culture's decimal separator.
                                if (item.misschat > 0 && item.chatcount > 0)
                                {
                                    item.misschatrate = ((CheckData.Check_Double(item.misschat) / CheckData.Check_Double(item.chatcount)) * 100).ToString("f2") + "%";
                                }

                                //计算首次回复时长超过设置个数的会话
                                sql = @"SELECT COUNT(id) FROM chat WHERE servername = @operatorname AND firstrpspan>" + LanguageHelper.settings._WarningSetting.DelayWarningSecond.ToString() + " ";
                                // DelayWarningSecond is written into the SQL text rather than
                                // bound, so the count uses whichever setting is loaded when the
                                // report runs; chats whose firstrpspan is above it count as
                                // delayed.
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                item.delaychat = helper.ExecuteScalar<int>(sql, parameters);

                                // Uses the same guard and formula as misschatrate, over delayed
                                // chats.
                                if (item.delaychat > 0 && item.chatcount > 0)
                                {
                                    item.delaychatrate = ((CheckData.Check_Double(item.delaychat) / CheckData.Check_Double(item.chatcount)) * 100).ToString("f2") + "%";
                                }
                                //计算消息数
                                sql = @"SELECT COUNT(chatrecord.id) FROM chat,chatrecord WHERE chat.id=chatrecord.chatid and chat.servername = @operatorname ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // Messages come from two tables, chatrecord and multimsgrecord,
                                // each joined to this operator's chats; the two counts are added
                                // into msgcount.
                                int g1 = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));

                                sql = @"SELECT COUNT(multimsgrecord.id) FROM chat,multimsgrecord WHERE chat.id=multimsgrecord.chatid and chat.servername = @operatorname ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                int g2 = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));

                                item.msgcount = g1 + g2;

                                //计算转接中的对话的个数
                                sql = @"SELECT COUNT(chat.id) FROM chat WHERE chat.servername = @operatorname AND chat.iscomplete=0 ";
                                // Counts this name's chats with iscomplete=0. This query and the
                                // next take no where fragment, so they span all stored rows.
                                item.transferchat = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));

                                //计算已经完成转接的对话的个数
                                sql = @"SELECT COUNT(tr.id) FROM transfer as tr WHERE tr.toname = @operatorname ";
                                // Matches transfer rows by their toname, not through the chat
                                // table.
                                item.transferedchat = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));

                                //计算客人等待总时长
                                sql = @"SELECT SUM(waitspan) FROM chat WHERE servername = @operatorname ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // SUM over no matching rows gives SQL NULL rather than 0; the raw
                                // scalar goes through Check_Int for conversion.
                                int llsp = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));
                                if (item.chatcount > 0)
                                {
                                    // The average rounds up: a total waitspan of 125 over 4 chats
                                    // gives 31.25, stored as 32.
                                    item.avgspan = Math.Ceiling((double)llsp / (double)item.chatcount);
                                }

                                //计算客人平均回复时长
                                sql = @"SELECT SUM(replyspan) FROM chat WHERE servername = @operatorname ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                int tltime = CheckData.Check_Int(helper.ExecuteScalar(sql, parameters));
                                if (item.chatcount > 0)
                                {
                                    // Same round-up over the total replyspan; left unset when
                                    // there are no chats.
                                    item.avgrptime = Math.Ceiling((double)tltime / (double)item.chatcount);
                                }

                                //统计邀请不满意数
                                sql = @"SELECT COUNT(chat.id) FROM chat WHERE chat.servername = @operatorname AND chat.inviteevaluatestatus IN(2,4) ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // Chats whose inviteevaluatestatus is 2 or 4 are counted into
                                // invalidcount.
                                item.invalidcount = helper.ExecuteScalar<int>(sql, parameters);

                                //计算总评价数
                                sql = @"SELECT COUNT(evaluationid) FROM evaluation,chat WHERE evaluation.chatid = chat.id AND chat.servername = @operatorname ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // Counts evaluation rows joined to this operator's chats, so a
                                // chat with several evaluations adds more than one.
                                item.generalcount = helper.ExecuteScalar<int>(sql, parameters);

                                sql = @"SELECT COUNT(chat.id) FROM chat WHERE chat.servername = @operatorname AND (chat.visitoractivestatus=1 OR chat.visitoractivestatus=7) ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // goodcount comes from chat.visitoractivestatus 1 or 7, not from
                                // the evaluation table.
                                item.goodcount = helper.ExecuteScalar<int>(sql, parameters);

                                sql = @"SELECT COUNT(evaluationid) FROM evaluation,chat WHERE evaluation.chatid = chat.id AND chat.servername = @operatorname AND grade=2 ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // bestcount counts grade=2 evaluations; scoregood below runs the
                                // same query, but only when the guard passes.
                                item.bestcount = helper.ExecuteScalar<int>(sql, parameters);

                                //计算邀请评价率

                                sql = @"SELECT COUNT(chatid) FROM chat WHERE chat.servername = @operatorname AND (chat.inviteevaluatestatus=1 OR chat.inviteevaluatestatus=3) ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // scorecount counts chats with inviteevaluatestatus 1 or 3 and is
                                // the denominator for the three grade rates below.
                                item.scorecount = helper.ExecuteScalar<int>(sql, parameters);

                                // Skipped when no chat was invited or there are no chats. In that
                                // case scoregood, scoregeneral, scorebad and all four rate strings
                                // stay as the new item had them.
                                if (item.scorecount > 0 && item.chatcount > 0)
                                {
                                    //计算满意率
                                    sql = @"SELECT COUNT(evaluationid) FROM chat,evaluation WHERE chat.id = evaluation.chatid AND chat.servername = @operatorname AND grade=2 ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                    item.scoregood = helper.ExecuteScalar<int>(sql, parameters);

                                    if(item.scoregood>0)
                                    {
                                        // Rate over invited chats: for example, 6 grade-2
                                        // evaluations with scorecount 10 gives 60.00%.
                                        item.scoregoodrate = ((CheckData.Check_Double(item.scoregood) / CheckData.Check_Double(item.scorecount)) * 100).ToString("f2") + "%";
                                    }

                                    //计算一般
                                    sql = @"SELECT COUNT(evaluationid) FROM chat,evaluation WHERE chat.id = evaluation.chatid AND chat.servername = @operatorname AND grade=1 ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                    item.scoregeneral = helper.ExecuteScalar<int>(sql, parameters);

                                    if (item.scoregeneral > 0)
                                    {
                                        item.scoregeneralrate = ((CheckData.Check_Double(item.scoregeneral) / CheckData.Check_Double(item.scorecount)) * 100).ToString("f2") + "%";
                                    }

                                    //计算不满意率
                                    sql = @"SELECT COUNT(evaluationid) FROM chat,evaluation WHERE chat.id = evaluation.chatid AND chat.servername = @operatorname AND grade=0 ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                    item.scorebad = helper.ExecuteScalar<int>(sql, parameters);

                                    if (item.scorebad > 0)
                                    {
                                        item.scorebadrate = ((CheckData.Check_Double(item.scorebad) / CheckData.Check_Double(item.scorecount)) * 100).ToString("f2") + "%";
                                    }

                                    // Divides all graded evaluations (grades 2, 1 and 0) by
                                    // chatcount, not by scorecount. For example, 6+3+1 = 10 graded
                                    // evaluations over 40 chats gives 25.00%.
                                    item.scorerate = ((CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) / CheckData.Check_Double(item.chatcount)) * 100).ToString("f2") + "%";
                                }
                              

                                result.Add(item);
                            }

                        }
                        catch (Exception ex)
                        {
                            // Discards the partly built list, so a failure in any query yields
                            // null instead of a report with some operators missing.
                            result = null;

                            LogHelper.Log(LanguageHelper.GetText("historydata_6") + ex.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the query block, such as conn.Open throwing, in which
                // case result is still null.
                LogHelper.Log(LanguageHelper.GetText("historydata_6") + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }

            return result;
        }

        /// <summary>
        /// Returns one StatisticsStateItem per distinct log.operatorname, holding seconds in
        /// onlinespan, leavespan, busyspan and hidespan. Each span is the time between consecutive
        /// operatetype=2 log rows, ordered by matrixdatetime.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]

        public List<StatisticsStateItem> GetStateStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            List<StatisticsStateItem> result = null;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log(LanguageHelper.GetText("historydata_5"));
                return result;
            }

            try
            {
                dataLock.EnterReadLock();

                using (SQLiteConnection conn = new SQLiteConnection(this._ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);

                        try
                        {

                            Dictionary<string, object> parameters = new Dictionary<string, object>();
                            parameters.Add("@begin", begin);
                            parameters.Add("@end", end);
                            string sql = string.Empty;
                            sql = "SELECT DISTINCT operatorname FROM log";
                            // The where rules are the same as in the service report: a complete
                            // boolean expression, appended after WHERE here and after AND below,
                            // with @begin and @end bound for its use.
                            sql += string.IsNullOrEmpty(where) ? "" : " WHERE " + where;
                            sql += " ORDER BY operatorname;";

                            DataTable dt = helper.Select(sql, parameters);

                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return result;
                            }
                            else
                            {
                                result = new List<StatisticsStateItem>();
                            }

                            string operatorname = string.Empty;

                            // Hold the status currently in effect and when it began; they are
                            // reset per operator below so one operator's last status never carries
                            // into the next.
                            int lastcode = -1;
                            DateTime lastmatrixdatetime = DateTime.MinValue;

                            int matrixcode = -1;
                            DateTime matrixdt = DateTime.MinValue;

                            foreach (DataRow dr in dt.Rows)
                            {
                                operatorname = dr["operatorname"].ToString();

                                StatisticsStateItem item = new StatisticsStateItem();
                                item.operatorname = operatorname;
                                // Overwrites the previous operator's value in the shared
                                // dictionary rather than adding a second key.
                                parameters["@operatorname"] = operatorname;

                                sql = @"SELECT operatestatus,matrixdatetime FROM log WHERE operatorname = @operatorname ";
                                sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                                // Only operatetype=2 rows are read, and the ordering by
                                // matrixdatetime is required because each span is the gap from one
                                // row to the next.
                                sql += " AND operatetype=2 ORDER BY matrixdatetime";

                                // Reassigning dt does not disturb the outer loop, because foreach
                                // already holds the enumerator of the original name table's Rows.
                                dt = helper.Select(sql, parameters);

                                if (dt == null || dt.Rows.Count == 0)
                                {
                                    // An operator with no matching rows is left out of the result
                                    // entirely, not added with zero spans.
                                    continue;
                                }



                                lastcode = -1;
                                lastmatrixdatetime = DateTime.MinValue;
                                matrixcode = -1;
                                matrixdt = DateTime.MinValue;


                                foreach (DataRow item_d in dt.Rows)
                                {
                                    matrixcode = CheckData.Check_Int(item_d["operatestatus"]);
                                    matrixdt = CheckData.Check_DateTime(item_d["matrixdatetime"]);

                                    // The first row only opens the first span; nothing is added
                                    // yet.
                                    if (lastcode == -1)
                                    {
                                        lastcode = matrixcode;
                                        lastmatrixdatetime = CheckData.Check_DateTime(item_d["matrixdatetime"]);
                                        continue;
                                    }
                                    // A repeated status is skipped without moving
                                    // lastmatrixdatetime, so consecutive rows with the same code
                                    // merge into one span measured from the first of them.
                                    if (matrixcode == lastcode)
                                    {
                                        continue;
                                    }

                                    // Elapsed time goes to the status in effect before this row
                                    // (lastcode), not to the new one. Trace: rows (1, 10:00), (1,
                                    // 10:05), (3, 10:20), (2, 10:30) add 1200 s to onlinespan at
                                    // 10:20 and 600 s to busyspan at 10:30, leaving status 2 open
                                    // from 10:30 for the tail step below.
                                    switch (lastcode)
                                    {
                                        // Status 0 and any code outside 1 to 4 accumulate no time,
                                        // but they still become the new lastcode below.
                                        case 0:
                                            //离线
                                            break;
                                        case 1:
                                            //在线
                                            item.onlinespan += (matrixdt - lastmatrixdatetime).TotalSeconds;
                                            break;
                                        case 2:
                                            //离开
                                            item.leavespan += (matrixdt - lastmatrixdatetime).TotalSeconds;
                                            break;
                                        case 3:
                                            //繁忙
                                            item.busyspan += (matrixdt - lastmatrixdatetime).TotalSeconds;
                                            break;
                                        case 4:
                                            //隐身
                                            item.hidespan += (matrixdt - lastmatrixdatetime).TotalSeconds;
                                            break;
                                        default:
                                            break;

                                    }

                                    // The open span now starts at this row's status and time.
                                    lastcode = matrixcode;
                                    lastmatrixdatetime = CheckData.Check_DateTime(item_d["matrixdatetime"]);

                                }

                                // The last status has no closing row, so it is measured up to the
                                // end of the range, or up to the current clock while the range is
                                // still running, and added to that status's time.
                                if (lastcode != -1 && lastmatrixdatetime!=DateTime.MinValue)
                                {
                                    // With end capped at DateTime.Now, a range reaching into the
                                    // future counts only time already elapsed; a final status of 0
                                    // or any code outside 1 to 4 adds no tail.
                                    matrixdt = end;
                                    if (matrixdt > DateTime.Now)
                                        matrixdt = DateTime.Now;

                                    if (lastcode == 1)
                                    {
                                        item.onlinespan += (matrixdt - lastmatrixdatetime).TotalSeconds;
                                    }
                                    else if (lastcode == 2)
                                    {
                                        item.leavespan += (matrixdt - lastmatrixdatetime).TotalSeconds;
                                    }
                                    else if (lastcode == 3)
                                    {
                                        item.busyspan += (matrixdt - lastmatrixdatetime).TotalSeconds;
                                    }
                                    else if (lastcode == 4)
                                    {
                                        item.hidespan += (matrixdt - lastmatrixdatetime).TotalSeconds;
                                    }
                                }

                                // Added only after the tail, so every item in the list includes
                                // its last open span.
                                result.Add(item);
                            }
                        }
                        catch (Exception ex)
                        {
                            // Discards the partly built list, so callers get null rather than a
                            // report with some operators missing.
                            result = null;

                            LogHelper.Log(LanguageHelper.GetText("historydata_7") + ex.ToString());
                        }

                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the query block, such as conn.Open throwing, in which
                // case result is still null.
                LogHelper.Log(LanguageHelper.GetText("historydata_7") + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }

            return result;
        }
    }
}
