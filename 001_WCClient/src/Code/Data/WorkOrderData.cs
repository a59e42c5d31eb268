/*
 * Reads and writes the WorkOrder table of a local SQLite database, using the _ConnectionString
 * inherited from BaseData. Every public method checks that string, opens its own connection, runs
 * its statements through an SQLiteHelper bound to one command, and then closes the connection. One
 * static ReaderWriterLockSlim, shared by every instance, lets queries run together while inserts
 * and updates run alone. Exceptions are logged and swallowed, so callers get a default result
 * instead of an exception. Several query methods take raw WHERE and ORDER fragments from the
 * caller and splice them into the SQL text.
 */
using System;
using WCClient.Code.Common;
using System.Data;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Windows.Forms;
using WCClient.Code.Models;


namespace WCClient.Code.Data
{
    /// <summary>
    /// Each public method follows the same shape: guard on the connection string, take the shared
    /// lock, open a connection, run SQL, log any failure, and release the lock in finally. The
    /// inner catch handles query failures, and the outer catch handles failures while opening the
    /// connection.
    /// </summary>
    public class WorkOrderData : BaseData
    {
		/// <summary>
		/// The lock is static, so it guards the table across every WorkOrderData instance in the
		/// process. Read methods take the read lock and the insert and update methods take the
		/// write lock. It is created without recursion support, so none of these methods should be
		/// called while the same thread already holds it.
		/// </summary>
		static System.Threading.ReaderWriterLockSlim readerWriterLockSlim = new System.Threading.ReaderWriterLockSlim();
        /// <summary>
        /// Returns the highest ticks value stored in WorkOrder. AddWorkOrderItem stores ticks as 0,
        /// while UpdateLocalData keeps each item's own ticks, so rows from UpdateLocalData normally
        /// decide this maximum.
        /// </summary>
        public long GetMaxTicks()
        {
			// -1 is what the caller gets when the connection string is empty, or when the query
			// throws before a value is assigned.
			long value = -1;

			if (string.IsNullOrEmpty(_ConnectionString))
			{
				LogHelper.Log("connection is empty");
return value;			}
			try
			{
				readerWriterLockSlim.EnterReadLock();

				string strSQL = "SELECT max(ticks) FROM WorkOrder";
				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				{

					using (SQLiteCommand command = new SQLiteCommand())
					{
						conn.Open();
						command.Connection = conn;
						SQLiteHelper sh = new SQLiteHelper(command);
						try
						{
							// max() yields a single scalar, and CheckData.Check_Long turns it into
							// a long.
							value = CheckData.Check_Long(sh.ExecuteScalar(strSQL));
						}
						catch (Exception ex)
						{
							LogHelper.Log("GetWaittingWorkOrder():" + ex.ToString());
						}
						conn.Close();
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log("GetWaittingWorkOrder():" + ex.ToString());
			}
			finally
			{
				readerWriterLockSlim.ExitReadLock();
			}
			return value;
        }

        /// <summary>
        /// Returns five counters in a fixed index order, and callers read them by position. Index 0
        /// is state 0 and assigned to this operator or flagged noallotoperatorid=1. Index 1 is
        /// assigned to this operator with state above 0 and at most 1. Index 2 is state 0 and
        /// createwechat=1. Index 3 is state 0 and noallotoperatorid=1. Index 4 is state 0 or above
        /// 9.
        /// </summary>
        public int[] GetCount(long operatorid)
        {
int[] value=null;

			// The array starts as five zeros and is returned in every case. With an empty
			// connection string all five stay 0, and if one query throws, the counters already
			// filled keep their values while the rest stay 0.
			int[] arr = new int[5];
			if (string.IsNullOrEmpty(_ConnectionString))
			{
				LogHelper.Log("connection is empty");
				return arr;
			}
			try
			{
				readerWriterLockSlim.EnterReadLock();
				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				{

					using (SQLiteCommand command = new SQLiteCommand())
					{
						conn.Open();
						command.Connection = conn;
						SQLiteHelper sh = new SQLiteHelper(command);
						try
						{
							string sql = string.Empty;
							// operatorid is a long concatenated into the SQL text. For example,
							// operatorid 42 gives "allotoperatorid=42".
							sql = "SELECT count(1) FROM WorkOrder where (allotoperatorid=" + operatorid + " and state=0) or (noallotoperatorid=1 and state=0)";

							arr[0] = CheckData.Check_Int(sh.ExecuteScalar(sql));


							// The comparison (allotoperatorid=X) evaluates to 1 or 0, so "> 0"
							// keeps exactly the rows where allotoperatorid equals operatorid.
							sql = "SELECT count(1) FROM WorkOrder where (allotoperatorid=" + operatorid + ") > 0 and state > 0 and state <=1";

							arr[1] = CheckData.Check_Int(sh.ExecuteScalar(sql));
							sql = "SELECT count(1) FROM WorkOrder where createwechat=1 and state=0";

							arr[2] = CheckData.Check_Int(sh.ExecuteScalar(sql));

													sql = "SELECT count(1) FROM WorkOrder where state=0 and noallotoperatorid=1";
								arr[3] = CheckData.Check_Int(sh.ExecuteScalar(sql));


							sql = "SELECT count(1) FROM WorkOrder where state=0 or state>9";
							arr[4] = CheckData.Check_Int(sh.ExecuteScalar(sql));
						}
						catch (Exception ex)
						{
							LogHelper.Log("GetWaittingWorkOrder():" + ex.ToString());
						}
						conn.Close();
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log("GetWaittingWorkOrder():" + ex.ToString());
			}
			finally
			{
				readerWriterLockSlim.ExitReadLock();
			}
			value = arr;
			return value;
        }
        /// <summary>
        /// Fills a WorkOrderCount with one count per state bucket. When onlyself is true, the state
        /// 3, 2 and 1 buckets are narrowed to orders that mention operatorid in their
        /// comma-separated id lists. Without onlyself those three buckets count every row in that
        /// state.
        /// </summary>
        public WorkOrderCount GetWorkOrderCount(long operatorid, long groupid, bool onlyself = false)
        {
            // The counts object is created before any check, so even on an empty connection string
            // or a failed query the caller gets a non-null object. Any fields not reached keep
            // their defaults.
            WorkOrderCount value = new WorkOrderCount();
				if (string.IsNullOrEmpty(_ConnectionString))
				{
					LogHelper.Log("connection is empty");
					return value;
				}
				try
				{
					readerWriterLockSlim.EnterReadLock();
					using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
					{

						using (SQLiteCommand command = new SQLiteCommand())
						{
							conn.Open();
							command.Connection = conn;
							SQLiteHelper sh = new SQLiteHelper(command);
							try
							{
								string sql = string.Empty;
								// "waitme" counts state-0 orders assigned either to this operator
								// directly or to the operator's group.
								sql = "SELECT count(1) FROM WorkOrder where state=0 and (allotoperatorid=" + operatorid + " or groupid=" + groupid + ")";

								value.waitme = CheckData.Check_Int(sh.ExecuteScalar(sql));
								sql = "SELECT count(1) FROM WorkOrder where (allotoperatorid=" + operatorid + ") > 0 and state > 0 and state <=1";
								value.ccme = CheckData.Check_Int(sh.ExecuteScalar(sql));

								// The LIKE patterns look for the id followed by a comma inside a
								// stored list. For example, operatorid 12 becomes '%12,%', which
								// matches joinoperatorids "5,12,". This relies on each stored id
								// ending with a comma.
								sql = "SELECT count(1) FROM WorkOrder where state=3 " + (onlyself ? "and (joinoperatorids like '%" + operatorid + ",%' or carbons like '%" + operatorid + ",%')" : "");
								value.waitallot = CheckData.Check_Int(sh.ExecuteScalar(sql));
								// This bucket and the next also search processoperatorid, which
								// the state-3 bucket above does not.
								sql = "SELECT count(1) FROM WorkOrder where state=2 " + (onlyself ? "and (joinoperatorids like '%" + operatorid + ",%' or processoperatorid like '%" + operatorid + ",%' or carbons like '%" + operatorid + ",%')" : "");
								value.waitreply = CheckData.Check_Int(sh.ExecuteScalar(sql));
								sql = "SELECT count(1) FROM WorkOrder where state=1 " + (onlyself ? "and (joinoperatorids like '%" + operatorid + ",%' or processoperatorid like '%" + operatorid + ",%' or carbons like '%" + operatorid + ",%')" : "");
								value.processing = CheckData.Check_Int(sh.ExecuteScalar(sql));
							}
							catch (Exception ex)
							{
								LogHelper.Log("GetWaittingWorkOrder():" + ex.ToString());
							}
							conn.Close();
						}
					}
				}
				catch (Exception ex)
				{
					LogHelper.Log("LoadWorkOrderCount():" + ex.ToString());
				}
				finally
				{
            readerWriterLockSlim.ExitReadLock();
				}
            return value;
        }

        /// <summary>
        /// Inserts a single new work order under the write lock and returns true only after the
        /// commit succeeds. Null items and an empty connection string return false without touching
        /// the database.
        /// </summary>
        public bool AddWorkOrderItem(WorkOrderItem item)
        {
            bool value = false;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("AddWorkOrderItem  ConnectionString is empty");
                return value;
            }
            if (item == null) return value;
            try
            {
                readerWriterLockSlim.EnterWriteLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        command.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(command);
                        // The single insert runs inside a transaction, so a failure in Execute is
                        // rolled back in the catch below.
                        sh.BeginTransaction();
                        try
                        {
                            string strSQL = "";
                            Dictionary<string, object> dicParamters = new Dictionary<string, object>();

							// The caller's own object is changed here: ticks is forced to 0 before
							// the insert. A locally created row therefore never raises the
							// GetMaxTicks value.
							item.ticks = 0;

                            // handletime and handler are not part of this insert, so those columns
                            // get whatever default the table defines.
                            strSQL = "Insert Into WorkOrder (id, createtime, state, typeid, creator, allotoperatorid, groupid, carbons, channel, deadline, replys, level, content, contenttype, isdel, ticks, visitorid, sessionid) VALUES (@id,@createtime,@state,@typeid,@creator,@allotoperatorid,@groupid,@carbons,@channel,@deadline,@replys,@level,@content,@contenttype,@isdel,@ticks,@visitorid,@sessionid)";
                            dicParamters["@id"] = item.id;
                            dicParamters["@createtime"] = item.createtime;
                            dicParamters["@state"] = item.state;
                            dicParamters["@typeid"] = item.typeid;
                            dicParamters["@creator"] = item.creator;
                            dicParamters["@allotoperatorid"] = item.allotoperatorid;
                            dicParamters["@groupid"] = item.groupid;
                            dicParamters["@carbons"] = item.cc;
                            dicParamters["@channel"] = item.channel;
                            // DateTime.MinValue stands for "no deadline" and is stored as SQL
                            // NULL, not as the minimum date.
                            if (item.deadline == DateTime.MinValue)
                            {
                                dicParamters["@deadline"] = DBNull.Value;
                            }
                            else
                            {
                                dicParamters["@deadline"] = item.deadline;
                            }
                            dicParamters["@replys"] = item.replys;
                            dicParamters["@level"] = item.level;
                            dicParamters["@content"] = item.content;
                            dicParamters["@contenttype"] = item.contenttype;
                            dicParamters["@isdel"] = item.isdel;
                            dicParamters["@ticks"] = item.ticks;
                            dicParamters["@visitorid"] = item.visitorid;
                            dicParamters["@sessionid"] = item.sessionid;
                            sh.Execute(strSQL, dicParamters);

							sh.Commit();

                            value = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("AddWorkOrderItem():" + ex.ToString());
                            sh.Rollback();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("AddWorkOrderItem():" + ex.ToString());
            }
            finally
            {
                readerWriterLockSlim.ExitWriteLock();
            }
            return value;
        }

        /// <summary>
        /// 在cache线程中调用，批量更新workorder，job中本身本地库有的就修改状态，没有的就直接增加
        /// 以本地覆盖服务器端
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
		public bool UpdateLocalData(List<WorkOrderItem> list)
        {
            bool value = false;

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("ConnectionString is empty");
                return value;
            }

            if (list == null) return value;
            try
            {
                readerWriterLockSlim.EnterWriteLock();

                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        command.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(command);
                        sh.BeginTransaction(); // 开启事务
                        try
                        {
                            string strSQL = "";
                                strSQL = "Insert Or Replace Into WorkOrder (id, createtime, state, typeid, creator, allotoperatorid, groupid, carbons, channel, deadline, handletime, handler, replys, level, content, contenttype, isdel, ticks, visitorid, sessionid) VALUES (@id,@createtime,@state,@typeid,@creator,@allotoperatorid,@groupid,@carbons,@channel,@deadline,@handletime,@handler,@replys,@level,@content,@contenttype,@isdel,@ticks,@visitorid,@sessionid)";
                                // One dictionary is reused for every item. Each pass overwrites
                                // all twenty keys before Execute, so no value from the previous
                                // item is carried over.
                                Dictionary<string, object> dicParamters = new Dictionary<string, object>();
                                foreach (WorkOrderItem item in list)
                                {
                                    dicParamters["@id"] = item.id;
                                    dicParamters["@createtime"] = item.createtime;
                                    dicParamters["@state"] = item.state;
                                    dicParamters["@typeid"] = item.typeid;
                                    dicParamters["@creator"] = item.creator;
                                    dicParamters["@allotoperatorid"] = item.allotoperatorid;
                                    dicParamters["@groupid"] = item.groupid;
                                    dicParamters["@carbons"] = item.cc;
                                    dicParamters["@channel"] = item.channel;
                                    // Unlike AddWorkOrderItem, the deadline is passed as is, so a
                                    // DateTime.MinValue deadline is stored as that date rather
                                    // than as NULL.
                                    dicParamters["@deadline"] = item.deadline;
                                    dicParamters["@handletime"] = item.handletime;
                                    dicParamters["@handler"] = item.handler;
                                    dicParamters["@replys"] = item.replys;
                                    dicParamters["@level"] = item.level;
                                    dicParamters["@content"] = item.content;
                                    dicParamters["@contenttype"] = item.contenttype;
                                    dicParamters["@isdel"] = item.isdel;
                                    // The item's own ticks value is kept here, which is what
                                    // GetMaxTicks later reads back.
                                    dicParamters["@ticks"] = item.ticks;
                                    dicParamters["@visitorid"] = item.visitorid;
                                    dicParamters["@sessionid"] = item.sessionid;
                                    sh.Execute(strSQL, dicParamters);
                                }
                            sh.Commit();
                            value = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("UpdateLocalData():" + ex.ToString());
                            sh.Rollback();
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateLocalData():" + ex.ToString());
            }
            finally
            {
                readerWriterLockSlim.ExitWriteLock();
            }
            return value;
        }

        /// <summary>
        /// 在UI线程中调用
        /// 更新WorkOrder中的字段值
        /// </summary>
        /// <param name="id">工单id</param>
        /// <param name="dicData">key为字段名称，value为字段值</param>
        /// <returns></returns>
        public bool UpdateWorkOrderColumns(string id, Dictionary<string, object> dicData)
        {
            bool value = true;

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("UpdateWorkOrderColumns  ConnectionString is empty");
                return value;
            }
            if (dicData == null || dicData.Count <= 0) return value;
            if (string.IsNullOrEmpty(id)) return value;
            try
            {
                readerWriterLockSlim.EnterWriteLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        command.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(command);
                        try
                        {
                            // SQLiteHelper.Update receives the table name, the column values, the
                            // key column name "id" and the key value. The keys of dicData must
                            // therefore be WorkOrder column names.
                            sh.Update("WorkOrder", dicData, "id", id);
                        }
                        catch (Exception ex)
                        {
                            value = false;
                            LogHelper.Log("UpdateWorkOrderColumns():" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                value = false;
                LogHelper.Log("UpdateWorkOrderColumns():" + ex.ToString());
            }
            finally
            {
                readerWriterLockSlim.ExitWriteLock();
            }
            return value;
        }

        /// <summary>
        /// 在UI线程中调用
        /// </summary>
        /// <param name="currPage"></param>
        /// <param name="pageSize"></param>
        /// <param name="recordCount"></param>
        /// <param name="sql"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public List<WorkOrderItem> GetWorkOrderList(int currPage, int pageSize, ref int recordCount, string sql, string order)
        {
            List<WorkOrderItem> list = new List<WorkOrderItem>();

            if (string.IsNullOrEmpty(_ConnectionString))
            {
				LogHelper.Log("GetWorkOrderList  ConnectionString is empty");
                return list;
            }
            try
            {
                readerWriterLockSlim.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        command.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(command);
                        try
                        {
                                // The alias W lets callers refer to columns as W.column inside the
                                // sql and order fragments.
                                string strSQL = "SELECT * FROM WorkOrder as W";
								string strSQLCount = "SELECT count(id) FROM WorkOrder as W";
							if (!string.IsNullOrEmpty(sql))
							{
								{
									strSQL = strSQL + " where " + sql;
									// The count query uses the same condition but no order or
									// limit, so recordCount is the total across all pages.
									strSQLCount = strSQLCount + " where " + sql;
								}
							}

                            if (!string.IsNullOrEmpty(order))
                            {
                                strSQL = strSQL + order;
                            }

                            // The offset is (currPage - 1) * pageSize. For example, currPage 3 and
                            // pageSize 20 give "limit 20 offset 40", which returns rows 41 to 60.
                            string strSQLLimit = strSQL + " limit " + pageSize + " offset " + (CheckData.Check_Int(currPage) - 1) * CheckData.Check_Int(pageSize);
                            DataTable dt = sh.Select(strSQLLimit);
                            list = ConvertHelper<WorkOrderItem>.DataTableToList(dt);
                            // Parameters are cleared on the shared command so nothing left from
                            // the page query is carried into the count query.
                            command.Parameters.Clear();
                            strSQLLimit = strSQLCount;
                            // recordCount is written only here, so on an empty connection string
                            // or a failure before this line it keeps the caller's value.
                            recordCount = CheckData.Check_Int(sh.ExecuteScalar(strSQLLimit));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetWorkOrderList():" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetWorkOrderList():" + ex.ToString());
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
            return list;
        }
		/// <summary>
		/// Returns the first row matching the optional condition, or null when nothing matches, the
		/// connection string is empty or the query fails. Without an ORDER BY, "limit 1" takes
		/// whichever matching row SQLite returns first.
		/// </summary>
		public WorkOrderItem GetWorkOrderItem(string sql)
        {
			WorkOrderItem model=null;

			string strSQL = "SELECT * FROM WorkOrder as W";
			if (!string.IsNullOrEmpty(sql))
			{
				strSQL = strSQL + " where " + sql;
			}
			// With an empty sql the query becomes "SELECT * FROM WorkOrder as W limit 1", which
			// picks any single row.
			strSQL = strSQL + " limit 1";

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetWorkOrderItem  ConnectionString is empty");
				return model;
            }
			try
			{
								readerWriterLockSlim.EnterReadLock();
				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				{
					using (SQLiteCommand command = new SQLiteCommand())
					{
						conn.Open();
						command.Connection = conn;
						SQLiteHelper sh = new SQLiteHelper(command);
						try
						{
							DataTable dt = sh.Select(strSQL);
							if (dt != null)
							{
								if (dt.Rows.Count > 0)
								{
									// Only the first row is mapped, and model stays null when the
									// table came back empty.
									model = CheckData.RowToModel<WorkOrderItem>(dt.Rows[0]);
								}
							}
						}
						catch (Exception ex)
						{
							LogHelper.Log("GetWorkOrderItem():" + ex.ToString());
						}
						conn.Close();
					}
				}
			}
			catch (Exception ex)
			{
				LogHelper.Log("GetWorkOrderItem():" + ex.ToString());
			}
			finally
			{
				readerWriterLockSlim.ExitReadLock();
			}
							
			return model;
        }
        /// <summary>
        /// Same filtering and ordering as the paged overload, but it returns every matching row and
        /// reports no count. The order fragment again needs its own leading space.
        /// </summary>
        public List<WorkOrderItem> GetWorkOrderList(string sql, string order = null)
        {
            List<WorkOrderItem> list = new List<WorkOrderItem>();

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetWorkOrderList  ConnectionString is empty");
                return list;
            }
            try
            {
                readerWriterLockSlim.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        command.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(command);
                        try
                        {
                            string strSQL = "SELECT * FROM WorkOrder as W";
                            if (!string.IsNullOrEmpty(sql))
                            {
                                {
                                    strSQL = strSQL + " where " + sql;
                                }
                            }
                            if (!string.IsNullOrEmpty(order))
                            {
                                strSQL = strSQL + order;
                            }
                            DataTable dt = sh.Select(strSQL);
                            list = ConvertHelper<WorkOrderItem>.DataTableToList(dt);

							command.Parameters.Clear();
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetWorkOrderList():" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetWorkOrderList():" + ex.ToString());
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
            return list;
        }
        /// <summary>
        /// Returns at most max orders for one visitor, in ascending id order. For example, with the
        /// default max of 50 and 80 matching rows, only the first 50 by id come back. visitorid is
        /// bound as a parameter, while max is concatenated into the limit clause.
        /// </summary>
        public List<WorkOrderItem> GetWorkOrderListByVisitorID(string visitorid,int max = 50)
        {
            List<WorkOrderItem> list = new List<WorkOrderItem>();

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetWorkOrderListByVisitorID  ConnectionString is empty");
                return list;
            }
            try
            {
                readerWriterLockSlim.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        command.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(command);
                        try
                        {
                            Dictionary<string, object> dicParamters = new Dictionary<string, object>();
                            dicParamters.Add("@visitorid", visitorid);
                            string sql = "select * from WorkOrder where visitorid=@visitorid order by id ";
                            sql = sql + " limit " + max;

                            DataTable dt = sh.Select(sql, dicParamters);
                            list = ConvertHelper<WorkOrderItem>.DataTableToList(dt);

                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetWorkOrderListByVisitorID():" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetWorkOrderListByVisitorID():" + ex.ToString());
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
            return list;
        }

        /// <summary>
        /// 获取未处理指令数量
        /// </summary>
        /// <returns></returns>
        public int GetUntreatedCount(long operatorid = 0)
        {
            // 0 is returned for an empty connection string and when the query throws, so it cannot
            // be told apart from a real count of zero.
            int value = 0;     

            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("GetUntreatedCount  ConnectionString is empty");
                return value;
            }
            try
            {
                readerWriterLockSlim.EnterReadLock();
                string strSQL = "select count(1) from WorkOrder where state<2";
                if (operatorid > 0)
                {
                    strSQL = "select count(1) from WorkOrder where state<2 and handler='" + operatorid + "'";
                }
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        conn.Open();
                        command.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(command);
                        try
                        {
                            value = CheckData.Check_Int(sh.ExecuteScalar(strSQL));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetUntreatedCount():" + ex.ToString());
                        }
                        conn.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetUntreatedCount():" + ex.ToString());
            }
            finally
            {
                readerWriterLockSlim.ExitReadLock();
            }
            return value;
        }
    }
}
