/*
 * Fetches the messages of one chat session on a background task by sending the session id and
 * visitor id in a GET request to the server's Message handler. When the reply's error flag is set,
 * its msg text, unless it is the literal "null", goes to the session-management control's
 * AppendSessionMessage; otherwise the request counts as a success. Afterwards a callback is queued
 * on that control's UI thread.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;

namespace WCClient.Forms
{

    /// <summary>
    /// 界面相关处理
    /// </summary>
    public partial class frmMain : Net.HtmlUI.Formium
    {
        #region 获取会话消息
        private void requestSessionMessage(frmSessionManagement uc_smanagement, SessionItem session)
        {
            Task.Factory.StartNew(() =>
            {
                Dictionary<string, string> dic = new Dictionary<string, string>();
                dic.Add("UserID", session.sessionid.ToString());
                dic.Add("VisitorID", session.visitorid);
                // The AccountID is the query key and the current tick count is its value, so each
                // request URL differs.
                string url = Code.Config.ServerURL + "/Message.ashx?" + Code.Config.AccountID + "=" + DateTime.Now.Ticks;
                string result = Code.RequestCommon.HttpGetData(url, "GET", dic);
                bool success = false;
                JObject info = null;
                string msg = string.Empty;
                // An empty reply skips parsing and leaves success false.
                if (string.Compare(string.Empty, result) != 0)
                {
                    info = JsonConvert.DeserializeObject(result) as JObject;
                    if (!Code.Common.CheckData.Check_Bool(info["error"]))
                    {
                        success = true;
                    }
                    else
                    {
                        msg = (string)info["msg"].Check_Str();
                        if (string.Compare("null", msg) != 0)
                        {
                            uc_smanagement.AppendSessionMessage(session.sessionid, msg);
                        }
                    }
                }
                // BeginInvoke needs a created window handle, so the callback is queued only while
                // the control has one and is not disposed.
                if (uc_smanagement.IsHandleCreated && !uc_smanagement.IsDisposed)
                {
                    uc_smanagement.BeginInvoke(new Action(() =>
                    {
                        if (!success)
                        {
                        }
                    }));
                }
            });
        }
        #endregion
    }
}
