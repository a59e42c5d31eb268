/*
 * Looks up a visitor's custom profile on the server and then syncs the remark name, group and tags
 * for certain access channels. The caller passes the visitor id, a column code with its value, and
 * an optional tag action. The method finds the cached session for that visitor, sends its fields
 * with those arguments as a GET request on a worker thread, and parses the JSON reply. It then
 * returns to the UI thread to pick one of two sync calls, depending on whether the server sent a
 * custom record.
 */
using Net.HtmlUI;
using WCClient.Code;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using WCClient.Code.Common;
using WCClient.Code.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using WCClient.Properties;
using WCClient.Forms.UIControl;
using Net.HtmlUI.Events;
using static System.Net.WebRequestMethods;
using System.Net.Sockets;
using System.Windows.Forms.VisualStyles;
using System.Security.Policy;
using System.Timers;
using Timer = System.Threading.Timer;
using ThoughtWorks.QRCode.Codec;
using WCClient.Code.HJClient;
using System.Data.SQLite;
using WCClient.Code.DbHelperSQLite;
using System.Xml.Serialization;
using static WCClient.Code.Models.qrcodeParam;

namespace WCClient.Forms
{
    public class frmMain : Formium
    {
        /// <summary>
        /// 获取访客信息
        /// </summary>
        public void GetVisitorBaseInfo(string visitorid, string column, string value, string tagact, long tagid)
        {
            // The request runs on its own thread, so the caller returns at once and the form stays
            // responsive; any exception inside is caught and logged, not rethrown.
            Thread thread = new Thread(() =>
            {
                try
                {
                    // The cache key for visitorid "v1" is "frmMain_v1_sessioninfo"; if no session
                    // is cached under it, nothing is requested or synced.
                    SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>("frmMain" + "_" + visitorid + "_" + "sessioninfo", "");
                    if (currentsession == null)
                    {
                        return;
                    }
                    Dictionary<string, string> parameter = new Dictionary<string, string>();
                    parameter.Add("sessionid", currentsession.sessionid.ToString());
                    parameter.Add("visitorid", currentsession.visitorid);
                    parameter.Add("column", column);
                    // Only the value is URL-encoded before sending; every other field is passed as
                    // it stands.
                    parameter.Add("value", HttpUtility.UrlEncode(value));
                    parameter.Add("visitorname", currentsession.visitorname);
                    // tagact and tagid are sent together only when tagact is non-empty; otherwise
                    // tagid is not sent.
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        parameter.Add("tagact", tagact);
                        parameter.Add("tagid", tagid.ToString());
                    }
                    int channel = AppGlobal.AccesswayToChannel(currentsession.accessway);
                    parameter.Add("appid", currentsession.appid);
                    parameter.Add("openid", currentsession.openid);
                    parameter.Add("appname", currentsession.appname);
                    parameter.Add("province", currentsession.province);
                    parameter.Add("city", currentsession.city);
                    parameter.Add("nickname", currentsession.nickname);
                    parameter.Add("sex", currentsession.sex.ToString());
                    parameter.Add("channel", channel.ToString());

                    // The tick count makes each request URL differ from the last.
                    string requestUrl = Config.ServerURL + AppGlobal.HJServer + "getuser?accountid=" + Config.AccountID + "&v=" + DateTime.Now.Ticks;
                    string result = (string)RequestCommon.HttpGetData(requestUrl, null, parameter);

                    bool success = false;
                    CustomItem base_info = null;
                    // An empty reply leaves success false, so the UI step does nothing.
                    if (string.Compare("", result) != 0)
                    {
                        JObject jo_result = JsonConvert.DeserializeObject(result) as JObject;
                        // A reply counts as a success only when Check_Bool is false for antstate;
                        // a missing "custom" node still counts as a success but leaves base_info
                        // null.
                        if (!CheckData.Check_Bool(jo_result["antstate"]))
                        {
                            if (jo_result["data"]["custom"] != null)
                            {
                                base_info = JsonConvert.DeserializeObject<CustomItem>(jo_result["data"]["custom"].ToString());
                            }
                            success = true;
                        }
                    }

                    // The form may have closed while the request ran, and BeginInvoke needs a live
                    // window handle.
                    if (!this.IsHandleCreated || this.IsDisposed)
                    {
                        return;
                    }
                    // success, base_info and the arguments are captured and read later on the UI
                    // thread.
                    this.BeginInvoke(new Action(() =>
                    {
                        if (!success)
                        {
                            return;
                        }
                        //渠道判断
                        if (currentsession.accessway == 3 || currentsession.accessway == 4 || currentsession.accessway == 6 || currentsession.accessway == 7)
                        {
                            if (base_info != null)
                            {
                                // With a server record, a sync runs for column "0" or "20" or any
                                // tag action, and it uses the server's name, group id and tags.
                                if (string.Compare(column, "0") == 0 || !string.IsNullOrEmpty(tagact) || string.Compare(column, "20") == 0)
                                {
                                    SynchCommonData.SynchVisitorRemarkName(currentsession.accessway, currentsession.appid, currentsession.openid, base_info.name, base_info.groupid.ToString(), base_info.tags);
                                }
                            }
                            else if (string.Compare(column, "0") == 0)
                            {
                                // Without a server record, only column "0" syncs, using the raw
                                // value as the name with no group or tags.
                                SynchCommonData.SynchVisitorRemarkName(currentsession.accessway, currentsession.appid, currentsession.openid, value, null, null);
                            }
                        }
                    }));
                }
                catch (Exception ex)
                {
                    // Failures are logged with the method name as a prefix and otherwise ignored.
                    LogHelper.Log("GetVisitorBaseInfo==>" + ex.ToString());
                }
            });
            thread.Start();
        }
    }
}
