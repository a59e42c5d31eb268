/*
 * Imports a synced reply-log stream into the local SQLite history store while holding the shared
 * write lock. It clears MsgHistroy, then reads the stream line by line, splits each line on
 * spaces, and inserts a MsgChatHistory row for each line that has at least ten fields and whose
 * message id is not yet stored. After the stream is read, it adds the number of lines read to the
 * caller's sync mark and writes a ChatMark row if that table is empty. Any exception is logged and
 * makes the method return false.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Web;
using WCClient.Code.Models;
using WCClient.Resources;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {
        /// <summary>
        /// 保存同步的聊天记录数据
        /// </summary>
        /// <param name="ms"></param>
        /// <param name="mark"></param>
        /// <returns></returns>
        public bool SaveReplyLogData(Stream ms, HistorySynMarkItem mark)
        {
            bool flag = false, fcDb = false;
            int currTotal = 0;

            // A null or empty connection string is logged and returns false before the lock is
            // requested.
            fcDb = string.IsNullOrEmpty(_ConnectionString);
            if (fcDb)
            {
                LoggerQueue.EnqueueError("SaveReplyLogData: 数据库连接字符串为空");
                return flag;
            }

            try
            {
                // Waits up to 10 seconds for the write lock and returns false on timeout. The
                // finally block then sees no held lock, so nothing is released.
                if (!dataLock.TryEnterWriteLock(10000)) return flag;
                using (SQLiteConnection con = new SQLiteConnection(_ConnectionString))
                {
                    con.Open();
                    using (var trunccommand = new SQLiteCommand(con))
                    {
                        // This delete runs on the connection before the transaction begins, so a
                        // later rollback does not restore the deleted rows.
                        trunccommand.CommandText = @"delete from MsgHistroy;";
                        trunccommand.ExecuteScalar();
                    }
                    // The inserts and the mark write run while this transaction is open. If an
                    // exception leaves the block before Commit, disposing the transaction rolls
                    // back the uncommitted work.
                    using (var tran = (SQLiteTransaction)con.BeginTransaction())
                    {
                        using (var selcommand = new SQLiteCommand(con))
                        {
                            // Counts the rows already stored under the bound @MsgId.
                            selcommand.CommandText = @"select count(*) from MsgChatHistory where LocalId=@MsgId;";
                            // Each parameter is created once and given a new value for each line,
                            // so the same three commands are reused for the whole stream.
                            SQLiteParameter paraMsgId = new SQLiteParameter("@MsgId", DbType.Int64);
                            selcommand.Parameters.Add(paraMsgId);
                            using (var cmd = new SQLiteCommand(con))
                            {
                                SQLiteParameter paraLocalId = new SQLiteParameter("@LocalId", DbType.Int64);
                                cmd.Parameters.Add(paraLocalId);
                                SQLiteParameter paraMsgKID = new SQLiteParameter("@MsgKIndex", DbType.String);
                                cmd.Parameters.Add(paraMsgKID);
                                SQLiteParameter paraContent = new SQLiteParameter("@Content", DbType.String);
                                cmd.Parameters.Add(paraContent);
                                SQLiteParameter paraCreateTime = new SQLiteParameter("@CreateTime", DbType.Int32);
                                cmd.Parameters.Add(paraCreateTime);
                                SQLiteParameter paraCreateTime2 = new SQLiteParameter("@CreateTime2", DbType.Int32);
                                cmd.Parameters.Add(paraCreateTime2);
                                SQLiteParameter paraCreateDT = new SQLiteParameter("@CreateDateTime", DbType.DateTime);
                                cmd.Parameters.Add(paraCreateDT);

                                // On the insert command, @MsgId fills both LocalId and
                                // ServerMessageId from the first field of the line.
                                SQLiteParameter paraMsgId2 = new SQLiteParameter("@MsgId", DbType.Int64);
                                cmd.Parameters.Add(paraMsgId2);
                                SQLiteParameter paraTalker = new SQLiteParameter("@Talker", DbType.String);
                                cmd.Parameters.Add(paraTalker);
                                SQLiteParameter paraSource = new SQLiteParameter("@Source", DbType.String);
                                cmd.Parameters.Add(paraSource);
                                SQLiteParameter paraSender = new SQLiteParameter("@Sender", DbType.String);
                                cmd.Parameters.Add(paraSender);
                                SQLiteParameter paraLevDist = new SQLiteParameter("@LevDist", DbType.String);
                                cmd.Parameters.Add(paraLevDist);
                                SQLiteParameter paraImgPath = new SQLiteParameter("@ImgPath", DbType.String);
                                cmd.Parameters.Add(paraImgPath);
                                SQLiteParameter paraType = new SQLiteParameter("@Type", DbType.Int32);
                                cmd.Parameters.Add(paraType);
                                // Columns that the line does not supply are fixed: empty
                                // ClientMessageId, IsSender 1, Status 0, ContentType 0, digest
                                // '-', User2 0.
                                cmd.CommandText = @"insert into MsgChatHistory(LocalId,ClientMessageId,CreateTime,CreateTime2,CreateDateTime,ServerMessageId" +
                                        ",Sender,Talker,IsSender,Status,ContentType,MessageDigest,Content" +
                                        ",ConnectionInformation,Source,LittleEdianBitContent,ImagePath,MsgSvrId,User1,Type,User2)" +
                                        " values(@MsgId,'',@CreateTime,@CreateTime2,@CreateDateTime,@MsgId" +
                                        ",@Sender,@Talker,1,0,0,'-',@Content" +
                                        ",'',@Source,'',@ImgPath,@MsgKIndex,@LevDist,@Type,0);";
                                using (var cmd2 = new SQLiteCommand(con))
                                {

                                    SQLiteParameter paraExpireTime = new SQLiteParameter("@ExpireTime", DbType.DateTime);
                                    cmd2.Parameters.Add(paraExpireTime);
                                    SQLiteParameter paraMsgTotal = new SQLiteParameter("@MsgTotal", DbType.Int32);
                                    cmd2.Parameters.Add(paraMsgTotal);
                                    SQLiteParameter paraLastId = new SQLiteParameter("@LastId", DbType.Int64);
                                    cmd2.Parameters.Add(paraLastId);
                                    long currMsgId = 0;
                                    long max = 0;
                                    // Disposing the reader at the end of this block also closes
                                    // ms, so the caller cannot read the stream again.
                                    using (var sr = new StreamReader(ms, Encoding.GetEncoding("UTF-8")))
                                    {
                                        char ch = ' ';
                                        string lastLine = null;
                                        while ((lastLine = sr.ReadLine()) != null)
                                        {
                                            // Every line is counted before the field checks, so
                                            // short lines and duplicates still advance the read
                                            // mark.
                                            currTotal++;
                                            string[] ss1 = lastLine.Split(new char[] { ch });
                                            if (ss1.Length < 2) continue;
                                            // A usable line has fields 0 id, 1 Source, 2 Sender, 3
                                            // User1, 4 Content, 5 CreateTime, 6 CreateTime2, 7
                                            // ticks, 8 MsgSvrId, 9 Talker, with an optional 10
                                            // Type.
                                            if (ss1.Length < 10) continue;
                                            // A non-numeric id throws here, so one bad line aborts
                                            // and rolls back the whole batch.
                                            currMsgId = Convert.ToInt64(ss1[0]);
                                            paraMsgId.Value = currMsgId;
                                            max = Convert.ToInt64(selcommand.ExecuteScalar());
                                            // A line whose message id is already stored is
                                            // skipped.
                                            if (max > 0) continue;
                                            paraLocalId.Value = max;
                                            paraMsgKID.Value = ss1[8];
                                            // Content, Sender and Talker are URL-decoded, while
                                            // Source, User1 and MsgSvrId are stored exactly as
                                            // read.
                                            paraContent.Value = HttpUtility.UrlDecode(ss1[4]);
                                            paraCreateTime.Value = Convert.ToInt32(ss1[5]);
                                            paraCreateTime2.Value = Convert.ToInt32(ss1[6]);
                                            // Field 7 is read as DateTime ticks, in 100-nanosecond
                                            // units since year 1.
                                            paraCreateDT.Value = new DateTime(Convert.ToInt64(ss1[7]));
                                            paraMsgId2.Value = currMsgId;
                                            paraTalker.Value = HttpUtility.UrlDecode(ss1[9]);
                                            paraSource.Value = ss1[1];
                                            paraSender.Value = HttpUtility.UrlDecode(ss1[2]);
                                            paraLevDist.Value = ss1[3];
                                            paraImgPath.Value = string.Empty;
                                            paraType.Value = 1;
                                            // With exactly 10 fields, Type stays 1. With 11 or
                                            // more fields, field 10 sets it, so a line ending in "
                                            // 3" stores Type 3.
                                            if (ss1.Length > 10)
                                            {
                                                paraType.Value = Convert.ToInt32(ss1[10]);
                                            }
                                            cmd.ExecuteNonQuery();
                                        }
                                    }
                                    // The mark accumulates across calls. For example, a stored
                                    // value of 100 plus 25 lines read gives 125, and that total
                                    // becomes MsgTotal.
                                    mark.ReplyLogReadLine = mark.ReplyLogReadLine + currTotal;
                                    // When ChatMark already holds a row, these values are bound
                                    // but never written, and only the in-memory mark object
                                    // reflects the new total.
                                    paraExpireTime.Value = mark.DataMonth;
                                    paraMsgTotal.Value = mark.ReplyLogReadLine;
                                    paraLastId.Value = mark.ReplyLogTicks;
                                    cmd2.CommandText = @"select count(*)  from ChatMark;";
                                    // A mark row is inserted only when the table holds none.
                                    if (Convert.ToInt64(cmd2.ExecuteScalar()) == 0)
                                    {
                                        cmd2.CommandText = @"insert into ChatMark(ExpireTime,MsgTotal,LastMsgId) values(@ExpireTime,@MsgTotal,@LastId);";
                                        cmd2.ExecuteNonQuery();
                                    }
                                    flag = true;
                                }
                            }
                        }
                        tran.Commit();
                    }
                }
            }
            catch (Exception ex)
            {
                // The stack trace is logged. Since no value is returned from this path, the method
                // returns the current flag.
                LoggerQueue.EnqueueError("\r\n" + ex.ToString());
            }
            finally
            {
                // The lock is released only if this thread actually acquired it, which covers the
                // early timeout return.
                if (dataLock.IsWriteLockHeld) dataLock.ExitWriteLock();
            }
            return flag;
        }
    }
}
