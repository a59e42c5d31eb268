/*
 * Asks the server's robot endpoint to handle a chat session. It posts the session id and visitor
 * id from a background thread so the caller is not held up; the reply is ignored and any failure
 * is logged.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using WeltaLia.Code;
using WeltaLia.Code.Common;
using WeltaLia.Code.Models;

namespace WeltaLia.Forms
{
    public partial class frmMain
    {
        /// <summary>
        /// 机器人问答请求
        /// </summary>
        /// <param name="session">聊天会话</param>
        public void Ask(SessionItem session)
        {
            Thread thread = new Thread(() =>
            {
                try
                {
                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("sessionid", session.sessionid.ToString());
                    data.Add("visitorid", session.visitorid);
                    var url = Config.ServerURL + "/inf/common/robot/requestRobot.ashx?accountid=" + Config.AccountID + "&t=" + DateTime.Now.Ticks;
                    // The response is discarded, so the caller gets no sign of whether the request
                    // succeeded.
                    RequestCommon.HttpGetData(url, "post", data);
                }
                catch (Exception ex)
                {
                    LogHelper.Log("图灵智能API接口   ====" + ex.ToString());
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
