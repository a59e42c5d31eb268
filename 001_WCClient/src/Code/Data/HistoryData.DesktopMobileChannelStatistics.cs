/*
 * Builds per-channel visitor statistics for a time window from the local SQLite history cache. It
 * has three variants: desktop rows grouped by source, desktop rows grouped by the ref column, and
 * mobile rows grouped by source. Each method first reads the distinct channel values that match
 * its row filter. It then runs a series of scalar queries for each value (visitors, clicks, pages,
 * chats, valid chats, messages) and derives two percentage rates from them. All three hold the
 * read side of the shared dataLock for the whole run, open their own connection from
 * _ConnectionString, and return null on a missing connection string, no matching channels, or an
 * error.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using System.Data.SQLite;

using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
	/// <summary>
	/// 历史记录数据访问，存取服务端的历史记录数据，数据会是本机用于快速访问的一个缓存
	/// </summary>
	public partial class HistoryData:BaseData
	{
		#region 渠道
		/// <summary>
		/// 【谷歌】按渠道统计数据（PC）
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<StatisticsChannelItem> GetChannelDesktopStatisticsList(DateTime begin, DateTime end, string where = "")
		{
			// Stays null on every failure path and when no channel matches, so callers cannot tell
			// "no data" from "error" by the return value alone.
			List<StatisticsChannelItem> list = null;
			// This check runs before the try, so returning here skips both EnterReadLock and the
			// finally block that would call ExitReadLock.
			if (string.IsNullOrEmpty(_ConnectionString))
			{
				LogHelper.Log("_ConnectionString为空");
				return list;
			}

			try
			{
				// The read lock is taken inside the try, so the finally releases it on every later
				// exit. That includes the early return when no channels are found and exceptions
				// thrown while opening the connection.
				dataLock.EnterReadLock();
				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				{
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        // Every query in this method goes through this one helper, bound to the
                        // same command and open connection.
                        SQLiteHelper sqlh = new SQLiteHelper(cmd);

                        try
                        {
                            // One parameter dictionary serves every query. The begin and end
                            // values stay fixed for the call, and a "source" entry is added on the
                            // first loop pass and overwritten on each later one.
                            Dictionary<string, object> dicParam = new Dictionary<string, object>();
                            dicParam.Add("begin", begin);
                            dicParam.Add("end", end);

                            string sql = string.Empty;
                            // Desktop rows are those with loginview, phoneview and mobile_check
                            // all 0, and NULL sources are excluded so each channel key read below
                            // is a real value. Both logintime bounds are exclusive, so a row
                            // logged exactly at begin or end is not counted.
                            sql = "SELECT DISTINCT source FROM [history] WHERE (" +
                                "loginview = 0 AND phoneview = 0 AND mobile_check = 0 AND source IS NOT NULL " +
                                "AND logintime > @begin AND logintime < @end";
                            // The caller's where fragment is pasted as raw SQL inside the
                            // parentheses and joined with AND, so it must be a complete boolean
                            // condition over history columns. An empty string adds nothing.
                            sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                            sql += ") ORDER BY source";

                            DataTable dtSources = sqlh.Select(sql, dicParam);
                            // A null or empty result returns null rather than an empty list; the
                            // finally block still releases the lock.
                            if (dtSources == null || dtSources.Rows.Count == 0)
                            {
                                return list;
                            }

                            list = new List<StatisticsChannelItem>();
                            string tmpSource = string.Empty;
                            foreach (DataRow curSource in dtSources.Rows)
                            {
                                // The source value becomes both the item's label and the @source
                                // parameter for every per-channel query below.
                                tmpSource = curSource["source"].ToString();
                                dicParam["source"] = tmpSource;

                                StatisticsChannelItem item = new StatisticsChannelItem();
                                item.source = tmpSource;

                                // 渠道
                                // 访问量
                                sql = "SELECT COUNT(id) FROM [history] WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND source = @source "; // 渠道
                                // Each per-channel query repeats the distinct query's desktop
                                // filter, time window and where fragment, and adds source =
                                // @source. Its figures therefore cover exactly this channel's
                                // share of the rows that produced the channel list.
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // visitorcount is the number of matching history rows for this
                                // channel.
                                item.visitorcount = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // A channel with no counted rows is left out of the list instead
                                // of being added with zeros, and the remaining queries are skipped
                                // for it.
                                if (item.visitorcount == 0)
                                {
                                    continue;
                                }

                                // 点击量
                                sql = "SELECT COALESCE(SUM(visitcount), 0) FROM [history] WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND source = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Sums the visitcount column; COALESCE turns the NULL that SUM
                                // returns over no rows into 0.
                                item.visitcount = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // 总页面
                                sql = "SELECT COALESCE(SUM(pagecount), 0) FROM [history] WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND source = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // pagecount goes through the untyped ExecuteScalar and is
                                // converted by CheckData.Check_Int, unlike its neighbours, which
                                // use the generic overload.
                                item.pagecount = CheckData.Check_Int(sqlh.ExecuteScalar(sql, dicParam));

                                // 咨询量（包括无效量）
                                sql = "SELECT SUM(quit_type = 1 OR quit_type = 4) FROM [history] WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND source = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // In SQLite a comparison evaluates to 1 or 0, so summing
                                // (quit_type = 1 OR quit_type = 4) counts the rows whose quit_type
                                // is 1 or 4.
                                item.chatcount = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // 有效量
                                sql = "SELECT SUM(quit_type = 1) FROM [history] WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND source = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // The same counting trick restricted to quit_type = 1, so over the
                                // same rows validchat never exceeds chatcount.
                                item.validchat = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // 咨询率
                                if (item.visitcount > 0)
                                {
                                    // Divides by visitcount (summed clicks), not visitorcount, and
                                    // formats to two decimals with a percent sign. For example,
                                    // chatcount 3 and visitcount 40 give 3 / 40 * 100 = 7.5, shown
                                    // as "7.50%". When visitcount is 0 the division is skipped and
                                    // chatrate keeps the value StatisticsChannelItem starts with.
                                    item.chatrate = ((CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                // 有效率
                                if (item.visitcount > 0)
                                {
                                    // The same formula with validchat: validchat 2 and visitcount
                                    // 40 give "5.00%".
                                    item.validrate = ((CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                // 留言
                                // “在线留言”=quit_type=2
                                sql = "SELECT COUNT(quit_type) FROM history WHERE (" +
                                             "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                             "AND source = @source " +  // 渠道
                                             "AND quit_type = 2 ";
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // msgcount1 counts this channel's rows with quit_type = 2.
                                int msgcount1 = CheckData.Check_Int(sqlh.ExecuteScalar(sql, dicParam));
                                // 留言2：QQ字段不为空（不区分大小写）
                                sql = "SELECT COUNT(QQ) FROM history WHERE (" +
                                             "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                             "AND source = @source " +  // 渠道
                                             "AND QQ <> '' " +
                                             "COLLATE NOCASE ";
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // msgcount2 counts rows whose QQ is not empty. COUNT(QQ) skips
                                // NULLs, and the QQ <> '' test already excludes them.
                                int msgcount2 = CheckData.Check_Int(sqlh.ExecuteScalar(sql, dicParam));
                                // The two counts are added, so a row with quit_type = 2 and a
                                // non-empty QQ is counted in both. For example, 5 quit_type-2 rows
                                // and 3 QQ rows, one row in both sets, give msgcount 8.
                                item.msgcount = msgcount1 + msgcount2;

                                // Items are added in the ORDER BY source order of the channel
                                // list, minus any channel skipped for having no visitors.
                                list.Add(item);
                            }
                        }
                        catch (Exception ex1)
                        {
                            // A query or conversion error inside the loop discards the partly
                            // built list, so callers get null instead of partial statistics.
                            list = null;
                            LogHelper.Log("GetChannelDesktopStatisticsList: " + ex1.ToString());
                        }
                        // Closed explicitly on the normal path; the enclosing using blocks dispose
                        // the command and connection on every exit.
                        conn.Close();
                    }
				}
			}
			catch (Exception ex)
			{
                // Catches failures outside the inner try, such as opening the connection, which
                // happen before list is assigned.
                LogHelper.Log("GetChannelDesktopStatisticsList: " + ex.ToString());
			}
			finally
			{
				// Releases the read lock taken at the start of the try, including after the early
				// return from inside the using blocks.
				dataLock.ExitReadLock();
			}

			// Non-null only when the channel query returned rows and no exception reached the
			// inner catch.
			return list;
		}

        /// <summary>
        /// 【谷歌】按渠道统计数据（PC无域名）
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsChannelItem> GetChannelDesktopDomainStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            // Same null-on-failure contract as the source-grouped desktop method; only the
            // grouping column differs.
            List<StatisticsChannelItem> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("_ConnectionString为空");
                return list;
            }

            try
            {
                // Taken inside the try for the same reason as in the desktop method, so the
                // finally below always pairs with it.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper sqlh = new SQLiteHelper(cmd);

                        try
                        {
                            // begin and end are bound once, and the "source" key is reused below
                            // to carry each ref value.
                            Dictionary<string, object> dicParam = new Dictionary<string, object>();
                            dicParam.Add("begin", begin);
                            dicParam.Add("end", end);

                            // This variant groups desktop rows by history.ref instead of source,
                            // with the same loginview, phoneview and mobile_check filter and the
                            // same exclusive time window. NULL refs are excluded inside the
                            // parentheses.
                            string sql = string.Empty;
                            // 搜索引擎
                            sql = "SELECT DISTINCT history.ref FROM history WHERE (" +
                                "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                "AND history.ref IS NOT NULL " +  // 渠道
                                "AND logintime > @begin AND logintime < @end ";
                            sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                            // The ref <> '' test sits after the closing parenthesis, outside the
                            // caller's where fragment, so empty refs are dropped from the channel
                            // list whatever the fragment contains. The per-ref queries below do
                            // not repeat the test, but they only run for the non-empty refs listed
                            // here.
                            sql += ") AND ref <> ''  ORDER BY ref";

                            DataTable dtSources = sqlh.Select(sql, dicParam);
                            // No non-empty ref in the window gives null, not an empty list.
                            if (dtSources == null || dtSources.Rows.Count == 0)
                            {
                                return list;
                            }

                            list = new List<StatisticsChannelItem>();
                            string tmpSource = string.Empty;
                            foreach (DataRow curSource in dtSources.Rows)
                            {
                                // The ref value is stored in the item's source field and bound to
                                // the @source parameter name, so in this variant the items carry
                                // refs under the source label.
                                tmpSource = curSource["ref"].ToString();
                                dicParam["source"] = tmpSource;

                                StatisticsChannelItem item = new StatisticsChannelItem();
                                item.source = tmpSource;

                                // 搜索引擎
                                // 访问量
                                sql = "SELECT COUNT(id) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND ref = @source ";  // 渠道
                                // Each per-ref query matches ref = @source with the same filter,
                                // window and where fragment as the ref list.
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                item.visitorcount = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // Refs without counted rows are skipped and never reach the list.
                                if (item.visitorcount == 0)
                                {
                                    continue;
                                }

                                // 点击量
                                sql = "SELECT COALESCE(SUM(visitcount), 0) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND ref = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Summed clicks for this ref, 0 when no rows match.
                                item.visitcount = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // 总页面
                                sql = "SELECT COALESCE(SUM(pagecount), 0) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND ref = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Converted through CheckData.Check_Int, as in the source-grouped
                                // method.
                                item.pagecount = CheckData.Check_Int(sqlh.ExecuteScalar(sql, dicParam));

                                // 咨询量（包括无效量）
                                sql = "SELECT SUM(quit_type = 1 OR quit_type = 4) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND ref = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Counts rows with quit_type 1 or 4 via SQLite's 1/0 comparison
                                // results.
                                item.chatcount = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // 有效量
                                sql = "SELECT SUM(quit_type = 1) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                        "AND ref = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Counts only quit_type 1 rows, a subset of the rows counted for
                                // chatcount.
                                item.validchat = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // 咨询率
                                if (item.visitcount > 0)
                                {
                                    // Again divides by summed clicks; chatcount 12 and visitcount
                                    // 300 give 4 / 100 scaled to "4.00%".
                                    item.chatrate = ((CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                // 有效率
                                if (item.visitcount > 0)
                                {
                                    // validchat 9 and visitcount 300 give 3 percent, formatted
                                    // "3.00%".
                                    item.validrate = ((CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                // 留言
                                // “在线留言”=quit_type=2
                                sql = "SELECT COUNT(quit_type) FROM history WHERE (" +
                                             "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                             "AND ref = @source " +  // 渠道
                                "AND quit_type = 2 ";
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Rows for this ref with quit_type = 2.
                                int msgcount1 = CheckData.Check_Int(sqlh.ExecuteScalar(sql, dicParam));
                                // 留言2：QQ字段不为空（不区分大小写）
                                sql = "SELECT COUNT(QQ) FROM history WHERE (" +
                                             "loginview = 0 AND phoneview = 0 AND mobile_check = 0 " +
                                             "AND ref = @source " +  // 渠道
                                             "AND QQ <> '' " +
                                             "COLLATE NOCASE ";
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Rows for this ref whose QQ is not empty.
                                int msgcount2 = CheckData.Check_Int(sqlh.ExecuteScalar(sql, dicParam));
                                // Summed without removing overlap between the two counts, matching
                                // the other variants.
                                item.msgcount = msgcount1 + msgcount2;

                                list.Add(item);
                            }
                        }
                        catch (Exception ex1)
                        {
                            // Errors inside the loop null out the list, so no partially filled
                            // result is returned.
                            list = null;
                            LogHelper.Log("GetChannelDesktopDomainStatisticsList: " + ex1.ToString());
                        }
                        // Closed explicitly on the normal path; the using blocks still dispose on
                        // an exception.
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs failures raised outside the inner try.
                LogHelper.Log("GetChannelDesktopDomainStatisticsList: " + ex.ToString());
            }
            finally
            {
                // Paired with the EnterReadLock above on every path after it.
                dataLock.ExitReadLock();
            }

            // Holds one item per non-empty ref with at least one counted row, or null.
            return list;
        }

        /// <summary>
		/// 【谷歌】按渠道统计数据（手机）
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public List<StatisticsChannelItem> GetChannelMobileStatisticsList(DateTime begin, DateTime end, string where = "")
		{
			// Same return contract as the two desktop methods.
			List<StatisticsChannelItem> list = null;
			if (string.IsNullOrEmpty(_ConnectionString))
			{
				LogHelper.Log("_ConnectionString为空");
				return list;
			}

			try
			{
				// Same lock placement and release as the desktop methods.
				dataLock.EnterReadLock();
				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				{
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper sqlh = new SQLiteHelper(cmd);

                        try
                        {
                            Dictionary<string, object> dicParam = new Dictionary<string, object>();
                            dicParam.Add("begin", begin);
                            dicParam.Add("end", end);

                            string sql = string.Empty;
                            // Mobile rows are those with mobile_check 1 or 2, with loginview and
                            // phoneview still 0. A mobile_check 0 row therefore never appears
                            // here, and rows with any other mobile_check value appear in neither
                            // this method nor the source-grouped desktop one.
                            sql = "SELECT DISTINCT source FROM history WHERE (" +
                               "loginview = 0 AND phoneview = 0 AND ( mobile_check = 1 OR mobile_check = 2 ) AND source IS NOT NULL " +
                               "AND logintime > @begin AND logintime < @end ";
                            // The caller's fragment is joined inside the parentheses, as in the
                            // desktop queries.
                            sql += string.IsNullOrEmpty(where) ? "" : " AND " + where;
                            sql += ") ORDER BY source";

                            DataTable dtSources = sqlh.Select(sql, dicParam);
                            // No mobile source in the window returns null.
                            if (dtSources == null || dtSources.Rows.Count == 0)
                            {
                                return list;
                            }

                            list = new List<StatisticsChannelItem>();
                            string tmpSource = string.Empty;
                            foreach (DataRow curSource in dtSources.Rows)
                            {
                                // The source value labels the item and feeds @source for the
                                // mobile per-channel queries.
                                tmpSource = curSource["source"].ToString();
                                dicParam["source"] = tmpSource;

                                StatisticsChannelItem item = new StatisticsChannelItem();
                                item.source = tmpSource;

                                // 渠道
                                // 访问量
                                sql = "SELECT COUNT(id) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND ( mobile_check = 1 OR mobile_check = 2 ) " +
                                        "AND source = @source "; // 渠道
                                // Each per-channel query here repeats the mobile_check 1-or-2
                                // filter rather than the desktop one, so the figures stay limited
                                // to mobile rows.
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                item.visitorcount = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // A mobile source with no counted rows is not added.
                                if (item.visitorcount == 0)
                                {
                                    continue;
                                }

                                // 点击量
                                sql = "SELECT COALESCE(SUM(visitcount), 0) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND ( mobile_check = 1 OR mobile_check = 2 ) " +
                                        "AND source = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Summed clicks for this source on mobile rows, 0 when there are
                                // none.
                                item.visitcount = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // 总页面
                                sql = "SELECT COALESCE(SUM(pagecount), 0) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND ( mobile_check = 1 OR mobile_check = 2 ) " +
                                        "AND source = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Page total converted by CheckData.Check_Int.
                                item.pagecount = CheckData.Check_Int(sqlh.ExecuteScalar(sql, dicParam));

                                // 咨询量（包括无效量）
                                sql = "SELECT SUM(quit_type = 1 OR quit_type = 4) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND ( mobile_check = 1 OR mobile_check = 2 ) " +
                                        "AND source = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Counts quit_type 1 or 4 rows through SQLite's 1/0 comparison
                                // values.
                                item.chatcount = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // 有效量
                                sql = "SELECT SUM(quit_type = 1) FROM history WHERE (" +
                                        "loginview = 0 AND phoneview = 0 AND ( mobile_check = 1 OR mobile_check = 2 ) " +
                                        "AND source = @source ";  // 渠道
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Counts quit_type 1 rows only.
                                item.validchat = sqlh.ExecuteScalar<int>(sql, dicParam);

                                // 咨询率
                                if (item.visitcount > 0)
                                {
                                    // The rate uses summed clicks as the denominator; chatcount 1
                                    // and visitcount 8 give 12.5, shown as "12.50%".
                                    item.chatrate = ((CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                // 有效率
                                if (item.visitcount > 0)
                                {
                                    // validchat 1 and visitcount 3 give 33.333..., rounded by the
                                    // "0.00" format to "33.33%".
                                    item.validrate = ((CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount)) * 100).ToString("0.00") + "%";
                                }

                                // 留言
                                // “在线留言”=quit_type=2
                               sql = "SELECT COUNT(quit_type) FROM history WHERE (" +
                                             "loginview = 0 AND phoneview = 0 AND ( mobile_check = 1 OR mobile_check = 2 ) " +
                                             "AND source = @source " +  // 渠道
                                             "AND quit_type = 2 ";
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Mobile rows for this source with quit_type = 2.
                                int msgcount1 = CheckData.Check_Int(sqlh.ExecuteScalar(sql, dicParam));
                                // 留言2：QQ字段不为空（不区分大小写）
                                sql = "SELECT COUNT(QQ) FROM history WHERE (" +
                                             "loginview = 0 AND phoneview = 0 AND ( mobile_check = 1 OR mobile_check = 2 ) " +
                                             "AND source = @source " +  // 渠道
                                             "AND QQ <> '' " +
                                             "COLLATE NOCASE ";
                                sql += "AND logintime > @begin AND logintime < @end" + (string.IsNullOrEmpty(where) ? ")" : " AND " + where + ")");
                                // Mobile rows for this source with a non-empty QQ.
                                int msgcount2 = CheckData.Check_Int(sqlh.ExecuteScalar(sql, dicParam));
                                // The same additive message count as the desktop variants, so
                                // overlapping rows count twice.
                                item.msgcount = msgcount1 + msgcount2;

                                // Added in the source order of the channel list.
                                list.Add(item);
                            }
                        }
                        catch (Exception ex1)
                        {
                            // Discards partial results on any error inside the loop.
                            list = null;
                            LogHelper.Log("GetChannelMobileStatisticsList: " + ex1.ToString());
                        }
                        // Explicit close on the normal path; the using blocks handle disposal
                        // otherwise.
                        conn.Close();
                    }
				}
			}
            catch (Exception ex)
            {
                // Logs connection-level failures; list is still null when these happen before the
                // loop.
                LogHelper.Log("GetChannelMobileStatisticsList: " + ex.ToString());
            }
            finally
            {
                // Releases the read lock so writers waiting on dataLock can proceed.
                dataLock.ExitReadLock();
            }

            // One item per mobile source with at least one counted row, or null.
            return list;
		}
		#endregion 渠道
	}
}
