/*
 * Reads from and writes to a local SQLite database of contacts (customers), contact groups
 * (customgroups) and contact tag links (custag), on top of the connection string held by BaseData.
 * Every method first checks that _ConnectionString is non-empty, then opens a fresh connection,
 * wraps the command in SQLiteHelper, runs its SQL, and logs and swallows every exception instead
 * of throwing. All methods share one static reader/writer lock, so lookups may run side by side
 * while any insert or update runs alone. The max(ticks) readers and the two save paths work as a
 * pair: synced rows keep their ticks, while rows saved locally are stored with ticks 0.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using WCClient.Code.Common;
using WCClient.Code.Models;


namespace WCClient.Code.Data
{
    /// <summary>
    /// CRM数据操作
    /// </summary>
    public partial class CRMData : BaseData
    {
        /// <summary>
        /// Static, so one lock guards the database for every CRMData instance in the process. Read
        /// methods take the read lock and may overlap with each other; write methods take the write
        /// lock and exclude all readers and writers. ReaderWriterLockSlim is created here without
        /// recursion support, so a thread that already holds the lock must not call another method
        /// of this class while it holds it.
        /// </summary>
        static System.Threading.ReaderWriterLockSlim rwlock = new System.Threading.ReaderWriterLockSlim();

        /// <summary>
        /// 获取最大ticks
        /// </summary>
        public long GetMaxTicks()
        {
            // -1 is returned both when local mode is off and when the query throws, so a caller
            // cannot tell these two cases apart from the result alone.
            long ticks = -1;
            // An empty or null connection string is treated as "no local database"; no lock is
            // taken in that case.
            bool is_local_mode = !string.IsNullOrEmpty(this._ConnectionString);

            if (is_local_mode)
            {
                try
                {
                    // The read lock is taken before the connection opens and is released in the
                    // finally below, so concurrent readers can query while UpdateLocalData and the
                    // other writers wait.
                    rwlock.EnterReadLock();
                    string sql = "select max(ticks) from customers";
                    // A new connection is opened per call and disposed by the using block, so no
                    // connection state is kept between calls.
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            connection.Open();
                            command.Connection = connection;
                            // SQLiteHelper is bound to this command, so every statement below runs
                            // on the same connection.
                            SQLiteHelper db = new SQLiteHelper(command);
                            try
                            {                                
                                // max(ticks) gives the highest ticks stored in customers. Rows
                                // saved through UpdateCustomItem carry ticks 0, so only rows
                                // written by UpdateLocalData can raise this value; for example
                                // stored ticks 0, 120 and 350 yield 350.
                                ticks = CheckData.Check_Long(db.ExecuteScalar(sql));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("GetMaxTicks 执行失败:" + ex.ToString());
                            }
                            // The inner catch logs query failures so that the connection is still
                            // closed here and the outer catch only sees open or lock errors.
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("GetMaxTicks 执行失败:" + ex.ToString());
                }
                finally
                {
                    // Runs on every path through the try, including exceptions, so the read lock
                    // is always released once it has been entered.
                    rwlock.ExitReadLock();
                }
            }
            else
            {
                // Local mode off: nothing is queried and ticks stays -1.
                LogHelper.Log("GetMaxTicks执行中断,因为本地数据库未更新");
            }

            return ticks;
        }

        /// <summary>
        /// 获取最大ticks
        /// </summary>
        public long GetGroupMaxTicks()
        {
            long ticks = -1;//当为-1时，表示本地库未更新,采用订阅方式获取数据

            bool is_local_mode = !string.IsNullOrEmpty(this._ConnectionString);

            if (is_local_mode)
            {
                try
                {
                    rwlock.EnterReadLock();
                    // Same flow as GetMaxTicks, but reads the highest ticks stored in
                    // customgroups.
                    string sql = "select max(ticks) from customgroups";
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            connection.Open();
                            command.Connection = connection;
                            SQLiteHelper db = new SQLiteHelper(command);
                            try
                            {
                                ticks = CheckData.Check_Long(db.ExecuteScalar(sql));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("GetGroupMaxTicks 执行失败:" + ex.ToString());
                            }
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("GetGroupMaxTicks 执行失败:" + ex.ToString());
                }
                finally
                {
                    // Releases the shared read lock even when the query or connection fails.
                    rwlock.ExitReadLock();
                }
            }
            else
            {
                LogHelper.Log("GetGroupMaxTicks执行中断,因为本地数据库未更新");
            }

            return ticks;
        }

        /// <summary>
        /// 获取最大ticks
        /// </summary>
        public long GetTagMaxTicks()
        {
            // Same flow as GetMaxTicks, but for the tag link table custag.
            long ticks = -1;//当为-1时，表示本地库未更新,采用订阅方式获取数据

            bool is_local_mode = !string.IsNullOrEmpty(this._ConnectionString);

            
            if (is_local_mode)
            {
                try
                {
                    rwlock.EnterReadLock();
                    // Rows added through AddCustomTagItem are stored with ticks 0, so only rows
                    // written by UpdateLocalData raise this maximum.
                    string sql = "select max(ticks) from custag";
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            connection.Open();
                            command.Connection = connection;
                            SQLiteHelper db = new SQLiteHelper(command);
                            try
                            {
                                ticks = CheckData.Check_Long(db.ExecuteScalar(sql));
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("GetTagMaxTicks 执行失败:" + ex.ToString());
                            }
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("GetTagMaxTicks 执行失败:" + ex.ToString());
                }
                finally
                {
                    rwlock.ExitReadLock();
                }
            }
            else
            {
                LogHelper.Log("GetTagMaxTicks执行中断,因为本地数据库未更新");
            }
            // Either the stored maximum as converted by CheckData.Check_Long, or -1 when local
            // mode is off or the query failed.
            return ticks;
        }

        /// <summary>
        /// 更新本地数据库
        /// </summary>
        public bool UpdateLocalData(List<CustomTagItem> tags, List<CustomItem> items)
        {
            // Stays false unless every row of both lists has been written and the transaction
            // committed.
            bool reslut = false;
            // Without a connection string, nothing is locked and false is returned at once.
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("_ConnectionString为空,请先执行Config_Set方法");
                return reslut;
            }
            try
            {
                // Write lock: all readers and other writers of this class wait until the whole
                // batch is committed or rolled back.
                rwlock.EnterWriteLock();
                using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        SQLiteHelper db = new SQLiteHelper(command);
                        // A single transaction spans both the customer loop and the tag loop, so a
                        // failure on any row rolls back every row of both lists and nothing
                        // partial is left behind.
                        db.BeginTransaction();
                        try
                        {
                            string sql = "";
                            // One dictionary is reused for every row and cleared at the start of
                            // each iteration; its keys match the @ names in the SQL without the @
                            // prefix.
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            //更新本地联系人数据
                            if (items != null && items.Count>0)
                            {
                                // INSERT OR REPLACE makes this an upsert: when a new row clashes
                                // with an existing row on a unique key, SQLite deletes the old row
                                // and inserts this one, so every column is overwritten, not
                                // merged. The ticks values from the items are stored unchanged,
                                // which is what lets GetMaxTicks report the sync position
                                // afterwards.
                                sql = @"INSERT OR REPLACE INTO customers (customid,channel,channelnote,webid,oaid,oamark,appid,appmark,wxid,wxuin,name,age,sex,tel,qq,weixin,weibo,address,email,remark,company,os,browser,pageurl,pagetitle,pagerefer,searchkey,country,province,city,createtime,updatetime,modifier,owner,shares,groupid,tags,ticks,isdel,contact,field1,field2,field3,field4,field5,field6,field7,field8,field9)
                                    VALUES (@customid,@channel,@channelnote,@webid,@oaid,@oamark,@appid,@appmark,@wxid,@wxuin,@name,@age,@sex,@tel,@qq,@weixin,@weibo,@address,@email,@remark,@company,@os,@browser,@pageurl,@pagetitle,@pagerefer,@searchkey,@country,@province,@city,@createtime,@updatetime,@modifier,@owner,@shares,@groupid,@tags,@ticks,@isdel,@contact,@field1,@field2,@field3,@field4,@field5,@field6,@field7,@field8,@field9)
                                ";
                                foreach (CustomItem param in items)
                                {
                                    // Clearing before adding is needed because Dictionary.Add
                                    // throws on a duplicate key, which would abort the batch on
                                    // the second item.
                                    dic.Clear();
                                    dic.Add("customid", param.customid);
                                    dic.Add("channel", param.channel);
                                    dic.Add("channelnote", param.channelnote);
                                    dic.Add("webid", param.webid);
                                    dic.Add("oaid", param.oaid);
                                    dic.Add("oamark", param.oamark);
                                    dic.Add("appid", param.appid);
                                    dic.Add("appmark", param.appmark);
                                    dic.Add("wxid", param.wxid);
                                    dic.Add("wxuin", param.wxuin);
                                    dic.Add("name", param.name);
                                    dic.Add("age", param.age);
                                    dic.Add("sex", param.sex);
                                    dic.Add("tel", param.tel);
                                    dic.Add("qq", param.qq);
                                    dic.Add("weixin", param.weixin);
                                    dic.Add("weibo", param.weibo);
                                    dic.Add("address", param.address);
                                    dic.Add("email", param.email);
                                    dic.Add("remark", param.remark);
                                    dic.Add("company", param.company);
                                    dic.Add("os", param.os);
                                    dic.Add("browser", param.browser);
                                    dic.Add("pageurl", param.pageurl);
                                    dic.Add("pagetitle", param.pagetitle);
                                    dic.Add("pagerefer", param.pagerefer);
                                    dic.Add("searchkey", param.searchkey);
                                    dic.Add("country", param.country);
                                    dic.Add("province", param.province);
                                    dic.Add("city", param.city);
                                    dic.Add("createtime", param.createtime);
                                    dic.Add("updatetime", param.updatetime);
                                    dic.Add("modifier", param.modifier);
                                    dic.Add("owner", param.owner);
                                    dic.Add("shares", param.shares);
                                    dic.Add("groupid", param.groupid);
                                    dic.Add("tags", param.tags);
                                    // The item's own ticks is kept here, unlike UpdateCustomItem,
                                    // which forces it to 0.
                                    dic.Add("ticks", param.ticks);
                                    dic.Add("isdel", param.isdel);
                                    dic.Add("contact", param.contact);
                                    dic.Add("field1", param.field1);
                                    dic.Add("field2", param.field2);
                                    dic.Add("field3", param.field3);
                                    dic.Add("field4", param.field4);
                                    dic.Add("field5", param.field5);
                                    dic.Add("field6", param.field6);
                                    dic.Add("field7", param.field7);
                                    dic.Add("field8", param.field8);
                                    dic.Add("field9", param.field9);     
                                    // The command object is shared across iterations, so its
                                    // parameter collection is emptied before each row is bound and
                                    // executed.
                                    command.Parameters.Clear();
                                    db.Execute(sql, dic);
                                }
                            }

                            //更新本地联系人标签数据
                            if (tags != null && tags.Count > 0)
                            {
                                // Same upsert pattern for tag links; it runs after the customers
                                // have been written, but inside the same transaction. Empty or
                                // null lists skip their loop, so two empty lists commit an empty
                                // transaction and return true.
                                sql = @"INSERT OR REPLACE INTO custag (id,tagid,customid,createtime,operatorid,ticks,isdel)
                                    VALUES (@id,@tagid,@customid,@createtime,@operatorid,@ticks,@isdel)";
                                foreach (CustomTagItem param in tags)
                                {
                                    dic.Clear();
                                    dic.Add("id", param.id);
                                    dic.Add("tagid", param.tagid);
                                    dic.Add("customid", param.customid);
                                    dic.Add("createtime", param.createtime);
                                    dic.Add("operatorid", param.operatorid);
                                    dic.Add("ticks", param.ticks);
                                    dic.Add("isdel", param.isdel);
                                    command.Parameters.Clear();
                                    db.Execute(sql, dic);
                                }
                            }
                            // Reached only when both loops finished without an exception.
                            db.Commit();
                            reslut = true;
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("UpdateLocalData执行 出错：" + ex.ToString());
                            // Undoes every row written so far in this call, customers and tags
                            // alike.
                            db.Rollback();
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("UpdateLocalData执行 出错：" + ex.ToString());
            }
            finally
            {
                // Releases the write lock on all paths, including a failed open.
                rwlock.ExitWriteLock();
            }
            return reslut;
        }

        /// <summary>
        /// 添加有关联系人标签记录
        /// </summary>
        public bool AddCustomTagItem(CustomTagItem item)
        {
            // False when local mode is off, when item is null, or when the write fails.
            bool reslut = false;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("本地库更新失败,本地数据库未启用或参数错误");
                return reslut;
            }

            // A null item skips the lock and the database entirely and returns false.
            if (item != null)
            {
                try
                {
                    // Exclusive lock: this single-row write waits for all readers to leave.
                    rwlock.EnterWriteLock();
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            connection.Open();
                            command.Connection = connection;
                            SQLiteHelper db = new SQLiteHelper(command);
                            try
                            {
                                // Changes the caller's object: after the call item.ticks is 0.
                                // Because rows saved here carry ticks 0, they never raise the
                                // maximum read by GetTagMaxTicks above the synced rows; for
                                // example with synced ticks 500 the maximum stays 500.
                                item.ticks = 0;//ticks不是与Item一起保存的
                                // Unlike UpdateLocalData, this write is not wrapped in a
                                // transaction; the single INSERT OR REPLACE stands on its own.
                                command.Parameters.Clear();
                                string sql = @"INSERT OR REPLACE INTO custag (id,tagid,customid,createtime,operatorid,ticks,isdel)
                                    VALUES (@id,@tagid,@customid,@createtime,@operatorid,@ticks,@isdel)";
                                Dictionary<string, object> dic = new Dictionary<string, object>();

                                dic.Add("id", item.id);
                                dic.Add("tagid", item.tagid);
                                dic.Add("customid", item.customid);
                                dic.Add("createtime", item.createtime);
                                dic.Add("operatorid", item.operatorid);
                                dic.Add("ticks", item.ticks);
                                dic.Add("isdel", item.isdel);

                                // Upserts one custag row keyed the same way as the batch path in
                                // UpdateLocalData.
                                db.Execute(sql, dic);
                                reslut = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("AddCustomTagItem执行 出错：" + ex.ToString());
                            }
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("AddCustomTagItem执行 出错：" + ex.ToString());
                }
                finally
                {
                    rwlock.ExitWriteLock();
                }                
            }
            return reslut;
        }

        /// <summary>
        /// 根据指定条件更新有关列
        /// </summary>
        public bool UpdateCustomColumns(string id, Dictionary<string, object> dicData)
        {
            // Starts as true: missing connection string and empty input both return true, and only
            // an exception turns it to false.
            bool reslut = true;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("_ConnectionString为空,请先执行Config_Set方法");
                return reslut;
            }
            // A null or empty column set, or an empty id, means there is nothing to update; no
            // lock is taken.
            if (dicData == null || dicData.Count == 0 || string.IsNullOrEmpty(id))
            {
                return reslut;
            }
            else
            {
                try
                {
                    // Write lock held for the whole update, so no reader sees the row mid-change.
                    rwlock.EnterWriteLock();
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            connection.Open();
                            command.Connection = connection;
                            SQLiteHelper db = new SQLiteHelper(command);
                            // Hands SQLiteHelper.Update the table name, the column values from
                            // dicData, and customid with id as the column and value that pick the
                            // row.
                            try
                            {
                                //更新本地联系人数据
                                db.Update("customers", dicData, "customid", id);
                            }
                            catch (Exception ex)
                            {
                                // Only a failure inside Update or a failure opening the connection
                                // sets the result to false.
                                reslut = false;
                                LogHelper.Log("UpdateCustomColumns执行 出错：" + ex.ToString());
                            }
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    reslut = false;
                    LogHelper.Log("UpdateCustomColumns执行 出错：" + ex.ToString());
                }
                finally
                {
                    rwlock.ExitWriteLock();
                }
                return reslut;
            }
        }

        /// <summary>
        /// 添加联系人记录
        /// </summary>
        public bool UpdateCustomItem(CustomItem item)
        {
            // False when local mode is off, item is null, or the upsert fails and is rolled back.
            bool reslut = false;

            bool is_local_mode = !string.IsNullOrEmpty(this._ConnectionString);
            if (!is_local_mode)
            {
                LogHelper.Log("本地库更新失败,本地数据库未启用或参数错误");
                return false;
            }
            
            if (item!=null)
            {
                try
                {
                    // Takes the same exclusive lock as the other writers before opening the
                    // connection.
                    rwlock.EnterWriteLock();
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            connection.Open();
                            command.Connection = connection;
                            SQLiteHelper db = new SQLiteHelper(command);
                            // A transaction around a single statement, committed only after
                            // Execute succeeds.
                            db.BeginTransaction();
                            try
                            {
                                // Changes the caller's object: item.ticks is 0 after the call, so
                                // a locally saved contact never raises the value from GetMaxTicks;
                                // only rows synced by UpdateLocalData move it.
                                item.ticks = 0;//ticks不是与Item一起保存的
                                string sql = @"INSERT OR REPLACE INTO customers (customid,channel,channelnote,webid,oaid,oamark,appid,appmark,wxid,wxuin,name,age,sex,tel,qq,weixin,weibo,address,email,remark,company,os,browser,pageurl,pagetitle,pagerefer,searchkey,country,province,city,createtime,updatetime,modifier,owner,shares,groupid,tags,ticks,isdel,contact,field1,field2,field3,field4,field5,field6,field7,field8,field9)
                                    VALUES (@customid,@channel,@channelnote,@webid,@oaid,@oamark,@appid,@appmark,@wxid,@wxuin,@name,@age,@sex,@tel,@qq,@weixin,@weibo,@address,@email,@remark,@company,@os,@browser,@pageurl,@pagetitle,@pagerefer,@searchkey,@country,@province,@city,@createtime,@updatetime,@modifier,@owner,@shares,@groupid,@tags,@ticks,@isdel,@contact,@field1,@field2,@field3,@field4,@field5,@field6,@field7,@field8,@field9)
                                ";
                                Dictionary<string, object> dic = new Dictionary<string, object>();

                                dic.Add("customid", item.customid);
                                dic.Add("channel", item.channel);
                                dic.Add("channelnote", item.channelnote);
                                dic.Add("webid", item.webid);
                                dic.Add("oaid", item.oaid);
                                dic.Add("oamark", item.oamark);
                                dic.Add("appid", item.appid);
                                dic.Add("appmark", item.appmark);
                                dic.Add("wxid", item.wxid);
                                dic.Add("wxuin", item.wxuin);
                                dic.Add("name", item.name);
                                dic.Add("age", item.age);
                                dic.Add("sex", item.sex);
                                dic.Add("tel", item.tel);
                                dic.Add("qq", item.qq);
                                dic.Add("weixin", item.weixin);
                                dic.Add("weibo", item.weibo);
                                dic.Add("address", item.address);
                                dic.Add("email", item.email);
                                dic.Add("remark", item.remark);
                                dic.Add("company", item.company);
                                dic.Add("os", item.os);
                                dic.Add("browser", item.browser);
                                dic.Add("pageurl", item.pageurl);
                                dic.Add("pagetitle", item.pagetitle);
                                dic.Add("pagerefer", item.pagerefer);
                                dic.Add("searchkey", item.searchkey);
                                dic.Add("country", item.country);
                                dic.Add("province", item.province);
                                dic.Add("city", item.city);
                                dic.Add("createtime", item.createtime);
                                dic.Add("updatetime", item.updatetime);
                                dic.Add("modifier", item.modifier);
                                dic.Add("owner", item.owner);
                                dic.Add("shares", item.shares);
                                dic.Add("groupid", item.groupid);
                                dic.Add("tags", item.tags);
                                dic.Add("ticks", item.ticks);
                                dic.Add("isdel", item.isdel);
                                dic.Add("contact", item.contact);
                                dic.Add("field1", item.field1);
                                dic.Add("field2", item.field2);
                                dic.Add("field3", item.field3);
                                dic.Add("field4", item.field4);
                                dic.Add("field5", item.field5);
                                dic.Add("field6", item.field6);
                                dic.Add("field7", item.field7);
                                dic.Add("field8", item.field8);
                                dic.Add("field9", item.field9);
                                // Same full-row upsert as the batch path: every one of the listed
                                // columns is overwritten with this item's values, including null
                                // ones.
                                db.Execute(sql, dic);
                                // Commit happens before the result is set, so true means the row
                                // is durable.
                                db.Commit();
                                reslut = true;
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("UpdateCustomItem执行 出错：" + ex.ToString());
                                // On failure the transaction is rolled back and the result stays
                                // false.
                                db.Rollback();
                            }
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("UpdateCustomItem执行 出错：" + ex.ToString());
                }
                finally
                {
                    rwlock.ExitWriteLock();
                }               
            }
            else
            {
                // A null item returns false without touching the lock.
                reslut = false;
            }
            return reslut;
        }
        /// <summary>
        /// 根据ID获取联系人详细资料
        /// </summary>
        public CustomItem GetCustomItemByID(string customid)
        {
            // Stays null when local mode is off, no row matches, or the query fails.
            CustomItem item = null;

            bool is_local_mode = !string.IsNullOrEmpty(this._ConnectionString);
            if (is_local_mode)
            {
                try
                {
                    rwlock.EnterReadLock();
                    // The id is bound as a parameter through dicData, not inserted into the text;
                    // deleted rows (isdel) are not filtered out here.
                    string sql = "Select * from customers where customid=@customid";
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            connection.Open();
                            command.Connection = connection;
                            Dictionary<string, object> dicData = new Dictionary<string, object>();
                            dicData.Add("customid", customid);
                            SQLiteHelper db = new SQLiteHelper(command);
                            try
                            {
                                DataTable dt = db.Select(sql, dicData);
                                // Only the first row is used; any further matches are ignored.
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // Converts that row to a CustomItem with CheckData.RowToModel.
                                    item = CheckData.RowToModel<CustomItem>(dt.Rows[0]);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("GetCustomItem执行 出错：" + ex.ToString());
                            }
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("GetCustomItem执行 出错：" + ex.ToString());
                }
                finally
                {
                    rwlock.ExitReadLock();
                }
            }
            else
            {
                LogHelper.Log("GetCustomItem执行中断,因为本地数据库未更新");
            }
            return item;
        }

        /// <summary>
        /// 根据条件查询联系人信息
        /// </summary>
        public CustomItem GetCustomItem(string where,bool ignoredeleted = true)
        {
            // Null when nothing matches, local mode is off, or the query fails.
            CustomItem item = null;

            bool is_local_mode = !string.IsNullOrEmpty(this._ConnectionString);
            if (is_local_mode)
            {
                try
                {
                    rwlock.EnterReadLock();
                    // The where text is inserted as raw SQL, so the caller must pass a complete
                    // SQLite condition such as name='x'.
                    string sql = "Select * from customers";
                    // With an empty where the query reads the whole table.
                    if (!string.IsNullOrEmpty(where))
                        sql = $"{sql} where {where}";
                    // The deleted filter is joined with and, extending the caller's condition; for
                    // example where "tel='123'" becomes "Select * from customers where tel='123'
                    // and isdel=0".
                    if (ignoredeleted)
                        sql = $"{sql} and isdel=0";
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            connection.Open();
                            command.Connection = connection;
                            SQLiteHelper db = new SQLiteHelper(command);
                            try
                            {
                                // Select is called without parameters because the condition is
                                // already part of the text.
                                DataTable dt = db.Select(sql);
                                if (dt != null && dt.Rows.Count > 0)
                                {
                                    // Only the first matching row is converted, so the order of
                                    // rows decides which contact is returned when several match.
                                    item = CheckData.RowToModel<CustomItem>(dt.Rows[0]);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("GetCustomItem执行 出错：" + ex.ToString());
                            }
                            connection.Close();
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogHelper.Log("GetCustomItem执行 出错：" + ex.ToString());
                }
                finally
                {
                    rwlock.ExitReadLock();
                }
            }
            else
            {
                LogHelper.Log("GetCustomItem执行中断,因为本地数据库未更新");
            }
            return item;
        }

        /// <summary>
        /// 根据customid获取与其有关的标签列表
        /// </summary>
        public List<CustomTagItem> GetCustomTagList(string customid)
        {
            // Null, not an empty list, is returned when local mode is off or the query fails.
            List<CustomTagItem> list = null;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("_ConnectionString为空,请先执行Config_Set方法");
                return list;
            }
            try
            {
                rwlock.EnterReadLock();
                // Only tag links not marked deleted (isdel = 0) for this contact are returned.
                string sql = @"select * from custag where customid =@customid and isdel = 0";
                using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            Dictionary<string, object> dicData = new Dictionary<string, object>();
                            dicData.Add("customid", customid);
                            DataTable dt = db.Select(sql, dicData);
                            // Converts every row of the result to a CustomTagItem through
                            // ConvertHelper.
                            list = ConvertHelper<CustomTagItem>.DataTableToList(dt);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetCustomTagList执行 出错：" + ex.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetCustomTagList执行 出错：" + ex.ToString());
            }
            finally
            {
                rwlock.ExitReadLock();
            }
            return list;
        }

        /// <summary>
        /// 获取分组下的联系人数量
        /// </summary>
        public List<DictionaryItem> GetGroupTagCount(List<DictionaryItem> dic, string sql = "")
        {
            // The same list is returned untouched when it is null or empty.
            if (dic == null || dic.Count==0)
                return dic;
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("_ConnectionString为空,请先执行Config_Set方法");
                return dic;
            }
            try
            {
                rwlock.EnterReadLock();
                using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            // Counts are written into the caller's DictionaryItem objects in
                            // place, and the same list is returned. If one query throws, the loop
                            // stops: earlier items keep their new num, later ones keep their old
                            // value.
                            foreach (DictionaryItem item in dic)
                            {
                                // kind 1 counts contacts by group, kind 2 counts contacts by tag;
                                // items of any other kind keep their num unchanged.
                                if (item.kind == 1)
                                {
                                    // For example dictid 5 and sql "owner='a'" build "select
                                    // count(*) from customers where groupid=5 and isdel = 0 and
                                    // owner='a'". dictid is inserted as bare text, so it must be a
                                    // numeric value for the comparison to match.
                                    item.num = CheckData.Check_Int(db.ExecuteScalar($"select count(*) from customers where groupid={item.dictid} and isdel = 0{(!string.IsNullOrEmpty(sql) ? " and " + sql : "")}"));
                                }
                                else if (item.kind == 2)
                                {
                                    // Counts live contacts whose customid appears in a live custag
                                    // row for this tag; a contact linked twice to the same tag is
                                    // still counted once, because in() tests membership rather
                                    // than joining rows.
                                    item.num = CheckData.Check_Int(db.ExecuteScalar($@"select count(*) from customers where customid in(select customid from custag where tagid ={item.dictid} and isdel = 0) and isdel = 0{(!string.IsNullOrEmpty(sql) ? " and " + sql : "")}"));
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetGroupTagCount执行 出错：" + ex.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetGroupTagCount执行 出错：" + ex.ToString());
            }
            finally
            {
                rwlock.ExitReadLock();
            }
            // The input list, now carrying the counts that were computed.
            return dic;
        }

        /// <summary>
        /// 从本地数据库读取联系人列表(所有子标签下的数据，不包含 isdel=1 的数据)
        /// </summary>
        public List<CustomItem> GetCustomList(int currPage, int pageSize, ref int recordCount, string sql, string order)
        {
            // An empty list, not null, is returned on every failure path; recordCount is left as
            // passed in when the count query does not run.
            List<CustomItem> list = new List<CustomItem>();
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("_ConnectionString为空,请先执行Config_Set方法");
                return list;
            }
            try
            {
                rwlock.EnterReadLock();
                using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            // Both queries share the isdel = 0 filter and the caller's condition,
                            // so recordCount matches the full filtered set that is being paged.
                            string sql_data = "Select * from customers where isdel = 0";
                            string sql_record = "Select count(*) from customers where isdel = 0";
                            // The caller's condition is joined with and, extending the deleted
                            // filter.
                            if (!string.IsNullOrEmpty(sql))
                            {
                                sql_data = sql_data + " and " + sql;
                                sql_record = sql_record + " and " + sql;
                            }
                            // order is appended with no separator, so it must begin with a space,
                            // for example " order by updatetime desc".
                            if (!string.IsNullOrEmpty(order))
                            {
                                sql_data = sql_data + order;
                            }
                            // Page numbers start at 1: offset = (currPage - 1) * pageSize. For
                            // example currPage 3 and pageSize 20 give limit 20 offset 40, which
                            // returns rows 41 to 60.
                            sql_data = $"{sql_data} limit {pageSize} offset {(CheckData.Check_Int(currPage) - 1) * CheckData.Check_Int(pageSize)}";

                            DataTable dt = db.Select(sql_data);

                            // Converts each row of the current page to a CustomItem.
                            list = ConvertHelper<CustomItem>.DataTableToList(dt);
                            command.Parameters.Clear();
                            // Runs after the page query, so a failure here still returns the
                            // loaded page but leaves recordCount unchanged.
                            recordCount = CheckData.Check_Int(db.ExecuteScalar(sql_record));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetCustomList执行 出错：" + ex.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetCustomList执行 出错：" + ex.ToString());
            }
            finally
            {
                rwlock.ExitReadLock();
            }
            return list;
        }

        /// <summary>
        /// 从本地数据库读取联系人列表(从视图查，只查非子标签下的数据，不包含 isdel=1 的数据)
        /// </summary>
        public List<CustomItem> GetCustomListFromView(int currPage, int pageSize, ref int recordCount, string sql, string order)
        {
            // Same paging scheme as GetCustomList, but the rows come from the vw_ct_sum view.
            List<CustomItem> list = new List<CustomItem>();
            if (string.IsNullOrEmpty(this._ConnectionString))
            {
                LogHelper.Log("_ConnectionString为空,请先执行Config_Set方法");
                return list;
            }
            try
            {
                rwlock.EnterReadLock();
                using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                {
                    using (SQLiteCommand command = new SQLiteCommand())
                    {
                        connection.Open();
                        command.Connection = connection;
                        SQLiteHelper db = new SQLiteHelper(command);
                        try
                        {
                            // No isdel filter is added here; the rows are whatever vw_ct_sum
                            // yields.
                            string sql_data = "Select * from vw_ct_sum";
                            string sql_record = "Select count(*) from vw_ct_sum";
                            if (!string.IsNullOrEmpty(sql))
                            {
                                // The caller's condition starts the where clause here instead of
                                // extending one, so it must not begin with and.
                                sql_data = sql_data + " where " + sql;
                                sql_record = sql_record + " where " + sql;
                            }
                            if (!string.IsNullOrEmpty(order))
                            {
                                sql_data = sql_data + order;
                            }
                            // Same 1-based paging: for example currPage 1 and pageSize 50 give
                            // offset 0, which returns the first 50 rows.
                            sql_data = $"{sql_data} limit {pageSize} offset {(CheckData.Check_Int(currPage) - 1) * CheckData.Check_Int(pageSize)}";

                            DataTable dt = db.Select(sql_data);

                            list = ConvertHelper<CustomItem>.DataTableToList(dt);
                            command.Parameters.Clear();
                            // Counts the same filtered view without limit and offset, giving the
                            // total used to work out the page count.
                            recordCount = CheckData.Check_Int(db.ExecuteScalar(sql_record));
                        }
                        catch (Exception ex)
                        {
                            LogHelper.Log("GetCustomListFromView执行 出错：" + ex.ToString());
                        }
                        connection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("GetCustomListFromView执行 出错：" + ex.ToString());
            }
            finally
            {
                rwlock.ExitReadLock();
            }
            return list;
        }

        /// <summary>
        /// 从本地数据库读取联系人列表
        /// </summary>
        public DataTable GetData(string sql, string order)
        {
            // Null when local mode is off or the query fails.
            DataTable dt = null;

            bool is_local_mode = !string.IsNullOrEmpty(this._ConnectionString);
            if (is_local_mode)
            {
                try
                {
                    rwlock.EnterReadLock();
                    using (SQLiteConnection connection = new SQLiteConnection(this._ConnectionString))
                    {
                        using (SQLiteCommand command = new SQLiteCommand())
                        {
                            connection.Open();
                            command.Connection = connection;
                            SQLiteHelper db = new SQLiteHelper(command);
                            try
                            {
                                // Unlike GetCustomList, deleted rows are not excluded and no
                                // paging is applied, so every matching row is loaded.
                                string sql_data = "Select * from customers";
                                if (!string.IsNullOrEmpty(sql))
                                {
                                    // The caller's text becomes the whole where clause.
                                    sql_data = $"{sql_data} where {sql}";
                                }

                                if (!string.IsNullOrEmpty(order))
                                {
                                    // Appended with no separator, so order must start with a
                                    // space.
                                    sql_data = sql_data + order;
                                }
                                // The raw DataTable is returned without conversion to CustomItem.
                                dt = db.Select(sql_data);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.Log("GetData执行 出错：" + ex.ToString());
                            }
                            connection.Close();
                        }
                    }
                }

                catch (Exception ex)
                {
                    LogHelper.Log("GetData执行 出错：" + ex.ToString());
                }
                finally
                {
                    rwlock.ExitReadLock();
                }
            }
            else
            {
                LogHelper.Log("GetData执行中断,因为本地数据库未更新");
            }
            return dt;
        }
    }
}
