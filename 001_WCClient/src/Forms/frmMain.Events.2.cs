using Net.HtmlUI;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{
    /// <summary>
    /// 客户端主窗体,Events
    /// </summary>
    public partial class frmMain : Formium
    {
        /// <summary>
        /// 同步访客会话
        /// </summary>
        /// <param name="visitorid"></param>
        /// <param name="session"></param>
        public void SyncVisitorSession(string visitorid, SessionItem session)
        {
            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                parameters.Add("sessionid", session.sessionid.ToString());
                parameters.Add("visitorid", session.visitorid);
                string url = WCClient.Code.Config.ServerURL + "SessionSync?account=" + WCClient.Code.Config.AccountID + "&t=" + DateTime.Now.Ticks;
                var result = RequestCommon.HttpGetData(url, "session/sync.do", parameters);

                bool success = false;
                JObject obj = null;
                string title = string.Empty;

                if (string.Compare("", result) != 0)
                {
                    obj = JsonConvert.DeserializeObject(result) as JObject;

                    if (!CheckData.Check_Bool(obj["success"]))
                    {
                        success = true;
                    }
                    else
                    {
                        title = CheckData.Check_String(obj["title"]);

                        if (string.Compare("0", title) != 0)
                            UpdateSessionTitle(session.sessionid, title);
                    }
                }

                if (!this.IsHandleCreated || this.IsDisposed)
                    return;

                this.BeginInvoke(new Action(() =>
                {
                    if (!success)
                    {
                        session = SessionCacheManager.GetCacheModel<SessionItem>("session_" + visitorid + "_item", "");
                        this.Chromium.Browser.GetFrame("about:blank").ExecuteJavaScript("updateSession(" + JsonConvert.SerializeObject(session, Formatting.None) + ");");
                    }
                }));
            });
        }
    }
}
