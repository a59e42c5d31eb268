/*
 * Computes reception and robot statistics from a SQLite history database by counting rows of
 * tbl_session, tbl_operate_log and tbl_send_log in hourly or daily buckets. Each method follows
 * the same pattern: it returns null when _ConnectionString is empty, takes the shared read lock
 * qMBZwWSU34c, opens its own SQLiteConnection, runs count queries through SQLiteHelper for each
 * bucket, and releases the lock in finally. StatisticReceptionlByHour first finds the operators
 * active in the range and builds one hourly series per operator. The robot methods build a single
 * series, or a dictionary keyed by day. An optional where fragment is appended to the SQL as text,
 * and an exception inside the queries yields null rather than a partial result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using System.Data;
using System.Windows.Forms;
using WCClient.Code.Models;
using WCClient.Code.Common;
using System.Runtime.CompilerServices;

namespace WCClient.Code.Data.History
{
    public partial class HSessionData : BaseData
    {
        /// <summary>
        /// 按小时统计接待量
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>        
        /// <param name="receptionstatus">接待状态 0：全部 1：已接待 2：未接待 3:转接</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsReception> StatisticReceptionlByHour(DateTime begin,DateTime end,int receptionstatus,string where="")
        {
            // Stays null when there is no connection string, when the operator query finds no
            // rows, or when any exception occurs, so callers must handle null. It becomes an empty
            // list if every found id is skipped.
            List<StatisticsReception> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("[HSessionData]StatisticReceptionlByHour() 数据库未连接!");
                return list;
            }
            try
            {
                // The lock is held for the whole query run. The finally block below releases it on
                // every exit after this point, including the early return when no operators are
                // found.
                qMBZwWSU34c.EnterReadLock();
                // Each call opens a fresh connection and disposes it at the end of the using
                // block, so no connection is shared between calls.
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            // dic carries the caller's begin and end unchanged, for the operator
                            // lookup only. The hourly counts use the separate param dictionary
                            // with hour-aligned bounds.
                            Dictionary<string,object> dic = new Dictionary<string,object>();
                            dic.Add("@begin", begin);
                            dic.Add("@end", end);
                            string mysql = string.Empty;
                            //已接待
                            if (receptionstatus==0||receptionstatus==1||receptionstatus==3)
                            {
                                // Statuses 0, 1 and 3 all pick operators from operatorid. Status 3
                                // then matches these ids against oldoperatorid in the hourly
                                // counts. The optional where filter is applied only to this
                                // operator query, not to the hourly counts.
                                mysql = @"select distinct operatorid from tbl_session where starttime between @begin and @end and operatorid<>0";
                                mysql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";                                
                            }else if(receptionstatus==2)
                            {
                                // For status 2 the selected operatorid values are 0 or the empty
                                // string, so the ids built below end up as "0" and/or "".
                                mysql = @"select distinct operatorid from tbl_session where starttime between @begin and @end and (operatorid=0 or operatorid='')";
                                mysql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            }
                            DataTable dt = helper.Select(mysql, dic);
                            // No matching sessions returns null, not an empty list.
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return list;
                            }
                            string operatorids=string.Empty;
                            string[] ids = null;
                            foreach (DataRow row in dt.Rows)
                            {
                                // Appends a "|" after each id, so two rows 12 and 15 produce
                                // "12|15|", which is split again below.
                                operatorids = operatorids + row["operatorid"].ToString() + "|";
                            }
                            if (!string.IsNullOrEmpty(operatorids))
                            {
                                // Splits, drops the robot's id so the robot gets no operator entry,
                                // and removes duplicate ids. The trailing "|" always leaves
                                // an empty element, for example "12|15|" gives {"12","15",""}.
                                ids = operatorids.Split('|').Where(x => x != Config.RobotID).Distinct().ToArray();
                            }
                            if (ids != null)
                            {
                                // One StatisticsReception is added per operator id that survives
                                // the skip test below.
                                list = new List<StatisticsReception>();
                                // param is reused for every operator and every hour. The indexer
                                // assignments below overwrite @begin and @end each time, so no
                                // stale bounds remain.
                                Dictionary<string, object> param = new Dictionary<string, object>();
                                StatisticsReception model = null;
                                List<StatisticsReceptionItem> itemlist = null;
                                
                                foreach (string id in ids)
                                {
                                    // Skips the empty element from the split, and any id that
                                    // Check_Int maps to zero or less, except for status 2, whose
                                    // not-received sessions carry operator id 0.
                                    if (id == string.Empty || (CheckData.Check_Int(id) <= 0 && receptionstatus != 2))
                                    {
                                        continue;
                                    }
                                    //重置分钟为0
                                    begin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0);
                                    itemlist = new List<StatisticsReceptionItem>();
                                    model = new StatisticsReception();
                                    // For status 2 the id is "0", so the model's operatorid is 0.
                                    model.operatorid = CheckData.Check_Long(id);
                                    // begin was truncated to the hour just above, so recomputing
                                    // it for each id gives the same value. Example: begin 09:25
                                    // and end 11:10 give buckets starting 09:00, 10:00 and 11:00,
                                    // and the last one runs to 11:59:59, past end.
                                    DateTime tmpbegin = begin;
                                    string wheresql=string.Empty;
                                    if (receptionstatus==0||receptionstatus==1)
                                    {
                                        // The operator id comes from Check_Long, so the number is
                                        // written into the SQL text rather than passed as a
                                        // parameter.
                                        wheresql = @" operatorid="+model.operatorid+" ";
                                    }else if(receptionstatus==2)
                                    {
                                        wheresql = @" (operatorid=0 or operatorid='') ";
                                    }else if(receptionstatus==3)
                                    {
                                        // Status 3 counts by the operator the session was
                                        // transferred from (oldoperatorid). Status 1 counts by
                                        // operatorid, status 2 the sessions with no operator.
                                        wheresql = @" oldoperatorid=" + model.operatorid + " ";
                                    }
                                    // The condition is inclusive: a bucket is produced whenever
                                    // its start is not after end.
                                    while (tmpbegin <= end)
                                    {
                                        param["@begin"] = tmpbegin;
                                        // Each bucket ends one second before the next hour.
                                        // Because "between" includes both bounds, a session
                                        // starting exactly on the hour falls only into the bucket
                                        // that starts there.
                                        param["@end"] = tmpbegin.AddHours(1).AddSeconds(-1);
                                        StatisticsReceptionItem itemmodel = new StatisticsReceptionItem();
                                        //访客数
                                        mysql = @"select count(distinct visitorid) from tbl_session where starttime between @begin and @end ";
                                        mysql += string.IsNullOrEmpty(wheresql) ? "" : " and " + wheresql + " ";
                                        // Visitors are counted distinct within one hour only, so a
                                        // visitor active in two hours counts in both buckets.
                                        itemmodel.visitorcount = helper.ExecuteScalar<int>(mysql, param);
                                        //会话数
                                        mysql = @"select count(sessionid) from tbl_session where starttime between @begin and @end ";
                                        mysql += string.IsNullOrEmpty(wheresql) ? "" : " and " + wheresql + " ";
                                        itemmodel.chatcount = helper.ExecuteScalar<int>(mysql, param);
                                        //消息量
                                        mysql = @"select count(*) from tbl_operate_log where operatetime between @begin and @end ";
                                        // The same operator filter is appended to the log-table
                                        // queries, so these tables are filtered by the same
                                        // operator column as tbl_session.
                                        mysql += string.IsNullOrEmpty(wheresql) ? "" : " and " + wheresql + " ";
                                        // The log counts use the untyped ExecuteScalar passed
                                        // through Check_Int, while the session counts use
                                        // ExecuteScalar<int>.
                                        int recvcount = CheckData.Check_Int(helper.ExecuteScalar(mysql, param));
                                        mysql = @"select count(*) from tbl_send_log where sendtime between @begin and @end ";
                                        mysql += string.IsNullOrEmpty(wheresql) ? "" : " and " + wheresql + " ";
                                        int sendcount = CheckData.Check_Int(helper.ExecuteScalar(mysql, param));
                                        // msgcount adds received rows (tbl_operate_log) and sent
                                        // rows (tbl_send_log) in the same hour.
                                        itemmodel.msgcount = recvcount + sendcount;
                                        // The label repeats the bucket's date and hour on both
                                        // sides; a bucket starting at 14:00 reads "... 14:00 至 ...
                                        // 14:59".
                                        itemmodel.time = tmpbegin.ToString("yyyy-MM-dd HH") + ":00 至 " + tmpbegin.ToString("yyyy-MM-dd HH") + ":59";
                                        itemlist.Add(itemmodel);
                                        tmpbegin = tmpbegin.AddHours(1);
                                    }
                                    model.receptionlist = itemlist;
                                    list.Add(model);
                                }
                            }
                            
                        }
                        catch (Exception e)
                        {
                            // Discards anything built so far, so a failure part way through never
                            // returns a half-filled list.
                            list = null;
                            LogHelper.Log("[HSessionData]StatisticReceptionlByHour() exception:" + e.ToString());
                        }
                        // Closes explicitly before the using blocks dispose the command and the
                        // connection.
                        conn.Close();
                    }

                }
            }
            catch (Exception e)
            {
                // Catches failures outside the inner try, such as conn.Open. The list is still
                // null at that point.
                LogHelper.Log("[HSessionData]StatisticReceptionlByHour() exception:" + e.ToString());
            }
            finally
            {
                // Releases the read lock taken above, whether the method returns normally, returns
                // early, or fails inside the lock.
                qMBZwWSU34c.ExitReadLock();
            }
            return list;
        }


        /// <summary>
        /// 机器人相关统计，访客数，会话数，其中会话数包括自动回复和接入坐席，接入坐席会话量在此统计VS接待量下的某客服统计不一样
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="where"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<string, StatisticsRobot> StatisticRobot(DateTime begin, DateTime end,string where="")
        {
            // Keyed by day as "yyyy/MM/dd". It stays null on a missing connection string or any
            // exception.
            Dictionary<string,StatisticsRobot> dic = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("[HSessionData]StatisticRobot() 数据库未连接!");
                return dic;
            }
            try
            {
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            Dictionary<string, object> param = new Dictionary<string, object>();
                            dic = new Dictionary<string, StatisticsRobot>();                            
                            string mysql = string.Empty;
                            param["@begin"] = begin;
                            param["@end"] = end;
                            //访客数
                            mysql = @"select count(distinct visitorid) from tbl_session where starttime between @begin and @end ";
                            mysql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            int visitorcount = helper.ExecuteScalar<int>(mysql, param);                            
                            //会话数
                            mysql = @"select count(sessionid) from tbl_session where starttime between @begin and @end ";
                            mysql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                            int chatcount = helper.ExecuteScalar<int>(mysql, param);
                            //重置秒为0
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                            // Example: begin at 15:30 on day D and end at 08:00 on day D+2 give
                            // three entries, D, D+1 and D+2. The last one counts up to 23:59:59,
                            // past end.
                            while (begin<=end)
                            {
                                param["@begin"] = begin;
                                param["@end"] = begin.AddDays(1).AddSeconds(-1);
                                StatisticsRobot model = new StatisticsRobot();
                                model.visitorcount = visitorcount;
                                model.chatcount = chatcount;
                                //有效会话数
                                mysql = "select count(distinct visitorid) from tbl_session where starttime between @begin and @end and minreplies>0 ";
                                mysql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.validcustom = helper.ExecuteScalar<int>(mysql, param);
                                //新对话客户数
                                mysql = "select count(distinct fromid) from tbl_operate_log where operatetime between @begin and @end and ismanual= 0 and fromclienttype<>0 and id in (select min(id) from tbl_operate_log where operatetime between @begin and @end and ismanual= 0 and fromclienttype<>0 group by fromid) ";
                                mysql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.newdialogue = helper.ExecuteScalar<int>(mysql, param);
                                //有新对话客户数
                                mysql = "select count(distinct fromid) from tbl_operate_log where operatetime between @begin and @end and ismanual= 0 and fromclienttype<>0 and id not in (select min(id) from tbl_operate_log where operatetime between @begin and @end and ismanual= 0 and fromclienttype<>0 group by fromid) ";
                                mysql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                model.olddialogue = helper.ExecuteScalar<int>(mysql, param);
                                model.time = begin.ToString("yyyy-MM-dd");
                                // The key uses slashes while model.time uses hyphens.
                                // Dictionary.Add throws on a duplicate key, which cannot occur
                                // here because begin advances a whole day per pass.
                                dic.Add(begin.ToString("yyyy/MM/dd"), model);
                                begin = begin.AddDays(1);
                                // Zeroed after the first day so the range totals are not repeated
                                // on every day.
                                visitorcount = chatcount = 0;
                            }
                        }
                        catch (Exception e)
                        {
                            // Any query failure returns null and drops the days already added.
                            dic = null;
                            LogHelper.Log("[HSessionData]StatisticRobot() exception:" + e.ToString());
                        }
                        conn.Close();
                    }

                }
            }
            catch (Exception e)
            {
                LogHelper.Log("[HSessionData]StatisticRobot() exception:" + e.ToString());
            }
            finally
            {
                qMBZwWSU34c.ExitReadLock();
            }
            return dic;
        }


        /// <summary>
        /// Returns a list holding one StatisticsReception named Config.RobotName, with one item per
        /// calendar day giving the distinct visitor count of that day. No robot or operator
        /// condition is added, so the caller's where fragment alone decides which sessions count.
        /// It returns null on a missing connection string or any exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsReception> StatisticRobotByDay(DateTime begin, DateTime end, string where = "")
        {
            List<StatisticsReception> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("[HSessionData]StatisticRobotByDay() 数据库未连接!");
                return list;
            }
            try
            {
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            Dictionary<string, object> param = new Dictionary<string, object>();
                            param.Add("@begin", begin);
                            param.Add("@end", end);
                            string mysql = string.Empty;
                            list = new List<StatisticsReception>();
                            // param1 carries the per-day bounds used by the loop's query.
                            Dictionary<string, object> param1 = new Dictionary<string, object>();
                            StatisticsReception model = null;
                            List<StatisticsReceptionItem> itemlist = null;
                            //重置分钟为0
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, 0, 0, 0);
                            model = new StatisticsReception();
                            model.operatorname = Config.RobotName;
                            DateTime tmpbegin = begin;
                            itemlist = new List<StatisticsReceptionItem>();
                            // Example: begin at 15:30 on day D and end at 08:00 on day D+1 give
                            // two items, D and D+1, each running from 00:00:00 to 23:59:59.
                            while (tmpbegin <= end)
                            {
                                param1["@begin"] = tmpbegin;
                                param1["@end"] = tmpbegin.AddDays(1).AddSeconds(-1);
                                StatisticsReceptionItem itemmodel = new StatisticsReceptionItem();
                                //访客数
                                mysql = @"select count(distinct visitorid) from tbl_session where starttime between @begin and @end ";
                                mysql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // Visitors are counted distinct within one day, so a visitor seen
                                // on two days counts on both.
                                itemmodel.visitorcount = helper.ExecuteScalar<int>(mysql, param1);
                                itemmodel.time = tmpbegin.ToString("yyyy-MM-dd");
                                itemlist.Add(itemmodel);
                                tmpbegin = tmpbegin.AddDays(1);
                            }
                            model.receptionlist = itemlist;
                            list.Add(model);
                        }
                        catch (Exception e)
                        {
                            // A failure drops the partial series and returns null.
                            list = null;
                            LogHelper.Log("[HSessionData]StatisticRobotByDay() exception:" + e.ToString());
                        }
                        conn.Close();
                    }

                }
            }
            catch (Exception e)
            {
                LogHelper.Log("[HSessionData]StatisticRobotByDay() exception:" + e.ToString());
            }
            finally
            {
                // Releases the read lock on every path that entered it.
                qMBZwWSU34c.ExitReadLock();
            }
            return list;
        }


        /// <summary>
        /// Works like StatisticRobotByDay but in one-hour buckets: one StatisticsReception named
        /// Config.RobotName with one distinct-visitor count per hour. It uses the same "HH:00 至
        /// HH:59" labels as StatisticReceptionlByHour, and only the caller's where fragment filters
        /// the sessions.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsReception> StatisticRobotByHour(DateTime begin, DateTime end, string where = "")
        {
            List<StatisticsReception> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("[HSessionData]StatisticRobotByHour() 数据库未连接!");
                return list;
            }
            try
            {
                qMBZwWSU34c.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            Dictionary<string, object> param = new Dictionary<string, object>();
                            param.Add("@begin", begin);
                            param.Add("@end", end);
                            string mysql = string.Empty;
                            list = new List<StatisticsReception>();
                            Dictionary<string, object> param1 = new Dictionary<string, object>();
                            StatisticsReception model = null;
                            List<StatisticsReceptionItem> itemlist = null;
                            //重置分钟为0
                            begin = new DateTime(begin.Year, begin.Month, begin.Day, begin.Hour, 0, 0);
                            itemlist = new List<StatisticsReceptionItem>();
                            model = new StatisticsReception();
                            model.operatorname =Config.RobotName;
                            
                            // tmpbegin starts at begin truncated to the hour above. Example: begin
                            // 09:25 and end 10:05 give the buckets 09:00–09:59:59 and
                            // 10:00–10:59:59.
                            DateTime tmpbegin = begin;
                            while (tmpbegin <= end)
                            {
                                param1["@begin"] = tmpbegin;
                                // The bucket end is one second before the next hour, so "between"
                                // keeps adjacent buckets from sharing the boundary second.
                                param1["@end"] = tmpbegin.AddHours(1).AddSeconds(-1);
                                StatisticsReceptionItem itemmodel = new StatisticsReceptionItem();
                                //访客数
                                mysql = @"select count(distinct visitorid) from tbl_session where starttime between @begin and @end ";
                                mysql += string.IsNullOrEmpty(where) ? "" : " and " + where + " ";
                                // This is the only statistic per hour; chatcount and msgcount are
                                // left at their default values.
                                itemmodel.visitorcount = helper.ExecuteScalar<int>(mysql, param1);                                
                                itemmodel.time = tmpbegin.ToString("yyyy-MM-dd HH") + ":00 至 " + tmpbegin.ToString("yyyy-MM-dd HH") + ":59";
                                itemlist.Add(itemmodel);
                                tmpbegin = tmpbegin.AddHours(1);
                            }
                            model.receptionlist = itemlist;
                            list.Add(model);
                        }
                        catch (Exception e)
                        {
                            // Any failure returns null instead of the partial series.
                            list = null;
                            LogHelper.Log("[HSessionData]StatisticRobotByHour() exception:" + e.ToString());
                        }
                        conn.Close();
                    }

                }
            }
            catch (Exception e)
            {
                LogHelper.Log("[HSessionData]StatisticRobotByHour() exception:" + e.ToString());
            }
            finally
            {
                // Releases the shared read lock, pairing with EnterReadLock at the start of the
                // try.
                qMBZwWSU34c.ExitReadLock();
            }
            return list;
        }
    }
}
