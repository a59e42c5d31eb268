/*
 * Two frmMain helpers run on thread-pool tasks. One sends a session's rating and remark to the
 * server's session endpoint, and the other asks that endpoint for a visitor's block status. Both
 * build the same URL from Config.ServerURL and Config.AccountID and send their parameters through
 * RequestCommon.HttpGetData. Each treats a non-empty reply whose resultcode makes
 * CheckData.Check_Bool return false as success, then writes the returned or submitted values into
 * a SessionCacheManager entry. Any UI work is posted back through BeginInvoke, and only while the
 * form handle exists and the form is not disposed.
 */
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Management;
using System.Windows.Forms;
using ThoughtWorks.QRCode.Codec;
using System.Web;
using WCClient.Code.Data;
using System.Threading.Tasks;
using WCClient.Code.Models;
using WCClient.Code;
using WCClient.Code.Data.History;
using WCClient.Code.Common;


namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 向服务端提交会话评价和备注,成功后更新本地缓存并刷新页面
        /// </summary>
        /// <param name="session">会话</param>
        /// <param name="evaluateid">评价ID</param>
        /// <param name="evaluate">评价内容</param>
        /// <param name="remark">备注</param>
        private Task DoUpdateCache(SessionItem session, int evaluateid, string evaluate, string remark)
        {
            // Returns the running task, so a caller can await the upload and the queuing of the
            // page refresh.
            return Task.Run(() =>
            {
                bool success = false;

                // Appending the current tick count makes each request URL differ from the previous
                // one.
                string url = WCClient.Code.Config.ServerURL + "svr/session.json?accountid=" + WCClient.Code.Config.AccountID + "&v=" + DateTime.Now.Ticks;

                Dictionary<string, string> param = new Dictionary<string, string>();

                param.Add("sessionid", session.sessionid.ToString());
                param.Add("visitorid", session.visitorid);
                param.Add("evaluateid", evaluateid.ToString());
                // Only the values sent to the server are URL-encoded; the caches below receive the
                // raw remark text.
                param.Add("evaluate", HttpUtility.UrlEncode(evaluate));
                param.Add("remark", HttpUtility.UrlEncode(remark));

                string jsonstr = WCClient.Code.RequestCommon.HttpGetData(url, "GET", param);

                // An empty reply skips parsing and leaves success false, so no store is updated
                // and the page is not refreshed.
                if (String.Compare("", jsonstr) != 0)
                {
                    JObject jsonObj = JsonConvert.DeserializeObject(jsonstr) as JObject;

                    if (!CheckData.Check_Bool(jsonObj["resultcode"]))
                    {
                        success = true;
                        // Only evaluateid and remark are merged into the cached item, under a key
                        // made of "sessionitem" followed by the session id.
                        SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>()
                        {
                            { "evaluateid", evaluateid},
                            { "remark", remark},
                        }, "sessionitem" + session?.sessionid ?? "");
                        // The HSessionData row whose sessionid matches gets the same two columns,
                        // and then so does the TmpData row for this session.
                        new HSessionData().UpdateColumns(new Dictionary<string, object>()
                        {
                            { "sessionid", session.sessionid}
                        }, new Dictionary<string, object>()
                        {
                            { "evaluateid", evaluateid},
                            { "remark", remark},
                        });
                        new TmpData().UpdateColumns(session.sessionid, new Dictionary<string, object>()
                        {
                            { "evaluateid", evaluateid},
                            { "remark", remark},
                        });
                    }
                }

                // This lambda is built on the worker thread but runs on the form's thread through
                // BeginInvoke, where it reads back the cache entry just written.
                Action action = () =>
                {
                    if (success)
                    {
                        var directSession = SessionCacheManager.GetCacheModel<SessionItem>("sessionitem" + session?.sessionid ?? "", "");
                        var browser = Chromium.Browser;

                        // The cached item is serialised to compact JSON and injected into the
                        // "main" frame, whose setEvaluate and setVisitorRemark functions receive
                        // its evaluate and remark fields.
                        browser.GetFrame("main").ExecuteJavaScript(string.Format(@"var sessionItem ={0};
setEvaluate(sessionItem.evaluate);
setVisitorRemark(sessionItem.remark);
", JsonConvert.SerializeObject(directSession, Newtonsoft.Json.Formatting.None), ""));
                    }
                };
                // If the handle is not yet created or the form is disposed, nothing is posted, and
                // the page keeps its old values even though the stores were updated.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(action);
                }
            });
        }

        /// <summary>
        /// 查询访客封禁状态并更新缓存
        /// </summary>
        /// <param name="session"></param>
        private void DoBlockVisitorSWitch(SessionItem session)
        {
            // The task is not returned, so callers cannot wait for the status query to finish.
            Task.Run(() =>
            {
  
                bool success = false;

                string url = WCClient.Code.Config.ServerURL + "svr/session.json?accountid=" + WCClient.Code.Config.AccountID + "&v=" + DateTime.Now.Ticks;

                Dictionary<string, string> param = new Dictionary<string, string>();
 
                param.Add("sessionid", session.sessionid.ToString());
                param.Add("visitorid", session.visitorid);
                param.Add("visitorname", session.visitorname);
                // The op value "status" sets this request apart from the rating request, which
                // sends no op parameter.
                param.Add("op", "status");

                string jsonstr = WCClient.Code.RequestCommon.HttpGetData(url, "GET", param);
                if (String.Compare("", jsonstr) != 0)
                {
                    JObject jsonObj = JsonConvert.DeserializeObject(jsonstr) as JObject;
                    if (!CheckData.Check_Bool(jsonObj["resultcode"]))
                    {
                        success = true;
                        // The block data is read from the reply's info node. When that node is
                        // missing, the call still counts as success, but the cache is left
                        // unchanged.
                        var block = jsonObj["info"];
                        BlockStatusMsg blockStatus = null;
                        if (block != null)
                        {
                            blockStatus = JsonConvert.DeserializeObject<BlockStatusMsg>(block.ToString());
                        }

                        if (blockStatus != null)
                        {
                            // This entry's key is "sessionitem" followed by the visitor id, and it
                            // receives the block flag and the expiry time.
                            SessionCacheManager.UpdateCacheModel<SessionItem>(new Dictionary<string, object>()
                            {
                                { "visitorblock", blockStatus.block},
                                { "visitorexpiretime", blockStatus.expiretime},
                            }, "sessionitem" + session.visitorid + "");
                        }
                    }
                }

                Action action = () =>
                {
                    // Only failure gives UI feedback: an empty reply or a failing resultcode shows
                    // an error message box.
                    if (!success)
                    {
                        MessageBox.Show("请求遇到错误");
                    }
                };
                // When the form has no handle or is disposed, even the failure message is dropped.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(action);
                }

            });
        }
    }
}
