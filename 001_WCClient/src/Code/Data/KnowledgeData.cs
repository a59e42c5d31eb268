/*
 * Keeps a local SQLite copy of a knowledge base in two tables, categories (tb_knowledgetype) and
 * questions (tb_knowledgequestion), each with a ticks column. The max-ticks methods report the
 * largest stored ticks value. UpdateLocalData upserts received rows in one transaction. The list
 * methods read every row back, and GetAnswers looks up rows whose question1 to question9 columns
 * exactly equal a cleaned question. Every method opens its own connection from the inherited
 * _ConnectionString, logs and swallows exceptions instead of throwing, and runs under one static
 * reader/writer lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Data.SQLite;

namespace WCClient.Code.Data
{
    /// <summary>
    /// 客服知识库
    /// </summary>
    public class KnowledgeData : BaseData
    {
        /// <summary>
        /// Static, so it is shared by every KnowledgeData instance in the process. The read methods
        /// take it in read mode and can run together, while UpdateLocalData takes it in write mode
        /// and waits for, then blocks, all of them.
        /// </summary>
        static ReaderWriterLockSlim lock_slim = new ReaderWriterLockSlim();
        #region 数据预处理

        /// <summary>
        /// 知识分类项目表的最大ticks
        /// </summary>
        /// <returns></returns>
        public long GetTypeMaxTicks()
        {
            // Stays -1 when the connection string is empty or when the query throws before
            // assigning, so -1 is the failure value callers see.
            long iticks = -1;

            // Checked before the lock is entered, so this early return needs no matching
            // ExitReadLock.
            if (string.IsNullOrEmpty(this._ConnectionString) == true)
            {
                LogHelper.Log("知识库->GetTypeMaxTicks:初始化数据失败");
                return iticks;
            }

            try
            {
                // Entered inside the try so the finally below releases it on every path, including
                // exceptions from opening the connection.
                lock_slim.EnterReadLock();
                // Descending order with LIMIT 1 yields the single largest value; for stored ticks
                // 100, 250 and 180 the scalar is 250.
                string sql = "SELECT ticks FROM tb_knowledgetype ORDER BY ticks Desc LIMIT 1";
                using (System.Data.SQLite.SQLiteConnection sqLiteConnection = new System.Data.SQLite.SQLiteConnection(this._ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand sqLiteCommand = new System.Data.SQLite.SQLiteCommand())
                    {
                        sqLiteConnection.Open();
                        sqLiteCommand.Connection = sqLiteConnection;

                        // The helper works through the command passed in, so the command must
                        // already be bound to the opened connection, as done just above.
                        SQLiteHelper helper = new SQLiteHelper(sqLiteCommand);
                        try
                        {
                            // The inner catch only logs a query or conversion failure; iticks
                            // keeps -1 and the connection is still closed below.
                            iticks = CheckData.Check_Long(helper.ExecuteScalar(sql));
                        }
                        catch (Exception exx)
                        {
                            LogHelper.Log("知识库->GetTypeMaxTicks:" + exx.ToString());
                        }
                        sqLiteConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("知识库->GetTypeMaxTicks:" + ex.ToString());
            }
            finally
            {
                lock_slim.ExitReadLock();
            }
            return iticks;
        }


        /// <summary>
        /// 知识项目表的最大ticks
        /// </summary>
        /// <returns></returns>
        public long GetQuestionMaxTicks()
        {
            // Same flow and same -1 failure value as GetTypeMaxTicks, but read from the question
            // table.
            long iticks = -1;
            if (string.IsNullOrEmpty(this._ConnectionString) == true)
            {
                LogHelper.Log("知识库->GetQuestionMaxTicks:初始化数据失败");
                return iticks;
            }

            try
            {
                lock_slim.EnterReadLock();
                string sql = "SELECT ticks FROM tb_knowledgequestion ORDER BY ticks Desc LIMIT 1";
                using (System.Data.SQLite.SQLiteConnection sqLiteConnection = new System.Data.SQLite.SQLiteConnection(this._ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand sqLiteCommand = new System.Data.SQLite.SQLiteCommand())
                    {
                        sqLiteConnection.Open();
                        sqLiteCommand.Connection = sqLiteConnection;

                        SQLiteHelper helper = new SQLiteHelper(sqLiteCommand);
                        try
                        {
                            iticks = CheckData.Check_Long(helper.ExecuteScalar(sql));
                        }
                        catch (Exception exx)
                        {
                            LogHelper.Log("知识库->GetQuestionMaxTicks:" + exx.ToString());
                        }
                        sqLiteConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("知识库->GetQuestionMaxTicks:" + ex.ToString());
            }
            finally
            {
                lock_slim.ExitReadLock();
            }
            return iticks;
        }

        /// <summary>
        /// 更新本地知识库
        /// </summary>
        /// <param name="types"></param>
        /// <param name="questions"></param>
        /// <returns></returns>
        public bool UpdateLocalData(List<KnowledgeTypeItem> types, List<KnowledgeQuestionItem> questions)
        {
            // Becomes true only after Commit succeeds; every early return or caught exception
            // leaves it false.
            bool bformat = false;
            if (string.IsNullOrEmpty(this._ConnectionString) == true)
            {
                LogHelper.Log("知识库->OnReceiveTypeList:未指定数据库");
                return bformat;
            }
            try
            {
                // Write mode waits until no reader holds the lock, then keeps every read method in
                // this process waiting until the commit or rollback finishes.
                lock_slim.EnterWriteLock();
                using (System.Data.SQLite.SQLiteConnection sqLiteConnection = new System.Data.SQLite.SQLiteConnection(this._ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand sqLiteCommand = new System.Data.SQLite.SQLiteCommand())
                    {
                        sqLiteConnection.Open();
                        sqLiteCommand.Connection = sqLiteConnection;

                        SQLiteHelper helper = new SQLiteHelper(sqLiteCommand);
                        // One transaction covers both tables. If any row fails, Rollback discards
                        // every row written in this call, including categories already executed,
                        // and the method returns false.
                        helper.BeginTransaction();
                        try
                        {
                            string sql = "";
                            // Reused for every row of both tables. The Clear before each row is
                            // required because Dictionary.Add throws on a key that is already
                            // present.
                            Dictionary<string, object> dics = new Dictionary<string, object>();
                            //处理知识分类内容
                            if (types != null && types.Count > 0)
                            {
                                // REPLACE INTO replaces any existing row that conflicts on a
                                // unique or primary key instead of failing. If id is such a key,
                                // receiving the same item again overwrites it, and isdel is stored
                                // as a value rather than removing the row.
                                sql = "REPLACE INTO tb_knowledgetype(id,name,pid,seq,ticks,isdel,createtime,operatorid)VALUES(@id,@name,@pid,@seq,@ticks,@isdel,@createtime,@operatorid);";

                                foreach (var a in types)
                                {
                                    dics.Clear();
                                    dics.Add("id", a.id);
                                    dics.Add("name", a.name);
                                    dics.Add("pid", a.pid);
                                    dics.Add("seq", a.seq);
                                    dics.Add("ticks", a.ticks);
                                    dics.Add("isdel", a.isdel);
                                    dics.Add("createtime", a.createtime);
                                    dics.Add("operatorid", a.operatorid);
                                    // The command is shared across rows, so its parameters are
                                    // cleared before each Execute to leave none from the previous
                                    // row.
                                    sqLiteCommand.Parameters.Clear();
                                    helper.Execute(sql, dics);
                                }
                            }

                            // Either list may be null or empty and is then skipped. With both
                            // skipped, the empty transaction still commits and the method returns
                            // true.
                            if (questions != null && questions.Count > 0)
                            {
                                //处理知识项目
                                sql = "REPLACE INTO tb_knowledgequestion(id,question,typeid,keywords,seq,ticks,isdel,question1,question2,question3,question4,question5,question6,question7,question8,question9,answer," +
                                    "span,contenttype,contentlink,coverimage,summary,passed,createtime,operatorid)VALUES(@id,@question,@typeid,@keywords,@seq,@ticks,@isdel,@question1,@question2,@question3,@question4,@question5,@question6,@question7,@question8,@question9,@answer," +
                                    "@span,@contenttype,@contentlink,@coverimage,@summary,@passed,@createtime,@operatorid);";

                                // Each item binds 25 named values matching the column list.
                                // question1 to question9 filled here are the columns GetAnswers
                                // compares against.
                                foreach (var a in questions)
                                {
                                    dics.Clear();
                                    dics.Add("id", a.id);
                                    dics.Add("question", a.question);
                                    dics.Add("typeid", a.typeid);
                                    dics.Add("keywords", a.keywords);
                                    dics.Add("seq", a.seq);
                                    dics.Add("ticks", a.ticks);
                                    dics.Add("isdel", a.isdel);
                                    dics.Add("question1", a.question1);
                                    dics.Add("question2", a.question2);
                                    dics.Add("question3", a.question3);
                                    dics.Add("question4", a.question4);
                                    dics.Add("question5", a.question5);
                                    dics.Add("question6", a.question6);
                                    dics.Add("question7", a.question7);
                                    dics.Add("question8", a.question8);
                                    dics.Add("question9", a.question9);
                                    dics.Add("answer", a.answer);
                                    dics.Add("span", a.span);
                                    dics.Add("contenttype", a.contenttype);
                                    dics.Add("contentlink", a.contentlink);
                                    dics.Add("coverimage", a.coverimage);
                                    dics.Add("summary", a.summary);
                                    dics.Add("passed", a.passed);
                                    dics.Add("createtime", a.createtime);
                                    dics.Add("operatorid", a.operatorid);
                                    sqLiteCommand.Parameters.Clear();
                                    helper.Execute(sql, dics);
                                }
                            }
                            // Reached only after every row of both lists executed without an
                            // exception.
                            helper.Commit();
                            bformat = true;
                        }
                        catch (Exception exx)
                        {
                            LogHelper.Log("知识库->OnReceiveTypeList:" + exx.ToString());
                            // Reverses everything executed since BeginTransaction. The error is
                            // already logged, and bformat stays false.
                            helper.Rollback();
                        }
                        sqLiteConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the transaction block, such as the connection failing
                // to open; the result stays false.
                LogHelper.Log("知识库->OnReceiveTypeList:" + ex.ToString());

            }
            finally
            {
                // Releases the write lock on every path so waiting readers can continue.
                lock_slim.ExitWriteLock();

            }
            return bformat;
        }

        /// <summary>
        /// 获取客服知识库分类
        /// </summary>
        /// <returns></returns>
        public List<KnowledgeTypeItem> GetKnowledgeTypeList()
        {
            // Null, not an empty list, is returned when the connection string is empty or the
            // query or conversion throws.
            List<KnowledgeTypeItem> items = null;
            if (string.IsNullOrEmpty(this._ConnectionString) == true)
            {
                LogHelper.Log("知识库->GetKnowledgeTypeList:未指定数据库");
                return items;
            }
            try
            {
                lock_slim.EnterReadLock();
                // string.Format with no arguments returns the text unchanged. All rows are read
                // with no filter on isdel and no ORDER BY, so row order is not specified.
                string sql = string.Format("SELECT * FROM tb_knowledgetype");
                using (System.Data.SQLite.SQLiteConnection sqLiteConnection = new System.Data.SQLite.SQLiteConnection(this._ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand sqLiteCommand = new System.Data.SQLite.SQLiteCommand())
                    {
                        sqLiteConnection.Open();
                        sqLiteCommand.Connection = sqLiteConnection;

                        SQLiteHelper helper = new SQLiteHelper(sqLiteCommand);
                        try
                        {
                            // Select fills a DataTable, and ConvertHelper maps its rows to items.
                            DataTable dts = helper.Select(sql);
                            items = ConvertHelper<KnowledgeTypeItem>.DataTableToList(dts);
                        }
                        catch (Exception exx)
                        {
                            LogHelper.Log("知识库->GetKnowledgeTypeList:" + exx.ToString());
                        }
                        sqLiteConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("知识库->GetKnowledgeTypeList:" + ex.ToString());

            }
            finally
            {
                lock_slim.ExitReadLock();

            }
            return items;
        }


        /// <summary>
        /// 获取客服知识项目列表
        /// </summary>
        /// <returns></returns>
        public List<KnowledgeQuestionItem> GetKnowledgeQuestionList()
        {
            // Null is returned on an empty connection string or on any caught exception, as in
            // GetKnowledgeTypeList.
            List<KnowledgeQuestionItem> items = null;
            if (string.IsNullOrEmpty(this._ConnectionString) == true)
            {
                LogHelper.Log("知识库->GetKnowledgeQuestionList:未指定数据库");
                return items;
            }

            try
            {
                lock_slim.EnterReadLock();
                // Every question row is read.
                string sql = "SELECT * FROM tb_knowledgequestion";
                using (System.Data.SQLite.SQLiteConnection sqLiteConnection = new System.Data.SQLite.SQLiteConnection(this._ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand sqLiteCommand = new System.Data.SQLite.SQLiteCommand())
                    {
                        sqLiteConnection.Open();
                        sqLiteCommand.Connection = sqLiteConnection;

                        SQLiteHelper helper = new SQLiteHelper(sqLiteCommand);
                        try
                        {
                            // No ORDER BY is given, so row order follows SQLite's scan and the
                            // caller must not rely on it.
                            DataTable dts = helper.Select(sql);
                            items = ConvertHelper<KnowledgeQuestionItem>.DataTableToList(dts);
                        }
                        catch (Exception exx)
                        {
                            LogHelper.Log("知识库->GetKnowledgeQuestionList:" + exx.ToString());
                        }
                        sqLiteConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("知识库->GetKnowledgeQuestionList:" + ex.ToString());

            }
            finally
            {
                lock_slim.ExitReadLock();

            }
            return items;
        }

        /// <summary>
        /// 获取对应的答案
        /// </summary>
        /// <returns></returns>
        public List<QuestionAnswerItem> GetAnswers(string question)
        {
            // Null is returned for an empty question, a cleaned question longer than 100
            // characters, an empty connection string, or a caught exception.
            List<QuestionAnswerItem> items = null;
            if (string.IsNullOrEmpty(question) == true)
                return items;

            // HTML is stripped first and SqlSafeString is applied second, so the length limit and
            // the lookup both use the cleaned text. For example, a 120-character input that
            // shrinks to 80 characters after its tags are removed still passes.
            question = WCClient.Code.Common.StringHelper.HtmlToTxt(question);
            question = WCClient.Code.Common.StringHelper.SqlSafeString(question, true);
            // The limit is inclusive, so exactly 100 characters is accepted and 101 is rejected.
            if (question.Length > 100)
                return items;

            if (string.IsNullOrEmpty(this._ConnectionString) == true)
            {
                LogHelper.Log("知识库->GetKnowledgeQuestionList:未指定数据库");
                return items;
            }

            try
            {

                lock_slim.EnterReadLock();
                // The subquery tb2 selects rows where any of question1 to question9 exactly equals
                // the parameter, and the outer join on id returns tb1's full row plus tb2's
                // answer. The main question column is not compared, and text that differs in any
                // character does not match.
                string sql = "SELECT tb1.*,tb2.answer FROM tb_knowledgequestion tb1,(SELECT * FROM tb_knowledgequestion WHERE ";
                sql += "(";
                sql += " question1=@question OR";
                sql += " question2=@question OR";
                sql += " question3=@question OR";
                sql += " question4=@question OR";
                sql += " question5=@question OR";
                sql += " question6=@question OR";
                sql += " question7=@question OR";
                sql += " question8=@question OR";
                sql += " question9=@question";
                sql += ")) tb2 WHERE tb1.id=tb2.id";

                // The single named parameter @question is referenced nine times in the SQL, so one
                // bound value serves every comparison.
                Dictionary<string, object> dics = new Dictionary<string, object>();
                dics.Add("question", question);

                using (System.Data.SQLite.SQLiteConnection sqLiteConnection = new System.Data.SQLite.SQLiteConnection(this._ConnectionString))
                {
                    using (System.Data.SQLite.SQLiteCommand sqLiteCommand = new System.Data.SQLite.SQLiteCommand())
                    {
                        sqLiteConnection.Open();
                        sqLiteCommand.Connection = sqLiteConnection;

                        SQLiteHelper helper = new SQLiteHelper(sqLiteCommand);
                        try
                        {
                            // The parameterised Select binds the dictionary values by name, so the
                            // cleaned question is never concatenated into the SQL text.
                            DataTable dts = helper.Select(sql, dics);
                            // Each matched row becomes one item, so several items come back when
                            // the same text appears in several questions.
                            items = ConvertHelper<QuestionAnswerItem>.DataTableToList(dts);
                        }
                        catch (Exception exx)
                        {
                            LogHelper.Log("知识库->GetAnswers:" + exx.ToString());
                        }
                        // Closed inside the using blocks after both success and a caught query
                        // failure, before the read lock is released in finally.
                        sqLiteConnection.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("知识库->GetAnswers:" + ex.ToString());

            }
            finally
            {
                // Releases the read lock taken above on every path, so a waiting UpdateLocalData
                // can enter write mode.
                lock_slim.ExitReadLock();

            }
            return items;
        }
        #endregion
    }
}
