/*
 * Stores and reads visitor page-track rows in a SQLite table named htrack, guarded by one
 * process-wide reader-writer lock that every instance shares. AddHTrackList inserts a batch inside
 * a single transaction under the write lock. GetTrackItem and GetVisitTrackList take the read
 * lock, so reads can run side by side but never overlap a batch insert. Each method opens its own
 * connection from the inherited connection string. Each returns false or null when that string is
 * empty or a step fails, logging the error instead of throwing. GetVisitTrackList builds per-page
 * statistics by running several count queries for each distinct page URL found in the range.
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
    /// <summary>
    /// Holds no instance fields of its own; the connection details come from the inherited
    /// _ConnectionString.
    /// </summary>
    public class HTrackData:BaseData
    {
        /// <summary>
        /// Static, so one lock guards the table for every instance in the process; it is created
        /// once in the static constructor before any method can use it.
        /// </summary>
        private static ReaderWriterLockSlim Lock;

        static HTrackData()
        {
            Lock = new ReaderWriterLockSlim();
        }

        #region  网站根踪记录操作

        /// <summary>
        /// 添加网站足迹列表【需要在事务内完成添加】
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public bool AddHTrackList(List<HTrackItem> list)
        {
            // Stays false unless the commit completes, so callers get false for a null or empty
            // list, a missing connection string or any failed insert.
            bool Success = false;
            if (list == null || list.Count == 0)
                return Success;
            #region  检测连接字符串
            if (String.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("错误，获取数据库连接失败！");
                return Success;
            }
            #endregion

            // The write lock keeps this class's readers out while the batch is inserted. It is
            // released in the transaction's finally block, or at this level if it is still held.
            Lock.EnterWriteLock();
            try
            {
                using (System.Data.SQLite.SQLiteConnection con = new System.Data.SQLite.SQLiteConnection(_ConnectionString))
                {
                    con.Open();

                    // Every row goes into this one transaction, so the batch is all-or-nothing: if
                    // any insert throws, nothing from the list is kept.
                    using (System.Data.SQLite.SQLiteTransaction tran = con.BeginTransaction())
                    {
                        try
                        {
                            using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand())
                            {
                                cmd.Connection = con;
                                // The statement text is the same for every row; only the parameter
                                // values change per item.
                                string sql = "";
                                sql = "insert into [htrack] ([createtime],[pagerefer],[pagetitle],[pageurl],[trackid],[sessionid],[visitorid],[accessway],[ip],[iplocation],[visitway],[searchkey],[searchengine],[sessiontype]) VALUES (@createtime, @pagerefer, @pagetitle,@pageurl ,@trackid ,@sessionid ,@visitorid , @accessway, @ip, @iplocation, @visitway , @searchkey , @searchengine, @sessiontype)  ";
                                SQLiteHelper helper = new SQLiteHelper(cmd);
                                Dictionary<string, object> dics = new Dictionary<string, object>();
                                foreach (HTrackItem model in list)
                                {
                                    // Clear is needed because Dictionary.Add throws on a key
                                    // already present; without it the second item would fail and
                                    // roll back the whole batch.
                                    dics.Clear();
                                    dics.Add("@createtime", model.createtime);
                                    dics.Add("@pagerefer", model.pagerefer);
                                    dics.Add("@pagetitle", model.pagetitle);
                                    dics.Add("@pageurl", model.pageurl);
                                    dics.Add("@trackid", model.trackid);
                                    dics.Add("@sessionid", model.sessionid);
                                    dics.Add("@visitorid", model.visitorid);
                                    dics.Add("@accessway", model.accessway);
                                    dics.Add("@ip", model.ip);
                                    dics.Add("@iplocation", model.iplocation);
                                    dics.Add("@visitway", model.visitway);
                                    dics.Add("@searchkey", model.searchkey);
                                    dics.Add("@searchengine", model.searchengine);
                                    dics.Add("@sessiontype", model.sessiontype);
                                    helper.Execute(sql, dics);
                                }
                            }

                            // Commit runs only after every item was executed: a list of 5 items
                            // means 5 inserts followed by one commit.
                            tran.Commit();
                            Success = true;
                        }
                        catch (Exception)
                        {
                            // The rollback discards all rows inserted so far. The rethrow hands
                            // the error to the outer catch, which logs it, so the method still
                            // returns false instead of throwing.
                            Success = false;
                            tran.Rollback();
                            throw;
                        }
                        finally
                        {
                            tran.Dispose();
                            if (con.State == ConnectionState.Open)
                                con.Close();
                            // Releasing here clears IsWriteLockHeld, so the outer finally's check
                            // skips a second exit. That outer check matters when something fails
                            // before this block is reached, such as the connection failing to
                            // open.
                            Lock.ExitWriteLock();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("网站系统-添加足迹异常：" + ex.ToString());
            }
            finally
            {
                if (Lock.IsWriteLockHeld)
                    Lock.ExitWriteLock();
            }
            return Success;
        }

        /// <summary>
        /// 获取网站根踪记录
        /// </summary>
        /// <param name="sessionid"></param>
        /// <returns></returns>
        public List<TmpTrackItem> GetTrackItem(long sessionid)
        {
            // Null is returned, not an empty list, when the connection string is empty or the
            // query throws, so callers must check for null.
            List<TmpTrackItem> List = null;
            if (String.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("错误，获取数据库连接失败！");
                return List;
            }
            try
            {
                Lock.EnterReadLock();
                string sql = string.Empty;
                using (System.Data.SQLite.SQLiteConnection con = new System.Data.SQLite.SQLiteConnection(_ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand())
                    {
                        con.Open();
                        cmd.Connection = con;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            // The left join keeps every track row of the session even without a
                            // matching event_log row, giving eventid 0 through ifnull. If several
                            // event_log rows share a trackid, that track row appears once per
                            // match. Rows come back oldest first.
                            sql = "select ht.*,ifnull(el.id,0) as eventid from [htrack] as ht left join [event_log] as el on ht.trackid=el.trackid where ht.sessionid=@sessionid order by createtime asc";
                            Dictionary<string, object> dics = new Dictionary<string, object>();
                            dics.Add("@sessionid", sessionid);
                            DataTable dt = helper.Select(sql, dics);
                            List = ConvertHelper<TmpTrackItem>.DataTableToList(dt);

                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("网站系统-获取访客记录异常：" + ex.ToString());
                        }
                        con.Close();
                    }
                }
            }
            catch (Exception ex)
            { LogHelper.Log("网站系统-获取访客记录异常：" + ex.ToString()); }
            finally
            { Lock.ExitReadLock(); }
            return List;
        }

        /// <summary>
        /// 获取某段时间内的网站足迹
        /// </summary>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="where">where语句(子集语句)</param>
        /// <returns></returns>
        public List<StatisticsItem> GetVisitTrackList(DateTime begin, DateTime end, string where = "")
        {
            // Null when no rows fall in the range as well as on error; otherwise one item per
            // distinct URL that has at least one visitor.
            List<StatisticsItem> List = null;
            if (String.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("错误，获取数据库连接失败！");
                return List;
            }
            try
            {
                Lock.EnterReadLock();
                string sql = string.Empty;
                using (System.Data.SQLite.SQLiteConnection con = new System.Data.SQLite.SQLiteConnection(_ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand cmd = new System.Data.SQLite.SQLiteCommand())
                    {
                        con.Open();
                        cmd.Connection = con;
                        SQLiteHelper helper = new SQLiteHelper(cmd);
                        try
                        {
                            Dictionary<string, object> dics = new Dictionary<string, object>();
                            dics.Add("@begin", begin);
                            dics.Add("@end", end);

                            // The range is half-open, so a row stamped exactly at @end is
                            // excluded. The optional where text is appended verbatim after "and",
                            // so it must be a valid SQL condition on htrack columns. It is also
                            // applied to every count query below.
                            sql = "select pageurl,createtime from [htrack] where createtime>=@begin and createtime<@end ";
                            sql += (string.IsNullOrEmpty(where) ? "" : "and " + where + " ");
                            // Newest first, so once duplicates are skipped the result lists each
                            // URL in order of its most recent visit.
                            sql += "order by createtime desc ";
                            DataTable dt = helper.Select(sql, dics);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                // Returning here still passes through the outer finally, which
                                // releases the read lock.
                                return List;
                            }
                            List = new List<StatisticsItem>();
                            string url = string.Empty;
                            // HashSet.Add returns false for a URL already seen, so each URL gets
                            // its statistics computed once even when the range holds many rows for
                            // it.
                            HashSet<string> seenUrls = new HashSet<string>();
                            foreach (DataRow dr in dt.Rows)
                            {
                                url = dr["pageurl"].ToString();
                                if (!seenUrls.Add(url))
                                    continue;
                                // Indexer assignment rather than Add, because the same dictionary
                                // carries @begin and @end for all URLs and Add would throw on the
                                // second URL.
                                dics["@pageurl"] = url;
                                StatisticsItem item = new StatisticsItem();
                                item.source = url;
                                sql = "select count(distinct visitorid) as visitorcount from [htrack] where pageurl=@pageurl and createtime>=@begin and createtime<@end ";
                                sql += (string.IsNullOrEmpty(where) ? "" : "and " + where + " ");
                                item.visitorcount = helper.ExecuteScalar<int>(sql, dics);
                                // A URL with zero distinct visitors is left out entirely, and no
                                // further counts are run for it.
                                if (item.visitorcount == 0) { continue; }
                                sql = "select count(id) as count from [htrack] where pageurl=@pageurl and createtime>=@begin and createtime<@end ";
                                sql += (string.IsNullOrEmpty(where) ? "" : "and " + where + " ");
                                item.pagecount = CheckData.Check_Int(helper.ExecuteScalar(sql, dics));
                                // visitcount is set equal to the raw row count, so the jump rate
                                // below divides by the number of page hits.
                                item.visitcount = item.pagecount;
                                sql = "select count(distinct sessionid) as count from [htrack] where pageurl=@pageurl and createtime>=@begin and createtime<@end ";
                                sql += (string.IsNullOrEmpty(where) ? "" : "and " + where + " ");
                                item.ipcount = CheckData.Check_Int(helper.ExecuteScalar(sql, dics));
                                sql = "select count(distinct sessionid) as count from [htrack] where pageurl=@pageurl and createtime>=@begin and createtime<@end ";
                                sql += (string.IsNullOrEmpty(where) ? "" : "and " + where + " ");
                                item.jumpcount = CheckData.Check_Int(helper.ExecuteScalar(sql, dics));
                                // The rate is count divided by base times 100, formatted to two
                                // decimals with a percent sign: jumpcount 3 and visitcount 12 give
                                // "25.00%". When either count is zero the rate is not assigned.
                                if (item.jumpcount > 0 && item.visitcount > 0)
                                { item.jumprate = Convert.ToDouble((CheckData.Check_Double(item.jumpcount) / CheckData.Check_Double(item.visitcount)) * 100).ToString("f2") + "%"; }
                                // Counts distinct visitors whose visitway equals the given
                                // literal. customrate uses visitorcount as its base, so 2 of 8
                                // visitors gives "25.00%".
                                sql = "select count(distinct visitorid) as count from [htrack] where pageurl=@pageurl and createtime>=@begin and createtime<@end and visitway='更多渠道' ";
                                sql += (string.IsNullOrEmpty(where) ? "" : "and " + where + " ");
                                item.customcount = CheckData.Check_Int(helper.ExecuteScalar(sql, dics));
                                if (item.customcount > 0 && item.visitorcount > 0)
                                { item.customrate = Convert.ToDouble((CheckData.Check_Double(item.customcount) / CheckData.Check_Double(item.visitorcount)) * 100).ToString("f2") + "%"; }
                                // chatcount counts distinct sessions, but chatrate divides it by
                                // distinct visitors.
                                sql = "select count(distinct sessionid) as count from [htrack] where pageurl=@pageurl and createtime>=@begin and createtime<@end and visitway='对话' ";
                                sql += (string.IsNullOrEmpty(where) ? "" : "and " + where + " ");
                                item.chatcount = helper.ExecuteScalar<int>(sql, dics);
                                if (item.chatcount > 0 && item.visitorcount > 0)
                                { item.chatrate = Convert.ToDouble((CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitorcount)) * 100).ToString("f2") + "%"; }
                                List.Add(item);

                            }
                        }
                        catch (Exception ex)
                        {
                            // An exception mid-loop leaves List holding the items built so far,
                            // and that partial list is what the method returns.
                            LogHelper.Log("网站系统-获取某段时间内的网站足迹异常：" + ex.ToString());
                        }
                        con.Close();
                    }
                }
            }
            catch (Exception ex)
            { LogHelper.Log("网站系统-获取某段时间内的网站足迹异常：" + ex.ToString()); }
            finally
            { Lock.ExitReadLock(); }
            return List;
        }

        #endregion
    }
}
