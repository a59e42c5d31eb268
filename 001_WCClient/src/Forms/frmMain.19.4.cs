/*
 * Sends one visitor field change to the server on a background thread and, once the reply is
 * accepted, pushes name and tag changes to the visitor's channel on the UI thread. The session is
 * read from the cache under a key built from the visitor id. The request carries that session's
 * fields plus the changed column and value. When the reply holds a visitor object, its name, group
 * and tags are what get synchronized. Errors on the worker thread are only logged.
 */
using Newtonsoft.Json.Linq;
using WCClient.Code;
using WCClient.Code.Models;
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using System.Threading;
using Net.HtmlUI;
using WCClient.Code.Common;
using Newtonsoft.Json;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        private void UpdateVisitorInfo(string visitorid, string column, string value, string tagact, int tagid)
        {
            // A background thread keeps the HTTP call off the UI thread and does not keep the
            // process alive at exit.
            new Thread(() =>
            {
                try
                {
                    SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>("CurrentSession_" + visitorid + "_messages", "");
                    // Without a cached session nothing is sent and nothing is logged.
                    if (currentsession == null) return;
                    Dictionary<string, string> dic = new Dictionary<string, string>();
                    dic.Add("uniqueid", currentsession.sessionid.ToString());
                    dic.Add("visitorid", currentsession.visitorid);
                    dic.Add("column", column);
                    // Only the value is URL-encoded; all other fields are passed as they are.
                    dic.Add("value", HttpUtility.UrlEncode(value));
                    dic.Add("visitorname", currentsession.visitorname);
                    // The tag action and tag id are sent together, and only when tagact is
                    // non-empty; otherwise tagid is ignored.
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        dic.Add("tagact", tagact);
                        dic.Add("tagid", tagid.ToString());
                    }
                    int channel = AppGlobal.AccesswayToChannel(currentsession.accessway);
                    dic.Add("appid", currentsession.appid);
                    dic.Add("openid", currentsession.openid);
                    dic.Add("appname", currentsession.appname);
                    dic.Add("province", currentsession.province);
                    dic.Add("city", currentsession.city);
                    dic.Add("nickname", currentsession.nickname);
                    dic.Add("sex", currentsession.sex.ToString());
                    dic.Add("channel", channel.ToString());

                    // Adding the current tick count makes every request URL different.
                    string url = Config.ServerURL + "/GetAPI.aspx?method=getvisitorinfo&custom=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                    string result = RequestCommon.HttpGetData(url, "getvisitorinfo", dic);
                    bool success = false;
                    JObject o = null;
                    CustomItem baseinfo = null;
                    // An empty reply leaves success false, so the UI step does nothing.
                    if (string.Compare("", result) != 0)
                    {
                        o = JsonConvert.DeserializeObject(result) as JObject;
                        if (!CheckData.Check_Bool(o["result"]))
                        {
                            // Without a visitor object in the reply, the call still counts as a
                            // success, but baseinfo stays null.
                            if (o["data"]["visitor"] != null)
                            {
                                baseinfo = JsonConvert.DeserializeObject<CustomItem>(o["data"]["visitor"].ToString());
                            }
                            success = true;
                        }
                    }
                    // BeginInvoke needs a live window handle, so the UI step is skipped once the
                    // form is closed or not yet created.
                    if (!this.IsHandleCreated || this.IsDisposed) return;
                    this.BeginInvoke(new Action(() =>
                    {
                        if (!success) return;
                        // Only access ways 3, 4, 6 and 7 are synchronized.
                        if (currentsession.accessway == 3 || currentsession.accessway == 4 || currentsession.accessway == 6 || currentsession.accessway == 7)
                        {
                            if (baseinfo != null)
                            {
                                // With server data, name edits, tag actions and the tags column
                                // all send the server's name, group and tags.
                                if (string.Compare(column, "name") == 0 || !string.IsNullOrEmpty(tagact) || string.Compare(column, "tags") == 0)
                                {
                                    SynchCommonData.SynchVisitorRemarkName(currentsession.accessway, currentsession.appid, currentsession.openid, baseinfo.name, baseinfo.groupid.ToString(), baseinfo.tags);
                                }
                            }
                            else if (string.Compare(column, "name") == 0)
                            {
                                // Without server data, only a name edit is pushed, using the local
                                // value with no group or tags.
                                SynchCommonData.SynchVisitorRemarkName(currentsession.accessway, currentsession.appid, currentsession.openid, value, null, null);
                            }
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // Exceptions thrown later inside the BeginInvoke delegate run on the UI thread
                    // and are not caught here.
                    LogHelper.Log("UpdateVisitorInfo error:" + ex.ToString());
                }
            }) { IsBackground = true }.Start();
        }
    }
}
