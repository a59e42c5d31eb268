/*
 * Builds per-source chat statistics from the local SQLite history database.
 * GetKeyWordDomainStatisticsList first reads the distinct rid values of UserInfo as sources. For
 * each source it runs a series of COUNT queries against ChatMainInfo, MsgInfo and UserInfo, all
 * filtered by Src and by the caller's optional where text. It fills one StatisticsItem per source
 * from those counts and the rates derived from them. The whole run holds the shared dataLock in
 * read mode and uses one connection and one SQLiteHelper for every query.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using System.Runtime.CompilerServices;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    public partial class HistoryData : BaseData
    {

        /// <summary>
        /// Returns null when the connection string is empty, when no sources are found, or when a
        /// query fails. Otherwise it returns a list, which can be empty if no source has a visitor.
        /// The where text is a bare SQL condition spliced into every query after " Where " or " and
        /// ", so it must name only columns present in UserInfo, ChatMainInfo and MsgInfo.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public List<StatisticsItem> GetKeyWordDomainStatisticsList(DateTime begin, DateTime end, string where = "")
        {
            List<StatisticsItem> list = null;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("客户列表读取失败 数据库连接字符串为空");
                return list;
            }
            try
            {
                // Read mode lets other readers run in parallel while keeping writers out for the
                // whole run. The finally below releases the lock on every path, including the
                // early returns inside the using blocks.
                dataLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        conn.Open();
                        cmd.Connection = conn;
                        SQLiteHelper sh = new SQLiteHelper(cmd);
                        try
                        {
                            Dictionary<string, object> dic = new Dictionary<string, object>();
                            // begin and end reach the queries only as the named parameters
                            // startdate and enddate, so they narrow the counts only where the
                            // where text refers to them.
                            dic.Add("startdate", begin);
                            dic.Add("enddate", end);
                            string sql = string.Empty;
                            #region 统计客户咨询频次，咨询次数统计
                            sql += " SELECT DISTINCT rid as source FROM  [UserInfo] ";
                            sql += string.IsNullOrEmpty(where) ? "" : " Where " + where + " ;";
                            sql += "  ";
                            // Each distinct rid becomes one source; with no rows the method
                            // returns null, not an empty list.
                            DataTable dt = sh.Select(sql, dic);
                            if (dt == null || dt.Rows.Count == 0)
                            {
                                return list;
                            }
                            list = new List<StatisticsItem>();
                            string source = string.Empty;
                            #region keyword分析统计。
                            foreach (DataRow dr in dt.Rows)
                            {
                                source = dr["source"].ToString();
                                // The indexer overwrites the value on each pass so the one
                                // dictionary can be reused; Add would throw on the second source.
                                dic["@src"] = source;
                                StatisticsItem item = new StatisticsItem();
                                item.source = source;//详细入口地址。
                                //咨询客户数量
                                sql = @"SELECT  COUNT(*) as visitorcount     FROM [ChatMainInfo]  Where (HangupTime is null or HangupTime ='') and  (ChatType = 'User') and Src=@src ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.visitorcount = sh.ExecuteScalar<int>(sql, dic);
                                // Sources with no open user chats get no item, so the list holds
                                // only sources with at least one visitor.
                                if (item.visitorcount == 0) continue;//如果访客数为0的话，则跳过该循环体。
                                //访问数
                                sql = @"SELECT  COUNT(*)  from [ChatMainInfo]  Where (HangupTime is null or HangupTime ='') and   (ChatType = 'User')  and Src=@src   and ChatDate!='' ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.visitcount = sh.ExecuteScalar<int>(sql, dic);
                                //浏览页面，去对话窗口的发送记录次数，有访客消息的记录，才能够统计到页面。
                                sql = @"SELECT  COUNT(*)  from [ChatMainInfo]  Where (HangupTime is null or HangupTime ='') and (ChatType = 'User' or ChatType = 'Admin') and Src=@src    ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.pagecount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));
                                if (item.visitcount > 0)
                                {
                                    // Rounds pages per visit up, e.g. 7 pages over 3 visits gives
                                    // 2.33 and then 3.
                                    item.avgpagecount = Math.Ceiling(item.pagecount / (double)item.visitcount);
                                }
                                sql = @" SELECT  COUNT(c3) from [ChatMainInfo] WHERE (HangupTime is null or HangupTime ='') and c3!='' and c3 is not null  and Src=@src AND ChatDate!=''  ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.chatcount = sh.ExecuteScalar<int>(sql, dic);
                                sql = @" SELECT  COUNT(c3) from [ChatMainInfo] WHERE (HangupTime is null or HangupTime ='') and c3!='' and c3 is not null and c3!='false' and c3!='0'  and Src=@src AND ChatDate!=''  ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.validchat = sh.ExecuteScalar<int>(sql, dic);
                                if (item.visitcount > 0)
                                {
                                    // Formatted as a percent string with two decimals, e.g. 2
                                    // chats over 8 visits gives "25.00%". With no visits the rate
                                    // strings are left unset.
                                    item.chatrate = (CheckData.Check_Double(item.chatcount) / CheckData.Check_Double(item.visitcount) * 100).ToString("0.00") + "%";
                                }
                                if (item.visitcount > 0)
                                {
                                    item.validrate = (CheckData.Check_Double(item.validchat) / CheckData.Check_Double(item.visitcount) * 100).ToString("0.00") + "%";
                                }
                                sql = @"SELECT  COUNT(*)  from MsgInfo WHERE (HangupTime is null or HangupTime ='')  and   ChatType in ( 'Web', 'Admin' )    and MsgStatus in ( '已回复', '等待接入','被动接入','主动接入','转接' )  and Src=@src   ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                // Operator replies and customer questions are counted separately
                                // and then summed into msgcount.
                                int adminCount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));//客服回复数
                                sql = @"SELECT  COUNT(*)   FROM MsgInfo WHERE  (HangupTime is null or HangupTime ='')  and    ChatType in ( 'Web','User' )         and Src=@src   ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                int userCount = CheckData.Check_Int(sh.ExecuteScalar(sql, dic));//客户提问数
                                item.msgcount = adminCount + userCount;
                                // scorecount counts distinct chats in UserInfo that have a
                                // positive Points value.
                                sql = @"   SELECT  COUNT(DISTINCT(chatid))  from [UserInfo]  Where (HangupTime is null or HangupTime ='') and   Src=@src    and Points>0 ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.scorecount = sh.ExecuteScalar<int>(sql, dic);
                                // The grade counts and scorerate are filled only when there are
                                // both scored chats and chats; otherwise they keep the values of a
                                // new StatisticsItem. The guard also keeps a zero chatcount out of
                                // the divisor below.
                                if (item.scorecount > 0 && item.chatcount > 0)
                                {
                                    sql = @" SELECT  COUNT(c4) from [ChatMainInfo]  Where (HangupTime is null or HangupTime ='') and         (c4 LIKE 'A%' OR c4 = 'Abest') And Src=@src   ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                    item.scoregood = sh.ExecuteScalar<int>(sql, dic);
                                    sql = @"SELECT  COUNT(c4)   from [ChatMainInfo]  Where (HangupTime is null or HangupTime ='')   and       c4 LIKE 'B%' And Src=@src   ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                    item.scoregeneral = sh.ExecuteScalar<int>(sql, dic);
                                    sql = @"SELECT  COUNT(c4)   from [ChatMainInfo]  Where (HangupTime is null or HangupTime ='') and         Src=@src      and c4 LIKE 'C%'  ";
                                    sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                    item.scorebad = sh.ExecuteScalar<int>(sql, dic);
                                    // scorerate is graded chats over chatcount, e.g. 3 good plus 1
                                    // general plus 0 bad over 5 chats gives "80.00%".
                                    item.scorerate = (CheckData.Check_Double(item.scoregood + item.scoregeneral + item.scorebad) / CheckData.Check_Double(item.chatcount) * 100).ToString("0.00") + "%";
                                }
                                // The last four counts cover rows whose c3 is 'false', '0' or
                                // empty, split by grade: all such user rows, those graded B, those
                                // graded A, and those graded exactly Abest.
                                sql = @"  SELECT  COUNT(c3) from [ChatMainInfo]  Where (HangupTime is null or HangupTime ='')  and Src=@src AND  (ChatType = 'User')  AND (c3 ='false' OR c3='0' OR c3='')   AND ChatDate!=''  ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.invalidcount = sh.ExecuteScalar<int>(sql, dic);
                                sql = @"     SELECT  COUNT(c3) from [ChatMainInfo]  Where (HangupTime is null or HangupTime ='')  and Src=@src  and c4 LIKE 'B%'  And (ChatType = 'User') AND (c3 ='false' OR c3='0' OR c3='')  ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.generalcount = sh.ExecuteScalar<int>(sql, dic);
                                sql = @"  SELECT  count(c4) from [ChatMainInfo]  Where (HangupTime is null or HangupTime ='') and Src=@src and c4 like  'A%' And (ChatType = 'User') AND (c3 ='false' OR c3='0' OR c3='')   ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.goodcount = sh.ExecuteScalar<int>(sql, dic);
                                sql = @"    SELECT count(c4) from [ChatMainInfo]  Where (HangupTime is null or HangupTime ='')  and Src=@src and c4 ='Abest' And (ChatType = 'User') AND (c3 ='false' OR c3='0' OR c3='')   ";
                                sql += string.IsNullOrEmpty(where) ? "" : " and  " + where + " ;";
                                item.bestcount = sh.ExecuteScalar<int>(sql, dic);
                                #endregion
                                list.Add(item);
                            }
                            #endregion
                        }
                        catch (Exception ex1)
                        {
                            // Any failure during the queries discards the partly built list, so
                            // the caller sees null rather than partial statistics.
                            list = null; LogHelper.Log("统计读取失败 \r\n" + ex1.ToString());
                        }
                        conn.Close();
                    }
                }

            }
            catch (Exception ex)
            {
                // Failures outside the query block, such as opening the connection, land here;
                // list is then returned with whatever it holds at that point.
                LogHelper.Log("统计读取失败 \r\n" + ex.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }
            return list;
        }

    }
}
