/*
 * Sends a visitor's tag or field change to the server's "checkvisitortag" action on a background
 * thread, adding details from the visitor's cached chat session. When the server accepts it, the
 * follow-up runs on the UI thread: for accessway values 3, 4, 6 or 7 it passes the remark name,
 * group and tags to SynchCommonData.SynchVisitorRemarkName. The worker thread and the invoked
 * delegate share the session, the success flag and the parsed baseinfo through the closure.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.Common;
using Newtonsoft.Json.Linq;
using System.Web;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {

        #region 检测客户标签
        /// <summary>
        /// 检测客户标签
        /// </summary>
        public void VisitorTag(string visitorid, int tagid, string tagact, string value, string column)
        {
            // The request runs on its own thread so the form is not blocked; any exception inside
            // is logged by the catch below and does not escape the thread.
            new Thread(() =>
            {
                try
                {
                    // The cache key is built from the visitor id, e.g. "v1" gives
                    // "session_v1_item"; with no cached session nothing is sent.
                    SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid + "_item", "");

                    if (currentsession == null)
                    {
                        return;
                    }

                    Dictionary<string, string> parameters = new Dictionary<string, string>();
                    //会话号
                    parameters.Add("sessionid", currentsession.sessionid.ToString());
                    //客户号
                    parameters.Add("visitorid", currentsession.visitorid);
                    parameters.Add("column", column);
                    // Only value is URL-encoded; every other parameter is added as it stands.
                    parameters.Add("value", HttpUtility.UrlEncode(value));
                    //客户昵称
                    parameters.Add("visitorname", currentsession.visitorname);

                    // tagid goes out only with a non-empty tagact; an empty tagact also makes the
                    // later sync use baseinfo whatever the column is.
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        parameters.Add("tagact", tagact);
                        parameters.Add("tagid", tagid.ToString());
                    }

                    int channel = AppGlobal.AccesswayToChannel(currentsession.accessway);

                    //微信公众号
                    parameters.Add("appid", currentsession.appid);

                    //微信客户号
                    parameters.Add("openid", currentsession.openid);

                    //微信公众号昵称
                    parameters.Add("appname", currentsession.appname);

                    //客户省份
                    parameters.Add("province", currentsession.province);

                    //客户城市
                    parameters.Add("city", currentsession.city);

                    //客户昵称
                    parameters.Add("nickname", currentsession.nickname);

                    //客户性别
                    parameters.Add("sex", currentsession.sex.ToString());

                    //接入通道
                    parameters.Add("channel", channel.ToString());

                    // DateTime.Now.Ticks makes each request URL differ from the last.
                    string url = Config.ServerURL + "?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;

                    var result = RequestCommon.HttpGetData(url, "checkvisitortag", parameters);

                    bool success = false;
                    JObject _json = null;
                    CustomItem baseinfo = null;

                    // A reply exactly equal to "MSG200" is not parsed and leaves success false;
                    // any other reply is parsed as JSON and succeeds when Check_Bool on its
                    // comment field returns false, with baseinfo read only if data.baseinfo is
                    // present.
                    if (string.Compare("MSG200", result) != 0)
                    {
                        _json = Newtonsoft.Json.JsonConvert.DeserializeObject(result) as JObject;

                        if (!CheckData.Check_Bool(_json["comment"]))
                        {
                            if (_json["data"]["baseinfo"] != null)
                            {
                                baseinfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CustomItem>(_json["data"]["baseinfo"].ToString());
                            }

                            success = true;
                        }
                    }

                    // BeginInvoke needs a live window handle, so a form that is closed or not yet
                    // shown gets no follow-up.
                    if (!this.IsHandleCreated || this.IsDisposed)
                    {
                        return;
                    }

                    this.BeginInvoke(new System.Action(() =>
                    {
                        if (!success)
                        {
                            return;
                        }

                        int accessway = currentsession.accessway;

                        // Sessions with any other accessway stop here and nothing is synced.
                        if (accessway != 3 && accessway != 4 && accessway != 6 && accessway != 7)
                        {
                            return;
                        }

                        //检查数据库内容是否更新,更新信息
                        if (baseinfo != null)
                        {
                            // With baseinfo, the server's name, groupid and tags are synced when
                            // the column is remark or tags, or when no tagact was sent.
                            if (string.Compare(column, "remark") == 0 || string.IsNullOrEmpty(tagact) || string.Compare(column, "tags") == 0)
                            {
                                SynchCommonData.SynchVisitorRemarkName(accessway, currentsession.appid, currentsession.openid, baseinfo.name, baseinfo.groupid.ToString(), baseinfo.tags);
                            }
                        }
                        else if (string.Compare(column, "remark") == 0)
                        {
                            // Without baseinfo only a remark change is synced, using the value
                            // that was sent as the name and no group or tags.
                            SynchCommonData.SynchVisitorRemarkName(accessway, currentsession.appid, currentsession.openid, value, null, null);
                        }
                    }));

                }
                catch (Exception ex)
                {
                    LogHelper.Log("检测客户标签：" + ex.ToString());
                }
            }).Start();

        }
        #endregion

    }
}
