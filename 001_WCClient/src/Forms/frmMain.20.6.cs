/*
 * Handles two callbacks from the web view that carry a chat context id ("fid") and a contact id.
 * Each resolves the contact through GlobalContext and acts only when it is the contact currently
 * held in this.user. One stamps that contact as just messaged and moves it into the session's
 * latest list. The other stores new remarks and refreshes the displayed friend name.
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

using Newtonsoft.Json.Linq;
using static WCClient.Code.WeiXin.Services.MessageUI;
using WCClient.Code.Controls;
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
        private void SetUser(WebViewData data)
        {
            var fid = data["fid"].ToString();
            var session = GlobalContext.GetChatContext(fid);
            var user = session?.GetContactInAll(data["WXID"].ToString());

            // When the session or contact is missing and no current user is set, both sides are
            // null and compare equal, so the inner null check is what stops the update.
            if (this.user?.UserName == user?.UserName)
            {
                if (user != null)
                {
                    user.LastMsgTime = DateTime.Now;
                    session.AddToLatest(user);
                }
            }
        }

        private void UpdateContactRemarksResult(WebViewData data)
        {
            var fid = data["fid"].ToString();
            var session = GlobalContext.GetChatContext(fid);
            var user = session?.GetContactInAll(data["WXNO"].ToString());


            if (this.user?.UserName == user?.UserName)
            {
                if (user != null)
                {
                    user.Remarks = data["Remarks"].ToString();
                    // The name refresh is queued to the form's UI thread with BeginInvoke, so this
                    // callback does not wait for it.
                    this.BeginInvoke(new Action(() =>
                    {
                        WebViewSetFriendName();
                    }));

                }

            }
        }
    }
}
