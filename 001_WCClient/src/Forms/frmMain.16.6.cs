/*
 * Sends a change to one of the current visitor's fields or tags to the server on a background
 * thread. The worker reads the visitor's session from the cache and sends the session details plus
 * the change through RequestCommon.HttpGetData. It then parses the JSON reply. Any remark name and
 * tag group from the reply go back to the UI thread through BeginInvoke, which passes them to
 * SynchCommonData for certain access ways.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Web;
using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{

    public partial class frmMain : Formium
    {
        /// <summary>
        /// tid becomes the tag id, and column doubles as the tag action, so a non-empty column
        /// always sends the tag fields.
        /// </summary>
        public void FriendOperate(int tid,string column,string value)
        {
            int tagid = tid;
            string tagact = column;
            Thread thread = new Thread(() =>
            {
                try
                {
                    // Without a cached session for this visitor, nothing is sent and no sync
                    // happens.
                    SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>("session-" + visitorid + "-cache", "");
                    if (currentsession == null)
                        return;
                    Dictionary<string, string> nvc = new Dictionary<string, string>();
                    nvc.Add("sessionid", currentsession.sessionid.ToString());
                    nvc.Add("visitorid", currentsession.visitorid);
                    nvc.Add("column", column);
                    // Only the value is URL-encoded here; the other fields are passed as they are.
                    nvc.Add("value", HttpUtility.UrlEncode(value));
                    nvc.Add("visitorname", currentsession.visitorname);
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        nvc.Add("tagact", tagact);
                        nvc.Add("tagid", tagid.ToString());
                    }
                    int ch = AppGlobal.AccesswayToChannel(currentsession.accessway);
                    nvc.Add("appid", currentsession.appid);
                    nvc.Add("openid", currentsession.openid);
                    nvc.Add("appname", currentsession.appname);
                    nvc.Add("province", currentsession.province);
                    nvc.Add("city", currentsession.city);
                    nvc.Add("nickname", currentsession.nickname);
                    nvc.Add("sex", currentsession.sex.ToString());
                    nvc.Add("channel", ch.ToString());
                    // The v parameter carries the current tick count, so each request URL differs.
                    string url = Config.ServerURL + "ServiceHandler/OnlineHandler.ashx?requstfrom=web&e=2&accountid=" + Config.AccountID + "&v=" + DateTime.Now.Ticks;
                    string tmp = RequestCommon.HttpGetData(url, Config.ServerDomain, nvc);

                    bool success = false;
                    JObject jo = null;
                    CustomItem baseinfo = null;
                    // A reply of "error" skips parsing and leaves success false.
                    if (string.Compare("error", tmp) != 0)
                    {
                        jo = JsonConvert.DeserializeObject(tmp) as JObject;
                        // Success depends only on r; tags_group is optional, and baseinfo stays
                        // null without it.
                        if (CheckData.Check_Bool(jo["r"]))
                        {
                            if (jo["data"]["tags_group"] != null)
                                baseinfo = JsonConvert.DeserializeObject<CustomItem>(jo["data"]["tags_group"].ToString());
                            success = true;
                        }
                    }

                    // The form may close while the request runs, and BeginInvoke needs a live
                    // handle.
                    if (!this.IsHandleCreated || this.IsDisposed)
                        return;
                    this.BeginInvoke(new Action(() =>
                    {
                        if (!success) return;
                        int accessway = currentsession.accessway;
                        // Only access ways 3, 4, 6 and 7 are synced; the rest stop here.
                        if (accessway != 3 && accessway != 4 && accessway != 6 && accessway != 7)
                            return;
                        if (baseinfo != null)
                        {
                            // Server data wins when present: the name, group id and tags come from
                            // the reply.
                            if (column == "备注名" || string.IsNullOrEmpty(tagact) || column == "fixedtag")
                                SynchCommonData.SynchVisitorRemarkName(accessway, currentsession.appid, currentsession.openid, baseinfo.name, baseinfo.groupid.ToString(), baseinfo.tags);
                        }
                        else if (column == "备注名")
                        {
                            // With no tags_group, a remark-name change syncs the local value with
                            // no group or tags.
                            SynchCommonData.SynchVisitorRemarkName(accessway, currentsession.appid, currentsession.openid, value, null, null);
                        }
                    }));
                }
                catch (Exception e)
                {
                    // Errors in the worker are logged and swallowed; the BeginInvoke delegate runs
                    // later on the UI thread, outside this catch.
                    LogHelper.Log("Exception[frmMain.FriendOperate]:" + e.ToString());
                }
            });
            // A background thread does not keep the process alive on exit.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
