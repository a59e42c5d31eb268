/*
 * Pushes visitor-session data and status changes into the embedded Chromium page by building
 * JavaScript calls whose arguments are JSON or raw values, then running them in one fixed frame.
 * The toolbar-block and leave-message updates only reach the page when the session's visitor is
 * the one currently selected in AppGlobal.CurrentSelected. Loading the full session list also
 * starts SynchData, and notices go to the frmUnreadNotice instance.
 */
using System.Linq;
using System.Windows.Forms;
using Net.HtmlUI;
using Newtonsoft.Json;
using WCClient.Code.Common;
using WCClient.Code.Models;
using WCClient.Code;
using Newtonsoft.Json.Linq;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        void Conv(object allsessions)
        {
            var frame = this.Chromium.Browser.GetFrame("f91e04fa801b20b2033caf19870");
            frame.ExecuteJavaScript(string.Concat("frmMain.visitorsList.initData( ", JsonConvert.SerializeObject(allsessions, Formatting.None), " );"));
            // SynchData is started only after the whole session list has been handed to the page.
            SynchData.Start(true);
        }
        void SetBlocked(SessionItem session, BlockStatusMsg block)
        {
            // Returns unless a visitor is selected and its id equals session.visitorid, since
            // string.Compare yields 0 only on a match.
            if (string.IsNullOrEmpty(AppGlobal.CurrentSelected) || string.Compare(AppGlobal.CurrentSelected, session.visitorid) != 0) return;

            var frame = this.Chromium.Browser.GetFrame("f91e04fa801b20b2033caf19870");
            frame.ExecuteJavaScript(string.Concat("frmMain.toolbar.setBlocked( ", block.block, " );"));
        }
        void OnLeaveMsgStatus(SessionItem session, string clientmsgid, int state)
        {
            if (string.IsNullOrEmpty(AppGlobal.CurrentSelected) || string.Compare(AppGlobal.CurrentSelected, session.visitorid) != 0) return;

            // Wraps both values in one object, so the page receives {"clientmsgid": ..., "state":
            // ...} as a single argument.
            var jc = new JObject();
            jc.Add("clientmsgid", clientmsgid);
            jc.Add("state", state);

            var frame = this.Chromium.Browser.GetFrame("f91e04fa801b20b2033caf19870");

            frame.ExecuteJavaScript(string.Concat("frmMain.onLeaveMsgStatus( ", JsonConvert.SerializeObject(jc, Formatting.None), " );"));
        }

        public void ShowNotice(string list, bool all)
        {
            frmUnreadNotice.Instance.ShowNotice(list, all);
        }
    }
}
