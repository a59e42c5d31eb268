/*
 * Builds chart statistics from the SQLite tables historysessions and messagesessions: per-day
 * counts of sessions by scorestatus, per-operator appraisal totals and rates over a whole range,
 * and per-operator day-by-day reception figures. All three methods take the same path: they return
 * null when _ConnectionString is empty, take the read lock on qMBZwWSU34c, open a fresh
 * connection, wrap the command in SQLiteHelper and run one scalar query per figure, binding
 * @begintime and @endtime from a parameter dictionary. The two per-operator methods first collect
 * the distinct operator ids, drop Config.RobotID and duplicates, then query each remaining id. Any
 * query failure is logged and turns the whole result into null, and the lock is released in
 * finally.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using System.Runtime.CompilerServices;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data.History
{
    /// <summary>
    /// SQLite 历史会话数据访问
    /// </summary>
    public partial class HSessionData : BaseData
    {
        /// <summary>
        /// 历史会话图表：趋势分析
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="where">条件语句，例如 operatorid = 10000 </param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, StatisticsTrendItem> GetTrendStatistics(DateTime begin, DateTime end, string where = "")
        {
            // Stays null on every failure path, so callers must treat null as "no chart" rather
            // than as an empty range.
            Dictionary<string, StatisticsTrendItem> rs = null;
            // Returns before the lock is taken, so the finally block below never runs for this
            // early exit.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("风险：历史会话SQLite的数据库服务器未设置！");
                return rs;
            }
            try
            {
                // A read lock only, so several chart queries can run at once; the matching
                // ExitReadLock sits in the outer finally and covers every return after this point.
                qMBZwWSU34c.EnterReadLock();
                using (var connection = new SQLiteConnection(_ConnectionString))
                {
                    using (var cmd = new SQLiteCommand())
                    {
                        connection.Open();
                        cmd.Connection = connection;
                        // SQLiteHelper runs every query on this one command and connection, so all
                        // day queries share one open connection.
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        try
                        {
                            Dictionary<string, object> paras = new Dictionary<string, object>();
                            // Created inside the inner try so that an exception can replace the
                            // partly filled dictionary with null in the catch below.
                            rs = new Dictionary<string, StatisticsTrendItem>();
                            StatisticsTrendItem item = null;
                            string commStr = string.Empty;
                            // Only begin is cut back to midnight; end keeps its time of day. For
                            // example, begin at 10:30 on day D and end at 00:00 on day D+2 give
                            // three iterations: D, D+1 and D+2, because D+2 00:00 is not later
                            // than end.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                            // One iteration per calendar day; if begin is already later than end,
                            // the loop never runs and an empty dictionary is returned.
                            while (begin <= end)
                            {
                                paras["begintime"] = begin;
                                // Each window runs from 00:00:00 to 23:59:59 of the current day,
                                // and both bounds are inclusive in the queries. The same
                                // dictionary is overwritten on each pass, so no stale day values
                                // remain.
                                paras["endtime"] = begin.AddDays(1).AddSeconds(-1);
                                item = new StatisticsTrendItem();

                                // Every count leaves out rows with finishreason 2; scorestatus 1,
                                // 2 and 3 fill scoregood, scoregeneral and scorebad in that order.
                                commStr = @"select count(*) from historysessions
                                                    where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus = 1 and finishreason <> 2";
                                // The caller's where text is appended verbatim after "and", so it
                                // must be a valid SQLite condition on historysessions columns,
                                // such as operatorid = 10000.
                                commStr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.scoregood = sh.ExecuteScalar<int>(commStr, paras);

                                commStr = @"select count(*) from historysessions
                                                    where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus = 2 and finishreason <> 2";
                                commStr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.scoregeneral = sh.ExecuteScalar<int>(commStr, paras);

                                commStr = @"select count(*) from historysessions
                                                    where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus = 3 and finishreason <> 2";
                                commStr += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                item.scorebad = sh.ExecuteScalar<int>(commStr, paras);

                                // The display label uses the format string returned by
                                // ChangeLanguage.HintLang(), whereas the dictionary key below
                                // always uses the fixed MM-dd format.
                                item.time = begin.ToString(ChangeLanguage.HintLang());
                                // Keys are month-day only, so the year is not part of the key;
                                // entries are added in day order.
                                rs.Add(begin.ToString("MM-dd"), item);
                                begin = begin.AddDays(1);
                            }
                        }
                        catch (Exception ex)
                        {
                            // One failed day query discards every day gathered so far; the caller
                            // gets null, not a partial trend.
                            rs = null;
                            LogHelper.Log("历史会话SQLite数据库出错：" + ex.ToString());
                        }

                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached mainly when opening the connection fails; rs is still null here because
                // it is only assigned inside the inner try.
                LogHelper.Log("历史会话SQLite数据库出错：" + ex.ToString());
            }
            finally
            {
                // Runs for every exit after the lock attempt, including exceptions thrown by the
                // inner queries.
                qMBZwWSU34c.ExitReadLock();
            }
            return rs;
        }

        /// <summary>
        /// 历史会话图表：客服评价统计
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="receptionstatus">在线状态：1-在线中，2-无会话，3-在线中 + 无会话</param>
        /// <param name="where">条件语句，例如 operatorid = 10000 </param>
        /// <param name="statustype">排序类型</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsAppraiseItem> GetAppraiseStatistics(DateTime begin, DateTime end, int receptionstatus, string where, string statustype)
        {
            // Null means not configured, no operators found, or a query error; an empty list is
            // possible only if every collected id fails the numeric check below.
            List<StatisticsAppraiseItem> rs = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("风险：历史会话SQLite的数据库服务器未设置！");
                return rs;
            }
            try
            {
                // Same read-lock and connection pattern as the trend method; the early returns
                // further down still pass through the finally that releases the lock.
                qMBZwWSU34c.EnterReadLock();
                using (var connection = new SQLiteConnection(_ConnectionString))
                {
                    using (var cmd = new SQLiteCommand())
                    {
                        connection.Open();
                        cmd.Connection = connection;
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        try
                        {
                            // Unlike the per-day methods, begin and end are bound unchanged and
                            // used for every query, so each operator's figures cover the whole
                            // range in one count.
                            Dictionary<string, object> paras = new Dictionary<string, object>();
                            paras.Add("begintime", begin);
                            paras.Add("endtime", end);
                            string comSql = string.Empty;
                            // Status 1 and status 3 both pick operators whose sessions did not end
                            // with finishreason 2; status 3 differs only later, where its
                            // per-operator filter drops the finishreason condition.
                            if (receptionstatus == 1 || receptionstatus == 3)
                            {
                                comSql = @"select distinct operatorid from historysessions
                                                    where finishreason <> 2 and lastrespondutc >= @begintime and lastrespondutc <= @endtime ";
                                comSql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            }
                            else if (receptionstatus == 2)
                            {
                                // Status 2 selects operators whose sessions in the range ended
                                // with finishreason 2.
                                comSql = @"select distinct operatorid from historysessions
                                                    where finishreason = 2 and lastrespondutc >= @begintime and lastrespondutc <= @endtime ";
                                comSql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            }

                            // The where text narrows which operators are listed; it is not
                            // reapplied to the per-operator counts, which use only the probability
                            // clause built below.
                            DataTable dt = sh.Select(comSql, paras);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return rs;
                            }

                            // The ids are joined with '|' and then split again, which leaves a
                            // trailing empty entry; the oid != "" test below skips it.
                            string operatorids = string.Empty;
                            string[] oids = null;
                            foreach (DataRow dr in dt.Rows)
                            {
                                operatorids += dr["operatorid"].ToString() + "|";
                            }
                            if (!string.IsNullOrEmpty(operatorids))
                            {
                                // Config.RobotID is compared as a string, so it only matches an id
                                // whose ToString text is exactly the same.
                                oids = operatorids.Split('|').Where(x => x != Config.RobotID).Distinct().ToArray();
                            }
                            if (oids == null)
                            {
                                return rs;
                            }

                            // One StatisticsAppraiseItem is added per operator id that passes the
                            // check below, in the order the ids were selected.
                            rs = new List<StatisticsAppraiseItem>();
                            foreach (string oid in oids)
                            {
                                // Only ids that CheckData.Check_Int turns into a positive number
                                // are queried. Because each one has passed this check, it can be
                                // appended to the SQL text directly.
                                if (oid != "" && CheckData.Check_Int(oid) > 0)
                                {
                                    // Extra filter added to every count for this operator; for any
                                    // receptionstatus other than 1, 2 or 3 it stays empty, and the
                                    // counts then cover all operators in the range.
                                    string probability = string.Empty;
                                    if (receptionstatus == 1)
                                    {
                                        probability = "finishreason <> 2 and operatorid = " + oid + " ";
                                    }
                                    else if (receptionstatus == 2)
                                    {
                                        probability = "finishreason = 2 and operatorid = " + oid + " ";
                                    }
                                    else if (receptionstatus == 3)
                                    {
                                        probability = "operatorid = " + oid + " ";
                                    }
                                    StatisticsAppraiseItem sitem = new StatisticsAppraiseItem();
                                    sitem.operatorid = CheckData.Check_Long(oid);
                                    // chatcount counts every session of this operator in the
                                    // range, subject only to the probability filter; it is the
                                    // denominator for both rates below.
                                    comSql = @"select count(*) from historysessions
                                                        where lastrespondutc >= @begintime and lastrespondutc <= @endtime ";
                                    comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                    sitem.chatcount = sh.ExecuteScalar<int>(comSql, paras);

                                    // Sessions that have firstinvalid = 1 become invalidcount.
                                    comSql = @"select count(*) from historysessions
                                                      where lastrespondutc >= @begintime and lastrespondutc <= @endtime and firstinvalid = 1 ";
                                    comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                    sitem.invalidcount = sh.ExecuteScalar<int>(comSql, paras);

                                    // Here scorestatus 1, 2 and 3 map to generalcount, goodcount
                                    // and bestcount. The scorestatus counts in the branch further
                                    // down map the same statuses to scoregood, scoregeneral and
                                    // scorebad.
                                    comSql = @"select count(*) from historysessions
                                                      where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus = 1 and finishreason <> 2 ";
                                    comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                    sitem.generalcount = sh.ExecuteScalar<int>(comSql, paras);

                                    comSql = @"select count(*) from historysessions
                                                      where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus = 2 and finishreason <> 2";
                                    comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                    sitem.goodcount = sh.ExecuteScalar<int>(comSql, paras);

                                    comSql = @"select count(*) from historysessions
                                                      where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus = 3 and finishreason <> 2";
                                    comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                    sitem.bestcount = sh.ExecuteScalar<int>(comSql, paras);

                                    // validchat is the number of rated sessions that did not end
                                    // with finishreason 2; for example 4 + 2 + 1 gives 7.
                                    sitem.validchat = sitem.generalcount + sitem.goodcount + sitem.bestcount;

                                    // Message counts are only fetched when statustype is empty,
                                    // equals StatisticsAppraiseType.orderby, or contains "v". A
                                    // null statustype reaches IndexOf and throws, so the catch
                                    // below turns the whole result into null.
                                    if (statustype == "" || string.Equals(statustype, StatisticsAppraiseType.orderby) || statustype.IndexOf("v") > -1)
                                    {
                                        // Message rows with issend 0 give vcount and rows with
                                        // issend 3 give ocount; both leave out ostate 20000 and
                                        // use utctime instead of lastrespondutc. msgcount is their
                                        // sum and stays at its default when this block is skipped.
                                        comSql = @"select count(*) from messagesessions where utctime >= @begintime and utctime <= @endtime 
                                                    and issend = 0 and ostate <> 20000";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        sitem.vcount = CheckData.Check_Int(sh.ExecuteScalar(comSql, paras));
                                        comSql = @"select count(*) from messagesessions where utctime >= @begintime and utctime <= @endtime 
                                                    and issend = 3 and ostate <> 20000";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        sitem.ocount = CheckData.Check_Int(sh.ExecuteScalar(comSql, paras));
                                        sitem.msgcount = sitem.vcount + sitem.ocount;
                                    }

                                    // Any positive scorestatus counts as rated; this total is the
                                    // numerator of scorerate.
                                    comSql = @"select count(*) from historysessions
                                                    where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus > 0 and finishreason <> 2 ";
                                    comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                    sitem.scorecount = sh.ExecuteScalar<int>(comSql, paras);

                                    // Guards both divisions below. When there are no rated
                                    // sessions or no chats, the score fields and the rate strings
                                    // keep the values StatisticsAppraiseItem starts with.
                                    if (sitem.scorecount > 0 && sitem.chatcount > 0)
                                    {
                                        comSql = @"select count(*) from historysessions
                                                      where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus = 1 and finishreason <> 2 ";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        sitem.scoregood = sh.ExecuteScalar<int>(comSql, paras);

                                        comSql = @"select count(*) from historysessions
                                                      where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus = 2 and finishreason <> 2 ";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        sitem.scoregeneral = sh.ExecuteScalar<int>(comSql, paras);

                                        comSql = @"select count(*) from historysessions
                                                      where lastrespondutc >= @begintime and lastrespondutc <= @endtime and scorestatus = 3 and finishreason <> 2";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        sitem.scorebad = sh.ExecuteScalar<int>(comSql, paras);

                                        // Rated sessions as a percentage of all sessions, with two
                                        // decimals. For example, 3 rated out of 8 gives 3 / 8 *
                                        // 100 = 37.50%.
                                        sitem.scorerate = ((CheckData.Check_Double(sitem.scorecount) / CheckData.Check_Double(sitem.chatcount)) * 100).ToString("f2") + "%";

                                        // Counts sessions that have a positive score but
                                        // scorestatus still 0, which keeps them apart from the
                                        // scorecount above.
                                        comSql = @"select count(*) from historysessions 
                                                    where lastrespondutc >= @begintime and lastrespondutc <= @endtime and score > 0 and finishreason <> 2 and scorestatus = 0";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        sitem.oscoredcount = CheckData.Check_Int(sh.ExecuteScalar(comSql, paras));

                                        // oscoredrate is only set when such sessions exist; with 2
                                        // of 8 chats it becomes 25.00%.
                                        if (sitem.oscoredcount > 0)
                                        {
                                            sitem.oscoredrate = ((CheckData.Check_Double(sitem.oscoredcount) / CheckData.Check_Double(sitem.chatcount)) * 100).ToString("f2") + "%";
                                        }
                                    }
                                    rs.Add(sitem);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any exception for one operator discards the entries already built
                            // for the others.
                            rs = null;
                            LogHelper.Log("历史会话SQLite数据库出错：" + ex.ToString());
                        }

                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the query block, such as opening the connection; rs is
                // still null at this point.
                LogHelper.Log("历史会话SQLite数据库出错：" + ex.ToString());
            }
            finally
            {
                qMBZwWSU34c.ExitReadLock();
            }
            return rs;
        }

        /// <summary>
        /// 历史会话图表：客服每日接待统计
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="receptionstatus">在线状态：1-在线中，2-无会话，3-找可聊的全部客服，4-在线中 + 无会话</param>
        /// <param name="where">条件语句，例如 operatorid = 10000 </param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsReception> StatisticReceptionByDay(DateTime begin, DateTime end, int receptionstatus, string where = "")
        {
            // Returns one StatisticsReception per operator, each holding one
            // StatisticsReceptionItem per calendar day from begin to end.
            List<StatisticsReception> rs = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("风险：历史会话SQLite的数据库服务器未设置！");
                return rs;
            }
            try
            {
                qMBZwWSU34c.EnterReadLock();
                using (var connection = new SQLiteConnection(_ConnectionString))
                {
                    using (var cmd = new SQLiteCommand())
                    {
                        connection.Open();
                        cmd.Connection = connection;
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        try
                        {
                            Dictionary<string, object> paras = new Dictionary<string, object>();
                            paras.Add("begintime", begin);
                            paras.Add("endtime", end);
                            string comSql = string.Empty;
                            // For status 1 and 3, operators are taken from messagesessions by
                            // utctime, so the caller's where text is applied to messagesessions
                            // here. Status 2 takes them from historysessions and leaves comSql
                            // empty for any other value.
                            if (receptionstatus == 1 || receptionstatus == 3)
                            {
                                comSql = @"select distinct operatorid from messagesessions
                                                    where utctime >= @begintime and utctime <= @endtime ";
                                comSql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            }
                            else if (receptionstatus == 2)
                            {
                                // Picks operators with sessions that ended with finishreason 2 in
                                // the range, with the where text applied to historysessions.
                                comSql = @"select distinct operatorid from historysessions
                                                    where finishreason = 2 and lastrespondutc >= @begintime and lastrespondutc <= @endtime ";
                                comSql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            }

                            DataTable dt = sh.Select(comSql, paras);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return rs;
                            }

                            string operatorids = string.Empty;
                            string[] oids = null;
                            foreach (DataRow dr in dt.Rows)
                            {
                                operatorids += dr["operatorid"].ToString() + "|";
                            }
                            if (!string.IsNullOrEmpty(operatorids))
                            {
                                // Same id handling as the appraisal method: the joined text is
                                // split, the robot id and repeats are dropped, and the trailing
                                // empty entry is filtered by the loop check.
                                oids = operatorids.Split('|').Where(x => x != Config.RobotID).Distinct().ToArray();
                            }
                            if (oids == null)
                            {
                                return rs;
                            }

                            rs = new List<StatisticsReception>();
                            // A separate dictionary for the per-day windows; its keys are
                            // overwritten on every day, so no value carries over between
                            // operators.
                            Dictionary<string, object> para = new Dictionary<string, object>();
                            StatisticsReception sitem = null;
                            List<StatisticsReceptionItem> ritem = null;
                            // Begin is cut to midnight once, before the operator loop, and each
                            // operator then restarts from this same value through dtbegin.
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                            foreach (string oid in oids)
                            {
                                if (oid != "" && CheckData.Check_Int(oid) > 0)
                                {
                                    sitem = new StatisticsReception();
                                    sitem.operatorid = CheckData.Check_Long(oid);
                                    // A per-operator copy, so advancing it day by day does not
                                    // move the shared start date used by the next operator.
                                    DateTime dtbegin = begin;
                                    ritem = new List<StatisticsReceptionItem>();
                                    string probability = string.Empty;
                                    // Same mapping as in the appraisal method: 1 excludes
                                    // finishreason 2, 2 keeps only finishreason 2, 3 applies no
                                    // finishreason filter, and any other value applies no operator
                                    // filter at all.
                                    if (receptionstatus == 1)
                                    {
                                        probability = "finishreason <> 2 and operatorid = " + oid + " ";
                                    }
                                    else if (receptionstatus == 2)
                                    {
                                        probability = "finishreason = 2 and operatorid = " + oid + " ";
                                    }
                                    else if (receptionstatus == 3)
                                    {
                                        probability = "operatorid = " + oid + " ";
                                    }
                                    // Produces one item per day even when that day has no
                                    // sessions; for example, a range from day D to day D+6 gives
                                    // seven items for each operator.
                                    while (dtbegin <= end)
                                    {
                                        para["begintime"] = dtbegin;
                                        // The window ends at 23:59:59 of the same day, and both
                                        // bounds are inclusive, so consecutive days do not
                                        // overlap.
                                        para["endtime"] = dtbegin.AddDays(1).AddSeconds(-1);
                                        StatisticsReceptionItem item = new StatisticsReceptionItem();
                                        // visitorcount is summed across the day's sessions rather
                                        // than counted; chatcount below counts the session rows
                                        // themselves.
                                        comSql = @"select sum(visitorcount) from historysessions
                                                            where lastrespondutc >= @begintime and lastrespondutc <= @endtime ";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        item.visitorcount = sh.ExecuteScalar<int>(comSql, para);

                                        comSql = @"select count(*) from historysessions
                                                        where lastrespondutc >= @begintime and lastrespondutc <= @endtime ";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        item.chatcount = sh.ExecuteScalar<int>(comSql, para);

                                        // Message counts use utctime on messagesessions and leave
                                        // out ostate 20000. Rows with issend 0 and issend 3 are
                                        // counted separately and added, so 5 and 7 give msgcount
                                        // 12.
                                        comSql = @"select count(*) from messagesessions 
                                                            where ostate <> 20000 and utctime >= @begintime and utctime <= @endtime and issend = 0";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        int v = CheckData.Check_Int(sh.ExecuteScalar(comSql, para));
                                        comSql = @"select count(*) from messagesessions 
                                                            where ostate <> 20000 and utctime >= @begintime and utctime <= @endtime and issend = 3";
                                        comSql += string.IsNullOrEmpty(probability) ? "" : " and " + probability + " ";
                                        int o = CheckData.Check_Int(sh.ExecuteScalar(comSql, para));
                                        item.msgcount = v + o;

                                        // The label holds only month and day, so two days a year
                                        // apart would carry the same text.
                                        item.time = dtbegin.ToString("MM-dd");

                                        ritem.Add(item);
                                        dtbegin = dtbegin.AddDays(1);
                                    }
                                    // The operator's list of days is attached after its loop
                                    // finishes, so each StatisticsReception has its full run of
                                    // days.
                                    sitem.receptionlist = ritem;
                                    rs.Add(sitem);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // As in the other methods, any query error throws away every operator
                            // gathered so far, and null is returned.
                            rs = null;
                            LogHelper.Log("历史会话SQLite数据库出错：" + ex.ToString());
                        }

                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("历史会话SQLite数据库出错：" + ex.ToString());
            }
            finally
            {
                // Releases the read lock taken above on every path, including the early returns
                // when no operators are found.
                qMBZwWSU34c.ExitReadLock();
            }
            return rs;
        }
    }
}
