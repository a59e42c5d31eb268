/*
 * Bridges cached session state, the server and the embedded browser UI. GetCheckServerUrl first
 * shows the cached visitor id for a receiver in the "nav1" frame, then asks the server about that
 * receiver and derives success from the response's error flag. RunSessionSync pushes a cached
 * visitor session to the same frame when a sync did not succeed. InvokeSendMessageResult answers a
 * back-office request to send a message. When the chat context is offline it sends a status
 * report. Otherwise it marks the contact as most recent and refreshes the selection.
 */
using Chromium;
using Chromium.Remote;
using Chromium.WebBrowser;
using System;
using Net.HtmlUI;
using WCClient.Forms.ProgressUI;
using System.Windows.Forms;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.Common;

using Newtonsoft.Json;

using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using static WCClient.Code.WeiXin.Services.MessageUI;
using WCClient.Code.Controls;
using System.Runtime.InteropServices;
using CCWin;
using static WCClient.Code.LicenseAPI;
using System.Management;
using System.Runtime;
using CCWin.SkinControl;
using WCClient.PlugIns;
using WCClient.Code.Controls.Json;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        public void GetCheckServerUrl(object receiver)
        {
            bool success = false;
            SessionItem session = null;

            // The key holds the operator id and the receiver twice, in opposite order. For
            // example, operator 5 and receiver 9 give "session_5_9__9_5_cache".
            var key = "session_" + Config.OperatorID + "_" + receiver + "__" + receiver + "_" + Config.OperatorID + "_cache";
            session = SessionCacheManager.GetCacheModel<SessionItem>(key, "");

            this.BeginInvoke(new Action(() =>
            {
                // A missing cache entry is sent as an empty JSON string, so LoadServerState always
                // receives one string argument.
                this.Chromium.Browser.GetFrame("nav1").ExecuteJavaScript("LoadServerState(" + JsonConvert.SerializeObject(session == null ? "" : session.visitorid, Formatting.None) + ")");
            }));

            // The tick count makes each request URL distinct.
            var target = Config.ServerURL + "?act=adapi_isLine&api=33&appid=" + Config.AccountID + "&_=" + DateTime.Now.Ticks;

            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("appid", receiver.ToString());
            var buffer = RequestCommon.HttpGetData(target, "application/x-www-form-urlencoded", args);

            success = false;
            JObject api = null;
            var msg = string.Empty;
            if (buffer != "")
            {
                api = JsonConvert.DeserializeObject(buffer) as JObject;
                // A true "error" field marks the call as failed and keeps the server's message.
                // Any other value counts as success.
                if (CheckData.Check_Bool(api["error"]))
                    msg = CheckData.Check_String(api["msg"]);
                else
                    success = true;
            }

            if (this.IsHandleCreated && !this.IsDisposed)
                this.BeginInvoke(new Action(() =>
                {
                    if (!success)
                    {
                    }
                }));
        }

        private void RunSessionSync(string visitorid, bool success)
        {
            if (!success)
            {
                var session = SessionCacheManager.GetCacheModel<SessionItem>("visitor_" + visitorid + "_session", "");
                // A missing cache entry serializes to null, and the script receives it as-is.
                this.Chromium.Browser.GetFrame("nav1").ExecuteJavaScript("LoadSessionState(" + JsonConvert.SerializeObject(session, Formatting.None) + ")");
            }
        }

        /// <summary>
        /// 访客后台通知用户发送消息
        /// </summary>
        /// <param name="data"></param>
        private void InvokeSendMessageResult(WebViewData data)
        {
            if (data == null)
                return;

            var fid = data["fid"].ToString();
            var wxid = data["WXID"].ToString();
            WXUser user = null;
            var session = GlobalContext.GetChatContext(fid);

            if (session != null)
            {
                if (session.Status == ChatStatus.offline)
                {
                    this.BeginInvoke(new Action(SendSecondaryStatusReport));
                    return;
                }

                // A contact that is not a WXUser becomes null here and ends the method below, so
                // session is non-null whenever user is.
                user = session.GetContactInAll(wxid) as WXUser;
            }

            if (user == null)
                return;

            user.LastMsgTime = DateTime.Now;
            session.AddToLatest(user);
            this.BeginInvoke(new Action(() =>
            {
                WebViewSelect();
            }));
        }
    }
}
