/*
 * Sends one changed visitor field, and optionally a tag action, to the agent web service, then
 * mirrors accepted changes into locally synchronised visitor data. LoadHeadPic reads the visitor's
 * cached session, posts the session identity plus the column/value pair, and parses the JSON reply
 * on the calling thread. The UI-side sync step runs through BeginInvoke and reads only the locals
 * captured before it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using WCClient.Code;
using Net.HtmlUI;
using Newtonsoft.Json;
using WCClient.Code.Common;
using ICSharpCode.SharpZipLib.Zip;
using WCClient.Code.Models;
using Newtonsoft.Json.Linq;
using System.Web;
using WCClient.Code.DataAccess;
using System.Management;
using ThoughtWorks.QRCode;

namespace WCClient.Forms
{   
    public partial class frmMain : Formium
    {
        private void LoadHeadPic(string visitorid, string column, string value, string tagact, int tagid)
        {
            Dictionary<string, string> pdata;
            int channel;
            string url;
            string busiString;
            JObject busiJson;

            try
            {
                // The session is cached under "wcm.<visitorid>.session"; with no cached session
                // the method returns before any request is made.
                SessionItem currentsession = SessionCacheManager.GetCacheModel<SessionItem>("wcm." + visitorid + ".session", "");

                if (currentsession == null)
                    return;

                pdata = new Dictionary<string, string>();
                pdata.Add("sessionid", currentsession.sessionid.ToString());
                pdata.Add("visitorid", (string)currentsession.visitorid);
                pdata.Add("column", column);
                // Only the value is URL-encoded here; the raw value is what gets synced at the end
                // when the reply carries no busibegindata.
                pdata.Add("value", HttpUtility.UrlEncode(value));
                pdata.Add("visitorname", (string)currentsession.visitorname);

                // Taglist and tagid are sent only as a pair, and only when tagact is non-empty.
                if (!string.IsNullOrEmpty(tagact))
                {
                    pdata.Add("taglist", tagact);
                    pdata.Add("tagid", tagid.ToString());
                }

                channel = AppGlobal.AccesswayToChannel(currentsession.accessway);

                pdata.Add("appid", (string)currentsession.appid);
                pdata.Add("openid", (string)currentsession.openid);
                pdata.Add("appname", (string)currentsession.appname);

                pdata.Add("province", (string)currentsession.province);
                pdata.Add("city", (string)currentsession.city);
                pdata.Add("nickname", (string)currentsession.nickname);
                pdata.Add("sex", currentsession.sex.ToString());
                pdata.Add("channel", channel.ToString());

                // Appending DateTime.Now.Ticks makes each request URL differ from the previous
                // one.
                url = WCClient.Code.Config.ServerURL + "/AgentWebService.asmx" + "/" + WCClient.Code.Config.AccountID + "/YOUR_API_KEY/ListVisitorCacheInfoByAccountID?Ticks=" + DateTime.Now.Ticks;

                busiString = WCClient.Code.RequestCommon.HttpGetData(url, "POST", pdata);

                bool success = false;
                busiJson = null;
                CustomItem baseinfo = null;

                // A reply of exactly {"Visitor":"1"} is not parsed, so success stays false and the
                // UI step returns at once.
                if (string.Compare("{\"Visitor\":\"1\"}", busiString) != 0)
                {
                    busiJson = JsonConvert.DeserializeObject(busiString) as JObject;

                    // When Check_Bool on the success field returns false, Msg.busibegindata is
                    // parsed into a CustomItem if present, and the call counts as success.
                    if (!CheckData.Check_Bool(busiJson["success"]))
                    {
                        if (busiJson["Msg"]["busibegindata"] != null)
                        {
                            baseinfo = JsonConvert.DeserializeObject<CustomItem>((busiJson["Msg"]["busibegindata"]).ToString());
                        }

                        success = true;
                    }
                }

                // If the form has no handle or is disposed, the sync step is skipped.
                if (IsHandleCreated && !IsDisposed)
                {
                    BeginInvoke(new Action(delegate
                    {
                        if (success == false)
                        {
                            return;
                        }

                        // Syncing happens only for accessway values 3, 4, 6 and 7.
                        if (currentsession.accessway == 3 || currentsession.accessway == 4 || currentsession.accessway == 6 || currentsession.accessway == 7)
                        {
                            if (baseinfo != null)
                            {
                                // With server data, a remark_name or groupid change or any tag
                                // action syncs name, group and tags from the returned CustomItem.
                                if (string.Compare(column, "remark_name") == 0 || !string.IsNullOrEmpty(tagact) || string.Compare(column, "groupid") == 0)
                                {
                                    WCClient.Code.SynchCommonData.SynchVisitorRemarkName(currentsession.accessway, (string)currentsession.appid, (string)currentsession.openid, (string)baseinfo.name, baseinfo.groupid.ToString(), (string)baseinfo.tags);
                                }
                            }
                            else if (string.Compare(column, "remark_name") == 0)
                            {
                                // Without server data, only a remark_name change syncs, using the
                                // local value and null group and tags.
                                WCClient.Code.SynchCommonData.SynchVisitorRemarkName(currentsession.accessway, (string)currentsession.appid, (string)currentsession.openid, value, null, null);
                            }
                        }
                    }));
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged with its full text and swallowed, so callers never see
                // a failure.
                LogHelper.Log("1020加载头像时发生异常:" + ex.ToString());
            }
        }
    }
}
