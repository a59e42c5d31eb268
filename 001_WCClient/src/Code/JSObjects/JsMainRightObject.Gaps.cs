using Chromium.Remote.Event;
using Newtonsoft.Json.Linq;
using WCClient.Code.Common;
using WCClient.Forms;

namespace WCClient.Code.JSObjects
{
    // Members JsMainRightObject.cs and JsMainRightObject.WorkItems.cs call and no copy holds; no file carries
    // their bodies, so each only logs the call (the page gets no answer, as on the other failures).
    public partial class JsMainRightObject
    {
        // The server-disabled alert text (.cs) comes from a resource no file holds; like the other
        // text resources it answers its own name.
        private static class Localization
        {
            internal const string client_server_disabled = "client_server_disabled";
        }

        private void CefGetTimeSession(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            LogHelper.LogText("getGroupedSessions: no handler body in the code");
        }

        private void CefShowFormVisitorInviteOperator(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            LogHelper.LogText("showFormVisitorInviteOperator: no handler body in the code");
        }

        private void CefActiveVisitor(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            LogHelper.LogText("AppointmentactiveVisitor: no handler body in the code");
        }

        private void CefLookoverVisitor(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            LogHelper.LogText("AppointmentlookoverVisitor: no handler body in the code");
        }

        private void CefGetAppointmentInfo(object sender, CfrV8HandlerExecuteEventArgs e)
        {
            LogHelper.LogText("AppointmentgetAppointmentInfo: no handler body in the code");
        }

        // UI-thread callbacks of the group sync: an unreadable answer, a token to reset, another failure.
        private void OnSyncAnswerUnreadable()
        {
            LogHelper.LogText("getServerInfo: unreadable answer");
        }

        private void OnSyncTokenReset()
        {
            LogHelper.LogText("getServerInfo: token reset");
        }

        private void OnSyncFailed()
        {
            LogHelper.LogText("getServerInfo: request failed");
        }

        private sealed class AppointmentInviteContext
        {
            public JsMainRightObject Owner;
            public frmAppointmentInvite frm;
        }

        private sealed partial class AppointmentInviteData
        {
            internal void SubmitInvite()
            {
                LogHelper.LogText("AppointmentsendAppointment: no submit body in the code");
            }
        }

        private sealed class SessionDataState
        {
            public JsMainRightObject Owner;
            public string id;
            public JObject jdata;

            internal void SendSessionData()
            {
                LogHelper.LogText("AppointmentchatVisitor: no send body in the code");
            }
        }
    }
}

namespace WCClient.Forms
{
    // frmMain members only JsMainRightObject calls; no frmMain copy holds them.
    public partial class frmMain
    {
        /// <summary>The right frame, the one backRightObj is registered for.</summary>
        internal Chromium.CfxFrame BrowserRight
        {
            get { return this.Chromium.Browser.GetFrame(LookupStringById(18404)); }
        }

        // getVisitorInfoById / editBlackList: no copy holds a body for either.
        internal void VisitorLook(string visitorid)
        {
            LogHelper.Log("VisitorLook: no body in the code " + visitorid);
        }

        internal void GetEditVisitorBlack(string visitorid)
        {
            LogHelper.Log("GetEditVisitorBlack: no body in the code " + visitorid);
        }
    }
}
