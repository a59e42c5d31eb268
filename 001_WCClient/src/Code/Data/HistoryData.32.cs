/*
 * Reads visitor track rows joined to messages by session, takes the search keyword from each
 * track's visited page, and looks up the session of the matching message. For each session it
 * counts keyword-bearing tracks and joins their keywords with "|". Sessions with more than four
 * such tracks are written to the log. The whole pass runs under the shared read lock, and any
 * exception is logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SQLite;
using System.Dynamic;
using WCClient.Code.Common;
using WCClient.Code.Models;
using System.Web;
using ICSharpCode.SharpZipLib.Zip;


namespace WCClient.Code.Data
{
    /// <summary>
    /// 聊天历史记录数据管理类
    /// </summary>
    public partial class HistoryData : BaseData
    {

        /// <summary>
        /// 分析历史数据
        /// </summary>
        public void TestAnalyse()
        {
            try
            {
                // The read lock is held for the whole method and released in the finally block, so
                // the reads are never interleaved with writers that use the same lock.
                dataLock.EnterReadLock();

                string sql = string.Empty;

                using (SQLiteConnection mysqlcon = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand mysqlcom = new SQLiteCommand())
                {
                    mysqlcon.Open();
                    mysqlcom.Connection = mysqlcon;
                    SQLiteHelper db = new SQLiteHelper(mysqlcom);

                    try
                    {

                        // The left join keeps tracks with no matching message; for those,
                        // messageid is empty and the lookup below finds no row.
                        sql = "select a.*,b.*,a.id,b.id as messageid from t_trackdetail as a left  join t_message as b on a.sessionid=b.sessionid order by a.createtime,b.createtime ";
                        DataTable dt = db.ExecuteDataTable(sql);
                        List<HTrackItem> tracklist = ConvertHelper<HTrackItem>.DataTableToList(dt);
                        string visitpage = string.Empty;//访客搜索关键词
                        Dictionary<string, int> dicM = new Dictionary<string, int>();//每个会话出现的次数
                        Dictionary<string, string> dicPageIn = new Dictionary<string, string>();
                        HSessionItem item = null;
                        foreach (HTrackItem area in tracklist)
                        {
                            // Tracks whose page input yields no search keyword are skipped and are
                            // not counted.
                            visitpage = CheckData.GetSearchKey(area.visitpageinput);

                            if (string.IsNullOrEmpty(visitpage))
                            {
                                continue;
                            }

                            item = null;
                            // A second query per track returns the session id of the joined
                            // message; tracks without a found row or a session id are skipped.
                            sql = "select customtype,sessionid from t_message where id='" + area.messageid + "'";
                     
                            dt = db.ExecuteDataTable(sql);

                            if (dt.Rows.Count > 0)
                            {
                                item = CheckData.RowToModel<HSessionItem>(dt.Rows[0]);
                            }

                            if (item == null || string.IsNullOrEmpty(item.sessionid))
                            {
                                continue;
                            }

                            // dicM and dicPageIn are always added to together, so every counted
                            // session also has a keyword string.
                            if (!dicM.ContainsKey(item.sessionid))
                            {
                                dicM.Add(item.sessionid, 1);
                                dicPageIn.Add(item.sessionid, visitpage);//切换会话 记录第一条
                            }
                            else
                            {
                                //update
                                dicM[item.sessionid] = CheckData.Check_Int(dicM[item.sessionid]) + 1;
                                // In order, keywords k1 then k2 for one session give "k1|k2" with
                                // a count of 2.
                                dicPageIn[item.sessionid] = dicPageIn[item.sessionid] + "|" + visitpage;
                            }
                        }

                        //遍历查看

                        foreach (var it in dicM)
                        {
                            // Only sessions with five or more keyword tracks are logged, as
                            // "sessionid,k1|k2|k3|k4|k5".
                            if (it.Value > 4)
                            {
                                LogHelper.Log(it.Key + "," + dicPageIn[it.Key]);
                            }
                        }



                    }
                    catch (Exception e)
                    {
                        // A failure in a query stops the pass, and sessions counted so far are not
                        // logged.
                        LogHelper.Log("" + e.ToString());
                    }
                    mysqlcon.Close();

                }

            }
            catch (Exception e)
            {
                LogHelper.Log("" + e.ToString());
            }
            finally
            {
                dataLock.ExitReadLock();
            }

        }

        
    }
}
