using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Threading;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data
{
    /// <summary>
    /// 当日临时会话数据（tmpsessionitem、tmpmessageitem 表），写自 HistoryData 等调用方
    /// </summary>
    public class TmpData : BaseData
    {
        private static ReaderWriterLockSlim tmpLock = new ReaderWriterLockSlim();

        /// <summary>
        /// 获取指定访客（或发起方、接收方之间）的临时会话列表
        /// </summary>
        public List<TmpSessionItem> GetHistorySessions(string visitorid, string where, long initiator = 0, long receiver = 0)
        {
            List<TmpSessionItem> ret = new List<TmpSessionItem>();
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接为空");
                return ret;
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            string sql = "select * from tmpsessionitem where visitorid=@visitorid";
            if (initiator == 0 && receiver == 0)
            {
                para.Add("visitorid", visitorid);
            }
            else
            {
                sql = "select * from tmpsessionitem where initiator=@initiator and receiver=@receiver";
                para.Add("initiator", initiator);
                para.Add("receiver", receiver);
            }
            if (!string.IsNullOrEmpty(where))
            {
                sql += " " + where;
            }
            DataTable dt = Select(sql + " order by begintime desc", para);
            if (dt != null)
            {
                ret = ConvertHelper<TmpSessionItem>.DataTableToList(dt);
            }
            return ret;
        }

        /// <summary>
        /// 获取会话的临时消息，按时间排序
        /// </summary>
        public List<TmpMessageItem> GetMessageBySessionId(string sessionid)
        {
            List<TmpMessageItem> ret = new List<TmpMessageItem>();
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("数据库连接为空");
                return ret;
            }
            Dictionary<string, object> para = new Dictionary<string, object>();
            para.Add("sessionid", sessionid);
            DataTable dt = Select("select * from tmpmessageitem where sessionid=@sessionid order by createtime asc", para);
            if (dt != null)
            {
                ret = ConvertHelper<TmpMessageItem>.DataTableToList(dt);
            }
            return ret;
        }

        /// <summary>
        /// 获取指定访客的临时会话及其消息
        /// </summary>
        public List<TmpSessionData> GetHistoryData(string visitorid, long initiator = 0, long receiver = 0)
        {
            List<TmpSessionData> data = new List<TmpSessionData>();
            foreach (TmpSessionItem session in GetHistorySessions(visitorid, string.Empty, initiator, receiver))
            {
                TmpSessionData tmpsession = new TmpSessionData();
                tmpsession.session = session;
                tmpsession.msgs = GetMessageBySessionId(session.sessionid.ToString());
                tmpsession.tracks = new List<TmpTrackItem>();
                data.Add(tmpsession);
            }
            return data;
        }

        /// <summary>
        /// 修改临时会话的多个字段 格式[列,值]
        /// </summary>
        public bool UpdateColumns(long sessionid, Dictionary<string, object> dicData)
        {
            if (string.IsNullOrEmpty(_ConnectionString) || dicData == null || dicData.Count == 0 || sessionid == 0)
                return true;
            try
            {
                tmpLock.EnterWriteLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    new SQLiteHelper(cmd).Update("tmpsessionitem", dicData, "sessionid", sessionid);
                    conn.Close();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.Log("更新tmpsessionitem出错" + ex.ToString());
                return false;
            }
            finally
            {
                tmpLock.ExitWriteLock();
            }
        }

        private DataTable Select(string sql, Dictionary<string, object> para)
        {
            DataTable dt = null;
            try
            {
                tmpLock.EnterReadLock();
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();
                    cmd.Connection = conn;
                    dt = new SQLiteHelper(cmd).Select(sql, para);
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                LogHelper.Log("查询临时会话出错" + ex.ToString());
            }
            finally
            {
                tmpLock.ExitReadLock();
            }
            return dt;
        }
    }
}
