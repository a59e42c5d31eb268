/*
 * Two main-form actions that each do their work on a background task and hand only the page update
 * back to the UI thread through BeginInvoke, running script in the browser's "main" frame. ToChat
 * looks up a cached session for the receiver, tells the page to switch to that visitor's tab, then
 * posts the visitor id to the server's session endpoint. WXAPIInvoke finds the receiver's chat
 * context and, if it is online, moves the named contact into the latest list and sends it to the
 * page.
 */
using ChromeUI;
using System;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib.Zip;
using System.Collections.Generic;
using System.Xml;
using System.Threading.Tasks;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using WCClient.Model;
using WCClient.Code;
using WCClient.Code.Models;
using WCClient.Code.WeiXin.Services;
using WCClient.Code.WeiXin.Models;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Net.HtmlUI;
namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        public void ToChat(string receiver, bool noCreate = false)
        {
            Task.Factory.StartNew(() =>
            {
                SessionItem session = null;
                var token = string.Join("", "&operatorid=", Config.OperatorID,
                    "&visitorname=", receiver, "&opname=", receiver, "&visitorname=", Config.OperatorID, "&token=");
                session = SessionCacheManager.GetCacheModel<SessionItem>(token, "");
                BeginInvoke(new Action(() =>
                {
                    // A missing session or visitor id becomes an empty string, so the page still
                    // gets a valid JSON string argument, quoted and escaped by the serializer.
                    var visitorId = session == null ? "" : (session.visitorid ?? "");
                    this.Chromium.Browser.GetFrame("main").ExecuteJavaScript(string.Concat("app.toTab(", JsonConvert.SerializeObject(visitorId), ")"));
                }));
                // Appending the current ticks makes each request URL differ from the last.
                var url = string.Join("", Config.ServerURL, "/SessionAPI.aspx?action=gettoken&accountid=", Config.AccountID, "&_=", DateTime.Now.Ticks);
                var data = new Dictionary<string, string>();
                data.Add("vid", receiver.ToString());
                // This post is not ordered against the tab switch, since BeginInvoke only queues
                // that work and returns.
                RequestCommon.HttpGetData(url, "post", data);
            });
        }

        private void WXAPIInvoke(MessageData data)
        {
            Task.Factory.StartNew(() =>
            {
                if (data == null)
                    return;
                var receiver = data["receiver"].ToString();
                // The "message" field holds the contact name searched for in the chat's contacts.
                var userName = data["message"].ToString();
                WXUser user = null;
                var chat = GlobalContext.GetChatContext(receiver);
                if (chat != null)
                {
                    if (chat.Status == ChatStatus.offline)
                    {
                        // An offline chat stops here, so no contact is changed or sent to the
                        // page.
                        BeginInvoke(new Action(HandleOfflineChat));
                        return;
                    }
                    user = chat.GetContactInAll(userName) as WXUser;
                }
                // This check also ensures chat is non-null below, because user is only set inside
                // the chat branch.
                if (user == null)
                    return;
                user.LastMsgTime = DateTime.Now;
                chat.AddToLatest(user);
                BeginInvoke(new Action(() =>
                {
                    this.Chromium.Browser.GetFrame("main").ExecuteJavaScript(string.Concat("<unreadable>", JsonConvert.SerializeObject(user, Newtonsoft.Json.Formatting.None), ")"));
                }));
            });
        }
    }
}
