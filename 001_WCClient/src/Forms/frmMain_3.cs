/*
 * Sends an edit of one visitor field, plus an optional tag action, for a cached chat session to
 * the server's applytag endpoint. CustomInfoData holds the inputs and the owning form.
 * ReportSession looks the session up in SessionCacheManager and posts the edit together with the
 * session's profile fields. It then fills a SessionRemarkSync with a success flag and any returned
 * baseinfo. That object's SyncRemarkNames is queued on the form's UI thread. Exceptions anywhere
 * in this path are caught and logged rather than propagated.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Net.HtmlUI;
using Formium = Net.HtmlUI.Formium;
using ChromeUI;
using ICSharpCode.SharpZipLib.Zip;
using Newtonsoft.Json;
using WCClient.Code;
using WCClient.Code.Common;
using ThoughtWorks.QRCode.Codec;
using Newtonsoft.Json.Linq;
using WCClient.Code.Models;
using System.Web;
using Microsoft.Win32;
using WCClient.Resources;
using System.Data.SQLite;
using System.Net.Sockets;
using System.Runtime.Remoting.Channels;
using System.Net.NetworkInformation;
using NPOI.HSSF.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.Util;
using System.Management;
using WCClient.Controls;
using NPOI.SS.Util;
namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// Inputs for one ReportSession call. The form field must be set, and visitorid selects
        /// which cached session is used.
        /// </summary>
        private sealed class CustomInfoData
        {
            public string visitorid;
            public string column;
            public string value;
            public string tagact;
            public int tagid;
            public frmMain form;

            internal void ReportSession()
            {
                try
                {
                    var sync = new SessionRemarkSync();
                    // Gives the result object a reference back to these inputs.
                    sync.owner = this;
                    // The cache key is the visitor id with a prefix; for example, visitorid "abc"
                    // gives the key "session_abc".
                    sync.currentsession = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid, "");
                    if (sync.currentsession == null)
                    {
                        // Without a cached session, nothing is sent and no callback is queued.
                        return;
                    }
                    var data = new Dictionary<string, string>();
                    data.Add("sessionid", sync.currentsession.sessionid.ToString());
                    data.Add("visitorid", (sync.currentsession.visitorid));
                    data.Add("column", column);
                    // Only value is URL-encoded; every other field is sent exactly as stored.
                    data.Add("value", HttpUtility.UrlEncode(value));
                    data.Add("visitorname", (sync.currentsession.visitorname));
                    // tagact and tagid are added together or not at all, so tagid is ignored
                    // whenever tagact is null or empty.
                    if (!string.IsNullOrEmpty(tagact))
                    {
                        data.Add("tagact", tagact);
                        data.Add("tagid", tagid.ToString());
                    }
                    // The session's accessway is mapped to a numeric channel, which is sent as
                    // text.
                    int channel = AppGlobal.AccesswayToChannel(sync.currentsession.accessway);
                    data.Add("appid", (sync.currentsession.appid));
                    data.Add("openid", (sync.currentsession.openid));
                    data.Add("appname", (sync.currentsession.appname));
                    data.Add("province", (sync.currentsession.province));
                    data.Add("city", (sync.currentsession.city));
                    data.Add("nickname", (sync.currentsession.nickname));
                    data.Add("sex", sync.currentsession.sex.ToString());
                    data.Add("channel", channel.ToString());

                    var url = WCClient.Code.Config.ServerURL + "/index.php?act=FriendChat&op=applytag&key=" + WCClient.Code.Config.AccountID + "&time=" + DateTime.Now.Ticks;
                    string result = WCClient.Code.RequestCommon.HttpGetData(url, "", data);
                    // Both outputs are reset before parsing, so an empty or rejected reply leaves
                    // success false and baseinfo null.
                    sync.success = false;
                    JObject json = null;
                    sync.baseinfo = null;
                    if (string.Compare("", result) != 0)
                    {
                        json = JsonConvert.DeserializeObject(result) as JObject;
                        // The success branch is taken when Check_Bool returns false for the
                        // reply's success field.
                        if (!CheckData.Check_Bool(json["success"]))
                        {
                            // baseinfo is optional, so success can be true with a null baseinfo.
                            // If the data field is missing, indexing it throws, and the catch
                            // below handles that.
                            if (json["data"]["baseinfo"] != null)
                            {
                                sync.baseinfo = JsonConvert.DeserializeObject<CustomItem>(json["data"]["baseinfo"].ToString());
                            }
                            sync.success = true;
                        }
                    }

                    // Same handle check as before: without a live handle, BeginInvoke cannot be
                    // used, so the result is dropped.
                    if (form.IsHandleCreated && !form.IsDisposed)
                    {
                        form.BeginInvoke(new Action(sync.SyncRemarkNames));
                    }
                }
                catch (Exception ex)
                {
                    // Failures from the cache lookup, the request or the JSON parsing end here.
                    // They are logged, and no callback is queued.
                    LogHelper.Log("加载访客信息异常:" + ex.ToString());
                }
            }
        }

        private sealed partial class SessionRemarkSync
        {
            /// <summary>
            /// These fields carry the request outcome across to the UI-thread callback.
            /// </summary>
            public CustomInfoData owner;
            public SessionItem currentsession;
            public CustomItem baseinfo;
            public bool success;
        }
    }
}
