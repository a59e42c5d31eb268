/*
 * Two private helpers of the main form. ReceiveNewMessage records whether a message succeeded by
 * writing last_msg_id 3 or 2 into that message's cache entry. GetSessionData sends the session and
 * visitor ids to the server's Session/Get endpoint. Unless the reply's open_session reads false,
 * it shows any reply message and then, on the UI thread, passes the visitor's cached session as
 * JSON to updateSession in the "main" browser frame.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Windows.Forms;
using Chromium.Event;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Net.HtmlUI;
using WCClient.Code;
using WCClient.Code.Common;
using WCClient.Code.Models;
using ThoughtWorks.QRCode.Codec;
namespace WCClient.Forms
{
    public partial class frmMain : Formium
    {
        #region 更新消息缓存
        /// <summary>
        /// 更新消息缓存
        /// </summary>
        /// <param name="msg">消息Model</param>
        /// <param name="success">是否成功</param>
        private void ReceiveNewMessage(MessageItem msg, bool success)
        {
            //更新消息缓存
            Dictionary<string, object> dicData = new Dictionary<string, object>();
            if (success)
            {
                dicData.Add("last_msg_id", 3);
            }
            else
            {
                dicData.Add("last_msg_id", 2);
            }
            // For msgid 42 the cache key is "msgid_42_NOTYETREAD"; only last_msg_id is passed for
            // update.
            MessageCacheManager.UpdateCacheModel<MessageItem>(dicData, "msgid_" + msg.msgid + "_NOTYETREAD");
        }
        #endregion

        #region 获取会话
        /// <summary>
        /// 获取会话
        /// </summary>
        /// <param name="session">会话Model</param>
        /// <param name="visitorid">访客ID</param>
        private void GetSessionData(SessionItem session, string visitorid)
        {
            try
            {
                bool success = false;
                Dictionary<string, string> parame = new Dictionary<string, string>();
                string url = string.Empty;
                string responseText = string.Empty;
                JObject jsonData = null;
                string message = string.Empty;

                parame.Add("sid", session.sessionid.ToString());
                parame.Add("visitorid", session.visitorid);
                // The tick count makes each request URL differ.
                url = WCClient.Code.Config.ServerURL + "/Session/Get?uid=" + WCClient.Code.Config.AccountID + "&tab=dialog&t=" + DateTime.Now.Ticks;
                responseText = RequestCommon.HttpGetData(url, "SessionHandler", parame);
                // An empty reply skips parsing and leaves success false, so the browser update
                // below still runs.
                if (string.Compare("", responseText) != 0)
                {
                    // JSON that is not an object gives null here, and the indexing below then
                    // throws into the catch.
                    jsonData = JsonConvert.DeserializeObject(responseText) as JObject;
                    // A false open_session is the only case that sets success and skips the
                    // browser update.
                    if (!CheckData.Check_Bool(jsonData["open_session"]))
                    {
                        success = true;
                    }
                    else
                    {
                        message = CheckData.Check_String(jsonData["msg"]);
                        if (string.Compare("", message) != 0)
                        {
                            ShowSessionMessage(session.sessionid, message);
                        }
                    }
                }

                //异步通知前端处理会话信息
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        if (success)
                        {
                            return;
                        }
                        // This replaces the passed session with the cached one for visitorid
                        // before serializing it.
                        session = SessionCacheManager.GetCacheModel<SessionItem>("sid_" + visitorid + "_NOTYETREAD", "");
                        Chromium.Browser.GetFrame("main").ExecuteJavaScript("updateSession(" + JsonConvert.SerializeObject(session, Newtonsoft.Json.Formatting.None) + ")");
                    }));
                }
            }
            catch (Exception ex)
            {
                // Every exception is logged here and not rethrown.
                LogHelper.Log("GetSessionData ERROR!:" + ex.ToString());
            }
        }
        #endregion

    }
}
