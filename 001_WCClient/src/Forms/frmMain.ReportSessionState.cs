using Net.HtmlUI;
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 上报会话状态
        /// </summary>
        /// <param name="session"></param>
        public void ReportSessionState(SessionItem session)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("sessionid", session.sessionid.ToString());
                parameters.Add("visitorid", session.visitorid);
                string url = WCClient.Code.Config.ServerURL + "SessionSync?account=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;
                RequestCommon.HttpGetData(url, "session/state.do", parameters);
            });
        }
    }
}
