/*
 * Keeps a local SQLite copy of reply types (table broadcasttype) and reply items (table broadcast)
 * for one account at a time. The readers return either the largest stored ticks value for an
 * account or every row for it, sorted and mapped to model objects by ConvertHelper.
 * UpdateLocalData writes incoming types and items in a single transaction. Every method opens its
 * own connection from the inherited _ConnectionString and shares one static read/write lock. On an
 * empty connection string or a logged exception, each returns its starting value: -1, null or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Threading;

namespace WCClient.Code.Data
{
	/// <summary>
	/// 话术类型数据类
	/// </summary>
	public class ReplyData: BaseData
	{
		#region ReplyData

    	/// <summary>
    	/// Static, so every ReplyData instance shares one lock: the list and ticks readers can
    	/// overlap, while UpdateLocalData waits for all of them and blocks new readers until it
    	/// finishes.
    	/// </summary>
    	private static ReaderWriterLockSlim oLock = new ReaderWriterLockSlim();

		#endregion

		#region GetTypeMaxTicks

		/// <summary>
		/// 获取话术类型某帐号的最大刷新时间
		/// </summary>
		/// <param name="ownerid"></param>
		/// <returns>对应帐号的话术类型最大刷新时间，如果出错或不存在，则返回-1</returns>
		public long GetTypeMaxTicks(long ownerid = 0)
		{
			// Stays -1 when the connection string is empty, when a query fails, or when the
			// account has no type rows, so callers cannot tell these cases apart.
			long ticks = -1;

			if (string.IsNullOrEmpty(_ConnectionString))
			{
				WCClient.Code.Common.LogHelper.Log("未设置连接字符串");
				return ticks;
			}

			try
			{
				oLock.EnterReadLock();
				// MAX over zero matching rows is NULL, and IFNULL turns that into -1; with rows of
				// ticks 5 and 9 for the account, the result is 9.
				string strSql = "SELECT IFNULL(MAX(ticks), -1) FROM broadcasttype WHERE ownerid = " + ownerid + ";";
				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				using (SQLiteCommand cmd = new SQLiteCommand())
				{
					conn.Open();
					cmd.Connection = conn;

					SQLiteHelper sh = new SQLiteHelper(cmd);

					// The inner catch logs query errors without skipping conn.Close; failures
					// while opening the connection reach the outer catch instead.
					try
					{
						object obj = sh.ExecuteScalar(strSql);
						ticks = Common.CheckData.Check_Long(obj);
					}
					catch (Exception ex)
					{
						Code.Common.LogHelper.Log("【GetTypeMaxTicks】" + ex.ToString());
					}
					conn.Close();
				}
			}
			catch (Exception ex)
			{
				Code.Common.LogHelper.Log("【GetTypeMaxTicks】" + ex.ToString());
			}
			finally
			{
				// Runs on every path that entered the try, including exceptions, so a failed query
				// does not leave the read lock held.
				oLock.ExitReadLock();
			}
			return ticks;
		}

		#endregion

		#region GetMaxTicks

		/// <summary>
		/// 获取话术记录某帐号的最大刷新时间
		/// </summary>
		/// <param name="ownerid"></param>
		/// <returns>对应帐号的话术记录最大刷新时间，如果出错或不存在，则返回-1</returns>
		public long GetMaxTicks(long ownerid = 0)
		{
			// Same contract as GetTypeMaxTicks, but read from the item table broadcast: -1 on no
			// rows, error or missing connection string.
			long ticks = -1;

			if (string.IsNullOrEmpty(_ConnectionString))
			{
				WCClient.Code.Common.LogHelper.Log("未设置连接字符串");
				return ticks;
			}

			try
			{
				oLock.EnterReadLock();
				// IFNULL maps an account with no item rows to -1 rather than NULL.
				string strSql = "SELECT IFNULL(MAX(ticks), -1) FROM broadcast WHERE ownerid = " + ownerid + ";";
				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				using (SQLiteCommand cmd = new SQLiteCommand())
				{
					conn.Open();
					cmd.Connection = conn;

					SQLiteHelper sh = new SQLiteHelper(cmd);

					try
					{
						object obj = sh.ExecuteScalar(strSql);
						ticks = Common.CheckData.Check_Long(obj);
					}
					catch (Exception ex)
					{
						Code.Common.LogHelper.Log("【GetMaxTicks】" + ex.ToString());
					}
					conn.Close();
				}
			}
			catch (Exception ex)
			{
				Code.Common.LogHelper.Log("【GetMaxTicks】" + ex.ToString());
			}
			finally
			{
				oLock.ExitReadLock();
			}
			return ticks;
		}

		#endregion

		#region GetReplyItemList

		/// <summary>
		/// 获取话术记录列表
		/// </summary>
		/// <param name="ownerid">帐号id</param>
		/// <returns>话术记录列表</returns>
		public List<Code.Models.ReplyItem> GetReplyItemList(long ownerid)
		{
			// Remains null if the connection string is empty or the select or conversion throws,
			// so callers must check for null.
			List<Code.Models.ReplyItem> lstReplyItem = null;

			if (string.IsNullOrEmpty(_ConnectionString))
			{
				WCClient.Code.Common.LogHelper.Log("未设置连接字符串");
				return lstReplyItem;
			}

			try
			{
				oLock.EnterReadLock();
				// Sorted by seq first, with ticks breaking ties: rows (seq 1, ticks 7), (seq 1,
				// ticks 3) and (seq 0, ticks 9) come back as seq 0/9, then 1/3, then 1/7.
				string strSql = "select * from broadcast where ownerid = " + ownerid + " order by seq, ticks;";

				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				using (SQLiteCommand cmd = new SQLiteCommand())
				{
					conn.Open();
					cmd.Connection = conn;

					SQLiteHelper sh = new SQLiteHelper(cmd);

					try
					{
						DataTable dt = sh.Select(strSql);
						lstReplyItem = Common.ConvertHelper<Code.Models.ReplyItem>.DataTableToList(dt);
					}
					catch (Exception ex)
					{
						Code.Common.LogHelper.Log("【" + this.GetType().Name + "/" + "GetReplyItemList" + "】" + ex.ToString());
					}
					conn.Close();
				}
			}
			catch (Exception ex)
			{
				Code.Common.LogHelper.Log("【" + this.GetType().Name + "/" + "GetReplyItemList" + "】" + ex.ToString());
			}
			finally
			{
				oLock.ExitReadLock();
			}

			return lstReplyItem;
		}

		#endregion

		#region GetReplyTypeItemList

		/// <summary>
		/// 获取话术类型列表
		/// </summary>
		/// <param name="ownerid">帐号id</param>
		/// <returns>话术类型列表</returns>
		public List<Code.Models.ReplyTypeItem> GetReplyTypeItemList(long ownerid)
		{
			// Null on a missing connection string or on a logged failure, as in GetReplyItemList.
			List<Code.Models.ReplyTypeItem> lstReplyTypeItem = null;

			if (string.IsNullOrEmpty(_ConnectionString))
			{
				WCClient.Code.Common.LogHelper.Log("未设置连接字符串");
				return lstReplyTypeItem;
			}

			try
			{
				oLock.EnterReadLock();
				// Same seq-then-ticks order as the item list.
				string strSql = "SELECT * FROM broadcasttype WHERE ownerid = " + ownerid + " ORDER BY seq, ticks;";

				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				using (SQLiteCommand cmd = new SQLiteCommand())
				{
					conn.Open();
					cmd.Connection = conn;

					SQLiteHelper sh = new SQLiteHelper(cmd);

					try
					{
						DataTable dt = sh.Select(strSql);
						lstReplyTypeItem = Common.ConvertHelper<Code.Models.ReplyTypeItem>.DataTableToList(dt);
					}
					catch (Exception ex)
					{
						Code.Common.LogHelper.Log("【" + this.GetType().Name + "/" + "GetReplyTypeItemList" + "】" + ex.ToString());
					}
					conn.Close();
				}
			}
			catch (Exception ex)
			{
				Code.Common.LogHelper.Log("【" + this.GetType().Name + "/" + "GetReplyTypeItemList" + "】" + ex.ToString());
			}
			finally
			{
				oLock.ExitReadLock();
			}

			return lstReplyTypeItem;
		}

		#endregion

		#region UpdateLocalData

		/// <summary>
		/// 更新本地数据
		/// </summary>
		/// <param name="types"></param>
		/// <param name="items"></param>
		/// <returns></returns>
		public bool UpdateLocalData(List<Code.Models.ReplyTypeItem> types,
										List<Code.Models.ReplyItem> items)
		{
			// Becomes true only after Commit succeeds.
			bool isSucceed = false;

			if (string.IsNullOrEmpty(_ConnectionString))
			{
				WCClient.Code.Common.LogHelper.Log("未设置连接字符串");
				return isSucceed;
			}

			try
			{
				// Exclusive lock, so no reader sees the tables halfway through the batch.
				oLock.EnterWriteLock();
				using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
				using (SQLiteCommand cmd = new SQLiteCommand())
				{
					conn.Open();
					cmd.Connection = conn;

					SQLiteHelper sh = new SQLiteHelper(cmd);
					// Both tables are written inside one transaction: either every type and item
					// row is stored, or the rollback below discards them all.
					sh.BeginTransaction();

					try
					{
						string strSql = "";

						// One dictionary is reused for every row. It is cleared first because
						// Dictionary.Add throws when a key already exists.
						Dictionary<string, object> dic = new Dictionary<string, object>();
						if(types != null && types.Count > 0)
						{
							// REPLACE INTO deletes any row that conflicts on a unique or primary
							// key and inserts the new one, so the same data can be applied again
							// without a constraint error.
							strSql = @"REPLACE INTO broadcasttype(id, name, remark, pid, seq, ownerid, newid, ticks, isdel) 
									VALUES(@id, @name, @remark, @pid, @seq, @ownerid, @newid, @ticks, @isdel);";
							foreach (var mode in types)
							{
								dic.Clear();
								dic.Add("id", mode.id);
								dic.Add("name", mode.name);
								dic.Add("remark", mode.remark);
								dic.Add("pid", mode.pid);
								dic.Add("seq", mode.seq);
								dic.Add("ownerid", mode.ownerid);
								dic.Add("newid", mode.newid);
								dic.Add("ticks", mode.ticks);
								dic.Add("isdel", mode.isdel);

								// Clears the shared command's parameters so values from the
								// previous row are not left on it.
								cmd.Parameters.Clear();
								sh.Execute(strSql, dic);
							}
						}

						// A null or empty list is skipped. If both lists are empty, the empty
						// transaction still commits and the method returns true.
						if (items != null && items.Count > 0)
						{
							strSql = @"REPLACE INTO broadcast(id, typeid, title, content, shortcut, ownerid, seq, 
										keywords,  contenttype, contenttitle, contentlink, coverimage, summary, 
										ticks, isdel) 
										VALUES(@id, @typeid, @title, @content, @shortcut, @ownerid, @seq, @keywords, 
										@contenttype, @contenttitle, @contentlink, @coverimage, @summary,
										@ticks, @isdel);";

							foreach (var mode in items)
							{
								dic.Clear();
								dic.Add("id", mode.id);
								dic.Add("typeid", mode.typeid);
								dic.Add("title", mode.title);
								dic.Add("content", mode.content);
								dic.Add("shortcut", mode.shortcut);
								dic.Add("ownerid", mode.ownerid);
								dic.Add("seq", mode.seq);
								dic.Add("keywords", mode.keywords);
								dic.Add("contenttype", mode.contenttype);
								dic.Add("contenttitle", mode.contenttitle);
								dic.Add("contentlink", mode.contentlink);
								dic.Add("coverimage", mode.coverimage);
								dic.Add("summary", mode.summary);
								dic.Add("ticks", mode.ticks);
								dic.Add("isdel", mode.isdel);

								cmd.Parameters.Clear();
								sh.Execute(strSql, dic);
							}
						}

						sh.Commit();
						isSucceed = true;
					}
					catch (Exception ex)
					{
						Code.Common.LogHelper.Log("【" + this.GetType().Name + "/" + "UpdateLocalData" + "】" + ex.ToString());
						// Undoes the rows written so far in both tables, so isSucceed stays false
						// and nothing from this batch remains.
						sh.Rollback();
					}
					conn.Close();
				}
			}
			catch (Exception ex)
			{
				Code.Common.LogHelper.Log("【" + this.GetType().Name + "/" + "UpdateLocalData" + "】" + ex.ToString());
			}
			finally
			{
				// Always releases the write lock, including after a logged failure.
				oLock.ExitWriteLock();
			}

			return isSucceed;
		}

		#endregion
	}
}
