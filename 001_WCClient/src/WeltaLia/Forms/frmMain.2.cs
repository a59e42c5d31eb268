/*
 * Chooses a visitor's session on a background thread. It reads the cached session and posts its
 * fields to the chooseSession endpoint, then parses the JSON reply. If the form still has a live
 * handle, the rest moves to the UI thread. There, when the reply set the success flag, a second
 * post to the robot endpoint is built and queued to the thread pool. Exceptions at each stage are
 * logged rather than thrown.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using WeltaLia.Code;
using WeltaLia.Code.Common;
using WeltaLia.Code.Models;

namespace WeltaLia.Forms
{
    public partial class frmMain
    {
        /// <summary>
        /// 选择新的会话
        /// </summary>
        /// <param name="visitorid"></param>
        /// <param name="tagid"></param>
        /// <param name="tagact"></param>
        /// <param name="column"></param>
        /// <param name="value"></param>
        public void ChooseSession(string visitorid, int tagid, string tagact, string column, string value)
        {
            // ChooseSession returns at once and reports no result to its caller; all work runs on
            // this thread.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The cache key joins MsgType.NotesType, visitorid and "_tmp"; if no session
                    // is cached, nothing is posted.
                    SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>($"{MsgType.NotesType}_{visitorid}_tmp", "");
                    if (currentsession == null) return;

                    Dictionary<string, string> para = new Dictionary<string, string>();
                    para.Add("sessionid", currentsession.sessionid.ToString());
                    para.Add("visitorid", currentsession.visitorid);
                    para.Add("col", column);
                    // Only the value field is URL-encoded; the other fields are added as they are.
                    para.Add("value", HttpUtility.UrlEncode(value));
                    para.Add("visitorname", currentsession.visitorname);
                    // tagact and tagid travel together: when tagact is null or empty, tagid is
                    // left out even if nonzero.
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        para.Add("tagact", tagact);
                        para.Add("tagid", tagid.ToString());
                    }
                    int channel = AppGlobal.AccesswayToChannel(currentsession.accessway);
                    para.Add("appid", currentsession.appid);
                    para.Add("openid", currentsession.openid);
                    para.Add("appname", currentsession.appname);
                    para.Add("province", currentsession.province);
                    para.Add("city", currentsession.city);
                    para.Add("nickname", currentsession.nickname);
                    para.Add("sex", currentsession.sex.ToString());
                    para.Add("channel", channel.ToString());

                    // DateTime.Now.Ticks gives each request a distinct URL.
                    var url16 = Config.ServerURL + "/inf/chart/session/chooseSession.ashx?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                    var req = RequestCommon.HttpGetData(url16, "post", para);
                    bool success = false;
                    CustomItem baseinfo = null;
                    // A reply that exactly equals this text skips parsing and leaves success
                    // false; any other reply is parsed as JSON, and a parse failure is caught and
                    // logged below.
                    if (string.Compare("权限验证失败", req) != 0)
                    {
                        var result = JsonConvert.DeserializeObject(req) as JObject;
                        if (!CheckData.Check_Bool(result["success"]))
                        {
                            // If the reply has no data object, this lookup throws and the outer
                            // catch logs it.
                            if (result["data"]["baseinfo"] != null)
                                baseinfo = JsonConvert.DeserializeObject<CustomItem>(result["data"]["baseinfo"].ToString());
                            success = true;
                        }
                    }

                    // BeginInvoke on a form without a handle, or one already disposed, would
                    // throw, so in that case the follow-up post is skipped.
                    if (this.IsHandleCreated && !this.IsDisposed)
                    {
                        // BeginInvoke does not wait; the lambda runs later on the UI thread.
                        this.BeginInvoke(new Action(() =>
                        {
                            //在线问一问触发
                            if (success)
                            {
                                // A non-empty cached value under "sendate_" + visitorid takes
                                // precedence over the session's own sendate.
                                var sendresult = currentsession.sendate;
                                var cachedate = SessionCacheManager.GetCacheModel<string>("sendate_" + visitorid, "");
                                if (cachedate != null && cachedate.Length > 0)
                                    sendresult = cachedate;

                                var url12 = Config.ServerURL + "/inf/ai/req/robotreq.ashx";
                                Dictionary<string, string> para12 = new Dictionary<string, string>();
                                para12.Add("visitorid", currentsession.visitorid);
                                para12.Add("appid", currentsession.appid);
                                para12.Add("accountid", Config.AccountID);
                                para12.Add("active", actstr);
                                para12.Add("sendate", sendresult);
                                para12.Add("accesstype", currentsession.accesstype.ToString());
                                // accesskey is sent only when it is non-empty.
                                if (!string.IsNullOrEmpty(currentsession.accesskey))
                                    para12.Add("accesskey", currentsession.accesskey);
                                // The post is queued to the thread pool so the UI thread does not
                                // wait for it.
                                ThreadPool.QueueUserWorkItem(_ =>
                                {
                                    try
                                    {
                                        // The response is discarded; a failure is only logged.
                                        var req12 = RequestCommon.HttpGetData(url12, "post", para12);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogHelper.Log("选择会话接口   ====" + ex.ToString());
                                    }
                                });
                            }
                        }));
                    }
                }
                catch (Exception ex)
                {
                    // This catches errors from the cache read, the first post and the reply
                    // parsing, and logs them with the same prefix as the inner catch.
                    LogHelper.Log("选择会话接口   ====" + ex.ToString());
                }
            });
            // As a background thread, it does not keep the process alive when the app exits.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
