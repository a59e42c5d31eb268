/*
 * Records message send results in the message cache and pushes visitor session changes to the web
 * server. SyncSession sends the session and visitor ids over HTTP and reads errcode from the JSON
 * reply. Only when that sync fails does it reload the session from the cache and pass it to the
 * embedded page on the UI thread.
 */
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
    public partial class frmMain : Formium
    {
        #region 更新消息的发送状态
        /// <summary>
        /// 更新缓存中消息的发送状态（成功：3 失败：2）
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="success"></param>
        private void UpdateMessageSendState(MessageItem msg, bool success)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (success)
                dic.Add("sendstate", 3);
            else
                dic.Add("sendstate", 2);
            // Only the sendstate key is written, to the entry keyed Msg_{msgid}_Wxkf; for example,
            // msgid 42 updates Msg_42_Wxkf.
            MessageCacheManager.UpdateCacheModel<MessageItem>(dic, "Msg_" + msg.msgid + "_Wxkf");
        }
        #endregion

        #region 同步访客会话到Web服务器
        /// <summary>
        /// 同步访客会话到Web服务器，失败时用缓存中的会话刷新页面
        /// </summary>
        /// <param name="visitorid"></param>
        /// <param name="session"></param>
        private void SyncSession(string visitorid, SessionItem session)
        {
            try
            {
                bool success;
                Dictionary<string, string> pParam = new Dictionary<string, string>();
                pParam.Add("sessionid", session.sessionid.ToString());
                pParam.Add("visitorid", session.visitorid);
                // Ticks makes each request URL distinct.
                string sUrl = Config.ServerURL + "Wxkf/HistoryMsg/UpdateSession?accountid=" + Config.AccountID + "&ticks=" + DateTime.Now.Ticks;

                var ret = RequestCommon.HttpGetData(sUrl, "accesstokenwinclient.aspx", pParam);
                success = false;
                JObject jobjRes = null;
                string errmsg = string.Empty;
                // An empty reply leaves success false, so the page is refreshed from the cache.
                if (ret != "")
                {
                    jobjRes = JsonConvert.DeserializeObject(ret) as JObject;
                    // A false errcode means the update was accepted; an errmsg of exactly "ok"
                    // suppresses the tip but still counts as a failure.
                    if (!CheckData.Check_Bool(jobjRes["errcode"]))
                    {
                        success = true;
                    }
                    else
                    {
                        errmsg = CheckData.Check_String(jobjRes["errmsg"]);
                        if (errmsg != "ok")
                            SetSessionTip(session.sessionid, errmsg);
                    }
                }

                // BeginInvoke needs a live window handle, so when the form is not created or is
                // disposed, the refresh is skipped.
                if (this.IsHandleCreated && !this.IsDisposed)
                {
                    this.BeginInvoke(new Action(() =>
                    {
                        if (success) return;
                        //获取新的session
                        session = SessionCacheManager.GetCacheModel<SessionItem>("Session_" + visitorid + "_Wxkf", "");
                        // The cached session replaces the captured one and reaches updateUserInfo
                        // in mainframe as compact JSON.
                        this.Chromium.Browser.GetFrame("mainframe").ExecuteJavaScript("updateUserInfo(" + JsonConvert.SerializeObject(session, Formatting.None) + ")");
                    }));
                }
            }
            catch (Exception ex) { LogHelper.Log("frmMainForWxkf-->SyncSession(Ex) 【ex】" + ex.ToString()); }
        }
        #endregion
    }
}
