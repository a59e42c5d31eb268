/*
 * Reads and writes rows of the historysession table in a SQLite database as part of the partial
 * HSessionData class. Queries hold the read lock of the shared field qMBZwWSU34c, and batch
 * inserts hold its write lock, which keeps reads apart from a batch being written. Each call opens
 * its own connection from _ConnectionString and closes it before returning; an empty connection
 * string makes either method return at once with an empty list or false. Query rows are mapped to
 * TmpSessionItem objects, while inserts take HSessionItem objects and store the whole list in one
 * transaction. Failures are logged rather than passed on, so callers see an empty list or a false
 * result.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Linq;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Code.Data.History
{
    /// <summary>
    /// 访客数据的业务类
    /// </summary>
    public partial class HSessionData : BaseData
    {
        /// <summary>
        /// 读取指定访客的会话
        /// sql中必须有查询条件：visitorid=$visitorid
        /// </summary>
        /// <param name="where">查询条件(追加where内容)</param>
        /// <param name="visitorid">访客会话</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public List<TmpSessionItem> GetHistorySessions(string visitorid, string where, long initiator = 0, long receiver = 0)
        {
            // The result list starts empty and is what callers get back on every failure path, so
            // they receive an empty list rather than null when the connection string is missing or
            // the query fails.
            List<TmpSessionItem> list = new List<TmpSessionItem>();
            // Without a connection string no database can be opened; this check runs before the
            // read lock is taken, so the early return needs no unlock.
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("HSessionData：_ConnectionString连接为空");
                return list;
            }
            try
            {
                // The read lock is held for the whole query and released in the finally below;
                // AddHSessionList takes the write lock on the same field, so a query does not read
                // while a batch is being written.
                qMBZwWSU34c.EnterReadLock();
                // The default query filters by visitor only; the caller's extra condition and the
                // ordering are appended further down, so this string must end with a condition
                // that "and" can follow.
                string strSql = @"SELECT HiddenId,sessionid, visitorid, visitorname,  accessway, leavetime, firstvisittime, lastvisittime, visittimes, visitpages, os, resolution, screenbitdepth, timezone, lng, browser, useragent, ip, iplocation, ipexplain, invitetimes, refusetimes, initiator, receiver, sitename, pageurl, pagetitle, pagerefer, searchkey, chatpage, chatpagetitle, inviteoperators, firstinviteoperator, chatoperators, firstchatoperator, chatbegintype, chatendtype, memberid, membername, memberinfo, other, geographic, trackcontent, currentvisitpages, chatmsgs, scoremsgs, scoreremark, explainmsgs, chaspan, chatendtime, accesstime, responsetime, avgtime, vcount, ocount, sessiontype, evaluateid, evaluateremark, tags, lastgroupid, chatstarttime, customid, lastoperator, robotchated, FirstReceptionDispatch, stayspan, visitway, pageurldomain, pagereferdomain, chatpagedomain, appid, apptype, appname, openid, sex, country, province, city, avatar, nickname, appkind, scored, oscored, firstchatoid, firstchatgid,refertype,chatoperatorids,inviteoperatorids,scene,ipv6,winfoid,awake,xst ,deviceid from historysession where visitorid=@visitorid";
                // A new connection is made for each call; both the connection and the command are
                // disposed when the block ends, even after an exception.
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                using (SQLiteCommand cmd = new SQLiteCommand())
                {
                    conn.Open();

                    cmd.Connection = conn;
                    // SQLiteHelper runs the statement through this command and takes the named
                    // parameters from pValues.
                    SQLiteHelper helper = new SQLiteHelper(cmd);

                    // The inner catch logs query or mapping failures and leaves list empty, so the
                    // connection is still closed below.
                    try
                    {
                        Dictionary<string, object> pValues = new Dictionary<string, object>();
                        // Both ids at zero means rows are matched on visitorid; if either id is
                        // non-zero, visitorid is ignored and rows must match both initiator and
                        // receiver exactly. For example, initiator 5 with receiver 0 takes the
                        // second branch and returns only rows where initiator is 5 and receiver is
                        // 0, not every row with initiator 5.
                        if (initiator == 0 && receiver == 0)//如果发起人和接收人都为0则不增加条件
                        {
                            pValues.Add("visitorid", visitorid);
                        }
                        else
                        {
                            // Same column list as the default query, but the visitor condition is
                            // replaced by initiator and receiver, so the parameter set changes
                            // with it.
                            strSql = @"SELECT HiddenId,sessionid, visitorid, visitorname, accessway, leavetime,
                                            firstvisittime, lastvisittime, visittimes, visitpages, os, resolution, screenbitdepth, timezone, 
                                            lng, browser, useragent, ip, iplocation, ipexplain, invitetimes, refusetimes, initiator, receiver, sitename, pageurl, 
                                            pagetitle, pagerefer, searchkey, chatpage, chatpagetitle, inviteoperators, firstinviteoperator, 
                                            chatoperators, firstchatoperator, chatbegintype, chatendtype, memberid, membername, memberinfo, other, 
                                            geographic, trackcontent, currentvisitpages, chatmsgs, scoremsgs, scoreremark, explainmsgs, chaspan, 
                                            chatendtime, accesstime, responsetime, avgtime, vcount, ocount, sessiontype, evaluateid, evaluateremark, 
                                            tags, lastgroupid, chatstarttime, customid, lastoperator, robotchated, FirstReceptionDispatch, stayspan, 
                                            visitway, pageurldomain, pagereferdomain, chatpagedomain, appid, apptype, appname, openid, sex, country, 
                                            province, city, avatar, nickname, appkind, scored, oscored, firstchatoid, firstchatgid,refertype,chatoperatorids,inviteoperatorids,scene,ipv6,winfoid,awake,xst,deviceid from historysession where initiator=@initiator and receiver=@receiver";
                            pValues.Add("initiator", initiator);
                            pValues.Add("receiver", receiver);
                        }
                        // where is appended as raw SQL after " and ", so it must be a complete
                        // condition valid for historysession; a null or empty value adds nothing.
                        if (!string.IsNullOrEmpty(where))
                            strSql += " and " + where;
                        // The ordering is appended last so it follows any extra condition; the
                        // newest sessions by SessionStartTime come first even though that column
                        // is not in the select list.
                        strSql += " Order By SessionStartTime desc";
                        DataTable dt = helper.Select(strSql, pValues);

                        // ConvertHelper turns the DataTable rows into TmpSessionItem objects; list
                        // is only replaced when the conversion succeeds, so a throw here still
                        // returns the empty list.
                        list = ConvertHelper<TmpSessionItem>.DataTableToList(dt);
                    }
                    catch (Exception ex)
                    {
                        LogHelper.Log("HSessionData：" + ex.ToString());
                    }
                    conn.Close();
                }
            }
            catch (Exception ex)
            {
                // The outer catch covers failures outside the query itself, such as opening the
                // connection or taking the lock; they are logged and the empty list is returned.
                LogHelper.Log("HSessionData：" + ex.ToString());
            }
            finally
            {
                //释放读锁
                qMBZwWSU34c.ExitReadLock();
            }
            // Reached both on success and after any logged failure.
            return list;
        }

        /// <summary>
        /// 批量插入会话
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public Boolean AddHSessionList(List<HSessionItem> list)
        {
            // flag becomes true only after the transaction commits; every earlier exit returns
            // false.
            bool flag = false;
            // A null or empty list is not treated as an error: nothing is written, no lock is
            // taken, and false is returned.
            if (list == null || list.Count == 0)
                return flag;
            if (string.IsNullOrEmpty(_ConnectionString))
            {
                LogHelper.Log("HSessionData：_ConnectionString连接为空");
                return flag;
            }
            // The write lock is taken before the try, so the outer finally only runs once the lock
            // is held; while it is held, GetHistorySessions cannot read.
            qMBZwWSU34c.EnterWriteLock();
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(_ConnectionString))
                {
                    conn.Open();
                    // All rows go into one transaction, so either every item in the list is stored
                    // or, on any failure, none are.
                    using (SQLiteTransaction trans = conn.BeginTransaction())
                    {
                        try
                        {
                            // The command is bound to the same connection that owns the
                            // transaction.
                            using (SQLiteCommand cmd = new SQLiteCommand(conn))
                            {

                                string strSql = "";
                                // "replace into" makes a row that collides with an existing one on
                                // a unique or primary key replace that row instead of failing, so
                                // writing the same session again overwrites it rather than
                                // aborting the batch. The parameter names here must match the keys
                                // added to pValues below.
                                strSql = @"replace into main.HistorySession (
                                            SessionId,VisitorId,VisitorName,SessionStartTime,AccessWay ,LeaveTime,
                                            FirstVisitTime,LastVisitTime,VisitTimes,VisitPages,OS,Resolution,ScreenBitDepth,TimeZone,Lng,
                                            Browser,UserAgent,IP,IPLocation,IPExplain,InviteTimes,RefuseTimes,Initiator,Receiver,SiteName,PageUrl,
                                            PageTitle,PageRefer,SearchKey,ChatPage,ChatPageTitle,InviteOperators,FirstInviteOperator,ChatOperators,FirstChatOperator,
                                            ChatBeginType,ChatEndType,MemberId,MemberName,MemberInfo,Other,Geographic,TrackContent,CurrentVisitPages,ChatMsgs,ScoreMsgs,
                                            ScoreRemark,ExplainMsgs,ChaSpan,ChatEndTime,AccessTime,ResponseTime,AvgTime,VCount,OCount,SessionType,EvaluateId,
                                            EvaluateRemark,Tags,LastGroupId,ChatStartTime,CustomId,LastOperator,RobotChated,FirstReceptionDispatch,StayTime,VisitWay,
                                            PageUrlDomain,PageReferDomain,ChatPageDomain,AppId,AppType,AppName,OpenId,Sex,Country,Province,City,Avatar,
                                            Nickname,AppKind,Scored,OScored,FirstChatOID,FirstChatGID,ReferType,chatoperatorids,inviteoperatorids,Scene,IPv6,Winfoid,Awake,xst,deviceid
                                            ) values(@SessionId,
                                                @VisitorId,@VisitorName,@SessionStartTime,@AccessWay,@LeaveTime,@FirstVisitTime,@LastVisitTime,@VisitTimes,@VisitPages,
                                              @OS,@Resolution,@ScreenBitDepth,@TimeZone,@Lng,@Browser,@UserAgent,@IP,@IPLocation,@IPExplain,@InviteTimes,@RefuseTimes,@Initiator,@Receiver,
                                              @SiteName,@PageUrl,@PageTitle,@PageRefer,@SearchKey,@ChatPage,@ChatPageTitle,@InviteOperators,@FirstInviteOperator,@ChatOperators,@FirstChatOperator,@ChatBeginType,@ChatEndType,@MemberId,
                                              @MemberName,@MemberInfo,@Other,@Geographic,@TrackContent,@CurrentVisitPages,@ChatMsgs,@ScoreMsgs,@ScoreRemark,@ExplainMsgs,@ChaSpan,@ChatEndTime,@AccessTime,@ResponseTime,@AvgTime,@VCount,@OCount,@SessionType,
                                              @EvaluateId,@EvaluateRemark,@Tags,@LastGroupId,@ChatStartTime,@CustomId,@LastOperator,@RobotChated,@FirstReceptionDispatch,@StayTime,@VisitWay,@PageUrlDomain,@PageReferDomain,@ChatPageDomain,@AppId,@AppType,
                                              @AppName,@OpenId,@Sex,@Country,@Province,@City,@Avatar,@Nickname,@AppKind,@Scored,@OScored,@FirstChatOID,@FirstChatGID,@ReferType,@chatoperatorids,@inviteoperatorids,@Scene,@IPv6,@Winfoid,@Awake,@xst,@deviceid
                                            )";
                                SQLiteHelper helper = new SQLiteHelper(cmd);
                                // One parameter dictionary is reused for every item and cleared at
                                // the start of each pass, so no value carries over from the
                                // previous session.
                                Dictionary<string, object> pValues = new Dictionary<string, object>();
                                // One statement runs per item inside the transaction: a list of 3
                                // sessions gives 3 replace statements and a single commit.
                                foreach (HSessionItem item in list)
                                {
                                    pValues.Clear();
                                    pValues.Add("SessionId", item.sessionid);
                                    pValues.Add("VisitorId", item.visitorid);
                                    pValues.Add("VisitorName", item.visitorname);
                                    // SessionStartTime is written here although GetHistorySessions
                                    // does not select it; it is the column those reads sort by.
                                    pValues.Add("SessionStartTime", item.sessionstarttime);
                                    pValues.Add("AccessWay", item.accessway);
                                    pValues.Add("LeaveTime", item.leavetime);
                                    pValues.Add("FirstVisitTime", item.firstvisittime);
                                    pValues.Add("LastVisitTime", item.lastvisittime);
                                    pValues.Add("VisitTimes", item.visittimes);
                                    pValues.Add("VisitPages", item.visitpages);

                                    pValues.Add("OS", item.os);
                                    pValues.Add("Resolution", item.resolution);
                                    pValues.Add("ScreenBitDepth", item.screenbitdepth);
                                    pValues.Add("TimeZone", item.timezone);
                                    pValues.Add("Lng", item.lng);
                                    pValues.Add("Browser", item.browser);
                                    pValues.Add("UserAgent", item.useragent);
                                    pValues.Add("IP", item.ip);
                                    pValues.Add("IPLocation", item.iplocation);

                                    pValues.Add("IPExplain", item.ipexplain);
                                    pValues.Add("InviteTimes", item.invitetimes);
                                    pValues.Add("RefuseTimes", item.refusetimes);
                                    pValues.Add("Initiator", item.initiator);
                                    pValues.Add("Receiver", item.receiver);
                                    pValues.Add("SiteName", item.sitename);
                                    pValues.Add("PageUrl", item.pageurl);
                                    pValues.Add("PageTitle", item.pagetitle);
                                    pValues.Add("PageRefer", item.pagerefer);

                                    pValues.Add("SearchKey", item.searchkey);
                                    pValues.Add("ChatPage", item.chatpage);
                                    pValues.Add("ChatPageTitle", item.chatpagetitle);
                                    pValues.Add("InviteOperators", item.inviteoperators);
                                    pValues.Add("FirstInviteOperator", item.firstinviteoperator);
                                    pValues.Add("ChatOperators", item.chatoperators);
                                    pValues.Add("FirstChatOperator", item.firstchatoperator);
                                    pValues.Add("ChatBeginType", item.chatbegintype);

                                    pValues.Add("ChatEndType", item.chatendtype);
                                    pValues.Add("MemberId", item.memberid);
                                    pValues.Add("MemberName", item.membername);
                                    pValues.Add("MemberInfo", item.memberinfo);
                                    pValues.Add("Other", item.other);
                                    pValues.Add("Geographic", item.geographic);
                                    pValues.Add("TrackContent", item.trackcontent);
                                    pValues.Add("CurrentVisitPages", item.currentvisitpages);
                                    pValues.Add("ChatMsgs", item.chatmsgs);
                                    pValues.Add("ScoreMsgs", item.scoremsgs);
                                    pValues.Add("ScoreRemark", item.scoreremark);

                                    pValues.Add("ExplainMsgs", item.explainmsgs);
                                    pValues.Add("ChaSpan", item.chaspan);
                                    pValues.Add("ChatEndTime", item.chatendtime);
                                    pValues.Add("AccessTime", item.accesstime);
                                    pValues.Add("ResponseTime", item.responsetime);
                                    pValues.Add("AvgTime", item.avgtime);
                                    pValues.Add("VCount", item.vcount);
                                    pValues.Add("OCount", item.ocount);
                                    pValues.Add("SessionType", item.sessiontype);
                                    pValues.Add("EvaluateId", item.evaluateid);
                                    pValues.Add("EvaluateRemark", item.evaluateremark);
                                    pValues.Add("Tags", item.tags);
                                    pValues.Add("LastGroupId", item.lastgroupid);
                                    pValues.Add("ChatStartTime", item.chatstarttime);
                                    pValues.Add("CustomId", item.customid);
                                    pValues.Add("LastOperator", item.lastoperator);
                                    pValues.Add("RobotChated", item.robotchated);
                                    // FirstReceptionDispatch is stored as 0 for every item,
                                    // whatever the item holds.
                                    pValues.Add("FirstReceptionDispatch", 0);
                                    // The item's stayspan value goes into the StayTime column.
                                    pValues.Add("StayTime", item.stayspan);
                                    pValues.Add("VisitWay", item.visitway);
                                    pValues.Add("PageUrlDomain", item.pageurldomain);
                                    pValues.Add("PageReferDomain", item.pagereferdomain);
                                    pValues.Add("ChatPageDomain", item.chatpagedomain);
                                    pValues.Add("AppId", item.appid);
                                    pValues.Add("AppType", item.apptype);
                                    pValues.Add("AppName", item.appname);
                                    pValues.Add("OpenId", item.openid);
                                    pValues.Add("Sex", item.sex);
                                    pValues.Add("Country", item.country);
                                    pValues.Add("Province", item.province);
                                    pValues.Add("City", item.city);
                                    pValues.Add("Avatar", item.avatar);
                                    pValues.Add("Nickname", item.nickname);
                                    pValues.Add("AppKind", item.appkind);
                                    pValues.Add("Scored", item.scored);
                                    pValues.Add("OScored", item.oscored);
                                    pValues.Add("FirstChatOID", item.firstchatoid);
                                    pValues.Add("FirstChatGID", item.firstchatgid);

                                    pValues.Add("ReferType", item.refertype);
                                    pValues.Add("chatoperatorids", item.chatoperatorids);
                                    pValues.Add("inviteoperatorids", item.inviteoperatorids);
                                    pValues.Add("Scene", item.scene);
                                    pValues.Add("IPv6", item.ipv6);

                                    pValues.Add("Winfoid", item.winfoid);
                                    pValues.Add("Awake", item.awake);
                                    pValues.Add("xst", item.xst);
                                    pValues.Add("deviceid", item.deviceid);

                                    // If any row fails, the exception leaves the loop, and the
                                    // rows already written in this transaction are rolled back
                                    // below.
                                    helper.Execute(strSql, pValues);
                                }
                            }
                            // The commit happens only after every item has been executed without
                            // error.
                            trans.Commit();
                            flag = true;

                        }
                        catch (Exception)
                        {
                            // On failure the transaction is rolled back and the exception
                            // rethrown, so the outer catch logs it and the method returns false.
                            flag = false;
                            trans.Rollback();
                            throw;
                        }
                        finally
                        {
                            // This finally releases the transaction, the connection and the write
                            // lock, whether the batch committed or failed.
                            trans.Dispose();
                            if (conn.State == ConnectionState.Open) conn.Close();
                            // On this path the write lock is released here, so the outer finally
                            // finds it no longer held and does not release it a second time.
                            qMBZwWSU34c.ExitWriteLock();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs failures from opening, writing or rolling back; the exception is not passed
                // on, and false is returned.
                LogHelper.Log("历史会话：" + ex.ToString());
            }
            finally
            {
                // Releases the lock only when the inner finally was never reached, for example
                // when opening the connection or starting the transaction throws, so the lock is
                // not left held in that case.
                if (qMBZwWSU34c.IsWriteLockHeld) qMBZwWSU34c.ExitWriteLock();
            }
            // True only when the whole list was committed.
            return flag;
        }

    }

}
