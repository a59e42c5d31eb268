/*
 * Stores operator status records in the SQLite table operatorlog and reads them back for
 * statistics. A batch of status items is inserted in one transaction. The read side turns each
 * operator's sequence of status changes into per-status durations and a busy rate. It also returns
 * raw status rows one page at a time, either as item lists or as a DataTable, together with a
 * total row count. All methods share one static ReaderWriterLockSlim, so one writer excludes all
 * readers, and readers can run together.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data.History
{
    public class HOperatorLogData : BaseData
    {
        /// <summary>
        /// Creates the lock once for the type, before any member can use it, so every instance in
        /// the process coordinates through the same lock object.
        /// </summary>
        static HOperatorLogData()
        {
            freaderWriterLockSlim = new ReaderWriterLockSlim();
        }

        /// <summary>
        /// Guards every database access in this class: SaveOperatorLogData takes it for writing,
        /// and the three query methods take it for reading.
        /// </summary>
        private static ReaderWriterLockSlim freaderWriterLockSlim;


        /// <summary>
        /// Inserts every item in one transaction and returns true only after the commit. It returns
        /// false for a null or empty list, a missing connection string or a lock timeout, and it
        /// also returns false after any failure, which is logged rather than thrown to the caller.
        /// </summary>
        public bool SaveOperatorLogData(List<HOperatorStatusItem> list)
        {
            bool ret = false;

            if (list == null || list.Count == 0)
                return ret;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("【HOperatorLogData.SaveOperatorLogData】,没有找到数据库连接字符串，不能保存数据。");
                return ret;
            }
            try
            {

                // Waits at most 10000 ms for exclusive access, then gives up and returns false
                // without logging; the readers below wait with no limit instead.
                if (!freaderWriterLockSlim.TryEnterWriteLock(10000))
                {
                    return ret;
                }

                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    conn.Open();
                    // Wrapping all inserts in one transaction means the batch is stored entirely
                    // or not at all.
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            using (SQLiteCommand cmd = new SQLiteCommand(conn))
                            {
                                string sql = @"INSERT INTO operatorlog(operatorname,IP,IPLocation,ActTime,Status,TriggerType,Device,[mac],WxNickname,QQNickname) VALUES(@operatorname,@IP,@IPLocation,@ActTime,@Status,@TriggerType,@Device,@mac,@wxnickname,@qqnickname)";
                                SQLiteHelper helper = new SQLiteHelper(cmd);
                                // One dictionary is reused for all rows; clearing it before each
                                // item ensures each execution binds exactly the ten values of the
                                // current item.
                                Dictionary<string, object> parameterList = new Dictionary<string, object>();
                                foreach (var item in list)
                                {
                                    parameterList.Clear();
                                    parameterList.Add("@operatorname", item.operatorname);
                                    parameterList.Add("@IP", item.ip);
                                    parameterList.Add("@IPLocation", item.iplocation);
                                    parameterList.Add("@ActTime", item.acttime);
                                    parameterList.Add("@Status", item.status);
                                    parameterList.Add("@TriggerType", item.trigger);
                                    parameterList.Add("@Device", item.device);
                                    parameterList.Add("@mac", item.mac);
                                    parameterList.Add("@wxnickname", item.wxnickname);
                                    parameterList.Add("@qqnickname", item.qqnickname);
                                    helper.Execute(sql, parameterList);
                                }
                            }
                            trans.Commit();
                            ret = true;
                        }
                        catch (Exception)
                        {
                            ret = false;
                            // Rolls back so no partial batch stays in the table, then rethrows so
                            // the outer catch logs the error and the method returns false.
                            trans.Rollback();
                            throw;
                        }
                        finally
                        {
                            trans.Dispose();
                            if (conn.State == System.Data.ConnectionState.Open)
                                conn.Close();
                            // Once the transaction has begun, this finally releases the write lock
                            // on both the success and the failure path.
                            freaderWriterLockSlim.ExitWriteLock();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Also reached when opening the connection or starting the transaction throws,
                // which happens before the inner finally exists, so the lock may still be held.
                // The IsWriteLockHeld check prevents a second release when the inner finally
                // already ran, since releasing a lock that is not held throws.
                if (freaderWriterLockSlim.IsWriteLockHeld)
                    freaderWriterLockSlim.ExitWriteLock();
                LogHelper.Log("【HOperatorLogData.SaveOperatorLogData】" + ex.ToString());
            }
            return ret;
        }

        /// <summary>
        /// 获取员工工作量统计列表
        /// </summary>
        public List<StatisticsWorkloadItem> GetWorkloadStatisticsList(DateTime begin, DateTime end,string where="")
        {
            // Returns one item per operator with time spent in each status within [begin, end]. It
            // returns null when the connection string is missing, when no operator has rows in
            // range, or when any query fails.
            List<StatisticsWorkloadItem> ret = null;

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("【HOperatorLogData.GetWorkloadStatisticsList】,没有找到数据库连接字符串，不能保存数据。");
                return ret;
            }
            try
            {

                // Blocks until no writer holds the lock; other readers may hold it at the same
                // time.
                freaderWriterLockSlim.EnterReadLock();
                using (System.Data.SQLite.SQLiteConnection conn = new System.Data.SQLite.SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper helper = new SQLiteHelper(cmd);

                    try
                    {
                        Dictionary<string, object> parameterList = new Dictionary<string, object>();
                        parameterList.Add("@ActTime1", begin);
                        parameterList.Add("@ActTime2", end);

                        string sql = string.Empty;
                        // The first query collects the distinct operator names in range; rows
                        // whose IP is 'test' are excluded here and in every other query of this
                        // class.
                        sql = @"select distinct operatorname from operatorlog where IP<>'test'";
                        // A non-empty where is appended as raw SQL text joined with "and"; the
                        // same text goes into the per-operator query, so both queries see the same
                        // set of rows.
                        sql += string.IsNullOrEmpty(where) ? "":(" and "+where+" ");
                        sql += @" and acttime>=@ActTime1 and acttime<=@ActTime2";

                        DataTable dt = helper.Select(sql, parameterList);
                        if (dt == null || dt.Rows.Count == 0)
                        {
                            return ret;
                        }
                        // The list is created only after at least one operator is found, so an
                        // empty range yields null rather than an empty list.
                        ret = new List<StatisticsWorkloadItem>();
                        string tempname = string.Empty;
                        int status = -1;
                        DateTime dtstatus = DateTime.MinValue;
                        int tempstatus = -1;
                        DateTime tempdtstatus = DateTime.MinValue;

                        // The enumerator comes from the first table before dt is reassigned below,
                        // so this loop still walks the operator names.
                        foreach (DataRow dr in dt.Rows)
                        {
                            tempname = dr["operatorname"].ToString();
                            StatisticsWorkloadItem item = new StatisticsWorkloadItem();
                            item.operatorname = tempname;

                            // The indexer adds @operatorname on the first pass and overwrites it
                            // afterwards; calling Add a second time would throw on the duplicate
                            // key.
                            parameterList["@operatorname"] = tempname;
                            sql = @"select Status,ActTime from operatorlog where IP<>'test' and operatorname=@operatorname";
                            sql += string.IsNullOrEmpty(where) ? "" : (" and " + where + " ");
                            sql += @" and acttime>=@ActTime1 and acttime<=@ActTime2";
                            dt = helper.Select(sql, parameterList);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                continue;
                            }
                            status = -1;
                            dtstatus = DateTime.MinValue;

                            // Each status change closes the span of the previous status. Example
                            // with end before now: rows (1, 9:00), (1, 9:10), (3, 9:30), (2,
                            // 10:00) and end 10:30. The 9:10 row is skipped. At 9:30, online gains
                            // 1800 s. At 10:00, busy gains 1800 s. The tail adds 1800 s to leave.
                            foreach (DataRow dr1 in dt.Rows)
                            {
                                tempstatus = CheckData.Check_Int(dr1["Status"]);
                                tempdtstatus = CheckData.Check_DateTime(dr1["ActTime"]);
                                // The first row only seeds the current status and its start time;
                                // no span exists yet.
                                if (status == -1)
                                {
                                    status = tempstatus;
                                    dtstatus = CheckData.Check_DateTime(dr1["ActTime"]);
                                    continue;
                                }
                                // A repeated status does not restart the span, so its time is
                                // measured from the first row of the run.
                                if (tempstatus == status)
                                {
                                    continue;
                                }
                                switch (status)
                                {
                                    // Status 0 adds no time, but it still becomes the current
                                    // status, so the time spent in it is not counted anywhere.
                                    case 0:
                                        break;
                                    case 1:
                                        item.onlinespan += (tempdtstatus - dtstatus).TotalSeconds;
                                        break;
                                    case 2:
                                        item.leavespan += (tempdtstatus - dtstatus).TotalSeconds;

                                        break;
                                    case 3:
                                        item.busyspan += (tempdtstatus - dtstatus).TotalSeconds;
                                        break;
                                    case 4:
                                        item.hidespan += (tempdtstatus - dtstatus).TotalSeconds;
                                        break;
                                }
                                status = tempstatus;
                                dtstatus = CheckData.Check_DateTime(dr1["ActTime"]);
                            }
                            // The last status is treated as lasting until end, which is capped at
                            // the current time so a range reaching into the future counts only
                            // elapsed time.
                            if (status != -1 && dtstatus != DateTime.MinValue)
                            {
                                tempdtstatus = end;
                                if (tempdtstatus > DateTime.Now)
                                    tempdtstatus = DateTime.Now;
                                switch (status)
                                {
                                    case 0:
                                        break;
                                    case 1:
                                        item.onlinespan += (tempdtstatus - dtstatus).TotalSeconds;
                                        break;
                                    case 2:
                                        item.leavespan += (tempdtstatus - dtstatus).TotalSeconds;

                                        break;
                                    case 3:
                                        item.busyspan += (tempdtstatus - dtstatus).TotalSeconds;
                                        break;
                                    case 4:
                                        item.hidespan += (tempdtstatus - dtstatus).TotalSeconds;
                                        break;
                                }
                            }
                            // All values are in seconds. fzan is every non-online span, and
                            // busyrate is fzan/sumspan*100 with up to two decimals. In the
                            // example, 3600/5400 gives "66.67%".
                            item.sumspan = item.onlinespan + item.leavespan + item.busyspan + item.hidespan;
                            double fzan = item.leavespan + item.busyspan + item.hidespan;
                            // Guards against division by zero; when sumspan is 0, busyrate keeps
                            // its default value, but the item is still added.
                            if (item.sumspan > 0)
                            {
                                item.busyrate = (CheckData.Check_Double(fzan) / CheckData.Check_Double(item.sumspan) * 100).ToString("#0.##") + "%";
                            }

                            ret.Add(item);

                        }
                    }
                    catch (Exception cex)
                    {
                        // A failure in any query discards the partly filled list, so callers
                        // receive null rather than incomplete statistics.
                        ret = null;
                        LogHelper.Log("【HOperatorLogData.GetWorkloadStatisticsList】" + cex.ToString());
                    }
                    conn.Close();
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("【HOperatorLogData.GetWorkloadStatisticsList】" + ex.ToString());
            }
            finally
            {
                // Runs on every path after the lock was entered, including the early return at
                // 135; the return at 108 happens before the try, so nothing needs releasing there.
                freaderWriterLockSlim.ExitReadLock();
            }
            return ret;


        }


        /// <summary>
        /// 获取员工状态记录
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="num">每页记录数</param>
        /// <param name="count">总记录数</param>
        /// <param name="page">第几页</param>
        public List<StatisticsStateItem> GetStateStatisticsList(DateTime begin, DateTime end,
           int page, int num, ref int count,string where="")
        {
            // Returns one page of raw status rows in range and sets count to the total number of
            // matching rows. It returns an empty list for a page past the end, and null on a
            // missing connection string or a query failure.
            List<StatisticsStateItem> ret = null;

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("【HOperatorLogData.GetStateStatisticsList】,没有找到数据库连接字符串，不能保存数据。");
                return ret;
            }
            try
            {

                freaderWriterLockSlim.EnterReadLock();
                using (System.Data.SQLite.SQLiteConnection conn = new System.Data.SQLite.SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper helper = new SQLiteHelper(cmd);

                    try
                    {
                        Dictionary<string, object> parameterList = new Dictionary<string, object>();
                        parameterList.Add("@ActTime1", begin);
                        parameterList.Add("@ActTime2", end);
                        // Page numbers start at 1: page 3 with num 20 gives OFFSET 40 and LIMIT
                        // 20.
                        parameterList.Add("@PageBegin", (page - 1) * num);
                        parameterList.Add("@PageNum", num);

                        string sql = string.Empty;
                        ret = new List<StatisticsStateItem>();

                        int status = -1;
                        DateTime dttime = DateTime.MinValue;
                        string ip = string.Empty;
                        string iplocation = string.Empty;
                        string opname = string.Empty;
                        int device = 0;

                        sql = @"select Status,ActTime, ip, iplocation,operatorname, device  from operatorlog 
                                 where IP<>'test' ";
                        sql += string.IsNullOrEmpty(where) ? "" : (" and " + where + " ");
                        sql += @" and acttime>=@ActTime1 and acttime<=@ActTime2";
                        // Rows are ordered by IP and then by ActTime, and LIMIT/OFFSET slice pages
                        // out of that order.
                        sql += @" order by IP,ActTime ASC LIMIT @PageNum OFFSET @PageBegin";

                        // The count query uses the same filters without ordering or limits, so it
                        // gives the total across all pages for computing the page count.
                        string csql = @"select count(*) from operatorlog 
                                 where IP<>'test' ";
                        csql += string.IsNullOrEmpty(where) ? "" : (" and " + where + " ");
                        csql += @" and acttime>=@ActTime1 and acttime<=@ActTime2";
                        // count is assigned before the page query runs, so it keeps the total even
                        // if the page query then fails and the list becomes null.
                        count = CheckData.Check_Int(helper.ExecuteScalar(csql, parameterList));


                        DataTable dt = helper.Select(sql, parameterList);
                        // No rows on the page leaves the list empty, not null.
                        if (dt != null && dt.Rows.Count > 0)
                        {
                            foreach (DataRow dr in dt.Rows)
                            {
                                status = CheckData.Check_Int(dr["Status"]);
                                dttime = CheckData.Check_DateTime(dr["ActTime"]);
                                ip = CheckData.Check_String(dr["ip"]);
                                iplocation=CheckData.Check_String(dr["iplocation"]);
                                opname = CheckData.Check_String(dr["operatorname"]);
                                device = CheckData.Check_Int(dr["device"]);

                                StatisticsStateItem item = new StatisticsStateItem();
                                item.operatorname = opname;
                                item.acttime = dttime;
                                item.state = status;
                                item.ip = ip;
                                item.iplocation = iplocation;
                                item.device = device;
                                ret.Add(item);
                            }
                        }

                    }
                    catch (Exception cex)
                    {
                        ret = null;
                        LogHelper.Log("【HOperatorLogData.GetStateStatisticsList】" + cex.ToString());

                    }

                    conn.Close();
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("【HOperatorLogData.GetStateStatisticsList】" + ex.ToString());
            }
            finally
            {
                freaderWriterLockSlim.ExitReadLock();
            }
            return ret;
        }

        /// <summary>
        /// 获取员工状态记录数据表
        /// </summary>
        /// <param name="begin">开始时间</param>
        /// <param name="end">结束时间</param>
        /// <param name="pagesize">每页记录数</param>
        /// <param name="recordCount">总记录数</param>
        /// <param name="page">第几页</param>
        /// <param name="where">指定条件</param>
        public DataTable GetStateStatisticsDataTable(DateTime begin, DateTime end,
           int page, int pagesize, ref int recordCount,string where="")
        {
            // Like GetStateStatisticsList, but returns the selected rows as a DataTable and sets
            // recordCount to the total number of matching rows.
            DataTable ret = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("【HOperatorLogData.GetWorkloadStatisticsList】,没有找到数据库连接字符串，不能保存数据。");
                return ret;
            }
            try
            {

                freaderWriterLockSlim.EnterReadLock();
                using (System.Data.SQLite.SQLiteConnection conn = new System.Data.SQLite.SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    SQLiteHelper helper = new SQLiteHelper(cmd);

                    try
                    {
                        Dictionary<string, object> parameterList = new Dictionary<string, object>();
                        parameterList.Add("@ActTime1", begin);
                        parameterList.Add("@ActTime2", end);

                        string sql = string.Empty;
                        sql = @"select ActTime, operatorname,ip, iplocation,acttime, device,status from operatorlog 
                                 where IP<>'test' 
                                 ";
                        sql += string.IsNullOrEmpty(where) ? "" : (" and " + where + " ");
                        sql += @" and acttime>=@ActTime1 and acttime<=@ActTime2";
                        // Page and pagesize are written into the SQL text as numbers rather than
                        // bound as parameters: page 2 with pagesize 50 gives LIMIT 50 OFFSET 50.
                        sql += @" LIMIT " + pagesize + " OFFSET " + ((CheckData.Check_Int(page) - 1) * CheckData.Check_Int(pagesize));

                        string csql = @"select count(*)  from operatorlog 
                                 where IP<>'test'
                                 ";
                        csql += string.IsNullOrEmpty(where) ? "" : (" and " + where + " ");
                        csql += @" and acttime>=@ActTime1 and acttime<=@ActTime2";
                        // Counts with the same filters but without LIMIT/OFFSET, giving the total
                        // across all pages.
                        recordCount = CheckData.Check_Int(helper.ExecuteScalar(csql, parameterList));

                        // The DataTable from the helper is returned as is; on any failure it is
                        // replaced by null.
                        ret = helper.Select(sql, parameterList);
                    }
                    catch (Exception cex)
                    {
                        ret = null;
                        LogHelper.Log("【HOperatorLogData.GetStateStatisticsList】" + cex.ToString());

                    }

                    conn.Close();
                }

            }
            catch (Exception ex)
            {
                LogHelper.Log("【HOperatorLogData.GetStateStatisticsList】" + ex.ToString());
            }
            finally
            {
                freaderWriterLockSlim.ExitReadLock();
            }
            return ret;
        }
    }
}
